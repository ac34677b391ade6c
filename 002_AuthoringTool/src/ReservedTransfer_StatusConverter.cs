/*
 * Converts a reserved-transfer status into the text a WPF binding shows, one way only. Every
 * status, and any value outside the enum, currently yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AuthoringTool
{
    public class ReservedTransfer_StatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if value is null or is boxed as another type.
            switch ((ReservedTransferInfo.ReservedTransferStatus)value)
            {
                case ReservedTransferInfo.ReservedTransferStatus.None:
                    return string.Empty;
                case ReservedTransferInfo.ReservedTransferStatus.InProgress:
                    return string.Empty;
                case ReservedTransferInfo.ReservedTransferStatus.Processed:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is refused, so only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }
}
