using System.Windows.Controls;

namespace AuthoringTool
{
    public partial class TransferListControl : UserControl
    {
        //===================================== VARIABLES ================================================
        #region VARIABLES

        #endregion

        //===================================== PUBLIC ================================================&&
        #region PUBLIC

        public TransferListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call after the device list's contents change.
        /// </summary>
        public void DeviceListUpdated()
        {
            // Reapplies the saved sort, since the list's order is not kept when its contents
            // change.
            DeviceList.RestoreDeviceListSort();
        }

        #endregion
    }
}
