using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;
using Npgsql;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ConfigModule.DatabaseInformation;
using Ray.Aproject.LogModule;
using Ray.Aproject.UtilityModule;

namespace Ray.Aproject.WebServiceAdaptorModule
{
    /// <summary>
    /// The data service in use: a SQLite file or a PostgreSQL server, chosen by CreateService. Both run the same
    /// SQL with every value as a parameter; the schema is made on the first connection to each database.
    /// The SQLite file is DatabaseConfig.SQLiteFilePath on the server, and \\WebServerIP\share\file on a client;
    /// PostgreSQL is reached at CommonConfig.SQLServerIP with the port, database and account of DatabaseConfig
    /// (a client's own RIOView account when it has one).
    /// </summary>
    public partial class DataConnector : IConnector
    {
        #region Fields

        private static readonly DataConnector _handle = new DataConnector();
        private static SERVICETYPE _currentServiceType = SERVICETYPE.SQLite;
        private static readonly HashSet<string> _preparedDatabases = new HashSet<string>();
        private static readonly object _lock = new object();
        private static bool _isSQLiteReady;

        // One schema for both services; {0} is the key column type of the service.
        private const string SchemaSql =
            "CREATE TABLE IF NOT EXISTS patient (patient_index {0}, patient_id TEXT NOT NULL, patient_name TEXT, patient_sex INTEGER, patient_birth TIMESTAMP, patient_image_path TEXT, registration_date TIMESTAMP, is_deleted INTEGER NOT NULL DEFAULT 0);" +
            "CREATE TABLE IF NOT EXISTS study (study_index {0}, patient_index BIGINT NOT NULL, study_instance_uid TEXT, study_date TIMESTAMP, study_id TEXT, accession_number TEXT, study_description TEXT, is_deleted INTEGER NOT NULL DEFAULT 0);" +
            "CREATE TABLE IF NOT EXISTS series (series_id {0}, study_index BIGINT NOT NULL, series_instance_uid TEXT, series_number INTEGER, series_date TIMESTAMP, modality TEXT, modality_type INTEGER, body_part_examined TEXT, series_description TEXT, is_deleted INTEGER NOT NULL DEFAULT 0);" +
            "CREATE TABLE IF NOT EXISTS instance (instance_id {0}, series_id BIGINT NOT NULL, sop_instance_uid TEXT, instance_number INTEGER, image_path TEXT, volume_id BIGINT, body_part_examined TEXT, acquisition_date TIMESTAMP, tag TEXT, is_deleted INTEGER NOT NULL DEFAULT 0);" +
            "CREATE TABLE IF NOT EXISTS volume (volume_id {0}, volume_name TEXT, local_path TEXT, ip TEXT, port INTEGER, user_id TEXT, user_pw TEXT, volume_state INTEGER);" +
            "CREATE TABLE IF NOT EXISTS institution (institution_id TEXT PRIMARY KEY, institution_name TEXT, director TEXT, email TEXT, phone TEXT, logo_path TEXT);" +
            "CREATE TABLE IF NOT EXISTS mwl (mwl_id {0}, patient_index BIGINT, study_index BIGINT, accession_number TEXT, study_instance_uid TEXT, modality_code INTEGER, requesting_physician TEXT, requested_procedure_id TEXT, scheduled_procedure_step_id TEXT, scheduled_procedure_step_description TEXT, scheduled_procedure_start_date TIMESTAMP, scheduled_station_ae_title TEXT, is_reject INTEGER NOT NULL DEFAULT 0, is_temp INTEGER NOT NULL DEFAULT 0);";

        #endregion

        #region Handle

        /// <summary>
        /// The connector in use.
        /// </summary>
        public static DataConnector Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// The same connector, for choosing the service (CreateService).
        /// </summary>
        public static DataConnector Instance
        {
            get { return _handle; }
        }

        public static SERVICETYPE CurrentServiceType
        {
            get { return _currentServiceType; }
        }

        #endregion

        #region Service

