/*
 * Backs the DICOM print dialog. It collects DICOM printers from CommonConfig.PrintInfoList, holds
 * the film layout and copy count, and prints on a background thread. Choosing a printer copies its
 * default rows and columns into FilmRows and FilmColumns, which, like Copies, never go below 1.
 * Print gathers the images through GetPrintInstances and resolves each one to a local file with
 * CDExportManager.GetLocalFile. It then sends them in batches of FilmRows x FilmColumns over one
 * DicomAssociation, stopping at the first missing file or failed film. After IsNotRunning is back
 * to true, PrintCompletedEvent reports success and any error text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using DicomNetwork;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ExportViewModule.ExportManagers;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ExportViewModule.ViewModels
{
    /// <summary>
    /// The DICOM print dialog: prints the study's images, or one of them, on a DICOM printer of
    /// CommonConfig.PrintInfoList with the film layout and copies chosen.
    /// </summary>
    public class DICOMPrintViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Field
        private Study _study = null;
        private bool _isSingleImage = false;
        /// <summary>
        /// -1 unless the instance-number constructor was used.
        /// </summary>
        private int _instanceNumber = -1;
        private List<DicomPrintInformation> _printerList = new List<DicomPrintInformation>();
        private DicomPrintInformation _selectedPrinter = null;
        private int _filmRows = 1;
        private int _filmColumns = 1;
        private int _copies = 1;
        private bool _isNotRunning = true;
        #endregion

        #region Event
        public event DicomJobCompletedEventHandler PrintCompletedEvent;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructor
        /// <summary>
        /// Prints every image of the study (isSingleImage false).
        /// </summary>
        public DICOMPrintViewModel(Study study, bool isSingleImage)
        {
            _study = study;
            _isSingleImage = isSingleImage;
            // Loading the printers also selects the first one, which sets the film layout.
            LoadPrinters();
        }

        /// <summary>
        /// Prints the study's image with this instance number.
        /// </summary>
        public DICOMPrintViewModel(Study study, int instanceNumber)
        {
            _study = study;
            _isSingleImage = true;
            _instanceNumber = instanceNumber;
            LoadPrinters();
        }
        #endregion

        #region Property
        public List<DicomPrintInformation> PrinterList
        {
            get { return _printerList; }
        }

        public DicomPrintInformation SelectedPrinter
        {
            get { return _selectedPrinter; }
            set
            {
                _selectedPrinter = value;
                // A null selection keeps the current layout.
                if (value != null)
                {
                    FilmRows = value.FilmRows;
                    FilmColumns = value.FilmColumns;
                }
                NotifyPropertyChanged("SelectedPrinter");
            }
        }

        public int FilmRows
        {
            get { return _filmRows; }
            set
            {
                // Values below 1 become 1; for example 0 rows is stored as 1, so a film holds at
                // least one image.
                _filmRows = Math.Max(1, value);
                NotifyPropertyChanged("FilmRows");
            }
        }

        public int FilmColumns
        {
            get { return _filmColumns; }
            set
            {
                _filmColumns = Math.Max(1, value);
                NotifyPropertyChanged("FilmColumns");
            }
        }

        public int Copies
        {
            get { return _copies; }
            set
            {
                _copies = Math.Max(1, value);
                NotifyPropertyChanged("Copies");
            }
        }

        public bool IsNotRunning
        {
            get { return _isNotRunning; }
            set
            {
                _isNotRunning = value;
                NotifyPropertyChanged("IsNotRunning");
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// The images this dialog prints.
        /// </summary>
        public List<Instance> GetPrintInstances()
        {
            // In single-image mode, only the first instance whose number equals the requested one
            // is kept; if none matches, the list is empty.
            List<Instance> list = CDExportManager.GetStudyInstances(_study);
            if (!_isSingleImage)
            {
                return list;
            }

            List<Instance> result = new List<Instance>();
            foreach (Instance instance in list)
            {
                if (instance.InstanceNumber == _instanceNumber)
                {
                    result.Add(instance);
                    break;
                }
            }
            return result;
        }

        public void StartPrint()
        {
            try
            {
                // Ignored while a print runs or when no printer was loaded.
                if (!_isNotRunning || _selectedPrinter == null)
                {
                    return;
                }
                IsNotRunning = false;
                Thread thread = new Thread(new ThreadStart(() => Print()));
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                IsNotRunning = true;
            }
        }

        /// <summary>
        /// Prints the images on as many films of FilmRows x FilmColumns as they need.
        /// </summary>
        public bool Print()
        {
            string message = null;

            try
            {
                IsNotRunning = false;
                List<Instance> instances = GetPrintInstances();
                DicomPrintInformation printer = _selectedPrinter;
                // One association serves every film of this job, from the configured local AE
                // title to the printer's AE title, IP and port.
                DicomAssociation association = new DicomAssociation(CommonConfig.Handle.LocalAETitle, printer.TargetAE, printer.TargetIP, printer.TargetPort);
                // The display format names columns first: 3 columns and 2 rows give STANDARD\3,2.
                string displayFormat = string.Format("STANDARD\\{0},{1}", _filmColumns, _filmRows);
                List<string> film = new List<string>();

                // An empty job is reported as a failure, and the loop below then does not run.
                if (instances.Count == 0)
                {
                    message = "Nothing to print.";
                }
                // The loop also ends as soon as a film fails to print, because that sets message.
                for (int i = 0; i < instances.Count && message == null; i++)
                {
                    string file = CDExportManager.GetLocalFile(instances[i]);
                    if (file == null)
                    {
                        message = string.Format("Image not found. - {0}", instances[i].ImageServerFullPath);
                        break;
                    }
                    film.Add(file);

                    // A film is sent when it is full or at the last image. With 2 x 2 and 10
                    // images, the films hold 4, 4 and 2 images.
                    if (film.Count == _filmRows * _filmColumns || i == instances.Count - 1)
                    {
                        if (!association.Print(film, displayFormat, _copies))
                        {
                            message = association.ErrorMessage;
                        }
                        // Cleared even after a failed film, although the loop then ends.
                        film.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                message = ex.Message;
            }
            finally
            {
                // Reset before the event, so the dialog is idle again when it receives the result.
                IsNotRunning = true;
            }

            if (PrintCompletedEvent != null)
            {
                // Success means no message was set. The event runs on the thread that ran Print,
                // which is the worker when StartPrint began it.
                PrintCompletedEvent(message == null, message);
            }
            return message == null;
        }

        public void Dispose()
        {
            PrintCompletedEvent = null;
            _printerList.Clear();
            _study = null;
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Private Method
        private void LoadPrinters()
        {
            try
            {
                if (CommonConfig.Handle.PrintInfoList != null)
                {
                    foreach (PrintInformation info in CommonConfig.Handle.PrintInfoList)
                    {
                        // Only entries flagged as DICOM print and of type DicomPrintInformation
                        // are offered.
                        if (info.IsDicomPrint && info is DicomPrintInformation)
                        {
                            _printerList.Add((DicomPrintInformation)info);
                        }
                    }
                }
                if (_printerList.Count > 0)
                {
                    SelectedPrinter = _printerList[0];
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
