/*
 * Wraps a Telop for binding and exposes its text, colours, opacity, font and shadow flag as
 * read-through properties. FontSize is the only writable one; it writes straight into the wrapped
 * Telop and notifies. SourceFontSize keeps the size captured at construction as an unscaled base.
 */
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// テロップのビューモデルクラス
    /// </summary>
    public class TelopModel : ViewModel
    {
        #region プロパティ

        /// <summary>
        /// 元となるテロップ
        /// </summary>
        public Telop Source { set; get; }

        /// <summary>
        /// Not updated by the FontSize setter, so rescaling always starts from the size at
        /// construction. For example, a base of 40 scaled by 0.5 and then by 2 gives 20 and then
        /// 80, not 40.
        /// </summary>
        private int _sourceFontSize;

        /// <summary>
        /// 元となるテロップのフォントサイズ
        /// </summary>
        public int SourceFontSize
        {
            get { return _sourceFontSize; }
        }

        /// <summary>
        /// フォントサイズ
        /// </summary>
        public int FontSize
        {
            get { return Source.FontSize; }
            set
            {
                // Changes the source Telop itself, so every holder of that object sees the new
                // size.
                Source.FontSize=value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// テロップ文字列
        /// </summary>
        public string Text
        {
            get { return Source.Text; }
        }

        /// <summary>
        /// 文字色
        /// </summary>
        public string ForeColor
        {
            get { return Source.ForeColor; }
        }

        public string BackColor
        {
            get { return Source.BackColor; }
        }

        public string ShadowColor
        {
            get { return Source.ShadowColor; }
        }

        public double Opacity
        {
            get { return Source.Opacity; }
        }

        /// <summary>
        /// フォントパス
        /// </summary>
        public string FontFamily
        {
            get { return Source.FontFamilySource; }
        }

        public bool Shadow
        {
            get { return Source.Shadow; }
        }

        #endregion プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="source">元情報としたいテロップ</param>
        public TelopModel(Telop source)
        {
            Source = source;
            // Reads source.FontSize at once, so source must be non-null.
            _sourceFontSize = source.FontSize;
        }

        #endregion コンストラクタ
    }
}
