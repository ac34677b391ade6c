using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
	/// <summary>
	/// Interaction logic for MultiDisplayGroupWindow.xaml
	/// </summary>
	public partial class MultiDisplayGroupWindow : Window
	{
		#region Constructor

		public MultiDisplayGroupWindow()
		{
			InitializeComponent();
		}

		#endregion //Constructor

		#region Variables

		/// <summary>
		/// The dragged Device is stored under this name; a drop target must ask for the same string
		/// to get it back.
		/// </summary>
		public const string DEV_DRAG_DATA_FMT = "DeviceDropData";
		private Device _draggingDevice = null;

		#endregion

		#region Event Handler

		public EventHandler<object> LayoutSetting;
		public EventHandler<object> ComboSelectionChanged;
		public EventHandler<object> UserControlLoaded;

		#endregion

		#region Function

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			UserControlLoaded?.Invoke(sender, null);
			Utilities.SetLayoutPosition(RightColumn, LeftColumn, DeviceListArea, MultiGroupArea);
		}

		private void DeviceListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Only a press on an item bound to a DeviceListItem arms a drag.
			if (e.OriginalSource is FrameworkElement fe && fe.DataContext is DeviceListItem item)
			{
				_draggingDevice = item.SourceDevice;

				Console.WriteLine(_draggingDevice.IPAddress);
			}
		}

		private void DeviceListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_draggingDevice = null;
		}

		private void DeviceListView_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed && _draggingDevice != null)
			{
				DataObject data = new DataObject(DEV_DRAG_DATA_FMT, _draggingDevice);
				// Cleared before DoDragDrop, which blocks until the drop ends and may swallow the
				// button release, so further mouse moves cannot start a second drag from the same
				// press.
				_draggingDevice = null;
				DragDrop.DoDragDrop(DeviceListView, data, DragDropEffects.Copy);
			}
		}

		private void SettingButton_Click(object sender, RoutedEventArgs e)
		{
			LayoutSetting?.Invoke(sender, null);
		}

		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboSelectionChanged?.Invoke(sender, null);
		}

		private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The layout is sized from the ScrollViewer's outer size, not its own.
			MultiLayout.LayoutControlSizeChanged(LayoutParent.ActualWidth, LayoutParent.ActualHeight);
		}

		#endregion
	}
}
