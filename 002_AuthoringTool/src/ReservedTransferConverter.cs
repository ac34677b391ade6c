/*
 * One-way WPF converters for reserved transfers. One formats a DateTime with the format string
 * from the resources, and the other turns a schedule number into that schedule's name. ConvertBack
 * is not supported in either converter.
 */
using Garlatix;
using System;
using System.Windows.Data;

namespace AuthoringTool
{
	public class ReservedTransfer_DateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var dt = (DateTime)value;
			return dt.ToString(Properties.Resources.DateTimeToString);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class ReservedTransfer_ScheduleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed long. A schedule number the manager cannot find gives an
			// empty string.
			var no = (long)value;
			var res = ProjectManager.Instance.ScheduleManager.GetSchedule(no);
			if(res != null)
			{
				return res.Name;
			}
			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
