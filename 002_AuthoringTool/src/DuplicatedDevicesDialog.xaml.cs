using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// DuplicatedDevicesDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class DuplicatedDevicesDialog : Dialog
    {
        public string Message
        {
            get { return MessageText.Text; }
            set { MessageText.Text = value; }
        }

        private Dictionary<long, List<MultiDisplayGroup>> _duplicatedMap;
        public Dictionary<long, List<MultiDisplayGroup>> DuplicatedMap
        {
            get
            {
                return _duplicatedMap;
            }
            set
            {
                _duplicatedMap = value;

                // The tree is rebuilt on every assignment; null clears it.
                SetItemsSource();
            }
        }
        public DuplicatedDevicesDialog()
        {
            InitializeComponent();
        }

        private void SetItemsSource()
        {
            if (_duplicatedMap == null)
            {
                DuplicatedTree.ItemsSource = null;
                return;
            }

            // The query below is not materialized, so the map and the device manager are read when
            // the TreeView enumerates it. Devices in only one group are dropped, so a map without
            // duplicates shows an empty tree.
            var manager = ProjectManager.GetDeviceManager();
            // 2つ以上のグループに存在しているもののみ抽出
            DuplicatedTree.ItemsSource = _duplicatedMap.Where(kv => kv.Value.Count > 1)
                .Select(kv =>
                {
                    // Each key is passed to GetDevice, so keys must identify devices known to the
                    // manager.
                    var device = manager.GetDevice(kv.Key);
                    return new DuplicatedTreeItem
                    {
                        Name = device.Name,
                        GroupNames = kv.Value.Select(group => new DuplicatedTreeItem { Name = group.Name }).ToList()
                    };
                });
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
