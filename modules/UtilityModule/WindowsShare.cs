using System;
using System.Diagnostics;
using System.IO;

using Ray.Aproject.ConfigModule.DatabaseInformation;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.UtilityModule
{
    /// <summary>
    /// Shares the server's SQLite data folder on the network with Windows' "net share", so that
    /// clients reach the database file at \\server\SQLiteShareName\.
    /// </summary>
    public static class WindowsShare
    {
        #region Field
        /// <summary>
        /// The share name of the SQLite data folder; clients build the database path from it.
        /// </summary>
        public const string SQLiteShareName = "RaySQLite";
        #endregion

        #region Method
        /// <summary>
        /// Shares the folder of the SQLite database file unless it is shared already; a failure
        /// (no "net" command, no rights) is logged.
        /// </summary>
        public static void SharingSQLite()
        {
            try
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(DatabaseConfig.Handle.SQLiteFilePath));

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                string output;
                if (RunNetShare(SQLiteShareName, out output) == 0)
                {
                    return;
                }

                string arguments = string.Format("{0}=\"{1}\" /GRANT:Everyone,FULL", SQLiteShareName, folder.TrimEnd('\\'));
                if (RunNetShare(arguments, out output) != 0)
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.ERROR, string.Format("SharingSQLite: net share {0} failed - {1}", arguments, output));
                }
                else
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.INFORM, string.Format("SharingSQLite: {0} shared as {1}", folder, SQLiteShareName));
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Runs "net share" with the arguments and returns its exit code.
        /// </summary>
        private static int RunNetShare(string arguments, out string output)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("net", "share " + arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            using (Process process = Process.Start(startInfo))
            {
                output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
        #endregion
    }
}
