/*
 * Starts the application: it reads patient details from the command line, loads configuration and
 * string resources, then uses a named mutex to allow a single instance. A second instance sends
 * its patient details to the first instance's window through SendCopyMessage, shows a notice and
 * shuts down. The first instance applies the configured log mode and culture and shows MainWindow,
 * and it keeps the mutex in a field while it runs.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Globalization;
using System.Windows.Ink;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Ray.Aproject.LogModule;
using Ray.Aproject.SmartDent.Views;
using Ray.Aproject.UtilityModule;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ResourceModule;
using Ray.Aproject.SmartDent.ViewModels;
using Ray.Aproject.UtilityModule.Structure;

namespace Ray.Aproject.SmartDent
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a field so the named mutex stays open while this process runs, which lets later
        /// instances find it by name.
        /// </summary>
        private System.Threading.Mutex _mutex;
        private bool _isAlone;

        private void OnStartUp(object sender, StartupEventArgs e)
        {
            try
            {
                LogWriter.SetPrefix("RIOView_");
                LogWriter.SetLogMode(LogWriter.LOG_TYPE.None);

                LogManager.SetLoadApp(false);
        
                LogManager.WriteLog(LogClass.APP, LogSource.RiaView, 33);
                LogWriter.WriteLog(LogWriter.LOG_TYPE.None, String.Format("Start RIOView"));

                //시작시 파라미터 획득
                if (e != null && e.Args != null && e.Args.Length > 1)
                {
                    // Arguments are read only when at least two are given, so a single argument is
                    // ignored and the patient fields stay unset.
                    GarleviaSync.Handle.PatientID = e.Args[0];
                    // Parentheses become spaces and the ends are trimmed, e.g. "Kim (A)" becomes
                    // "Kim  A".
                    GarleviaSync.Handle.PatientName = e.Args[1].Replace('(', ' ').Replace(')', ' ').TrimStart(' ').TrimEnd(' ');
                    // Birth and sex are read only when both are present; a bad date or number
                    // throws and is logged, and the application shuts down.
                    if (e.Args.Length > 3)
                    {
                        // Parsed with the system culture, since English is set only later;
                        // formatting to yyyy-MM-dd and parsing again drops the time of day, e.g.
                        // "1980-01-02 13:00" becomes midnight of that day.
                        GarleviaSync.Handle.PatientBirth = DateTime.Parse(DateTime.Parse(e.Args[2]).ToString("yyyy-MM-dd"));
                        GarleviaSync.Handle.PatientSex = Int32.Parse(e.Args[3]);
                        Console.WriteLine(String.Format("Excute Parameter {0}, {1}, {2}, {3}", e.Args[0], e.Args[1], e.Args[2], e.Args[3]));
                        LogWriter.WriteLog(LogWriter.LOG_TYPE.None, String.Format("Excute Parameter {0}, {1}, {2}, {3}", e.Args[0], e.Args[1], e.Args[2], e.Args[3]));

                    }
                    else
                    {
                        Console.WriteLine(String.Format("Excute Parameter {0}, {1}", e.Args[0], e.Args[1]));
                        LogWriter.WriteLog(LogWriter.LOG_TYPE.None, String.Format("Excute Parameter {0}, {1}", e.Args[0], e.Args[1]));
                    }
                }

                //Config 부분
                CommonConfig.Handle.Load();
                CommonConfig.Handle.LoadPassword();
                AdministratorConfig.Handle.Load();
                CustomConfig.Handle.Load();

                // Needs Language from CommonConfig, so it must follow the config loads above.
                ExcelReader.Handle.ExportTextfile(CommonConfig.Handle.Language);



                // Must load before the duplicate check, whose message boxes look up their text
                // here.
                StringResource.Handle.Load();
                _isAlone = false;
                // createdNew comes back false when another process already created a mutex with
                // this name, and this process then leaves.
                _mutex = new System.Threading.Mutex(true, "AlphaViewer", out _isAlone);
                if (!_isAlone)
                {
                    // Patient details are forwarded only when some were passed; otherwise the user
                    // is only told that another instance is running.
                    if (!string.IsNullOrEmpty(GarleviaSync.Handle.PatientID) || !string.IsNullOrEmpty(GarleviaSync.Handle.PatientName))
                    {
                        // Finds the running instance by its window title; if none is found,
                        // nothing is sent but the notice still shows.
                        IntPtr hWnd = API.FindWindow(null, "RIOView");

                        if (hWnd != IntPtr.Zero)
                        {
                            // Fields are joined with '/', e.g. ID "123", name "Kim A", birth
                            // 1980-01-02 and sex 1 give "123/Kim A/1980-01-02/1".
                            string Data = string.Format("{0}/{1}/{2}/{3}", GarleviaSync.Handle.PatientID, GarleviaSync.Handle.PatientName, GarleviaSync.Handle.PatientBirth.ToString("yyyy-MM-dd"), GarleviaSync.Handle.PatientSex);
                            LogWriter.WriteLog(LogWriter.LOG_TYPE.None, String.Format("SendCopyMessage({0}, \"{1}\")", hWnd, Data));
                            App.SendCopyMessage(hWnd, Data);
                        }

                        UtilMessageBox.ShowDialog(string.Format("\"{0}\" {1}", GarleviaSync.Handle.PatientName, StringResource.Handle.FindResource("Common_Duplication_ArgMsg")), StringResource.Handle.FindResource("Common_Information"), 2.5, false);
                    }
                    else
                    {
                        UtilMessageBox.ShowDialog("Common_Duplication_ErrorMessage", "Common_Information", MessageBoxButton.OK, true);
                    }

                    // Shutdown does not stop this handler, so the return keeps the main window
                    // from being created.
                    DisposeMutex();
                    Application.Current.Shutdown();
                    return;
                }

                // Logging stays at None until this process is known to be the only instance, and
                // then the configured mode takes over.
                LogWriter.SetLogMode(AdministratorConfig.Handle.LogMode);
                AdministratorConfig.Handle.IsScanner = false;
                AdministratorConfig.Handle.IsUpload = !Utility.CheckLocalHost(CommonConfig.Handle.WebServerIP);

                // Sets English for formatting and UI on this thread; all parsing above still used
                // the system culture.
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en");
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");
                CommonConfig.Handle.UserDateString = CommonConfig.Handle.UserDateString;

                InkInputHelper.DisableWPFTabletSupport();
                MainWindow window = new MainWindow();
                this.MainWindow = window;
                window.Show();


            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                // No main window was shown, so nothing would ever end the application.
                Application.Current.Shutdown();
            }
            finally
            {
                LogWriter.WriteLog(LogWriter.LOG_TYPE.None, String.Format("End OnStartUp()"));
            }
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            try
            {
                LogManager.WriteLog(LogClass.APP, LogSource.RiaView, 34);
                LogWriter.SetLogMode(LogWriter.LOG_TYPE.Error);
                LogWriter.WriteLog(LogWriter.LOG_TYPE.None, String.Format("Close RIOView"));
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// 뮤텍스 해제
        /// </summary>
        protected void DisposeMutex()
        {
            try
            {
                if (_mutex != null)
                {
                    _mutex.Dispose();
                    _mutex = null;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Returns false for empty data, a zero handle or any exception, and true otherwise; the
        /// SendMessage result is not examined, so true does not mean the data was handled.
        /// </summary>
        public static bool SendCopyMessage(IntPtr hWnd, string data)
        {
            if (data.Length == 0 || hWnd == IntPtr.Zero)
                return false;


            try
            {
                COPYDATASTRUCT cd = new COPYDATASTRUCT();
                cd.dwData = IntPtr.Zero;
                // Byte count in the system default encoding plus one for a terminating null, e.g.
                // "12/Kim" gives 6 + 1 = 7.
                cd.cbData = System.Text.Encoding.Default.GetBytes(data).Length + 1;
                cd.lpData = data;

                IntPtr lParam = IntPtr.Zero;

                lParam = cd.GetStructBuffer();
                API.SendMessage(hWnd, WMessages.WM_COPYDATA, IntPtr.Zero, lParam);
                // SendMessage waits until the target window has processed the message, so the
                // buffer can be freed once it returns.
                Marshal.FreeHGlobal(lParam);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                return false;
            }

            return true;
        }
    }
}
