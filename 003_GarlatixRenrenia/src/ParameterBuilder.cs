/*
 * Optional settings for a file-list request. A property left null means the caller set no value,
 * and the object is passed on to GetFileListRequest.
 */
namespace Garlatix.Renrenia
{
    public class ParameterBuilder
    {
        public class GetFiLeList
        {
            public string DirectoryPath { get; set; }

            public bool? SubDirectory { get; set; }

            public bool? Hidden { get; set; }

            public GetFiLeList()
            {
                DirectoryPath = null;
                SubDirectory = null;
                Hidden = null;
            }
        }
    }
}
