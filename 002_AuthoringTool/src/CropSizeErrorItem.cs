using System.Windows;

namespace AuthoringTool
{
    /// <summary>A file that cannot be split with the chosen layout, and why.</summary>
    public class CropSizeErrorItem
    {
        public string FilePath { get; set; }

        /// <summary>The size of one monitor's piece after the split.</summary>
        public Size AfterSize { get; set; }

        public string Detail { get; set; }
    }
}
