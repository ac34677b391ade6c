using Garlatix;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// 地図情報を格納するクラス
    /// </summary>
    public class LayerMapControlModel : ViewModel
    {
        #region Fields

        private ProgramModel _programModel;

        private ObservableCollection<LayerImage> _layerImages;

        #endregion

        #region Properties

        /// <summary>
        /// LayerButtonを取得、設定する。
        /// </summary>
        public ICommand LayerButton { get; set; }

        /// <summary>
        /// ProgramModelを取得、設定する。
        /// </summary>
        public ProgramModel ProgramModel
        {
            get
            {
                return _programModel;
            }
            set
            {
                // The old handler is removed only when a different model is assigned, so assigning
                // the same model again neither subscribes twice nor drops the subscription.
                if (_programModel != null && _programModel != value)
                {
                    _programModel.PropertyChanged -=
                        new PropertyChangedEventHandler(ProgramModel_PropertyChanged);
                }

                // Assigning the same model again keeps its existing subscription, because the
                // handler is removed and re-added only when the value differs.
                if (_programModel != value)
                {
                    _programModel = value;

                    if (_programModel != null)
                    {
                        _programModel.PropertyChanged +=
                            new PropertyChangedEventHandler(ProgramModel_PropertyChanged);
                    }
                }
            }
        }

        /// <summary>
        /// レイアウト情報に登録されたコンテンツ(レイヤーイメージ)を取得する。
        /// </summary>
        public ObservableCollection<LayerImage> LayerImageList
        {
            get
            {
                return _layerImages;
            }
            set
            {
                if(_layerImages != value)
                {
                    _layerImages = value;
                    OnPropertyChanged("LayerImageList");
                }
            }
        }

        /// <summary>
        /// レイアウトのスケールやサイズを取得する。
        /// </summary>
        public ProgramMapLayout MapLayout { get; set; }

        /// <summary>
        /// A public delegate field. It is raised with null arguments when the program model's
        /// layers change.
        /// </summary>
        public EventHandler<object> LayersPropertyChanged;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LayerMapControlModel()
            : base()
        {
            LayerImageList = new ObservableCollection<LayerImage>();
        }
        #endregion

        #region Event Handlers

        private void ProgramModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, ProgramModel.LayersProperty) == 0)
            {
                // A null check covers the case where no listener is attached.
                LayersPropertyChanged?.Invoke(null, null);
            }
        }

        #endregion
    }
}
