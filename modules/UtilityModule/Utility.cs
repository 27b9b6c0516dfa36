using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;

using Ray.Aproject.LogModule;

namespace Ray.Aproject.UtilityModule
{
    /// <summary>
    /// Helpers of the main window: where the server is, how full a drive is, the monitor and
    /// screen coordinates, and the on-screen keyboard.
    /// </summary>
    public static class Utility
    {
        #region Enum
        /// <summary>
        /// Levels of a drive's free space, from plenty (NONE) to full (ERROR_FATAL); the main window
        /// takes the higher of two levels.
        /// </summary>
        public enum HDD_CAPACITY_ERROR_TYPE
        {
            NONE = 0,
            NORMAL_BUT_CANCREATE,
            ERROR_WARN,
            ERROR_ACCESS_DENIED,
            ERROR_FATAL
        }
        #endregion

        #region Field
        /// <summary>
        /// Free space, in percent of the drive, under which each level starts; the same numbers
        /// the main window shows for the levels (CHECKSTART, ORANGELEVEL, REDLEVEL).
        /// </summary>
        private const double CHECK_PERCENT = 40;
        private const double WARN_PERCENT = 30;
        private const double FATAL_PERCENT = 10;

        private static string _virtualKeyboardPath = "osk.exe";
        private static string _currentPatientPotrait = string.Empty;
        #endregion

        #region Property
        /// <summary>
        /// The on-screen keyboard program that CallScreenKeyboard starts.
        /// </summary>
        public static string VirtualKeyboardPath
        {
            get
            {
                return _virtualKeyboardPath;
            }
            set
            {
                _virtualKeyboardPath = value;
            }
        }

        /// <summary>
        /// Path (or pack URI) of the current patient's portrait, handed to the capture program.
        /// </summary>
        public static string CurrentPatientPotrait
        {
            get
            {
                return _currentPatientPotrait;
            }
            set
            {
                _currentPatientPotrait = value;
            }
        }
        #endregion

        #region Host
        /// <summary>
        /// Whether the host (name or address) is this machine: a loopback name or address, this
        /// machine's name, or one of its own addresses.
        /// </summary>
        public static bool CheckLocalHost(string host)
        {
            try
            {
                if (string.IsNullOrEmpty(host))
                {
                    return false;
                }

                string name = host.Trim();

                if (string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(name, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                IPAddress address;
                if (IPAddress.TryParse(name.Trim('[', ']'), out address) == false)
                {
                    return false;
                }

                if (IPAddress.IsLoopback(address))
                {
                    return true;
                }

                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (unicast.Address.Equals(address))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

            return false;
        }
        #endregion

        #region Capacity
        /// <summary>
        /// The level of free space of a drive ("c") or of the drive that holds a folder or file;
        /// ERROR_ACCESS_DENIED when it can't be read.
        /// </summary>
        public static HDD_CAPACITY_ERROR_TYPE ValidDriveCapacity(string driveName)
        {
            try
            {
                if (string.IsNullOrEmpty(driveName))
                {
                    return HDD_CAPACITY_ERROR_TYPE.ERROR_ACCESS_DENIED;
                }

                string root = (driveName.Length == 1) ? driveName + ":" + Path.DirectorySeparatorChar : Path.GetPathRoot(Path.GetFullPath(driveName));
                DriveInfo drive = new DriveInfo(root);

                if (drive.IsReady == false)
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("ValidDriveCapacity: drive not ready - {0}", root));
                    return HDD_CAPACITY_ERROR_TYPE.ERROR_ACCESS_DENIED;
                }

                return GetCapacityLevel(drive.AvailableFreeSpace, drive.TotalSize);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

            return HDD_CAPACITY_ERROR_TYPE.ERROR_ACCESS_DENIED;
        }

        /// <summary>
        /// The level for the free and total bytes of a drive: under 10% free is fatal, under 30%
        /// a warning, under 40% still usable but watched; a drive of no size can't be read.
        /// </summary>
        public static HDD_CAPACITY_ERROR_TYPE GetCapacityLevel(long freeBytes, long totalBytes)
        {
            if (totalBytes <= 0 || freeBytes < 0)
            {
                return HDD_CAPACITY_ERROR_TYPE.ERROR_ACCESS_DENIED;
            }

            double freePercent = (double)freeBytes * 100.0 / (double)totalBytes;

            if (freePercent < FATAL_PERCENT)
            {
                return HDD_CAPACITY_ERROR_TYPE.ERROR_FATAL;
            }
            if (freePercent < WARN_PERCENT)
            {
                return HDD_CAPACITY_ERROR_TYPE.ERROR_WARN;
            }
            if (freePercent < CHECK_PERCENT)
            {
                return HDD_CAPACITY_ERROR_TYPE.NORMAL_BUT_CANCREATE;
            }

            return HDD_CAPACITY_ERROR_TYPE.NONE;
        }
        #endregion

        #region Screen
        /// <summary>
        /// The working area (screen pixels) of the monitor that holds most of the rectangle given.
        /// </summary>
        public static void GetMonitorWorkingArea(System.Drawing.Point location, System.Drawing.Size size, out System.Drawing.Point workAreaLocation, out System.Drawing.Size workAreaSize)
        {
            workAreaLocation = location;
            workAreaSize = size;

            try
            {
                System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.FromRectangle(new System.Drawing.Rectangle(location, size)).WorkingArea;

                workAreaLocation = workingArea.Location;
                workAreaSize = workingArea.Size;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// The screen position of a point of the element, in device-independent units, the units
        /// of a window's Left and Top.
        /// </summary>
        public static Point PointToScreen(Visual visual, Point point)
        {
            try
            {
                Point screenPoint = visual.PointToScreen(point);
                PresentationSource source = PresentationSource.FromVisual(visual);

                if (source != null && source.CompositionTarget != null)
                {
                    screenPoint = source.CompositionTarget.TransformFromDevice.Transform(screenPoint);
                }

                return screenPoint;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

            return point;
        }
        #endregion

        #region Screen Keyboard
        /// <summary>
        /// Starts the on-screen keyboard unless it is already running.
        /// </summary>
        public static void CallScreenKeyboard()
        {
            try
            {
                if (string.IsNullOrEmpty(_virtualKeyboardPath))
                {
                    return;
                }

                Process[] running = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_virtualKeyboardPath));
                if (running.Length > 0)
                {
                    return;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(_virtualKeyboardPath);
                startInfo.UseShellExecute = true;
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Ends the on-screen keyboard that CallScreenKeyboard started.
        /// </summary>
        public static void KillScreenKeyboard()
        {
            try
            {
                ConsoleCaller.ConsoleProgramKill(_virtualKeyboardPath);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion
    }
}
