using Garlatix;
using System.Collections.Generic;

namespace AuthoringTool
{
    /// <summary>
    /// Model of InterruptLogDialog: a device and the interrupts read from its log.
    /// </summary>
    public class InterruptLogDialogModel : ViewModel
    {
        private Device _device;
        private List<InterruptInfo> _logs;

        public Device Device { get { return _device; } set { SetValue(ref _device, value); } }

        public List<InterruptInfo> Logs { get { return _logs; } set { SetValue(ref _logs, value); } }
    }
}
