using System;
using System.Diagnostics;
using System.IO;

using Ray.Aproject.LogModule;

namespace Ray.Aproject.UtilityModule
{
    /// <summary>
    /// Starts and ends the outside programs that RIOView runs by path (capture, print).
    /// </summary>
    public static class ConsoleCaller
    {
        #region Method
        /// <summary>
        /// Starts the program with the arguments and window style given; with isWait it returns
        /// only after the program has exited.
        /// </summary>
        /// <returns>the process id, or -1 when the program can't be started</returns>
        public static int ConsoleProgramCall(string path, string arguments, ProcessWindowStyle windowStyle, bool isWait)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || File.Exists(path) == false)
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.ERROR, string.Format("ConsoleProgramCall: program not found - {0}", path));
                    return -1;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(path, arguments ?? string.Empty);
                startInfo.WindowStyle = windowStyle;
                startInfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(path));

                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        LogWriter.WriteLog(LogWriter.LOG_TYPE.ERROR, string.Format("ConsoleProgramCall: not started - {0}", path));
                        return -1;
                    }

                    int processID = process.Id;

                    if (isWait)
                    {
                        process.WaitForExit();
                    }

                    return processID;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

            return -1;
        }

        /// <summary>
        /// Ends every running process of the program named (a name or a path, with or without
        /// ".exe").
        /// </summary>
        public static void ConsoleProgramKill(string processName)
        {
            try
            {
                if (string.IsNullOrEmpty(processName))
                {
                    return;
                }

                string name = Path.GetFileNameWithoutExtension(processName);

                foreach (Process process in Process.GetProcessesByName(name))
                {
                    try
                    {
                        process.Kill();
                        process.WaitForExit(3000);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteException(ex);
                    }
                    finally
                    {
                        process.Dispose();
                    }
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
