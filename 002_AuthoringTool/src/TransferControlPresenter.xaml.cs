/*
 * Turns the active TransferControlType into an enabled flag: the multi-display view gives false
 * and every other view gives true. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AuthoringTool
{
    public class TransferControlButtonEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed TransferControlType.
            var sel = (TransferControlType)value;
            if (sel == TransferControlType.MultiDisplay)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
