/*
 * Converts a layer id bound as a long into a fill brush. Ids 1 through 8 each get a fixed colour
 * and every other id is gray, and conversion runs in one direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace AuthoringTool
{
    public class LayerIDtoColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed long, so an int or a null value throws here instead
            // of falling through to gray.
            long id = (long)value;
            switch (id)
            {
                // Catches 0, negative ids and anything above 8; for example, id 9 gives gray.
                default:
                    return new SolidColorBrush(Colors.Gray);
                case 1:
                    return new SolidColorBrush(Colors.Pink);
                case 2:
                    return new SolidColorBrush(Colors.AliceBlue);
                case 3:
                    return new SolidColorBrush(Colors.LimeGreen);
                case 4:
                    return new SolidColorBrush(Colors.Orange);
                case 5:
                    return new SolidColorBrush(Colors.Lavender);
                case 6:
                    return new SolidColorBrush(Colors.PaleGoldenrod);
                case 7:
                    return new SolidColorBrush(Colors.LightSteelBlue);
                case 8:
                    return new SolidColorBrush(Colors.Aquamarine);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
