using System;

namespace Garlatix.Renrenia.Core
{
    internal class GetStatusRequest : SxftcGetRequest
    {
        #region Public Methods and Operators

        #region Properties

        public override SxftcCommand Command
        {
            get { return SxftcCommand.GetStatus; }
        }


        /// <summary>
        /// Reading status needs no password, which is why the constructor takes none.
        /// </summary>
        public override bool DoAuthentication
        {
            get { return false; }
        }

        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// A null password is passed because this request never authenticates.
        /// </summary>
        public GetStatusRequest(String ipAddress)
            : base(ipAddress, null)
        {}

        #endregion

        #endregion

        #region Methods

        #region Protected Methods

        protected override String GetUrlParameter()
        {
            return null;
        }

        #endregion

        #endregion
    }
}
