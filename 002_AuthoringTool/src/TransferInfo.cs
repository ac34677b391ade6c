using System;
using System.Collections.Generic;

namespace AuthoringTool
{
    public class DeviceTransferStatus
    {
        public string EthernetAddress { get; }
        public TransferResult Result { get; }
        public DateTime LastUpdated { get; }
        public string Tag { get; }

        public DeviceTransferStatus(string ethernet, DateTime updated, int result, string tag)
        {
            EthernetAddress = ethernet;
            LastUpdated = updated;
            // Enum.ToObject does not validate, so an int with no matching member is kept as an
            // unnamed value instead of throwing, and switches on Result fall to their default
            // branch.
            Result = (TransferResult)Enum.ToObject(typeof(TransferResult), result);
            Tag = tag;
        }
    }

    public class TransferInfo
    {
        public string EthernetAddress { get; }
        public double Progress { get; }
        public TransferStatus Status { get; }
        public DateTime DateTime { get; }
        public ServiceMediator.SendFileType SendType { get; }

        public TransferInfo(string ethrnet, double progress, int status, DateTime dateTime, byte type)
        {
            EthernetAddress = ethrnet;
            Progress = progress;
            Status = (TransferStatus)Enum.ToObject(typeof(TransferStatus), status);
            DateTime = dateTime;
            // The byte goes through Enum.ToObject unchecked, so SendType can hold a value with no
            // named member.
            SendType = (ServiceMediator.SendFileType)Enum.ToObject(typeof(ServiceMediator.SendFileType), type);
        }

        // TransferInfo.TransferStatus를 AuthoringTool.TransferStatus로 변환
        public static AuthoringTool.TransferStatus ConvertRowStatus(TransferInfo.TransferStatus status)
        {
            switch (status)
            {
                case TransferInfo.TransferStatus.Nothing:
                    return AuthoringTool.TransferStatus.None;
                case TransferInfo.TransferStatus.Reserved:
                    return AuthoringTool.TransferStatus.Reserved;
                case TransferInfo.TransferStatus.Preparing:
                    return AuthoringTool.TransferStatus.Preparing;
                case TransferInfo.TransferStatus.InProgress:
                    return AuthoringTool.TransferStatus.Processing;
                case TransferInfo.TransferStatus.Completed:
                    return AuthoringTool.TransferStatus.Complete;
                case TransferInfo.TransferStatus.AuthFail:
                    return AuthoringTool.TransferStatus.AuthenticationFail;
                case TransferInfo.TransferStatus.NetworkError:
                    return AuthoringTool.TransferStatus.Offline;
                case TransferInfo.TransferStatus.FileNotFound:
                    return AuthoringTool.TransferStatus.FileNotFound;
                case TransferInfo.TransferStatus.NoSpace:
                    return AuthoringTool.TransferStatus.NotEnoughStorage;
                // ReadXmlError, DeviceLocked, FileExist and unknown codes also land here and
                // become TransferFail.
                case TransferInfo.TransferStatus.InternalError:
                default:
                    return AuthoringTool.TransferStatus.TransferFail;
            }
        }

        // TransferInfo.TransferStatus를 TransferResult로 변환
        public static TransferResult ConvertToRowResult(TransferInfo.TransferStatus status)
        {
            switch (status)
            {
                case TransferInfo.TransferStatus.Nothing:
                    return TransferResult.None;
                case TransferInfo.TransferStatus.Reserved:
                    return TransferResult.Reserved;
                // Preparing and InProgress both become InProgress, so converting back with
                // ConvertStatus(TransferResult) gives InProgress, never Preparing.
                case TransferInfo.TransferStatus.Preparing:
                    return TransferResult.InProgress;
                case TransferInfo.TransferStatus.InProgress:
                    return TransferResult.InProgress;
                case TransferInfo.TransferStatus.Completed:
                    return TransferResult.Success;
                case TransferInfo.TransferStatus.InternalError:
                    return TransferResult.InternalError;
                case TransferInfo.TransferStatus.ReadXmlError:
                    return TransferResult.InternalError;
                case TransferInfo.TransferStatus.AuthFail:
                    return TransferResult.DeviceAuthFail;
                case TransferInfo.TransferStatus.NetworkError:
                    return TransferResult.DeviceNetworkError;
                case TransferInfo.TransferStatus.DeviceLocked:
                    return TransferResult.DeviceError;
                case TransferInfo.TransferStatus.FileNotFound:
                    return TransferResult.FileNotFound;
                case TransferInfo.TransferStatus.FileExist:
                    return TransferResult.InternalError;
                case TransferInfo.TransferStatus.NoSpace:
                    return TransferResult.NoSpace;
                // Unknown codes map to None here, whereas ConvertRowStatus sends them to
                // TransferFail.
                default:
                    return TransferResult.None;
            }
        }

        // TransferResult를 TransferInfo.TransferStatus으로 변환
        public static TransferInfo.TransferStatus ConvertStatus(TransferResult result)
        {
            switch (result)
            {
                case TransferResult.None:
                    return TransferInfo.TransferStatus.Nothing;
                case TransferResult.Success:
                    return TransferInfo.TransferStatus.Completed;
                case TransferResult.Reserved:
                    return TransferInfo.TransferStatus.Reserved;
                case TransferResult.InProgress:
                    return TransferInfo.TransferStatus.InProgress;
                case TransferResult.FileNotFound:
                    return TransferInfo.TransferStatus.FileNotFound;
                case TransferResult.InternalError:
                    return TransferInfo.TransferStatus.InternalError;
                // DateTimeOver, Aborted and DeviceError have no status of their own and collapse
                // to InternalError, so a round trip returns TransferResult.InternalError.
                case TransferResult.DateTimeOver:
                    return TransferInfo.TransferStatus.InternalError;
                case TransferResult.Aborted:
                    return TransferInfo.TransferStatus.InternalError;
                case TransferResult.DeviceAuthFail:
                    return TransferInfo.TransferStatus.AuthFail;
                case TransferResult.DeviceNetworkError:
                    return TransferInfo.TransferStatus.NetworkError;
                case TransferResult.DeviceError:
                    return TransferInfo.TransferStatus.InternalError;
                case TransferResult.NoSpace:
                    return TransferInfo.TransferStatus.NoSpace;
                // Any result not listed above maps to Completed.
                default:
                    return TransferInfo.TransferStatus.Completed;
            }
        }

