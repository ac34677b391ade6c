/*
 * Wraps a ContentFileModel for the schedule canvas, where the drawn height comes from the play
 * time. Resizing an item changes the wrapped model's play time. The model's PropertyChanged events
 * are forwarded, so the drawn item follows edits made elsewhere.
 */
using Garlatix;
using System.ComponentModel;

namespace AuthoringTool
{
    /// <summary>
    /// A content drawn in the contents schedule: its height is its play time times SecondPerPx
    /// (pixels per second), so setting the height sets the play time in whole seconds.
    /// </summary>
    public class ContentsFileImageModel : ViewModel
    {
        private int _secondPerPx;

        public ContentFileModel ContentFileModel { get; private set; }

        public int PlayTime => ContentFileModel.PlayTime;

        public string Name => ContentFileModel.Name;

        public bool IsSelected => ContentFileModel.IsSelected;

        public int SecondPerPx
        {
            get { return _secondPerPx; }
            set
            {
                if (SetValue(ref _secondPerPx, value))
                {
                    OnPropertyChanged(nameof(CanvasHeight));
                }
            }
        }

        public double CanvasHeight
        {
            // For example, a 12 s content at 10 gives a height of 120.
            get { return PlayTime * SecondPerPx; }
            set
            {
                // With a zero scale no play time can be derived, so the resize is ignored.
                if (SecondPerPx > 0)
                {
                    // The cast truncates: a height of 125 at 10 gives 12 s, which then redraws at
                    // 120.
                    ContentFileModel.PlayTime = (int)(value / SecondPerPx);
                }
            }
        }

        public ContentsFileImageModel(ContentFileModel contentFileModel, int secondPerPx)
        {
            ContentFileModel = contentFileModel;
            _secondPerPx = secondPerPx;
            // The subscription keeps the drawn height in step when the play time is edited outside
            // the canvas.
            ContentFileModel.PropertyChanged += ContentFileModel_PropertyChanged;
        }

        private void ContentFileModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ContentFileModel.PlayTime))
            {
                OnPropertyChanged(nameof(PlayTime));
                OnPropertyChanged(nameof(CanvasHeight));
            }
            else if (e.PropertyName == nameof(ContentFileModel.IsSelected))
            {
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
