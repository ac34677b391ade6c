using System;
using System.IO;
using System.Security.Cryptography;

namespace Garlatix
{
    public static class FileHelper
    {
        /// <summary>
        /// SHA-256 digest of the file as upper-case hex; it is kept in the device's file index
        /// and compared with later digests.
        /// </summary>
        public static string CalcurateHash(string path)
        {
            using (var sha = SHA256.Create())
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            }
        }
    }
}
