/*
 * Holds the bindable state behind the main window and the startup and shutdown steps around it.
 * Property setters change fields and then raise PropertyChanged for every name whose getter reads
 * them, so one flag, _isFMXViewMode, updates IsFMXViewMode, IsMultiViewMode,
 * IsFoldingButtonChecked and BottomPanelVisibility together. The tab flags (search, normal, FMX,
 * export, import) each load their view model the first time they turn on, and keep themselves
 * checked while their view is showing. The constructor optionally shows a modal country dialog,
 * shows the splash, derives configuration values, and starts a background worker. Closing is
 * cancelled unless IsPossibleClosed allows it; otherwise the model is torn down and the settings
 * are saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Net;
using System.Windows.Media.Imaging;
using System.Windows;
using Ray.Aproject.DataStructureModule.Users;
using System.Windows.Media;
using System.Windows.Controls;
using Ray.Aproject.PatientViewModule.ViewModels;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ImageViewModule.ViewModels.FMXViewModel;
using Ray.Aproject.ImageViewModule.ViewModels.MultiViewModel;
using Ray.Aproject.ImportViewModule;
using Ray.Aproject.ExportViewModule.ViewModels;
using Ray.Aproject.ImageViewModule.ViewModels;
using Ray.Aproject.UtilityModule;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Net.Sockets;
using System.Windows.Input;
using Ray.Aproject.DicomAdaptorModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ConfigModule.DatabaseInformation;
using System.Net.Mail;
using System.Timers;
using Ray.Aproject.UtilityModule.Views;
using Ray.Aproject.SmartDent.ViewModels;
using System.Windows.Shapes;
using Ray.Aproject.ResourceModule;
using System.Windows.Media.Effects;
using System.IO;
using Ray.Aproject.ImageViewModule.ViewModels.MouseAction;
using Ray.Aproject.ImageViewModule.Views;
using Ray.Aproject.ImageViewModule.ViewModels.FullScreenViewModel;
using System.Reflection;
using Ray.Aproject.LogModule;
using System.ComponentModel.Design;
using System.Windows.Threading;
using System.Threading;
using Ray.Aproject.ImageViewModule.Views.MultiView;
using Ray.Aproject.WebServiceAdaptorModule;
using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
using System.Reflection;

namespace Ray.Aproject.SmartDent
{
    /// <summary>
    /// MainWindow에서 사용할 Model 입니다.
    /// </summary>
    partial class MainWindowModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 필드
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name. The try block also wraps the subscribers,
        /// so an exception thrown by a bound handler is logged and swallowed instead of escaping
        /// the setter that called this.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #region UI Binding Field
        #region Bool Field
        /// <summary>
        /// Set true by the constructor and cleared by ClosingMainWindow once a close is allowed;
        /// CloseWindow reads it so that Close is only called on a running window.
        /// </summary>
        private bool _isRun;
        /// <summary>
        /// Starts true in the constructor; exposed through IsEnabledRefreshButton.
        /// </summary>
        private bool _isEnabledRefreshButton;

        #region Visibility
        protected Visibility _manageButtonVisibility;
        #endregion

        #region Mode /  ManaggedMode
        /// <summary>
        /// Starts as WindowLevel in the constructor.
        /// </summary>
        protected MouseActionType _currentMouseAction;

        /// <summary>
        /// A single flag behind both IsFMXViewMode and its inverse IsMultiViewMode.
        /// BottomPanelVisibility, IsFoldingButtonChecked and _currentViewContainer also read it, so
        /// any setter that writes it must notify all of those names.
        /// </summary>
        protected bool _isFMXViewMode;
        private bool _isImplantViewMode;
        /// <summary>
        /// When true, _currentViewContainer returns the full-screen model whatever the FMX flag
        /// says.
        /// </summary>
        private bool _isImageFullScreenMode;
        /// <summary>
        /// The stored folding choice. IsFoldingButtonChecked masks it with the FMX flag, so the
        /// choice survives a trip through FMX mode.
        /// </summary>
        protected bool _isFoldingButtonChecked;
        #endregion

        #region Description
        protected string _description;
        #endregion

        #region Image Field
        /// <summary>
        /// Caption button images. The constructor loads them from ResourceModule pack URIs
        /// (selected, focused and normal states).
        /// </summary>
        protected BitmapImage _normalImage;
        protected BitmapImage _mouseOverImage;
        protected BitmapImage _checkImage;
        #endregion

        #region Window Change Field
        /// <summary>
        /// Tab selection flags behind the Is...Button properties; only _isSearchButton is set true
        /// at construction.
        /// </summary>
        bool _isFullScreen;
        protected bool _isSearchButton;
        protected bool _isNormalButton;
        protected bool _isFMXButton;
        protected bool _isExportButton;
        protected bool _isImportButton;
        #endregion

        #region Delegate Field
        /// <summary>
        /// Set to null in the constructor.
        /// </summary>
        ShowWaitView _showWaitView;
        #endregion
        #endregion

        #region Int Field

        #region Cancel Parameter
        /// <summary>
        /// Starts empty; the ReadyComment setter never puts null or an empty string back into it.
        /// </summary>
        protected string _readyComment;
        protected bool isWebServiceUpLoading = false;

        #endregion

        #region Beginning Cursor
        /// <summary>
        /// Behind IsUILock; starts false.
        /// </summary>
        private bool _isUILock;
        #endregion
        #endregion

        #region Timer
        /// <summary>
        /// 20130626 DCS시스템 HDD 용량 체크
        /// </summary>
        protected System.Timers.Timer _capacityTimer;
        /// <summary>
        /// Drive names start as "c" and an empty string in the constructor.
        /// </summary>
        private string _localDriveName;
        private string _repositoryDriveName;
        /// <summary>
        /// Starts false, as does _isCapacityTimerStart.
        /// </summary>
        private bool _isCapacityWarnningMessageOnce;
        private bool _isCapacityTimerStart;
        /// <summary>
        /// 20130618 용량 체크와 db 갱신 시간 단축
        /// </summary>
        int CAPACITY_TIME = 200;
        #endregion
        #region String

        #endregion
        /// <summary>
        /// Capacity values exposed through CapacityPercent and CapacityMessage.
        /// </summary>
        private int _capacityPercent;
        private string _capacityMessage;
        /// <summary>
        /// Worker thread references kept on the model.
        /// </summary>
        private Thread _patientscheckThread;
        private Thread _acquisitionCallThread;
        #endregion

        /// <summary>
        /// 속성
        /// </summary>
        #region Model Property
        public string LogoImagePath
        {
            // Scans the "Logo" folder under AppPath on every read. It returns the first file whose
            // lower-cased name contains "logo.png", so "MyLogo.PNG" matches and so does
            // "logo.png.bak". It returns null when the folder is missing or nothing matches.
            get
            {
                string logPath = System.IO.Path.Combine(AdministratorConfig.Handle.AppPath, "Logo");
                if (Directory.Exists(logPath))
                {
                    string[] files = Directory.GetFiles(logPath);
                    if (files.Length > 0)
                    {
                        foreach (string file in files)
                        {
                            if (System.IO.Path.GetFileName(file).ToLower().Contains("logo.png"))
                            {
                                return file;
                            }
                        }
                    }
                }
                return null;
            } 
        }
        #region Bool Property
        /// <summary>
        /// Plain notifying wrapper around _isEnabledRefreshButton.
        /// </summary>
        public bool IsEnabledRefreshButton
        {
            get
            {
                return _isEnabledRefreshButton;
            }

            set 
            {
                _isEnabledRefreshButton = value;
                NotifyPropertyChanged("IsEnabledRefreshButton");
            }
        }

        #region Visibility Property
        public Visibility ManageButtonVisibility
        {
            get
            {
                return _manageButtonVisibility;
            }
            set
            {
                _manageButtonVisibility = value;
                NotifyPropertyChanged("ManageButtonVisibility");
            }
        }
        #endregion

        #region Mode /  ManaggedMode Property
        /// <summary>
        /// The setter pushes the new mode to _viewToolbarViewModel, so that model must already
        /// exist. It then notifies the inverse name and the two values derived from the flag.
        /// </summary>
        public bool IsFMXViewMode
        {
            get
            {
                return _isFMXViewMode;
            }
            set
            {
                _isFMXViewMode = value;
                _viewToolbarViewModel.IsFMXViewMode = _isFMXViewMode;
                NotifyPropertyChanged("IsFMXViewMode");
                NotifyPropertyChanged("IsMultiViewMode");
                NotifyPropertyChanged("IsFoldingButtonChecked");
                NotifyPropertyChanged("BottomPanelVisibility");
            }
        }

        /// <summary>
        /// The inverse view of _isFMXViewMode: setting true switches FMX mode off, and reading it
        /// returns true whenever FMX is off.
        /// </summary>
        public bool IsMultiViewMode
        {
            get
            {
                return !_isFMXViewMode;
            }
            // Like IsFMXViewMode, this setter notifies BottomPanelVisibility, which depends on
            // the same flag.
            set
            {
                _isFMXViewMode = !value;
                _viewToolbarViewModel.IsFMXViewMode = _isFMXViewMode;
                NotifyPropertyChanged("IsMultiViewMode");
                NotifyPropertyChanged("IsFMXViewMode");
                NotifyPropertyChanged("IsFoldingButtonChecked");
                NotifyPropertyChanged("BottomPanelVisibility");
            }
        }

        /// <summary>
        /// Collapsed only in FMX mode without implant mode. FMX off gives Visible, and FMX on with
        /// implant on also gives Visible.
        /// </summary>
        public Visibility BottomPanelVisibility
        {
            get
            {
                if (!_isImplantViewMode && _isFMXViewMode)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// BottomPanelVisibility reads this flag, so the setter raises that name together with its
        /// own.
        /// </summary>
        public bool IsImplantViewMode
        {
            get
            {
                return _isImplantViewMode;
            }
            set
            {
                _isImplantViewMode = value;
                NotifyPropertyChanged("IsImplantViewMode");
                NotifyPropertyChanged("BottomPanelVisibility");
                NotifyPropertyChanged("IsFoldingButtonChecked");
            }
        }

        /// <summary>
        /// Picks the container the current mode shows: full screen first, else multi view when FMX
        /// is off, else FMX. The multi view and FMX models are only created when their tab buttons
        /// first turn on, so the field returned may still be null.
        /// </summary>
        private ViewContainer _currentViewContainer
        {
            get
            {
                if (_isImageFullScreenMode)
                {
                    return _fullScreenViewModel;
                }
                else
                {
                    if (!_isFMXViewMode)
                    {
                        return _multiViewModel;
                    }
                    return _fmxViewModel;
                }
            }
        }

        /// <summary>
        /// Reads false in FMX mode whatever the stored value is. Writing only changes the stored
        /// flag, and the setter re-notifies both mode names along with its own.
        /// </summary>
        public bool IsFoldingButtonChecked
        {
            get
            {
                return _isFoldingButtonChecked && !_isFMXViewMode;
            }
            set
            {
                _isFoldingButtonChecked = value;
                NotifyPropertyChanged("IsMultiViewMode");
                NotifyPropertyChanged("IsFMXViewMode");
                NotifyPropertyChanged("IsFoldingButtonChecked");
            }
        }
        #endregion

        #region Description Property
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                NotifyPropertyChanged("Description");
            }
        }
        #endregion

        #region Image Field Property
        public BitmapImage NormalImage
        {
            get
            {
                return _normalImage;
            }
            set
            {
                _normalImage = value;
                NotifyPropertyChanged("NormalImage");
            }
        }
        public BitmapImage MouseOverImage
        {
            get
            {
                return _mouseOverImage;
            }
            set
            {
                _mouseOverImage = value;
                NotifyPropertyChanged("MouseOverImage");
            }
        }
        public BitmapImage CheckImage
        {
            get
            {
                return _checkImage;
            }
            set
            {
                _checkImage = value;
                NotifyPropertyChanged("CheckImage");
            }
        }
        #endregion

        #region Window Change Field Property
        /// <summary>
        /// Plain notifying wrapper; the constructor sets it false through this property.
        /// </summary>
        public bool IsFullScreen
        {
            get
            {
                return _isFullScreen;
            }
            set
            {
                _isFullScreen = value;
                NotifyPropertyChanged("IsFullScreen");
            }
        }
        /// <summary>
        /// The setter takes several steps in order: settle calibration on the multi view if that
        /// tab is active, run an immediate search on a false-to-true change, keep the flag true
        /// while the search view is visible, then refresh the object configuration panel.
        /// </summary>
        public bool IsSearchButton
        {
            get
            {
                return _isSearchButton;
            }
            set
            {
                // Selecting this tab while the normal (multi view) tab is active calls
                // ApplyCalibration(null, true) on the multi view. _multiViewModel is created when
                // IsNormalButton turns on, so it is present whenever _isNormalButton is true.
                if (_isNormalButton)
                {
                    if (value)
                    {
                        this._multiViewModel.ApplyCalibration(null, true);
                    }
                }

                // Runs only on a change from false to true, and only when the configuration's
                // DefaultPatientSearch is Immediate; re-selecting an already selected tab does not
                // search again.
                if ((value) && (_isSearchButton != value))
                {
                    if (_mainWindow != null && _searchPatientViewModel != null)
                    {
                        if (CommonConfig.Handle.DefaultPatientSearch == DefaultPatientSearchType.Immediate)
                        {
                            _searchPatientViewModel.SearchMethod();
                        }
                    }
                }

                // While the patient search view is visible the flag is forced true, so the search
                // tab cannot be unchecked while its view is shown.
                if (_mainWindow._patientSearchView.Visibility == Visibility.Visible)
                {
                    _isSearchButton = true;
                }
                else
                {
                    _isSearchButton = value;
                }
                // The object configuration view is shown only when the normal tab is active and
                // either measure or annotation is checked on the image toolbar. The other tab
                // setters apply the same rule.
                ObjectConfigurationView_VisibleSet((_isNormalButton) && (_imageToolbarViewModel.IsMeasureChecked || _imageToolbarViewModel.IsAnnotationChecked));
                NotifyPropertyChanged("IsSearchButton");
            }
        }
        /// <summary>
        /// When the image view is visible and the FMX button is not checked, the flag is forced
        /// true, so one of the two image tabs stays checked. In every other case it takes the
        /// requested value.
        /// </summary>
        public bool IsNormalButton
        {
            get
            {
                return _isNormalButton;
            }
            set
            {
                if (_mainWindow._imageView.Visibility == Visibility.Visible)
                {
                    if (_mainWindow._fmxButton.IsChecked == null || _mainWindow._fmxButton.IsChecked == false)
                    {
                        _isNormalButton = true;
                    }
                    else
                    {
                        _isNormalButton = value;
                    }
                }
                else
                {
                    _isNormalButton = value;
                }
                // Loads the multi view the first time this tab becomes effectively on.
                if (_isNormalButton)
                {
                    if (_multiViewModel == null)
                    {
                        LoadMultiView();
                    }
                }
                ObjectConfigurationView_VisibleSet((_isNormalButton) && (_imageToolbarViewModel.IsMeasureChecked || _imageToolbarViewModel.IsAnnotationChecked));
                // Tests the requested value, not the stored one, so requesting true closes the
                // on-screen keyboard even if the flag was already set.
                if (value)
                {
                    Utility.KillScreenKeyboard();
                }
                NotifyPropertyChanged("IsNormalButton");
            }
        }
        /// <summary>
        /// Mirrors IsNormalButton. Calibration is settled first if the normal tab is active. The
        /// flag is forced true while the image view is visible and the normal button is unchecked,
        /// and the FMX view loads on first use.
        /// </summary>
        public bool IsFMXButton
        {
            get
            {
                return _isFMXButton;
            }
            set
            {
                if (_isNormalButton)
                {
                    if (value)
                    {
                        this._multiViewModel.ApplyCalibration(null, true);
                    }
                }
                if (_mainWindow._imageView.Visibility == Visibility.Visible)
                {
                    if (_mainWindow._normalButton.IsChecked == null || _mainWindow._normalButton.IsChecked == false)
                    {
                        _isFMXButton = true;
                    }
                    else
                    {
                        _isFMXButton = value;
                    }
                }
                else
                {
                    _isFMXButton = value;
                }
                if (_isFMXButton)
                {
                    if (_fmxViewModel == null)
                    {
                        LoadFMXView();
                    }
                }
                ObjectConfigurationView_VisibleSet((_isNormalButton) && (_imageToolbarViewModel.IsMeasureChecked || _imageToolbarViewModel.IsAnnotationChecked));
                if (value)
                {
                    Utility.KillScreenKeyboard();
                }
                NotifyPropertyChanged("IsFMXButton");
            }
        }
        /// <summary>
        /// Settles calibration when leaving the normal tab. The flag is held true while the export
        /// view is visible, and the export model loads the first time the flag is on.
        /// </summary>
        public bool IsExportButton
        {
            get
            {
                return _isExportButton;
            }
            set
            {
                if (_isNormalButton)
                {
                    if (value)
                    {
                        this._multiViewModel.ApplyCalibration(null, true);
                    }
                }

                if (_mainWindow._exportView.Visibility == Visibility.Visible)
                {
                    _isExportButton = true;
                }
                else
                {
                    _isExportButton = value;
                }

                if (_isExportButton)
                {
                    if (_exportViewViewerModel == null)
                    {
                        LoadExportView();
                    }
                }
                ObjectConfigurationView_VisibleSet((_isNormalButton) && (_imageToolbarViewModel.IsMeasureChecked || _imageToolbarViewModel.IsAnnotationChecked));
                if (value)
                {
                    Utility.KillScreenKeyboard();
                }
                NotifyPropertyChanged("IsExportButton");
            }
        }
        /// <summary>
        /// Follows the same steps as IsExportButton, using the import view and LoadImportView.
        /// </summary>
        public bool IsImportButton
        {
            get
            {
                return _isImportButton;
            }
            set
            {
                if (_isNormalButton)
                {
                    if (value)
                    {
                        this._multiViewModel.ApplyCalibration(null, true);
                    }
                }

                if (_mainWindow._importView.Visibility == Visibility.Visible)
                {
                    _isImportButton = true;
                }
                else
                {
                    _isImportButton = value;
                }


                if (_isImportButton)
                {
                    if (_importViewModel == null)
                    {
                        LoadImportView();
                    }
                }
                ObjectConfigurationView_VisibleSet((_isNormalButton) && (_imageToolbarViewModel.IsMeasureChecked || _imageToolbarViewModel.IsAnnotationChecked));
                if (value)
                {
                    Utility.KillScreenKeyboard();
                }
                NotifyPropertyChanged("IsImportButton");
            }
        }
        #endregion

        #region Show WaitView Field Property
        #endregion

        #region Int Field Property

        #region Cancel Parameter Property
        /// <summary>
        /// The setter ignores null and empty values, so the previous comment is kept. It raises no
        /// PropertyChanged, so bindings do not see the change.
        /// </summary>
        public string ReadyComment
        {
            get
            {
                return _readyComment;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _readyComment = value;
                }
            }
        }

        /// <summary>
        /// Notifying wrapper around isWebServiceUpLoading.
        /// </summary>
        public bool IsWebServiceUpLoading
        {
            get
            {
                return isWebServiceUpLoading;
            }
            set
            {
                isWebServiceUpLoading = value;
                NotifyPropertyChanged("IsWebServiceUpLoading");
            }
        }

        /// <summary>
        /// Computed on every read by IsDisitionClosed; ClosingMainWindow cancels the close when
        /// this is false.
        /// </summary>
        public bool IsPossibleClosed
        {
            get
            {
                return IsDisitionClosed();
            }
        }
        #endregion

        #region Beginning Cursor Property
        /// <summary>
        /// Locking raises the notification and then disables the menu buttons through the window's
        /// Dispatcher, so a worker thread can set it. Unlocking only notifies and leaves
        /// re-enabling to other code. _mainWindow must be set before this is locked.
        /// </summary>
        public bool IsUILock
        {
            get
            {
                return _isUILock;
            }
            set
            {
                _isUILock = value;

                NotifyPropertyChanged("IsUILock");
                if (_isUILock)
                {
                    _mainWindow.Dispatcher.Invoke(new Action(() => { MenuButtonEnableOrDisable(false); }));
                }
            }
        }
        #endregion
        #endregion

        #region Capacity Field Property
        //DCS시스템 HDD 용량 체크
        public static int CHECKSTART
        {
            // Fixed threshold that every read returns; it is the highest of the three capacity
            // levels (40 > 30 > 10).
            get
            {
                return 40;
            }
        }

        /// <summary>
        /// Fixed middle threshold, 30.
        /// </summary>
        public static int ORANGELEVEL
        {
            get
            {
                return 30;
            }
        }
        /// <summary>
        /// Fixed lowest threshold, 10.
        /// </summary>
        public static int REDLEVEL
        {
            get
            {
                return 10;
            }
        }
        /// <summary>
        /// Notifying wrapper around _capacityPercent.
        /// </summary>
        public int CapacityPercent
        {
            get
            {
                return _capacityPercent;
            }
            set
            {
                _capacityPercent = value;
                NotifyPropertyChanged("CapacityPercent");
            }
        }
        public string CapacityMessage
        {
            get
            {
                return _capacityMessage;
            }
            set
            {
                _capacityMessage = value;
                NotifyPropertyChanged("CapacityMessage");
            }
        }
        #endregion
        #endregion
        #endregion

        #region Field
        /// <summary>
        /// Collaborators shared across the partial class. _mainWindow starts null in the
        /// constructor, yet the tab and lock setters use it without a check, so it must be assigned
        /// before those run.
        /// </summary>
        protected Users _user;
        protected MainWindow _mainWindow;
        protected PatientViewModel _searchPatientViewModel;
        protected PatientsThumbnailViewModel _patientsThumbnailViewModel;
        protected BaseImageToolbarViewModel _imageToolbarViewModel;
        /// <summary>
        /// Nullable, so "no previous position" is a separate state from any point.
        /// </summary>
        protected Point? _previousPosition;
        /// <summary>
        /// Multi view, FMX view, export and import models stay null until their tab setters first
        /// load them.
        /// </summary>
        protected MultiViewModel _multiViewModel;
        protected FMXViewModel _fmxViewModel;
        protected ViewToolbarViewModel _viewToolbarViewModel;

        protected CDExportViewModel _exportViewViewerModel;
        protected ImportViewModel _importViewModel;
        protected ObjectConfigurationViewModel _objectConfigurationViewModel;
        protected ImplantSelectingViewModel _implantSelectingViewModel;
        protected SplashView _splashview;
        protected ConfigurationViewModel _configurationViewModel;
        protected FullScreenViewModel _fullScreenViewModel;
        protected FullScreenWindow _fullScreenWindow;
        /// <summary>
        /// Starts as an empty list in the constructor.
        /// </summary>
        protected List<Patient> _openPatientList;
        #endregion

        #region Background Worker
        /// <summary>
        /// Created, wired and started at the end of the constructor's configuration steps.
        /// </summary>
        protected System.ComponentModel.BackgroundWorker _backgroundWorker;
        #endregion

        #region 생성자
        /// <summary>
        /// Builds the model on the UI thread. Any exception is logged and the remaining steps are
        /// skipped, so a failure early on leaves later fields and the background worker unset.
        /// </summary>
        public MainWindowModel()
        {
            try
            {
                _isRun = true;
                // With no country chosen yet, it builds the two localized choices (US and Others)
                // and shows the welcome dialog modally. The constructor waits there until OK()
                // closes it.
                if (CommonConfig.Handle.SelectedCountry == Country.Unseleted)
                {
                    _locations = new List<RayKeyValuePair<string, Country>>();
                    _locations.Add(new RayKeyValuePair<string, Country>(StringResource.Handle.FindResource("WelcomeView_US"), Country.US));
                    _locations.Add(new RayKeyValuePair<string, Country>(StringResource.Handle.FindResource("WelcomeView_Other"), Country.Others));

                    this.ShowWelcomView();
                }

                //Loaded Animationview
                _splashview = new SplashView();
                // The splash is shown at zero opacity. Showing it connects a PresentationSource,
                // which the DPI reading needs, without a visible flash before the window is
                // placed.
                _splashview.Opacity = 0;

                _splashview.Show();
                var source = PresentationSource.FromVisual(_splashview);
                double dpiScale;
                if (source != null)
                {
                    // Uses the larger of the horizontal and vertical device scale factors. At 150
                    // % scaling M11 is 1.5, so DPIScale becomes about 0.667. If no source is
                    // available, DPIScale keeps its earlier value.
                    dpiScale = source.CompositionTarget.TransformToDevice.M11;
                    if (source.CompositionTarget.TransformToDevice.M22 > dpiScale)
                    {
                        dpiScale = source.CompositionTarget.TransformToDevice.M22;
                    }
                    WindowBase.DPIScale = 1 / dpiScale;

                    WindowBase.DPIScale = 1 / dpiScale;
                }
                // The window is positioned while Normal and then maximized, so it maximizes on the
                // screen containing the configured viewer position. The position is scaled by
                // DPIScale, so a stored left of 1920 at 150 % becomes 1280.
                _splashview.WindowState = WindowState.Normal;
                _splashview.Left = CommonConfig.Handle.ViewerLeftPosition * WindowBase.DPIScale;
                _splashview.Top = CommonConfig.Handle.ViewerTopPosition * WindowBase.DPIScale;
                _splashview.WindowState = WindowState.Maximized;
                _splashview.Opacity = 1;

                // Default UI state: refresh enabled, the search tab selected, folding on, multi
                // view mode and an unlocked UI.
                _isEnabledRefreshButton = true;
                _showWaitView = null;
                _readyComment = string.Empty;
                _backgroundWorker = null;

                _currentMouseAction = MouseActionType.WindowLevel;
                _mainWindow = null;
                _isFMXViewMode = false;
                _isFoldingButtonChecked = true;
                _objectConfigurationViewModel = null;
                _isSearchButton = true;
                _capacityTimer = null;
                _localDriveName = "c";
                _repositoryDriveName = string.Empty;
                _isCapacityWarnningMessageOnce = false;
                _isCapacityTimerStart = false;
                _isUILock = false;
                _capacityMessage = string.Empty;
                IsFullScreen = false;
                _checkImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/max_sel.png"));
                _mouseOverImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/max_foc.png"));
                _normalImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/max_nor.png"));

                // 환자 정보 관련 초기화.
                _openPatientList = new List<Patient>();

                // Patient Name Display
                _paitnetNameFormat = (int)(CommonConfig.Handle.PatientNameFormat);
                // Patient name display and thumbnail type are copied from the configuration.
                // _beforeThumbnailType keeps the type in use at startup.
                _isPatientFullNameMode = CommonConfig.Handle.IsPatientNameDisplayFull;

                _beforeThumbnailType = CommonConfig.Handle.ThumbnailType;

                #region LogInitialize...
                // 로그 메시지의 출력 모드를 결정
                LogWriter.SetLogMode(AdministratorConfig.Handle.LogMode);

                AdministratorConfig.Handle.IsScanner = false;
                // Turns upload off when the web server is loopback by name or address, or when any
                // address of this host equals the configured IP string. In every other case
                // IsUpload keeps its configured value. A DNS failure here goes to the outer catch.
                if (CommonConfig.Handle.WebServerIP == "127.0.0.1" || CommonConfig.Handle.WebServerIP == "localhost")
                {
                    AdministratorConfig.Handle.IsUpload = false;
                }
                else
                {
                    IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                    foreach (IPAddress ip in host.AddressList)
                    {
                        if (ip.ToString() == CommonConfig.Handle.WebServerIP)
                        {
                            AdministratorConfig.Handle.IsUpload = false;
                            break;
                        }
                    }
                }
#endregion
                Assembly assembly = Assembly.GetExecutingAssembly();
                AdministratorConfig.Handle.SWName = assembly.GetName().Version.ToString();

                object[] titles = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);

                #region 테스트코드 DCS21tab일떄 오류
                // The title and description attributes overwrite MachineModelName and SWVersion
                // only when they are present and non-empty.
                if (titles.Length > 0)
                {
                    AssemblyTitleAttribute title = (AssemblyTitleAttribute)titles[0];
                    if (title.Title != "")
                        AdministratorConfig.Handle.MachineModelName = title.Title;
                }
                titles = null;
                titles = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

                if (titles.Length > 0)
                {
                    AssemblyDescriptionAttribute desc = (AssemblyDescriptionAttribute)titles[0];
                    if (desc.Description != "")
                        AdministratorConfig.Handle.SWVersion = desc.Description;
                }
                titles = null;

                // DoWork runs on a thread-pool thread while the constructor goes on. Because
                // RunWorkerAsync is called from the UI thread, ProgressChanged and
                // RunWorkerCompleted are raised back on that thread.
                this._backgroundWorker = new BackgroundWorker();
                this._backgroundWorker.WorkerReportsProgress = true;
                this._backgroundWorker.WorkerSupportsCancellation = true;
                this._backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                this._backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
                this._backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                this._backgroundWorker.RunWorkerAsync();
                // Reads the configured service type through .Value, so an unset nullable throws
                // and is logged by the outer catch.
                DataConnector.Instance.CreateService(CommonConfig.Handle.SelectedServiceType.Value);
                #endregion

                // Only the RIOVIEWSERVER view type shares the SQLite database through
                // WindowsShare.
                if (CommonConfig.Handle.SelectedRIOViewType == RIOVIEWTYPE.RIOVIEWSERVER)
                {
                    //sqlite공유개념(dcs9.0사용하는 서버전용)
                    UtilityModule.WindowsShare.SharingSQLite();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
      
        /// <summary>
        /// The dialog binds to this model for Locations and SelectLocation. It is a fixed 800 by
        /// 100 window centred on screen, and ShowDialog blocks until it closes.
        /// </summary>
        private void ShowWelcomView()
        {
            try
            {
                _welcomeView = new Views.WelcomView();
                _welcomeView.DataContext = this;                
                _welcomeView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                _welcomeView.Width = 800;
                _welcomeView.Height = 100;

                _welcomeView.ShowDialog();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        /// <summary>
        /// Saves the chosen country. US turns full patient names off, every other country turns
        /// them on, and both use the FACE format. It then saves the configuration and closes the
        /// dialog, which releases the waiting constructor. A location must already be selected.
        /// </summary>
        public void OK()
        {
            try
            {
                CommonConfig.Handle.SelectedCountry = _selectlocation.Value;

                if (_selectlocation.Value == Country.US)
                {
                    CommonConfig.Handle.IsPatientNameDisplayFull = false;
                    CommonConfig.Handle.PatientNameFormat = PATIENTNAMEFORMAT.FACE;
                }
                else
                {
                    CommonConfig.Handle.IsPatientNameDisplayFull = true;
                    CommonConfig.Handle.PatientNameFormat = PATIENTNAMEFORMAT.FACE;
                }

                CommonConfig.Handle.Save();

                _welcomeView.Close();
                _welcomeView = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private Views.WelcomView _welcomeView;

        private List<RayKeyValuePair<string, Country>> _locations;

        /// <summary>
        /// Filled only when the welcome dialog is needed; otherwise it stays null.
        /// </summary>
        public List<RayKeyValuePair<string, Country>> Locations
        {
            get { return _locations; }
        }

        private RayKeyValuePair<string, Country> _selectlocation;

        public RayKeyValuePair<string, Country> SelectLocation
        {
            get { return _selectlocation; } 
            set
            {
                _selectlocation = value;
                NotifyPropertyChanged("SelectLocation");
            }
        }

        private int _paitnetNameFormat;
        private bool _isPatientFullNameMode;
        private ThumbnailType _beforeThumbnailType;
        /// <summary>
        /// The field initializer runs before the constructor body, so this captures the tick count
        /// at the moment of construction.
        /// </summary>
        private long _startTicks = Environment.TickCount;
        private bool _isPlaying;

        /// <summary>
        /// When closing is not allowed, e.Cancel keeps the window open and working; an allowed
        /// close tears the model down once and saves the common settings (window state, last view).
        /// </summary>
        public void ClosingMainWindow(object sender, CancelEventArgs e)
        {
            try
            {
                // Only a call with a sender runs the check and teardown. A null sender lets the
                // close proceed without disposing or saving.
                if (sender != null)
                {
                    if (!IsPossibleClosed)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // Cleared before disposal so that a later CloseWindow call does not try to
                    // close the window again.
                    _isRun = false;
                    Dispose();
                    _mainWindow.ImportView.Dispose();
                    CommonConfig.Handle.Save();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void CloseWindow()
        {
            try
            {
                // Closing checks whether closing is allowed and disposes; _isRun, cleared there,
                // keeps Closed from closing again.
                if (_mainWindow != null && _isRun)
                {
                    _mainWindow.Close();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// After an allowed close _isRun is already false, so the CloseWindow call it makes does
        /// nothing more.
        /// </summary>
        public void ClosedMainWindow()
        {
            try
            {
                CloseWindow();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
    }
}
