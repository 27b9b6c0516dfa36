using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ConfigModule.DatabaseInformation;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.WebServiceAdaptorModule
{
    /// <summary>
    /// Backs up and restores the SQLite database of the server (this machine) with SQLite's online backup.
    /// Backups are named &lt;database&gt;_yyyyMMdd_HHmmss.db in Backup\Auto and Backup\Manual beside the database;
    /// the automatic one is made at most once a day and the newest AutoBackupCount are kept.
    /// </summary>
    public class RaySQLiteDbBackupManager
    {
        #region Fields

        private const int AutoBackupCount = 7;

        private static readonly RaySQLiteDbBackupManager _handle = new RaySQLiteDbBackupManager();
        private static readonly object _lock = new object();

        #endregion

        #region Handle

        public static RaySQLiteDbBackupManager Handle
        {
            get { return _handle; }
        }

        #endregion

        #region Properties

        public string AUTO_BACKUP_FILEPATH
        {
            get { return Path.Combine(BackupFolder, "Auto"); }
        }

        public string MANUAL_BACKUP_FILEPATH
        {
            get { return Path.Combine(BackupFolder, "Manual"); }
        }

        private static string BackupFolder
        {
            get { return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(DatabaseConfig.Handle.SQLiteFilePath)), "Backup"); }
        }

        // Only the server's own SQLite file is backed up here.
        private static bool CanBackup
        {
            get { return DataConnector.CurrentServiceType == SERVICETYPE.SQLite && !DataConnector.IsClient; }
        }

        private static string DatabaseName
        {
            get { return Path.GetFileNameWithoutExtension(DatabaseConfig.Handle.SQLiteFilePath); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Backs up to the automatic folder unless that was done today; true when today's backup exists.
        /// </summary>
        public bool AutoDBBackup()
        {
            try
            {
                if (!CanBackup)
                {
                    return false;
                }

                string folder = AUTO_BACKUP_FILEPATH;
                string today = string.Format("{0}_{1}_", DatabaseName, DateTime.Now.ToString("yyyyMMdd"));
                if (Directory.Exists(folder) && Directory.GetFiles(folder, today + "*.db").Length > 0)
                {
                    return true;
                }

                if (Backup(folder) == null)
                {
                    return false;
                }

                foreach (string old in Directory.GetFiles(folder, DatabaseName + "_*.db").OrderByDescending(f => f).Skip(AutoBackupCount))
                {
                    File.Delete(old);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool ManualDBBackup()
        {
            try
            {
                return CanBackup && Backup(MANUAL_BACKUP_FILEPATH) != null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Replaces the database's content with the backup file's.
        /// </summary>
        public bool DBRestore(string backupFile)
        {
            try
            {
                if (!CanBackup || string.IsNullOrEmpty(backupFile) || !File.Exists(backupFile))
                {
                    return false;
                }

                lock (_lock)
                {
                    SqliteConnection.ClearAllPools();
                    using (SqliteConnection source = (SqliteConnection)DataConnector.CreateSQLiteConnection(backupFile, true))
                    using (SqliteConnection target = (SqliteConnection)DataConnector.CreateSQLiteConnection(DatabaseConfig.Handle.SQLiteFilePath, false))
                    {
                        source.Open();
                        target.Open();
                        source.BackupDatabase(target);
                    }
                    SqliteConnection.ClearAllPools();
                    DataConnector.ResetPreparedDatabases();
                }

                LogWriter.WriteLog(LogWriter.LOG_TYPE.INFORM, string.Format("DBRestore: {0}", backupFile));
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        // Copies the database into a new file of the folder; answers its path.
        private static string Backup(string folder)
        {
            lock (_lock)
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                string file = Path.Combine(folder, string.Format("{0}_{1}.db", DatabaseName, DateTime.Now.ToString("yyyyMMdd_HHmmss")));
                using (SqliteConnection source = (SqliteConnection)DataConnector.Handle.OpenConnection())
                using (SqliteConnection target = (SqliteConnection)DataConnector.CreateSQLiteConnection(file, false))
                {
                    target.Open();
                    source.BackupDatabase(target);
                    // The backup file is not kept open by the pool, so it can be copied or deleted.
                    SqliteConnection.ClearPool(target);
                }

                LogWriter.WriteLog(LogWriter.LOG_TYPE.INFORM, string.Format("DB backup: {0}", file));
                return file;
            }
        }

        #endregion
    }
}
