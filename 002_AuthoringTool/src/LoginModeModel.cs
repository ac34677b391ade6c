/*
 * Holds the login form's state for binding. Editing UserName or Password revalidates both and
 * stores the first failure in ErrorMessage, while IsInLogin disables the buttons and text fields
 * during a login attempt. The enabled flags and CircleVisibility are computed from fields rather
 * than stored. Each setter that changes a field they read therefore also raises a change
 * notification for them by name. ButtonCommand is assigned from outside.
 */
using System.Windows;
using System.Windows.Input;

namespace AuthoringTool
{
    public class LoginModeModel : MainWindowModel, ILoginControlModel
    {
        private string _userName;
        private string _password;
        private bool _rememberMe = false;
        private string _errorMessage;
        private string _buttonText;
        private string _normalMessage;
        private bool _isInLogin;

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                // Revalidation runs only when SetValue reports a change, so assigning the same
                // name again leaves ErrorMessage as it is.
                if (SetValue(ref _userName, value))
                {
                    ValidateAccount();
                }
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (SetValue(ref _password, value))
                {
                    ValidateAccount();
                }
            }
        }

        public bool RememberMe
        {
            get
            {
                return _rememberMe;
            }
            set
            {
                SetValue(ref _rememberMe, value);
            }
        }

        public Visibility CircleVisibility
        {
            get
            {
                // The busy indicator shows while a normal message is set; null and empty both hide
                // it.
                return string.IsNullOrEmpty(_normalMessage) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string NormalMessage
        {
            get
            {
                return _normalMessage;
            }
            set
            {
                if(SetValue(ref _normalMessage, value))
                {
                    OnPropertyChanged("CircleVisibility");
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                SetValue(ref _errorMessage, value);
            }
        }

        public string LoginButtonText
        {
            get
            {
                return _buttonText;
            }
            set
            {
                SetValue(ref _buttonText, value);
            }
        }

        public bool IsOkButtonEnabled
        {
            get
            {
                // OK needs both no login in progress and no validation error; for example, a valid
                // name with a bad password keeps it disabled.
                return (!_isInLogin && string.IsNullOrEmpty(_errorMessage));
            }
        }

        public bool ImportButtonEnabled
        {
            get
            {
                return !_isInLogin;
            }
        }

        public bool IsCloseButtonEnabled
        {
            get
            {
                return !_isInLogin;
            }
        }

        public bool IsInLogin
        {
            get
            {
                return _isInLogin;
            }
            set
            {
                // These four flags all derive from _isInLogin, so they are renotified here or
                // bound controls would keep stale enabled states.
                if(SetValue(ref _isInLogin, value))
                {
                    OnPropertyChanged("IsOkButtonEnabled");
                    OnPropertyChanged("ImportButtonEnabled");
                    OnPropertyChanged("IsCloseButtonEnabled");
                    OnPropertyChanged("TextEnabled");
                }
            }
        }

        public bool TextEnabled
        {
            get
            {
                return !IsInLogin;
            }
        }

        public ICommand ButtonCommand
        {
            get;
            set;
        }

        private void ValidateAccount()
        {
            string msg;
            // The || short-circuits: the password is checked only after the user name passes, so
            // msg carries the first failure's message.
            if (!User.ValidateUserName(_userName, out msg) ||
                !User.ValidatePassword(_password, out msg))
            {
                ErrorMessage = msg;
            }
            else
            {
                ErrorMessage = null;
            }

            // The ErrorMessage setter notifies only ErrorMessage, so the dependent OK flag is
            // raised here explicitly.
            OnPropertyChanged("IsOkButtonEnabled");
        }
    }
}
