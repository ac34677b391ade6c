using System.Collections.ObjectModel;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// The values the user info control edits; its edit controls (name, passwords, authority)
    /// share it as their DataContext.
    /// </summary>
    public class UserInfoControlModel : ViewModel
    {
        private string _userName;
        private string _password;
        private string _currentPassword;
        private bool _isAdmin;
        private bool _isPasswordCompared = true;

        public RelayCommand OkCommand { get; set; }

        public RelayCommand CancelCommand { get; set; }

        public ObservableCollection<UserControl> ControlList { get; } = new ObservableCollection<UserControl>();

        public string UserName
        {
            get { return _userName; }
            set { SetValue(ref _userName, value); }
        }

        /// <summary>The new password.</summary>
        public string Password
        {
            get { return _password; }
            set { SetValue(ref _password, value); }
        }

        public string CurrentPassword
        {
            get { return _currentPassword; }
            set { SetValue(ref _currentPassword, value); }
        }

        public bool IsAdmin
        {
            get { return _isAdmin; }
            set { SetValue(ref _isAdmin, value); }
        }

        /// <summary>The new password and its confirmation are the same.</summary>
        public bool IsPasswordCompared
        {
            get { return _isPasswordCompared; }
            set { SetValue(ref _isPasswordCompared, value); }
        }

        /// <summary>
        /// Shows the user's name and authority; the password fields start empty.
        /// </summary>
        public void SetUserInfo(User user)
        {
            UserName = user.UserName;
            IsAdmin = user.Authority == UserAuthority.Administrator;
            Password = string.Empty;
            CurrentPassword = string.Empty;
            IsPasswordCompared = true;
        }
    }
}
