using System.Net.Http;

namespace Garlatix.Renrenia.Core
{
    /// <summary>
    /// Base for requests sent without a body; concrete subclasses still provide the command and URL
    /// parameter.
    /// </summary>
    internal abstract class SxftcGetRequest : SxftcRequest
    {
        #region Properties

        public override SxftcMethod Method
        {
            get { return SxftcMethod.Get; }
        }

        #endregion

        #region Constructors

        protected SxftcGetRequest(string ipAddress, string password)
            : base(ipAddress, password)
        {
        }

        #endregion

        #region Public methods

        /// <summary>Get length of data to write in body of POST request (request method must be POST).</summary>
        /// <returns>Length of data to write in body of POST request (request method must be POST)</returns>
        public override int GetPostDataLength()
        {
            // A GET carries no body, so the length stays 0 to match the null data below.
            return 0;
        }

        /// <summary>Write data in body of POST request (request method must be POST).</summary>
        /// <returns>Data to write in body of POST request (request method must be POST)</returns>
        public override byte[] GetPostData()
        {
            // Kept null alongside the zero length; both mean nothing is written.
            return null;
        }

        #endregion
    }
}
