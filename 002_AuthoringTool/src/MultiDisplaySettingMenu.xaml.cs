using System;
using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// MultiDisplaySettingMenu.xaml の相互作用ロジック
    /// </summary>
    public partial class MultiDisplaySettingMenu : Garlatix.Dialog
    {
        /// <summary>
        /// A public delegate field, not an event, so assigning it replaces any handler already
        /// attached.
        /// </summary>
        public EventHandler<EventArgs> MultiDisplayMenuOKClicked;

        #region Property
        public int RowNum => this.RowsNumeric.Value;

        public int ColumnNum => this.ColumnNumeric.Value;

        #endregion

        #region Life Cycle

        public MultiDisplaySettingMenu()
        {
            InitializeComponent();
        }


        public void Show(Window owner, MultiDisplayLayout layout)
        {
            this.Owner = owner;
            // The counts are filled in after the window is shown, from the current layout each
            // time the menu is reused.
            base.Show();
            this.RowsNumeric.Value = layout.RowCount;
            this.ColumnNumeric.Value = layout.ColumnCount;
        }

        private bool CheckSetting()
        {
            var ret = true;
            var message = string.Empty;

            // ディスプレイの行数と列数は1未満の数値が設定されていない
            var row = RowsNumeric.Value;
            var col = ColumnNumeric.Value;
            // The monitor count must be from 2 to MultiDisplay_MaxMonitorNum. A 1x1 grid is
            // rejected and 2x1 is accepted. A valid setting clears the error label.
            if (((row * col) > Define.MultiDisplay_MaxMonitorNum) ||
                ((row * col) <= 1))
            {
                ret = false;
                message = string.Format(AuthoringTool.Properties.Resources.Msg_SettingErrorMultiDisplayNum, Define.MultiDisplay_MaxMonitorNum);
            }

            this.ErrorLabel.Content = message;
            return ret;
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// The menu hides rather than closes when it loses focus, so the same instance can be shown
        /// again.
        /// </summary>
        private void Dialog_Deactivated(object sender, System.EventArgs e)
        {
            Hide();
        }


        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Listeners read RowNum and ColumnNum during this call, before the menu hides.
            this.MultiDisplayMenuOKClicked?.Invoke(this, new EventArgs());
            Hide();
        }


        private void NumericUpDown_ValueChanged(object sender, RoutedEventArgs e)
        {
            this.OKButton.IsEnabled = CheckSetting();
        }

        #endregion
    }
}
