/*
 * Runs a scheduled transfer job described by an XML file. For each listed device it takes a
 * per-device lock, opens a transfer session through the SxftcService passed to Execute, and brings
 * the device's files in line with a local file list. Each device pass downloads the device's
 * _files.xml index, lists the device's files, and deletes the entries in a delete list. It then
 * sends only the files that are missing, forced or changed by hash, uploads the updated index and
 * ends the session. Hashes and BMP-to-PNG conversions are cached in fields across all devices of
 * one job, and callers learn progress and errors only through StatusChanged events, where a
 * progress of -1 marks an error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Garlatix.AuthoringService.Log;
using Garlatix.Renrenia;

namespace Garlatix.AuthoringService.Schedule
{
    public class ScheduleJob : IScheduleJob
    {
        /// <summary>
        /// Caches hash tags by local source path, so each source is hashed once per job even when
        /// it is sent to several devices. Execute replaces this cache with the contents of
        /// _hashMap.xml when that file exists.
        /// </summary>
        private Dictionary<string, HashTag> _hashMap = new Dictionary<string, HashTag>();
        /// <summary>
        /// Filled lazily by GetDevices or GetSendList and maps an Ethernet address to its schedule
        /// id. Execute neither reads nor fills it.
        /// </summary>
        private Dictionary<string, long> _deviceList;
        /// <summary>
        /// Assigned by Execute and used by every transfer helper, so those helpers can only run
        /// after Execute has set it.
        /// </summary>
        private SxftcService _service;
        /// <summary>
        /// Maps a BMP source path to the PNG made from it. It is shared by all devices of the job,
        /// so each bitmap is converted once. ConvertBmpToPng also checks its values, so two sources
        /// never write the same PNG name.
        /// </summary>
        private readonly Dictionary<string, string> _pngTable = new Dictionary<string, string>();

        public byte Type { get; }
        public string FilePath { get; }
        public DateTime? ReservedTime { get; }
        public event EventHandler<IJobEventArgs> StatusChanged;

        /// <summary>
        /// Only stores the arguments. The job file is not read until GetDevices, GetSendList or
        /// Execute is called.
        /// </summary>
        public ScheduleJob(string path, DateTime? reservedTime, byte type)
        {
            Type = type;
            FilePath = path;
            ReservedTime = reservedTime;
        }

        /// <summary>
        /// Returns a new list of the cached Ethernet addresses, so a caller can change it without
        /// touching the cache. Returns null when the job file cannot be deserialized. A duplicate
        /// Ethernet address in the file makes ToDictionary throw.
        /// </summary>
        public List<string> GetDevices()
        {
            if (_deviceList == null)
            {
                var sendingXml = XmlHelper.Deserialize<SendingXml>(FilePath);
                if (sendingXml == null)
                {
                    return null;
                }

                _deviceList = sendingXml.SendInfoList.ToDictionary(info => info.EthernetAddress,
                    info => info.ScheduleId);
            }

            return new List<string>(_deviceList.Keys);
        }

        /// <summary>
        /// Shares its cache with GetDevices but returns the cached dictionary itself, so any change
        /// a caller makes is seen by later calls.
        /// </summary>
        public Dictionary<string, long> GetSendList()
        {
            if (_deviceList == null)
            {
                var sendingXml = XmlHelper.Deserialize<SendingXml>(FilePath);
                if (sendingXml == null)
                {
                    return null;
                }

                _deviceList = sendingXml.SendInfoList.ToDictionary(info => info.EthernetAddress,
                    info => info.ScheduleId);
            }

            return _deviceList;
        }

        /// <summary>
        /// Returns null unless the source is .bmp and the destination .png, case-insensitive; the
        /// caller then sends the source as is. The PNG is written to the program data folder,
        /// replacing an older file of the same name; a name already used in this job gets a unique prefix.
        /// </summary>
        private string ConvertBmpToPng(string sourcePath, string destPath)
        {
            if (string.Compare(Path.GetExtension(sourcePath), ".bmp", true) != 0
                || string.Compare(Path.GetExtension(destPath), ".png", true) != 0)
            {
                return null;
            }
            var pngPath = Path.Combine(ServiceCore.ProgramDataPath, Path.GetFileName(destPath));
            // Example: a.bmp and b.bmp both go to logo.png. The second finds the path already in
            // the table and is written as a 32-hex-digit name followed by _logo.png.
            if (_pngTable.ContainsValue(pngPath))
            {
                pngPath = Path.Combine(ServiceCore.ProgramDataPath,
                    Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(destPath));
            }
            if (File.Exists(pngPath))
            {
                File.Delete(pngPath);
            }

            var bmp = new System.Drawing.Bitmap(sourcePath);
            bmp.Save(pngPath, System.Drawing.Imaging.ImageFormat.Png);
            return pngPath;
        }

        /// <summary>
        /// Reports a failure for one device. It raises StatusChanged with progress -1 and a status
        /// mapped from the result, logs the result code, status code and message, and returns the
        /// mapped JobResult so callers can return it directly.
        /// </summary>
        private JobResult PostExecuteWithError(SendInfoTag device, SxftcResult result, string logMessage)
        {
            StatusChanged?.Invoke(this,
                new ScheduleJobProgressEventArg(device.EthernetAddress, Type, -1, JobHelper.GetStatus(result)));

            SystemLogManager.WriteError("[{0}/{1}] {2}", result.ResultCode, result.StatusCode, logMessage);

            return JobHelper.GetResult(result);
        }

        /// <summary>
        /// Fetches the device's _files.xml into the program data folder. A missing remote index is
        /// not an error: indexXml stays null and the caller starts a new index. Any other failure
        /// is reported and returned.
        /// </summary>
        private JobResult DownloadIndexFile(SendInfoTag device, string password, out FileIndexXml indexXml)
        {
            indexXml = null;
            var path = Path.Combine(ServiceCore.ProgramDataPath, "_files.xml");
            var getResult = _service.GetFileAsync(device.IpAddress, password, "_files.xml", path).Result;
            if (getResult.ResultCode != SxftcResultCode.OK
                && getResult.ResultCode != SxftcResultCode.FileNotFound)
            {
                return PostExecuteWithError(device, getResult, "Cannot GetFile IndexFile");
            }

            if (getResult.ResultCode == SxftcResultCode.OK)
            {
                // Deserialize can also give null, and the caller treats that the same as a missing
                // index.
                indexXml = XmlHelper.Deserialize<FileIndexXml>(path);
            }

            return JobResult.Success;
        }

        /// <summary>
        /// Writes the index locally, deletes the old remote index (a missing one is fine) and then
        /// sends the new one. If the delete fails, its result is passed on and the send is skipped.
        /// Both remote steps block through .Result.
        /// </summary>
        private JobResult UploadIndexFile(SendInfoTag device, string password, FileIndexXml indexXml)
        {
            var indexPath = Path.Combine(ServiceCore.ProgramDataPath, "_files.xml");
            if (!XmlHelper.Serialize(indexXml, indexPath))
            {
                StatusChanged?.Invoke(this,
                    new ScheduleJobProgressEventArg(device.EthernetAddress, Type, -1, JobStatus.InternalError));

                SystemLogManager.WriteError("Cannot output index file");
                return JobResult.InternalError;
            }

            var result = _service.DeleteFileAsync(device.IpAddress, password, "_files.xml").ContinueWith(task =>
                (task.Result.ResultCode != SxftcResultCode.OK
                 && task.Result.ResultCode != SxftcResultCode.FileNotFound)
                    ? (SxftcResult) task.Result
                    : _service.SendFileAsync(device.IpAddress, password, indexPath, "_files.xml").Result).Result;

            if (result.ResultCode != SxftcResultCode.OK)
            {
                return PostExecuteWithError(device, result, "Cannot sent Index file");
            }

            return JobResult.Success;
        }

        /// <summary>
        /// Needs a non-null indexXml. It deletes each entry of the device's delete list on the
        /// device and drops the matching record from the index. A missing remote file counts as
        /// deleted, and the first other failure stops the remaining deletions. A null delete list
        /// means there is nothing to delete.
        /// </summary>
        private JobResult DeleteFiles(SendInfoTag device, string password, FileIndexXml indexXml)
        {
            SystemLogManager.WriteDebug("DeleteFiles at " + device.DeleteListPath);
            var deletePath = FileListHelper.LoadDeleteList(device.DeleteListPath);
            if (deletePath == null) return JobResult.Success;
            foreach (var file in deletePath)
            {
                var deleteResult =
                    _service.DeleteFileAsync(device.IpAddress, password, file.DestPath, file.IsDirectory).Result;
                if (deleteResult.ResultCode != SxftcResultCode.OK
                    && deleteResult.ResultCode != SxftcResultCode.FileNotFound)
                {
                    return PostExecuteWithError(device, deleteResult, "Cannot DeleteFile : " + file.DestPath);
                }

                SystemLogManager.WriteDebug("DeleteFile : " + file.DestPath);
                var info = indexXml.FileList.FirstOrDefault(tag => tag.Path == file.DestPath);
                if (info != null)
                    indexXml.FileList.Remove(info);
            }

            return JobResult.Success;
        }

        /// <summary>
        /// Lists the device's files, including subdirectories, by name. A null list from the
        /// service becomes an empty list, so IsNecessaryFile can call Contains on it.
        /// </summary>
        private JobResult TryGetDeviceFileList(SendInfoTag deviceInfo, string password, out List<string> fileList)
        {
            fileList = null;
            var sxftcGetFileListResult = _service.GetFileListAsync(deviceInfo.IpAddress, password, new ParameterBuilder.GetFiLeList() { SubDirectory = true }).Result;
            if (sxftcGetFileListResult.ResultCode != SxftcResultCode.OK)
            {
                return PostExecuteWithError(deviceInfo, sxftcGetFileListResult,
                    "Cannot GetFileList for " + deviceInfo.IpAddress);
            }

            fileList = sxftcGetFileListResult.FileList?.Select(file => file.Name).ToList() ?? new List<string>();
            return JobResult.Success;
        }

        /// <summary>
        /// Chooses the path to send: a PNG cached from an earlier device, a new PNG conversion, or
        /// the source itself. When the destination already exists on the device, it is deleted
        /// first, and a missing file counts as success. The file is then sent, and func receives
        /// size updates.
        /// </summary>
        private JobResult SendFile(SendInfoTag device, string password, FileTag file, bool delete,
            NotifyFileSizeSentDelegate func)
        {
            string sendPath;
            if (!_pngTable.ContainsKey(file.SourcePath))
            {
                sendPath = ConvertBmpToPng(file.SourcePath, file.DestPath) ?? file.SourcePath;
            }
            else
            {
                sendPath = _pngTable[file.SourcePath];
            }

            // Only converted paths are cached. A source that is sent as is fails the first test
            // and is never added.
            if (string.Compare(sendPath, file.SourcePath) != 0 && !_pngTable.ContainsKey(file.SourcePath))
            {
                _pngTable.Add(file.SourcePath, sendPath);
            }

            if (delete)
            {
                var deleteResult = _service.DeleteFileAsync(device.IpAddress, password, file.DestPath).Result;
                if (deleteResult.ResultCode != SxftcResultCode.OK
                    && deleteResult.ResultCode != SxftcResultCode.FileNotFound)
                {
                    return PostExecuteWithError(device, deleteResult, "Cannot delete " + file.DestPath);
                }
            }

            var sendResult = _service.SendFileAsync(device.IpAddress, password, sendPath, file.DestPath, func).Result;
            if (sendResult.ResultCode != SxftcResultCode.OK)
            {
                return PostExecuteWithError(device, sendResult, "Cannot send to " + file.DestPath);
            }

            return JobResult.Success;
        }

        /// <summary>
        /// Hashes each source only once through _hashMap. A file must be sent when it is absent
        /// from the device, has no index record, or is forced; otherwise it is sent only when the
        /// recorded hash differs from the local one. The exist flag tells SendFile to delete the
        /// old copy first.
        /// </summary>
        private bool IsNecessaryFile(FileTag file, Dictionary<string, FileInfoTag> existFileMap, List<string> deviceFiles, out bool exist, out HashTag hash)
        {
            exist = deviceFiles.Contains(file.DestPath);
            if (!_hashMap.ContainsKey(file.SourcePath))
            {
                _hashMap.Add(file.SourcePath, HashMapHelper.CreateHashTag(file.SourcePath));
            }

            hash = _hashMap[file.SourcePath];
            // existFileMap is null when the device had no index, and the ?. != true test treats
            // that as no record. Example: img/a.png present on the device, with a matching index
            // hash and ForceUpdate false, is skipped.
            if (!exist || existFileMap?.ContainsKey(file.DestPath) != true || file.ForceUpdate)
            {
                return true;
            }

            return string.Compare(existFileMap[file.DestPath].Hash, hash.HashValue) != 0;
        }

        /// <summary>
        /// Runs one device pass in two chained continuations. The first does the work from
        /// StartTransfer to UploadIndexFile and returns at the first failed step. The second calls
        /// EndTransfer afterwards in every case. The final .Result blocks until both have finished.
        /// </summary>
        private JobResult SendFiles(SendInfoTag device)
        {
            SystemLogManager.WriteInfo("Start SendFiles to : " + device.EthernetAddress);

            // conv is used only in the error log when the list cannot be loaded.
            var fileList = FileListHelper.LoadFileList(device.FileListPath, out var conv);
            if (fileList == null)
            {
                StatusChanged?.Invoke(this,
                    new ScheduleJobProgressEventArg(device.EthernetAddress, Type, -1, JobStatus.FileNotFound));
                SystemLogManager.WriteError("File Not Found: " + conv);
                return JobResult.FileNotFound;
            }

            // A null result from Decrypt becomes an empty password.
            var password = StringObfuscationHelper.Decrypt(device.Password) ?? "";
            var sendResult = _service.StartTransferAsync(device.IpAddress, password).ContinueWith(startTask =>
            {
                if (startTask.Result.ResultCode != SxftcResultCode.OK)
                {
                    return PostExecuteWithError(device, startTask.Result, "Cannot Start");
                }

                var downResult = DownloadIndexFile(device, password, out var indexXml);
                if (downResult != JobResult.Success)
                {
                    return downResult;
                }

                var devFileResult = TryGetDeviceFileList(device, password, out var deviceFileList);
                if (devFileResult != JobResult.Success)
                {
                    return devFileResult;
                }

                Dictionary<string, FileInfoTag> existFileMap = null;
                if (indexXml == null)
                {
                    indexXml = new FileIndexXml();
                }
                else
                {
                    // Throws if two index records share the same path.
                    existFileMap = indexXml.FileList.ToDictionary(dp => dp.Path);
                }

                var deleteResult = DeleteFiles(device, password, indexXml);
                if (deleteResult != JobResult.Success)
                {
                    return deleteResult;
                }

                var progress = 0.0;
                // Example: 4 files give a step of 25, so the third file starts at 50. An empty
                // list gives an infinite step, but the loop never runs and the index is still
                // uploaded.
                var step = 100.0 / fileList.Count;

                StatusChanged?.Invoke(this,
                    new ScheduleJobProgressEventArg(device.EthernetAddress, Type, 0, JobStatus.InProgress));

                foreach (var file in fileList)
                {
                    if (IsNecessaryFile(file, existFileMap, deviceFileList, out var exist, out var hashTag))
                    {
                        SystemLogManager.WriteDebug("Start Send File : " + file.SourcePath);
                        var jobResult = SendFile(device, password, file, exist,
                            (sentSize, totalSize) =>
                            {
                                // The callback skips the full-size update because the loop reports
                                // progress plus step right after the file finishes.
                                if (sentSize == totalSize)
                                {
                                    return;
                                }

                                // Example: with step 25 and progress 50, sending 300 of 600 bytes
                                // gives 62.5.
                                var subProg = progress + step * ((double) sentSize / totalSize);
                                StatusChanged?.Invoke(this, new ScheduleJobProgressEventArg(device.EthernetAddress, Type, subProg,
                                    JobStatus.InProgress));
                            });

                        if (jobResult != JobResult.Success)
                        {
                            return jobResult;
                        }

                        // Replaces any older record for this destination, so the index keeps one
                        // entry per path with the new hash and size.
                        var info = indexXml.FileList.FirstOrDefault(tag => tag.Path == file.DestPath);
                        if (info != null)
                        {
                            indexXml.FileList.Remove(info);
                        }

                        indexXml.FileList.Add(new FileInfoTag() {Path = file.DestPath, Hash = hashTag.HashValue, Size = hashTag.FileSize});
                    }
                    else
                    {
                        SystemLogManager.WriteDebug("Skip Send File : " + file.SourcePath);
                    }

                    // Skipped files also advance progress, so the last file ends at about 100.
                    progress += step;
                    StatusChanged?.Invoke(this, new ScheduleJobProgressEventArg(device.EthernetAddress, Type, progress, JobStatus.InProgress));
                }

                return UploadIndexFile(device, password, indexXml);
            }).ContinueWith(sendTask =>
            {
                // Runs whether the first stage succeeded, failed or threw. An end failure is
                // reported only when the transfer itself succeeded, so it does not replace an
                // earlier error.
                var endResult = _service.EndTransferAsync(device.IpAddress, password).Result;
                if (endResult.ResultCode != SxftcResultCode.OK && sendTask.Result == JobResult.Success)
                {
                    return PostExecuteWithError(device, endResult, "Cannot End");
                }

                // A faulted first stage is logged together with its inner exceptions and returned
                // as InternalError.
                if (sendTask.Exception != null)
                    ThrowException(sendTask.Exception);
                return sendTask.Exception != null ? JobResult.InternalError : sendTask.Result;
            }).Result;

            SystemLogManager.WriteInfo($"End SendFiles to : {device.EthernetAddress} / Result : {sendResult}");

            return sendResult;
        }

        /// <summary>
        /// Returns Success once every device has been tried. Per-device outcomes reach callers only
        /// through StatusChanged, and an exception from one device is logged and reported before
        /// the loop moves on to the next device.
        /// </summary>
        public JobResult Execute(SxftcService service)
        {
            SystemLogManager.WriteInfo("Start SendFile Process : " + FilePath);
            _service = service;
            var sendingXml = XmlHelper.Deserialize<SendingXml>(FilePath);
            if (sendingXml == null)
            {
                StatusChanged?.Invoke(this, new ScheduleJobProgressEventArg("", Type, -1, JobStatus.FileNotFound));
                SystemLogManager.WriteError("File Not Found: " + FilePath);

                return JobResult.FileNotFound;
            }

            // _hashMap.xml sits next to the job file. If it cannot be read or converted, the cache
            // is set to an empty dictionary.
            var hashMapPath = Path.Combine(Path.GetDirectoryName(FilePath), "_hashMap.xml");
            if (File.Exists(hashMapPath))
            {
                var hashMapXml = XmlHelper.Deserialize<HashMapXml>(hashMapPath);
                _hashMap = (hashMapXml == null ? null : HashMapHelper.ToDicrionary(hashMapXml)) ??
                           new Dictionary<string, HashTag>();
            }

            var lockManager = DeviceLockManager.GetManager();

            foreach (var device in sendingXml.SendInfoList)
            {
                // Polls once a second until TryGetLock succeeds, with no upper limit on the wait.
                while (!lockManager.TryGetLock(device.EthernetAddress, -1))
                {
                    Console.WriteLine("{0} Waiting unlock of {1}", DateTime.Now, device.EthernetAddress);
                    Task.Delay(1000).Wait();
                }

                try
                {
                    // Completed is raised only on success; this loop sends no event for any other
                    // result.
                    if (SendFiles(device) == JobResult.Success)
                    {
                        StatusChanged?.Invoke(this,
                            new ScheduleJobProgressEventArg(device.EthernetAddress, Type, 100.0, JobStatus.Completed));
                    }
                }
                catch (Exception e)
                {
                    SystemLogManager.WriteError("SendFile Unknown Error for " + device.IpAddress + " : " + e.Message);
                    SystemLogManager.WriteError(e.StackTrace);

                    StatusChanged?.Invoke(this,
                        new ScheduleJobProgressEventArg(device.EthernetAddress, Type, -1, JobStatus.InternalError));
                }
                // The lock is released after the try/catch, so an exception does not leave the
                // device locked.
                lockManager.ReleaseLock(device.EthernetAddress);
            }

            SystemLogManager.WriteInfo("End SendFile Process : " + FilePath);

            return JobResult.Success;
        }

        /// <summary>
        /// Only logs, never throws: it writes the message and stack trace of e, then of each inner
        /// exception in turn.
        /// </summary>
        internal static void ThrowException(Exception e)
        {
            SystemLogManager.WriteError("SendException : " + e.Message);
            SystemLogManager.WriteError(e.StackTrace);
            if (e.InnerException != null)
            {
                ThrowException(e.InnerException);
            }
        }
    }
}
