/*
 * Extension methods that edit a MultiDisplayGroup's DeviceList, whose entries pair a monitor slot
 * index with a device ID, and resolve those IDs to Device objects through
 * ProjectManager.Instance.DeviceManager. Adding clears the target slot and the device's earlier
 * slot; removal works by slot or ID, and UpdateLayout trims slots beyond the grid.
 */
using System.Collections.Generic;
using System.Linq;


namespace AuthoringTool
{
	public static class MultiDisplayGroupHelper
	{
		public static IEnumerable<Device> GetDevices(this MultiDisplayGroup group)
		{
			DeviceManager DeviceManager = ProjectManager.Instance.DeviceManager;
			// Yields null for a null group; Select is deferred, so each lookup runs only when the
			// caller enumerates.
			return group?.DeviceList.Select(dev => DeviceManager.GetDevice(dev.DeviceID));
		}

		public static Device GetDevice(this MultiDisplayGroup group, int index)
		{
			var oldinfo = group.DeviceList.Where(dev => dev.MonitorIndex == index).FirstOrDefault();
			if (oldinfo != null)
			{
				return ProjectManager.Instance.DeviceManager.GetDevice(oldinfo.DeviceID);
			}

			return null;
		}

		public static bool AddDevice(this MultiDisplayGroup group, Device device, int index)
		{
			var oldinfo = group.DeviceList.Where(dev => dev.MonitorIndex == index).FirstOrDefault();
			if (oldinfo != null)
			{
				// Returns false when this device already sits in the slot, leaving the list
				// unchanged.
				if (oldinfo.DeviceID == device.Id)
					return false;

				group.DeviceList.Remove(oldinfo);
			}

			// Clears the device's previous slot, so moving it from slot 1 to slot 3 leaves slot 1
			// empty.
			oldinfo = group.DeviceList.Where(dev => dev.DeviceID == device.Id).FirstOrDefault();
			if (oldinfo != null)
			{
				group.DeviceList.Remove(oldinfo);
			}

			group.DeviceList.Add(new MultiDisplayDevice(index, device.Id));
			return true;
		}

		public static void RemoveDevice(this MultiDisplayGroup group, int index)
		{
			var oldinfo = group.DeviceList.FirstOrDefault(info => info.MonitorIndex == index);
			if (oldinfo != null)
			{
				group.DeviceList.Remove(oldinfo);
			}
		}

		public static void RemoveDevice(this MultiDisplayGroup group, long deviceId)
		{
			var oldinfo = group.DeviceList.FirstOrDefault(info => info.DeviceID == deviceId);
			if (oldinfo != null)
			{
				group.DeviceList.Remove(oldinfo);
			}
		}

		/// <summary>
		/// This removes entries by MonitorIndex. For example, in a 2x2 layout only the entries in
		/// slots 0 to 3 are kept, whatever their place in the list.
		/// </summary>
		public static void UpdateLayout(this MultiDisplayGroup group, MultiDisplayLayout layout)
		{
			var layoutCount = layout.RowCount * layout.ColumnCount;
			// Walks backward so RemoveAt does not shift entries not yet checked.
			for (var ix = group.DeviceList.Count - 1; ix >= 0; ix--)
			{
				if (group.DeviceList[ix].MonitorIndex >= layoutCount)
				{
					group.DeviceList.RemoveAt(ix);
				}
			}
		}
	}
}
