using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// One map in the transfer window's map list.
    /// </summary>
    public class MapItemModel : ViewModel
    {
        public string Name
        {
            get { return SourceMap.Name; }
        }

        public string FilePath
        {
            get { return SourceMap.FilePath; }
        }

        public Map SourceMap { get; }

        public MapItemModel(Map map)
        {
            SourceMap = map;
        }
    }
}
