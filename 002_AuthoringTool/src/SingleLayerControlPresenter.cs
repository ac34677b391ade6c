/*
 * Moves combo-box choices into the program and its layer, and sizes the preview to fit the view.
 * ProgramModelUpdated copies the program's resolution and direction into the view model's selected
 * indexes, then recomputes the layout. SetResolution and SetDirection work the other way: after an
 * optional warning dialog they write the program, copy the resolution into the selected layer's
 * size and rescale the preview. If the user declines, the combo index is reloaded from the
 * unchanged program. All view state lives in the view model created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// レイヤーコントロール
    /// </summary>
    public class SingleLayerControlPresenter
    {
        /// <summary>
        /// Ownerウィンドウ
        /// </summary>
        public Window Owner { get; set; } = null;

        /// <summary>
        /// UpdateLayout subtracts twice this, 32, from both the area width and the area height.
        /// </summary>
        private static int Margin = 16;

        /// <summary>
        /// Both values are read through the view model. Its ProgramModel setter resets the selected
        /// layer to layer 1.
        /// </summary>
        ProgramModel ProgramModel { get { return ViewModel?.ProgramModel; } }
        LayerModel LayerModel { get { return ViewModel?.LayerModel; } }
        public SingleLayerControlModel ViewModel { get; private set; } = null;

        Dictionary<ResolutionKey, LayoutResolution> _resolutionList = Define.ResolutionList;

        /// <summary>
        /// レイヤーコントロールのコンストラクタ
        /// </summary>
        public SingleLayerControlPresenter()
        {
            this.ViewModel = new SingleLayerControlModel();
        }

        #region private メソッド
        /// <summary>
        /// 解像度（LayoutResolution）から解像度キー（ResolutionKey）を得る
        /// </summary>
        /// <param name="resolution">解像度</param>
        /// <returns>解像度キー</returns>
        private ResolutionKey GetResolutionKey(LayoutResolution resolution)
        {
            // A resolution not among the dictionary's values is logged and treated as FullHD, so
            // SetResolution may then see it as unchanged.
            if (!this._resolutionList.ContainsValue(resolution))
            {
                Console.WriteLine("Invalid resolution.");
                return ResolutionKey.FullHD;
            }

            return this._resolutionList.First(dic => dic.Value == resolution).Key;
        }

        /// <summary>
        /// 解像度コンボボックスにセットする
        /// </summary>
        private void LoadResolution()
        {
            if(this.ProgramModel == null)
            {
                ViewModel.ResolutionSelectedIndex = -1;
                return;
            }

            // IndexOf gives -1 when the resolution is not in the combo list, which clears the
            // selection.
            LayoutResolution resol = this._resolutionList[this.ProgramModel.Resolution];
            ViewModel.ResolutionSelectedIndex = ViewModel.ResolutionComboItems.IndexOf(resol);
        }

        /// <summary>
        /// ディスプレイ向きコンボボックスにセットする
        /// </summary>
        private void LoadDirection()
        {
            if(this.ProgramModel == null)
            {
                ViewModel.DirectionSelectedIndex = -1;
                return;
            }

            // The enum's numeric value is used directly as the index, so a direction valued 1
            // selects the second DirectionComboItems entry.
            ViewModel.DirectionSelectedIndex = (int)this.ProgramModel.Direction;
        }

        /// <summary>
        /// レイヤー解像度を設定する
        /// </summary>
        private void UpdateLayerModel()
        {
            // This writes the selected layer, while UpdateLayout measures layer 1. The two are the
            // same layer after a program change resets the selection.
            if (this.ProgramModel == null || this.LayerModel == null)
            {
                return;
            }

            var resol = this._resolutionList[this.ProgramModel.Resolution].Size;
            // A 1920 by 1080 size gives a 1080 wide, 1920 high layer when not horizontal.
            if (this.ProgramModel.Direction == LayoutDirection.Horizontal)
            {
                this.LayerModel.Width = (decimal)resol.Width;
                this.LayerModel.Height = (decimal)resol.Height;
            }
            else
            {
                this.LayerModel.Width = (decimal)resol.Height;
                this.LayerModel.Height = (decimal)resol.Width;
            }
        }
        #endregion // private メソッド

        #region public メソッド
        ///<summary>プログラムを更新する</summary>
        public void ProgramModelUpdated()
        {
            this.LoadResolution();
            this.LoadDirection();
            this.UpdateLayout();
        }

        /// <summary>
        /// プレビュー幅、プレビュー高さまで収まるように
        /// レイアウトサイズを求める
        /// </summary>
        public void UpdateLayout()
        {
            if (this.ProgramModel == null)
            {
                return;
            }

            // GetLayerModel(1L) must return a layer, since its size is read without a check. A
            // zero layer width makes the decimal division throw.
            LayerModel layer = this.ProgramModel.GetLayerModel(1L);

            LayoutResolution resol = this._resolutionList[this.ProgramModel.Resolution];
            decimal layerWidth = layer.Width;
            decimal layerHeight = layer.Height;
            decimal areaWidth = (decimal)(this.ViewModel.AreaWidth - SingleLayerControlPresenter.Margin * 2);
            decimal areaHeight = (decimal)(this.ViewModel.AreaHeight - SingleLayerControlPresenter.Margin * 2);

            // プレビューをSingleLayerControlの領域いっぱいに表示できるような倍率
            decimal scale = areaWidth / layerWidth;
            // With a 1920 by 1080 layer in a 368 by 268 area, the height of 207 fits, giving 368
            // by 207. A 1080 by 1920 layer would be 654 high, so the scale becomes 268/1920 and
            // the size 150.75 by 268.
            if (layerHeight * scale > areaHeight)
            {
                scale = areaHeight / layerHeight;
            }

            // Before the area is set, AreaWidth is 0, so the width after margins is -32 and the
            // scale is negative. Clamping gives a 0 by 0 layout.
            scale = scale < 0 ? 0 : scale;

            // メインウィンドウのレイアウトサイズを更新する
            this.ViewModel.LayoutWidth = (double)(layerWidth * scale);
            this.ViewModel.LayoutHeight = (double)(layerHeight * scale);
        }

        /// <summary>
        /// プログラムの解像度を設定する
        /// </summary>
        /// <param name="value">解像度</param>
        public void SetResolution(LayoutResolution value)
        {
            if (this.ProgramModel == null)
            {
                return;
            }

            // 解像度を更新
            ResolutionKey key = this.GetResolutionKey(value);
            if (this.ProgramModel.Resolution == key)
            {// 解像度の更新最適化
                return;
            }

            SettingsManager settingsMgr = SettingsManager.Instance;
            var options = settingsMgr.OptionSettings;

            // Both warnings are checked in turn, so declining the first still shows the second
            // when it applies. Any result other than true, null included, cancels.
            bool update = true;

            // フルHD縦に変更する場合は注意を促す
            if (key == ResolutionKey.FullHD &&
                this.ProgramModel.Direction == LayoutDirection.Vertical)
            {
                // This is the same warning that SetDirection shows when turning vertical at
                // FullHD.
                ProgramWarningMessageBox msg = new ProgramWarningMessageBox(MessageBoxWithCheck.ButtonMode.YesNo);
                bool? checkcontinue = msg.ShowDialog(this.Owner, Properties.Resources.Msg_SingleLayer_SetVerticalFourk);
                if (checkcontinue != true)
                {
                    update = false;
                }
            }

            // フルHDから他の解像度への変更時はコンテンツ有りだと注意を促す
            if (
                this.ProgramModel.Resolution == ResolutionKey.FullHD && key != ResolutionKey.FullHD &&
                this.ProgramModel.CheckUsingFourkContent())
            {
                ProgramWarningMessageBox msg = new ProgramWarningMessageBox(MessageBoxWithCheck.ButtonMode.YesNo);
                bool? checkcontinue = msg.ShowDialog(this.Owner, Properties.Resources.Msg_SingleLayer_SetNotFourk);
                if (checkcontinue != true)
                {
                    update = false;
                }
            }

            // The view's combo has already moved, so reloading puts it back. When confirmed, the
            // resolution is written before UpdateLayerModel, which reads it, and UpdateLayout then
            // scales from layer 1's new size.
            if (!update)
            {
                this.LoadResolution();
                return;
            }

            // プログラムに保存する
            this.ProgramModel.Resolution = key;

            // レイヤーにも保存する
            this.UpdateLayerModel();

            // レイアウトを調整する
            this.UpdateLayout();
        }

        /// <summary>
        /// プログラムのレイアウト向きを設定する
        /// </summary>
        /// <param name="value"></param>
        public void SetDirection(string value)
        {
            if (this.ProgramModel == null)
            {
                return;
            }

            // 更新チェック
            LayoutDirection key = MultiLayerControlPresenter.GetDirectionKey(value);
            if (this.ProgramModel.Direction == key)
            {// 表示方向の更新最適化
                return;
            }

            // 縦に切り替える場合のみ
            if(key == LayoutDirection.Vertical)
            {
                // Only turning vertical at FullHD asks for confirmation; switching to horizontal
                // never prompts.
                bool update = true;

                // フルHDで4K縦に変更する場合は注意を促す
                if(this.ProgramModel.Resolution == ResolutionKey.FullHD)
                {
                    ProgramWarningMessageBox mes = new ProgramWarningMessageBox(MessageBoxWithCheck.ButtonMode.YesNo);
                    bool? checkcontinue = mes.ShowDialog(this.Owner, Properties.Resources.Msg_SingleLayer_SetVerticalFourk);
                    if (checkcontinue != true)
                    {
                        update = false;
                    }
                }

                // Declining restores the combo from the unchanged direction. A confirmed change
                // follows SetResolution's order: program first, then layer size, then layout.
                if (!update)
                {
                    // キャンセルしてコンボの表示を元に戻す
                    this.LoadDirection();
                    return;
                }
            }

            // プログラムへ設定
            this.ProgramModel.Direction = key;

            // レイヤー解像度を設定
            this.UpdateLayerModel();

            // レイアウトを調整する
            this.UpdateLayout();
        }
        #endregion // public メソッド
    }
}
