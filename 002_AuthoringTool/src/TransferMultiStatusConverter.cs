/*
 * Turns a MultiGroupStatus into display text taken from the application's resources for one-way
 * binding. IncompleteDevices, Impossible and TransferFail use multi-group strings, while the other
 * states reuse the general transfer-status strings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AuthoringTool
{
    public class TransferMultiStatusConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// 支局状態をテキストにして返す
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not a MultiGroupStatus, or are states with no case, display as an
            // empty string.
            string returnString = string.Empty;
            if (value is MultiGroupStatus)
            {
                switch ((MultiGroupStatus)value)
                {
                    case MultiGroupStatus.IncompleteDevices:
                        returnString = Properties.Resources.TransferStatus_Multi_IncompleteDevices;
                        break;

                    case MultiGroupStatus.Impossible:
                        returnString = Properties.Resources.TransferStatus_Multi_Impossible;
                        break;

                    case MultiGroupStatus.NoSchedule:
                        returnString = Properties.Resources.TransferStatus_NoSchedule;
                        break;

                    case MultiGroupStatus.Reserved:
                        returnString = Properties.Resources.TransferStatus_Reserved;
                        break;

                    case MultiGroupStatus.Processing:
                        returnString = Properties.Resources.TransferStatus_OnTransfering;
                        break;

                    case MultiGroupStatus.Complete:
                        returnString = Properties.Resources.TransferStatus_Complete;
                        break;

                    case MultiGroupStatus.TransferFail:
                        returnString = Properties.Resources.TransferStatus_Multi_Failed;
                        break;

                    case MultiGroupStatus.NotTransfer:
                        returnString = Properties.Resources.TransferStatus_NotTransfer;
                        break;

                    default:
                        break;
                }
            }
            return returnString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Two-way binding is not supported; converting back always throws.
            throw new NotSupportedException();
        }
    }
}
