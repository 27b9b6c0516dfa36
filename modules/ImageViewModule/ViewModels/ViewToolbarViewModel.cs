using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImageViewModule.ViewModels
{
    /// <summary>
    /// The layouts of the multi view (the int of each is the LayoutType the view toolbar
    /// raises). Layout2x2 and Layout3x3 are two and three views stacked, Layout4x4 the 2 by 2
    /// grid; the Ivory layouts belong to the FMX view.
    /// </summary>
    public enum LayoutType
    {
        Layout1x1 = 0,
        Layout1x2,
        Layout2x2,
        Layout1x3,
        Layout3x3,
        Layout4x4,
        LayoutIvoryFMXOne,
        LayoutIvoryCameraOne,
        LayoutIvoryCameraFMX,
        LayoutIvoryFMXPan
    }

    /// <summary>
    /// The view toolbar shared by the multi view and the FMX view: the patient combo, layouts,
    /// series stepping, FMX modes, acquisition, calibration, save, print and compare. Each
    /// button raises the event the main window subscribes to.
    /// </summary>
    public class ViewToolbarViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The multi view layouts the toolbar offers (rows x columns), also used for printing.
        /// </summary>
        public enum SelectedMultiLayout
        {
            Layout1x1 = 0,
            Layout1x2,
            Layout2x1,
            Layout1x3,
            Layout3x1,
            Layout2x2
        }

        #region Events
        public event NewerSeriesHandler NewerSeries;
        public event OlderSeriesHandler OlderSeries;
        public event ViewLayoutChangedHandler ViewLayoutChanged;
        public event BeforeImageCallHandler BeforeImageCall;
        public event FullScreenCallHandler FullScreenCall;
        public event IsFMXViewModeChangedHandler IsFMXViewModeChanged;
        public event PatientSelectionChangedHandler PatientSelectionChanged;
        public event FMXLayoutSelectionChangedHandler FMXLayoutSelectionChanged;
        public event AcquisitionIOCallHandler AcquisitionFMXCall;
        public event AcquisitionCameraCallHandler AcquisitionCameraCall;
        public event CalibrationEventHandler CalibrationEvent;
        public event SaveEventHandler SaveEvent;
        public event PrintEventHandler PrintEvent;
        public event CompareEventHandler CompareEvent;
        #endregion

        #region Fields
        protected ObservableCollection<PatientThumbnailViewModel> _patients = new ObservableCollection<PatientThumbnailViewModel>();
        protected PatientThumbnailViewModel _selectedPatient;
        protected BaseImageViewModel _selectedImageView;
        protected SelectedMultiLayout _selectedLayout = SelectedMultiLayout.Layout1x1;
        protected FMXMode _selectedFMXMode = FirstFMXMode(CommonConfig.Handle.SelectedFMXViewMode);
        protected FMXViewMode _selectedFMXLayoutMode = CommonConfig.Handle.SelectedFMXViewMode;
        protected LayoutType _selectedFMXLayout = LayoutType.LayoutIvoryCameraFMX;
        protected bool _isBeforeEnable;
        protected bool _isNextEnable;
        protected bool _isHistoryEnable;
        protected bool _isCalibrationMode;
        protected bool _isEmptyFMXView = true;
        protected bool _isFMXViewMode;
        #endregion

        #region Patients
        /// <summary>
        /// The opened patients shown in the patient combo.
        /// </summary>
        public ObservableCollection<PatientThumbnailViewModel> Patients
        {
            get { return _patients; }
        }

        /// <summary>
        /// The patient chosen in the combo; a change raises PatientSelectionChanged.
        /// </summary>
        public PatientThumbnailViewModel SelectedPatient
        {
            get { return _selectedPatient; }
            set
            {
                if (_selectedPatient == value)
                {
                    return;
                }
                _selectedPatient = value;
                NotifyPropertyChanged("SelectedPatient");
                if (PatientSelectionChanged != null)
                {
                    PatientSelectionChanged(value);
                }
            }
        }

        /// <summary>
        /// The image view the toolbar's commands concern.
        /// </summary>
        public BaseImageViewModel SelectedImageView
        {
            get { return _selectedImageView; }
            set
            {
                _selectedImageView = value;
                NotifyPropertyChanged("SelectedImageView");
            }
        }
        #endregion

        #region States
        public bool IsBeforeEnable
        {
            get { return _isBeforeEnable; }
            set { _isBeforeEnable = value; NotifyPropertyChanged("IsBeforeEnable"); }
        }

        public bool IsNextEnable
        {
            get { return _isNextEnable; }
            set { _isNextEnable = value; NotifyPropertyChanged("IsNextEnable"); }
        }

        /// <summary>
        /// Whether the selected FMX slot has earlier images.
        /// </summary>
        public bool IsHistoryEnable
        {
            get { return _isHistoryEnable; }
            set { _isHistoryEnable = value; NotifyPropertyChanged("IsHistoryEnable"); }
        }

        public bool IsCalibrationMode
        {
            get { return _isCalibrationMode; }
            set { _isCalibrationMode = value; NotifyPropertyChanged("IsCalibrationMode"); }
        }

        public bool IsEmptyFMXView
        {
            get { return _isEmptyFMXView; }
            set { _isEmptyFMXView = value; NotifyPropertyChanged("IsEmptyFMXView"); }
        }

        /// <summary>
        /// FMX view (true) or multi view; the toolbar's switch raises IsFMXViewModeChanged.
        /// </summary>
        public bool IsFMXViewMode
        {
            get { return _isFMXViewMode; }
            set { _isFMXViewMode = value; NotifyPropertyChanged("IsFMXViewMode"); }
        }
        #endregion

        #region Layouts
        public SelectedMultiLayout SelectedLayout
        {
            get { return _selectedLayout; }
        }

        public FMXMode SelectedFMXMode
        {
            get { return _selectedFMXMode; }
        }

        /// <summary>
        /// The configured FMX view (4 or 10 images), used for printing.
        /// </summary>
        public FMXViewMode SelectedLayoutFMX
        {
            get { return _selectedFMXLayoutMode; }
        }

        /// <summary>
        /// The configured FMX view: FMXView4 starts with the 4 bitewings, FMXView10 with 10 images.
        /// </summary>
        public FMXViewMode SelectedFMXLayoutMode
        {
            get { return _selectedFMXLayoutMode; }
            set
            {
                _selectedFMXLayoutMode = value;
                NotifyPropertyChanged("SelectedFMXLayoutMode");
                SetFMXMode(FirstFMXMode(value));
            }
        }

        /// <summary>
        /// The mode an FMX view set starts with.
        /// </summary>
        public static FMXMode FirstFMXMode(FMXViewMode viewMode)
        {
            return viewMode == FMXViewMode.FMXView10 ? FMXMode.FMX10 : FMXMode.Bitewing4;
        }

        public bool IsBitewing4 { get { return _selectedFMXMode == FMXMode.Bitewing4; } set { if (value) { SetFMXMode(FMXMode.Bitewing4); } } }

        public bool IsBitewing7 { get { return _selectedFMXMode == FMXMode.Bitewing7; } set { if (value) { SetFMXMode(FMXMode.Bitewing7); } } }

        public bool IsFMX10 { get { return _selectedFMXMode == FMXMode.FMX10; } set { if (value) { SetFMXMode(FMXMode.FMX10); } } }

        public bool IsFMX12 { get { return _selectedFMXMode == FMXMode.FMX12; } set { if (value) { SetFMXMode(FMXMode.FMX12); } } }

        public bool IsFMX14 { get { return _selectedFMXMode == FMXMode.FMX14; } set { if (value) { SetFMXMode(FMXMode.FMX14); } } }

        public bool IsFMX18 { get { return _selectedFMXMode == FMXMode.FMX18; } set { if (value) { SetFMXMode(FMXMode.FMX18); } } }

        public bool IsFMXOneLayout { get { return _selectedFMXLayout == LayoutType.LayoutIvoryFMXOne; } set { if (value) { SetFMXLayout(LayoutType.LayoutIvoryFMXOne); } } }

        public bool IsCameraOneLayout { get { return _selectedFMXLayout == LayoutType.LayoutIvoryCameraOne; } set { if (value) { SetFMXLayout(LayoutType.LayoutIvoryCameraOne); } } }

        public bool IsFMXCameraLayout { get { return _selectedFMXLayout == LayoutType.LayoutIvoryCameraFMX; } set { if (value) { SetFMXLayout(LayoutType.LayoutIvoryCameraFMX); } } }

        public bool IsPanoramaFMXLayout { get { return _selectedFMXLayout == LayoutType.LayoutIvoryFMXPan; } set { if (value) { SetFMXLayout(LayoutType.LayoutIvoryFMXPan); } } }

        protected void SetFMXMode(FMXMode mode)
        {
            _selectedFMXMode = mode;
            NotifyPropertyChanged("IsBitewing4");
            NotifyPropertyChanged("IsBitewing7");
            NotifyPropertyChanged("IsFMX10");
            NotifyPropertyChanged("IsFMX12");
            NotifyPropertyChanged("IsFMX14");
            NotifyPropertyChanged("IsFMX18");
            NotifyPropertyChanged("SelectedFMXMode");
            if (FMXLayoutSelectionChanged != null)
            {
                FMXLayoutSelectionChanged(mode);
            }
        }

        protected void SetFMXLayout(LayoutType layout)
        {
            _selectedFMXLayout = layout;
            NotifyPropertyChanged("IsFMXOneLayout");
            NotifyPropertyChanged("IsCameraOneLayout");
            NotifyPropertyChanged("IsFMXCameraLayout");
            NotifyPropertyChanged("IsPanoramaFMXLayout");
            if (ViewLayoutChanged != null)
            {
                ViewLayoutChanged((int)layout);
            }
        }

        /// <summary>
        /// The multi view layout as the LayoutType the main window passes on. A SelectedMultiLayout
        /// names columns by rows: 2x1 is two views side by side (as the compare print uses it).
        /// </summary>
        public static LayoutType ToLayoutType(SelectedMultiLayout layout)
        {
            switch (layout)
            {
                case SelectedMultiLayout.Layout1x2: return LayoutType.Layout2x2;
                case SelectedMultiLayout.Layout2x1: return LayoutType.Layout1x2;
                case SelectedMultiLayout.Layout1x3: return LayoutType.Layout3x3;
                case SelectedMultiLayout.Layout3x1: return LayoutType.Layout1x3;
                case SelectedMultiLayout.Layout2x2: return LayoutType.Layout4x4;
                default: return LayoutType.Layout1x1;
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// A toolbar button was clicked; name is its tag.
        /// </summary>
        public void ButtonClick(string name)
        {
            try
            {
                SelectedMultiLayout layout;
                if (Enum.TryParse(name, out layout))
                {
                    _selectedLayout = layout;
                    NotifyPropertyChanged("SelectedLayout");
                    if (ViewLayoutChanged != null)
                    {
                        ViewLayoutChanged((int)ToLayoutType(layout));
                    }
                    return;
                }
                switch (name)
                {
                    case "Older": if (OlderSeries != null) { OlderSeries(); } break;
                    case "Newer": if (NewerSeries != null) { NewerSeries(); } break;
                    case "History": if (BeforeImageCall != null) { BeforeImageCall(_selectedImageView); } break;
                    case "FullScreen": OpenFullScreen(); break;
                    case "Calibration":
                        if (CalibrationEvent != null)
                        {
                            CalibrationEvent();
                        }
                        // The button shows the mode, not its own click.
                        NotifyPropertyChanged("IsCalibrationMode");
                        break;
                    case "Save": if (SaveEvent != null) { SaveEvent(); } break;
                    case "Print": if (PrintEvent != null) { PrintEvent(); } break;
                    case "Compare": if (CompareEvent != null) { CompareEvent(); } break;
                    case "Sensor": AcquisitionFMX(null, false); break;
                    case "Camera": AcquisitionCamera(null); break;
                    case "SwitchView":
                        IsFMXViewMode = !_isFMXViewMode;
                        if (IsFMXViewModeChanged != null)
                        {
                            IsFMXViewModeChanged(_isFMXViewMode);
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
        /// As a double click: an empty view does not open full screen.
        /// </summary>
        protected void OpenFullScreen()
        {
            if (FullScreenCall != null && _selectedImageView != null && _selectedImageView.TargetInstance != null)
            {
                FullScreenCall();
            }
        }

        /// <summary>
        /// Starts the IO sensor acquisition for the selected patient (seriesID null for a new
        /// study).
        /// </summary>
        public void AcquisitionFMX(string seriesID, bool isRIOScanCall)
        {
            if (AcquisitionFMXCall != null && _selectedPatient != null)
            {
                AcquisitionFMXCall(_selectedPatient, seriesID, isRIOScanCall);
            }
        }

        public void AcquisitionCamera(string seriesID)
        {
            if (AcquisitionCameraCall != null && _selectedPatient != null)
            {
                AcquisitionCameraCall(_selectedPatient, seriesID);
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
            _patients.Clear();
            _selectedPatient = null;
            _selectedImageView = null;
        }
        #endregion
    }
}
