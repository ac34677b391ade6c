/*
 * Loads and stores the user list as a single file under ServiceCore.ProgramDataPath, decoding it
 * with Decrypt on load and encoding it with Encrypt on save. It follows the same read-all and
 * replace-all pattern as ProjectManager but reports failures to the console instead of the system
 * log.
 */
using System;
using System.IO;

namespace Garlatix.AuthoringService.Data
{
    public class UserManager
    {
        private const string UsersFileName = @"EA54A6F0-881C-46C9-8CA7-0DE21F757013.dat";

        private static UserManager _instanse;

        private UserManager()
        {

        }

        public static UserManager GetUserManager()
        {
            if (_instanse == null)
                _instanse = new UserManager();
            return _instanse;
        }

        /// <summary>
        /// Returns the decoded bytes, or null when the file is missing or reading throws; an empty
        /// file yields an empty buffer that is still passed to Decrypt.
        /// </summary>
        public byte[] LoadFile()
        {
            Console.WriteLine("Start Load UserFiles");
            var file = Path.Combine(ServiceCore.ProgramDataPath, UsersFileName);

            if (!File.Exists(file))
                return null;

            byte[] rData = null;

            try
            {
                using (var fs = new FileStream(file, FileMode.Open))
                {
                    rData = new byte[fs.Length];

                    var bytesRead = 0;
                    // Loops because Read can return fewer bytes than requested; a return of zero
                    // means the stream has ended.
                    while (bytesRead < rData.Length)
                    {
                        var read = fs.Read(rData, bytesRead, rData.Length - bytesRead);
                        if (read == 0)
                            break;
                        bytesRead += read;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return null;
            }

            Console.WriteLine($"End Load UserFiles {rData?.Length ?? 0}");

            if (rData == null)
                return null;

            return ByteArrayObfuscationHelper.Decrypt(rData);
        }

        /// <summary>
        /// Returns false for null data or when encoding or writing throws; encoding sits inside the
        /// try, so its failure is also reported as false.
        /// </summary>
        public bool SaveFile(byte[] data)
        {
            if (data == null)
                return false;

            var file = Path.Combine(ServiceCore.ProgramDataPath, UsersFileName);

            try
            {
                var wData = ByteArrayObfuscationHelper.Encrypt(data);

                // FileMode.Create truncates any existing file before writing.
                using (var fs = new FileStream(file, FileMode.Create))
                {
                    fs.Write(wData, 0, wData.Length);
                    fs.Flush();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return false;
            }

            return true;
        }
    }
}
