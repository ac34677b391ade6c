/*
 * Wraps one LayerModel for display on a scaled layout canvas, and exposes its size and position
 * twice. Physical values read and write the layer model directly, and Canvas values pass them
 * through Utilities conversions with the current LayoutScale. Writing a Canvas value converts it
 * back and goes through the matching Physical setter, which stores it on the model and raises both
 * names. The constructor subscribes to the model's PropertyChanged and forwards selection,
 * overlap, position and size changes under this class's property names. The model must therefore
 * be set before any of these properties is read.
 */
using Garlatix;
using System;
using System.ComponentModel;

namespace AuthoringTool
{
    /// <summary>
    /// Inherits change notification from ViewModel. Every property name passed to OnPropertyChanged
    /// here is a literal string, so renaming a property means editing those strings too.
    /// </summary>
    public class LayerImageModel : ViewModel
    {
        #region Constants

        /// <summary>
        /// レイヤの最小一辺のサイズ
        /// </summary>
        public static Int32 LayerMinSide = 50;

        #endregion

        #region Fields

        /// <summary>
        /// 内部で扱うレイヤー情報。
        /// </summary>
        private LayerModel _layerModel = null;

        /// <summary>
        /// Display name, rebuilt from a resource prefix plus the model's Id whenever a different
        /// model is assigned through LayerModel.
        /// </summary>
        private string _layerName = null;

        /// <summary>
        /// Starts at 0 and is set to 1 by the constructor, so Canvas conversions no longer see the
        /// initial 0 once construction finishes.
        /// </summary>
        private decimal _layoutScale = 0;
        #endregion


        #region Properties

        /// <summary>
        /// The setter raises CanvasWidth as well, because the canvas width is derived from this
        /// value; the same pairing holds for the other three Physical properties.
        /// </summary>
        public decimal PhysicalWidth
        {
            get
            {
                return _layerModel.Width;
            }
            set
            {
                // Writes and notifies only on an actual change, so a binding that writes back the
                // same value stops here.
                if (_layerModel.Width != value)
                {
                    _layerModel.Width = value;
                    OnPropertyChanged("PhysicalWidth");
                    OnPropertyChanged("CanvasWidth");
                }
            }
        }

        public decimal PhysicalHeight
        {
            get
            {
                return _layerModel.Height;
            }
            set
            {
                if (_layerModel.Height != value)
                {
                    _layerModel.Height = value;
                    OnPropertyChanged("PhysicalHeight");
                    OnPropertyChanged("CanvasHeight");
                }
            }
        }

        public decimal PhysicalX
        {
            get
            {
                return _layerModel.PosX;
            }
            set
            {
                if (_layerModel.PosX != value)
                {
                    _layerModel.PosX = value;
                    OnPropertyChanged("PhysicalX");
                    OnPropertyChanged("CanvasX");
                }
            }
        }

        public decimal PhysicalY
        {
            get
            {
                return _layerModel.PosY;
            }
            set
            {
                if (_layerModel.PosY != value)
                {
                    _layerModel.PosY = value;
                    OnPropertyChanged("PhysicalY");
                    OnPropertyChanged("CanvasY");
                }
            }
        }

        public string ToolTip
        {
            get { return ""; }
        }

        public decimal CanvasWidth
        {
            get
            {
                // Recomputed on every read from the stored physical width and LayoutScale; no
                // canvas-side value is cached.
                return ConvertToVirtualValue(PhysicalWidth, LayoutScale);
            }
            set
            {
                // Converted back and routed through PhysicalWidth, so the model holds the only
                // copy and both notifications fire.
                PhysicalWidth = ConvertToPhysicalValue(value, LayoutScale);
            }
        }

        public decimal CanvasHeight
        {
            get
            {
                return ConvertToVirtualValue(PhysicalHeight, LayoutScale);
            }
            set
            {
                PhysicalHeight = ConvertToPhysicalValue(value, LayoutScale);
            }
        }

        public decimal CanvasX
        {
            get
            {
                return ConvertToVirtualValue(PhysicalX, LayoutScale);
            }
            set
            {
                PhysicalX = ConvertToPhysicalValue(value, LayoutScale);
            }
        }

