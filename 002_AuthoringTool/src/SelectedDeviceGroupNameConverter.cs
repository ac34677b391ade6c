using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace AuthoringTool
{
	public class SelectedDeviceGroupNameConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values == null || values.Length < 2)
				return string.Empty;

			// The first value is a selected index and the second is the source list. A negative
			// index such as -1, meaning no selection, gives an empty string.
			if(values[0] is int index && values[1] is System.Collections.IList list)
			{
				if(0 <= index && index < list.Count)
				{
					// An index past the end of the list, such as a stale index after the list
					// is replaced by a shorter one, also gives an empty string.
					var item = list[index];
					// The item's Name property is read by reflection, so any item type with a Name
					// works. Types without one yield an empty string.
					return item.GetType().GetProperty("Name")?.GetValue(item) ?? string.Empty;
				}
			}
			return string.Empty;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
