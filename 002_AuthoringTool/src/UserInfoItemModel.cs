namespace AuthoringTool
{
    using Garlatix;

    /// <summary>
    /// UserList 내 표시 정보.
    /// </summary>
    public abstract class UserInfoItemModel : ViewModel
    {
        #region - Field -

        /// <summary>
        /// 표시할 사용자 정보.
        /// </summary>
        protected User _user;

        #endregion

        #region - Properties -

        /// <summary>
        /// 표시 사용자 아이디.
        /// </summary>
        public string Name
        {
            // Both Name and Role read from the wrapped user, so a null user passed to the
            // constructor fails only when they are first read.
            get { return _user.UserName; }
        }

        /// <summary>
        /// 사용자 권한.
        /// </summary>
        public string Role
        {
            get { return _user.AuthString; }
        }

        /// <summary>
        /// 현재 사용자인지?
        /// </summary>
        public abstract bool IsCurrentUser { get; }

        /// <summary>
        /// 반환할 사용자 정보.
        /// </summary>
        public User User
        {
            get { return _user; }
        }

        #endregion

        /// <summary>
        /// <see cref="UserInfoItemModel"/> 객체를 초기화합니다.
        /// </summary>
        /// <param name="user">표시할 사용자 정보.</param>
        public UserInfoItemModel(User user)
        {
            // The user object is stored as given, not copied, so changes made elsewhere show up in
            // Name and Role.
            _user = user;
        }
    }

    /// <summary>
    /// 현재 설정된 사용자 정보.
    /// </summary>
    public class OwnItemModel : UserInfoItemModel
    {
        /// <summary>
        /// <see cref="OwnItemModel"/> 객체를 초기화합니다.
        /// </summary>
        public OwnItemModel(User user) : base(user) { }

        #region - Properties -

        /// <summary>
        /// 현재 사용자인지?
        /// </summary>
        public override bool IsCurrentUser
        {
            get
            {
                // This subclass always reports true; the list tells the current user apart by type
                // rather than by comparing users.
                return true;
            }
        }

        #endregion
    }

    /// <summary>
    /// 현재 설정된 사용자 외 정보.
    /// </summary>
    public class OtherUserItemModel : UserInfoItemModel
    {
        /// <summary>
        /// <see cref="OtherUserItemModel"/> 객체를 초기화합니다.
        /// </summary>
        public OtherUserItemModel(User user) : base(user) { }

        #region - Properties -

        /// <summary>
        /// 현재 사용자인지?
        /// </summary>
        public override bool IsCurrentUser
        {
            get
            {
                // This subclass always reports false.
                return false;
            }
        }

        #endregion
    }
}
