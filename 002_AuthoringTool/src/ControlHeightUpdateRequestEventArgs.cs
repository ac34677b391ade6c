/*
 * Routed event data carrying one EndTime value, which RaiseHeightUpdateReqEvent fills in
 * ContentsScheduleControl.
 */
using System.Windows;
namespace AuthoringTool
{
    public class ControlHeightUpdateRequestEventArgs : RoutedEventArgs
    {
        public double EndTime { get; set; }

        public ControlHeightUpdateRequestEventArgs(double lastEndPlayTime)
        {
            EndTime = lastEndPlayTime;
        }
    }
}
