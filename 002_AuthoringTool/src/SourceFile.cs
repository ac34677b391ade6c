using System;
using System.IO;
using System.Xml.Serialization;

namespace AuthoringTool
{
    /// <summary>
    /// A registered content file: the runtime form of Data/SourcesXml.cs SourceFileTag
    /// (SourceFileManager maps one to the other field by field).
    /// </summary>
    [Serializable]
    public class SourceFile : IIdentifiable
    {
        public long Id { get; set; }

        /// <summary>
        /// Eight hex digits (a 32-bit value) naming the file inside the send package and the
        /// content folder of a project export.
        /// </summary>
        public string Guid { get; set; }

        public string Name { get; set; }

        public string FilePath { get; set; }

        public long FileSize { get; set; }

        /// <summary>Seconds.</summary>
        public int PlayTime { get; set; }

        public decimal Width { get; set; }

        public decimal Height { get; set; }

        /// <summary>The root folder of a web content (ContentType.Html); null for other contents.</summary>
        public string RootDir { get; set; }

        public ContentType ContentType { get; set; }

        public CroppedContent CroppedInfo { get; set; }

        /// <summary>The file is one monitor's piece of a split content.</summary>
        public bool IsCroped { get; set; }

        [XmlIgnore]
        public SourceFileStatus Status { get; set; }

        [XmlIgnore]
        public DateTime TimeStamp { get; set; }

        public SourceFile()
        {
            Id = -1;
            Guid = System.Guid.NewGuid().GetHashCode().ToString("X8");
            Name = string.Empty;
            Status = SourceFileStatus.None;
        }

        /// <summary>
        /// The name of the file on the device: the Guid with the source's extension; for a web
        /// content, its page under a folder named by the Guid (the root folder goes there).
        /// </summary>
        public string GetGuidFileName()
        {
            if (!string.IsNullOrEmpty(RootDir))
            {
                return Guid + "/" + FilePath.Substring(RootDir.Length).TrimStart('\\', '/').Replace('\\', '/');
            }
            return Guid + Path.GetExtension(FilePath);
        }

        /// <summary>
        /// The shortest play time, in seconds, a content of this type may be given.
        /// </summary>
        public static int GetMinLength(ContentType type)
        {
            return type == ContentType.Telop ? (int)SourceFileManager.DefaultPlayTime.TotalSeconds : 1;
        }
    }

    [Serializable]
    [XmlRoot]
    public class SourceFileCollection : AutoIncrementCollection<SourceFile>
    {
        [XmlAttribute]
        public override long NextId { get; set; }

        [XmlElement("SourceFile")]
        public override System.Collections.ObjectModel.KeyedCollection<long, SourceFile> Collection { get; set; }
    }

    /// <summary>
    /// The result of the last check of a source file (ContentsCheckDialog, ProgramHelper).
    /// </summary>
    public enum SourceFileStatus
    {
        None,
        NotFound,
        InvalidFile,
        InvalidHtmlSubItem,
        NotCoincideEncodingActually,
    }

    /// <summary>
    /// The result of SourceFileManager.AddSourceFile. The manager answers None on success and
    /// the web dialog checks for Added: one value under two names.
    /// </summary>
    public enum AddSourceStatus
    {
        None,
        Added = None,
        Duplicate,
        NameDuplicated,
        InvalidFile,
        FormatUnsupport,
        NetworkPath,
        NotFound,
        Over4K,
    }
}
