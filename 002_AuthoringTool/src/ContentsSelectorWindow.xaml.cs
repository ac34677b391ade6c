using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// The selector setting window (ContentsSelectorWindowPresenter): programs are dragged from the
    /// list onto the keys of the selected setting.
    /// </summary>
    public partial class ContentsSelectorWindow : Window
    {
        public event EventHandler<object> SettingSelectionChanged;

        /// <summary>
        /// A program row is dragged: the sender is the row, the data its Program.
        /// </summary>
        public event EventHandler<object> ProgramListDragMove;

        /// <summary>
        /// A key of the edited setting was bound or unbound.
        /// </summary>
        public event EventHandler<object> SettingValueChanged;

        public ContentsSelectorWindow()
        {
            InitializeComponent();
        }

        private void SettingList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SettingSelectionChanged?.Invoke(this, e);
        }

        private void ProgramRow_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ProgramListDragMove?.Invoke(sender, ((DataGridRow)sender).Item);
            }
        }

        private void TenKey_SettingChanged(object sender, EventArgs e)
        {
            SettingValueChanged?.Invoke(this, TenKey.Setting);
        }
    }
}
