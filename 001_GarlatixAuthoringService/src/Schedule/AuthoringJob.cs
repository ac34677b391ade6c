/*
 * Defines the schedule job contract: Execute runs a job against the given service and returns a
 * JobResult, while StatusChanged reports JobStatus updates, each keyed by an Ethernet address,
 * through IJobEventArgs.
 */
using System;


namespace Garlatix.AuthoringService.Schedule
{
    public interface IScheduleJob
    {
        event EventHandler<IJobEventArgs> StatusChanged;
        JobResult Execute(Garlatix.Renrenia.SxftcService service);
    }

    public enum JobResult
    {
        /// <summary>
        /// None is 0, the default value of an unset JobResult.
        /// </summary>
        None,

        Success,
        Reserved,
        InProgress,
        FileNotFound,
        InternalError,
        DateTimeOver,
        Aborted,
        DeviceAuthFail,
        DeviceNetworkError,
        DeviceError,
        NoSpace,
        TimerFired,
        Cancel,
        Skip,
    }

    public enum JobStatus
    {
        Nothing,
        Reserved,
        Preparing,
        InProgress,
        Completed,

        /// <summary>
        /// Error statuses start at 100, so values from 100 up are kept apart from the progress
        /// states 0 to 4; ReadXmlError is 101, AuthFail 102.
        /// </summary>
        InternalError = 100,
        ReadXmlError,
        AuthFail,
        NetworkError,
        DeviceLocked,
        FileNotFound,
        FileExist,
        NoSpace,
    }

    public interface IJobEventArgs
    {
        string EthernetAddress { get; }
        JobStatus Status { get; }
    }
}
