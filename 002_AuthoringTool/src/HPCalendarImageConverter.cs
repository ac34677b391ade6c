/*
 * Turns a bound value into an icon for a calendar cell: any non-null value yields one shared,
 * frozen bitmap loaded from an application resource, and null yields no image. The bitmap is built
 * in the constructor, before any Convert call, and the conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace AuthoringTool
{
    using Color = System.Windows.Media.Color;

    /// <summary>
    /// 時刻指定のカレンダー表示のイメージコンバーター
    /// </summary>
    public class HPCalendarImageConverter : IValueConverter
    {
        /// <summary>
        /// Static, so every converter instance shares one bitmap; each constructor call builds a
        /// new one and replaces the shared reference.
        /// </summary>
        private static BitmapImage _image;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HPCalendarImageConverter()
        {
            //画像生成
            _image = new BitmapImage();
            _image.BeginInit();
            // OnLoad reads the whole image during EndInit, so the bitmap holds no open resource
            // stream afterwards.
            _image.CacheOption = BitmapCacheOption.OnLoad;
            _image.UriSource = new Uri("pack://application:,,,/Signcontrol;component/image/TransferWindow/HPRegist.png");
            _image.EndInit();
            // Freezing makes the bitmap read-only and usable across threads, so the single
            // instance can be handed to every binding.
            _image.Freeze();
        }


        /// <summary>
        /// データソースの値をソースに出力する変換処理
        /// </summary>
        /// <param name="value">データソースからの値</param>
        /// <param name="targetType">targetのプロパティの型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">外部でバインドを呼び出したCultureInfo</param>
        /// <returns>source側のプロパティに渡す値</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //valueを取得
            var list = value;
            //値がNull →　画像なし
            if (list == null)
            {
                // Returning null leaves the bound image empty for a cell without a value.
                return null;
            }
            // Every non-null value maps to the same image, whatever its type or content.
            return _image;
        }

        /// <summary>
        /// targetのデータをソースの値に反映する変換処理
        /// </summary>
        /// <param name="value">targetからの値</param>
        /// <param name="targetType">値のtargetの型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">外部でバインドを呼び出したCultureInfo</param>
        /// <returns>ソースの値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a binding that writes back gets NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
