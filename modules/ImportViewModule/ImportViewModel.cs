/*
 * Wraps a DicomImportViewModel for the import screen. It creates that model with the FMX layout
 * set from CommonConfig and relays each study reported by its ImportCompletedEvent through
 * ImporCompletedtEvent. It also forwards FMX layout set changes to it, and on Dispose detaches
 * from it and drops its own subscribers.
 */
using System;

using Ray.Aproject.ConfigModule;
using Ray.Aproject.ImportViewModule.ViewModels;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImportViewModule
{
    #region Delegates
    /// <summary>
    /// Carries the patient and study index of one study that received images; DicomImportViewModel
    /// reuses this type for its own event.
    /// </summary>
    public delegate void ImportCompletedEventHandler(long patientIndex, long studyIndex);
    #endregion

    /// <summary>
    /// The import screen: its DICOM import, whose finished studies it passes on through ImporCompletedtEvent.
    /// </summary>
    public class ImportViewModel : IDisposable
    {
        #region Field
        private DicomImportViewModel _dicomImportViewModel = null;
        #endregion

        #region Event
        public event ImportCompletedEventHandler ImporCompletedtEvent;
        #endregion

        #region Constructor
        public ImportViewModel()
        {
            _dicomImportViewModel = new DicomImportViewModel();
            _dicomImportViewModel.ImportCompletedEvent += new ImportCompletedEventHandler(DicomImportCompleted);
            // Setting the property also recomputes FMXLayout of any listed series; here the list
            // is still empty, so only the mode is stored.
            _dicomImportViewModel.FMXViewMode = CommonConfig.Handle.SelectedFMXViewMode;
        }
        #endregion

        #region Property
        public DicomImportViewModel DicomImportViewModel
        {
            get { return _dicomImportViewModel; }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Names the found intraoral series' FMX layouts from the configured FMX layout set.
        /// </summary>
        public void ResetFMXView(FMXViewMode mode)
        {
            try
            {
                _dicomImportViewModel.FMXViewMode = mode;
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
                if (_dicomImportViewModel != null)
                {
                    // A new delegate for the same target and method compares equal, so this
                    // removes the handler added in the constructor.
                    _dicomImportViewModel.ImportCompletedEvent -= new ImportCompletedEventHandler(DicomImportCompleted);
                    _dicomImportViewModel.Dispose();
                }
                ImporCompletedtEvent = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Runs on whatever thread DicomImportViewModel raises its event, which is the background
        /// job thread when the import was started by StartImport.
        /// </summary>
        private void DicomImportCompleted(long patientIndex, long studyIndex)
        {
            if (ImporCompletedtEvent != null)
            {
                ImporCompletedtEvent(patientIndex, studyIndex);
            }
        }
        #endregion
    }
}
