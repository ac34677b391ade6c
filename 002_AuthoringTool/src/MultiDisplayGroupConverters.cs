/*
 * Provides WPF value converters that turn multi-display group state into label text and an edit
 * flag for bindings. MultiGroupHeaderConverter picks a header label from a MultiDisplayGroupModel.
 * MultiGroupCanEditConverter negates a transfer flag. MultiGroupComboItemConverter builds combo
 * item text from five bound values. All three convert one way only, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace AuthoringTool
{
    public class MultiGroupHeaderConverter : IValueConverter
    {
        /// <summary>
        /// Transfer state takes priority over the layout check, so a group in transfer shows the
        /// transfer label even if its grid is out of range. A group that is neither in transfer nor
        /// unavailable keeps the set-layout label, and any value that is not a model gives an empty
        /// string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = string.Empty;
            if (value is MultiDisplayGroupModel group)
            {
                text = Properties.Resources.Label_SetMultiDisplay;
                if (group.InTransfer)
                {
                    text = Properties.Resources.Label_MultiGroupInTransfer;
                }
                else if (!group.IsAvailable)
                {
                    text = Properties.Resources.Label_Crop_Invalid;
                }
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class MultiGroupCanEditConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Editing is allowed only while no transfer runs. A value that is not a bool, such as
            // an unset binding, yields false, which disables editing.
            if (value is bool inTransfer)
            {
                return !inTransfer;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class MultiGroupComboItemConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values in the order InTransfer, LastUpdated, Id, selected Id, IsUpdated, and any
        /// other count or type yields an empty string. A boxed int in the id slots does not match
        /// the long pattern. Example: not in transfer, IsUpdated true and id equal to selectedId
        /// gives the updating label. The same values with a different selectedId show the formatted
        /// timestamp instead.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count() == 5 && values[0] is bool inTransfer && values[1] is DateTime lastUpdated &&
                values[2] is long id && values[3] is long selectedId && values[4] is bool isUpdated)
            {
                if (inTransfer)
                {
                    return Properties.Resources.Label_InTransfer;
                }
                else if (!isUpdated || id != selectedId)
                {
                    return lastUpdated.ToString(Properties.Resources.DateTimeToString2);
                }
                return Properties.Resources.Label_Updating;
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
