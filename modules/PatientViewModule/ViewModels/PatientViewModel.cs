using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;

namespace Ray.Aproject.PatientViewModule.ViewModels
{
    /// <summary>
    /// The patient search screen: search fields, the results, and the actions on the chosen patient.
    /// It touches no WPF type; the view asks the user before a delete and forwards every click here.
    /// </summary>
    public class PatientViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        private string _id = string.Empty;
        private string _name = string.Empty;
        private DateTime? _startDate = null;
        private DateTime? _endDate = null;
        private volatile bool _isSearchable = true;
        private bool _isScanner = false;
        private ObservableCollection<Patient> _patients = new ObservableCollection<Patient>();
        private Patient _selectedItem = null;

        private bool _isModifying = false;
        private string _editID = string.Empty;
        private string _editName = string.Empty;
        private DateTime? _editBirth = null;
        private PatientSex _editSex = PatientSex.Unknown;

        private Thread _searchThread = null;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event OpenPatientEventHandler OpenPatientEvent;

        public event ExportPatientEventHandler ExportPatientEvent;

        public event DeletePatientEventHandler DeletePatientEvent;

        public event ModifyPatientEventHandler ModifyPatientInEvent;

        public event AcquisitionFMXEventHandler AcquisitionFMXEvent;

        public event AcquisitionCameraEventHandler AcquisitionCameraEvent;

        #endregion

        #region Constructor

        public PatientViewModel()
        {
            try
            {
                // With the CurrentMonth default the date range starts as this month; otherwise it is open.
                if (CommonConfig.Handle.DefaultPatientSearch == DefaultPatientSearchType.CurrentMonth)
                {
                    DateTime today = DateTime.Today;
                    _startDate = new DateTime(today.Year, today.Month, 1);
                    _endDate = _startDate.Value.AddMonths(1).AddDays(-1);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion

        #region Properties

        public string ID
        {
            get { return _id; }
            set { _id = value; NotifyPropertyChanged("ID"); }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; NotifyPropertyChanged("Name"); }
        }

        /// <summary>
        /// First day of the range that a patient's newest study date must fall in; null leaves it open.
        /// </summary>
        public DateTime? StartDate
        {
            get { return _startDate; }
            set { _startDate = value; NotifyPropertyChanged("StartDate"); }
        }

        /// <summary>
        /// Last day (included) of the date range; null leaves it open.
        /// </summary>
        public DateTime? EndDate
        {
            get { return _endDate; }
            set { _endDate = value; NotifyPropertyChanged("EndDate"); }
        }

        /// <summary>
        /// False while a search runs.
        /// </summary>
        public bool IsSearchable
        {
            get { return _isSearchable; }
            set { _isSearchable = value; NotifyPropertyChanged("IsSearchable"); }
        }

        /// <summary>
        /// In a scanner's search screen a double-click starts the sensor acquisition instead of opening the patient.
        /// </summary>
        public bool IsScanner
        {
            get { return _isScanner; }
            set { _isScanner = value; NotifyPropertyChanged("IsScanner"); }
        }

        public ObservableCollection<Patient> Patients
        {
            get { return _patients; }
            set { _patients = value; NotifyPropertyChanged("Patients"); }
        }

        public Patient SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
                NotifyPropertyChanged("IsPatientSelected");
                IsModifying = false;
            }
        }

        public bool IsPatientSelected
        {
            get { return _selectedItem != null; }
        }

        /// <summary>
        /// True while the edit fields of the chosen patient are shown.
        /// </summary>
        public bool IsModifying
        {
            get { return _isModifying; }
            set { _isModifying = value; NotifyPropertyChanged("IsModifying"); }
        }

        public string EditID
        {
            get { return _editID; }
            set { _editID = value; NotifyPropertyChanged("EditID"); }
        }

