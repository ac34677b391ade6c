/*
 * Maps a device call's outcome to job states. GetStatus turns the HTTP status and result code into
 * a JobStatus. StatusToResult turns a JobStatus into the JobResult that is reported. GetResult
 * chains GetStatus with its own narrower mapping, so the same call can give different results
 * through the two routes.
 */
using Garlatix.Renrenia;
using System.Net;

namespace Garlatix.AuthoringService.Schedule
{
    public static class JobHelper
    {

        /// <summary>
        /// Several statuses share one result. Preparing and InProgress both give InProgress, and
        /// FileExist counts as InternalError. Any status not listed gives None.
        /// </summary>
        public static JobResult StatusToResult(JobStatus status)
        {
            switch (status)
            {
                case JobStatus.Reserved:
                    return JobResult.Reserved;
                case JobStatus.Preparing:
                case JobStatus.InProgress:
                    return JobResult.InProgress;
                case JobStatus.Completed:
                    return JobResult.Success;
                case JobStatus.NetworkError:
                case JobStatus.DeviceLocked:
                    return JobResult.DeviceError;
                case JobStatus.AuthFail:
                    return JobResult.DeviceAuthFail;
                case JobStatus.FileNotFound:
                    return JobResult.FileNotFound;
                case JobStatus.InternalError:
                case JobStatus.ReadXmlError:
                case JobStatus.FileExist:
                    return JobResult.InternalError;
                case JobStatus.NoSpace:
                    return JobResult.NoSpace;
                default:
                    return JobResult.None;
            }
        }

        public static JobStatus GetStatus(SxftcResult result)
        {
            // 401 is checked first, so an unauthorized reply becomes AuthFail whatever its result
            // code.
            if (result.StatusCode == HttpStatusCode.Unauthorized)
                return JobStatus.AuthFail;
            //200, 500
            if (result.StatusCode != HttpStatusCode.OK && result.StatusCode != HttpStatusCode.InternalServerError)
            {
                // Any code other than 200, 401 or 500, such as 404, becomes InternalError without
                // reading ResultCode.
                return JobStatus.InternalError;
            }

            // For 200 and 500 alike, the result code alone decides. A 500 reply carrying
            // ResultCode OK gives Completed.
            switch (result.ResultCode)
            {
                case SxftcResultCode.OK:
                    return JobStatus.Completed;
                case SxftcResultCode.ContentIsLocked:
                    return JobStatus.DeviceLocked;
                case SxftcResultCode.FileNotFound:
                    return JobStatus.FileNotFound;
                case SxftcResultCode.FileIsExist:
                    return JobStatus.FileExist;
                case SxftcResultCode.InternalError:
                default:
                    return JobStatus.InternalError;
            }

        }

        /// <summary>
        /// Only AuthFail, NetworkError and FileNotFound have their own results here. Every other
        /// status, Completed and FileExist included, gives DeviceError.
        /// </summary>
        public static JobResult GetResult(SxftcResult result)
        {
            switch (GetStatus(result))
            {
                case JobStatus.AuthFail:
                    return JobResult.DeviceAuthFail;
                case JobStatus.NetworkError:
                    return JobResult.DeviceNetworkError;
                case JobStatus.FileNotFound:
                    return JobResult.FileNotFound;
                default:
                    return JobResult.DeviceError;
            }
        }
    }
}
