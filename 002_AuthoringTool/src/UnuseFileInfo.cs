namespace AuthoringTool
{
    public class UnuseFileInfo
    {
        public string Path { get; }
        public bool IsDirectory { get; }

        public UnuseFileInfo(string path, bool isDirectory)
        {
            Path = path;
            IsDirectory = isDirectory;
        }

        /// <summary>
        /// A path given alone is taken as a file, not a directory.
        /// </summary>
        public UnuseFileInfo(string path)
            :this(path, false)
        {
        }
    }
}