        /// <summary>
        /// The name as stored, parts separated by '^'.
        /// </summary>
        public string EditName
        {
            get { return _editName; }
            set { _editName = value; NotifyPropertyChanged("EditName"); }
        }

        public DateTime? EditBirth
        {
            get { return _editBirth; }
            set { _editBirth = value; NotifyPropertyChanged("EditBirth"); }
        }

        public PatientSex EditSex
        {
            get { return _editSex; }
            set { _editSex = value; NotifyPropertyChanged("EditSex"); }
        }

        public PatientSex[] SexList
        {
            get { return (PatientSex[])Enum.GetValues(typeof(PatientSex)); }
        }

        #endregion

        #region Search

        /// <summary>
        /// Starts a search with the fields as they are now. IsSearchable is false until it ends;
        /// a call while a search runs is ignored.
        /// </summary>
        public void SearchMethod()
        {
            try
            {
                if (!IsSearchable)
                {
                    return;
                }

                IsSearchable = false;

                string id = _id;
                string name = _name;
                DateTime? startDate = _startDate;
                DateTime? endDate = _endDate;

                _searchThread = new Thread(() => Search(id, name, startDate, endDate));
                _searchThread.IsBackground = true;
                _searchThread.Start();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                IsSearchable = true;
            }
        }

        /// <summary>
        /// Runs one search and shows its results; a failed search leaves the results as they were.
        /// </summary>
        private void Search(string id, string name, DateTime? startDate, DateTime? endDate)
        {
            try
            {
                PatientInformation find = new PatientInformation();
                find.PatientID = string.IsNullOrEmpty(id) ? null : id.Trim();

                PatientInformation[] result;
                if (!DataConnector.Handle.SearchPatientByPatientInfo(find, ToSearchMatchingType(CommonConfig.Handle.IDSearchMatchingType), startDate, endDate, out result, true))
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, "PatientViewModel::Search failed");
                    return;
                }

                ObservableCollection<Patient> patients = new ObservableCollection<Patient>();
                foreach (PatientInformation info in result)
                {
                    Patient patient = new Patient((int)info.PatientIndex.Value, info.PatientID, info.PatientName, info.PatientSex, info.PatientBirth);
                    if (IsNameMatched(patient, name))
                    {
                        patients.Add(patient);
                    }
                }

