using System.Windows.Media;

namespace AuthoringTool
{
    public static class CommonConverter
    {
        /// <summary>The colour as an HTML colour "#RRGGBB" (alpha dropped), e.g. red gives "#FF0000".</summary>
        public static string ConvertColorToHtmlString(Color color)
        {
            return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        /// <summary>The WinForms (System.Drawing) colour as a WPF colour.</summary>
        public static Color ConvertDrawColorToMediaColor(System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
