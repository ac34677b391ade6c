using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// The interrupt wizard (InterruptWindowPresenter): one page per step of the model's Status.
    /// The device list is built when the target step is first shown, so devices are looked for only
    /// once the user gets there.
    /// </summary>
    public partial class InterruptWindow : Window
    {
        private SelectDeviceControl _selectDeviceControl;

        public event EventHandler<object> PrevButtonClicked;
        public event EventHandler<object> NextButtonClicked;
        public event EventHandler<object> CancelButtonClicked;
        public event EventHandler<object> ExportButtonClicked;
        public event EventHandler<object> CalendarButtonClicked;

        private InterruptWindowModel ViewModel => DataContext as InterruptWindowModel;

        public InterruptWindow()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Looks for the devices again and shows their state; only once the device list is shown.
        /// </summary>
        public void UpdateDeviceStatus()
        {
            if (_selectDeviceControl?.IsLoaded == true)
            {
                _selectDeviceControl.UpdateDeviceStatus();
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is InterruptWindowModel oldModel)
            {
                oldModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged += OnViewModelPropertyChanged;
                UpdatePages();
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(InterruptWindowModel.Status) || e.PropertyName == nameof(InterruptWindowModel.Program))
            {
                UpdatePages();
            }
        }

        private void UpdatePages()
        {
            var status = ViewModel.Status;
            var isMulti = ViewModel.IsMultiDisplayProgram;
            ProgramPage.Visibility = ToVisibility(status == InterruptWindowStatus.SelectProgram);
            TargetPage.Visibility = ToVisibility(status == InterruptWindowStatus.SelectTarget);
            TransferPage.Visibility = ToVisibility(status == InterruptWindowStatus.Transfer || status == InterruptWindowStatus.Transferring);
            CompletePage.Visibility = ToVisibility(status == InterruptWindowStatus.AfterTransfer);
            GroupList.Visibility = TransferGroupList.Visibility = ToVisibility(isMulti);
            DeviceArea.Visibility = TransferDeviceList.Visibility = ToVisibility(!isMulti);
            CancelButton.Content = status == InterruptWindowStatus.AfterTransfer ? "Close" : "Cancel";

            if (status == InterruptWindowStatus.SelectTarget && !isMulti && _selectDeviceControl == null)
            {
                _selectDeviceControl = new SelectDeviceControl();
                _selectDeviceControl.DeviceSelectionChanged += (s, args) => ViewModel.Devices = _selectDeviceControl.SelectedDevices;
                DeviceArea.Content = _selectDeviceControl;
            }
        }

        private static Visibility ToVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ProgramGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.Program = ProgramGrid.SelectedItem as Program;
        }

        private void GroupList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.MultiGroups = GroupList.SelectedItems.Cast<MultiDisplayGroup>().ToList();
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            PrevButtonClicked?.Invoke(this, null);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            NextButtonClicked?.Invoke(this, null);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelButtonClicked?.Invoke(this, null);
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            ExportButtonClicked?.Invoke(this, null);
        }

        private void CalendarButton_Click(object sender, RoutedEventArgs e)
        {
            CalendarButtonClicked?.Invoke(this, null);
        }
    }
}
