using System.Net.Http;

namespace Garlatix.Renrenia.Core
{
    /// <summary>
    /// Base for body-carrying requests; body length and data are not overridden here, so each
    /// subclass supplies them.
    /// </summary>
    internal abstract class SxftcPostRequest : SxftcRequest
    {
        #region Properties

        public override SxftcMethod Method
        {
            get { return SxftcMethod.Post; }
        }

        #endregion

        #region Constructors

        protected SxftcPostRequest(string ipAddress, string password)
            : base(ipAddress, password)
        {
        }

        #endregion
    }
}
