using Garlatix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AuthoringTool
{
    /// <summary>
    /// ContentsScheduleDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ContentsScheduleDialog : Garlatix.Dialog
    {

        ContentsScheduleDialogPresenter _presenter;

        private ContentsScheduleDialogModel ViewModel
        {
            get { return _presenter.ViewModel; }
        }

        public ProgramModel ProgramModel
        {
            get { return ViewModel.ProgramModel; }
            set
            {
                ViewModel.ProgramModel = value;
                _presenter.ProgramChanged();
            }
        }

        /// <summary>
        /// This is raised on the dialog itself, so with Tunnel routing only the dialog and its
        /// ancestors see it.
        /// </summary>
        public static RoutedEvent ContentsDropedEvent = EventManager.RegisterRoutedEvent("ContentsDroped", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(ContentsScheduleDialog));

        public ContentsScheduleDialog()
        {
            // The presenter must exist before anything reads ViewModel, which goes through
            // _presenter. DataContext is set before InitializeComponent so XAML bindings resolve
            // against the model from the start.
            this._presenter = new ContentsScheduleDialogPresenter(this);
            this._presenter.UpdateTimeTable += UpdateTimeTable;

            this.DataContext = ViewModel;

            InitializeComponent();

            // The ScrollViewer spans this column too, so the column is sized to the system
            // vertical scroll bar width.
            this.ScrollMargin.Width = new GridLength(SystemParameters.VerticalScrollBarWidth);
        }

        public void Show(Window owner, ProgramModel program)
        {
            // The zoom of the slider is applied first, so the layers are drawn at its scale.
            ViewModel.Scale = ScaleSlider.Value;
            _presenter.ScaleUpdated();
            // ProgramChanged runs here, before the owner is set and the dialog is shown.
            this.ProgramModel = program;
            this.Owner = owner;

            this.Show();
        }

        private void RaiseContentsDroped(long layerID, SourceFile[] files)
        {
            var newEventArgs = new ContentDropedEventArgs(layerID, files);
            newEventArgs.RoutedEvent = ContentsDropedEvent;

            this.RaiseEvent(newEventArgs);
        }


        public event RoutedEventHandler ContentsDroped
        {
            add { this.AddHandler(ContentsDropedEvent, value); }
            remove { this.RemoveHandler(ContentsDropedEvent, value); }
        }




        private void UpdateTimeTable(object sender, object data)
        {
            // Any other payload leaves the current labels as they are.
            var newData = data as List<string>;
            if(null != newData)
            {
                this.TimeLinePanel.Children.Clear();

                foreach(var timeString in newData)
                {
                    var newLabel = new Label();
                    newLabel.Content = timeString;
                    // Each label uses the row height so it lines up with its time line row.
                    newLabel.Height = this.ViewModel.PlayTimeLineRowHeight;

                    this.TimeLinePanel.Children.Add(newLabel);
                }
            }
        }

        private void DataGrid_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if(sender is DataGrid)
            {
                // 親を走査してScrollViewerを取得し直接スクロールする
                for (UIElement parent = sender as UIElement; parent != null; parent = VisualTreeHelper.GetParent(parent) as UIElement)
                {
                    if (parent is ScrollViewer)
                    {
                        var scroollViewer = (ScrollViewer)parent;
                        // Delta is usually 120 per wheel notch, so one notch scrolls 40 units. A
                        // negative Delta (wheel toward the user) raises the offset and scrolls
                        // down.
                        scroollViewer.ScrollToVerticalOffset(scroollViewer.VerticalOffset - e.Delta / 3);

                        break;
                    }
                }
            }
        }

        private void UserControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var newSender = sender as ContentsScheduleControl;            
            if(null != newSender)
            {
                var layerModel = newSender.LayerModel;
                var contentsFileImage = newSender.GetContentsFileImage(e.GetPosition(newSender));

                _presenter.AfterContentScheduleControlMouseDown(layerModel, contentsFileImage);
            }
        }

        private void ScheduleScaleSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Scale = ScaleSlider.Value;
            _presenter.ScaleUpdated();
        }

        private void ContentsScheduleControl_DragEnter(object sender, DragEventArgs e)
        {
            var newSender = sender as ContentsScheduleControl;
            if(null != newSender)
            {
                if(null == newSender.LayerModel)
                {
           

                    // A control with no layer never accepts a drop.
                    e.Effects = System.Windows.DragDropEffects.None;
                }
                else
                {
                    // A missing or mistyped payload gives null here.
                    var dropedFiles = e.Data.GetData("FileDragDropData") as SourceFile[];
                    var availableFiles = ProgramModel.GetAvailableFiles(newSender.LayerModel.Id, dropedFiles);
                    if (null != availableFiles && availableFiles.Count() > 0)
                    {
                        // Copy is allowed only when at least one dropped file fits this layer.
                        e.Effects = System.Windows.DragDropEffects.Copy;
                    }
                    else
                    {
                        e.Effects = System.Windows.DragDropEffects.None;
                    }
                }

                // Marking the event handled keeps later handling from overriding the effect chosen
                // here.
                e.Handled = true;
            }
        }

        private void ContentsScheduleControl_Drop(object sender, DragEventArgs e)
        {
            var newSender = sender as ContentsScheduleControl;
            if(null != newSender && null != newSender.LayerModel)
            {
                var dropedFiles = e.Data.GetData("FileDragDropData") as SourceFile[];
                var availableFiles = ProgramModel.GetAvailableFiles(newSender.LayerModel.Id, dropedFiles);

                if (null != availableFiles && availableFiles.Count() > 0)
                {
                    // The event is raised only with a non-empty set of files that the layer
                    // accepts.
                    RaiseContentsDroped(newSender.LayerModel.Id, availableFiles);
                }
            }
        }

        /// <summary>
        /// The XAML wires this to both PreviewDragEnter and PreviewDragOver, so the effect is
        /// recomputed on every move.
        /// </summary>
        private void ContentListView_PreviewDragEnter(object sender, DragEventArgs e)
        {
            if (null != ViewModel.SelectedLayerModel)
            {
                var dropedFiles = e.Data.GetData("FileDragDropData") as SourceFile[];
                var availableFiles = ProgramModel.GetAvailableFiles(ViewModel.SelectedLayerModel.Id, dropedFiles);
                if (null != availableFiles && availableFiles.Count() > 0)
                {
                    e.Effects = System.Windows.DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = System.Windows.DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void ContentListView_Drop(object sender, DragEventArgs e)
        {
          if (null == ViewModel.SelectedLayerModel)
            {
                return;
            }
            var layerID = ViewModel.SelectedLayerModel.Id;
            // Only drops that reach the grid itself add content.
            if (sender is System.Windows.Controls.DataGrid)
            {
                var dropedFiles = e.Data.GetData("FileDragDropData") as SourceFile[];
                var availableFiles = ProgramModel.GetAvailableFiles(layerID, dropedFiles);

                if (null != availableFiles && availableFiles.Count() > 0)
                {
                    RaiseContentsDroped(layerID, availableFiles);
                }
            }
        }

        private void ContentListView_TargetChanged(object sender, RoutedEventArgs e)
        {
            var newSender = sender as NumericUpDown;
            if(null != newSender)
            {
                // The spinner's Tag carries the row's content model.
                var newTag = newSender.Tag as ContentFileModel;
                if(null != newTag)
                {
                    ViewModel.SetContentFileMaxPlayTime(newTag);
                }
            }
        }

        private void Dialog_Closing(object sender, CancelEventArgs e)
        {
            // These run on every Closing, even if a later handler cancels the close.
            var appSettings = SettingsManager.Instance.ApplicationSettings;
            appSettings.ContentsScheduleWidth = this.Width;
            appSettings.ContentsScheduleHeight = this.Height;
            appSettings.ContentScheduleScale = this.ScaleSlider.Value;
        }

        private void ScrollViewer_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Delete)
            {
                // Delete in the schedule area and Delete on a grid row both call the same removal.
                _presenter.RemoveContents();
            }
        }

        private void DataGridRow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                _presenter.RemoveContents();
            }
        }
    }
}
