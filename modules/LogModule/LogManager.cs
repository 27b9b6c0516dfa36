using System;
using System.IO;
using System.Text;

namespace Ray.Aproject.LogModule
{
    #region Enum

    /// <summary>
    /// The part of the program that an event comes from.
    /// </summary>
    public enum LogClass
    {
        APP,
        UTIL
    }

    /// <summary>
    /// The program that writes the event.
    /// </summary>
    public enum LogSource
    {
        RiaView,
        SMARTDENT
    }

    #endregion

    /// <summary>
    /// The numbered event log: one line per event (class, source, event number) in a dated
    /// EventLog file beside the text log.
    /// </summary>
    public static class LogManager
    {
        #region Fields

        private static readonly object _lock = new object();
        private static bool _isLoadApp = false;

        #endregion

        #region Methods

        /// <summary>
        /// Whether the program was started by a loading (launcher) application; written with each event.
        /// </summary>
        public static void SetLoadApp(bool isLoadApp)
        {
            _isLoadApp = isLoadApp;
        }

        public static void WriteLog(LogClass logClass, LogSource source, int eventNumber)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(LogWriter.LogPath);
                    string fileName = Path.Combine(LogWriter.LogPath, string.Format("EventLog_{0:yyyyMMdd}.log", DateTime.Now));
                    string line = string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}\t{4}{5}", DateTime.Now, logClass, source, eventNumber, _isLoadApp ? "LoadApp" : "Direct", Environment.NewLine);
                    File.AppendAllText(fileName, line, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion
    }
}