                Patients = patients;
                SelectedItem = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                IsSearchable = true;
            }
        }

        /// <summary>
        /// The data layer's matching type for the configured ID matching.
        /// </summary>
        private static SearchMatchingType ToSearchMatchingType(IDSearchMatchingType type)
        {
            switch (type)
            {
                case IDSearchMatchingType.PreLikeMatching:
                    return SearchMatchingType.PreLikeMatching;
                case IDSearchMatchingType.PostLikeMatching:
                    return SearchMatchingType.PostLikeMatching;
                case IDSearchMatchingType.FullMatching:
                    return SearchMatchingType.FullMatching;
                default:
                    return SearchMatchingType.MidLikeMatching;
            }
        }

        /// <summary>
        /// The typed name matches when, without regard to case, it is part of the name as shown or of the
        /// stored name with its '^' separators read as spaces. An empty name matches every patient.
        /// </summary>
        private static bool IsNameMatched(Patient patient, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return true;
            }

            string typed = name.Trim();
            string stored = (patient.PatientName ?? string.Empty).Replace('^', ' ');
            return (patient.DisplayName ?? string.Empty).IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0
                || stored.IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Empties the search fields (the date range included) and the results.
        /// </summary>
        public void ClearMethod()
        {
            try
            {
                ID = string.Empty;
                Name = string.Empty;
                StartDate = null;
                EndDate = null;
                Patients = new ObservableCollection<Patient>();
                SelectedItem = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Selects the given patient (the same stored patient, by index) in the results.
        /// </summary>
        public void SearchSelectPatientMethod(Patient patient)
        {
            try
            {
                if (patient == null || _patients == null)
                {
                    return;
                }

                SelectedItem = _patients.FirstOrDefault(p => p.PatientIndex == patient.PatientIndex);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion

        #region Patient Actions

        public void OpenPatientMethod()
        {
            try
            {
                if (_selectedItem != null && OpenPatientEvent != null)
                {
                    OpenPatientEvent(_selectedItem);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void ExportPatientMethod()
        {
            try
            {
                if (_selectedItem != null && ExportPatientEvent != null)
                {
                    ExportPatientEvent(_selectedItem);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Marks the chosen patient's studies and the patient deleted, takes it out of the results and raises
        /// DeletePatientEvent. The view has asked the user already. Stops at the first failure.
        /// </summary>
        public bool DeletePatientMethod()
        {
            try
            {
                Patient patient = _selectedItem;
                if (patient == null)
                {
                    return false;
                }

                Study find = new Study();
                find.PatientIndex = patient.PatientIndex;

                Study[] studies;
                if (!DataConnector.Handle.SearchStudy(find, out studies))
                {
                    return false;
                }

                foreach (Study study in studies)
                {
                    if (!DataConnector.Handle.EditStudyForDelete(study.StudyIndex, true))
                    {
                        return false;
                    }
                }

                if (!DataConnector.Handle.EditPatientForDelete(patient.PatientIndex, true))
                {
                    return false;
                }

                _patients.Remove(patient);
                SelectedItem = null;

                if (DeletePatientEvent != null)
                {
                    DeletePatientEvent(patient);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Fills the edit fields from the chosen patient and shows them.
        /// </summary>
        public void BeginModifyMethod()
        {
            try
            {
                if (_selectedItem == null)
                {
                    return;
                }

                EditID = _selectedItem.PatientID;
                EditName = _selectedItem.PatientName;
                EditBirth = _selectedItem.PatientBirth == DateTime.MinValue ? (DateTime?)null : _selectedItem.PatientBirth;
                EditSex = Enum.IsDefined(typeof(PatientSex), _selectedItem.PatientSex) ? (PatientSex)_selectedItem.PatientSex : PatientSex.Unknown;
                IsModifying = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Saves the edit fields to the chosen patient and raises ModifyPatientInEvent. An empty ID is refused.
        /// </summary>
        public bool ModifyPatientMethod()
        {
            try
            {
                Patient patient = _selectedItem;
                if (patient == null || string.IsNullOrWhiteSpace(_editID))
                {
                    return false;
                }

                PatientInformation info = new PatientInformation();
                info.PatientIndex = patient.PatientIndex;
                info.PatientID = _editID.Trim();
                info.PatientName = _editName ?? string.Empty;
                info.PatientSex = (int)_editSex;
                info.PatientBirth = _editBirth.HasValue ? _editBirth.Value.Date : DateTime.MinValue;

                if (!DataConnector.Handle.EditPatient(info, null))
                {
                    return false;
                }

                patient.PatientID = info.PatientID;
                patient.PatientName = info.PatientName;
                patient.PatientSex = info.PatientSex.Value;
                patient.PatientBirth = info.PatientBirth;
                IsModifying = false;

                if (ModifyPatientInEvent != null)
                {
                    ModifyPatientInEvent(patient);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public void AcquisitionFMXMethod()
        {
            try
            {
                if (_selectedItem != null && AcquisitionFMXEvent != null)
                {
                    AcquisitionFMXEvent(_selectedItem, null, true);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void AcquisitionCameraMethod()
        {
            try
            {
                if (_selectedItem != null && AcquisitionCameraEvent != null)
                {
                    AcquisitionCameraEvent(_selectedItem, null);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion

        #region Methods

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Waits for a running search to end and drops the results.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_searchThread != null && _searchThread.IsAlive)
                {
                    _searchThread.Join(5000);
                }
                _searchThread = null;
                _patients = new ObservableCollection<Patient>();
                _selectedItem = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion
    }
}
