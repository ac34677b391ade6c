/*
 * Checks, with plain model objects and no running window, two things. The first is how a
 * multi-display group's list item derives its status from how many screens it has, their schedules
 * and each screen's transfer state. The second is how the device group window model splits the
 * base device list into the selected group's members and the remaining devices. The first fact
 * walks one group item through its statuses in turn. The second drives the window model through
 * group selection, filter text, moving devices in and out, and removing the selected group.
 */
using System.Collections.Generic;
using System.Linq;
using AuthoringTool;
using Xunit;

namespace Garlatix.Tests
{
    /// <summary>
    /// The rules the transfer window's multi-display send and the device group window rest on
    /// (nothing is started, no view is built).
    /// </summary>
    public class ToolTransferTests
    {
        /// <summary>
        /// Wraps a new Device whose MAC address ends in its id, so ids 1 and 2 give distinct
        /// addresses.
        /// </summary>
        private static DeviceListItem Item(long id, string name)
        {
            return new DeviceListItem(new Device { Id = id, Name = name, MACAddress = "00:00:00:00:00:0" + id });
        }

        [Fact]
        public void MultiGroupStatusFollowsItsScreensAndTheirTransfers()
        {
            var first = Item(1, "A");
            var second = Item(2, "B");
            // One row by two columns asks for two screens, so listing only one leaves the item at
            // IncompleteDevices.
            var group = new MultiDisplayGroup { Rows = 1, Columns = 2 };
            var item = new MultiGroupListItem { Source = group, Devices = new List<DeviceListItem> { first } };
            Assert.Equal(MultiGroupStatus.IncompleteDevices, item.Status);

            item.Devices = new List<DeviceListItem> { first, second };
            Assert.Equal(MultiGroupStatus.NoSchedule, item.Status);

            var schedule = new Schedule { Id = 5 };
            item.TargetSchedule = schedule;
            // Setting the schedule on the item writes its id, 5 here, into the underlying group.
            Assert.Equal(5, group.ScheduleId);
            // A screen without the group's schedule makes the send impossible.
            Assert.Equal(MultiGroupStatus.Impossible, item.Status);

            first.TargetSchedule = schedule;
            second.TargetSchedule = schedule;
            Assert.Equal(MultiGroupStatus.NotTransfer, item.Status);

            first.UpdateTransferStatus(-1, TransferInfo.TransferStatus.Reserved);
            // With one screen reserved and the other untouched, the group counts as Processing and
            // is not available.
            Assert.Equal(MultiGroupStatus.Processing, item.Status);
            Assert.False(item.IsAvailable);
            second.UpdateTransferStatus(-1, TransferInfo.TransferStatus.Reserved);
            // Once both screens are Reserved, the group reports Reserved.
            Assert.Equal(MultiGroupStatus.Reserved, item.Status);

            first.UpdateTransferStatus(-1, TransferInfo.TransferStatus.Completed);
            second.UpdateTransferStatus(-1, TransferInfo.TransferStatus.NoSpace);
            // One Completed and one NoSpace yields TransferFail; the group only reaches Complete
            // when every screen completes.
            Assert.Equal(MultiGroupStatus.TransferFail, item.Status);
            second.UpdateTransferStatus(-1, TransferInfo.TransferStatus.Completed);
            Assert.Equal(MultiGroupStatus.Complete, item.Status);

            // An offline screen outranks the schedule and transfer states.
            second.UpdateTransferStatus(-1, TransferInfo.TransferStatus.NetworkError);
            Assert.Equal(MultiGroupStatus.Impossible, item.Status);

            // Removing device id 2 drops it from the item and from the group's DeviceList, so the
            // two-screen layout is short again.
            item.RemoveDevice(2);
            Assert.Equal(MultiGroupStatus.IncompleteDevices, item.Status);
            Assert.DoesNotContain(group.DeviceList, info => info.DeviceID == 2);
        }

        [Fact]
        public void DeviceGroupWindowListsTheGroupsDevicesApartFromTheOthers()
        {
            // Ids follow array order: Gamma 1, Alpha 2, Beta 3, so group G, holding id 3, contains
            // only Beta.
            var devices = new[] { "Gamma", "Alpha", "Beta" }.Select((name, i) => new DeviceListItemModel(new Device { Id = i + 1, Name = name })).ToList();
            var group = new DeviceGroupItemModel(new DeviceGroup("G") { DeviceList = { 3 } });
            var other = new DeviceGroupItemModel(new DeviceGroup("H"));
            var model = new DeviceGroupWindowModel { BaseDeviceList = devices };
            model.AddDeviceGroup(group);
            model.AddDeviceGroup(other);

            devices[0].IsSelected = true;
            model.SelectedGroupIndex = 0;
            model.SelectedGroupItem = group;
            Assert.Equal(new[] { "Beta" }, model.GroupedDeviceList.Cast<DeviceListItemModel>().Select(d => d.Name));
            // The ungrouped list comes out in name order, Alpha before Gamma, even though Gamma
            // has the lower id.
            Assert.Equal(new[] { "Alpha", "Gamma" }, model.DeviceList.Cast<DeviceListItemModel>().Select(d => d.Name));
            // Choosing a group clears the checks.
            Assert.False(devices[0].IsSelected);

            model.FilterText = "mm";
            // Among the ungrouped names only Gamma contains "mm".
            Assert.Equal(new[] { "Gamma" }, model.DeviceList.Cast<DeviceListItemModel>().Select(d => d.Name));
            model.AddDevice(devices[0]);
            // Adding Gamma moves it into the group, leaving nothing that matches the filter;
            // clearing the filter then shows Alpha alone.
            Assert.Empty(model.DeviceList);
            model.FilterText = "";
            Assert.Equal(new[] { "Alpha" }, model.DeviceList.Cast<DeviceListItemModel>().Select(d => d.Name));
            model.RemoveDevice(devices[2]);
            // Removing Beta takes it out of the group, so Gamma is now the group's only member.
            Assert.Equal(new[] { "Gamma" }, model.GroupedDeviceList.Cast<DeviceListItemModel>().Select(d => d.Name));

            // Removing the selected group selects the one now at its place.
            model.RemoveDeviceGroup(group);
            // The removed group was at index 0, so the index stays 0 and now points at H, the only
            // group left.
            Assert.Equal(0, model.SelectedGroupIndex);
            Assert.Equal(new[] { other }, model.DeviceGroupList);
        }
    }
}
