/*
 * Holds the series chosen for export and copies their files on a background thread, either to the
 * CD burning staging folder or to a chosen folder. AddSeries, RemoveSeries and RemoveAll edit an
 * ExportSeriesCollection, whose Contains matches by SeriesID; the remove methods then announce the
 * derived enable flags. StartExport creates the CDExportManager before starting the worker so that
 * CancelMethod can reach it at once, and Export feeds the manager's progress into ExportedCount
 * and TotalCount. When Export ends, it clears the manager reference and sets IsNotRunning back to
 * true before ExportCompletedEvent reports the result and error text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;

using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ExportViewModule.ExportManagers;
using Ray.Aproject.LogModule;
using Ray.Aproject.UtilityModule;

namespace Ray.Aproject.ExportViewModule.ViewModels
{
    #region Delegates
    /// <summary>
    /// Raised once per export. errorMessage is the manager's error text or an exception message,
    /// and it may be null.
    /// </summary>
    public delegate void ExportCompletedEventHandler(ExportResult result, string errorMessage);
    #endregion

    /// <summary>
    /// The series waiting for export. It holds copies of the series the thumbnails show, so a
    /// series counts as listed when one with the same SeriesID is.
    /// </summary>
    public class ExportSeriesCollection : ObservableCollection<Series>
    {
        /// <summary>
        /// Hides the base Contains, so it applies only when called through this type. A series with
        /// SeriesID 5 counts as listed when any item has SeriesID 5, even if it is a different
        /// object; a series with a negative SeriesID matches only the same object.
        /// </summary>
        public new bool Contains(Series series)
        {
            if (series == null)
            {
                return false;
            }
            foreach (Series item in this)
            {
                if (ReferenceEquals(item, series) || (series.SeriesID >= 0 && item.SeriesID == series.SeriesID))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The CD export screen: the series to export, and their copy to a folder or to the CD
    /// burner's staging folder.
    /// </summary>
    public class CDExportViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Delegates
        public delegate void ExportMenuButtonEnableEventHandler(bool isEnabled);
        #endregion

        #region Field
        private ExportSeriesCollection _exportSeriesList = new ExportSeriesCollection();
        /// <summary>
        /// Set only between StartExport (or Export) and the end of Export; CancelMethod reads it to
        /// reach the running export.
        /// </summary>
        private CDExportManager _exportManager = null;
        private bool _isCD = false;
        private bool _isNotRunning = true;
        private string _exportPath = string.Empty;
        private int _exportedCount = 0;
        private int _totalCount = 0;
        #endregion

        #region Event
        public event ExportMenuButtonEnableEventHandler ExportMenuButtonEnableEvent;
        public event ExportCompletedEventHandler ExportCompletedEvent;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Property
        public ExportSeriesCollection ExportSeriesList
        {
            get { return _exportSeriesList; }
        }

        /// <summary>
        /// True when the files go to the CD burner's staging folder instead of ExportPath.
        /// </summary>
        public bool IsCD
        {
            get { return _isCD; }
            set { _isCD = value; }
        }

        public string ExportPath
        {
            get { return _exportPath; }
            set
            {
                _exportPath = value;
                NotifyPropertyChanged("ExportPath");
            }
        }

        /// <summary>
        /// Setting this also announces IsEnableRemoveAll and IsEnableExport, since both are
        /// computed from it.
        /// </summary>
        public bool IsNotRunning
        {
            get { return _isNotRunning; }
            set
            {
                _isNotRunning = value;
                NotifyPropertyChanged("IsNotRunning");
                NotifyPropertyChanged("IsEnableRemoveAll");
                NotifyPropertyChanged("IsEnableExport");
            }
        }

        /// <summary>
        /// True when every listed series is a panoramic or cephalometric (2D extraoral) one.
        /// </summary>
        public bool IsPanoCephOnly
        {
            get
            {
                // An empty list does not count as pano/ceph only.
                if (_exportSeriesList.Count == 0)
                {
                    return false;
                }
                foreach (Series series in _exportSeriesList)
                {
                    // The modality is trimmed and upper-cased first, so " px" counts as PX; a null
                    // modality becomes empty and fails the check.
                    string modality = (series.Modality ?? string.Empty).Trim().ToUpper();
                    if (modality != "PX" && modality != "CR" && modality != "DX")
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool IsEnableRemoveAll
        {
            get { return _isNotRunning && _exportSeriesList.Count > 0; }
        }

        public bool IsEnableExport
        {
            // Export also needs a valid server connection. ServerConnectionManager.Handle.IsValid
            // is read each time a binding asks, and this class raises no change notice for it.
            get { return _isNotRunning && _exportSeriesList.Count > 0 && ServerConnectionManager.Handle.IsValid; }
        }

        public int ExportedCount
        {
            get { return _exportedCount; }
            set
            {
                _exportedCount = value;
                NotifyPropertyChanged("ExportedCount");
            }
        }

        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                NotifyPropertyChanged("TotalCount");
            }
        }
        #endregion

        #region Public Method
        public void AddSeries(Series series)
        {
            try
            {
                // A series already listed, by reference or by SeriesID, is ignored; this uses the
                // collection's own Contains.
                if (series != null && !_exportSeriesList.Contains(series))
                {
                    _exportSeriesList.Add(series);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void RemoveSeries(Series series)
        {
            try
            {
                // The list cannot be edited while an export runs (IsNotRunning false).
                if (_isNotRunning && series != null)
                {
                    _exportSeriesList.Remove(series);
                    ListChanged();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void RemoveAll()
        {
            try
            {
                if (_isNotRunning)
                {
                    _exportSeriesList.Clear();
                    ListChanged();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Starts the export on a worker thread; ExportCompletedEvent tells how it ended.
        /// </summary>
        public void StartExport()
        {
            try
            {
                // IsEnableExport covers a running export, an empty list and a missing server
                // connection, so a second click during an export does nothing.
                if (!IsEnableExport)
                {
                    return;
                }
                // Made here, so a cancel right after the click reaches the export.
                _exportManager = new CDExportManager();
                IsNotRunning = false;
                // A background thread, so an unfinished export does not keep the process alive at
                // exit.
                Thread thread = new Thread(new ThreadStart(() => Export()));
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                // If the thread cannot start, the screen goes back to the idle state.
                IsNotRunning = true;
            }
        }

        /// <summary>
        /// Copies the listed series' files to the CD staging folder (IsCD) or to ExportPath.
        /// </summary>
        public ExportResult Export()
        {
            // Stays Failed if the manager throws, so the event then reports failure with the
            // exception message.
            ExportResult result = ExportResult.Failed;
            string message = null;
            // When called through StartExport, this uses the manager made there so that an early
            // cancel applies; a direct call makes its own manager.
            CDExportManager manager = _exportManager ?? new CDExportManager();

            try
            {
                _exportManager = manager;
                IsNotRunning = false;

                // With IsCD, the target is the user's CD burning staging folder from Windows and
                // ExportPath is ignored.
                string target = _isCD ? Environment.GetFolderPath(Environment.SpecialFolder.CDBurning) : _exportPath;
                // The export runs on a snapshot, so list edits made in the meantime do not reach
                // the manager.
                List<Series> list = new List<Series>(_exportSeriesList);

                // Progress arrives through ExportProgress on whatever thread the manager raises
                // it; finally unhooks it whatever the outcome.
                manager.ExportProgressEvent += new ExportProgressEventHandler(ExportProgress);
                ExportedCount = 0;

                result = manager.Export(list, target);
                message = manager.ErrorMessage;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                message = ex.Message;
            }
            finally
            {
                manager.ExportProgressEvent -= new ExportProgressEventHandler(ExportProgress);
                // Once the field is cleared, a later cancel does nothing.
                _exportManager = null;
                IsNotRunning = true;
            }

            // Raised after IsNotRunning is true again, on the thread that ran Export (the worker
            // thread when StartExport began it).
            if (ExportCompletedEvent != null)
            {
                ExportCompletedEvent(result, message);
            }
            return result;
        }

        /// <summary>
        /// Cancels the running export before its next file.
        /// </summary>
        public void CancelMethod()
        {
            try
            {
                // Copied to a local because Export can clear the field on the worker thread
                // between the check and the call.
                CDExportManager manager = _exportManager;
                if (manager != null)
                {
                    manager.Cancel();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Shows the patient's new name on its listed series; with null every listed name is shown
        /// again (after the name display setting changed).
        /// </summary>
        public void RefreshPatientName(Patient patient)
        {
            try
            {
                foreach (Series series in _exportSeriesList)
                {
                    // The Patient shown for a series is its Parent's Parent; a series missing
                    // either level is skipped.
                    Patient listed = (series.Parent != null) ? series.Parent.Parent : null;
                    if (listed == null)
                    {
                        continue;
                    }

                    if (patient == null)
                    {
                        listed.RefreshPatientName();
                    }
                    else if (listed.PatientIndex == patient.PatientIndex && !ReferenceEquals(listed, patient))
                    {
                        listed.PatientName = patient.PatientName;
                        listed.PatientID = patient.PatientID;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void Dispose()
        {
            try
            {
                // A running export is asked to cancel, but its worker thread is not waited for.
                CancelMethod();
                _exportSeriesList.Clear();
                ExportMenuButtonEnableEvent = null;
                ExportCompletedEvent = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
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
        private void ExportProgress(int exportedCount, int totalCount)
        {
            // TotalCount is set first, so when ExportedCount's notice arrives the total it is
            // shown against is already current.
            TotalCount = totalCount;
            ExportedCount = exportedCount;
        }

        private void ListChanged()
        {
            NotifyPropertyChanged("IsPanoCephOnly");
            NotifyPropertyChanged("IsEnableRemoveAll");
            NotifyPropertyChanged("IsEnableExport");

            // Only an emptied list tells the export menu button to disable; nothing here enables
            // it again.
            if (_exportSeriesList.Count == 0 && ExportMenuButtonEnableEvent != null)
            {
                ExportMenuButtonEnableEvent(false);
            }
        }
        #endregion
    }
}
