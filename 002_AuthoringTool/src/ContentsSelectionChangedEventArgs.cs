/*
 * Routed event data carrying one ContentsFileImage, fixed at construction by a private setter.
 */
using System.Windows;

namespace AuthoringTool
{
    public class ContentsSelectionChangedEventArgs : RoutedEventArgs
    {
        public ContentsFileImage Image { get; private set; }

        public ContentsSelectionChangedEventArgs(ContentsFileImage image)
        {
            Image = image;
        }
    }
}
