/*
 * For each device in a sending description file, checks whether the files queued for it fit in the
 * device's free storage, and trims each queue to the files that need sending. Execute loads the
 * description and runs CheckVolume per device. CheckVolume gets the device's file list, its stored
 * file index and its storage figures through the shared service, then compares local hashes with
 * the index. Hashes and sizes are cached for the life of the job and written next to the
 * description at the end. Callers learn of progress and failures only through StatusChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garlatix.AuthoringService.Log;
using Garlatix.Renrenia;
using static Garlatix.Renrenia.ParameterBuilder;
using System.Linq;

namespace Garlatix.AuthoringService.Schedule
{
    public class VolumeCheckJob : IScheduleJob
    {
        private const string StorageStatusCategory = "Storage Status";
        private const string StorageUsingSizeKey = "Size(byte)";
        private const string StorageSpaceSizeKey = "Space(byte)";

        /// <summary>
        /// Maps each source path to its file hash. It is filled lazily in CheckVolume and shared by
        /// every device within one Execute, so a file queued for several devices is hashed once.
        /// </summary>
        private Dictionary<string, string> _hashMap = new Dictionary<string, string>();
        /// <summary>
        /// Maps each source path to its local file size in bytes, cached the same way as the
        /// hashes.
        /// </summary>
        private Dictionary<string, long> _sizeMap = new Dictionary<string, long>();
        private readonly string _filePath;

        /// <summary>
        /// Set by Execute before any device is checked; the Try helpers use it, so they must not
        /// run before Execute.
        /// </summary>
        private SxftcService _service;

        public event EventHandler<IJobEventArgs> StatusChanged;


        public VolumeCheckJob(string sendingPath)
        {
            _filePath = sendingPath;
        }

        /// <summary>
        /// Common failure path: reports the device status mapped from the service result, logs both
        /// codes and returns the mapped JobResult for the caller to pass up.
        /// </summary>
        private JobResult PostExecuteWithError(SendInfoTag deviceInfo, SxftcResult result, string logMessage)
        {
            StatusChanged?.Invoke(this, new CheckVolumeEventArg(deviceInfo.EthernetAddress, JobHelper.GetStatus(result)));
            SystemLogManager.WriteError("[{0}/{1}] {2}", result.ResultCode, result.StatusCode, logMessage);

            return JobHelper.GetResult(result);
        }

        private JobResult TryGetDeviceFileList(SendInfoTag deviceInfo, string password,
            out Dictionary<string, long> fileList)
        {
            fileList = null;
            // Blocks on the asynchronous call, so devices are queried one after another.
            // Subdirectories are included, and a reply without a list becomes an empty map rather
            // than an error.
            var getFileListResult = _service.GetFileListAsync(deviceInfo.IpAddress, password,
                new GetFiLeList() {SubDirectory = true}).Result;
            if (getFileListResult.ResultCode != SxftcResultCode.OK)
            {
                return PostExecuteWithError(deviceInfo, getFileListResult, "Cannot GetFileList for " + deviceInfo.IpAddress);
            }

            fileList = getFileListResult.FileList?.ToDictionary(file => file.Name, file => file.Size) ?? new Dictionary<string, long>();
            return JobResult.Success;
        }

        private JobResult TryGetExistFileMap(SendInfoTag deviceInfo, string password,
            out Dictionary<string, FileInfoTag> existFileMap)
        {
            existFileMap = null;
            const string fileName = "_files.xml";
            var path = Path.Combine(ServiceCore.ProgramDataPath, fileName);
            var getFileResult = _service.GetFileAsync(deviceInfo.IpAddress, password, fileName, path).Result;
            // A missing index file on the device is not an error; it leaves existFileMap null, so
            // no file can be skipped later.
            if (getFileResult.ResultCode != SxftcResultCode.OK
                  && getFileResult.ResultCode != SxftcResultCode.FileNotFound)
            {
                return PostExecuteWithError(deviceInfo, getFileResult, "Cannot GetFile for " + deviceInfo.IpAddress + " : " + fileName);
            }

            FileIndexXml fileIndex = null;
            if(getFileResult.ResultCode == SxftcResultCode.OK)
               fileIndex = XmlHelper.Deserialize<FileIndexXml>(path);
            if(fileIndex != null)
               existFileMap = fileIndex.FileList.ToDictionary(file => file.Path);

            return JobResult.Success;
        }

        private JobResult TryGetStorageInfo(SendInfoTag deviceInfo, out long useableSize, out long totalSize)
        {
            useableSize = 0;
            totalSize = 0;
            var getStatusResult = _service.GetStatusAsync(deviceInfo.IpAddress).Result;
            if (getStatusResult.ResultCode != SxftcResultCode.OK)
            {
                return PostExecuteWithError(deviceInfo, getStatusResult, "Cannot GetStatus for " + deviceInfo.IpAddress);
            }

            Dictionary<string, string> categoryMap;
            string vol;
            string volSpace;

            // The value under the Size key is parsed into totalSize and the one under the Space
            // key into useableSize. A missing category or key, or text that is not a number,
            // reports InternalError.
            if (!getStatusResult.StatusInfo.TryGetValue(StorageStatusCategory, out categoryMap)
                || !categoryMap.TryGetValue(StorageUsingSizeKey, out vol)
                || !long.TryParse(vol, out totalSize)
                || !categoryMap.TryGetValue(StorageSpaceSizeKey, out volSpace)
                || !long.TryParse(volSpace, out useableSize))
            {
                StatusChanged?.Invoke(this, new CheckVolumeEventArg(deviceInfo.EthernetAddress, JobStatus.InternalError));
                SystemLogManager.WriteError("Cannot Analyze Storage Size");
                return JobResult.InternalError;
            }

            return JobResult.Success;
        }

        private JobResult CheckVolume(SendInfoTag deviceInfo, out List<FileTag> sendFileList)
        {
            SystemLogManager.WriteInfo("Start CheckVolume for " + deviceInfo.EthernetAddress + ":" + deviceInfo.IpAddress);

            sendFileList = null;
            string path;
            var files = FileListHelper.LoadFileList(deviceInfo.FileListPath, out path);
            if (files == null)
            {
                StatusChanged?.Invoke(this, new CheckVolumeEventArg(deviceInfo.EthernetAddress, JobStatus.InternalError));
                SystemLogManager.WriteError("File Not Found: " + path);
                return JobResult.InternalError;
            }

            // The same password value serves both the file-list download and the index download.
            var password = StringObfuscationHelper.Decrypt(deviceInfo.Password);

            Dictionary<string, long> fileList;
            var retDeviceFileListRetry = TryGetDeviceFileList(deviceInfo, password, out fileList);
            if (retDeviceFileListRetry != JobResult.Success)
                return retDeviceFileListRetry;

            Dictionary<string, FileInfoTag> existFileMap;
            var ret = TryGetExistFileMap(deviceInfo, password, out existFileMap);
            if (ret != JobResult.Success)
                return ret;

            long useableSize, totalSize;
            var retStorageInfoRetry = TryGetStorageInfo(deviceInfo, out useableSize, out totalSize);
            if (retStorageInfoRetry != JobResult.Success)
                return retStorageInfoRetry;


            long newSize = 0;
            long updateSize = 0;
            sendFileList = new List<FileTag>();
            foreach (var file in files)
            {
                if (!_hashMap.ContainsKey(file.SourcePath))
                {
                    _hashMap.Add(file.SourcePath, FileHelper.CalcurateHash(file.SourcePath));
                }
                var hash = _hashMap[file.SourcePath];

                FileInfoTag fileInfo;
                // A file is skipped only when it is not forced, both the index and the device list
                // have its destination path, and the index hash matches the local hash ignoring
                // case.
                if (!file.ForceUpdate
                    && existFileMap != null
                    && existFileMap.TryGetValue(file.DestPath, out fileInfo)
                    && fileList.ContainsKey(file.DestPath)
                    && string.Compare(hash, fileInfo.Hash, true) == 0)
                {
                    SystemLogManager.WriteDebug(file.DestPath + " is exculeded");
                    continue;
                }

                if (!_sizeMap.ContainsKey(file.SourcePath))
                {
                    var info = new FileInfo(file.SourcePath);
                    _sizeMap.Add(file.SourcePath, info.Length);
                }
                newSize += _sizeMap[file.SourcePath];
                // An existing destination file will be overwritten, so its current size counts as
                // space that the send gives back.
                if (fileList.ContainsKey(file.DestPath))
                {
                    updateSize += fileList[file.DestPath];
                }
                sendFileList.Add(file);
            }

            SystemLogManager.WriteInfo(
                $"Complete CheckVolume for {deviceInfo.IpAddress} : {newSize} {updateSize} {useableSize} {totalSize}");
            // The status is NoSpace when the new bytes reach free space plus reclaimed space. With
            // newSize 500, useableSize 300 and updateSize 200, 500 >= 500 gives NoSpace; at
            // newSize 499 the status is Completed.
            StatusChanged?.Invoke(this,
                new CheckVolumeEventArg(deviceInfo.EthernetAddress, newSize, updateSize, useableSize, totalSize,
                    newSize >= useableSize + updateSize ? JobStatus.NoSpace : JobStatus.Completed));
            return JobResult.Success;
        }

        public JobResult Execute(SxftcService service)
        {
            SystemLogManager.WriteInfo("Start VolumeCheck Process : " + _filePath);
            _service = service;
            var sendingData = XmlHelper.Deserialize<SendingXml>(_filePath);
            if (sendingData == null)
            {
                // Without a description no device is known, so the event carries a null Ethernet
                // address.
                StatusChanged?.Invoke(this, new CheckVolumeEventArg(null, JobStatus.FileNotFound));
                SystemLogManager.WriteError("File Not Found: " + _filePath);
                return JobResult.FileNotFound;
            }

            foreach (var deviceInfo in sendingData.SendInfoList)
            {
                try
                {
                    List<FileTag> sendFileList;
                    // The JobResult is ignored. sendFileList stays null after any failure, so the
                    // device's list file is rewritten only when the check reached the comparison.
                    CheckVolume(deviceInfo, out sendFileList);
                    if (sendFileList != null)
                    {
                        FileListHelper.SaveFileList(deviceInfo.FileListPath, sendFileList);
                    }
                }
                catch (Exception ex)
                {
                    SystemLogManager.WriteError("VolumeCheck of " + deviceInfo.EthernetAddress + " Fail : " + ex.Message);
                    StatusChanged?.Invoke(this, new CheckVolumeEventArg(deviceInfo.EthernetAddress, JobStatus.InternalError));
                }
            }

            // Both caches go to _hashMap.xml beside the description file, even when some devices
            // failed.
            var hashsCachePath = Path.Combine(Path.GetDirectoryName(_filePath), "_hashMap.xml");
            XmlHelper.Serialize(HashMapHelper.ToXml(_hashMap, _sizeMap), hashsCachePath);
            SystemLogManager.WriteInfo("End VolumeCheck Process : " + _filePath);
            // Returns None once the list has been processed; per-device outcomes reach callers
            // only through StatusChanged.
            return JobResult.None;
        }
    }
}
