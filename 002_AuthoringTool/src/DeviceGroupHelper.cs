/*
 * Extension methods over a DeviceGroup's list of device Ids. They resolve the Ids to Device
 * objects through the project's DeviceManager, add an Id only if it is absent, and remove it only
 * if present.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace AuthoringTool
{
	public static class DeviceGroupHelper
	{
		public static IEnumerable<Device> GetDevices(this DeviceGroup group)
		{
			DeviceManager DeviceManager = ProjectManager.Instance.DeviceManager;
			// Returns null for a null group; each DeviceManager lookup runs lazily while
			// enumerating.
			return group?.DeviceList.Select(id => DeviceManager.GetDevice(id));
		}

		public static void AddDevice(this DeviceGroup group, Device device)
		{
			if (group.DeviceList.Contains(device.Id) == false)
			{
				group.DeviceList.Add(device.Id);
			}
		}

		public static void RemoveDevice(this DeviceGroup group, Device device)
		{
			if (group.DeviceList.Contains(device.Id))
			{
				group.DeviceList.Remove(device.Id);
			}
		}
	}
}