        public decimal CanvasY
        {
            get
            {
                return ConvertToVirtualValue(PhysicalY, LayoutScale);
            }
            set
            {
                PhysicalY = ConvertToPhysicalValue(value, LayoutScale);
            }
        }

        public ContentScalling Scalling
        {
            get
            {
                return _layerModel.Scalling;
            }

            set
            {
                if(_layerModel.Scalling != value)
                {
                    _layerModel.Scalling = value;
                    OnPropertyChanged("Scalling");
                }
            }
        }

        /// <summary>
        /// 選択状態を取得する
        /// </summary>
        public bool IsSelected
        {
            get { return _layerModel.IsSelected; }
        }

        /// <summary>
        /// このコンテンツが他のコンテンツと重なっているか否かを取得する
        /// </summary>
        public bool IsOverlap
        {
            get { return _layerModel.IsOverlap; }
        }

        /// <summary>
        /// レイヤー表示名を取得、または設定する
        /// </summary>
        public string LayerName
        {
            get
            {
                return _layerName;
            }
            set
            {
                if (_layerName != value)
                {
                    _layerName = value;
                    OnPropertyChanged("LayerName");
                }
            }
        }

        /// <summary>
        /// LayerModelを取得する。
        /// </summary>
        public LayerModel LayerModel
        {
            get
            {
                return _layerModel;
            }
            set
            {
                if (_layerModel != value)
                {
                    _layerModel = value;
                    // Id is read right after the assignment, so the new model must not be null.
                    // Only LayerName is refreshed: the PropertyChanged subscription made in the
                    // constructor stays on the model passed there, and no size or position
                    // notifications are raised.
                    LayerName =
                        Properties.Resources.Layer +
                        _layerModel.Id.ToString();
                }
            }
        }

        public decimal LayoutScale
        {
            get
            {
                return _layoutScale;
            }
            set
            {
                if (_layoutScale != value)
                {
                    _layoutScale = value;
                }

                // Notifies all four Canvas properties even when the scale is unchanged, so
                // assigning the same scale still makes bindings re-read their values.
                OnPropertyChanged("CanvasWidth");
                OnPropertyChanged("CanvasHeight");
                OnPropertyChanged("CanvasX");
                OnPropertyChanged("CanvasY");
            }
        }

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LayerImageModel(LayerModel layerModel)
        {
            // レイヤー情報を設定
            LayerModel = layerModel;

            // イベント監視
            LayerModel.PropertyChanged +=
                new PropertyChangedEventHandler(LayerModel_PropertyChanged);

            // Moves the scale from its initial 0 to 1, which also raises the four Canvas
            // notifications.
            LayoutScale = 1;
        }

        #endregion

        #region Helpers

        private decimal ConvertToVirtualValue(decimal value, decimal scale)
        {
            // Delegates to Utilities; every caller in this class passes the current LayoutScale as
            // the scale.
            return Utilities.ConvertToVirtualValue(value, scale);
        }

        private decimal ConvertToPhysicalValue(decimal value, decimal scale)
        {
            return Utilities.ConvertToPhysicalValue(value, scale);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// レイヤー情報が更新された際の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void LayerModel_PropertyChanged(Object sender,
            PropertyChangedEventArgs args)
        {
            // Each check is independent, so one name maps to at most one forwarded notification;
            // names not listed here, such as Scalling, are not forwarded.
            var propName = args.PropertyName;

            if (string.Compare(propName, "IsSelected") == 0)
            {
                OnPropertyChanged("IsSelected");
            }
            if (string.Compare(propName, "IsOverlap") == 0)
            {
                OnPropertyChanged("IsOverlap");
            }
            // Model position and size changes are forwarded only under the Canvas names; the
            // Physical names are raised only by this class's own setters.
            if (string.Compare(propName, "PosX") == 0)
            {
                OnPropertyChanged("CanvasX");
            }
            if (string.Compare(propName, "PosY") == 0)
            {
                OnPropertyChanged("CanvasY");
            }
            if (string.Compare(propName, "Width") == 0)
            {
                OnPropertyChanged("CanvasWidth");
            }
            if (string.Compare(propName, "Height") == 0)
            {
                OnPropertyChanged("CanvasHeight");
            }
        }
        #endregion // Event handlers
    }
}
