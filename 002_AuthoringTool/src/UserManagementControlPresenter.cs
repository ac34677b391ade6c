/*
 * Drives the user management screen: it builds the view model from the user manager's users,
 * decides which link commands are enabled, and opens a shared UserInfoControl in the requested
 * edit mode. When that control completes, the matching add or update runs off the UI thread while
 * a modal progress dialog is shown. On success the list is rebuilt on the dispatcher, the change
 * is recorded in the control log and the editor closes; on failure an error message appears. The
 * view is held through a weak reference, so most continuations look it up before touching its
 * dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Garlatix;
using System.Threading.Tasks;

namespace AuthoringTool
{
    public class UserManagementControlPresenter
    {
        #region Fields

        UserInfoControl _userInfoControl;
        /// <summary>
        /// Held weakly so this presenter does not keep the view alive; read it through Control,
        /// which yields null once the view is collected.
        /// </summary>
        System.WeakReference<UserManagementControl> _control;
        UserManager _userManager;

        #endregion

        #region Properties

        private UserManagementControl Control
        {
            get
            {
                if (!_control.TryGetTarget(out UserManagementControl control))
                    return null;

                return control;
            }
        }

        public UserManagementControlModel ViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// The user currently selected in the list, not necessarily the logged-in one.
        /// </summary>
        User CurrentUser
        {
            get { return ViewModel.SelectedUser; }
        }

        #endregion

        #region Constructors

        public UserManagementControlPresenter(UserManagementControl control)
        {
            _userManager = UserManager.GetUserManager(".ctor");

            _control = new System.WeakReference<UserManagementControl>(control);

            // One editor instance is reused for every edit mode; its Canceled and Completion
            // events feed back into this presenter.
            _userInfoControl = new UserInfoControl();
            _userInfoControl.Canceled += OnCancelClicked;
            _userInfoControl.Completion += OnOKClicked;

            ViewModel = CreateViewModel();
        }

        private UserManagementControlModel CreateViewModel()
        {
            var model = new UserManagementControlModel();
            model.LinkCommand = new RelayCommand<ManagementLinkType>
                                    (OnLinkClicked, CanLinkClick);
            // Administrator status is taken once, from the logged-in user at construction.
            model.IsAdministrator = _userManager.LoginedUser.Authority == UserAuthority.Administrator;
            model.IsMainControlShowing = true;
            foreach (var user in _userManager.Users)
            {
                // The logged-in user gets an OwnItemModel and every other user an
                // OtherUserItemModel.
                model.UserList.Add(_userManager.LoginedUser != user ? new OtherUserItemModel(user) : new OwnItemModel(user));
            }
            // Initially selects the logged-in user; SelectedUser's setter matches by name.
            model.SelectedUser = _userManager.LoginedUser;

            return model;
        }
        #endregion

        #region Private Methods

        private void OnLinkClicked(ManagementLinkType type)
        {
            // own is true when the selected user is the logged-in user; it picks own versus
            // other-user password editing and blocks changing one's own authority.
            var own = CurrentUser == _userManager.LoginedUser;
            var window = Control?.GetVisualParent<Window>();
            User user = ViewModel.SelectedUser;

            switch (type)
            {
                case ManagementLinkType.AddUser:
                    // Adding starts with no user, so the editor opens without one.
                    SetupEditorControl(null, UserInfoEditMode.AddUser);
                    break;

                case ManagementLinkType.UpdateName:
                    SetupEditorControl(user, UserInfoEditMode.EditUserName);
                    break;

                case ManagementLinkType.UpdatePassword:
                    if(own)
                        SetupEditorControl(user, UserInfoEditMode.EditPassword);
                    else
                        SetupEditorControl(user, UserInfoEditMode.EditOtherPassword);
                    break;

                case ManagementLinkType.UpdateAuth:
                    if (own)
                    {
                        // Changing the logged-in user's own authority is refused with a warning
                        // and no editor opens.
                        MessageBoxHelper.ShowWarning(
                            window,
                            AuthoringTool.Properties.Resources.Msg_LoginUserCantChangeAuth);
                        return;
                    }
                    else
                        SetupEditorControl(user, UserInfoEditMode.EditAuth);
                    break;

                case ManagementLinkType.DeleteUser:
                    // The returned task is not awaited; confirmation, deletion and list reload are
                    // handled inside DeleteUserAsync.
                    DeleteUserAsync(user);
                    break;
            }
        }

        private bool CanLinkClick(ManagementLinkType type)
        {
            // Enables links by role: anyone may add, the selected user themself or an
            // administrator may rename or change the password, and only administrators may change
            // authority or delete. Every link except AddUser needs a selection.
            bool own = (CurrentUser == _userManager.LoginedUser);
            bool admin = (ViewModel.IsAdministrator);
            switch (type)
            {
                case ManagementLinkType.AddUser:
                    return true;
                case ManagementLinkType.UpdateName:
                    return CurrentUser != null && (own || admin);
                case ManagementLinkType.UpdatePassword:
                    return CurrentUser != null && (own || admin); ;
                case ManagementLinkType.UpdateAuth:
                    return CurrentUser != null && admin;
                case ManagementLinkType.DeleteUser:
                    return CurrentUser != null && admin;
            }

            // Unknown link types are disabled.
            return false;
        }

        private void OnOKClicked(object sender, User user)
        {
            // Snapshot taken before the update runs, so the log can name the user as it was, e.g.
            // the old name of a rename.
            User oldUser = (User)CurrentUser?.Clone();
            
            Task<bool> task = null;
            // The edit mode set when the editor was opened decides which operation runs; user
            // carries the editor's result.
            switch (_userInfoControl.EditMode)
            {
                case UserInfoEditMode.AddUser:
                    task = AddNewUserAsync(user);
                    break;

                case UserInfoEditMode.EditUserName:
                    task = UpdateUserNameAsync(user.UserName);
                    break;

                case UserInfoEditMode.EditPassword:
                    task = UpdatePasswordAsync(user.Password);
                    break;

                case UserInfoEditMode.EditOtherPassword:
                    task = UpdatePasswordAsync(user.Password);
                    break;

                case UserInfoEditMode.EditAuth:
                    task = UpdateUserAuthAsync(user.Authority);
                    break;
            }

            // No matching mode: just close the editor without saving.
            if (task == null)
            {
                ViewModel.SetEditControl(null);
                return;
            }

            var dialog = new MarqueeDialog()
            {
                Owner = Control?.GetVisualParent<Window>(),
                Title = AuthoringTool.Properties.Resources.Title_SavingProject,
                MessageText = AuthoringTool.Properties.Resources.Msg_OnSaving
            };

            // The continuation runs off the UI thread, so every UI change is marshalled through
            // the dispatcher.
            task.ContinueWith(t =>
            {
                // Faulted, canceled or false results close the dialog and show a communication
                // error, leaving the editor open.
                if (t.Status != TaskStatus.RanToCompletion || !t.Result)
                {
                    Control.Dispatcher.Invoke(() =>
                    {
                        dialog.Close();
                        MessageBoxHelper.ShowError(
                            Control?.GetVisualParent<Window>(),
                            AuthoringTool.Properties.Resources.Msg_ServiceCommunicationError);
                    });
                    return;
                }

                var controlLogManager = ControlLogManager.GetControlLogManager();
                if (_userInfoControl.EditMode == UserInfoEditMode.AddUser)
                {
                    // Log writes are waited on here, on the background thread, so the dialog stays
                    // up until they finish.
                    controlLogManager.RecordAddUserInfoAsync(user).Wait();
                }
                else if (_userInfoControl.EditMode == UserInfoEditMode.EditUserName)
                {
                    controlLogManager.RecordModifyUserNameAsync(oldUser.UserName, user.UserName).Wait();
                }
                else if (_userInfoControl.EditMode == UserInfoEditMode.EditPassword ||
                        _userInfoControl.EditMode == UserInfoEditMode.EditOtherPassword)
                {
                    controlLogManager.RecordModifyUserPasswordAsync(oldUser.UserName).Wait();
                }
                else if (_userInfoControl.EditMode == UserInfoEditMode.EditAuth)
                {
                    controlLogManager.RecordModifyUserAuthorityAsync(oldUser.UserName, user.Authority).Wait();
                }

                // Success path: close the progress dialog and return to the main view, if the view
                // still exists.
                if (_control.TryGetTarget(out UserManagementControl control))
                {
                    control.Dispatcher.Invoke(new System.Action(() =>
                    {
                        dialog.Close();
                        ViewModel.SetEditControl(null);
                    }));
                }
            });
            // ShowDialog blocks this handler while pumping messages, which lets the dispatcher
            // invocations above close the dialog.
            dialog.ShowDialog();
        }

        private void OnCancelClicked(object sender, EventArgs e)
        {
            ViewModel.SetEditControl(null);
        }

        private void ReloadListItems(bool restoreIndex)
        {
            // Remembers the selection and clears it first so the index is -1 while the list is
            // emptied, rebuilds the items from the user manager, then optionally reselects the
            // remembered user by name.
            var user = CurrentUser;
            ViewModel.SelectedUser = null;
            ViewModel.UserList.Clear();

            foreach (var item in _userManager.Users)
            {
                // ログインユーザであるか
                ViewModel.UserList.Add(_userManager.LoginedUser != item ? new OtherUserItemModel(item) : new OwnItemModel(item));
            }

            // With restoreIndex false the list is left with nothing selected (index -1).
            if (restoreIndex)
                ViewModel.SelectedUser = user;
        }

        void SetupEditorControl(User user, UserInfoEditMode mode)
        {
            // Reconfigures the shared editor for the user and mode, then swaps it in place of the
            // main view.
            _userInfoControl.ChangeEditMode(user, mode);

            ViewModel.SetEditControl(_userInfoControl);
        }

        private Task<bool> UpdateUserNameAsync(string userName)
        {
            // Works on a clone of the selected user so the list's user object is not modified
            // here, with the current name passed alongside the changed copy.
            return Task.Run(() =>
            {
                User newUser = (User)CurrentUser.Clone();
                newUser.UserName = userName;

                // Blocks this pool thread on the async update and yields its bool result.
                return _userManager.UpdateUserAsync(newUser, CurrentUser.UserName).Result;
            }).ContinueWith(task =>
            {
                var result = task.Result;
                // On success the list is rebuilt on the UI thread with the selection restored; the
                // bool is passed on to OnOKClicked's continuation.
                if (result && _control.TryGetTarget(out UserManagementControl control))
                {
                    control.Dispatcher.Invoke(() =>
                    {
                        ReloadListItems(true);
                    });
                }
                return result;
            });
        }

        private Task<bool> UpdatePasswordAsync(string newPassword)
        {
            // Same pattern as UpdateUserNameAsync, changing only Password.
            return Task.Run(() =>
            {
                User newUser = (User)CurrentUser.Clone();
                newUser.Password = newPassword;

                return _userManager.UpdateUserAsync(newUser, CurrentUser.UserName).Result;
            }).ContinueWith(task =>
            {
                var result = task.Result;
                if (result && _control.TryGetTarget(out UserManagementControl control))
                {
                    control.Dispatcher.Invoke(() =>
                    {
                        ReloadListItems(true);
                    });
                }
                return result;
            });
        }

        private Task<bool> UpdateUserAuthAsync(UserAuthority auth)
        {
            // Same pattern, changing only Authority.
            return Task.Run(() =>
            {
                User newUser = (User)CurrentUser.Clone();
                newUser.Authority = auth;

                return _userManager.UpdateUserAsync(newUser, CurrentUser.UserName).Result;
            }).ContinueWith(task =>
            {
                var result = task.Result;
                if (result && _control.TryGetTarget(out UserManagementControl control))
                {
                    control.Dispatcher.Invoke(() =>
                    {
                        ReloadListItems(true);
                    });
                }
                return result;
            });
        }

        Task<bool> AddNewUserAsync(User user)
        {
            // After adding, the list is rebuilt without restoring the old selection and the new
            // user is selected instead, matched by name.
            return _userManager.AddUserAsync(user).ContinueWith(task =>
            {
                var result = task.Result;
                if (result && _control.TryGetTarget(out UserManagementControl control))
                {
                    control.Dispatcher.Invoke(new System.Action(() =>
                    {
                        ReloadListItems(false);
                        ViewModel.SelectedUser = user;
                    }));
                }
                return result;
            });
        }

        Task<bool> DeleteUserAsync(User user)
        {
            var settings = SettingsManager.Instance.UserSettings;
            var window = Control?.GetVisualParent<Window>();
            // The logged-in user cannot delete themself; an error is shown and a completed true
            // task is returned, as also happens when the confirmation is declined.
            if (user == _userManager.LoginedUser)
            {
                // ログイン中のユーザは削除できない
                MessageBoxHelper.ShowError(
                    window,
                    AuthoringTool.Properties.Resources.Msg_LoginUserCantDelete);
                return Task.Run(() => { return true; });
            }

            if (MessageBoxHelper.ConfirmQuestion(
                    window,
                    string.Format(AuthoringTool.Properties.Resources.Msg_DeleteUserConfirm, user.UserName)))
            {
                // On success the list is rebuilt with nothing selected and the deletion is logged
                // with the removed user's name and authority; the log task is not awaited.
                return _userManager.DeleteUserAsync(user).ContinueWith(task =>
                {
                    var result = task.Result;
                    if (result && _control.TryGetTarget(out UserManagementControl control))
                    {
                        control.Dispatcher.Invoke(new System.Action(() =>
                        {
                            ReloadListItems(false);

                            ControlLogManager controlLogManager = ControlLogManager.GetControlLogManager();
                            controlLogManager.RecordDeleteUserInfoAsync(user.UserName, user.Authority);
                        }));
                    }
                    return result;
                });
            }
            return Task.Run(() => { return true; });
        }

        #endregion
    }
}
