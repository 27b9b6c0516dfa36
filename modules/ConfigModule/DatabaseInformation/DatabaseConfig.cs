using System.IO;

namespace Ray.Aproject.ConfigModule.DatabaseInformation
{
    /// <summary>
    /// The database connection settings that the data layer reads, kept in Database.xml in the
    /// config folder (read on first use). The host is CommonConfig.SQLServerIP.
    /// </summary>
    public class DatabaseConfig
    {
        #region Fields

        private static DatabaseConfig _handle;
        private static readonly object _lock = new object();

        #endregion

        #region Handle

        public static DatabaseConfig Handle
        {
            get
            {
                lock (_lock)
                {
                    if (_handle == null)
                    {
                        _handle = new DatabaseConfig();
                        ConfigFile.Load(_handle, _handle.FilePath);
                    }
                    return _handle;
                }
            }
        }

        #endregion

        #region Properties

        public int Port { get; set; } = 5432;

        public string DatabaseName { get; set; } = "rioview";

        public string UserName { get; set; } = "rioview";

        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// The SQLite database file on the server machine.
        /// </summary>
        public string SQLiteFilePath { get; set; } = @"C:\Ray\SQLite\aproject.db";

        private string FilePath
        {
            get { return Path.Combine(CommonConfig.Handle.ConfigPath, "Database.xml"); }
        }

        #endregion
    }
}
