/*
 * Tells whether the active TransferControlType matches the view name passed as the converter
 * parameter. For example, Map with parameter "Map" gives true, while Map with "List" gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AuthoringTool
{
    public class TransferControlTypeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TransferControlType type = (TransferControlType)value;
            // The parameter must not be null, and names are compared case-sensitively, so "map"
            // never matches.
            string controlOption = parameter.ToString();

            if (type == TransferControlType.List && string.Compare(controlOption, "List") == 0)
            {
                return true;
            }
            else if (type == TransferControlType.Map && string.Compare(controlOption, "Map") == 0)
            {
                return true;
            }
            else if (type == TransferControlType.MultiDisplay && string.Compare(controlOption, "MultiDisplay") == 0) {
                return true;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
