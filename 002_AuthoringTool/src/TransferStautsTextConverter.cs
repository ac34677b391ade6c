/*
 * Builds a device's localized status text from two bound values: its TransferStatus and a
 * last-updated date string. Reserved, Complete, and the storage, authentication, transfer and
 * file-not-found failures append " : " and the date, so a date string d on Complete yields the
 * Complete text, " : ", then d. No schedule, not transferred, preparing and offline show their
 * text alone, and any other status gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AuthoringTool
{
    public class TransferStautsTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            TransferStatus status = (TransferStatus)values[0];
            // This is a cast, not a parse: the second binding must supply a string or null, and a
            // null leaves the text ending in " : ".
            string lastUpdatedDate = (string)values[1];
            
            switch (status)
            {
                case TransferStatus.NoSchedule:
                    return global::AuthoringTool.Properties.Resources.TransferStatus_NoSchedule;
                case TransferStatus.NotTransfer:
                    return global::AuthoringTool.Properties.Resources.TransferStatus_NotTransfer;
                case TransferStatus.Reserved:
                    return global::AuthoringTool.Properties.Resources.TransferStatus_Reserved + " : " + lastUpdatedDate;
                case TransferStatus.Preparing:
                    return global::AuthoringTool.Properties.Resources.TransferStatus_Preparing;
                case TransferStatus.Complete:
                    return global::AuthoringTool.Properties.Resources.TransferStatus_Complete + " : " + lastUpdatedDate;
                case TransferStatus.Offline:
                    return global::AuthoringTool.Properties.Resources.TransferStatus_Fail_Offline;
                case TransferStatus.NotEnoughStorage:
                    return global::AuthoringTool.Properties.Resources.TransferStatus_Fail_NotEnoughStorage + " : " + lastUpdatedDate;
                case TransferStatus.AuthenticationFail:
                    return global::AuthoringTool.Properties.Resources.TransferStatus_Fail_Authentication + " : " + lastUpdatedDate;
                case TransferStatus.TransferFail:
                    return global::AuthoringTool.Properties.Resources.TransferStatus_Fail_Transfer + " : " + lastUpdatedDate;
                case TransferStatus.FileNotFound:
                    return global::AuthoringTool.Properties.Resources.TransferStatus_FileNotFound + " : " + lastUpdatedDate;
                default:
                    return string.Empty;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
