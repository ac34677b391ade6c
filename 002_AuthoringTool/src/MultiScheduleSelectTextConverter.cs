/*
 * Formats an integer binding value with the Format_MonitorNum resource string for display;
 * converting back is not supported.
 */
using System;
using System.Windows.Data;
using AuthoringTool.Properties;

namespace AuthoringTool
{
    public class MultiScheduleSelectTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string text = string.Empty;
            // Non-integer or null values give an empty string rather than an error.
            if (value is int num)
            {
                text = string.Format(Resources.Format_MonitorNum, num);
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
