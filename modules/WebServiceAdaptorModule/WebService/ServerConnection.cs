using System;
using System.Data.Common;
using System.IO;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ConfigModule.DatabaseInformation;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.WebServiceAdaptorModule.WebService
{
    /// <summary>
    /// Checks that the data service in use (DataConnector.CurrentServiceType) answers. A client
    /// (RIOVIEWCLIENT) checks the server at ip with the given user and password (empty ones take
    /// DatabaseConfig's); the other types check this machine's own database, which is made when missing.
    /// </summary>
    public class ServerConnection
    {
        #region Properties

        /// <summary>
        /// Why the last check failed; empty after a check that passed.
        /// </summary>
        public string ErrorMessage { get; private set; }

        #endregion

        #region Constructor

        public ServerConnection()
        {
            ErrorMessage = string.Empty;
        }

        #endregion

        #region Methods

        public bool ServerVerify(RIOVIEWTYPE type, string ip, string user, string password)
        {
            ErrorMessage = string.Empty;

            try
            {
                bool isClient = type == RIOVIEWTYPE.RIOVIEWCLIENT;
                SERVICETYPE service = DataConnector.CurrentServiceType;
                DbConnection connection;

                if (service == SERVICETYPE.Postgresql)
                {
                    // The address being verified (the configuration screen passes the one it
                    // will store as SQLServerIP); without one, the stored address.
                    string host = (isClient || !string.IsNullOrEmpty(ip)) ? ip : CommonConfig.Handle.SQLServerIP;
                    if (string.IsNullOrWhiteSpace(host))
                    {
                        ErrorMessage = "No database server address is set.";
                        return false;
                    }
                    connection = DataConnector.CreatePostgresqlConnection(host, isClient ? user : null, isClient ? password : null);
                }
                else
                {
                    string file;
                    if (isClient)
                    {
                        if (string.IsNullOrWhiteSpace(ip))
                        {
                            ErrorMessage = "No server address is set.";
                            return false;
                        }
                        file = DataConnector.GetSharedSQLitePath(ip);
                        if (!File.Exists(file))
                        {
                            ErrorMessage = string.Format("The shared database {0} cannot be reached.", file);
                            return false;
                        }
                    }
                    else
                    {
                        file = DatabaseConfig.Handle.SQLiteFilePath;
                        string folder = Path.GetDirectoryName(Path.GetFullPath(file));
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }
                    }
                    connection = DataConnector.CreateSQLiteConnection(file, isClient);
                }

                using (connection)
                {
                    connection.Open();
                    DataConnector.PrepareSchema(connection, service);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                ErrorMessage = ex.Message;
                return false;
            }
        }

        #endregion
    }
}
