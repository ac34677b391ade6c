/*
 * Keeps the application's user list in memory in one shared instance. The private constructor
 * fetches serialized XML through ServiceMediator and blocks until its callback has parsed it.
 * Lookups, login and logout work on that list. Add, update and delete run on the thread pool,
 * change the list and write the whole document back through Save. The list can also be exported
 * encrypted, replaced by an encrypted import that swaps the shared instance, or restored from a
 * plain XML file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Garlatix;
using System.IO;
using System.Runtime.CompilerServices;

namespace AuthoringTool
{
    public class UserManager
    {
        /// <summary>
        /// Serialized form: a root &lt;users&gt; element whose next attribute holds the next id to
        /// assign, with one &lt;user&gt; element per user.
        /// </summary>
        [XmlRoot("users")]
        public class UsersXml
        {
            [XmlAttribute("next")]
            public long NextId { get; set; } = 1;
            [XmlElement("user")]
            public List<User> UserList { get; set; } = new List<User>();
        }

        private static UserManager _instanse;
        private ServiceMediator _mediator;
        private UsersXml _usersData;

        public List<User> Users { get { return _usersData?.UserList; } }
        public User LoginedUser { get; private set; }

        private UserManager()
        {
            _mediator = ServiceMediator.Mediator;
            bool isCompleted = false;
            switch (_mediator.GetUserListAsync((usersData) =>
            {
                // Data that cannot be read becomes an empty list. A stored next of 0 is rebuilt
                // from the highest existing id; for example, ids 3 and 7 give 8.
                _usersData = XmlHelper.Deserialize<UsersXml>(usersData) ?? new UsersXml();
                if (_usersData.NextId == 0) { _usersData.NextId = (_usersData.UserList.Count > 0) ? _usersData.UserList.Max(user => user.UserId) + 1 : 1; }
                System.Console.WriteLine(string.Format("UserManager read {0} users", _usersData.UserList.Count));
                isCompleted = true;
            }).Result)
            {
                case ServiceMediator.PipeResultCode.Success:
                    // On Success the constructor polls every 100 ms until the callback sets
                    // isCompleted, blocking the calling thread; the .Result above also blocks.
                    while (!isCompleted) { Task.Delay(100).Wait(); }
                    break;
                case ServiceMediator.PipeResultCode.Failed:
                    SystemLog.Warning("UserManager Failed");
                    break;
                // Communication and read errors leave _usersData null and return early, which
                // GetUserManager detects through Users being null. Failed instead falls through to
                // an empty list.
                case ServiceMediator.PipeResultCode.CommunicationError:
                    _usersData = null;
                    return;
                case ServiceMediator.PipeResultCode.ReadError:
                    SystemLog.Warning("UserManager ReadError");
                    _usersData = null;
                    return;
            }
            if (_usersData == null) { _usersData = new UsersXml(); }
            System.Console.WriteLine("End Constructor of UserManager");
        }

        public static UserManager GetUserManager([CallerMemberName] string caller = null)
        {
            // Creates the instance lazily. If loading failed, the instance is dropped, null is
            // returned and the next call tries again. CallerMemberName supplies the calling
            // member's name for the console trace.
            if (_instanse == null)
            {
                System.Console.WriteLine("Create UserManager from " + caller);
                _instanse = new UserManager();
                if (_instanse.Users == null) {
                    SystemLog.Error("Cannot read UserData");
                    _instanse = null;
                }
            }
            return _instanse;
        }

        public bool Save()
        {
            byte[] usersData;
            // Returns false if serialization fails, in which case nothing is sent, or if the
            // mediator does not report Success; it waits synchronously for the send.
            return XmlHelper.Serialize(_usersData, out usersData)
                && _mediator.SaveUserListAsync(usersData).Result == ServiceMediator.PipeResultCode.Success;
        }

        public User GetUser(string userName)
        {
            return Users.FirstOrDefault(user => user.UserName == userName);
        }

        public User GetUser(long userId)
        {
            return Users.FirstOrDefault(user => user.UserId == userId);
        }

        public Task<bool> AddUserAsync(User user)
        {
            return Task.Run(() =>
            {
                // Names must be unique. The new user gets NextId and the counter advances. If the
                // save fails, the user is removed and the counter is stepped back, so the list
                // matches what was last saved.
                if (Users.FirstOrDefault(u => u.UserName == user.UserName) != null) { return false; }
                user.UserId = _usersData.NextId++;
                Users.Add(user);
                bool result = Save();
                if (!result) {
                    Users.Remove(user);
                    --_usersData.NextId;
                }
                return result;
            });
        }

        public Task<bool> UpdateUserAsync(User user, string oldUserName)
        {
            return Task.Run(() =>
            {
                // Finds the stored entry by its old name, and the replacement keeps that entry's
                // UserId. LoginedUser is switched as well, so it still points at the entry in the
                // list. Nothing is saved if the old name is not found.
                User u = Users.FirstOrDefault(_u => _u.UserName == oldUserName);
                if (u == null) { return false; }
                user.UserId = u.UserId;
                Users.Replace(u, user);
                if (LoginedUser == u) {
                    LoginedUser = user;
                }
                return Save();
            });
        }

        public Task<bool> DeleteUserAsync(User user)
        {
            return Task.Run(() =>
            {
                // Matches by name, not by reference or id, so any User object with the same
                // UserName removes the stored entry.
                User u = Users.FirstOrDefault(_u => _u.UserName == user.UserName);
                if (u == null) { return false; }
                Users.Remove(u);
                return Save();
            });
        }

        public bool Login(string userName, string password, bool remember)
        {
            var user = Users.FirstOrDefault((u) => { return u.UserName == userName && u.Password == password; });
            if (user == null) { return false; }
            LoginedUser = user;

            // With remember, the user is stored as DefaultEnterUser in the settings; a login
            // without remember clears any user remembered before.
            SettingsManager.Instance.UserSettings.DefaultEnterUser = remember ? user : null;
            return true;
        }

        public void Logout()
        {
            LoginedUser = null;
        }

        public byte[] GetUsersEncData()
        {
            byte[] usersEncData = null;
            byte[] usersDataBytes;
            // Returns null if serialization fails. Otherwise it returns the XML bytes after
            // Encrypt, which is the form ImportAsync reads back with Decrypt.
            if (XmlHelper.Serialize<UsersXml>(_usersData, out usersDataBytes))
            {
                usersEncData = ByteArrayObfuscationHelper.Encrypt(usersDataBytes);
            }
            return usersEncData;
        }

        public static async Task<bool> ImportAsync(string path)
        {
            return await Task.Run(() =>
            {
                // A fresh UserManager first loads the current list through the mediator. The
                // file's users replace that list only if they decrypt and parse. The new manager
                // becomes the shared instance in either case, so the returned true reports the
                // swap, not whether the file was applied.
                UserManager importManager = new UserManager();
                byte[] usersData = null;
                using (var stream = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    usersData = new byte[stream.Length];
                    stream.Read(usersData, 0, usersData.Length);
                    stream.Close();
                }
                UsersXml importedUsersData = XmlHelper.Deserialize<UsersXml>(ByteArrayObfuscationHelper.Decrypt(usersData));
                if (importedUsersData != null)
                {
                    importManager._usersData = importedUsersData;
                }
                _instanse = importManager;
                return _instanse != null;
            });
        }

        public bool Restore(string path)
        {
            byte[] usersData = null;
            using (var stream = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read))
            {
                usersData = new byte[stream.Length];
                stream.Read(usersData, 0, usersData.Length);
                stream.Close();
            }
            // Unlike ImportAsync, this reads the file as plain XML. On success only the in-memory
            // list changes; nothing is written until Save is called.
            UsersXml restoredUsersData = XmlHelper.Deserialize<UsersXml>(usersData);
            if (restoredUsersData != null)
            {
                _usersData = restoredUsersData;
                return true;
            }
            return false;
        }
    }
}
