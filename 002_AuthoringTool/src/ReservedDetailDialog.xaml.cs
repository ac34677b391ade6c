using AuthoringTool.Properties;
using Garlatix;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AuthoringTool
{
  /// <summary>
  /// ReservedDetailDialog.xaml の相互作用ロジック
  /// </summary>
  public partial class ReservedDetailDialog : Dialog
  {
    public class ReservedDetailItem
    {
      /// <summary>/// ターゲット名 /// </summary>
      public string TargetName { get; set; }

      /// <summary>/// MACアドレス /// </summary>
      public string MACAddress { get; set; }

      /// <summary>/// IPアドレス /// </summary>
      public string IPAddress { get; set; }

      /// <summary>/// スケジュール名 /// </summary>
      public string ScheduleName { get; set; }
    }


    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="info"></param>
    /// <param name="groupList"></param>
    public ReservedDetailDialog(ReservedTransferInfo info, List<MultiGroupListItem> groupList)
    {
      InitializeComponent();
      CreateItems(info, groupList);
    }

    /// <summary>
    /// ダイアログ表示
    /// </summary>
    /// <returns></returns>
    public bool? ShowDialog(Window owner)
    {
      this.Owner = owner;
      return base.ShowDialog();
    }

    /// <summary>
    /// リストアイテムの生成
    /// </summary>
    /// <param name="info"></param>
    private void CreateItems(ReservedTransferInfo info, List<MultiGroupListItem> groupList)
    {
      List<ReservedDetailItem> itemList = new List<ReservedDetailItem>();

      var devices = ProjectManager.GetDeviceManager().GetAllDevices();
      var schedules = ProjectManager.GetScheduleManager().GetAllSchedules();

      // This is a working copy of the reserved MAC addresses. Members of a multi-display group are
      // removed here so the group shows as one row, and any addresses left over are listed as
      // single devices below.
      List<string> copyDeviceList = info.ScheduledDevices.Keys.ToList();
      // The loop walks from the end because handling one group can remove several addresses at
      // once.
      for (int i = copyDeviceList.Count - 1; i >= 0; i--)
      {
        // Removing a group can drop the count below i, and when that happens the walk restarts from the new end.
        if (copyDeviceList.Count <= i) { i = copyDeviceList.Count; continue; }

        string macAddress = copyDeviceList[i];
        long scheduleId = info.ScheduledDevices[macAddress];
        var schedule = schedules.FirstOrDefault(sc => sc.Id == scheduleId);
        if (schedule != null && schedule.ProgramType.IsMultiDisplay())
        {
          // A matching group must target this schedule and contain this MAC address, compared with
          // string.Compare.
          var group = groupList.FirstOrDefault(g =>
            g.TargetSchedule?.Id == schedule.Id &&
            (g.Devices.FirstOrDefault(dev => string.Compare(dev.MACAddress, macAddress) == 0) != null)
          );

          if (group != null)
          {
            foreach (var d in group.Devices)
            {
              if (copyDeviceList.Contains(d.MACAddress))
              {
                copyDeviceList.Remove(d.MACAddress);
              }
            }

            // A group row stands for several devices, so it shows "-" for MAC and IP.
            var itemGroup = new ReservedDetailItem()
            {
              TargetName = group.Name,
              MACAddress = "-",
              IPAddress = "-",
              ScheduleName = schedule.Name
            };
            itemList.Add(itemGroup);
          }
        }
      }

      // The schedule is looked up from the reserved schedule ID. Devices with no match in the
      // project, or with no matching schedule, get no row.
      foreach (string macAddress in copyDeviceList)
      {
        var device = devices.FirstOrDefault(dev => string.Compare(dev.MACAddress, macAddress) == 0);
        long reservedScheduleId = info.ScheduledDevices[macAddress];
        var schedule = schedules.FirstOrDefault(sc => sc.Id == reservedScheduleId);
        if (device != null && schedule != null)
        {
          var newItem = new ReservedDetailItem()
          {
            TargetName = device.Name,
            MACAddress = device.MACAddress,
            IPAddress = device.IPAddress,
            ScheduleName = schedule.Name
          };
          itemList.Add(newItem);
        }
      }
      this.ItemList.ItemsSource = itemList;
    }

    /// <summary>
    /// 「閉じる」ボタン押下
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
    }
  }
}
