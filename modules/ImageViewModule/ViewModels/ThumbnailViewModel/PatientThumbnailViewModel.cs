/*
 * Builds and keeps the thumbnail list of one opened patient. LoadSeries reads the patient's
 * studies, series and images from the database the first time or on reload, and drops studies
 * whose worklist entry is marked rejected. It then rebuilds the list newest first, with one
 * thumbnail per series or per image depending on the configured thumbnail type, restores the
 * earlier choice and loads every picture. The CurrentThumbnail setter moves the selection flag
 * from the old item to the new one; CurrentIndex, IsEnableOlder and IsEnableNewer derive from the
 * item's place in the list, and NewerSeries and OlderSeries use them to step through it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule;

namespace Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel
{
    /// <summary>
    /// An opened patient in the thumbnail panel: the thumbnails of its series, or of its images
    /// when CommonConfig.ThumbnailType is INSTANCE, newest first, and the chosen one.
    /// </summary>
    public class PatientThumbnailViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Fields
        protected Patient _targetPatient;
        /// <summary>
        /// Rebuilt by each LoadSeries; its items refer to the patient's own series and image
        /// objects.
        /// </summary>
        protected ObservableCollection<DicomThumbnailItemViewModel> _targetImages = new ObservableCollection<DicomThumbnailItemViewModel>();
        protected DicomThumbnailItemViewModel _currentThumbnail;
        /// <summary>
        /// Set once the database has been read, so later LoadSeries calls without isReload only
        /// rebuild the list.
        /// </summary>
        protected bool _isLoaded;
        #endregion

        public PatientThumbnailViewModel(Patient patient)
        {
            _targetPatient = patient;
        }

        #region Properties
        public Patient TargetPatient
        {
            get { return _targetPatient; }
        }

        public string DisplayName
        {
            get { return _targetPatient == null ? string.Empty : _targetPatient.DisplayName + " (" + _targetPatient.PatientID + ")"; }
        }

        public ObservableCollection<DicomThumbnailItemViewModel> TargetImages
        {
            get { return _targetImages; }
        }

        /// <summary>
        /// The chosen thumbnail (null when the patient has no images).
        /// </summary>
        public DicomThumbnailItemViewModel CurrentThumbnail
        {
            get { return _currentThumbnail; }
            set
            {
                // The old item is unselected first so the flag moves to the new one; null clears
                // the choice. CurrentIndex is announced too, since it depends on the choice.
                if (_currentThumbnail != null)
                {
                    _currentThumbnail.IsSelected = false;
                }
                _currentThumbnail = value;
                if (value != null)
                {
                    value.IsSelected = true;
                }
                NotifyPropertyChanged("CurrentThumbnail");
                NotifyPropertyChanged("CurrentIndex");
            }
        }

        public int CurrentIndex
        {
            // Returns -1 when nothing is chosen or the chosen item is no longer in the list.
            get { return _targetImages.IndexOf(_currentThumbnail); }
        }

        /// <summary>
        /// Whether an older thumbnail follows the chosen one.
        /// </summary>
        public bool IsEnableOlder
        {
            // Index 0 is the newest thumbnail, so older ones have higher indexes: with 3 items and
            // index 1 chosen, index 2 remains as an older one.
            get { return CurrentIndex >= 0 && CurrentIndex < _targetImages.Count - 1; }
        }

        public bool IsEnableNewer
        {
            get { return CurrentIndex > 0; }
        }

        /// <summary>
        /// The AE title acquisitions of this patient are stored under.
        /// </summary>
        public string ExecuteAETitle
        {
            get { return CommonConfig.Handle.LocalAETitle; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the patient's studies, series and images from the database (when isReload or
        /// nothing is loaded yet) and makes the thumbnails. The chosen thumbnail stays when it is
        /// still there and not isSelectLast; otherwise the newest (the first) is chosen.
        /// </summary>
        public void LoadSeries(bool isReload, bool isSelectLast)
        {
            try
            {
                if (_targetPatient == null)
                {
                    return;
                }
                if (isReload || !_isLoaded)
                {
                    _isLoaded = true;
                    Patient patient = _targetPatient;
                    AdaptorDataFactory.SearchPatientInformation(ref patient, -1);
                    // The studies are copied with ToList so rejected ones can be removed from the
                    // patient while the loop runs.
                    foreach (Study item in patient.ToList())
                    {
                        // A study whose worklist entry was rejected (the viewer's reject) is not shown.
                        bool isRejected = false;
                        DataConnector.Handle.SearchMWLRejectInfo(item.StudyIndex, ref isRejected);
                        if (isRejected)
                        {
                            patient.Remove(item);
                            continue;
                        }
                        Study study = item;
                        AdaptorDataFactory.SearchStudyInformationForStandAlone(ref study);
                        // Each series of the study is searched in turn to fill in its details.
                        foreach (Series entry in study.ToList())
                        {
                            Series series = entry;
                            AdaptorDataFactory.SearchSeriesInformation(ref series);
                        }
                    }
                }

                // The chosen series and image are noted before the list is cleared, so the choice
                // can be found again among the new items by ID.
                Series selectedSeries = _currentThumbnail != null ? _currentThumbnail.TargetSeries : null;
                Instance selectedInstance = _currentThumbnail != null ? _currentThumbnail.TargetInstance : null;
                _targetImages.Clear();
                bool isInstance = CommonConfig.Handle.ThumbnailType == ThumbnailType.INSTANCE;
                // Series with no images are left out. The rest are sorted by study date, then
                // series date, then series ID, each newest or highest first; a series without a
                // study sorts last on study date.
                IEnumerable<Series> allSeries = _targetPatient.SelectMany(s => s)
                    .Where(s => s.Count > 0)
                    .OrderByDescending(s => s.Parent != null ? s.Parent.StudyDate : DateTime.MinValue)
                    .ThenByDescending(s => s.SeriesDate)
                    .ThenByDescending(s => s.SeriesID);
                foreach (Series series in allSeries)
                {
                    if (isInstance)
                    {
                        foreach (Instance instance in series)
                        {
                            _targetImages.Add(new DicomThumbnailItemViewModel(series, instance));
                        }
                    }
                    else
                    {
                        _targetImages.Add(new DicomThumbnailItemViewModel(series, null));
                    }
                }
                // Matching is by series ID and, when both sides have an image, by image ID, so a
                // choice survives a switch between series and image thumbnails. isSelectLast makes
                // every item fail the match, so the first (newest) item is chosen.
                DicomThumbnailItemViewModel current = _targetImages.FirstOrDefault(t => !isSelectLast && selectedSeries != null
                    && t.TargetSeries.SeriesID == selectedSeries.SeriesID
                    && (selectedInstance == null || t.TargetInstance == null || t.TargetInstance.InstanceID == selectedInstance.InstanceID));
                CurrentThumbnail = current ?? _targetImages.FirstOrDefault();
                // Pictures are loaded one after another on this thread, after the choice is set.
                foreach (DicomThumbnailItemViewModel item in _targetImages)
                {
                    item.LoadThumbnail();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Chooses the next newer thumbnail.
        /// </summary>
        public void NewerSeries()
        {
            if (IsEnableNewer)
            {
                // Newer means one step toward the front of the list.
                CurrentThumbnail = _targetImages[CurrentIndex - 1];
            }
        }

        /// <summary>
        /// Chooses the next older thumbnail.
        /// </summary>
        public void OlderSeries()
        {
            if (IsEnableOlder)
            {
                CurrentThumbnail = _targetImages[CurrentIndex + 1];
            }
        }

        /// <summary>
        /// The thumbnail of a series (and image, for image thumbnails), or null.
        /// </summary>
        public DicomThumbnailItemViewModel FindThumbnail(Series series, Instance instance)
        {
            if (series == null)
            {
                return null;
            }
            // A series thumbnail or a null image matches any image of the series, so an image view
            // finds its series thumbnail and the other way round.
            return _targetImages.FirstOrDefault(t => t.TargetSeries.SeriesID == series.SeriesID
                && (t.TargetInstance == null || instance == null || t.TargetInstance.InstanceID == instance.InstanceID));
        }

        public void RefreshPatientName()
        {
            NotifyPropertyChanged("DisplayName");
        }
        #endregion

        #region INotifyPropertyChanged, IDisposable
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Each item's picture is dropped and all handlers are cleared, so nothing hears from this
        /// patient any more.
        /// </summary>
        public void Dispose()
        {
            foreach (DicomThumbnailItemViewModel item in _targetImages)
            {
                item.Dispose();
            }
            _targetImages.Clear();
            _currentThumbnail = null;
            PropertyChanged = null;
        }
        #endregion
    }
}
