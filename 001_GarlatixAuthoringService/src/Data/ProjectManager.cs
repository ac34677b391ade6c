/*
 * Keeps five project data files under ServiceCore.ProgramDataPath, one per ProjectType, and copies
 * them to and from a backup folder. LoadFile and SaveFile read or write a whole file in one go,
 * passing the bytes through Decrypt on the way in and Encrypt on the way out, so callers only
 * handle plain data. BackupProject and RestoreProject copy the same five file names between the
 * data folder and ServiceCore.BackupDataPath. A backup also leaves an empty file whose name
 * records its time. The single instance holds no state beyond the fixed name map, so its methods
 * can be called in any order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

using Garlatix.AuthoringService.Log;

namespace Garlatix.AuthoringService.Data
{
    /// <summary>
    /// Unknown is 0 and is refused by LoadFile and SaveFile; the other members start at 1 and each
    /// has a file in the name map.
    /// </summary>
    public enum ProjectType
    {
        Unknown,
        
        Sources,
        Programs,
        Schedules,
        Devices,
        Selectors,
    }

    public class ProjectManager
    {
        /// <summary>
        /// Created on the first GetProjectManager call and reused afterwards.
        /// </summary>
        private static ProjectManager _instance;

        /// <summary>
        /// One fixed file name per type; BackupProject and RestoreProject iterate these values, so
        /// adding an entry adds a file that both operations require.
        /// </summary>
        private readonly Dictionary<ProjectType, string> _filePathMap = new Dictionary<ProjectType, string>
        {
            {ProjectType.Sources , $"A7F8ACBC-190B-4BBD-9809-07BBA97169F9.dat"},
            {ProjectType.Programs , $"7115169E-857C-4807-B5B5-AFA6CA4C8A92.dat"},
            {ProjectType.Schedules , $"48B40881-5033-4859-B28F-A4D46D481B73.dat"},
            {ProjectType.Devices , $"2AD10A54-403F-4F7E-A8BA-5B6F8B08F17D.dat"},
            {ProjectType.Selectors , $"F8D1C66D-5BB8-4AAA-BE0A-75F9EFCBF1BC.dat"},
        };
        /// <summary>
        /// Fourteen digits, seconds included; only backup markers have names of this form, and the
        /// .dat file names never parse with it, so the cleanup in BackupProject deletes markers
        /// only.
        /// </summary>
        private readonly string _timeStampFormat = "yyyyMMddHHmmss";

        private ProjectManager()
        {

        }

        public static ProjectManager GetProjectManager()
        {
            if (_instance == null)
            {
                _instance = new ProjectManager();
            }

            return _instance;
        }

        /// <summary>
        /// Returns the decoded contents, or null when the type is Unknown, the file is absent, or
        /// reading or decoding throws (the error is logged).
        /// </summary>
        public byte[] LoadFile(ProjectType type)
        {
            if (type == ProjectType.Unknown)
            {
                return null;
            }

            var file = Path.Combine(ServiceCore.ProgramDataPath, _filePathMap[type]);

            if (!File.Exists(file))
            {
                return null;
            }

            try
            {
                byte[] rData = null;
                using (var fs = new FileStream(file, FileMode.Open))
                {
                    rData = new byte[fs.Length];

                    int bytesRead = 0;
                    // Read may return fewer bytes than asked, so it loops until the buffer is
                    // full; if the stream ends early the loop stops and the tail of the buffer
                    // stays zero.
                    while (bytesRead < rData.Length)
                    {
                        int read = fs.Read(rData, bytesRead, rData.Length - bytesRead);
                        if (read == 0)
                            break;
                        bytesRead += read;
                    }
                }
                return ByteArrayObfuscationHelper.Decrypt(rData);
            }
            catch (Exception e)
            {
                SystemLogManager.WriteError(e.Message);
                SystemLogManager.WriteError(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Encodes data and replaces the whole file; returns false for Unknown or null data, or
        /// when writing throws.
        /// </summary>
        public bool SaveFile(ProjectType type, byte[] data)
        {
            if (type == ProjectType.Unknown || data == null)
            {
                return false;
            }

            var file = Path.Combine(ServiceCore.ProgramDataPath, _filePathMap[type]);

            var wData = ByteArrayObfuscationHelper.Encrypt(data);

            try
            {
                // FileMode.Create truncates an existing file, so a shorter payload leaves no bytes
                // of the old one behind.
                using (var fs = new FileStream(file, FileMode.Create))
                {
                    fs.Write(wData, 0, wData.Length);
                    fs.Flush();
                }
                return true;
            }
            catch (Exception e)
            {
                SystemLogManager.WriteError(e.Message);
                SystemLogManager.WriteError(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the folder exists, old markers are gone, all five files were
        /// copied and a new marker was written.
        /// </summary>
        public bool BackupProject()
        {
            // 現在の全ファイル名
            var srcFiles = _filePathMap.Values;
            // 現在のフォルダ
            var curFolder = ServiceCore.ProgramDataPath;
            // バックアップ先フォルダ
            var bkpFolder = ServiceCore.BackupDataPath;
            // バックアップ先フォルダが無ければ作成しておく
            if (!Directory.Exists(bkpFolder))
            {
                try
                {
                    Directory.CreateDirectory(bkpFolder);
                    if (!Directory.Exists(bkpFolder))
                    {
                        // 必要なはずのフォルダの作成に失敗
                        return false;
                    }
                }
                catch(Exception e)
                {
                    SystemLogManager.WriteError(e.Message);
                    return false;
                }
            }

            // バックアップフォルダ内のファイルを看視
            foreach (var file in Directory.GetFiles(bkpFolder))
            {
                // タイムスタンプファイルが存在していたら削除する
                if (DateTime.TryParseExact(Path.GetFileName(file), _timeStampFormat, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime timeStamp))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        SystemLogManager.WriteError(e.Message);
                        return false;
                    }
                }
            }

            // バックアップ元チェック（全ファイルが存在する）
            foreach (var src in srcFiles)
            {
                // The old markers were already deleted above, so returning here leaves the backup
                // folder with no timestamp file while earlier copies stay in place.
                if (!File.Exists(Path.Combine(curFolder, src)))
                {
                    return false;
                }
            }

            // ファイルのバックアップ処理
            foreach (var src in srcFiles)
            {
                var file = Path.Combine(curFolder, src);
                var copy = Path.Combine(bkpFolder, src);

                try
                {
                    // Overwrite is on, so each backup replaces the previous copy of the same file;
                    // a failure part way leaves a mix of old and new copies.
                    File.Copy(file, copy, true);
                }
                catch (Exception e)
                {
                    SystemLogManager.WriteError(e.Message);
                    return false;
                }
            }
            // バックアップしたタイムスタンプ作成
            // バックアップフォルダにあるファイル名はバックアップ時刻
            var time = DateTime.Now.ToString(_timeStampFormat);
            // File.Create returns an open stream; closing it at once leaves an empty file whose
            // name alone records the backup time.
            File.Create(Path.Combine(bkpFolder, time)).Close();

            return true;
        }

        /// <summary>
        /// Requires all five files in the backup folder before copying any; the timestamp marker is
        /// neither needed nor read.
        /// </summary>
        public bool RestoreProject()
        {
            // 現在の全ファイル名
            var dstFiles = _filePathMap.Values;
            // 現在のフォルダ
            var curFolder = ServiceCore.ProgramDataPath;
            // バックアップ先フォルダ
            var bkpFolder = ServiceCore.BackupDataPath;
            // バックアップ先フォルダが無ければエラー
            if (!Directory.Exists(bkpFolder))
            {
                return false;
            }

            // バックアップファイルチェック（全ファイルが存在する）
            foreach (var dst in dstFiles)
            {
                if (!File.Exists(Path.Combine(bkpFolder, dst)))
                {
                    return false;
                }
            }

            // ファイルのリストア処理
            foreach (var dst in dstFiles)
            {
                var copy = Path.Combine(bkpFolder, dst);
                var file = Path.Combine(curFolder, dst);

                try
                {
                    // Overwrites the live file; if a later copy fails, the files already copied
                    // stay restored and the method returns false.
                    File.Copy(copy, file, true);
                }
                catch (Exception e)
                {
                    SystemLogManager.WriteError(e.Message);
                    return false;
                }
            }

            return true;
        }
    }

}
