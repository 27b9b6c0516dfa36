/*
 * Coordinates the thumbnail panel across patients: it keeps the opened patient view models, tracks
 * the current one and turns panel actions into events for the host window. Opening, closing and
 * selecting patients go through SetCurrentPatient, which raises PatientSelectionChanged only on a
 * real change but reports older and newer availability on every call. A handler on each patient's
 * PropertyChanged does the same when the current patient's thumbnail changes. Patients are matched
 * by reference or by patient index, so a newly read Patient object finds its opened view model.
 * Menu commands give the handlers a new thumbnail object for the same series and image, not the
 * panel's own item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel
{
    #region Delegates
    /// <summary>
    /// isEnableBefore receives whether an older thumbnail exists and isEnableNext whether a newer
    /// one does, in that order, from RaiseSeriesSelectionChanged.
    /// </summary>
    public delegate void SeriesSelectionChangedEventHandler(bool isEnableBefore, bool isEnableNext);
    public delegate void ClosePatientEventHandler(PatientThumbnailViewModel patientViewModel);
    public delegate void ExportEventHandler(DicomThumbnailItemViewModel viewmodel);
    public delegate void RejectEventHandler(DicomThumbnailItemViewModel viewmodel);
    public delegate void RejectImageViewEventHandler(List<Instance> instancelist, DicomThumbnailItemViewModel viewmodel);
    public delegate void LoadCompletedEventHandler(PatientThumbnailViewModel patientViewModel);
    /// <summary>
    /// Raised with the target view index and the series and image to open; the image is null for a
    /// series thumbnail.
    /// </summary>
    public delegate void ViewOpendEventHandler(int index, Series series, Instance instance);
    public delegate void ViewMenuItemOpenedEventHandler(bool isVisibility);
    public delegate void RefreshCompletedEventHandler();
    #endregion

    /// <summary>
    /// The thumbnail panel: the opened patients and the chosen one (CurrentPatient). Its menu
    /// and double clicks raise the events the main window handles.
    /// </summary>
    public class PatientsThumbnailViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// editType is chosen in MenuCommand from the series modality.
        /// </summary>
        public delegate void FMXEditEventHandler(Series series, EDITDICOMFILETYPE editType);

        #region Events
        public event PatientSelectionChangedHandler PatientSelectionChanged;
        public event SeriesSelectionChangedEventHandler SeriesSelectionChanged;
        public event ClosePatientEventHandler ClosePatientEvent;
        public event ExportEventHandler ExportThumbnailEvent;
        public event ExportEventHandler SendThumbnailEvent;
        public event ExportEventHandler PrintThumbnailEvent;
        public event RejectEventHandler RejectThumbnailEvent;
        public event RejectImageViewEventHandler RejectImageViewEvent;
        public event LoadCompletedEventHandler PatientLoadCompleted;
        public event ViewOpendEventHandler ViewOpendEvent;
        public event ViewMenuItemOpenedEventHandler ViewMenuItemOpenedEvent;
        public event RefreshCompletedEventHandler RefreshCompleted;
        public event FMXEditEventHandler FMXEditCall;
        #endregion

        #region Fields
        protected ObservableCollection<PatientThumbnailViewModel> _patients = new ObservableCollection<PatientThumbnailViewModel>();
        protected PatientThumbnailViewModel _currentPatient;
        protected int _windowCount = 1;
        #endregion

        #region Properties
        /// <summary>
        /// The opened patients in the order they were opened.
        /// </summary>
        public ObservableCollection<PatientThumbnailViewModel> Patients
        {
            get { return _patients; }
        }

        public Dictionary<PatientThumbnailViewModel, Patient> TargetPatients
        {
            // A new dictionary is built on every read, keyed by view model, so changes to the
            // returned dictionary do not reach the panel.
            get { return _patients.ToDictionary(p => p, p => p.TargetPatient); }
        }

        public PatientThumbnailViewModel CurrentPatient
        {
            get { return _currentPatient; }
        }

        public int PatientsCount
        {
            get { return _patients.Count; }
        }

        /// <summary>
        /// How many views the multi view shows (the thumbnail menu offers those).
        /// </summary>
        public int WindowCount
        {
            get { return _windowCount; }
        }
        #endregion

        #region Patients
        /// <summary>
        /// Opens a patient (loaded from the database) and makes it the current one.
        /// isAcquisition chooses its newest thumbnail, for the images about to be acquired.
        /// </summary>
        public void InsertPatient(Patient patient, bool isAcquisition)
        {
            try
            {
                if (patient == null)
                {
                    return;
                }
                // A patient that is already open is reused, so opening it again only makes it
                // current and raises PatientLoadCompleted once more.
                PatientThumbnailViewModel viewModel = GetPatient(patient);
                if (viewModel == null)
                {
                    viewModel = new PatientThumbnailViewModel(patient);
                    // Subscribing lets thumbnail choices in this patient reach
                    // SeriesSelectionChanged whenever it is the current one.
                    viewModel.PropertyChanged += OnPatientPropertyChanged;
                    viewModel.LoadSeries(false, isAcquisition);
                    // The patient joins the list only after its thumbnails have been built.
                    _patients.Add(viewModel);
                    NotifyPropertyChanged("PatientsCount");
                }
                SetCurrentPatient(viewModel);
                if (PatientLoadCompleted != null)
                {
                    PatientLoadCompleted(viewModel);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// The opened patient with the same patient index, or null.
        /// </summary>
        public PatientThumbnailViewModel GetPatient(Patient patient)
        {
            if (patient == null)
            {
                return null;
            }
            // Reference equality catches the same object; the index comparison catches another
            // object read for the same patient.
            return _patients.FirstOrDefault(p => p.TargetPatient == patient || p.TargetPatient.PatientIndex == patient.PatientIndex);
        }

        /// <summary>
        /// Closes a patient; the main window gets it through ClosePatientEvent (and disposes it).
        /// </summary>
        public void ClosePatient(Patient patient)
        {
            try
            {
                PatientThumbnailViewModel viewModel = GetPatient(patient);
                if (viewModel == null)
                {
                    return;
                }
                // The position is taken before removal, so the patient that moves into it, or the
                // new last one, becomes current: closing index 2 of 3 makes the new index 1
                // current, and closing index 0 makes the former second patient current.
                int index = _patients.IndexOf(viewModel);
                // Unsubscribed first so the closed patient no longer drives the older/newer
                // buttons.
                viewModel.PropertyChanged -= OnPatientPropertyChanged;
                _patients.Remove(viewModel);
                NotifyPropertyChanged("PatientsCount");
                if (_currentPatient == viewModel)
                {
                    SetCurrentPatient(_patients.Count == 0 ? null : _patients[Math.Min(index, _patients.Count - 1)]);
                }
                // Fires after the new current patient has been set; the handler receives the
                // removed view model.
                if (ClosePatientEvent != null)
                {
                    ClosePatientEvent(viewModel);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void CloseAllPatient()
        {
            // A copy is walked because ClosePatient removes items from the collection.
            foreach (PatientThumbnailViewModel viewModel in _patients.ToList())
            {
                ClosePatient(viewModel.TargetPatient);
            }
        }

        /// <summary>
        /// Takes the edited patient's details into the opened one.
        /// </summary>
        public void ModifyPatient(Patient patient)
        {
            try
            {
                PatientThumbnailViewModel viewModel = GetPatient(patient);
                // When the edited object is a different object from the opened one, its ID, name,
                // sex and birth date are copied over; when it is the same object nothing needs
                // copying. In both cases the display name is announced again.
                if (viewModel != null && viewModel.TargetPatient != patient)
                {
                    viewModel.TargetPatient.PatientID = patient.PatientID;
                    viewModel.TargetPatient.PatientName = patient.PatientName;
                    viewModel.TargetPatient.PatientSex = patient.PatientSex;
                    viewModel.TargetPatient.PatientBirth = patient.PatientBirth;
                }
                if (viewModel != null)
                {
                    viewModel.RefreshPatientName();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Reloads an opened patient after a study was added; the new study, or null when the
        /// patient is not opened or the study is not found. PatientLoadCompleted tells the views
        /// showing the patient (the FMX view) to read its new images.
        /// </summary>
        public Study AddNewStudy(int patientIndex, int studyIndex)
        {
            try
            {
                // Matched on patient index alone; studyIndex comes into play only after the
                // reload.
                PatientThumbnailViewModel viewModel = _patients.FirstOrDefault(p => p.TargetPatient.PatientIndex == patientIndex);
                if (viewModel == null)
                {
                    return null;
                }
                // Reloads with isSelectLast, so the newest thumbnail becomes the chosen one.
                viewModel.LoadSeries(true, true);
                if (PatientLoadCompleted != null)
                {
                    PatientLoadCompleted(viewModel);
                }
                // The study is looked up in the reloaded patient; null when the reload did not
                // bring it.
                return viewModel.TargetPatient.FirstOrDefault(s => s.StudyIndex == studyIndex);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Reloads every opened patient from the database.
        /// </summary>
        public void RefreshPatients()
        {
            try
            {
                // A copy of the list is walked; each patient keeps its chosen thumbnail when it is
                // still present.
                foreach (PatientThumbnailViewModel viewModel in _patients.ToList())
                {
                    viewModel.LoadSeries(true, false);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            // RefreshCompleted fires even when a reload threw, because it sits outside the try.
            if (RefreshCompleted != null)
            {
                RefreshCompleted();
            }
        }
        #endregion

        #region Selection
        /// <summary>
        /// Makes the patient of an image view current and chooses its thumbnail.
        /// </summary>
        public void SelectedPatient(Patient patient, Series series, Instance instance)
        {
            try
            {
                PatientThumbnailViewModel viewModel = GetPatient(patient);
                if (viewModel == null)
                {
                    return;
                }
                // With no matching thumbnail the patient still becomes current and keeps its
                // earlier choice.
                DicomThumbnailItemViewModel thumbnail = viewModel.FindThumbnail(series, instance);
                if (thumbnail != null)
                {
                    // The thumbnail is set before the patient, so OnPatientPropertyChanged reacts
                    // only when this patient was already current; SetCurrentPatient then reports
                    // the buttons in any case.
                    viewModel.CurrentThumbnail = thumbnail;
                }
                SetCurrentPatient(viewModel);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void SelectedPatient(PatientThumbnailViewModel viewModel)
        {
            // Only a view model from this panel's own list can become current.
            if (viewModel != null && _patients.Contains(viewModel))
            {
                SetCurrentPatient(viewModel);
            }
        }

        protected void SetCurrentPatient(PatientThumbnailViewModel viewModel)
        {
            // isChanged is taken before the assignment; CurrentPatient is announced and the
            // buttons are reported again even when the same patient is set twice.
            bool isChanged = _currentPatient != viewModel;
            _currentPatient = viewModel;
            NotifyPropertyChanged("CurrentPatient");
            if (isChanged && PatientSelectionChanged != null)
            {
                PatientSelectionChanged(viewModel);
            }
            RaiseSeriesSelectionChanged();
        }

        private void OnPatientPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the current patient's thumbnail changes move the older/newer buttons; changes
            // in a patient in the background are ignored.
            if (e.PropertyName == "CurrentThumbnail" && sender == _currentPatient)
            {
                RaiseSeriesSelectionChanged();
            }
        }

        protected void RaiseSeriesSelectionChanged()
        {
            if (SeriesSelectionChanged != null)
            {
                // A null current patient reports both directions as unavailable.
                SeriesSelectionChanged(_currentPatient != null && _currentPatient.IsEnableOlder, _currentPatient != null && _currentPatient.IsEnableNewer);
            }
        }

        public void SetWindowCount(int count)
        {
            _windowCount = count;
            NotifyPropertyChanged("WindowCount");
        }
        #endregion

        #region Thumbnail actions (from the view)
        /// <summary>
        /// A click chooses the thumbnail (and its patient).
        /// </summary>
        public void ClickThumbnail(DicomThumbnailItemViewModel item)
        {
            // The patient is found from the thumbnail's series, through its study to that study's
            // patient (Parent.Parent); a thumbnail whose patient is not open changes nothing.
            PatientThumbnailViewModel patient = GetPatient(item.TargetSeries.Parent.Parent);
            if (patient != null)
            {
                patient.CurrentThumbnail = item;
                SetCurrentPatient(patient);
            }
        }

        /// <summary>
        /// Opens the thumbnail in view index (1..4), or in a free view for 0 (double click).
        /// </summary>
        public void OpenThumbnail(DicomThumbnailItemViewModel item, int index)
        {
            // The thumbnail is chosen first, so the host's handler already sees it as current when
            // it opens the view.
            ClickThumbnail(item);
            if (ViewOpendEvent != null)
            {
                ViewOpendEvent(index, item.TargetSeries, item.TargetInstance);
            }
        }

        /// <summary>
        /// A thumbnail menu entry; the handlers get (and dispose) a copy of the thumbnail.
        /// </summary>
        public void MenuCommand(DicomThumbnailItemViewModel item, string command)
        {
            try
            {
                // The copy has no picture and no subscribers, so a handler can dispose it without
                // clearing the panel's own item.
                DicomThumbnailItemViewModel copy = new DicomThumbnailItemViewModel(item.TargetSeries, item.TargetInstance);
                switch (command)
                {
                    case "Export": if (ExportThumbnailEvent != null) { ExportThumbnailEvent(copy); } break;
                    case "Send": if (SendThumbnailEvent != null) { SendThumbnailEvent(copy); } break;
                    case "Print": if (PrintThumbnailEvent != null) { PrintThumbnailEvent(copy); } break;
                    case "Reject":
                        // An image thumbnail goes to RejectImageViewEvent as a one-image list; a
                        // series thumbnail goes to RejectThumbnailEvent.
                        if (item.TargetInstance != null)
                        {
                            if (RejectImageViewEvent != null) { RejectImageViewEvent(new List<Instance> { item.TargetInstance }, copy); }
                        }
                        else if (RejectThumbnailEvent != null)
                        {
                            RejectThumbnailEvent(copy);
                            // The handler marks the study deleted; reading the patient again drops its thumbnail.
                            GetPatient(item.TargetSeries.Parent.Parent).LoadSeries(true, false);
                        }
                        break;
                    case "EditFMX":
                        if (FMXEditCall != null)
                        {
                            // XC and OT series are edited as camera images, and any other modality
                            // as sensor images.
                            string modality = item.TargetSeries.Modality;
                            FMXEditCall(item.TargetSeries, modality == "XC" || modality == "OT" ? EDITDICOMFILETYPE.Camera : EDITDICOMFILETYPE.Sensor);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// The thumbnail menu opened (the views show their numbers) or closed.
        /// </summary>
        public void MenuOpened(bool isOpened)
        {
            if (ViewMenuItemOpenedEvent != null)
            {
                ViewMenuItemOpenedEvent(isOpened);
            }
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

        public void Dispose()
        {
            // Handlers are detached before each patient is disposed; ClosePatientEvent is not
            // raised here.
            foreach (PatientThumbnailViewModel viewModel in _patients)
            {
                viewModel.PropertyChanged -= OnPatientPropertyChanged;
                viewModel.Dispose();
            }
            _patients.Clear();
            _currentPatient = null;
        }
        #endregion
    }
}
