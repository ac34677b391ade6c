using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AuthoringTool
{
    /// <summary>
    /// MDGridMenu.xaml の相互作用ロジック
    /// </summary>
    public partial class MDGridMenu : Dialog
    {
        /// <summary>
        /// True while the modal colour dialog is open, so the Deactivated event it causes doesn't
        /// hide this menu.
        /// </summary>
        private bool MyColorDialogIsShown;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="gridShowSetting">グリッドを表示するかどうかのフラグ</param>
        public MDGridMenu(bool gridShowSetting)
        {
            InitializeComponent();
            Initialize();
            if (!gridShowSetting)
            {
                // With grid display off, the show checkbox row collapses to zero height. The
                // checkbox still exists and LoadSettings still sets it.
                RootGrid.RowDefinitions[0].Height = new GridLength(0);
            }
        }

        /// <summary>
        /// MDGridメニューを直接ボタンに貼り付ける。
        /// </summary>
        /// <param name="owner">オーナーウィンドウ</param>
        /// <param name="button">貼り付け先になるボタン</param>
        public void Show(Window owner, Button button)
        {
            Owner = owner;
            // Settings are reloaded on every show because the menu is only hidden between uses, so
            // values changed elsewhere appear.
            LoadSettings();
            Show();
            SetMyLocation(button);
        }

        /// <summary>
        /// メニューの表示位置を決定する
        /// </summary>
        /// <param name="button">貼り付け先になるボタン</param>
        private void SetMyLocation(Button button)
        {
            System.Windows.Forms.Screen eventDisplay = null;
            System.Windows.Point buttonPosition = button.PointToScreen(new System.Windows.Point(0, 0));
            double buttonHeight = button.ActualHeight;

            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                // Finds the screen holding the button's top-left corner. Edges are inclusive, so a
                // point on a shared edge matches the first screen listed.
                if (buttonPosition.X >= screen.Bounds.X && buttonPosition.X <= (screen.Bounds.X + screen.Bounds.Width) &&
                    buttonPosition.Y >= screen.Bounds.Y && buttonPosition.Y <= (screen.Bounds.Y + screen.Bounds.Height))
                {
                    eventDisplay = screen;
                    break;
                }
            }

            if (eventDisplay == null)
            {
                // If no screen contains the point, the menu goes at the button's corner without
                // adjustment.
                this.SetPosition(new System.Windows.Point(buttonPosition.X, buttonPosition.Y));
            }
            else
            {
                int rightEnd = eventDisplay.Bounds.X + eventDisplay.Bounds.Width;
                int bottomEnd = eventDisplay.Bounds.Y + eventDisplay.Bounds.Height;

                double x = buttonPosition.X;
                // Keeps the right edge on screen. For example, rightEnd 1920, Width 220 and button
                // X 1800 give x = 1700.
                if ((x + Width) > rightEnd)
                {
                    x = rightEnd - Width;
                }

                // The menu opens below the button, or above it if it would pass the bottom. For
                // example, bottomEnd 1080, button Y 1000, height 30 and menu Height 130 give 1030
                // + 130 > 1080, so y = 870.
                double y = buttonPosition.Y + buttonHeight;
                if ((y + Height) > bottomEnd)
                {
                    y = buttonPosition.Y - Height;
                }

                this.SetPosition(new System.Windows.Point(x, y));
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Initialize()
        {
            // Items are the dictionary keys in enumeration order. LoadSettings relies on the same
            // order to turn a stored value into an index.
            OpacityCombo.ItemsSource = Define.OpacityDic.Keys.ToList();
            ThicknessCombo.ItemsSource = Define.GridThicknessDic.Keys.ToList();
        }

        /// <summary>
        /// Dialogに設定ファイルから読み込んだ情報を反映
        /// </summary>
        private void LoadSettings()
        {
            int index = -1;
            var settings = SettingsManager.Instance.ApplicationSettings;

            string color = settings.GridColor;
            double opacity = settings.GridOpacity;
            int thickness = settings.GridThickness;
            GridShowCheck.IsChecked = settings.GridShow;
            GridColorButton.Background = Utilities.GetColorBrushFromString(color);

            // メニューで表示する順序に合わせて、OpacityDicのキーリストを作成する
            List<string> opacityKeys = Define.OpacityDic.Keys.ToList();
            // A stored value not in the dictionary leaves the selection as it was. If several keys
            // share the value, the first key in enumeration order is selected.
            if (Define.OpacityDic.Values.Contains(opacity))     // バリューに同じものが含まれていないか確認
            {
                string key = Define.OpacityDic.Where((dic) => dic.Value == opacity).FirstOrDefault().Key;
                index = opacityKeys.IndexOf(key);
                OpacityCombo.SelectedIndex = index;
            }

            // メニューで表示する順序に合わせて、ThicknessDicのキーリストを作成する
            List<string> thicknessKeys = Define.GridThicknessDic.Keys.ToList();
            if (Define.GridThicknessDic.Values.Contains(thickness))     // バリューに同じものが含まれていないか確認
            {
                string key = Define.GridThicknessDic.Where((dic) => dic.Value == thickness).FirstOrDefault().Key;
                index = thicknessKeys.IndexOf(key);
                ThicknessCombo.SelectedIndex = index;
            }
        }

        /// <summary>
        /// GridShowCheckBoxのチェック状態を設定に反映しイベントを発行
        /// </summary>
        private void GridShowCheck_Checked(object sender, RoutedEventArgs e)
        {
            SettingsManager.Instance.ApplicationSettings.GridShow = (bool)GridShowCheck.IsChecked;
            NotificationCenter.ThrowNotifyGridSettingUpdated(this, new EventArgs());
        }

        /// <summary>
        /// GridColorButtonのクリックで色を変更する
        /// </summary>
        private void GridColorButton_Click(object sender, RoutedEventArgs e)
        {
            // The stored colour is an HTML colour string, parsed so the dialog opens on the
            // current colour.
            var color = System.Drawing.ColorTranslator.FromHtml(SettingsManager.Instance.ApplicationSettings.GridColor);
            var colorDialog = new System.Windows.Forms.ColorDialog();
            colorDialog.Color = color;
            MyColorDialogIsShown = true;
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // 色が変更されていたら、設定ファイルに反映させる。
                string hexColor = CommonConverter.ConvertColorToHtmlString(CommonConverter.ConvertDrawColorToMediaColor(colorDialog.Color));
                GridColorButton.Background = Utilities.GetColorBrushFromString(hexColor);
                SettingsManager.Instance.ApplicationSettings.GridColor = hexColor;
                NotificationCenter.ThrowNotifyGridSettingUpdated(this, new EventArgs());
            }
            MyColorDialogIsShown = false;
        }

        /// <summary>
        /// OpacityComboでIndexが変わったらOpacityを変更
        /// </summary>
        private void OpacityCombo_DropDownClosed(object sender, EventArgs e)
        {
            // The shown text is the dictionary key. Closing the drop-down without choosing
            // re-applies the shown item and still sends the notification.
            string key = (string)OpacityCombo.Text;
            if (!Define.OpacityDic.ContainsKey(key))
            {
                return;
            }
            SettingsManager.Instance.ApplicationSettings.GridOpacity = Define.OpacityDic[key];
            NotificationCenter.ThrowNotifyGridSettingUpdated(this, new EventArgs());
        }

        /// <summary>
        /// ThicknessComboでIndexが変わったらThicknessを変更
        /// </summary>
        private void ThicknessCombo_DropDownClosed(object sender, EventArgs e)
        {
            string key = (string)ThicknessCombo.Text;
            if (!Define.GridThicknessDic.ContainsKey(key))
            {
                return;
            }
            SettingsManager.Instance.ApplicationSettings.GridThickness = Define.GridThicknessDic[key];
            NotificationCenter.ThrowNotifyGridSettingUpdated(this, new EventArgs());
        }

        /// <summary>
        /// ダイアログのカーソルが外れたら非表示にする
        /// </summary>
        private void Dialog_Deactivated(object sender, EventArgs e)
        {
            // カラーダイアログを表示しているときにダイアログを非表示にしない
            if (MyColorDialogIsShown)
            {
                return;
            }

            // The menu is hidden rather than closed, so the same instance can be shown again.
            Hide();
        }
    }
}
