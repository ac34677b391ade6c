/*
 * Holds the transfer screen's view state: three button commands, the sub-view currently shown, and
 * a ControlType derived from that sub-view, so converters bound to ControlType can react to view
 * changes.
 */
using Garlatix;
using System.Windows.Controls;
using System.Windows.Input;

namespace AuthoringTool
{
    public class TransferControlModel : ViewModel
    {
        private UserControl _mainControl;
        public ICommand SwitchButton { get; set; }
        public ICommand UpdateButton { get; set; }

        public ICommand TransferButton { get; set; }

        public UserControl MainControl {
            get => _mainControl;
            set {
                // The type check runs only when SetValue returns true, so assigning the same
                // control again leaves ControlType alone.
                if (SetValue(ref _mainControl, value))
                {
                    // A control of any other type is still stored but keeps the previous
                    // ControlType.
                    if (_mainControl is TransferListControl)
                    {
                        ControlType = TransferControlType.List;
                    }

                    else if(_mainControl is TransferMapControl)
                    {
                        ControlType = TransferControlType.Map;
                    }
                    else if(_mainControl is TransferMultiGroupControl)
                    {
                        ControlType = TransferControlType.MultiDisplay;
                    }
                }
            }
        }

        private TransferControlType _controlType;

        public TransferControlType ControlType
        {
            get
            {
                return _controlType;
            }
            set
            {
                SetValue(ref _controlType, value);
            }
        }
    }
}
