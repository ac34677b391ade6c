using System.Collections.Generic;

namespace AuthoringTool
{
	/// <summary>
	/// A node of DuplicatedDevicesDialog's tree: a device with, as children, the groups that
	/// share it.
	/// </summary>
	public class DuplicatedTreeItem
	{
		public string Name { get; set; }

		public List<DuplicatedTreeItem> GroupNames { get; set; }
	}
}
