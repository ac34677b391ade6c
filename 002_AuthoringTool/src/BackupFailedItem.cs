namespace AuthoringTool
{
    /// <summary>
    /// Why a content folder was not imported.
    /// </summary>
    public enum BackupFailedStatus
    {
        TooLongPath,
        NotFound,
        CopyFailed,
    }

    /// <summary>
    /// A content folder that was not imported, listed when the import completes.
    /// </summary>
    public class BackupFailedItem
    {
        public string Path { get; }

        public BackupFailedStatus Status { get; }

        public BackupFailedItem(string path, BackupFailedStatus status)
        {
            Path = path;
            Status = status;
        }
    }
}
