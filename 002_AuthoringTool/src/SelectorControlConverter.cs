/*
 * Two binding converters turn a SelectorTransferStatus into UI state. SelectorControlConverter
 * shows only the panel whose ConverterParameter names the current phase.
 * SelectorTransferPrevButtonConverter gives the previous button's visibility or enabled state,
 * depending on its parameter. Both are one-way and throw in ConvertBack.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace AuthoringTool
{
    public class SelectorControlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
			// The bound value must be a SelectorTransferStatus and the parameter must not be null,
			// because both are used without checks.
			SelectorTransferStatus status = (SelectorTransferStatus)value;
            string parameterStr = parameter.ToString();

            Visibility v = Visibility.Collapsed;
            // Transfer, Transferring and AfterTransfer all map to the "Transfer" panel. For
            // example, Transferring with parameter "SelectTarget" gives Collapsed. Any status not
            // listed keeps the default, Collapsed.
            switch (status)
            {
                case SelectorTransferStatus.SelectTarget:
                    v = string.Compare(parameterStr, "SelectTarget") == 0 ? Visibility.Visible : Visibility.Collapsed;
                    break;

                case SelectorTransferStatus.Transfer:
                case SelectorTransferStatus.Transferring:
				case SelectorTransferStatus.AfterTransfer:
                    v = string.Compare(parameterStr, "Transfer") == 0 ? Visibility.Visible : Visibility.Collapsed;
                    break;
            }

            return v;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

	public class SelectorTransferPrevButtonConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			SelectorTransferStatus status = (SelectorTransferStatus)value;
            string parameterStr = parameter.ToString();

            // Parameter "Visibility" hides the button in SelectTarget and shows it in the three
            // transfer phases. Parameter "IsEnabled" is true only in Transfer, so during
            // Transferring and AfterTransfer the button is visible but disabled.
            if (string.Compare(parameterStr, "Visibility") == 0)
            {
                if (status == SelectorTransferStatus.SelectTarget)
                {
                    return Visibility.Collapsed;
                }
                else if (status == SelectorTransferStatus.Transfer
                    || status == SelectorTransferStatus.Transferring
                    || status == SelectorTransferStatus.AfterTransfer)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
            else if (string.Compare(parameterStr, "IsEnabled") == 0)
            {
                if (status == SelectorTransferStatus.Transfer)
                {
                    return true;
                }

                return false;
            }

			// Any other parameter returns UnsetValue, so the binding falls back to the target's
			// FallbackValue or default.
			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
