/*
 * Bundles a transfer status with a list of files to delete and their total size in one result.
 */
using System.Collections.Generic;

namespace AuthoringTool
{
    public class CollectUunseFileResult
    {
        public TransferStatus TransferStatus { get; }
        public List<UnuseFileInfo> DeleteFileList { get; } 
        public long DeleteSize { get; }

        public CollectUunseFileResult( TransferStatus status, List<UnuseFileInfo> fileList, long deleteSize )
        {
            TransferStatus = status;
            DeleteFileList = fileList;
            DeleteSize = deleteSize;
        }

        /// <summary>
        /// In the status-only form the list is null and the size is zero, so callers must check for
        /// null before using the list.
        /// </summary>
        public CollectUunseFileResult( TransferStatus status )
        {
            TransferStatus = status;
            DeleteFileList = null;
            DeleteSize = 0;
        }
    }
}
