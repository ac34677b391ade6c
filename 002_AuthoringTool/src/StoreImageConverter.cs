/*
 * Converts a boolean into one of two bitmaps loaded from the application's pack resources: true
 * picks Unfold.png, and false or null picks Store.png. The bitmaps are loaded once, on first
 * construction, into a static dictionary that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace AuthoringTool
{
    /// <summary>
    /// 格納状態に対応する画像ファイル名情報を表示用に変換するコンバータ。
    /// </summary>
    public class StoreImageConverter : IValueConverter
    {
        /// <summary>
        /// Cache keyed by file name including the extension, the same key that Convert builds.
        /// </summary>
        private static Dictionary<string, BitmapImage> _imageList;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public StoreImageConverter()
        {
            // Only the first constructed instance loads the images, and later instances reuse the
            // filled dictionary.
            if (StoreImageConverter._imageList == null)
            {
                StoreImageConverter._imageList = new Dictionary<string, BitmapImage>();

                new List<string>()
                {
                    "Store.png",
                    "Unfold.png",
                }.ForEach(path =>
                {
                    string uri = string.Format("pack://application:,,,/Signcontrol;component/image/common/{0}", path);

                    BitmapImage bmp = new BitmapImage();
                    bmp.BeginInit();
                    // OnLoad reads the whole image during EndInit, and Freeze makes the bitmap
                    // immutable so one object can be shared across threads and instances.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.UriSource = new Uri(uri);
                    bmp.EndInit();
                    bmp.Freeze();
                    StoreImageConverter._imageList.Add(path, bmp);
                });
            }
        }

        /// <summary>
        /// convert.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null is treated as false, and a non-boolean value makes this cast throw.
            bool? flg = (bool?)value;

            string name = ((flg ?? false) == true ? "Unfold" : "Store") + ".png";

            // Returns null, meaning no image, if the key is missing.
            if (!StoreImageConverter._imageList.ContainsKey(name))
            {
                return null;
            }

            return StoreImageConverter._imageList[name];
        }

        /// <summary>
        /// convert back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
