/*
 * Bindable state for the previewer. It holds the current TelopModel and turns its colour strings
 * into brushes and an optional drop-shadow effect. It also keeps the scroll start X, end X and
 * duration text that the control sets before each run. Setting Telop calls LoadTelop, which
 * refreshes BackGround, ForeGround and ShadowEffect; each raises change notification only when its
 * value differs. TelopDuration, TelopStartX and TelopEndX notify on every set.
 */
using Garlatix;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace AuthoringTool
{
    /// <summary>
    /// SimpleTelopPreviewer用のビューモデルクラス
    /// </summary>
    public class SimpleTelopPreviewerModel : ViewModel
    {
        #region メンバ変数

        /// <summary>
        /// テロップ
        /// </summary>
        private TelopModel _telop;

        /// <summary>
        /// テロップのポジションX
        /// </summary>
        private double _posX;

        private SolidColorBrush _backGround;

        private SolidColorBrush _foreGround;

        private Color _shadowColor;

        /// <summary>
        /// テロップの再生時間
        /// </summary>
        private string _telopDuration;

        /// <summary>
        /// テロップの開始時点でのX座標
        /// </summary>
        private double _telopStartX;

        /// <summary>
        /// テロップの終了時点でのX座標
        /// </summary>
        private double _telopEndX;

        private DropShadowEffect _effect;

        #endregion メンバ変数

        #region プロパティ

        /// <summary>
        /// テロップ
        /// </summary>
        public TelopModel Telop
        {
            get { return _telop; }

            set
            {
                // The field is assigned before LoadTelop because LoadTelop and GetShadowEffect
                // read the new telop. Telop is notified after the derived brushes, so its
                // listeners see them already updated.
                _telop = value;
                LoadTelop();
                OnPropertyChanged(nameof(Telop));
            }
        }

        /// <summary>
        /// 背景色
        /// </summary>
        public SolidColorBrush BackGround
        {
            set
            {
                // Brushes are compared by reference, so a different brush instance of the same
                // colour still counts as a change and notifies.
                if (_backGround != value)
                {
                    _backGround = value;
                    OnPropertyChanged(nameof(BackGround));
                }
            }
            get
            {
                return _backGround;
            }
        }

        /// <summary>
        /// 文字色
        /// </summary>
        public SolidColorBrush ForeGround
        {
            set
            {
                if (_foreGround != value)
                {
                    _foreGround = value;
                    OnPropertyChanged(nameof(ForeGround));
                }
            }
            get
            {
                return _foreGround;
            }
        }

        /// <summary>
        /// 影の色
        /// </summary>
        public Color ShadowColor
        {
            set
            {
                // Color is a value type compared channel by channel, so setting an equal colour
                // raises nothing.
                if (_shadowColor != value)
                {
                    _shadowColor = value;
                    OnPropertyChanged(nameof(ShadowColor));
                }
            }

            get
            {
                return _shadowColor;
            }
        }

        /// <summary>
        /// テロップのX座標
        /// </summary>
        public double PosX
        {
            set
            {
                if (_posX != value)
                {
                    _posX = value;
                    OnPropertyChanged(nameof(PosX));
                }
            }
            get
            {
                return _posX;
            }
        }

        /// <summary>
        /// 影エフェクト
        /// </summary>
        public DropShadowEffect ShadowEffect
        {
            set
            {
                // Also a reference comparison; LoadTelop creates a new effect whenever the shadow
                // is on, so each reload notifies.
                if (_effect != value)
                {
                    _effect = value;
                    OnPropertyChanged(nameof(ShadowEffect));
                }
            }
            get
            {
                return _effect;
            }
        }

        /// <summary>
        /// テロップの再生時間
        /// </summary>
        public string TelopDuration
        {
            set
            {
                // Has no equality check, so setting the same string again still notifies.
                _telopDuration = value;
                OnPropertyChanged(nameof(TelopDuration));
            }
            get
            {
                return _telopDuration;
            }
        }

        /// <summary>
        /// テロップの開始時点でのX座標
        /// </summary>
        public double TelopStartX
        {
            get { return _telopStartX; }

            set
            {
                _telopStartX = value;
                OnPropertyChanged(nameof(TelopStartX));
            }
        }

        /// <summary>
        /// テロップの終了時点でのX座標
        /// </summary>
        public double TelopEndX
        {
            get { return _telopEndX; }

            set
            {
                _telopEndX = value;
                OnPropertyChanged(nameof(TelopEndX));
            }
        }

        #endregion プロパティ

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SimpleTelopPreviewerModel()
        {
        }

        #endregion コンストラクタ

        #region メソッド

        /// <summary>
        /// 影エフェクトの取得
        /// </summary>
        private DropShadowEffect GetShadowEffect()
        {
            // Direction 315 puts the shadow down and to the right, and BlurRadius 0 gives it a
            // hard edge; ShadowDepth keeps its default.
            var dp = new DropShadowEffect()
            {
                Opacity = 1.0,
                Direction = 315,
                BlurRadius = 0.0
            };

            // ConvertFromString accepts WPF colour strings such as named colours or "#AARRGGBB";
            // an unparsable string throws.
            dp.Color = (Color)ColorConverter.ConvertFromString(Telop.ShadowColor);

            return dp;
        }

        /// <summary>
        /// テロップの読み込み
        /// </summary>
        private void LoadTelop()
        {
            BackGround = ColorToBrushConverter.StringToColor(Telop.BackColor);
            ForeGround = ColorToBrushConverter.StringToColor(Telop.ForeColor);
            // When Shadow is off, the effect is cleared to null so the view shows no shadow.
            ShadowEffect = Telop.Shadow ? GetShadowEffect() : null;
        }

        #endregion メソッド
    }
}
