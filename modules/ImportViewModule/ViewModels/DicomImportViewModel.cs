/*
 * Drives the DICOM import part of the screen. Search scans ImportFolder with a DicomImporter into
 * ImportItems and gives each series an FMX layout name. Import hands the listed series to a new
 * DicomImporter and mirrors its progress in ImportedCount and TotalCount. StartSearch and
 * StartImport run these on a background thread, and IsNotRunning keeps a second job from starting
 * while one runs. Studies that received images are then reported through ImportCompletedEvent,
 * ImportFinishedEvent carries the outcome to the view, and IsEnableImport is derived and notified
 * from both IsNotRunning and ImportItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;

using Ray.Aproject.ConfigModule;
using Ray.Aproject.ImportViewModule.Data;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImportViewModule.ViewModels
{
    #region Delegates
    /// <summary>
    /// errorMessage is the importer's message or the caught exception's message, or null when
    /// neither was set.
    /// </summary>
    public delegate void ImportFinishedEventHandler(bool isSuccess, string errorMessage);
    #endregion

    /// <summary>
    /// The DICOM import part of the import screen: the folder, the series found there, and their import.
    /// </summary>
    public class DicomImportViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Field
        private string _importFolder = string.Empty;
        private ObservableCollection<ImportSeriesItem> _importItems = new ObservableCollection<ImportSeriesItem>();
        private bool _isNotRunning = true;
        private int _importedCount = 0;
        private int _totalCount = 0;
        private int _skippedCount = 0;
        /// <summary>
        /// Used until a value is assigned; ImportViewModel assigns the configured set right after
        /// construction.
        /// </summary>
        private FMXViewMode _fmxViewMode = FMXViewMode.FMXView4;
        #endregion

        #region Event
        /// <summary>
        /// Raised once for every study of the imported series (new or already there), so an open patient reloads it.
        /// </summary>
        public event ImportCompletedEventHandler ImportCompletedEvent;
        /// <summary>
        /// Raised when a search or an import has ended.
        /// </summary>
        public event ImportFinishedEventHandler ImportFinishedEvent;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Property
        public string ImportFolder
        {
            get { return _importFolder; }
            set
            {
                _importFolder = value;
                NotifyPropertyChanged("ImportFolder");
            }
        }

        public ObservableCollection<ImportSeriesItem> ImportItems
        {
            get { return _importItems; }
            set
            {
                _importItems = value;
                NotifyPropertyChanged("ImportItems");
                NotifyPropertyChanged("IsEnableImport");
            }
        }

        public bool IsNotRunning
        {
            get { return _isNotRunning; }
            set
            {
                _isNotRunning = value;
                NotifyPropertyChanged("IsNotRunning");
                NotifyPropertyChanged("IsEnableImport");
            }
        }

        /// <summary>
        /// Has no field of its own, so the setters of IsNotRunning and ImportItems also notify it;
        /// import stays disabled while a job runs or while no series is listed.
        /// </summary>
        public bool IsEnableImport
        {
            get { return _isNotRunning && _importItems.Count > 0; }
        }

        public int ImportedCount
        {
            get { return _importedCount; }
            set
            {
                _importedCount = value;
                NotifyPropertyChanged("ImportedCount");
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

        /// <summary>
        /// Files of the last search that were not DICOM images that can be imported.
        /// </summary>
        public int SkippedCount
        {
            get { return _skippedCount; }
            set
            {
                _skippedCount = value;
                NotifyPropertyChanged("SkippedCount");
            }
        }

        /// <summary>
        /// The configured FMX layout set, by which the series' FMX layouts are named.
        /// </summary>
        public FMXViewMode FMXViewMode
        {
            get { return _fmxViewMode; }
            set
            {
                _fmxViewMode = value;
                // Recomputes every listed series, so switching the set renames the layouts already
                // on screen.
                foreach (ImportSeriesItem item in _importItems)
                {
                    item.FMXLayout = GetFMXLayout(item, value);
                }
                NotifyPropertyChanged("FMXViewMode");
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// The smallest FMX layout of the set that has a slot for every image of an intraoral series
        /// (the FMX view puts each image in the slot of its instance number).
        /// </summary>
        public static string GetFMXLayout(ImportSeriesItem item, FMXViewMode mode)
        {
            // Compared after trimming and upper-casing, so a null modality or one such as " io "
            // is handled; a non-intraoral series gets an empty layout.
            string modality = (item.Modality ?? string.Empty).Trim().ToUpper();
            if (modality != "IO" && modality != "RIO")
            {
                return string.Empty;
            }

            // The layouts of each set with their slot counts.
            FMXMode[] layouts = mode == FMXViewMode.FMXView10
                ? new FMXMode[] { FMXMode.FMX10, FMXMode.FMX12, FMXMode.FMX14, FMXMode.FMX18 }
                : new FMXMode[] { FMXMode.Bitewing4, FMXMode.Bitewing7, FMXMode.FMX12, FMXMode.FMX18 };
            // Slot counts line up with layouts by index, and any mode other than FMXView10 uses
            // the second set. Example: with the second set and MaxInstanceNumber 9, the 4 and 7
            // slots are too few and 12 >= 9 returns "FMX12"; with 18 it returns "FMX18".
            int[] slots = mode == FMXViewMode.FMXView10 ? new int[] { 10, 12, 14, 18 } : new int[] { 4, 7, 12, 18 };
            for (int i = 0; i < layouts.Length; i++)
            {
                if (slots[i] >= item.MaxInstanceNumber)
                {
                    return layouts[i].ToString();
                }
            }
            // No layout of the set has enough slots, e.g. MaxInstanceNumber 20.
            return "-";
        }

        public void StartSearch()
        {
            StartJob(() => Search());
        }

        public void StartImport()
        {
            // Checked on the calling thread, so a click with no listed series or during a running
            // job starts nothing.
            if (IsEnableImport)
            {
                StartJob(() => Import());
            }
        }

        /// <summary>
        /// Lists the series of ImportFolder.
        /// </summary>
        public bool Search()
        {
            bool result = false;
            string message = null;

            try
            {
                IsNotRunning = false;
                DicomImporter importer = new DicomImporter();
                List<ImportSeriesItem> list = importer.Scan(_importFolder);
                foreach (ImportSeriesItem item in list)
                {
                    item.FMXLayout = GetFMXLayout(item, _fmxViewMode);
                }
                ImportItems = new ObservableCollection<ImportSeriesItem>(list);
                SkippedCount = importer.SkippedCount;
                message = importer.ErrorMessage;
                // A scan counts as successful only when the importer left no error message; a
                // successful search raises no ImportFinishedEvent, so only failures are reported.
                result = message == null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                message = ex.Message;
            }
            finally
            {
                IsNotRunning = true;
            }

            if (!result && ImportFinishedEvent != null)
            {
                ImportFinishedEvent(false, message);
            }
            return result;
        }

        /// <summary>
        /// Imports the checked series, then tells which studies received images.
        /// </summary>
        public bool Import()
        {
            bool result = false;
            string message = null;
            // Created outside try so that finally can detach the progress handler and the imported
            // studies can still be read after a failure.
            DicomImporter importer = new DicomImporter();

            try
            {
                IsNotRunning = false;
                ImportedCount = 0;
                importer.ImportProgressEvent += new ImportProgressEventHandler(ImportProgress);

                // Hands over a new list holding the current items rather than the observable
                // collection itself.
                result = importer.Import(new List<ImportSeriesItem>(_importItems));
                message = importer.ErrorMessage;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                message = ex.Message;
            }
            finally
            {
                importer.ImportProgressEvent -= new ImportProgressEventHandler(ImportProgress);
                IsNotRunning = true;
            }

            // Runs whatever the outcome, so studies imported before a failure or exception are
            // still reported, one event per entry of ImportedStudies.
            if (ImportCompletedEvent != null)
            {
                foreach (KeyValuePair<long, long> study in importer.ImportedStudies)
                {
                    ImportCompletedEvent(study.Key, study.Value);
                }
            }
            if (ImportFinishedEvent != null)
            {
                // Unlike Search, Import always raises this, whether it succeeded or not.
                ImportFinishedEvent(result, message);
            }
            return result;
        }

        public void Dispose()
        {
            // Drops all subscribers; a job still running afterwards raises no events.
            ImportCompletedEvent = null;
            ImportFinishedEvent = null;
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
        private void StartJob(Func<bool> job)
        {
            try
            {
                // Both jobs go through here. This check and the flag set below keep it to one
                // search or import at a time, and since the flag is set before the thread starts,
                // a second click arriving meanwhile returns here.
                if (!_isNotRunning)
                {
                    return;
                }
                IsNotRunning = false;
                Thread thread = new Thread(new ThreadStart(() => job()));
                // A background thread does not keep the process alive when the program exits. The
                // job's bool result is discarded; outcomes reach the view through
                // ImportFinishedEvent.
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                // Thread creation failed, so no job will clear the flag; it is reset here.
                IsNotRunning = true;
            }
        }

        private void ImportProgress(int importedCount, int totalCount)
        {
            // Copies the importer's counts into the bound properties, total first.
            TotalCount = totalCount;
            ImportedCount = importedCount;
        }
        #endregion
    }
}
