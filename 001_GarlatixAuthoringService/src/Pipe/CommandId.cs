/*
 * Lists the command codes that travel as ushort values between the authoring service library and
 * this service.
 */
namespace Garlatix.AuthoringService.Pipe
{
    public enum CommandId : ushort
    {
        /// <summary>
        /// Values run implicitly from 0 (Disconnect) to 22 (RestoreProject), so inserting a member
        /// renumbers every one after it; Polling is fixed at 65534.
        /// </summary>
        Disconnect,

        // Authoring Service Library → Manager
        WriteLog,
        FindNodes,
        SendFiles,
        LoadProject,
        SaveProject,
        GetConfiguration,
        SetConfiguration,
        GetDeviceStatus,

        GetUserList,
        SaveUserList,

        WriteControlLog,
        BeginReadControlLog,
        EndReadControlLog,

        GetReservedList,
        CancelReserve,

        CheckVolumeBeforeSend,

        TryGetLock,
        ReleaseLock,

        UpdateDeviceStatus,
        
        LoadProgramContent,
        
        BackupProject,
        RestoreProject,

        Polling = ushort.MaxValue - 1,
    }
}
