/*
 * View model holding the user control placed in the transfer window; change notification is raised
 * only when a different control instance is assigned.
 */
using Garlatix;
using System.Windows.Controls;

namespace AuthoringTool
{
    public class TransferWindowModel : ViewModel
    {
        private UserControl _transferControl;

        public UserControl TransferControl {
            get => _transferControl;
            set
            {
                if (_transferControl != value)
                {
                    _transferControl = value;
                    OnPropertyChanged(nameof(TransferControl));
                }
            }
        }
    }
}
