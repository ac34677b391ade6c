using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AuthoringTool
{
    /// <summary>
    /// The program window: the programs of a group, the editor of the selected program (the
    /// single-layer editor also shows multi-display programs, zoomed by MultiLayoutScale) and the
    /// registered source files, which are dragged onto layers. ProgramWindowPresenter handles
    /// what the window reports.
    /// </summary>
    public partial class ProgramWindow : Window
    {
        private Point? _dragStartPoint;

        public event EventHandler ProgramSelectionChanged;

        public event EventHandler ProgramGroupSelectionChanged;

        public event EventHandler ShowPreviewReq;

        public event EventHandler ShowScheduleReq;

        /// <summary>Files dropped on the source-file list (a string[] of paths).</summary>
        public event EventHandler<object> ContentsDroped;

        /// <summary>Source files dropped on a layer (ContentDropedEventArgs).</summary>
        public event RoutedEventHandler ContentDroped;

        private ProgramWindowModel ViewModel => DataContext as ProgramWindowModel;

        /// <summary>The zoom of a multi-display program's layout, in percent of its pixels.</summary>
        public int MultiLayoutScale
        {
            get { return MultiScale.Value; }
            set { MultiScale.Value = value; }
        }

        public ProgramWindow()
        {
            InitializeComponent();
            ((INotifyPropertyChanged)SingleLayer.DataContext).PropertyChanged += (sender, e) => ApplyMultiLayoutScale();
        }

        /// <summary>Web contents are added through the web contents dialog only.</summary>
        public static bool IsWebContent(string path)
        {
            var type = ContentHelper.ContentTypeCheck(path);
            return type == ContentType.Html || type == ContentType.Url;
        }

        /// <summary>The source-file list was replaced: the selection-dependent buttons are checked again.</summary>
        public void OnSourceFilesUpdated(object sender, EventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Draws a multi-display program's wall at MultiLayoutScale percent of its pixels; other
        /// programs keep the editor's fitted size.
        /// </summary>
        private void ApplyMultiLayoutScale()
        {
            var programModel = ViewModel?.SingleLayerProgramModel;
            var layoutWidth = SingleLayer.LayoutCanvas.Width;
            double scale = 1;
            if (programModel != null && ViewModel.IsMultiDisplayProgram && layoutWidth > 0)
            {
                var layer = programModel.GetLayerModel(1L);
                scale = layer == null ? 1 : MultiLayoutScale / 100.0 * (double)layer.Width / layoutWidth;
            }
            SingleLayer.LayoutCanvas.LayoutTransform = new ScaleTransform(scale, scale);
            SingleLayer.ResolutionCombo.IsEnabled = SingleLayer.DirectionCombo.IsEnabled = !(ViewModel?.IsMultiDisplayProgram ?? false);
        }

        private void MultiScale_ValueChanged(object sender, RoutedEventArgs e)
        {
            ApplyMultiLayoutScale();
        }

        private void ProgramGroupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProgramGroupSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ProgramListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProgramSelectionChanged?.Invoke(this, EventArgs.Empty);
            ApplyMultiLayoutScale();
        }

        private void Layer_ContentDroped(object sender, RoutedEventArgs e)
        {
            ContentDroped?.Invoke(sender, e);
        }

        private void Layer_ShowPreview(object sender, RoutedEventArgs e)
        {
            ShowPreviewReq?.Invoke(this, EventArgs.Empty);
        }

        private void Layer_ShowSchedule(object sender, RoutedEventArgs e)
        {
            ShowScheduleReq?.Invoke(this, EventArgs.Empty);
        }

        private void ContextEdit_Click(object sender, RoutedEventArgs e)
        {
            if (SourceList.SelectedItem is SourceFileModel model)
            {
                ViewModel?.ContextEditCommand?.Invoke(this, model);
            }
        }

        private void ContextPreview_Click(object sender, RoutedEventArgs e)
        {
            if (SourceList.SelectedItem is SourceFileModel model)
            {
                ViewModel?.ContextPreviewCommand?.Invoke(this, model);
            }
        }

        private void SourceList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(SourceList);
        }

        /// <summary>Dragging the selected source files carries them as SourceFile[] under FileDragDropData.</summary>
        private void SourceList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || !_dragStartPoint.HasValue)
            {
                return;
            }
            var offset = e.GetPosition(SourceList) - _dragStartPoint.Value;
            if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            _dragStartPoint = null;
            var files = SourceList.SelectedItems.OfType<SourceFileModel>().Select(model => model.SourceFile).ToArray();
            if (files.Length > 0)
            {
                DragDrop.DoDragDrop(SourceList, new DataObject("FileDragDropData", files), DragDropEffects.Copy);
            }
        }

        private void SourceList_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private void SourceList_Drop(object sender, DragEventArgs e)
        {
            // Web contents are left out as by the Add button; they are added through the web contents dialog.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            {
                ContentsDroped?.Invoke(this, paths.Where(path => !IsWebContent(path)).ToArray());
            }
        }
    }
}
