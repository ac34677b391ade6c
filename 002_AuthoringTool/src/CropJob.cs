using System;

namespace AuthoringTool
{
    public enum CropJobStatus
    {
        None,
        Waiting,
        Processing,
        Complete,
        Failed,
    }

    /// <summary>
    /// One content to be split for a wall of monitors (rows by columns of monitors of one
    /// resolution and direction) by the external cropper.
    /// </summary>
    public class CropJob
    {
        public long Id { get; set; }

        /// <summary>The file the user chose.</summary>
        public string FilePath { get; set; }

        /// <summary>The copy of the file in the job's output folder, beside the split files.</summary>
        public string SourcePath { get; set; }

        public string SourceFileName { get; set; }

        public ContentType ContentType { get; set; }

        /// <summary>Seconds.</summary>
        public int PlayTime { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public ResolutionKey ResolutionKey { get; set; }

        public LayoutDirection Direction { get; set; }

        public DateTime TimeStamp { get; set; }

        /// <summary>Percent.</summary>
        public int Progress { get; set; }

        public CropJobStatus Status { get; set; }
    }

    public class ConvertProcessProgressEvent : EventArgs
    {
        public long ID { get; }
        public int Progress { get; }

        public ConvertProcessProgressEvent(long id, int progress)
        {
            ID = id;
            Progress = progress;
        }
    }

    public class ConvertProcessCompleteEvent : EventArgs
    {
        public long ID { get; }
        public CropJobStatus Status { get; }

        public ConvertProcessCompleteEvent(long id, CropJobStatus status)
        {
            ID = id;
            Status = status;
        }
    }
}
