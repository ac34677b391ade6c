/*
 * View model for launcher mode. It adds a user-settable visibility, changed through SetValue, and
 * a menu button command assigned from outside to the shared Title.
 */
using System.Windows;
using System.Windows.Input;

namespace AuthoringTool
{
    public class LauncherModeModel : MainWindowModel, ILauncherControlModel
    {
        Visibility _visibilityByUser;
        public ICommand MenuButton { get; set; }

        public Visibility VisibilityByUser
        {
            get
            {
                return _visibilityByUser;
            }
            set
            {
                SetValue(ref _visibilityByUser, value);
            }
        }
    }
}
