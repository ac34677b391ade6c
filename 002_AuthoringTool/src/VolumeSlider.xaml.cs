/*
 * User control that wraps a VolumeSliderViewModel, which is set as its DataContext. Volume,
 * ActualVolume and Mute read and write the view model directly. Clicking the icon toggles mute,
 * and any change to the slider's value raises the VolumeChanged routed event. VolumeImageConverter
 * chooses the mute or volume icon from an int, loading both bitmaps once into a static cache that
 * all converter instances share.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AuthoringTool
{
	/// <summary>
	/// VolumeSlider.xaml に対する相互作用ロジック
	/// </summary>
	public partial class VolumeSlider : UserControl
	{
		/// <summary>
		/// With the Tunnel strategy the event travels from the root down to this control, so
		/// handlers on ancestor elements run before handlers on the control itself.
		/// </summary>
		public static RoutedEvent VolumeChangedEvent =
			EventManager.RegisterRoutedEvent("VolumeChanged",
			RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(VolumeSlider));

		public event RoutedEventHandler VolumeChanged
		{
			add { AddHandler(VolumeChangedEvent, value); }
			remove { RemoveHandler(VolumeChangedEvent, value); }
		}

		private void RaiseVolumeChangedEvent()
		{
			var args = new RoutedEventArgs();
			args.RoutedEvent = VolumeChangedEvent;
			RaiseEvent(args);
		}

		private VolumeSliderViewModel ViewModel
		{
			get;
			set;
		}

		public int Volume
		{
			get { return ViewModel.Volume; }
			set { ViewModel.Volume = value; }
		}
		public int ActualVolume
		{
			get { return ViewModel.ActualVolume; }
		}
		public bool Mute
		{
			get { return ViewModel.Mute; }
			set { ViewModel.Mute = value; }
		}

		public VolumeSlider()
		{
			// The view model is assigned before InitializeComponent, so bindings created while the
			// XAML loads resolve against it.
			ViewModel = new VolumeSliderViewModel();
			this.DataContext = ViewModel;
			InitializeComponent();
		}

		private void Image_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Only the mute flag is toggled and the stored volume is kept. After unmuting,
			// ActualVolume returns the earlier level.
			ViewModel.Mute = !ViewModel.Mute;
			RaiseVolumeChangedEvent();
		}

		private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			RaiseVolumeChangedEvent();
		}
	}
	[ValueConversion(typeof(int), typeof(BitmapImage))]
	public class VolumeImageConverter : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// Static and filled only by the first constructor call, so every converter instance uses
		/// the same two frozen bitmaps.
		/// </summary>
		static Dictionary<string, BitmapImage> imageList;
		public VolumeImageConverter()
		{
			if(imageList == null)
			{
				imageList = new Dictionary<string, BitmapImage>();

				var paths = new List<string> { "Volume.png", "Mute.png" };
				paths.ForEach(path =>
				{
					var uri = "pack://application:,,,/Signcontrol;component/image/ProgramWindow/" + path;
					var bmp = new BitmapImage();
					bmp.BeginInit();
					// OnLoad reads the image fully during EndInit. Freeze makes the bitmap
					// read-only, which lets one instance be shared across elements and threads.
					bmp.CacheOption = BitmapCacheOption.OnLoad;
					bmp.UriSource = new Uri(uri);
					bmp.EndInit();
					bmp.Freeze();
					imageList.Add(path, bmp);
				});
			}
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var volume = (int)value;

			var name = string.Empty;
			// Only an exact 0 chooses the mute icon. Any other value, including a negative one,
			// chooses the volume icon.
			if(volume == 0)
			{
				name = "Mute.png";
			}
			else
			{
				name = "Volume.png";
			}
			if (!imageList.ContainsKey(name))
				return null;
			return imageList[name];
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
