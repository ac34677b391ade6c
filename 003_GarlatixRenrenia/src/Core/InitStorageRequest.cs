using System.Net.Http;

namespace Garlatix.Renrenia.Core
{
    internal class InitStorageRequest : SxftcGetRequest
    {
        #region Properties

        public override SxftcCommand Command
        {
            get { return SxftcCommand.InitStorage; }
        }

        /// <summary>
        /// Initialising storage needs the device password, so authentication is always on.
        /// </summary>
        public override bool DoAuthentication
        {
            get { return true; }
        }

        #endregion

        #region Constructors

        public InitStorageRequest(string ipAddress, string password)
            : base(ipAddress, password)
        {
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// The command alone names the action, so no extra URL parameter is given.
        /// </summary>
        protected override string GetUrlParameter()
        {
            return null;
        }

        #endregion
    }
}
