/*
 * Wraps a Device as a selectable row for the import result list. The constructor copies the
 * device's name, MAC address and IP address into change-notifying properties and marks the row
 * selected. SourceDevice hands back the wrapped device when the presenter collects the chosen
 * rows. The constructor reads from the device, so it must not be null.
 */
using Garlatix;
using AuthoringTool.SearchDevice;

namespace AuthoringTool
{
    /// <summary>検出結果</summary>
    public class ResultDeviceModel : ViewModel, IImportDeviceModel
    {
        #region メンバ

        /// <summary>アタッチデバイス情報</summary>
        private Device _device = null;

        /// <summary>選択フラグ</summary>
        private bool _isSelected = false;

        /// <summary>デバイス名</summary>
        private string _name = string.Empty;

        /// <summary>MACアドレス</summary>
        private string _ethernetAddress = string.Empty;

        /// <summary>IPアドレス</summary>
        private string _iPAddress = string.Empty;

        #endregion

        #region プロパティ

        /// <summary>選択フラグを取得、設定します。</summary>
        public bool IsSelected { get { return _isSelected; } set { SetValue(ref _isSelected, value); } }

        /// <summary>デバイス名を取得、設定します。</summary>
        public string Name { get { return _name; } set { SetValue(ref _name, value); } }

        /// <summary>MACアドレスを取得、設定します。</summary>
        public string EthernetAddress
        {
            get { return _ethernetAddress; }
            set { SetValue(ref _ethernetAddress, value); }
        }

        /// <summary>IPアドレスを取得、設定します。</summary>
        public string IPAddress
        {
            get { return _iPAddress; }
            set { SetValue(ref _iPAddress, value); }
        }

        public Device SourceDevice 
        {
            get 
            {
                // When a device is held, it is returned as is, so edits made through Name,
                // EthernetAddress or IPAddress do not reach it. A new Device built from the
                // current field values is returned only when no device is held.
                var device = _device;
                if ( device == null )
                {
                    device = new Device();
                    device.Name = _name;
                    device.IPAddress = _iPAddress;
                    device.MACAddress = _ethernetAddress;
                }
                return device; 
            }
        }
        #endregion

        #region コンストラクタ
        /// <summary>ResultDeviceModel クラスの新しいインスタンスを作成します。</summary>
        public ResultDeviceModel(Device device)
        {
            _device = device;
            // Rows start selected, so the OK button, which needs SelectedCount > 0, is enabled as
            // soon as results appear.
            _isSelected = true;
            _name = device.Name;
            _ethernetAddress = device.MACAddress;
            _iPAddress = device.IPAddress;
        }
        #endregion
    }
}
