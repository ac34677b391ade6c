/*
 * Wraps a pixel size and derives two things from it on demand: the reduced aspect ratio terms and
 * a display label. The ratio divides width and height by their greatest common divisor. The label
 * puts a known name from Define first when the size matches one. Each derived value is cached in a
 * field after its first read. Equality and hashing use only the size.
 */
using System;
using System.Windows;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// LayoutResolutionに対応したレイアウトの大きさを返す
    /// </summary>
    [Serializable]
    public class LayoutResolution
    {
        /// <summary>
        /// Zero and empty mean "not computed yet". Size is set only in the constructor, so a cached
        /// value never goes stale. Because the class is Serializable, the caches are serialized
        /// with it.
        /// </summary>
        private int _gcd;
        private int _wScale;
        private int _hScale;
        private string _text;

        /// <summary>
        /// 解像度幅の大きさを取得する.
        /// </summary>
        public Size Size { get; private set; }

        /// <summary>
        /// 解像度比率の横の大きさを取得する.
        /// </summary>
        public int WidthScale
        {
            get
            {
                if (_wScale == 0)
                {
                    // For 1920x1080 the GCD is 120, so WidthScale is 1920/120 = 16 and HeightScale
                    // is 9.
                    _wScale = GetWidthScale();
                }

                return _wScale;
            }
        }

        /// <summary>
        /// 解像度比率の縦の大きさを取得する.
        /// </summary>
        public int HeightScale
        {
            get
            {
                if (_hScale == 0)
                {
                    _hScale = GetHeightScale();
                }

                return _hScale;
            }
        }

        /// <summary>
        /// テキストを取得する.
        /// null or emptyのときは<Width>x<Height>
        /// </summary>
        public string Text
        {
            get
            {
                if (string.IsNullOrEmpty(_text))
                {
                    _text = GetText();
                    if (string.IsNullOrEmpty(_text))
                    {
                        // A size with no matching name, such as 1000x500, becomes "1000x500". A
                        // named size becomes "<name> (WxH)", for example "XGA (WxH)".
                        _text = $"{Size.Width}x{Size.Height}";
                    }
                    else
                    {
                        //先頭に日本語テキスト+解像度（数値)
                        _text = $"{_text} ({Size.Width}x{Size.Height})";
                    }
                }
                return _text;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resolution">幅</param>
        public LayoutResolution(Size resolution)
        {
            this.Size = resolution;
        }

        /// <summary>
        /// 等価演算
        /// </summary>
        /// <param name="obj">比較オブジェクト</param>
        /// <returns>True:等価</returns>
        public override bool Equals(object obj)
        {
            LayoutResolution ls = obj as LayoutResolution;
            if (ls != null)
            {
                // The widths and heights are doubles compared exactly, so two objects are equal
                // only when both dimensions match exactly.
                if (this.Size.Width == ls.Size.Width)
                {
                    if (this.Size.Height == ls.Size.Height)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// ハッシュを取得する.
        /// </summary>
        /// <returns>ハッシュ値</returns>
        public override int GetHashCode()
        {
            // Uses Size's own hash, so objects that are equal by width and height get equal
            // hashes.
            return Size.GetHashCode();
        }

        /// <summary>
        /// 文字列に変換する
        /// </summary>
        /// <returns>parseに変換した文字列</returns>
        public override string ToString()
        {
            return this.Text;
        }

        /// <summary>
        /// サイズに対する名称を取得する.
        /// </summary>
        /// <returns>名称</returns>
        private string GetText()
        {
            Size size = this.Size;
            string d = string.Empty;
            // Each size is compared in turn with the Define constants. The first match gives the
            // name, and no match leaves an empty string for Text to handle.
            if (size == Define.Display_4K)
            {
                d = "4K";
            }
            else if (size == Define.Display_FullHD)
            {
                d = "Full HD";
            }
            else if (size == Define.Display_720P)
            {
                d = "720p";
            }
            else if (size == Define.Display_XGA)
            {
                d = "XGA";
            }
            else if (size == Define.Display_SVGA)
            {
                d = "SVGA";
            }
            else if (size == Define.Display_480P)
            {
                d = "480p";
            }
            else if (size == Define.Display_VGA)
            {
                d = "VGA";
            }


            return d;
        }

        /// <summary>
        /// 横の比率の大きさを求める.
        /// </summary>
        /// <returns>横の大きさ</returns>
        private int GetWidthScale()
        {
            // Size is cast to int before dividing, so any fractional part of the width is dropped.
            return (int)Size.Width / GetGCD();
        }

        /// <summary>
        /// 縦の比率の大きさを求める.
        /// </summary>
        /// <returns>縦の大きさ</returns>
        private int GetHeightScale()
        {
            return (int)Size.Height / GetGCD();
        }

        /// <summary>
        /// 最大公約数を求める.
        /// </summary>
        /// <returns>最大公約数</returns>
        private int GetGCD()
        {
            if (_gcd == 0)
            {
                // Computed once and shared by both scale getters.
                _gcd = Utilities.Gcd((int)this.Size.Width, (int)this.Size.Height);
            }

            return _gcd;
        }
    }

}
