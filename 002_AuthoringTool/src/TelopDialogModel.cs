using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace AuthoringTool
{
    /// <summary>
    /// The telop dialog's model. Every setting writes the edited Telop; a change of the text or
    /// of the font raises TelopWidthChanged and TelopHeightChanged, so the presenter measures
    /// the telop again.
    /// </summary>
    public class TelopDialogModel : ViewModel
    {
        private Telop _previewTelop;
        private List<FontFamily> _fontFamilies = new List<FontFamily>();
        private int _fontSelectedIndex = -1;
        private bool _playing;
        private int _telopWidth;
        private int _telopHeight;

        public event EventHandler<object> TelopWidthChanged;

        public event EventHandler<object> TelopHeightChanged;

        /// <summary>The telop being edited; it is what Save writes.</summary>
        public Telop Telop { get; private set; }

        /// <summary>The copy the preview plays.</summary>
        public Telop PreviewTelop
        {
            get { return _previewTelop; }
            set { SetValue(ref _previewTelop, value); }
        }

        /// <summary>Play / stop of the preview.</summary>
        public ICommand PlayButtonCommand { get; set; }

        /// <summary>Colour buttons; the parameter is ForeGround, BackGround or Shadow.</summary>
        public ICommand ColorButtonClicked { get; set; }

        /// <summary>The name the telop is registered under.</summary>
        public string ContentName
        {
            get { return Telop.Name; }
            set { if (Telop.Name != value) { Telop.Name = value; OnPropertyChanged(); } }
        }

        public string TelopText
        {
            get { return Telop.Text; }
            set { if (Telop.Text != value) { Telop.Text = value; OnPropertyChanged(); RaiseSizeChanged(); } }
        }

        public List<FontFamily> FontFamilies
        {
            get { return _fontFamilies; }
            set { SetValue(ref _fontFamilies, value); }
        }

        public int FontSelectedIndex
        {
            get { return _fontSelectedIndex; }
            set
            {
                if (SetValue(ref _fontSelectedIndex, value) && value >= 0 && value < FontFamilies.Count)
                {
                    FontFamilySource = FontFamilies[value].Source;
                }
            }
        }

        public string FontFamilySource
        {
            get { return Telop.FontFamilySource; }
            set { if (Telop.FontFamilySource != value) { Telop.FontFamilySource = value; OnPropertyChanged(); RaiseSizeChanged(); } }
        }

        public int FontSize
        {
            get { return Telop.FontSize; }
            set { if (Telop.FontSize != value) { Telop.FontSize = value; OnPropertyChanged(); RaiseSizeChanged(); } }
        }

        /// <summary>HTML colour of the text.</summary>
        public string ForeColor
        {
            get { return Telop.ForeColor; }
            set { if (Telop.ForeColor != value) { Telop.ForeColor = value; OnPropertyChanged(); } }
        }

        public string BackColor
        {
            get { return Telop.BackColor; }
            set { if (Telop.BackColor != value) { Telop.BackColor = value; OnPropertyChanged(); } }
        }

        public string ShadowColor
        {
            get { return Telop.ShadowColor; }
            set { if (Telop.ShadowColor != value) { Telop.ShadowColor = value; OnPropertyChanged(); } }
        }

        public bool Shadow
        {
            get { return Telop.Shadow; }
            set { if (Telop.Shadow != value) { Telop.Shadow = value; OnPropertyChanged(); } }
        }

        public double Opacity
        {
            get { return Telop.Opacity; }
            set { if (Telop.Opacity != value) { Telop.Opacity = value; OnPropertyChanged(); } }
        }

        /// <summary>The position of the telop's speed in Define.TelopSpeedTextDic.</summary>
        public int Speed
        {
            get { return Define.TelopSpeedTextDic.Keys.ToList().IndexOf(Telop.Speed); }
            set
            {
                if (value >= 0 && value < Define.TelopSpeedTextDic.Count && Speed != value)
                {
                    Telop.Speed = Define.TelopSpeedTextDic.Keys.ElementAt(value);
                    OnPropertyChanged();
                }
            }
        }

        public bool Playing
        {
            get { return _playing; }
            set { SetValue(ref _playing, value); }
        }

        /// <summary>The measured width of the telop in pixels.</summary>
        public int TelopWidth
        {
            get { return _telopWidth; }
            set { SetValue(ref _telopWidth, value); }
        }

        public int TelopHeight
        {
            get { return _telopHeight; }
            set { SetValue(ref _telopHeight, value); }
        }

        /// <summary>A model of the telop, or of a new default telop when none is given.</summary>
        public TelopDialogModel(Telop telop)
        {
            Telop = telop ?? new Telop();
        }

        private void RaiseSizeChanged()
        {
            TelopWidthChanged?.Invoke(this, Telop);
            TelopHeightChanged?.Invoke(this, Telop);
        }
    }
}
