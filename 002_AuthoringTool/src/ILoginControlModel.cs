using System.Windows;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// What the login view of the main window binds.
    /// </summary>
    public interface ILoginControlModel
    {
        string UserName { get; set; }
        string Password { get; set; }
        bool RememberMe { get; set; }
        string NormalMessage { get; }
        string ErrorMessage { get; }
        Visibility CircleVisibility { get; }
        string LoginButtonText { get; }
        bool IsOkButtonEnabled { get; }
        bool ImportButtonEnabled { get; }
        bool IsCloseButtonEnabled { get; }
        bool TextEnabled { get; }
        ICommand ButtonCommand { get; }
    }
}
