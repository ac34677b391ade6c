/*
 * User control that shows a list of devices, each paired with its group, through the Devices
 * dependency property. It sets itself as its own DataContext, so its XAML binds to Devices
 * directly.
 */
using Garlatix;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AuthoringTool
{
	/// <summary>
	/// DeleteDeviceControl.xaml の相互作用ロジック
	/// </summary>
	public partial class DeleteDeviceControl : UserControl
	{
		public List<ItemModel> Devices
		{
			get { return (List<ItemModel>)GetValue(DevicesProperty); }
			set { SetValue(DevicesProperty, value); }
		}
		public static readonly DependencyProperty DevicesProperty =
			DependencyProperty.Register("Devices", typeof(List<ItemModel>), typeof(DeleteDeviceControl),
				new FrameworkPropertyMetadata(null));
		/// <summary>
		/// Pairs a device with the group list item it belongs to, for one row of the control.
		/// </summary>
		public class ItemModel
		{
			public MultiGroupListItem Group { get; set; }
			public Device Device { get; set; }
		}
		public DeleteDeviceControl()
		{
			InitializeComponent();

			this.DataContext = this;
		}
	}
}
