/*
 * A user control that shows one layout template preview. Setting ImageUri loads the bitmap into
 * LayoutImage through a property-changed callback. IsSelected switches the border brush between
 * sky blue and transparent.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AuthoringTool
{
	/// <summary>
	/// LayoutTemplateImage.xaml の相互作用ロジック
	/// </summary>
	public partial class LayoutTemplateImage : UserControl
	{
		private bool _isSelected;
		public System.Windows.Media.ImageSource ImageSource { get { return LayoutImage.Source; } }
		public static readonly DependencyProperty ImageUriProperty = DependencyProperty.Register(
			"ImageUri",
			typeof(Uri),
			typeof(LayoutTemplateImage),
			new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnImageSourceChanged))
			);

		public Uri ImageUri
		{
			get { return (Uri)GetValue(ImageUriProperty); }
			set { SetValue(ImageUriProperty, value); }
		}

		public bool IsSelected
		{
			get 
			{
				return this._isSelected;
			}

			set
			{
				if (this._isSelected != value)
				{
					this._isSelected = value;
					// _isSelected starts as false, so the constructor's IsSelected = false never
					// reaches this line, and the first border brush is whatever the XAML sets.
					SelectedBorder.BorderBrush = this._isSelected ? SelectedColor : NotSelectColor;
				}
			}
		}

		private static Brush SelectedColor = Brushes.SkyBlue;
		private static Brush NotSelectColor = Brushes.Transparent;

		public LayoutTemplateImage()
		{
			InitializeComponent();

			IsSelected = false;
		}

		/// <summary>
		/// Runs on each change of ImageUri; the cast ignores objects that are not a
		/// LayoutTemplateImage.
		/// </summary>
		private static void OnImageSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var layoutImage = obj as LayoutTemplateImage;
			if (layoutImage != null)
			{
				layoutImage.SetImage();
			}

		}

		private void SetImage()
		{
			var uriSource = new BitmapImage();
			uriSource.BeginInit();
			uriSource.CacheOption = BitmapCacheOption.OnLoad; // ファイルを使った後でロックをかけないように
			uriSource.UriSource = ImageUri;
			uriSource.EndInit();
			// With OnLoad the whole image is read during EndInit. Freezing then makes the bitmap
			// read-only, so it can be used from other threads.
			uriSource.Freeze();

			this.LayoutImage.Source = uriSource;
		}

	}
}
