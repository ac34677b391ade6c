using System.Windows.Media;

namespace AuthoringTool
{
    /// <summary>Brushes from the HTML colour strings a telop keeps ("#RRGGBB").</summary>
    public static class ColorToBrushConverter
    {
        /// <summary>The colour's brush; an empty or unreadable colour gives black.</summary>
        public static SolidColorBrush StringToColor(string htmlColor)
        {
            return (SolidColorBrush)Garlatix.Utilities.GetColorBrushFromString(htmlColor);
        }
    }
}
