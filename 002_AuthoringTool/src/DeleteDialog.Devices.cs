using System.Collections.Generic;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// The rest of DeleteDialog: deleting devices that multi-display groups hold (DeleteDeviceControl
    /// lists each device with its group).
    /// </summary>
    public partial class DeleteDialog
    {
        public bool? ShowDeviceDialog(Window owner, List<DeleteDeviceControl.ItemModel> deviceGroupList)
        {
            Title = Properties.Resources.Title_DataDelete;
            MessageText.Text = Properties.Resources.Msg_DeleteDeviceInGroup;
            ItemPanel.Children.Add(new DeleteDeviceControl { Devices = deviceGroupList });
            Owner = owner;
            return ShowDialog();
        }
    }
}
