using System;

namespace Garlatix.Renrenia.Core
{
    internal class StartTransferRequest : SxftcGetRequest
    {
        #region Public Methods and Operators

        #region Properties

        public override SxftcCommand Command
        {
            get { return SxftcCommand.StartTransfer; }
        }


        /// <summary>
        /// Starting a transfer needs the device password, so this stays true and the constructor
        /// requires one.
        /// </summary>
        public override bool DoAuthentication
        {
            get { return true; }
        }

        #endregion
        #region Constructors and Destructors

        public StartTransferRequest(String ipAddress, String password)
            : base(ipAddress, password)
        {}

        #endregion

        #endregion

        #region Methods

        #region Protected Methods

        /// <summary>
        /// Null means this command adds no URL parameters.
        /// </summary>
        protected override String GetUrlParameter()
        {
            return null;
        }

        #endregion

        #endregion
    }
}
