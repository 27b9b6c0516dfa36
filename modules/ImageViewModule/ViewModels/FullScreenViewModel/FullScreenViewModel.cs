namespace Ray.Aproject.ImageViewModule.ViewModels.FullScreenViewModel
{
    using System;
    using Ray.Aproject.ImageViewModule.ViewModels.MouseAction;
    using Ray.Aproject.LogModule;

    /// <summary>
    /// Raised when the full-screen window asks to be closed.
    /// </summary>
    public delegate void CloseWindowEventHandler();

    /// <summary>
    /// One image over the whole screen (FullScreenWindow). The main window hands over its image
    /// toolbar, object configuration and implant panels while it is open; the window's buttons
    /// ask the main window for the newer/older series, to print, and to close.
    /// </summary>
    public class FullScreenViewModel : ViewContainer
    {
        #region Events
        public event CloseWindowEventHandler CloseWindow;
        public event NewerSeriesHandler NewerSeries;
        public event OlderSeriesHandler OlderSeries;
        public event PrintEventHandler PrintEvent;
        #endregion

        #region Fields
        protected BaseImageViewModel _imageViewModel;
        protected BaseImageToolbarViewModel _imageToolbarViewModel;
        protected ObjectConfigurationViewModel _objectConfigurationViewModel;
        protected ImplantSelectingViewModel _implantViewModel;
        protected bool _isFMXMode;
        protected bool _isCompareViewMode;
        protected bool _isObjectConfigurationVisible;
        protected bool _isClosing;
        protected string _thumbnailIndexText = string.Empty;
        #endregion

        #region Constructor
        public FullScreenViewModel()
        {
            try
            {
                _imageViewModel = new BaseImageViewModel();
                _imageViewModel.UseFMXControlStyle = false;
                AddImageViewModel(_imageViewModel);
                SelectedImageViewModel = _imageViewModel;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The main window's image toolbar, shown in the window while it is open.
        /// </summary>
        public BaseImageToolbarViewModel ImageToolbarViewModel
        {
            get { return _imageToolbarViewModel; }
            set
            {
                try
                {
                    if (_imageToolbarViewModel != null)
                    {
                        _imageToolbarViewModel.ObjectConfigurationViewEvent -= ImageToolbar_ObjectConfigurationViewEvent;
                    }
                    _imageToolbarViewModel = value;
                    if (_imageToolbarViewModel != null)
                    {
                        _imageToolbarViewModel.ObjectConfigurationViewEvent += ImageToolbar_ObjectConfigurationViewEvent;
                        IsObjectConfigurationVisible = _imageToolbarViewModel.IsMeasureChecked || _imageToolbarViewModel.IsAnnotationChecked;
                    }
                    NotifyPropertyChanged("ImageToolbarViewModel");
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }

        public ObjectConfigurationViewModel ObjectConfigurationViewModel
        {
            get { return _objectConfigurationViewModel; }
            set
            {
                _objectConfigurationViewModel = value;
                NotifyPropertyChanged("ObjectConfigurationViewModel");
            }
        }

        public ImplantSelectingViewModel ImplantViewModel
        {
            get { return _implantViewModel; }
            set
            {
                _implantViewModel = value;
                NotifyPropertyChanged("ImplantViewModel");
            }
        }

        /// <summary>
        /// The image comes from the FMX view (no series stepping).
        /// </summary>
        public bool IsFMXMode
        {
            get { return _isFMXMode; }
            set
            {
                _isFMXMode = value;
                NotifyPropertyChanged("IsFMXMode");
                NotifyPropertyChanged("IsSeriesNavigationVisible");
            }
        }

        /// <summary>
        /// Two images side by side (CompareViewModel) instead of one.
        /// </summary>
        public bool IsCompareViewMode
        {
            get { return _isCompareViewMode; }
            set
            {
                _isCompareViewMode = value;
                NotifyPropertyChanged("IsCompareViewMode");
                NotifyPropertyChanged("IsSingleViewMode");
                NotifyPropertyChanged("IsSeriesNavigationVisible");
            }
        }

        public bool IsSingleViewMode
        {
            get { return !_isCompareViewMode; }
        }

        /// <summary>
        /// The newer/older buttons and the "index / count" text are shown for a multi-view image.
        /// </summary>
        public bool IsSeriesNavigationVisible
        {
            get { return !_isFMXMode && !_isCompareViewMode; }
        }

        /// <summary>
        /// The implant panel is shown while the implant tool is chosen.
        /// </summary>
        public bool IsImplantMode
        {
            get { return _mouseAction != null && _mouseAction.MouseActionType == MouseActionType.PolygonAdd; }
        }

        /// <summary>
        /// The brush panel is shown while a measure or annotation tool is chosen.
        /// </summary>
        public bool IsObjectConfigurationVisible
        {
            get { return _isObjectConfigurationVisible; }
            set
            {
                _isObjectConfigurationVisible = value;
                NotifyPropertyChanged("IsObjectConfigurationVisible");
            }
        }

        /// <summary>
        /// "index / count" of the shown series among the patient's thumbnails.
        /// </summary>
        public string ThumbnailIndexText
        {
            get { return _thumbnailIndexText; }
        }

        /// <summary>
        /// The close was asked for by this view model (the window may close).
        /// </summary>
        public bool IsClosing
        {
            get { return _isClosing; }
        }
        #endregion

        #region Methods
        public override void SetMouseAction(MouseActionType mouseActionType)
        {
            base.SetMouseAction(mouseActionType);
            NotifyPropertyChanged("IsImplantMode");
        }

        /// <summary>
        /// Shows the position of the shown series among the patient's thumbnails.
        /// </summary>
        /// <param name="count">number of thumbnails</param>
        /// <param name="index">index of the current thumbnail (from 0)</param>
        public void SetThumnailIndexCount(int count, int index)
        {
            try
            {
                _thumbnailIndexText = count > 0 && index >= 0 ? string.Format("{0} / {1}", index + 1, count) : string.Empty;
                NotifyPropertyChanged("ThumbnailIndexText");
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Keeps the shown images' state in their Tag (the main window's views read it again
        /// when this closes) and asks to be closed.
        /// </summary>
        public void CloseClick()
        {
            try
            {
                foreach (BaseImageViewModel viewModel in _imageViewModels)
                {
                    viewModel.UpdateInstanceTag();
                }
                _isClosing = true;
                if (CloseWindow != null)
                {
                    CloseWindow();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void NewerSeriesClick()
        {
            try
            {
                if (NewerSeries != null)
                {
                    NewerSeries();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void OlderSeriesClick()
        {
            try
            {
                if (OlderSeries != null)
                {
                    OlderSeries();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void PrintClick()
        {
            try
            {
                if (PrintEvent != null)
                {
                    PrintEvent();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Starts the calibration of the selected image, or ends it.
        /// </summary>
        public void CalibrationClick()
        {
            try
            {
                SetCalibrationMode(!IsCalibrationMode);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        protected void ImageToolbar_ObjectConfigurationViewEvent(bool isShow)
        {
            IsObjectConfigurationVisible = isShow;
        }

        public override void Dispose()
        {
            try
            {
                if (_imageToolbarViewModel != null)
                {
                    _imageToolbarViewModel.ObjectConfigurationViewEvent -= ImageToolbar_ObjectConfigurationViewEvent;
                }
                _imageToolbarViewModel = null;
                _objectConfigurationViewModel = null;
                _implantViewModel = null;
                CloseWindow = null;
                NewerSeries = null;
                OlderSeries = null;
                PrintEvent = null;
                base.Dispose();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion
    }
}
