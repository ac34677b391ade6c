using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// CropContentWindow.xaml mit Codebehind 
    /// </summary>
    public partial class CropContentWindow : Window
    {
        private List<String> _validFiles;



        public CropContentWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Returns null when the model reports it is unavailable, otherwise only the picture and
        /// video paths, possibly an empty list. Without a model, files are still checked.
        /// </summary>
        private List<String> GetValidFiles(DragEventArgs e)
        {
            var model = this.DataContext as CropContentWindowModel;
            if ((model != null) && (!model.IsAvailable)) return null;

            var returnValidFiles = new List<String>();

            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                var dragedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (dragedFiles != null)
                {
                    foreach (var item in dragedFiles)
                    {
                        var dataTyp = ContentHelper.ContentTypeCheck(item);
                        if ((dataTyp == ContentType.Picture) || (dataTyp == ContentType.Video))
                            returnValidFiles.Add(item);
                    }
                }
            }
            return returnValidFiles;
        }


        private void Grid_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Built once per entry and reused by DragOver and Drop, so files are classified only
            // once per drag.
            _validFiles = GetValidFiles(e);
            if ((_validFiles != null) && (_validFiles.Count > 0))
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;
            // Handling the preview event stops it from reaching other handlers.
            e.Handled = true;
        }


        private void Grid_PreviewDragOver(object sender, DragEventArgs e)
        {
            if ((_validFiles != null) && (_validFiles.Count > 0))
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;
            e.Handled = true;
        }


        private void Grid_Drop(object sender, DragEventArgs e)
        {
            var model = this.DataContext as CropContentWindowModel;
            if (model != null)
                model.ContentsDroped?.Invoke(this, _validFiles);
        }


        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // A later DragOver refuses until a new DragEnter rebuilds the list.
            _validFiles = null;
        }

    }
}
