/*
 * Holds the bindable state of the user management screen: the list of user items, the selected
 * position, the administrator flag and which editing control, if any, replaces the main view.
 * SelectedUser is not stored; it is derived from SelectedIndex and UserList, and setting it looks
 * the user up by name. SetEditControl switches between the main view and an editor by updating
 * three properties together.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Garlatix;
using System.Linq;

namespace AuthoringTool
{
    public class UserManagementControlModel : ViewModel
    {
        #region Fields

        UserControl _editControl;
        bool _isMainControlShowing;
        int _selectedIndex;
        ObservableCollection<UserInfoItemModel> _userList;
        Visibility _editorVisibility;
        bool _isAdministrator;

        #endregion

        #region Properties

        /// <summary>
        /// 管理者権限を有するか
        /// </summary>
        public bool IsAdministrator
        {
            get { return _isAdministrator; }
            set
            {
                if (_isAdministrator != value)
                {
                    _isAdministrator = value;
                    OnPropertyChanged(nameof(IsAdministrator));
                    // VisibilityByAuthority is computed from this flag, so its change is announced
                    // here too; without this, bound elements would keep the old visibility.
                    OnPropertyChanged(nameof(VisibilityByAuthority));
                }
            }
        }

        public Visibility VisibilityByAuthority
        {
            get
            {
                // Non-administrators get Hidden rather than Collapsed, so the element keeps its
                // layout space.
                if (!_isAdministrator)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// 編集コントロール
        /// </summary>
        public UserControl EditControl
        {
            get { return _editControl; }
            set { SetValue(ref _editControl, value, nameof(EditControl)); }
        }

        /// <summary>
        /// メインコントロールを表示中か
        /// </summary>
        public bool IsMainControlShowing
        {
            get { return _isMainControlShowing; }
            set { SetValue(ref _isMainControlShowing, value, nameof(IsMainControlShowing)); }
        }

        /// <summary>
        /// 編集コントロールの表示状態
        /// </summary>
        public Visibility EditorVisibility
        {
            get { return _editorVisibility; }
            set { SetValue(ref _editorVisibility, value, nameof(EditorVisibility)); }
        }

        /// <summary>
        /// ユーザ情報リスト項目
        /// </summary>
        public ObservableCollection<UserInfoItemModel> UserList
        {
            get { return _userList; }
            set { SetValue(ref _userList, value, nameof(UserList)); }
        }

        /// <summary>
        /// リスト上の選択インデックス
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { SetValue(ref _selectedIndex, value, nameof(SelectedIndex)); }
        }

        /// <summary>
        /// リスト上で選択ユーザ
        /// </summary>
        public User SelectedUser
        {
            get
            {
                // Returns null for -1 or any index past the end, e.g. index 3 in a list of 3
                // items.
                if (_selectedIndex >= 0 &&
                    _userList.Count > _selectedIndex)
                    return _userList[_selectedIndex].User;
                else
                    return null;
            }
            set
            {
                // Null clears the selection by setting the index to -1.
                if (value == null)
                {
                    SelectedIndex = -1;
                    return;
                }
                // Matches list items by Name against the user's UserName, not by reference; if no
                // item matches, the selection is left unchanged.
                var user = _userList.FirstOrDefault((u) => u.Name == value.UserName);
                if (user != null)
                    SelectedIndex = _userList.IndexOf(user);
            }
        }

        public RelayCommand<ManagementLinkType> LinkCommand
        {
            get;
            set;
        }

        #endregion


        #region Constructors

        public UserManagementControlModel()
        {
            _userList = new ObservableCollection<UserInfoItemModel>();
            // The editor starts collapsed; IsMainControlShowing stays false here until the
            // presenter sets it.
            _editorVisibility = Visibility.Collapsed;
        }

        #endregion

        #region PublicMethod

        public void SetEditControl(UserControl control)
        {
            // Null returns to the main view, collapsing the editor and setting
            // IsMainControlShowing; any control shows the editor and hides the main view.
            EditControl = control;
            EditorVisibility = control != null ? Visibility.Visible : Visibility.Collapsed;
            IsMainControlShowing = (control == null);
        }

        #endregion
    }
}
