/*
 * Fills the dialog's labels and sample layout from File, then shows it modally, so File must be
 * set before ShowDialog. The sample preview gets the same grid, resolution and direction as the
 * job.
 */
using System.Windows;

namespace AuthoringTool
{
    /// <summary>Shows the settings and state of one split job.</summary>
    public partial class DetailCropSettingDialog : Garlatix.Dialog
    {
        public CropJob File { get; set; }

        public DetailCropSettingDialog()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            Title = File.SourceFileName;
            FileLabel.Content = File.FilePath;
            // For example, Column 3 and Row 2 give "3 x 2", with 6 passed to the monitor count
            // format.
            LayoutLabel.Content = $"{File.Column} x {File.Row} ({string.Format(Properties.Resources.Format_MonitorNum, File.Column * File.Row)})";
            ResolutionLabel.Content = $"{Properties.Resources.Label_Resolution} : {Define.GetResolution(File.ResolutionKey).Width} x {Define.GetResolution(File.ResolutionKey).Height}";
            DirectionLabel.Content = $"{Properties.Resources.Label_Direction} : {Define.DirectionTextDic[File.Direction]}";
            // Shows the status by its enum name, then the percent, for example "Processing 40%".
            StatusLabel.Content = $"{File.Status} {File.Progress}%";
            Sample.Column = File.Column;
            Sample.Row = File.Row;
            Sample.ResolutionKey = File.ResolutionKey;
            Sample.Direction = File.Direction;
            return ShowDialog();
        }
    }
}
