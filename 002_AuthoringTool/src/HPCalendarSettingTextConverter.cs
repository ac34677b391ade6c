/*
 * Builds the multi-line description text for a selected calendar cell. A null cell gives an empty
 * string, and a cell without a timeline gives the device name followed by a not-set message.
 * Otherwise the device name, the start and end times, and the program name are joined into three
 * lines of text. All labels and the date pattern come from localized resources, and the conversion
 * works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AuthoringTool
{
    using Color = System.Windows.Media.Color;

    /// <summary>
    /// 時刻指定のカレンダー表示の設定テキストコンバーター
    /// </summary>
    public class HPCalendarSettingTextConverter : IValueConverter
    {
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
            // The direct cast throws InvalidCastException for any other bound type; null passes
            // through the cast and is handled next.
            HPCalendarSelectedCellData data = (HPCalendarSelectedCellData)value;
            if (data == null)
            {
                return string.Empty;
            }
            // The device is read without a null check, so every cell reaching this point must
            // carry a device for dev.Name to work.
            var dev = data.Device;
            var tl = data.TimeLine;
            if (tl == null)
            {
                // A blank line separates the device name from the not-set message.
                return $"{Properties.Resources.DeviceName} : {dev.Name}\r\n\r\n{Properties.Resources.NotSet}";
            }
            // A fixed placeholder replaces a missing program name so the last line is never blank.
            string program = tl.ProgramName ?? "不明な番組";
            // Resulting layout: device label and name, a blank line, then date label, start time,
            // period label and end time on one line, then the on-air label and program on the last
            // line.
            return string.Format(
                "{0} : {1}\r\n\r\n{2} : {3} {4} {5}\r\n{6} : {7}",
                Properties.Resources.DeviceName, dev.Name,
                Properties.Resources.Label_Date, tl.StartTime.ToString(Properties.Resources.DateTimeToString),
                Properties.Resources.Label_PeriodSignal, tl.EndTime.ToString(Properties.Resources.DateTimeToString),
                Properties.Resources.OnAirProgram, program);
        }

        /// <summary>
        /// targetのデータをソースの値に反映する変換処理
        /// </summary>
        /// <param name="value">targetからの値</param>
        /// <param name="targetType">値のtargetの型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">外部でバインドを呼び出したCultureInfo</param>
        /// <returns>target側のプロパティに渡す値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a binding that writes back gets NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
