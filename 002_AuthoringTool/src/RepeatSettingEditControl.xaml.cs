using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// RepeatSettingEditControl.xaml の相互作用ロジック
    /// </summary>
    public partial class RepeatSettingEditControl : UserControl
    {
        private RepeatSettingEditControlPresenter _presenter;

        /// <summary>
        /// The default DateTime.Now is evaluated once, when the type is registered, and shared by
        /// every instance. The default never raises OnDateChanged, so the presenter gets no
        /// SelectedDate until Date is assigned.
        /// </summary>
        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register("Date", typeof(DateTime?), typeof(RepeatSettingEditControl),
            new FrameworkPropertyMetadata(DateTime.Now, OnDateChanged));

        /// <summary> 
        /// 選択日時の情報
        /// </summary>
        public DateTime? Date
        {
            get { return (DateTime?)GetValue(DateProperty); }
            set { this.SetValue(DateProperty, value); }
        }

        public static readonly DependencyProperty ScheduleModelProperty =
            DependencyProperty.Register("ScheduleModel", typeof(ScheduleModel), typeof(RepeatSettingEditControl),
            new FrameworkPropertyMetadata(null, OnScheduleChanged));

        /// <summary>
        /// スケジュールモデルの情報
        /// </summary>
        public ScheduleModel ScheduleModel
        {
            get { return (ScheduleModel)GetValue(ScheduleModelProperty); }
            set { this.SetValue(ScheduleModelProperty, value); }
        }

        /// <summary>
        /// Read once per instance. A later settings change reaches only new controls.
        /// </summary>
        private int _maxLen = Properties.Settings.Default.RepeatSettingMaxLen;

        private static void OnDateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RepeatSettingEditControl control = obj as RepeatSettingEditControl;
            if (control != null)
            {
                control._presenter.SelectedDate = control.Date;
            }
        }

        private RepeatSettingEditControlModel ViewModel
        {
            get { return _presenter.ViewModel; }
        }

        public Window Owner
        {
            set { this._presenter.Owner = value; }
        }

        private static void OnScheduleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RepeatSettingEditControl control = obj as RepeatSettingEditControl;
            if (control != null)
            {
                // A null ScheduleModel is passed on as is.
                control.ViewModel.ScheduleModel = control.ScheduleModel;
            }
        }

        public RepeatSettingEditControl()
        {
            // The presenter must exist before DataContext and InitializeComponent, because
            // ViewModel and both property callbacks read _presenter.
            _presenter = new RepeatSettingEditControlPresenter();
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        private void SettingCombo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // PART_EditableTextBox exists only after the template is applied, so this can be null.
            // PreviewTextInput runs before the typed text is inserted, so the limit already covers
            // this keystroke.
            var textbox = this.SettingCombo.Template.FindName("PART_EditableTextBox", this.SettingCombo) as TextBox;
            if (textbox != null && textbox.MaxLength != _maxLen)
            {
                textbox.MaxLength = _maxLen;
            }
        }

        private void SettingCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _presenter.SettingSelectionChange();
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.UpdateButtonClicked();
        }

        private void DetailSettingButton_Click(object sender, RoutedEventArgs e)
        {
            _presenter.DetailSettingButtonClicked();
        }

    }
}
