/*
 * Stores control log data as one append-only file per day, tracked by an index that maps each
 * yyyyMMdd date to a generated file name. The index lives in memory and is encoded and saved
 * whenever WriteLog starts a new day's file. At that point entries at least ExpiredDate days old
 * are dropped and their files deleted. ReadLog joins every indexed file into a named shared memory
 * block for another process and holds it until CloseMemoryMappedFile or the next ReadLog.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security.AccessControl;
using System.Collections.Generic;
using System.Xml.Serialization;

using SystemLogManager = Garlatix.AuthoringService.Log.SystemLogManager;

namespace Garlatix.AuthoringService.Log
{

    public class ControlLogManager
    {
        private const string IndexFileName = @"8F18AAE7-7902-4554-8AB6-2ABCF44F6CC7.dat";

        /// <summary>
        /// Counted in days; an entry dated exactly this many days before today has already expired.
        /// </summary>
        private const int ExpiredDate = 60;

        [XmlRoot("Index")]
        public class IndexFileXml
        {
            [XmlElement("File")]
            public List<ControlLogIndexTag> FileList { get; set; } = new List<ControlLogIndexTag>();
        }

        public class ControlLogIndexTag
        {
            [XmlAttribute()]
            public string Date { get; set; }
            [XmlAttribute()]
            public string FileName { get; set; }
        }

        /// <summary>
        /// Loaded once in the constructor; later changes reach disk only through Save.
        /// </summary>
        private IndexFileXml _xmlData;

        private static ControlLogManager _instance;

        /// <summary>
        /// Without an index file it starts empty and writes one at once; with one it reads and
        /// decodes it. No exception is caught here, so a read or decode failure escapes
        /// GetControlLogManager.
        /// </summary>
        private ControlLogManager()
        {
            var fileName = Path.Combine(ServiceCore.ProgramDataPath, IndexFileName);

            if (!File.Exists(fileName))
            {
                _xmlData = new IndexFileXml();

                Save();

                return;
            }

            using (var fs = new FileStream(fileName, FileMode.Open))
            {
                var rData = new byte[fs.Length];

                var bytesRead = 0;
                while (bytesRead < rData.Length)
                {
                    var read = fs.Read(rData, bytesRead, rData.Length - bytesRead);
                    if (read == 0)
                        break;
                    bytesRead += read;
                }

                _xmlData = XmlHelper.Deserialize<IndexFileXml>(ByteArrayObfuscationHelper.Decrypt(rData));
            }
        }

        public static ControlLogManager GetControlLogManager()
        {
            if (_instance == null)
                _instance = new ControlLogManager();
            return _instance;
        }

        /// <summary>
        /// Matches the exact date string and returns the first entry; with create set, a missing
        /// date gets a new uppercase GUID file name that is added to the in-memory list only.
        /// </summary>
        private string GetFileName(string date, bool create)
        {
            var file = _xmlData.FileList.FirstOrDefault(@file => @file.Date == date);

            if (file == null && create)
            {
                file = new ControlLogIndexTag
                {
                    Date = date,
                    FileName = $"{Guid.NewGuid():D}".ToUpper() + ".dat"
                };
                _xmlData.FileList.Add(file);
            }

            return file?.FileName;
        }

        private void DeleteOldFile()
        {
            // yyyyMMdd strings compare in date order, so the string comparisons below act as date
            // comparisons.
            string border = DateTime.Now.AddDays(-ExpiredDate).ToString("yyyyMMdd");

            Console.WriteLine($"DeleteOld Control Log : {border} is {ExpiredDate} days ago from {DateTime.Now.ToString("yyyyMMdd")}");

            // Example: with the border 60 days back, an entry dated that day or earlier is deleted
            // and one dated 59 days back is kept. File.Delete does not throw when the file is
            // already absent.
            foreach (var fileName in _xmlData.FileList.Where(log => string.Compare(border, log.Date) >= 0).Select(log => log.FileName))
            {
                Console.WriteLine("Delete : " + fileName);

                File.Delete(Path.Combine(ServiceCore.ProgramDataPath, fileName));
            }

            // Removes from the index the same entries whose files were deleted above; the caller
            // must Save to persist the change.
            _xmlData.FileList.RemoveAll(log => string.Compare(border, log.Date) >= 0);
        }

        private void Save()
        {
            var file = Path.Combine(ServiceCore.ProgramDataPath, IndexFileName);

            byte[] wData;
            XmlHelper.Serialize(_xmlData, out wData);

            var cData = ByteArrayObfuscationHelper.Encrypt(wData);

            using (var fs = new FileStream(file, FileMode.Create))
            {
                fs.Write(cData, 0, cData.Length);
                fs.Flush();
            }
        }

        /// <summary>
        /// Appends data to the file for the day of date and returns false if any step throws.
        /// </summary>
        public bool WriteLog(DateTime date, byte[] data)
        {
            var directory = date.ToString("yyyyMMdd");

            var fileName = GetFileName(directory, true);

            try
            {
                var filePath = Path.Combine(ServiceCore.ProgramDataPath, fileName);

                // The first write of a day triggers pruning of old files and a save of the index,
                // which now also holds the new entry.
                if (!File.Exists(filePath))
                {
                    DeleteOldFile();
                    Save();
                }

                // FileMode.Append creates the file when it is absent and otherwise writes at its
                // end.
                using (var fs = new FileStream(filePath, FileMode.Append))
                {
                    fs.Write(data, 0, data.Length);
                    fs.Flush();
                }
            }
            catch (Exception ex)
            {
                SystemLogManager.WriteError($"Control Log Write Error : {ex.Message}");
                Console.WriteLine(ex.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Held after ReadLog so other processes can open the block by name; disposing it releases
        /// the service's handle.
        /// </summary>
        private MemoryMappedFile _memoryMap;

        // 別プロセスからアクセスできるメモリを作成する。
        // メモリには、ログファイルをコピー(Authoringと同形式)する。
        // メモリを再作成する場合は、作成済みのメモリを解放してから作成する。
        public bool ReadLog(out string memoryName)
        {
            memoryName = null;

            try
            {
                // Only one map is held at a time, so the previous one is released first.
                if (_memoryMap != null)
                {
                    _memoryMap.Dispose();
                    _memoryMap = null;
                }

                long size = 0;

                var fileList = new List<string>();

                // Files are taken in index order, which is insertion order, and files missing on
                // disk are skipped.
                foreach (var file in _xmlData.FileList.Select(xml => xml.FileName))
                {
                    var file1 = Path.Combine(ServiceCore.ProgramDataPath, file);

                    SystemLogManager.WriteDebug($"{file1} is Exists : {File.Exists(file1)}");

                    if (File.Exists(file1))
                    {
                        var info = new FileInfo(file1);

                        SystemLogManager.WriteDebug($"{file} is Size : {info.Length}");

                        size += info.Length;

                        fileList.Add(file1);
                    }
                }

                // Nothing to share: no indexed file exists or all of them are empty.
                if (size == 0)
                    return false;

                // The Global\ prefix puts the name in the system-wide namespace on Windows, so
                // processes in other sessions can find it.
                var name = $@"Global\{Guid.NewGuid()}";

                // Capacity equals the sum measured above; if a file grows before it is copied, the
                // copy overruns the view and throws.
                var map = MemoryMappedFile.CreateNew(name, size);

                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    var sec = new MemoryMappedFileSecurity();
                    // Grants read access to the everyone group so a process running under another
                    // account can open the map.
                    sec.AddAccessRule(new AccessRule<MemoryMappedFileRights>("everyone",
                        MemoryMappedFileRights.Read, AccessControlType.Allow));

                    map.SetAccessControl(sec);
                }

                using (var stream = map.CreateViewStream())
                {
                    // Files are written back to back with no separators, so the reader gets their
                    // raw concatenation.
                    foreach (var file in fileList)
                        using (var fs = new FileStream(file, FileMode.Open))
                        {
                            fs.CopyTo(stream);
                        }
                }

                memoryName = name;
                _memoryMap = map;
            }
            catch (Exception ex)
            {
                SystemLogManager.WriteError($"Control Log Read Error : {ex.Message}");
                Console.WriteLine(ex.StackTrace);

                // Releases any map still held from an earlier call.
                CloseMemoryMappedFile();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing when no map is held; errors are logged as warnings, not thrown.
        /// </summary>
        public void CloseMemoryMappedFile()
        {
            try
            {
                _memoryMap?.Dispose();
                _memoryMap = null;
            }
            catch (Exception ex)
            {
                SystemLogManager.WriteWarning($"Control Log End Error : {ex.Message}");
                Console.WriteLine(ex.StackTrace);
            }
        }
    }

}