        // AuthoringTool.TransferStatus를 TransferInfo.TransferStatus으로 변환
        public static TransferInfo.TransferStatus ConvertStatus(AuthoringTool.TransferStatus status)
        {
            switch (status)
            {
                case AuthoringTool.TransferStatus.Preparing:
                    return TransferInfo.TransferStatus.Preparing;
                case AuthoringTool.TransferStatus.Processing:
                    return TransferInfo.TransferStatus.InProgress;
                case AuthoringTool.TransferStatus.Complete:
                    return TransferInfo.TransferStatus.Completed;
                case AuthoringTool.TransferStatus.Reserved:
                    return TransferInfo.TransferStatus.Reserved;
                case AuthoringTool.TransferStatus.Offline:
                    return TransferInfo.TransferStatus.NetworkError;
                case AuthoringTool.TransferStatus.NotEnoughStorage:
                    return TransferInfo.TransferStatus.NoSpace;
                case AuthoringTool.TransferStatus.AuthenticationFail:
                    return TransferInfo.TransferStatus.AuthFail;
                case AuthoringTool.TransferStatus.FileNotFound:
                    return TransferInfo.TransferStatus.FileNotFound;
                case AuthoringTool.TransferStatus.TransferFail:
                    return TransferInfo.TransferStatus.InternalError;
                // None and any unlisted value map to Nothing.
                default:
                    return TransferInfo.TransferStatus.Nothing;
            }
        }


        /// <summary>
        /// The int constructors cast raw codes into this enum, so these numbers must not change.
        /// Success states run 0 to 4. Failures start at 100 and count up: ReadXmlError 101,
        /// AuthFail 102, NetworkError 103, DeviceLocked 104, FileNotFound 105, FileExist 106,
        /// NoSpace 107.
        /// </summary>
        public enum TransferStatus
        {
            Nothing = 0,
            Reserved = 1,
            Preparing,
            InProgress,
            Completed,

            InternalError = 100,
            ReadXmlError,

            AuthFail,
            NetworkError,
            DeviceLocked,

            FileNotFound,
            FileExist,
            NoSpace
        }
    }

    public class ReservedTransferInfo
    {
        public Dictionary<string, Int64> ScheduledDevices { get; }
        public DateTime ReservedDate { get; }
        public DateTime TransferDate { get; }
        public ReservedTransferStatus Status { get; }
        public string FilePath { get; }

        public ReservedTransferInfo(string filePath, Dictionary<string, Int64> devices, DateTime reserved, DateTime transfer, ReservedTransferStatus status)
        {
            this.FilePath = filePath;
            // The caller's dictionary is stored by reference, so later changes to it show through
            // ScheduledDevices.
            this.ScheduledDevices = devices;
            this.ReservedDate = reserved;
            this.TransferDate = transfer;
            this.Status = status;
        }

        public enum ReservedTransferStatus
        {
            None,
            InProgress,
            Processed
        }
    }

    public class VolumeCheckedInfo
    {
        public string EthernetAddress { get; }
        public Int64 SendSize { get; }
        public Int64 DeleteSize { get; }
        public Int64 UseableSize { get; }
        public Int64 TotalSize { get; }
        public TransferInfo.TransferStatus Status { get; }

        /// <summary>
        /// This compares with TotalSize, not UseableSize. For example, SendSize 500 with TotalSize
        /// 400 is an overflow, while SendSize 300 with UseableSize 100 is not.
        /// </summary>
        public bool IsOverflow { get { return SendSize > TotalSize; } } 
        
        public VolumeCheckedInfo(string ethernet, Int64 sendSize, Int64 deleteSize, Int64 useableSize, Int64 totalSize, int status)
        {
            this.EthernetAddress = ethernet;
            this.SendSize = sendSize;
            this.DeleteSize = deleteSize;
            this.UseableSize = useableSize;
            this.TotalSize = totalSize;

            this.Status = (TransferInfo.TransferStatus)Enum.ToObject(typeof(TransferInfo.TransferStatus), status);
        }

        /// <summary>
        /// The extra deleteSize adds to the DeleteSize already reported. The test is strict: with
        /// SendSize 100, UseableSize 40, DeleteSize 30 and deleteSize 30 the sum is 100, which
        /// gives false, and deleteSize 31 gives true.
        /// </summary>
        public bool HasSpaceByDeletion(Int64 deleteSize)
        {
            return SendSize < (UseableSize + DeleteSize + deleteSize);
        }
    }

    public class FilesDeletedInfo
    {
        public string EthernetAddress { get; }
        public TransferInfo.TransferStatus Status { get; }

        public FilesDeletedInfo(string ethernet, int status)
        {
            this.EthernetAddress = ethernet;
            // Status is cast unchecked from the int, the same as in the other info classes.
            this.Status = (TransferInfo.TransferStatus)Enum.ToObject(typeof(TransferInfo.TransferStatus), status);
        }
    }
}
