using System;
using System.IO;
using System.Text;

namespace Ray.Aproject.LogModule
{
    /// <summary>
    /// Writes the program's text log: one dated file a day under the program folder's Log folder.
    /// An entry is written only when its type is at or below the level that the log mode lets through.
    /// </summary>
    public static class LogWriter
    {
        #region Enum

        /// <summary>
        /// Log levels from the always-written entries (None) to the most detailed (DEBUG).
        /// Error/ERROR, WARNING/WARNNING and DEBUG/LOG_DEBUG are the same level under two names.
        /// </summary>
        public enum LOG_TYPE
        {
            None = 0,
            Error,
            ERROR,
            WARNING,
            WARNNING,
            INFORM,
            SYSTEM,
            RECEIVE_WMCOPYDATA,
            TRACE,
            DEBUG,
            LOG_DEBUG
        }

        #endregion

        #region Fields

        private static readonly object _lock = new object();
        private static string _prefix = string.Empty;
        private static LOG_TYPE _logMode = LOG_TYPE.None;

        #endregion

        #region Properties

        /// <summary>
        /// The folder of the log files (Log under the program folder).
        /// </summary>
        public static string LogPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"); }
        }

        #endregion

        #region Methods

        public static void SetPrefix(string prefix)
        {
            _prefix = prefix ?? string.Empty;
        }

        public static void SetLogMode(LOG_TYPE mode)
        {
            _logMode = mode;
        }

        public static void WriteLog(LOG_TYPE type, string text)
        {
            if (GetLevel(type) > GetLevel(_logMode))
            {
                return;
            }
            Write(type.ToString(), text);
        }

        public static void WriteException(Exception ex)
        {
            if (ex == null || GetLevel(LOG_TYPE.Error) > GetLevel(_logMode))
            {
                return;
            }
            Write("EXCEPTION", ex.ToString());
        }

        private static int GetLevel(LOG_TYPE type)
        {
            switch (type)
            {
                case LOG_TYPE.None:
                    return 0;
                case LOG_TYPE.Error:
                case LOG_TYPE.ERROR:
                    return 1;
                case LOG_TYPE.WARNING:
                case LOG_TYPE.WARNNING:
                    return 2;
                case LOG_TYPE.INFORM:
                    return 3;
                case LOG_TYPE.SYSTEM:
                    return 4;
                case LOG_TYPE.RECEIVE_WMCOPYDATA:
                    return 5;
                case LOG_TYPE.TRACE:
                    return 6;
                default:
                    return 7;
            }
        }

        private static void Write(string typeName, string text)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(LogPath);
                    string fileName = Path.Combine(LogPath, string.Format("{0}{1:yyyyMMdd}.log", _prefix, DateTime.Now));
                    string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, typeName, text, Environment.NewLine);
                    File.AppendAllText(fileName, line, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written must not stop the program.
            }
        }

        #endregion
    }
}