        /// <summary>
        /// Chooses the service that every later call uses.
        /// </summary>
        public void CreateService(SERVICETYPE serviceType)
        {
            try
            {
                lock (_lock)
                {
                    _currentServiceType = serviceType;
                }
                LogWriter.WriteLog(LogWriter.LOG_TYPE.INFORM, string.Format("DataConnector: service {0}", serviceType));
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Whether this program is a client whose data is on another machine.
        /// </summary>
        internal static bool IsClient
        {
            get
            {
                RIOVIEWTYPE type = CommonConfig.Handle.SelectedRIOViewType;
                return type == RIOVIEWTYPE.RIOVIEWCLIENT;
            }
        }

        /// <summary>
        /// The SQLite database file: the configured file on the server, the shared file on a client.
        /// </summary>
        private static string SQLiteFilePath
        {
            get
            {
                if (IsClient)
                {
                    return GetSharedSQLitePath(CommonConfig.Handle.WebServerIP);
                }
                return DatabaseConfig.Handle.SQLiteFilePath;
            }
        }

        internal static string GetSharedSQLitePath(string host)
        {
            return string.Format(@"\\{0}\{1}\{2}", host, WindowsShare.SQLiteShareName, Path.GetFileName(DatabaseConfig.Handle.SQLiteFilePath));
        }

        /// <summary>
        /// A closed connection to the given SQLite file.
        /// </summary>
        internal static DbConnection CreateSQLiteConnection(string filePath, bool mustExist)
        {
            lock (_lock)
            {
                if (!_isSQLiteReady)
                {
                    SQLitePCL.Batteries_V2.Init();
                    _isSQLiteReady = true;
                }
            }

            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = filePath;
            builder.Mode = mustExist ? SqliteOpenMode.ReadWrite : SqliteOpenMode.ReadWriteCreate;
            return new SqliteConnection(builder.ToString());
        }

        /// <summary>
        /// A closed connection to the PostgreSQL database of DatabaseConfig at the given host; an empty user or
        /// password takes DatabaseConfig's.
        /// </summary>
        internal static DbConnection CreatePostgresqlConnection(string host, string user, string password)
        {
            DatabaseConfig config = DatabaseConfig.Handle;
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = host;
            builder.Port = config.Port;
            builder.Database = config.DatabaseName;
            builder.Username = string.IsNullOrEmpty(user) ? config.UserName : user;
            builder.Password = string.IsNullOrEmpty(password) ? config.Password : password;
            builder.Timeout = 15;
            return new NpgsqlConnection(builder.ToString());
        }

        /// <summary>
        /// An open connection to the service in use, with the schema made when this database has none yet.
        /// </summary>
        internal DbConnection OpenConnection()
        {
            DbConnection connection;
            SERVICETYPE type = _currentServiceType;

            if (type == SERVICETYPE.Postgresql)
            {
                string user = IsClient ? CommonConfig.Handle.SelectedRIOViewUserName : null;
                string password = IsClient ? CommonConfig.Handle.SelectedRIOViewPassword : null;
                connection = CreatePostgresqlConnection(CommonConfig.Handle.SQLServerIP, user, password);
            }
            else
            {
                string file = SQLiteFilePath;
                if (!IsClient)
                {
                    string folder = Path.GetDirectoryName(Path.GetFullPath(file));
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                connection = CreateSQLiteConnection(file, IsClient);
            }

            connection.Open();
            try
            {
                PrepareSchema(connection, type);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }

        /// <summary>
        /// Makes the tables (once per database and run) and the first rows the program expects: the
        /// institution "0" and an active local image volume (port -1) under the program folder.
        /// </summary>
        internal static void PrepareSchema(DbConnection connection, SERVICETYPE type)
        {
            string key = type + "|" + connection.ConnectionString;
            lock (_lock)
            {
                if (_preparedDatabases.Contains(key))
                {
                    return;
                }
            }

            string keyColumn = type == SERVICETYPE.Postgresql ? "BIGSERIAL PRIMARY KEY" : "INTEGER PRIMARY KEY AUTOINCREMENT";
            Execute(connection, string.Format(SchemaSql, keyColumn));

            if (Convert.ToInt64(Scalar(connection, "SELECT COUNT(*) FROM institution")) == 0)
            {
                Execute(connection, "INSERT INTO institution (institution_id, institution_name, director) VALUES (@p0, @p1, @p2)", "0", string.Empty, string.Empty);
            }
            if (Convert.ToInt64(Scalar(connection, "SELECT COUNT(*) FROM volume")) == 0)
            {
                string storage = Path.Combine(CommonConfig.Handle.AppPath, "Storage");
                Execute(connection, "INSERT INTO volume (volume_name, local_path, ip, port, user_id, user_pw, volume_state) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    "RIOView_Local", storage, string.Empty, -1, string.Empty, string.Empty, 1);
            }

            lock (_lock)
            {
                _preparedDatabases.Add(key);
            }
        }

        /// <summary>
        /// Forgets which databases were prepared (after a restore replaced one).
        /// </summary>
        internal static void ResetPreparedDatabases()
        {
            lock (_lock)
            {
                _preparedDatabases.Clear();
            }
        }

        #endregion

        #region SQL helpers

        internal static DbCommand CreateCommand(DbConnection connection, string sql, params object[] args)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                object value = args[i];
                if (value == null || (value is DateTime && (DateTime)value == DateTime.MinValue))
                {
                    value = DBNull.Value;
                }
                else if (value is bool)
                {
                    value = (bool)value ? 1 : 0;
                }
                else if (value is Enum)
                {
                    value = Convert.ToInt32(value);
                }

                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i.ToString(CultureInfo.InvariantCulture);
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        internal static int Execute(DbConnection connection, string sql, params object[] args)
        {
            using (DbCommand command = CreateCommand(connection, sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        internal static object Scalar(DbConnection connection, string sql, params object[] args)
        {
            using (DbCommand command = CreateCommand(connection, sql, args))
            {
                return command.ExecuteScalar();
            }
        }

        private int Execute(string sql, params object[] args)
        {
            using (DbConnection connection = OpenConnection())
            {
                return Execute(connection, sql, args);
            }
        }

        private object Scalar(string sql, params object[] args)
        {
            using (DbConnection connection = OpenConnection())
            {
                return Scalar(connection, sql, args);
            }
        }

        /// <summary>
        /// Runs an INSERT ... RETURNING key and answers the new key.
        /// </summary>
        private long Insert(string sql, params object[] args)
        {
            using (DbConnection connection = OpenConnection())
            {
                return Convert.ToInt64(Scalar(connection, sql, args));
            }
        }

        private List<T> Query<T>(string sql, Func<DbDataReader, T> map, params object[] args)
        {
            List<T> result = new List<T>();
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = CreateCommand(connection, sql, args))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(map(reader));
                }
            }
            return result;
        }

        /// <summary>
        /// Adds " AND column op @pN" for the value to the condition, and the value to the arguments.
        /// </summary>
        private static string Condition(List<object> args, string column, string op, object value)
        {
            args.Add(value);
            return string.Format(" AND {0} {1} @p{2}", column, op, args.Count - 1);
        }

        /// <summary>
        /// Adds "column = @pN, " for the value to a SET list.
        /// </summary>
        private static string Assignment(List<object> args, string column, object value)
        {
            args.Add(value);
            return string.Format("{0} = @p{1}, ", column, args.Count - 1);
        }

        private static long GetLong(DbDataReader reader, string column)
        {
            object value = reader[column];
            return value == null || value is DBNull ? -1 : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        private static int GetInt(DbDataReader reader, string column)
        {
            object value = reader[column];
            return value == null || value is DBNull ? -1 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        private static string GetString(DbDataReader reader, string column)
        {
            object value = reader[column];
            return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static DateTime GetDate(DbDataReader reader, string column)
        {
            object value = reader[column];
            if (value == null || value is DBNull)
            {
                return DateTime.MinValue;
            }
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
