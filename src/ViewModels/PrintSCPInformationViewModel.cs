/*
 * Backs the dialog that adds or edits a DICOM print target. The constructor copies an existing
 * entry's AE title, IP, port and bit depth into editable fields, and the window hands itself over
 * on load. OK validates the fields and either creates a new DicomPrintInformation or writes them
 * back into the given one, then closes that window. Callers read CurrentPrintSCP afterwards; in
 * add mode it stays null unless OK succeeded.
 */
using System;
using System.Windows;

using Ray.Aproject.ConfigModule;
using Ray.Aproject.ResourceModule;
using Ray.Aproject.LogModule;
using Ray.Aproject.UtilityModule;

namespace Ray.Aproject.SmartDent.ViewModels
{
    public class PrintSCPInformationViewModel
    {
        private DicomPrintInformation _currentPrintSCP = null;
        private string _aeTitle = null;
        private string _ip = null;
        private int _port = 0;
        /// <summary>
        /// Default bit depth for a new entry; the constructor replaces it with an edited entry's
        /// own value.
        /// </summary>
        private int _bitStored = 8;

        private Window _window = null;

        public DicomPrintInformation CurrentPrintSCP
        {
            get { return _currentPrintSCP; }
        }

        public string WindowTitle
        {
            // A null entry means add mode; after a successful OK in add mode the entry exists, so
            // the title would then read as Modify.
            get { return StringResource.Handle.FindResource(_currentPrintSCP == null ? "Common_New" : "Common_Modify"); }
        }

        public string AETitle
        {
            get { return _aeTitle; }
            set { _aeTitle = value; }
        }

        public string IP
        {
            get { return _ip; }
            set { _ip = value; }
        }

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public int BitStored
        {
            get { return _bitStored; }
            set { _bitStored = value; }
        }

        public PrintSCPInformationViewModel(DicomPrintInformation scp = null)
        {
            _currentPrintSCP = scp;

            if (scp != null)
            {
                _aeTitle = scp.TargetAE;
                _ip = scp.TargetIP;
                _port = scp.TargetPort;
                _bitStored = scp.BitStored;
            }
        }

        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Kept so that OK can close the window; a sender that is not a Window leaves it
                // null.
                _window = sender as Window;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void OK()
        {
            try
            {
                // Only AE title and IP are required; the port is not checked, so 0 is accepted.
                if (string.IsNullOrEmpty(_aeTitle))
                {
                    UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("Config_PrintSCP_AETitle_Check"), StringResource.Handle.FindResource("Common_Warning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (string.IsNullOrEmpty(_ip))
                {
                    UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("Config_PrintSCP_IP_Check"), StringResource.Handle.FindResource("Common_Warning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (_currentPrintSCP == null)
                {
                    _currentPrintSCP = new DicomPrintInformation(_aeTitle, _ip, _port, _bitStored, 3, 3, true);
                }
                else
                {
                    // Edits go straight into the caller's object, so no replacement needs to be
                    // handed back.
                    _currentPrintSCP.TargetAE = _aeTitle;
                    _currentPrintSCP.TargetIP = _ip;
                    _currentPrintSCP.TargetPort = _port;
                    _currentPrintSCP.BitStored = _bitStored;
                }

                // Relies on Window_Loaded having run; otherwise the null window throws and the
                // error is only logged.
                _window.Close();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
    }
}
