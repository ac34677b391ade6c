/*
 * Confirmation dialog for a split: the caller sets Column, Row, Resolution and Direction, then
 * calls ShowDialog(owner, files), which fills the labels, sample preview and file list from those
 * properties. The method returns true only when OK was pressed.
 */
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// Shows the split layout (monitors, resolution, direction) and the files about to be split;
    /// OK gives true and the files are queued.
    /// </summary>
    public partial class ConfirmCropSettingDialog : Garlatix.Dialog
    {
        public int Column { get; set; }

        public int Row { get; set; }

        public ResolutionKey Resolution { get; set; }

        public LayoutDirection Direction { get; set; }

        public ConfirmCropSettingDialog()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(Window owner, string[] files)
        {
            Owner = owner;
            Title = Properties.Resources.Title_SelectCropContent;
            // For example, Column 3 and Row 2 give "3 x 2 (…)", with 6 passed to Format_MonitorNum
            // as the monitor count.
            LayoutLabel.Content = $"{Column} x {Row} ({string.Format(Properties.Resources.Format_MonitorNum, Column * Row)})";
            ResolutionLabel.Content = $"{Properties.Resources.Label_Resolution} : {Define.ResolutionList[Resolution].Text}";
            DirectionLabel.Content = $"{Properties.Resources.Label_Direction} : {Define.DirectionTextDic[Direction]}";
            // The sample preview draws the same grid, resolution and direction as the labels.
            Sample.Column = Column;
            Sample.Row = Row;
            Sample.ResolutionKey = Resolution;
            Sample.Direction = Direction;
            FileList.ItemsSource = files;
            return ShowDialog();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog, and ShowDialog returns true.
            DialogResult = true;
        }
    }
}
