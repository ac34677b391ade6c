/*
 * Runs device transfers from the authoring tool: uploading schedules, selector settings and
 * interrupt programs, cancelling an interrupt, downloading interrupt schedules and logs, and
 * deleting device storage. Each public entry point gives TransferCore a check function and a core
 * function. TransferCore runs them on a background task while a modal marquee dialog is shown,
 * logs into every device between the two steps, and shows any returned string as an error box, so
 * null or empty means success. Upload paths build a send file under a timestamped tmp folder, pass
 * it through AdjustStorage, and send it through ServiceMediator; after a successful send they
 * record a control log entry. Per-device outcomes are pushed to the caller through updateStatus,
 * always with -1 as the second argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AuthoringTool.Files;
using Garlatix;
using Garlatix.Renrenia;
using Path = System.IO.Path;
using Directory = System.IO.Directory;

namespace AuthoringTool
{
    public static class TransferProgressDialog
    {
        /// <summary>
        /// Maps a TransferStatus to a localized message formatted with the device name. Offline and
        /// TransferFail share the network error text, and the FileNotFound text ignores the name.
        /// Every other status, Complete included, gives null, and callers read null as "no error".
        /// </summary>
        private static string GetStatusMessage(TransferStatus status, string name)
        {
            switch (status)
            {
                case TransferStatus.Offline:
                    return string.Format(Properties.Resources.Msg_NetworkError, name);
                case TransferStatus.NotEnoughStorage:
                    return string.Format(Properties.Resources.Msg_StorageLess, name);
                case TransferStatus.AuthenticationFail:
                    return string.Format(Properties.Resources.Msg_LoginError, name);
                case TransferStatus.TransferFail:
                    return string.Format(Properties.Resources.Msg_NetworkError, name);
                case TransferStatus.FileNotFound:
                    return Properties.Resources.Msg_FileNotFound;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Logs into one device with its stored password, blocking on the async call. On
        /// AuthenticationFail it prompts for a new password and retries, until login stops failing
        /// authentication or the user cancels the prompt. It runs on TransferCore's worker thread
        /// with the marquee as owner, so the prompt is shown through owner.Dispatcher.Invoke.
        /// </summary>
        private static bool LoginTest(Window owner, Device device, out string errorMessage, out TransferInfo.TransferStatus transferStatus)
        {
            TransferManager manager = TransferManager.GetTransferManager();
            errorMessage = null;
            // transferStatus stays InProgress when login succeeds; it is replaced only on failure.
            transferStatus = TransferInfo.TransferStatus.InProgress;

            // パスワードを取得
            string pass = device.Password;

            TransferStatus status;
            // The dispatcher delegate is evaluated only after an AuthenticationFail, because &&
            // short-circuits. If the user cancels, the delegate returns false, the loop ends with
            // status still AuthenticationFail, and the caller gets Msg_LoginError.
            do
            {
                // サーバーにログインを試す
                status = manager.TryToLoginAsync(device, pass).Result;
            } while (status == TransferStatus.AuthenticationFail && owner.Dispatcher.Invoke(delegate
            {
                // 認証失敗なら入力し直してもらう
                var dlg = new PasswordDialog
                {
                    Owner = owner,
                    DeviceName = device.Name,
                    EthernetAddress = device.MACAddress,
                    IpAddress = device.IPAddress
                };
                if (dlg.ShowDialog() == true)
                {
                    pass = dlg.Password;
                    return true;
                }
                return false;
            }));

            // Any result other than Complete fails the device, including a cancelled password
            // prompt.
            if (status != TransferStatus.Complete)
            {
                errorMessage = GetStatusMessage(status, device.Name);
                transferStatus = TransferInfo.ConvertStatus(status);
                return false;
            }
            // The entered password is written back only after a successful login. TransferCore
            // then saves the device manager once every device has passed.
            device.Password = pass;
            return true;
        }

        /// <summary>
        /// Checks that every device can hold sendFilePath and frees space where it can. The checks
        /// run in a fixed order: first the service volume check, then devices that reported an
        /// error status, then devices flagged IsOverflow, then NoSpace devices, for which deletable
        /// files are collected. The first failing stage sets errorMessage, marks the affected rows,
        /// and returns false. When the freed space is enough, the deletion lists are handed to
        /// AiringFileCreator with the send file.
        /// </summary>
        private static bool AdjustStorage(string sendFilePath, ServiceMediator.SendFileType fileType,
            IEnumerable<Device> devices, Dictionary<long, List<string>> fileListMap, TransferStatusUpdateCallback updateStatus, out string errorMessage)
        {
            errorMessage = null;
            Console.WriteLine("Start Adjust Storage");
            if (!ValidateStorageSize(sendFilePath, devices, out errorMessage, out var checkResult))
            {
                return false;
            }

            // An empty checkResult also passes this test, because All on an empty sequence is
            // true.
            if (checkResult.All(kv => kv.Value.Status == TransferInfo.TransferStatus.Completed))
            {
                Console.WriteLine("All Volumes have space");
                return true;
            }

            var errorDevices = checkResult.Values
                .Where(device => device.Status != TransferInfo.TransferStatus.Completed && device.Status != TransferInfo.TransferStatus.NoSpace)
                .ToList();

            // Any status other than Completed or NoSpace counts as an error. One such device gets
            // a device-specific message, several get a combined message, and each of them has its
            // row updated with the status it reported.
            if (errorDevices?.Count > 0)
            {
                if (errorDevices.Count == 1)
                {
                    // The reported EthernetAddress is matched to a Device case-insensitively, so a
                    // difference in letter case between the two still finds the device.
                    var device = devices.FirstOrDefault(dev => string.Compare(dev.MACAddress, errorDevices[0].EthernetAddress, true) == 0);
                    // ConvertRowStatus turns the row status back into a TransferStatus. When
                    // GetStatusMessage has no text for that status, the generic preparation error
                    // is used instead.
                    errorMessage = GetStatusMessage(TransferInfo.ConvertRowStatus(errorDevices[0].Status), device.Name) ??
                                   Properties.Resources.Msg_PrepareTransferError;
                }
                else
                {
                    errorMessage = Properties.Resources.Msg_MultipleDeviceError;
                }
                errorDevices.ForEach(deviceResult =>
                {
                    var device = devices.FirstOrDefault(dev => string.Compare(dev.MACAddress, deviceResult.EthernetAddress, true) == 0);
                    updateStatus?.Invoke(device, -1, deviceResult.Status);
                });
                return false;
            }

            // Overflow is checked only once error statuses have been ruled out. Overflowing
            // devices are reported as NoSpace, and no deletion is attempted for them.
            var overflowDevices = checkResult.Values.Where(device => device.IsOverflow).ToList();

            if (overflowDevices?.Count > 0)
            {
                if (overflowDevices.Count == 1)
                {
                    var device = devices.FirstOrDefault(dev => string.Compare(dev.MACAddress, overflowDevices[0].EthernetAddress, true) == 0);
                    errorMessage = GetStatusMessage(TransferStatus.NotEnoughStorage, device.Name);
                }
                else
                {
                    errorMessage = Properties.Resources.Msg_MultipleDeviceOverflow;
                }
                
                overflowDevices.ForEach(deviceResult =>
                {
                    var device = devices.FirstOrDefault(dev => string.Compare(dev.MACAddress, deviceResult.EthernetAddress, true) == 0);
                    updateStatus?.Invoke(device, -1, TransferInfo.TransferStatus.NoSpace);
                });
                return false;
            }

            // storageProbrems holds the NoSpace reports, and noSpaceDevices holds the Device
            // objects whose MAC matches one of them, ignoring case. Both are lazy LINQ queries and
            // are evaluated again at each use.
            var storageProbrems = checkResult.Where(kv => kv.Value.Status == TransferInfo.TransferStatus.NoSpace).Select(kv => kv.Value);
            var noSpaceDevices = devices.Where(dev => storageProbrems.Any(info => string.Compare(info.EthernetAddress, dev.MACAddress, true) == 0));

            // The reports are re-keyed by their reported EthernetAddress. ToDictionary throws if
            // two reports carry the same address string.
            if (!CollectUnusedFiles(sendFilePath, fileType, noSpaceDevices,
                storageProbrems.ToDictionary(info => info.EthernetAddress),
                fileListMap,
                updateStatus,
                out var deleteList,
                out var deleteSize,
                out var collectError))
            {
                errorMessage = collectError;
                return false;
            }

            // deleteSize is keyed by device.MACAddress, but here it is read with the reported
            // EthernetAddress, so the lookup expects the two strings to match exactly. A device
            // whose deletable files still leave too little room fails as NoSpace.
            var cantFree = storageProbrems.Where(info => !info.HasSpaceByDeletion(deleteSize[info.EthernetAddress])).ToList();
            if (cantFree?.Count > 0)
            {
                if (cantFree.Count == 1)
                {
                    var device = devices.FirstOrDefault(dev => string.Compare(dev.MACAddress, cantFree[0].EthernetAddress, true) == 0);
                    errorMessage = GetStatusMessage(TransferStatus.NotEnoughStorage, device.Name);
                }
                else
                {
                    errorMessage = Properties.Resources.Msg_MultipleDeviceOverflow;
                }
                cantFree.ForEach(deviceResult =>
                {
                    var device = devices.FirstOrDefault(dev => string.Compare(dev.MACAddress, deviceResult.EthernetAddress, true) == 0);
                    updateStatus?.Invoke(device, -1, TransferInfo.TransferStatus.NoSpace);
                });
                return false;
            }

            // The per-device deletion lists are passed together with sendFilePath. A false return
            // becomes the generic preparation error.
            if (!AiringFileCreator.AddDeleteFileList(sendFilePath, deleteList))
            {
                errorMessage = Properties.Resources.Msg_PrepareTransferError;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks each NoSpace device in turn which of its files could be deleted. Each call uses a
        /// "_check" folder next to the send file and that device's list from fileListMap, read by
        /// device.Id, which throws if the Id is missing. At the first device whose result is not
        /// Complete, the method updates that device's row, sets its message and returns false,
        /// leaving both out dictionaries null.
        /// </summary>
        private static bool CollectUnusedFiles(string sendFilePath, ServiceMediator.SendFileType fileType,
            IEnumerable<Device> devices, Dictionary<string, VolumeCheckedInfo> checkResult, Dictionary<long, List<string>> fileListMap,
            TransferStatusUpdateCallback updateStatus, out Dictionary<string, List<UnuseFileInfo>> deleteList, out Dictionary<string, long> deleteSize, out string errorMessage)
        {
            deleteSize = null;
            deleteList = null;
            // For example, a send file at tmp/20240101120000/x gives tmp/20240101120000/_check.
            var tmpPath = Path.Combine(Path.GetDirectoryName(sendFilePath), "_check");
            if (!Directory.Exists(tmpPath))
            {
                Directory.CreateDirectory(tmpPath);
            }

            errorMessage = null;
            TransferManager manager = TransferManager.GetTransferManager();

            Console.WriteLine("Start Collect UnusedFiles");
            Dictionary<string, List<UnuseFileInfo>> deleteFileList = new Dictionary<string, List<UnuseFileInfo>>();
            Dictionary<string, long> deleteFileSize = new Dictionary<string, long>();
            foreach (var device in devices)
            {
                var results = manager.CollectUnusedFilesAsync(device, tmpPath, fileType, fileListMap[device.Id]).Result;
                if (results.TransferStatus != TransferStatus.Complete)
                {
                    errorMessage = GetStatusMessage(results.TransferStatus, device.Name);
                    updateStatus?.Invoke(device, -1, TransferInfo.ConvertStatus(results.TransferStatus));
                    return false;
                }

                // Both maps are keyed by device.MACAddress. Add throws if two devices share a MAC.
                deleteFileList.Add(device.MACAddress, results.DeleteFileList);
                deleteFileSize.Add(device.MACAddress, results.DeleteSize);
            }
            deleteList = deleteFileList;
            deleteSize = deleteFileSize;
            return true;
        }

        /// <summary>
        /// Asks the service to check free space for sendFilePath and gathers one VolumeCheckedInfo
        /// per device through the VolumeChecked event. completeMap records which devices have
        /// reported. error is shared between the event handler and the polling loop, and setting it
        /// ends the wait.
        /// </summary>
        private static bool ValidateStorageSize(string sendFilePath, IEnumerable<Device> devices, out string errorMessage, out Dictionary<string, VolumeCheckedInfo> checkResult)
        {
            errorMessage = null;
            checkResult = null;
            // ToDictionary throws on duplicate MACs. With no devices the map is empty, the wait
            // below ends at once, and an empty result is returned.
            var completeMap = devices.ToDictionary(device => device.MACAddress, device => false);
            var mediator = ServiceMediator.Mediator;
            string error = null;
            var checkResultMap = new Dictionary<string, VolumeCheckedInfo>();

            // A report with a null EthernetAddress is treated as a general failure. It sets error
            // and marks every device as done, so the polling loop exits.
            void OnVolumeChecked(object sender, VolumeCheckedInfo info)
            {
                Console.WriteLine($@"OnVolumeChecked E/A:{info.EthernetAddress} ST:{info.Status} Size:{info.TotalSize}");
                if (info.EthernetAddress == null)
                {
                    error = Properties.Resources.Msg_PrepareTransferError;
                    foreach (var device in devices)
                    {
                        completeMap[device.MACAddress] = true;
                    }
                    return;
                }

                // Reports from devices not in the list are ignored, and only the first report per
                // device is kept. Both maps use the Device's own MAC string, so the keys stay
                // consistent even when the reported address differs in letter case.
                var target = devices.FirstOrDefault(dev => string.Compare(dev.MACAddress, info.EthernetAddress, true) == 0);
                if (target == null)
                {
                    return;
                }

                if (checkResultMap.ContainsKey(target.MACAddress))
                {
                    return;
                }

                checkResultMap.Add(target.MACAddress, info);
                completeMap[target.MACAddress] = true;
            }

            mediator.VolumeChecked += OnVolumeChecked;
            // Only CommunicationError from the request becomes a message. Any other code leaves
            // errorMessage null, and polling starts.
            errorMessage = mediator.CheckVolumeBeforeSendAsync(sendFilePath).ContinueWith(sendTask =>
            {
                Console.WriteLine($@"Call CheckVolume API : {sendTask.Result}");

                if (sendTask.Result == ServiceMediator.PipeResultCode.CommunicationError)
                {
                    return Properties.Resources.Msg_ServiceCommunicationError;
                }

                return null;
            }).Result;
            if (string.IsNullOrEmpty(errorMessage))
            {
                // 全端末の完了報告を待つ (a polling error ends the wait, or it would never end)
                while (error == null && !completeMap.All(kv => kv.Value))
                {
                    // Each pass waits 3 seconds and then polls once. Only CommunicationError and
                    // ReadError stop the loop. There is no timeout, so the loop runs until every
                    // device has reported or an error has been set.
                    var result = Task.Delay(3000).ContinueWith(t => mediator.PollingAsync().Result).Result;
                    switch (result)
                    {
                        case ServiceMediator.PipeResultCode.CommunicationError:
                        case ServiceMediator.PipeResultCode.ReadError:
                            error = Properties.Resources.Msg_ServiceCommunicationError;
                            break;
                        default:
                            break;
                    }
                }

            }
            // The handler is removed on both the success and the failure path, so it cannot add
            // reports to a later check.
            mediator.VolumeChecked -= OnVolumeChecked;
            // An error from the handler or from polling replaces the result of the initial
            // request.
            if (!string.IsNullOrEmpty(error))
            {
                errorMessage = error;
            }
            Console.WriteLine(@"Complete? : " + errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                return false;
            }

            // checkResult is assigned only on success and stays null on every failure path.
            checkResult = checkResultMap;
            return true;
        }

        /// <summary>
        /// Runs a transfer while a modal MarqueeDialog is shown on the calling thread. The worker
        /// task runs checkAction, then LoginTest for each device, then saves the device manager,
        /// then runs coreAction. A continuation on the owner's dispatcher closes the marquee and
        /// shows any message, and closing the marquee lets ShowDialog return. The method returns
        /// true when no message was produced.
        /// </summary>
        private static bool TransferCore(Window owner, IEnumerable<Device> devices, TransferStatusUpdateCallback updateStatus,
            Func<string> checkAction, Func<string> coreAction, string title = null, string coreMessage = null)
        {
            // transferResult is written only inside the continuation, in the same dispatcher call
            // that closes the marquee. The method reads it after ShowDialog returns.
            bool transferResult = true;
            var marquee = new MarqueeDialog { Owner = owner, Title = title ?? Properties.Resources.Title_Marquee_PrepareTransfer };
            Task.Run(() =>
            {
                marquee.SetMessageText(Properties.Resources.MarqueeDialog_FileCheck);
                var errorMessage = checkAction.Invoke();
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    return errorMessage;
                }
                marquee.SetMessageText(Properties.Resources.MarqueeDialog_LoginCheck);
                foreach (var device in devices)
                {
                    // A login failure stops at that device, so later devices are not tried. The
                    // failing row gets the status that LoginTest reported.
                    if (!LoginTest(marquee, device, out errorMessage, out var transferInfoStatus))
                    {
                        updateStatus?.Invoke(device, -1, transferInfoStatus);
                        return errorMessage;
                    }
                }
                // This runs only after every device has logged in. LoginTest may have stored new
                // passwords on the Device objects by then.
                ProjectManager.GetDeviceManager().SaveAsync().Wait();
                marquee.SetMessageText(coreMessage ?? Properties.Resources.MarqueeDialog_PrepareTransfer);

                // Exceptions from the core action are logged and turned into a generic message.
                // Exceptions in the check or login steps fault the task; the continuation shows
                // the same generic message for them.
                try
                {
                    return coreAction.Invoke();
                }
                catch (Exception ex)
                {
                    SystemLog.Error($"Transfer Preparing Exeption : {ex.Message}");
                    SystemLog.Error(ex.StackTrace);
                    return Properties.Resources.Msg_PrepareTransferError;
                }
                
            }).ContinueWith(task =>
            {
                owner.Dispatcher.Invoke(() =>
                {
                    marquee.Close();
                    // task.Result is read only when the task has not faulted, because reading it
                    // on a faulted task would throw.
                    var message = task.IsFaulted ? Properties.Resources.Msg_PrepareTransferError : task.Result;
                    if (!string.IsNullOrEmpty(message))
                    {
                        MessageBoxHelper.ShowError(owner, message);
                        transferResult = false;
                    }
                });
            });
            // Blocks here until the continuation closes the marquee.
            marquee.ShowDialog();

            return transferResult;
        }

        /// <summary>
        /// Tries up to 5 times to obtain the service's lock for the device's MAC, waiting 1 second
        /// between tries. CommunicationError stops at once, and every other non-Success code is
        /// retried. After 5 failed tries the device is reported as busy.
        /// </summary>
        private static bool TryGetDeviceControl(Device device, out string message)
        {
            message = null;
            var mediator = ServiceMediator.Mediator;

            for (int i = 0; i < 5; ++i)
            {
                var ret = mediator.TryGetLockAsync(device.MACAddress, 600).Result;
                if (ret == ServiceMediator.PipeResultCode.CommunicationError)
                {
                    message = Properties.Resources.Msg_ServiceCommunicationError;
                    return false;
                }

                if (ret == ServiceMediator.PipeResultCode.Success)
                {
                    return true;
                }

                Task.Delay(1000).Wait();
            }
            message = string.Format(Properties.Resources.Msg_DeviceInProgress, device.Name);
            return false;
        }

        /// <summary>
        /// Releases the lock taken by TryGetDeviceControl. Only CommunicationError counts as a
        /// failure here.
        /// </summary>
        private static bool ReleaseDeviceControl(Device device, out string message)
        {
            if (ServiceMediator.Mediator.ReleaseLockAsync(device.MACAddress).Result == ServiceMediator.PipeResultCode.CommunicationError)
            {
                message = Properties.Resources.Msg_ServiceCommunicationError;
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// Uploads schedules. The check returns the first invalid schedule's message. The core
        /// builds the files in a timestamped tmp folder, runs AdjustStorage, sends the files, and
        /// records the device Id to schedule Id map. The tmp folder is deleted on each failure path
        /// and kept after a successful send.
        /// </summary>
        public static bool TransferSchedules(Window owner, IEnumerable<UploadDeviceInfo> uploadDevices, DateTime? reservedDate, TransferStatusUpdateCallback updateStatus)
        {
            SystemLog.Information("Start transfer schedules");
            return TransferCore(owner, uploadDevices.Select(info => info.Device), updateStatus,
                // スケジュールチェック
                () =>
                {
                    foreach (var info in uploadDevices)
                    {
                        var result = info.Schedule.IsValidSchedule(out var message);
                        if (result != ValidCheckResult.OK)
                        {
                            return ValidCheckResultHelper.GetValidCheckResultMessage(result, message);
                        }
                    }

                    return null;
                },

                // スケジュール送信
                () =>
                {
                    // The folder name is precise to the second, for example tmp/20240101120000, so
                    // two runs in the same second share a folder.
                    var tmpPath = Path.Combine(App.ProjectDirectory, "tmp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    if (!AiringFileCreator.CreateScheduleFiles(uploadDevices, reservedDate, tmpPath,
                        out var sendFilePath, out var fileListMap))
                    {
                        if (Directory.Exists(tmpPath))
                        {
                            Directory.Delete(tmpPath, true);
                        }
                        return Properties.Resources.Msg_PrepareTransferError;
                    }

                    if (!AdjustStorage(sendFilePath, ServiceMediator.SendFileType.Schedule, uploadDevices.Select(u => u.Device), fileListMap,
                        updateStatus, out string errorMessage))
                    {
                        if (Directory.Exists(tmpPath))
                        {
                            Directory.Delete(tmpPath, true);
                        }
                        return errorMessage;
                    }

                    // Only CommunicationError becomes a message; every other result code counts as
                    // a successful send.
                    var sendResponse = ServiceMediator.Mediator.SendFilesAsync(ServiceMediator.SendFileType.Schedule, sendFilePath)
                        .ContinueWith(sendTask =>
                        {
                            if (sendTask.Result == ServiceMediator.PipeResultCode.CommunicationError)
                            {
                                return Properties.Resources.Msg_ServiceCommunicationError;
                            }

                            return null;
                        }).Result;

                    if (string.IsNullOrEmpty(sendResponse))
                    {
                        // ToDictionary throws if two upload entries share a device Id. The control
                        // log write is awaited before the core action finishes.
                        ControlLogManager.GetControlLogManager()
                            .RecordSendScheduleAsync(uploadDevices.ToDictionary(info => info.Device.Id, info => info.Schedule.Id), reservedDate).Wait();
                        return sendResponse;
                    }
                    else
                    {
                        if (Directory.Exists(tmpPath))
                        {
                            Directory.Delete(tmpPath, true);
                        }
                        return sendResponse;
                    }
                });
        }

        /// <summary>
        /// Uploads a selector setting to the given devices, with the same build, adjust-storage and
        /// send steps as TransferSchedules.
        /// </summary>
        public static bool TransferSelectInformation(Window owner, IEnumerable<Device> devices, SelectorSetting selector, TransferStatusUpdateCallback updateStatus)
        {
            return TransferCore(owner, devices, updateStatus,
                // 選択設定チェック
                () =>
                {
                    var result = selector.IsValidSelectorSetting(out var message);
                    // The check returns whatever GetValidCheckResultMessage gives for the result.
                    // TransferCore treats null or empty as passing.
                    return ValidCheckResultHelper.GetValidCheckResultMessage(result, message);
                },

                // 選択設定送信
                () =>
                {
                    var tmpPath = Path.Combine(App.ProjectDirectory, "tmp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    if (!AiringFileCreator.CreateSelectInformationUploadFile(devices, selector, tmpPath, out var sendFilePath, out var fileListMap))
                    {
                        if (Directory.Exists(tmpPath))
                        {
                            Directory.Delete(tmpPath, true);
                        }
                        return Properties.Resources.Msg_PrepareTransferError;
                    }

                    if (!AdjustStorage(sendFilePath, ServiceMediator.SendFileType.SelectInformation, devices, fileListMap, updateStatus, out string errorMessage))
                    {
                        if (Directory.Exists(tmpPath))
                        {
                            Directory.Delete(tmpPath, true);
                        }
                        return errorMessage;
                    }

                    var sendResponse = ServiceMediator.Mediator.SendFilesAsync(ServiceMediator.SendFileType.SelectInformation, sendFilePath)
                        .ContinueWith(sendTask =>
                    {
                        if (sendTask.Result == ServiceMediator.PipeResultCode.CommunicationError)
                        {
                            return Properties.Resources.Msg_ServiceCommunicationError;
                        }
                        return null;
                    }).Result;

                    if (string.IsNullOrEmpty(sendResponse))
                    {
                        // The control log is recorded only after a send without
                        // CommunicationError.
                        ControlLogManager.GetControlLogManager()
                            .RecordSendSelectorSettingAsync(selector.Name, devices.Select(device => device.Id).ToList()).Wait();
                    }

                    return sendResponse;
                });
        }

        /// <summary>
        /// Cancels one interrupt on each device in order, holding the service lock for that device
        /// while its cancellation runs. Processing stops at the first failure, and devices already
        /// handled stay cancelled. The control log is written only when every device succeeded.
        /// </summary>
        public static bool CancelInterrupt(Window owner, IEnumerable<Device> devices, InterruptTimeLine timeLine,
            string tempPath, TransferStatusUpdateCallback updateStatus)
        {
            return TransferCore(owner, devices, updateStatus,
                () => null,
                // 送信
                () =>
                {
                    var manager = TransferManager.GetTransferManager();

                    foreach (var device in devices)
                    {
                        if (!TryGetDeviceControl(device, out var message))
                        {
                            return message;
                        }

                        var cancelMessage = CancelDeviceInterrupt(manager, device, timeLine, tempPath, updateStatus);
                        // The lock is released before cancelMessage is checked, so a failed
                        // cancellation still frees the device. A failed release takes precedence
                        // over the cancellation message.
                        if (!ReleaseDeviceControl(device, out message))
                        {
                            return message;
                        }

                        if (!string.IsNullOrEmpty(cancelMessage))
                        {
                            return cancelMessage;
                        }
                    }

                    ControlLogManager.GetControlLogManager()
                        .RecordCancelInterruptAsync(timeLine.ProgramName, timeLine.StartTime, timeLine.EndTime,
                            devices.Select(dev => dev.Id).ToList()).Wait();
                    return null;
                });
        }

        /// <summary>
        /// Downloads the device's interrupt schedule and log into tempPath and marks the matching
        /// log entry as cancelled. It removes the matching schedule entry, writes both files back,
        /// and uploads them. A failed download or upload updates the device's row; missing files or
        /// a missing log entry return Msg_ScheduleNotFound.
        /// </summary>
        private static string CancelDeviceInterrupt(TransferManager manager, Device device, InterruptTimeLine timeLine,
            string tempPath, TransferStatusUpdateCallback updateStatus)
        {
            var result = manager.DownLoadInterruptFilesAsync(device, tempPath).Result;
            if (result.TransferStatus != TransferStatus.Complete)
            {
                updateStatus?.Invoke(device, -1, TransferInfo.ConvertStatus(result.TransferStatus));
                return GetStatusMessage(result.TransferStatus, device.Name);
            }

            if (string.IsNullOrEmpty(result.InterruptSchedulePath) || string.IsNullOrEmpty(result.InterruptLogFilePath))
            {
                return Properties.Resources.Msg_ScheduleNotFound;
            }

            var log = Garlatix.XmlHelper.Deserialize<InterruptLogXml>(result.InterruptLogFilePath);
            // Only an entry still of type Set with exactly the same start and end matches. A
            // timeline that was already cancelled therefore gives ScheduleNotFound.
            var li = log.InterruptList.FirstOrDefault(intr =>
                intr.Start == timeLine.StartTime && intr.End == timeLine.EndTime && intr.SetType == (byte)InterruptSettingType.Set);
            if (li == null)
            {
                return Properties.Resources.Msg_ScheduleNotFound;
            }

            // Removing the entry and adding it again moves the changed entry to the end of the
            // list.
            log.InterruptList.Remove(li);
            li.Set = DateTime.Now;
            li.SetType = (byte)InterruptSettingType.Cancel;
            log.InterruptList.Add(li);

            // D05 pads the Id to five digits, so device Id 7 gives _high_log_00007.xml.
            string logPath = Path.Combine(tempPath, $"_high_log_{device.Id:D05}.xml");
            if (!Garlatix.XmlHelper.Serialize(log, logPath))
            {
                return Properties.Resources.Msg_PrepareTransferError;
            }


            var schedule = Garlatix.XmlHelper.Deserialize<ScheduleXml>(result.InterruptSchedulePath);
            var index = schedule.ScheduleInfo.ScheduleList.FindIndex(s => s.Start == timeLine.StartTime && s.End == timeLine.EndTime);
            // A missing schedule entry is tolerated and the upload still goes ahead, unlike a
            // missing log entry.
            if (index >= 0)
            {
                schedule.ScheduleInfo.ScheduleList.RemoveAt(index);
            }

            string siPath = Path.Combine(tempPath, $"schedule_high_{device.Id:D05}.xml");
            if (!Garlatix.XmlHelper.Serialize(schedule, siPath))
            {
                return Properties.Resources.Msg_PrepareTransferError;
            }

            var transferResult = manager.UpdateInterruptScheduleAsync(device, siPath, logPath).Result;
            // GetStatusMessage returns null for Complete, so a null message here means the upload
            // succeeded.
            var message = GetStatusMessage(transferResult, device.Name);
            if (!string.IsNullOrEmpty(message))
            {
                updateStatus?.Invoke(device, -1, TransferInfo.ConvertStatus(transferResult));
                return message;
            }

            return null;
        }

        /// <summary>
        /// Downloads each device's interrupt schedule and turns every entry into an InterruptInfo
        /// of type Set. Each one carries the entry's start as SetDate, its program name, and the
        /// logged-in user's name. infoMap is keyed by MAC and has no entry for devices whose
        /// download returned nothing. It stays null when the core action never ran, for example
        /// after a login failure.
        /// </summary>
        public static bool DownloadInterruptSchedules(
            Window owner,
            IEnumerable<Device> devices,
            string tempPath,
            TransferStatusUpdateCallback updateStatus,
            out Dictionary<string, List<InterruptInfo>> infoMap)
        {
            Dictionary<string, List<InterruptInfo>> infoList = null;
            TransferCore(owner, devices, updateStatus,
                () => null,
                () =>
                {
                    infoList = new Dictionary<string, List<InterruptInfo>>();
                    var manager = TransferManager.GetTransferManager();
                    var userManager = UserManager.GetUserManager("DownloadInterruptSchedules");
                    foreach (var device in devices)
                    {
                        var result = manager.DownLoadInterruptScheduleAsync(device, tempPath).Result;
                        if (!string.IsNullOrEmpty(result?.InterruptSchedulePath))
                        {
                            var info = Garlatix.XmlHelper.Deserialize<ScheduleXml>(result.InterruptSchedulePath).ScheduleInfo;
                            if (info != null)
                            {
                                IEnumerable<InterruptInfo> list = info.ScheduleList.Select(timeline =>
                                    new InterruptInfo
                                    {
                                        Devices = new List<Device> { device },
                                        SetDate = timeline.Start,
                                        TimeLine = new InterruptTimeLine(timeline.Start, timeline.End, GetProgramName(timeline)),
                                        Type = InterruptSettingType.Set,
                                        UserName = userManager.LoginedUser.UserName,
                                        ScheduleFilePath = result.InterruptSchedulePath
                                    });
                                if (list != null)
                                {
                                    // Add throws if two devices share a MAC address.
                                    infoList.Add(device.MACAddress, list.ToList());
                                }
                            }
                        }
                    }
                    return null;
                },
                Properties.Resources.Title_CreateHPCalendar,
                Properties.Resources.Label_CreatHPCalendar);

            infoMap = infoList;
            return false;
        }

        /// <summary>
        /// Downloads one device's primary schedule log and keeps the entries that ended no earlier
        /// than 24 hours ago. A missing log, an empty log, or one with no recent entries returns
        /// Msg_NoInterruptLog, which TransferCore shows as an error, so the method returns false.
        /// logList is null in that case.
        /// </summary>
        public static bool DownloadInterruptLog(
            Window owner,
            Device device,
            string tempPath,
            TransferStatusUpdateCallback updateStatus,
            out List<InterruptInfo> logList)
        {
            List<InterruptInfo> infoList = null;
            var result = TransferCore(owner, new List<Device>{device}, updateStatus, () => null, () =>
            {
                var response = TransferManager.GetTransferManager().DownloadPrimaryScheduleLogAsync(device, tempPath).Result;
                if (string.IsNullOrEmpty(response?.InterruptLogFilePath))
                {
                    return Properties.Resources.Msg_NoInterruptLog;
                }

                var log = Garlatix.XmlHelper.Deserialize<InterruptLogXml>(response.InterruptLogFilePath);
                if (log?.InterruptList.Count == 0)
                {
                    return Properties.Resources.Msg_NoInterruptLog;
                }

                // For example, at 12:00 an entry that ended at 11:00 the previous day is dropped,
                // while one that ended at 13:00 the previous day is kept.
                var results = log.InterruptList.Where(setting => setting.End >= DateTime.Now.AddDays(-1));
                if (results.Count() == 0)
                {
                    return Properties.Resources.Msg_NoInterruptLog;
                }

                var deviceManager = ProjectManager.GetDeviceManager();
                // Each entry's devices are rebuilt from the log's own device list. Their Id comes
                // from the device manager by MAC, or -1 when the manager does not know the device.
                infoList = results.Select(setting => new InterruptInfo
                {
                    SetDate = setting.Set,
                    TimeLine = new InterruptTimeLine(setting.Start, setting.End, setting.ProgramName),
                    UserName = setting.UserName,
                    Type = (InterruptSettingType) Enum.ToObject(typeof(InterruptSettingType), setting.SetType),
                    Devices = setting.DeviceList.Select(dev => new Device
                    {
                        MACAddress = dev.MacAddress, Name = dev.Name, IPAddress = dev.IpAddress,
                        Id = deviceManager.GetDevice(dev.MacAddress)?.Id ?? -1
                    }).ToList()
                }).ToList();
                return null;

            }, Properties.Resources.Title_GetInterruptLog, Properties.Resources.Msg_OnInterruptLogLoading);

            logList = infoList;
            return result;
        }

        public static bool TransferInterrupt(Window owner, IEnumerable<MultiDisplayGroup> groups, TimeLine timeLine, string tempPath,
            TransferStatusUpdateCallback updateStatus)
        {
            // devices is a lazy SelectMany, so each enumeration in the core action calls
            // GetDevices again.
            var devices = groups.SelectMany(group => group.GetDevices());
            return TransferInterrupt(owner, groups, devices, timeLine, tempPath, updateStatus);
        }

        public static bool TransferInterrupt(Window owner, IEnumerable<Device> devices, TimeLine timeLine, string tempPath,
            TransferStatusUpdateCallback updateStatus)
        {
            // Passes null groups and sends to the devices directly.
            return TransferInterrupt(owner, null, devices, timeLine, tempPath, updateStatus);
        }

        /// <summary>
        /// Uploads an interrupt program. The check validates the program. The core downloads each
        /// device's existing interrupt files, refuses an overlapping timeline, and carries over log
        /// entries from the last day. It then builds and storage-checks the upload file and sends
        /// it. Returns true only when the send completed without CommunicationError.
        /// </summary>
        public static bool TransferInterrupt(Window owner, IEnumerable<MultiDisplayGroup> groups, IEnumerable<Device> devices, TimeLine timeLine, string tempPath,
            TransferStatusUpdateCallback updateStatus)
        {
            bool transferResult = false;
            TransferCore(owner, devices, updateStatus,
                () =>
                {
                    // プログラムチェック
                    var program = ProjectManager.GetProgramManager().GetProgram(timeLine.ProgramID);
                    var result = ProgramHelper.IsValidProgram(program, out var errorMessage);
                    return ValidCheckResultHelper.GetValidCheckResultMessage(result, errorMessage);
                },
                // 送信
                () =>
                {
                    var manager = TransferManager.GetTransferManager();
                    // Every device gets a log map entry, starting with an empty InterruptLogXml,
                    // so devices without existing files still get a log. scheduleMap only holds
                    // devices that already have a schedule.
                    var map = devices.ToDictionary(dev => dev.Id, dev => new InterruptLogXml());
                    var scheduleMap = new Dictionary<long, ScheduleXml>();
                    foreach (var device in devices)
                    {
                        var result = manager.DownLoadInterruptFilesAsync(device, tempPath).Result;
                        if (result.TransferStatus != TransferStatus.Complete)
                        {
                            // FileNotFound means the device has no interrupt files yet. Its
                            // schedule and log are skipped, and the loop continues with the next
                            // device.
                            if (result.TransferStatus == TransferStatus.FileNotFound)
                            {
                                // 割り込みスケジュールが設定されていない場合
                                continue;
                            }
                            updateStatus?.Invoke(device, -1, TransferInfo.ConvertStatus(result.TransferStatus));
                            return GetStatusMessage(result.TransferStatus, device.Name);
                        }

                        if (!string.IsNullOrEmpty(result.InterruptSchedulePath))
                        {
                            var schedule = Garlatix.XmlHelper.Deserialize<ScheduleXml>(result.InterruptSchedulePath);
                            // An existing entry conflicts when its start or end lies strictly
                            // inside the new window, or when it ended within the last day and
                            // starts on the same date as the new start. For a new 10:00 to 11:00
                            // window, an entry from 10:30 to 12:00 conflicts through its start. An
                            // entry exactly matching 10:00 to 11:00 is caught only by the
                            // same-date clause.
                            if (schedule.ScheduleInfo.ScheduleList.Any(tag => (tag.End > timeLine.StartTime && tag.End < timeLine.EndTime) ||
                                                                              (tag.Start > timeLine.StartTime && tag.Start < timeLine.EndTime) ||
                                                                              (tag.End > DateTime.Now.AddDays(-1) && string.Compare(tag.Start.ToShortDateString(), timeLine.StartTime.ToShortDateString()) == 0)))
                            {
                                return string.Format(Properties.Resources.Msg_DuplicatedInterrupt, device.Name);
                            }

                            scheduleMap.Add(device.Id, schedule);
                        }

                        if (!string.IsNullOrEmpty(result.InterruptLogFilePath))
                        {
                            var log = Garlatix.XmlHelper.Deserialize<InterruptLogXml>(result.InterruptLogFilePath);
                            map[device.Id].InterruptList.AddRange(log.InterruptList.Where(interrupt => interrupt.End >= DateTime.Now.AddDays(-1)));
                        }
                    }

                    string tmpPath = Path.Combine(App.ProjectDirectory, "tmp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    if (!AiringFileCreator.CreateInterruptProgramUploadFile(groups, devices, timeLine, scheduleMap, map, tmpPath, out var sendFilePath, out var fileListMap))
                    {
                        if (Directory.Exists(tmpPath))
                        {
                            Directory.Delete(tmpPath, true);
                        }

                        return Properties.Resources.Msg_PrepareTransferError;
                    }

                    if (!AdjustStorage(sendFilePath, ServiceMediator.SendFileType.Interrupt, devices, fileListMap, updateStatus, out string errorMessage))
                    {
                        if (Directory.Exists(tmpPath))
                        {
                            Directory.Delete(tmpPath, true);
                        }
                        return errorMessage;
                    }

                    var sendResponse = ServiceMediator.Mediator.SendFilesAsync(ServiceMediator.SendFileType.Interrupt, sendFilePath)
                        .ContinueWith(sendTask =>
                        {
                            // transferResult is set only here, so any failure before the send
                            // leaves the method returning false. That covers the check, login,
                            // download, packaging and storage steps.
                            transferResult = sendTask.Result != ServiceMediator.PipeResultCode.CommunicationError;

                            if (sendTask.Result == ServiceMediator.PipeResultCode.CommunicationError)
                            {
                                return Properties.Resources.Msg_ServiceCommunicationError;
                            }

                            return null;
                        }).Result;

                    if (string.IsNullOrEmpty(sendResponse))
                    {

                        // The program is looked up again by ProgramID to get its name for the
                        // control log.
                        var program = ProjectManager.GetProgramManager().GetProgram(timeLine.ProgramID);
                        ControlLogManager.GetControlLogManager().RecordSendInterruptAsync(program.Name, timeLine.StartTime, timeLine.EndTime, devices.Select(device => device.Id).ToList()).Wait();
                    }
                    return sendResponse;
                });

            return transferResult;
        }

        /// <summary>
        /// Clears storage on each device in turn, marking its row InProgress before the call and
        /// then setting the converted result. Failures do not stop the loop and produce no message,
        /// so only the row statuses show the outcome. The devices still go through the login step
        /// first.
        /// </summary>
        public static void DeleteDeviceStorageData(Window owner, IEnumerable<Device> devices, TransferStatusUpdateCallback updateStatus)
        {
            TransferCore(owner, devices, updateStatus,
                () => null,
                // データ削除
                () =>
                {
                    var manager = TransferManager.GetTransferManager();
                    foreach (var device in devices)
                    {
                        updateStatus?.Invoke(device, -1, TransferInfo.TransferStatus.InProgress);
                        var result = manager.DeleteStorageAsync(device).Result;
                        updateStatus?.Invoke(device, -1, TransferInfo.ConvertStatus(result));
                    }
                    
                    return null;
                },
                Properties.Resources.Title_DataDelete);
        }

        /// <summary>
        /// Parses the playlist Id from the schedule tag and returns that program's name. Returns
        /// the unknown-program label when no program with that Id exists.
        /// </summary>
        internal static string GetProgramName(ScheduleTag tag)
        {
            var name = AiringFileCreator.ParsePlaylistId(tag.Playlist);
            return ProjectManager.GetProgramManager().GetProgram(name)?.Name ?? Properties.Resources.Label_UnknownProgram;
        }
    }
}
