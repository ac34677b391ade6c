using System.Windows;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// What the launcher view of the main window binds.
    /// </summary>
    public interface ILauncherControlModel
    {
        ICommand MenuButton { get; }
        Visibility VisibilityByUser { get; }
    }
}
