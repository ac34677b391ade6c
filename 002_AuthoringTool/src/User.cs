/*
 * Defines users, their per-user settings and a collection keyed by user name. Name and password
 * are held as plain properties that XML ignores. Paired properties write them out through an
 * encrypting helper and decrypt them when read back. The static validators check the required,
 * length and alphanumeric rules and return a resource message when a check fails. The Try setters
 * run these checks before assigning, and TrySetUserName also refuses a name that another user
 * already has. Clone copies a user, and its UserConfig is cloned too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// ユーザ一覧を管理するクラス.
    /// </summary>
    [XmlRoot]
    public class UserCollection : SynchronizedKeyedCollection<string, User>
    {
        protected override string GetKeyForItem(User item)
        {
            // Items are keyed by the UserName they have when added. Renaming a user later does not
            // change the key stored in the collection.
            return item.UserName;
        }
    }

    [XmlRoot]
    public class UserConfig: ICloneable
    {
        [XmlElement]
        public bool UseRightHand { get; set; } = true;

        public object Clone()
        {
            // UseRightHand is the only setting, so copying it gives an independent copy.
            return new UserConfig()
            {
                UseRightHand = this.UseRightHand
            };
        }
    }

    /// <summary>
    /// ユーザの情報を管理するクラス
    /// </summary>
    [XmlRoot]
    public class User: ICloneable
    {
        #region クラス定数
        public const int USERNAME_MAX_LEN = 64;         //!< ユーザ名の最大長
        /// <summary>
        /// Both password limits are inclusive. Six characters are accepted, five and sixteen are
        /// not.
        /// </summary>
        public const int PASSWORD_MIN_LEN = 6;          //!< パスワードの最低長
        public const int PASSWORD_MAX_LEN = 15;         //!< パスワードの最大長
        #endregion

        [XmlAttribute]
        public long UserId { get; set; }

        /// <summary>
        /// ユーザ名
        /// </summary>
        [XmlIgnore]
        public string UserName { get; set; }

        /// <summary>
        /// パスワード
        /// </summary>
        [XmlIgnore]
        public string Password { get; set; }

        /// <summary>
        /// 権限string
        /// </summary>
        [XmlIgnore]
        public string AuthString {
            get { return GetAuthString(this.Authority); }
        }
        
        /// <summary>
        /// ユーザ名
        /// 出力用.XML出力する際暗号化して出力する
        /// </summary>
        [XmlElement("UserName")]
        public string EncUserName
        {
            // The serializer reads this getter, so the element named "UserName" holds the
            // encrypted form. When XML is loaded, the setter decrypts the value into UserName.
            get => StringObfuscationHelper.Encrypt(this.UserName);
            set => this.UserName = StringObfuscationHelper.Decrypt(value);
        }

        /// <summary>
        /// パスワード
        /// 出力用.XML出力する際暗号化して出力する
        /// </summary>
        [XmlElement("Password")]
        public string EncPassword
        {
            get => StringObfuscationHelper.Encrypt(this.Password);
            set => this.Password = StringObfuscationHelper.Decrypt(value);
        }

        [XmlElement("Authority")]
        public UserAuthority Authority { get; set; }

        [XmlElement("Config")]
        public UserConfig UserConfig { get; set; } = new UserConfig();

        /// <summary>
        /// Name and password start as empty strings rather than null, which GetHashCode depends on.
        /// </summary>
        public User() : this(string.Empty, string.Empty, UserAuthority.User)
        {
        }

        public User(string userName, string password, UserAuthority auth)
        {
            this.UserName = userName;
            this.Password = password;
            this.Authority = auth;
        }

        public override bool Equals(object obj)
        {
            // Two users are equal only when both name and password match, compared
            // case-sensitively. Authority, UserId and config are ignored.
            if (string.Compare(this.UserName, ((User)obj).UserName) == 0
                && string.Compare(this.Password, ((User)obj).Password) == 0)
            {
                return true;
            }

            return false;

        }

        public override int GetHashCode()
        {
            // Both strings must be non-null. The sum wraps on overflow in the default unchecked
            // context.
            return this.UserName.GetHashCode() + this.Password.GetHashCode();
        }

        /// <summary>
        /// パスワードの比較を行う
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool ComparePassword(string password)
        {
            // Passing null gives false, because any string compares greater than null.
            return this.Password.CompareTo(password) == 0;
        }


        #region STATIC

        /// <summary>
        /// ユーザ名を変更する
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool TrySetUserName(string userName, out string errorMessage)
        {
            if (!ValidateUserName(userName, out errorMessage))
            {
                return false;
            }

            // The check uses == for an exact, case-sensitive match. It skips the user with this
            // UserId, so keeping your own name passes. On any failure UserName is left unchanged.
            if (UserManager.GetUserManager(nameof(TrySetUserName)).Users.FirstOrDefault(user => user.UserName == userName && user.UserId != this.UserId) != null)
            {
                errorMessage = Properties.Resources.Msg_DuplicateUserName;
                return false;
            }

            this.UserName = userName;

            return true;
        }

        /// <summary>
        /// パスワードを変更する
        /// </summary>
        /// <param name="password"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool TrySetPassword(string password, out string errorMessage)
        {

            if (!ValidatePassword(password, out errorMessage))
            {
                return false;
            }

            this.Password = password;

            return true;
        }

        /// <summary>
        /// ユーザ権限を変更する.
        /// </summary>
        /// <param name="authority"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool TrySetAuthority(UserAuthority authority, out string errorMessage)
        {
            // Every authority is accepted and errorMessage is always null.
            errorMessage = null;
            this.Authority = authority;

            return true;
        }

        /// <summary>
        /// ユーザ名、パスワード文字列検証
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static bool ValidateUserName(string userName, out string errorMessage)
        {
            errorMessage = null;
            if (string.IsNullOrEmpty(userName))
            {
                errorMessage = Properties.Resources.Msg_EmptyUserName;
                return false;
            }

            // Empty input has already been rejected, so only non-empty names reach the character
            // check.
            if (!Utilities.IsAlphaNumber(userName))
            {
                errorMessage = Properties.Resources.Msg_NotAlphaNumber;
                return false;
            }

            return true;
        }

        /// <summary>
        /// ユーザ名、パスワード文字列検証
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool ValidatePassword(string password, out string errorMessage)
        {
            errorMessage = null;
            if (string.IsNullOrEmpty(password))
            {
                errorMessage = Properties.Resources.Msg_EmptyPassword;
                return false;
            }

            // Length is checked before the character set. A 20-character password gets the length
            // message even if it also holds symbols.
            if (password.Length < PASSWORD_MIN_LEN || password.Length > PASSWORD_MAX_LEN)
            {
                errorMessage = Properties.Resources.Msg_InvalidPasswordLength;
                return false;
            }

            if (!Utilities.IsAlphaNumber(password))
            {
                errorMessage = Properties.Resources.Msg_NotAlphaNumber;
                return false;
            }

            return true;
        }

        public static string GetAuthString(UserAuthority auth)
        {
            switch(auth)
            {
                case UserAuthority.User: return Properties.Resources.Auth_User;
                case UserAuthority.Administrator: return Properties.Resources.Auth_Admin;
            }

            // Authority values other than User and Administrator have no label and give an empty
            // string.
            return string.Empty;
        }
        #endregion STATIC
        
        public object Clone()
        {
            // The strings are immutable, so sharing them is enough. UserConfig is cloned so that
            // changes to the copy's settings leave the original alone.
            return new User(this.UserName, this.Password, this.Authority)
            {
                UserId = this.UserId,
                UserConfig = (UserConfig)this.UserConfig.Clone()
            };
        }
    }
}
