/*
 * Converts between an in-memory path-to-hash dictionary and HashMapXml in both directions. It also
 * builds a single HashTag by hashing and measuring one file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Garlatix.AuthoringService.Schedule
{
    public static class HashMapHelper
    {
        /// <summary>
        /// A path missing from sizeMap is measured from disk. That read throws
        /// FileNotFoundException if the file is gone.
        /// </summary>
        public static HashMapXml ToXml(this Dictionary<String, String> hashMap, Dictionary<string, long> sizeMap)
        {
            return new HashMapXml() { HashList = hashMap.Select(kv => new HashTag() { FilePath = kv.Key, HashValue = kv.Value, FileSize = sizeMap.ContainsKey(kv.Key) ? sizeMap[kv.Key] : new System.IO.FileInfo(kv.Key).Length }).ToList() };
        }

        public static Dictionary<String, HashTag> ToDicrionary(this HashMapXml xml)
        {
            // Keys the tags by FilePath. A duplicate path throws ArgumentException, and a null
            // path throws ArgumentNullException.
            return xml.HashList.ToDictionary(tag => tag.FilePath);
        }

        public static HashTag CreateHashTag(String path)
        {
            // The file is read twice, once for the hash and once for its length.
            return new HashTag { FilePath = path, HashValue = FileHelper.CalcurateHash(path), FileSize = new System.IO.FileInfo(path).Length };
        }
    }
}
