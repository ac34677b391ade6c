/*
 * Holds the bindable state of a single-layer view: the current program and its selected layer,
 * combo-box choices and selected indexes, the computed preview size, and two label texts derived
 * from the program. Assigning ProgramModel resets the selected layer to layer 1, notifies the
 * derived texts and subscribes to the program's PropertyChanged, whose handler maps property names
 * onto refreshes of those texts. A presenter fills the indexes and the layout size, and setters
 * notify only on an actual change.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
 
using System.Windows;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// Built through the parameterless RoutedEventArgs constructor, so the routed event and source
    /// are left for whoever raises it to set.
    /// </summary>
    public class ContentDropedEventArgs : RoutedEventArgs
    {
        ///<summary>Zone object ID</summary>
        public long LayerID { get; set; }

        ///<summary>Path of content file</summary>
        public SourceFile[] Files { get; set; }

        public ContentDropedEventArgs(long id, SourceFile[] files) : base()
        {
            LayerID = id;
            Files = files;
        }
    }

    /// <summary>
    /// Change notifications pass property names as string literals, so renaming a property means
    /// updating those literals too.
    /// </summary>
    public class SingleLayerControlModel : ViewModel
    {
        /// <summary>
        /// プログラム
        /// </summary>
        private ProgramModel _programModel = null;

        /// <summary>
        /// レイヤー
        /// </summary>
        private LayerModel _layerModel = null;

        /// <summary>
        /// プレビューの幅
        /// </summary>
        public double AreaWidth { get; set; } = 0;

        /// <summary>
        /// プレビューの高さ
        /// </summary>
        public double AreaHeight { get; set; } = 0;

        /// <summary>
        /// 解像度コンボボックス選択肢
        /// </summary>
        public List<LayoutResolution> ResolutionComboItems { get; set; } 

        /// <summary>
        /// 拡大方式コンボボックス選択肢
        /// </summary>
        public List<string> ScallingComboItems { get; private set; }

        /// <summary>
        /// 表示方向コンボボックス選択肢
        /// </summary>
        public List<string> DirectionComboItems { get; private set; }



        /// <summary>
        /// プログラム
        /// </summary>
        public ProgramModel ProgramModel
        {
            get
            {
                return this._programModel;
            }

            // Assigning the same instance does nothing; assigning null clears the layer through
            // the null-conditional call and leaves no subscription.
            set
            {
                // Unhooks the old program only when a different instance is assigned, so the
                // same instance stays subscribed and keeps refreshing the texts.
                if (this._programModel != null && this._programModel != value)
                {
                    this._programModel.PropertyChanged -= this.ProgramModel_PropertyChanged;
                }

                if (this._programModel != value)
                {
                    this._programModel = value;

                    // レイヤー全体を選択する
                    this.LayerModel = this._programModel?.GetLayerModel(1L);

                    // The layer is assigned before these notifications so that a re-read of
                    // ContentNumText counts the new layer's files.
                    this.OnPropertyChanged("ProgramModel");
                    this.OnPropertyChanged("ContentNumText");
                    this.OnPropertyChanged("ProgramPlayTimeText");

                    // Subscribing only after the notifications, and only to a non-null program,
                    // keeps the handler on the current program alone.
                    if (this._programModel != null)
                    {
                        this._programModel.PropertyChanged += this.ProgramModel_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// レイヤー
        /// </summary>
        public LayerModel LayerModel
        {
            get
            {
                return this._layerModel;
            }

            set
            {
                // ContentNumText is not notified here, so a layer switch alone leaves the count
                // text as it was until the program raises an event.
                if (this._layerModel != value)
                {
                    this._layerModel = value;

                    this.OnPropertyChanged("LayerModel");
                }
            }
        }

        /// <summary>
        /// Set to -1 by the presenter when there is no program, which leaves the combo with nothing
        /// selected; other values index ResolutionComboItems.
        /// </summary>
        private int _resolutionSelectedIndex;
        /// <summary>
        /// 解像度コンボボックス選択肢index
        /// </summary>
        public int ResolutionSelectedIndex
        {
            get { return _resolutionSelectedIndex; }
            set
            {
                if (_resolutionSelectedIndex != value)
                {
                    _resolutionSelectedIndex = value;
                    OnPropertyChanged("ResolutionSelectedIndex");
                }
            }
        }

        private int _directionSelectedIndex;
        /// <summary>
        /// 表示方向コンボボックス選択肢index
        /// </summary>
        public int DirectionSelectedIndex
        {
            get { return _directionSelectedIndex; }
            set
            {
                if (_directionSelectedIndex != value)
                {
                    _directionSelectedIndex = value;
                    OnPropertyChanged("DirectionSelectedIndex");
                }
            }
        }

        private double _layoutWidth;
        /// <summary>
        /// レイアウトのサイズ
        /// </summary>
        public double LayoutWidth
        {
            get { return this._layoutWidth; }
            set
            {
                if (this._layoutWidth != value)
                {
                    this._layoutWidth = value;
                    this.OnPropertyChanged("LayoutWidth");
                }
            }
        }

        private double _layoutHeight;
        /// <summary>
        /// レイアウトのサイズ
        /// </summary>
        public double LayoutHeight
        {
            get { return this._layoutHeight; }
            set
            {
                if (this._layoutHeight != value)
                {
                    this._layoutHeight = value;
                    this.OnPropertyChanged("LayoutHeight");
                }
            }
        }

        /// <summary>
        /// 選択レイヤーコンテンツ数。
        /// </summary>
        public string ContentNumText
        {
            get
            {
                // Example: a selected layer with 3 content files gives Label_ContentNum followed
                // directly by 3; no layer gives a dash; no program gives an empty text.
                string num = this.LayerModel == null ? "-" :
                    this.LayerModel.ContentFileModelList.Count.ToString();

                return this.ProgramModel != null ? string.Format("{0}{1}", Properties.Resources.Label_ContentNum, num) : string.Empty;
            }
        }

        /// <summary>
        /// 再生時間テキスト。
        /// </summary>
        public string ProgramPlayTimeText
        {
            get
            {
                return this.ProgramModel != null ? string.Format("{0} : {1}",
                    Properties.Resources.Label_ProgramPlayTime, this.ProgramModel.PlayTime) : string.Empty;
            }
        }

        /// <summary>
        /// 単一レイヤーコントロールモデル。
        /// </summary>
        public SingleLayerControlModel()
        {
            // The presenter finds the resolution index with IndexOf on this list, so a resolution
            // missing from it yields -1.
            ResolutionComboItems = Define.ResolutionList.Values.ToList();
            ScallingComboItems = Define.ScallingTextDic.Values.ToList();
            // The presenter casts LayoutDirection to int and uses it as the index into this list,
            // so the dictionary's value order has to follow the enum's numeric values.
            DirectionComboItems = Define.DirectionTextDic.Values.ToList();
        }

        /// <summary>
        /// プログラムプロパティ変更
        /// </summary>
        /// <param name="sender">送信</param>
        /// <param name="e">イベント</param>
        private void ProgramModel_PropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            // LayerProperty refreshes the count; ContentNumProperty or LayersProperty refresh both
            // texts; ContentPlayTimeProperty refreshes the play time. Each check is an independent
            // if, and other names are ignored.
            string name = e.PropertyName;

            if (string.Compare(name, ProgramModel.LayerProperty) == 0)
            {
                this.OnPropertyChanged("ContentNumText");
            }

            if (string.Compare(name, LayerModel.ContentNumProperty) == 0
                || string.Compare(name, ProgramModel.LayersProperty) == 0)
            {
                this.OnPropertyChanged("ContentNumText");
                this.OnPropertyChanged("ProgramPlayTimeText");
            }

            if (string.Compare(name, LayerModel.ContentPlayTimeProperty) == 0)
            {
                this.OnPropertyChanged("ProgramPlayTimeText");
            }
        }
    }
}
