using System;
using System.Globalization;
using System.Windows.Data;

namespace AuthoringTool
{
    /// <summary>
    /// The date of a column of the interrupt calendar: the base date (value) plus the column's day
    /// offset (parameter).
    /// </summary>
    public class HPCalendarDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.AddDays(int.Parse(parameter.ToString())) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
