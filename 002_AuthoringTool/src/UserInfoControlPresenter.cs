namespace AuthoringTool
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using Garlatix;

    /// <summary>
    /// UserInfoControl 의 표현 로직을 처리하는 클래스입니다.
    /// </summary>
    public class UserInfoControlPresenter
    {
        #region - Field -

        /// <summary>
        /// 제어된 컨트롤에 대한 약한 참조.
        /// </summary>
        private WeakReference<UserInfoControl> _control;

        /// <summary>
        /// 현재 설정된 사용자 정보.
        /// </summary>
        private User _currentUser;

        /// <summary>
        /// 취소 버튼의 기능을 정의하는 액션.
        /// </summary>
        private Action _cancelAction;

        /// <summary>
        /// 확인 버튼의 기능을 정의하는 액션.
        /// </summary>
        private Action<User> _okAction;

        #endregion

        #region - Properties -

        /// <summary>
        /// 제어된 사용자 정보 컨트롤.
        /// </summary>
        private UserInfoControl Control
        {
            get
            {
                UserInfoControl userInfo;
                if (_control.TryGetTarget(out userInfo))
                {
                    return userInfo;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 표시를 위한 데이터.
        /// </summary>
        public UserInfoControlModel ViewModel { get; }

        /// <summary>
        /// 사용자 정보 설정 모드.
        /// </summary>
        public UserInfoEditMode EditMode { get; private set; }

        #endregion 

        #region - Initializing -

        /// <summary>
        /// <see cref="UserInfoControlPresenter"/> 객체를 초기화합니다.
        /// </summary>
        /// <param name="control">제어할 컨트롤.</param>
        public UserInfoControlPresenter(UserInfoControl control, Action<User> okAction, Action cancelAction)
        {
            // Only a weak reference is kept, so this presenter never keeps a closed control alive;
            // Control returns null once it is collected.
            _control = new WeakReference<UserInfoControl>(control);
            ViewModel = new UserInfoControlModel
            {
                OkCommand = new RelayCommand(OnOkClick),
                CancelCommand = new RelayCommand(OnCancelClick)
            };

            _okAction = okAction;
            _cancelAction = cancelAction;

            // All four edit panels are created once and start collapsed; ChangeDisplay later shows
            // only the ones the current mode needs.
            this.CreateControlList()?.ForEach(userControl => ViewModel.ControlList.Add(userControl));
        }

        private List<UserControl> CreateControlList()
        {
            return new List<UserControl>
                {
                    new EditUserNameControl
                    {
                        DataContext = this.ViewModel,
                        Visibility = Visibility.Collapsed
                    },

                    new EditPasswordControl
                    {
                        DataContext = this.ViewModel,
                        Visibility = Visibility.Collapsed
                    },

                    new ChangePasswordControl
                    {
                        DataContext = this.ViewModel,
                        Visibility = Visibility.Collapsed
                    },

                    new EditAuthorityControl
                    {
                        DataContext = this.ViewModel,
                        Visibility = Visibility.Collapsed
                    }
                };
        }

        #endregion

        #region - Event Processing -

        /// <summary>
        /// 사용자 정보 설정 모드 및 데이터 전환에 따른 표시 변경.
        /// </summary>
        private void ChangeDisplay()
        {
            // The view model is refilled from the working copy first, so switching modes never
            // shows values typed for a different user.
            this.ViewModel.SetUserInfo(_currentUser);

            foreach (var control in this.ViewModel.ControlList)
            {
                switch (control)
                {
                    case EditUserNameControl editUserName:
                        {
                            // AddUser shows the name, password and authority panels together; each
                            // edit mode shows a single panel.
                            editUserName.Visibility = (this.EditMode == UserInfoEditMode.AddUser ||
                                this.EditMode == UserInfoEditMode.EditUserName) ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    case EditPasswordControl editPassword:
                        {
                            // EditOtherPassword sets a password without asking for the current
                            // one, unlike EditPassword, which uses ChangePasswordControl.
                            editPassword.Visibility = (this.EditMode == UserInfoEditMode.AddUser ||
                                this.EditMode == UserInfoEditMode.EditOtherPassword) ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    case ChangePasswordControl changePassword:
                        {
                            changePassword.Visibility = (this.EditMode == UserInfoEditMode.EditPassword) ?
                                Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    case EditAuthorityControl editAuthority:
                        {
                            editAuthority.Visibility = (this.EditMode == UserInfoEditMode.AddUser ||
                                this.EditMode == UserInfoEditMode.EditAuth) ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// 설정된 사용자 이름을 확인합니다. 
        /// </summary>
        /// <param name="message">메시지 출력을 위한 문자열.</param>
        /// <returns>확인 정상 여부 반환.</returns>
        private bool ValidateUserName(out string message)
        {
            // On success TrySetUserName writes straight into the working copy, so a later failed
            // check can still leave earlier values set on it.
            return _currentUser.TrySetUserName(this.ViewModel.UserName, out message);
        }

        /// <summary>
        /// 현재 사용자 아이디로 설정된 비밀번호를 입력했는지 확인합니다.
        /// </summary>
        /// <param name="message">확인 메시지 저장을 위한 문자열.</param>
        /// <returns>확인 정상 여부.</returns>
        private bool ValidateCurrentPassword(out string message)
        {
            message = null;

            if (!_currentUser.ComparePassword(this.ViewModel.CurrentPassword))
            {
                message = Properties.Resources.Msg_DifferentPassword;

                return false;
            }

            return true;
        }

        /// <summary>
        /// 설정된 비밀번호를 확인합니다.
        /// </summary>
        /// <param name="message">확인 메시지 저장을 위한 문자열.</param>
        /// <returns>확인 정상 여부.</returns>
        private bool ValidatePassword(out string message)
        {
            message = null;

            // The new password and its confirmation must match before TrySetPassword is asked to
            // check the value itself.
            if (!this.ViewModel.IsPasswordCompared)
            {
                message = Properties.Resources.Msg_DifferentNewPassword;

                return false;
            }

            return _currentUser.TrySetPassword(this.ViewModel.Password, out message);
        }

        /// <summary>
        /// 선택된 권한을 확인합니다.
        /// </summary>
        /// <param name="message">확인 메시지 저장을 위한 문자열.</param>
        /// <returns>확인 정상 여부.</returns>
        private bool ValidateAuthority(out string message)
        {
            // The checkbox maps to only two roles: checked gives Admin, anything else gives User.
            return _currentUser.TrySetAuthority(this.ViewModel.IsAdmin ? UserAuthority.Administrator : UserAuthority.User, out message);
        }

        /// <summary>
        /// 설정된 모드에 따른 확인.
        /// </summary>
        /// <param name="message">확인 메시지 저장을 위한 문자열.</param>
        /// <returns>확인 정상 여부 반환.</returns>
        private bool Validate(out string message)
        {
            switch (this.EditMode)
            {
                // Validate All
                case UserInfoEditMode.AddUser:
                    // The && chain stops at the first failure, so message holds the reason from
                    // the first check that failed.
                    return this.ValidateUserName(out message) &&
                        this.ValidatePassword(out message) &&
                        this.ValidateAuthority(out message);

                case UserInfoEditMode.EditUserName:
                    return this.ValidateUserName(out message);

                case UserInfoEditMode.EditPassword:
                    // The current password is checked before the new one, so a wrong current
                    // password is reported even if the new one is also invalid.
                    return this.ValidateCurrentPassword(out message) &&
                        this.ValidatePassword(out message);

                case UserInfoEditMode.EditOtherPassword:
                    return this.ValidatePassword(out message);

                case UserInfoEditMode.EditAuth:
                    return this.ValidateAuthority(out message);

                default:
                    // An unknown mode always fails, with a null message.
                    message = null;

                    return false;
            }
        }

        /// <summary>
        /// 확인 버튼이 클릭되었을 때의 처리. 입력 값을 확인하고, 오류가 있으면 경고 메시지 박스를 출력하며 정상이면 확인 액션에 값 전달
        /// </summary>
        /// <param name="param">클릭한 버튼, <see cref="object"/></param>
        private void OnOkClick(object param)
        {
            // If the control has been collected, the click is ignored and neither action runs.
            if (this.Control == null)
            {
                return;
            }

            string message;
            if (!this.Validate(out message))
            {
                MessageBoxHelper.ShowWarning(this.Control?.GetVisualParent<Window>(), message);

                return;
            }

            // The action receives the edited copy, not the user passed to ChangeEditMode; the
            // caller decides whether to apply it.
            _okAction?.Invoke(_currentUser);
        }

        /// <summary>
        /// 취소 버튼이 클릭되었을 때. 취소 액션 실행.
        /// </summary>
        /// <param name="param">클릭한 버튼, <see cref="object"/></param>
        private void OnCancelClick(object param)
        {
            if (this.Control == null)
            {
                return;
            }

            _cancelAction?.Invoke();
        }

        /// <summary>
        /// 설정된 모드와 사용자 정보를 기반으로 사용자 컨트롤을 변경합니다.
        /// </summary>
        /// <param name="user">변경 후 표시할 사용자 정보.</param>
        /// <param name="mode">변경할 설정 모드.</param>
        public void ChangeEditMode(User user, UserInfoEditMode mode)
        {
            this.EditMode = mode;
            // Editing works on a clone, so cancelling leaves the original user untouched; a null
            // user starts a fresh User for AddUser.
            _currentUser = (user?.Clone() as User) ?? new User();

            this.ChangeDisplay();
        }

        #endregion
    }
}
