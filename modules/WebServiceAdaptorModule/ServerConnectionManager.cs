using System;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;

namespace Ray.Aproject.UtilityModule
{
    /// <summary>
    /// Keeps the result of the last connection check of the data service for the whole program.
    /// </summary>
    public class ServerConnectionManager
    {
        #region Fields

        private static readonly ServerConnectionManager _handle = new ServerConnectionManager();

        #endregion

        #region Handle

        public static ServerConnectionManager Handle
        {
            get { return _handle; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Whether the last kept check passed.
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Why the last kept check failed.
        /// </summary>
        public string ErrorMessage { get; private set; }

        #endregion

        #region Constructor

        private ServerConnectionManager()
        {
            ErrorMessage = string.Empty;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks the data service (see ServerConnection.ServerVerify); with isKeepResult the result becomes
        /// IsValid and ErrorMessage.
        /// </summary>
        public bool ServerVerify(bool isKeepResult, RIOVIEWTYPE type, string ip, string user, string password)
        {
            try
            {
                ServerConnection connection = new ServerConnection();
                bool result = connection.ServerVerify(type, ip, user, password);
                if (isKeepResult)
                {
                    IsValid = result;
                    ErrorMessage = connection.ErrorMessage;
                }
                return result;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                if (isKeepResult)
                {
                    IsValid = false;
                    ErrorMessage = ex.Message;
                }
                return false;
            }
        }

        #endregion
    }
}
