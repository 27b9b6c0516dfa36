/*
 * Handles the main viewer window's callbacks: opening and closing the configuration view, server
 * changes, implant manufacturer lists, the About dialog, minimising, and switching between the
 * saved window bounds and the monitor work area. OnWindowLoaded runs once. It binds the window and
 * the view models, wires RestoreUI, ServerChanged and ImplantManufactureListLoaded as event
 * handlers, and applies the saved size. ConfigWindow copies the toolbar button flags into the
 * configuration view model, and RestoreUI copies them back when that view ends. ScreenSizeChanged
 * and OnWindowSizeChanged share the _isPlaying flag and the full-screen state, and both persist
 * window bounds through CommonConfig divided by WindowBase.DPIScale.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

using Ray.Aproject.ExportViewModule.ViewModels;
using Ray.Aproject.LogModule;
using Ray.Aproject.PatientViewModule;
using Ray.Aproject.PatientViewModule.ViewModels;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ImageViewModule.ViewModels;
using Ray.Aproject.ImageViewModule.ViewModels.MultiViewModel;
using Ray.Aproject.ImageViewModule.ViewModels.FMXViewModel;
using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
using Ray.Aproject.ImportViewModule;
using Ray.Aproject.SmartDent.ViewModels;
using Ray.Aproject.UtilityModule;
using Ray.Aproject.WebServiceAdaptorModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;
using Ray.Aproject.DicomAdaptorModule.Data;

namespace Ray.Aproject.SmartDent
{
    
    #region ViewModel

    internal partial class MainWindowModel : INotifyPropertyChanged
    {
        #region Callback

        /// <summary>
        /// Runs as the configuration view model's UIRestore callback, wired in OnWindowLoaded. It
        /// pushes the button visibility choices made in that view back onto this model, reloads the
        /// view settings, and refreshes the thumbnails or patient names when the matching settings
        /// differ from the values stored at the previous call.
        /// </summary>
        public void RestoreUI()
        {
            DataConnector dataConnector = DataConnector.Handle;

            try
            {
                this._mainWindow.configButton.IsChecked = false;
                // The border is shown when at least one of the search or export buttons is enabled
                // and collapsed when both are off.
                this._mainWindow.borderRect.Visibility = (this._configurationViewModel.IsSearchButton || this._configurationViewModel.IsExportButton) ? Visibility.Visible : Visibility.Collapsed;
                this.IsSearchButton = this._configurationViewModel.IsSearchButton;
                this.IsNormalButton = this._configurationViewModel.IsNormalButton;
                this.IsFMXButton = this._configurationViewModel.IsFMXButton;
                this.IsExportButton = this._configurationViewModel.IsExportButton;
                this.IsImportButton = this._configurationViewModel.IsImportButton;

                this._multiViewModel.ReloadConfiguration();
                this._fmxViewModel.ReloadConfiguration();

                // Menu and search enablement follow the current server connection, so a server
                // changed in the configuration view takes effect here.
                MenuButtonEnableOrDisable(ServerConnectionManager.Handle.IsValid);

                if (this._exportViewViewerModel != null)
                    this._exportViewViewerModel.NotifyPropertyChanged("IsEnableExport");

                this._mainWindow.SearchView.IsEnabled = ServerConnectionManager.Handle.IsValid;
                this._importViewModel.ResetFMXView(CommonConfig.Handle.SelectedFMXViewMode);
                this._viewToolbarViewModel.SelectedFMXLayoutMode = CommonConfig.Handle.SelectedFMXViewMode;

                // _beforeThumbnailType holds the thumbnail type seen at the previous call. A
                // change closes every open patient instead of refreshing them.
                if (this._beforeThumbnailType != CommonConfig.Handle.ThumbnailType)
                {
                    // Dispatcher.Invoke is synchronous, so the patients are closed on the UI
                    // thread before the new type is recorded.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (this._patientsThumbnailViewModel != null)
                            this._patientsThumbnailViewModel.CloseAllPatient();
                    }));

                    this._beforeThumbnailType = CommonConfig.Handle.ThumbnailType;
                }
                else if (this._paitnetNameFormat != (int)CommonConfig.Handle.PatientNameFormat ||
                         this._isPatientFullNameMode != CommonConfig.Handle.IsPatientNameDisplayFull)
                {
                    // 환자명 관련 구역 2011.07.13                    
                    foreach (PatientThumbnailViewModel PTviewModel in this._patientsThumbnailViewModel.TargetPatients.Keys)
                    {
                        // Both the patient data and its thumbnail model are refreshed, so the
                        // thumbnail shows the newly formatted name.
                        PTviewModel.TargetPatient.RefreshPatientName();
                        PTviewModel.RefreshPatientName();
                    }

                    if (this._exportViewViewerModel != null)
                        this._exportViewViewerModel.RefreshPatientName(null);

                    if (this._viewToolbarViewModel != null && this._patientsThumbnailViewModel != null)
                    {
                        // Clearing to null first means the next assignment is a different value
                        // from the one before it, even when the current patient has not changed.
                        this._viewToolbarViewModel.SelectedPatient = null;
                        this._viewToolbarViewModel.SelectedPatient = this._patientsThumbnailViewModel.CurrentPatient;
                    }

                    // Storing the applied values stops the next RestoreUI from refreshing the
                    // names again unless the settings change once more.
                    this._paitnetNameFormat = (int)CommonConfig.Handle.PatientNameFormat;
                    this._isPatientFullNameMode = CommonConfig.Handle.IsPatientNameDisplayFull;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Runs when the configuration view model raises ServerChagnedEvent. It re-queries implant
        /// data from the new server and restarts the disk capacity check.
        /// </summary>
        public void ServerChanged()
        {
            try
            {
                if (this._implantSelectingViewModel != null)
                {
                    // Only runs once OnWindowLoaded has created the implant model; a server change
                    // before that skips the implant search.
                    _implantSelectingViewModel.ImplantDataSearch();
                }

                // 하드디스크 사용량 체크용
                this._repositoryDriveName = string.Empty;

                if (this._capacityTimer != null)
                {
                    // Stopping and starting the timer restarts its countdown, so the next capacity
                    // check comes one full CAPACITY_TIME after the server change.
                    this._capacityTimer.Stop();
                    this._capacityTimer.Interval = CAPACITY_TIME;
                    this._capacityTimer.Start();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Handler for the implant model's ManufactureLoadedEvent. ConfigWindow copies the list
        /// when the configuration view opens, and this method covers a list that arrives while that
        /// view is already visible.
        /// </summary>
        public void ImplantManufactureListLoaded()
        {
            try
            {
                // Configuration뷰에서 제조사정보 바인딩
                if (this._mainWindow._configurationView.Visibility == Visibility.Visible)
                {
                    // The list is cleared first so that a repeated load replaces the entries
                    // instead of duplicating them.
                    this._configurationViewModel.Manufactures.Clear();
                    foreach (string manufactureItem in this._implantSelectingViewModel.Manufactures)
                    {
                        this._configurationViewModel.Manufactures.Add(manufactureItem);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void ScreenKeyboard()
        {
            try
            {
                Utility.CallScreenKeyboard();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void ConfigWindow()
        {
            try
            {
                // Runs only while the configuration view is not yet visible, so a second request
                // does not overwrite the flags being edited there.
                if (this._mainWindow._configurationView.Visibility != Visibility.Visible)
                {
                    //Bind 목록 가져오기

                    this._configurationViewModel.Manufactures.Clear();
                    foreach (string implant in this._implantSelectingViewModel.Manufactures)
                    {
                        this._configurationViewModel.Manufactures.Add(implant);
                    }

                    // The current button flags seed the configuration view's toggles. RestoreUI
                    // reads these back when the view is left.
                    this._configurationViewModel.IsSearchButton = this.IsSearchButton;
                    this._configurationViewModel.IsNormalButton = this.IsNormalButton;
                    this._configurationViewModel.IsFMXButton = this.IsFMXButton;
                    this._configurationViewModel.IsExportButton = this.IsExportButton;
                    this._configurationViewModel.IsImportButton = this.IsImportButton;

                    // The patient search, import, export and image views are collapsed so that
                    // they are hidden while configuration is open.
                    this._mainWindow._patientSearchView.Visibility = Visibility.Collapsed;
                    this._mainWindow._importView.Visibility = Visibility.Collapsed;

                    this._mainWindow._exportView.Visibility = Visibility.Collapsed;

                    this._mainWindow._imageView.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void AboutWindow()
        {
            try
            {
                AboutWindow aboutWindow = new AboutWindow();
                // Setting the owner keeps the About dialog above the main window. ShowDialog
                // blocks until the dialog is closed.
                aboutWindow.Owner = Application.Current.MainWindow;
                aboutWindow.ShowDialog();
                aboutWindow = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void HideWindow()
        {
            try
            {
                if (this._mainWindow != null)
                {
                    // Minimises only; a window that has not been loaded yet is left alone.
                    this._mainWindow.WindowState = WindowState.Minimized;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Toggles between two layouts. When IsFullScreen is false, the window is stretched over
        /// the work area of its monitor. When it is true, the window goes back to the bounds saved
        /// in CommonConfig. The new state is then saved as ViewerIsFullScreen.
        /// </summary>
        public void ScreenSizeChanged()
        {
            try
            {
                // 20161221
                // 해당 이벤트 메소드 중 최대화 / 원래사이즈 토글 버튼을 클릭하는 이벤트 메소드에서의 로직으로 사이즈를 변화시키고 있는 도중
                // 이벤트 메소드가 중복으로 실행됐지만 의도된 결과를 못 만들고 있던 것으로 추측됨.
                // 따라서 사이즈 변경 도중에 다시 한 번 해당 이벤트 메소드를 실행할 우려가 있자마자 이벤트 메소드 무시.
                if (this._isPlaying == true)
                {
                    return;
                }
                // Raised before any bounds change, and cleared in finally even on an exception, so
                // OnWindowSizeChanged ignores size changes while this flag is set.
                this._isPlaying = true;

                if (this._mainWindow != null)
                {
                    if (this.IsFullScreen == false)
                    {
                        #region 전체화면 -> 원래크기 , 원래 크기로 다시 돌리는 방법
                        this.CheckImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/free_sel.png"));
                        this.MouseOverImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/free_foc.png"));
                        this.NormalImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/free_nor.png"));

                        // Window coordinates are divided by DPIScale before the monitor lookup,
                        // and the Int32 cast truncates them. For example, with DPIScale 1.25 and
                        // Left 1001, the value passed is 800.
                        Int32 left = (Int32)(this._mainWindow.Left / WindowBase.DPIScale);
                        Int32 top = (Int32)(this._mainWindow.Top / WindowBase.DPIScale);
                        Int32 width = (Int32)(this._mainWindow.Width / WindowBase.DPIScale);
                        Int32 height = (Int32)(this._mainWindow.Height / WindowBase.DPIScale);

                        System.Drawing.Point ptWorkAreaInWindowCoord;
                        System.Drawing.Size szWorkAreaInWindowCoord;
                        Utility.GetMonitorWorkingArea(
                            new System.Drawing.Point(left, top),
                            new System.Drawing.Size(width, height),
                            out ptWorkAreaInWindowCoord,
                            out szWorkAreaInWindowCoord);

                        // The work area is scaled back by DPIScale. For example, a work area 1024
                        // wide with DPIScale 1.25 gives a Width of 1280.
                        this._mainWindow.Left = ptWorkAreaInWindowCoord.X * WindowBase.DPIScale;
                        this._mainWindow.Top = ptWorkAreaInWindowCoord.Y * WindowBase.DPIScale;
                        this._mainWindow.Width = szWorkAreaInWindowCoord.Width * WindowBase.DPIScale;
                        this._mainWindow.Height = szWorkAreaInWindowCoord.Height * WindowBase.DPIScale;
                        #endregion
                    }
                    else
                    {
                        #region 전체화면모드
                        this.CheckImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/max_sel.png"));
                        this.MouseOverImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/max_foc.png"));
                        this.NormalImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/max_nor.png"));

                        // The saved bounds are kept unscaled, so they are multiplied by the
                        // current DPIScale when they are applied.
                        this._mainWindow.Left = CommonConfig.Handle.ViewerLeftPosition * WindowBase.DPIScale;
                        this._mainWindow.Top = CommonConfig.Handle.ViewerTopPosition * WindowBase.DPIScale;
                        this._mainWindow.Width = CommonConfig.Handle.ViewerWindowWidth * WindowBase.DPIScale;
                        this._mainWindow.Height = CommonConfig.Handle.ViewerWindowHeight * WindowBase.DPIScale;

                        #endregion
                    }

                    // The flag flips only when a window is bound; with no main window, the state
                    // stays as it is.
                    this.IsFullScreen = !this.IsFullScreen;
                    CommonConfig.Handle.ViewerIsFullScreen = this.IsFullScreen;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                this._isPlaying = false;
            }
        }

        /// <summary>
        /// Handles the window's SizeChanged event. Returns at once while ScreenSizeChanged is
        /// moving the window. Otherwise, it keeps the restore size in CommonConfig up to date.
        /// </summary>
        public void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // 20161221
                // 해당 이벤트 메소드 중 최대화 / 원래사이즈 토글 버튼을 클릭하는 이벤트 메소드에서의 로직으로 사이즈를 변화시키고 있는 도중
                // 이벤트 메소드가 중복으로 실행됐지만 의도된 결과를 못 만들고 있던 것으로 추측됨.
                // 따라서 사이즈 변경 도중에 다시 한 번 해당 이벤트 메소드를 실행할 우려가 있자마자 이벤트 메소드 무시.
                if (this._isPlaying == true)
                {
                    return;
                }

                // A resize that does not come from ScreenSizeChanged while in the full-screen
                // state leaves that state. The current Left and Top are kept as the restore
                // position, divided by DPIScale like the saved size.
                if (this._isFullScreen == true)
                {
                    this.CheckImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/max_sel.png"));
                    this.MouseOverImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/max_foc.png"));
                    this.NormalImage = new BitmapImage(new Uri("pack://application:,,,/ResourceModule;component/ViewerResource/Caption/max_nor.png"));

                    CommonConfig.Handle.ViewerLeftPosition = this._mainWindow.Left / WindowBase.DPIScale;
                    CommonConfig.Handle.ViewerTopPosition = this._mainWindow.Top / WindowBase.DPIScale;

                    this.IsFullScreen = false;
                    CommonConfig.Handle.ViewerIsFullScreen = this.IsFullScreen;
                }

                // This also runs right after the block above, so the first user resize out of the
                // work-area layout also saves the new size.
                if (this.IsFullScreen == false)
                {
                    // Only the changed dimension is saved. For example, with DPIScale 1.5 and
                    // Width 1500, ViewerWindowWidth becomes 1000.
                    if (e.WidthChanged == true)
                        CommonConfig.Handle.ViewerWindowWidth = this._mainWindow.Width / WindowBase.DPIScale;
                    if (e.HeightChanged == true)
                        CommonConfig.Handle.ViewerWindowHeight = this._mainWindow.Height / WindowBase.DPIScale;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Initialises the window on its first Loaded event. Later Loaded events find _mainWindow
        /// set and do nothing.
        /// </summary>
        public void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this._mainWindow == null)
                {
                    // If OriginalSource is not a MainWindow, the cast yields null, and the next
                    // member access is caught by the catch below.
                    this._mainWindow = e.OriginalSource as MainWindow;

                    if (WindowBase.DPIScale != 1)
                    {
                        // Scales the whole layout by DPIScale, so the content keeps its designed
                        // size in device pixels.
                        this._mainWindow._baseGrid.LayoutTransform = new System.Windows.Media.ScaleTransform(WindowBase.DPIScale, WindowBase.DPIScale);

                        if (WindowBase.DPIScale < 1)
                        {
                            // Minimum sizes shrink only when DPIScale is below 1. Above 1, they
                            // stay unscaled.
                            this._mainWindow.MinWidth *= WindowBase.DPIScale;
                            this._mainWindow.MinHeight *= WindowBase.DPIScale;
                        }
                    }

                    // Set before any later step can show a message box, so message boxes open
                    // owned by this window.
                    UtilMessageBox.OwnerWindow = this._mainWindow;

                    // Applies the saved bounds. ScreenSizeChanged below may then move the window
                    // to the work area.
                    this._mainWindow.Left = CommonConfig.Handle.ViewerLeftPosition * WindowBase.DPIScale;
                    this._mainWindow.Top = CommonConfig.Handle.ViewerTopPosition * WindowBase.DPIScale;
                    this._mainWindow.Width = CommonConfig.Handle.ViewerWindowWidth * WindowBase.DPIScale;
                    this._mainWindow.Height = CommonConfig.Handle.ViewerWindowHeight * WindowBase.DPIScale;

                    Utility.VirtualKeyboardPath = CommonConfig.Handle.VirtualKeyboardPath;

                    InitializeUser();

                    // The search view loads synchronously. The other views are queued on the
                    // dispatcher, so they load in the queued order after this handler returns.
                    LoadSearchView();

                    this._mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LoadMultiView();
                    }));

                    this._mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LoadFMXView();
                    }));

                    this._mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LoadExportView();
                    }));
                    this._mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LoadImportView();
                    }));

                    // The implant model is created before the queued loads run. Its manufacturer
                    // event must be wired here for ImplantManufactureListLoaded to fire.
                    this._implantSelectingViewModel = new ImplantSelectingViewModel();
                    this._implantSelectingViewModel.ImplantSelectionChanged += new ImplantSelectionChangedHandler(ImplantSelectingViewModel_ImplantSelectionChanged);
                    this._implantSelectingViewModel.ManufactureLoadedEvent += new ManufactureListLoadedEventHandler(ImplantManufactureListLoaded);
                    this._mainWindow._implantView.DataContext = this._implantSelectingViewModel;

                    this.Description = string.Empty;

                    // RestoreUI and ServerChanged use this configuration model, so they can only
                    // be called back after this assignment and the event wiring that follows.
                    this._configurationViewModel = (ConfigurationViewModel)this._mainWindow.ConfigView.DataContext;
                    this._configurationViewModel.UIRestore += new ConfigurationViewModel.UIBack(RestoreUI);
                    this._configurationViewModel.ServerChagnedEvent += new ServerChangedEventHandler(ServerChanged);
                    this._configurationViewModel.IsBackupEnabled = true;

                    // Stored as the inverse of the saved flag because ScreenSizeChanged flips the
                    // state. A saved value of true therefore sends the window through the
                    // work-area branch.
                    this._isFullScreen = !CommonConfig.Handle.ViewerIsFullScreen;

                    this.ScreenSizeChanged();

                    // Runs last, after the view model and window bounds are set up, with the
                    // result of the configuration model's server connection attempt.
                    this.LoadedConnectWindow(this._configurationViewModel.IsServerConnectSucceed);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Binds the search view's model, subscribes this class to its patient events, and
        /// pre-fills or resolves a patient passed in through GarleviaSync.
        /// </summary>
        private void LoadSearchView()
        {
            try
            {
                this._searchPatientViewModel = (PatientViewModel)this._mainWindow.SearchView.DataContext;

                _searchPatientViewModel.OpenPatientEvent += new OpenPatientEventHandler(OpenPatientEvent);
                _searchPatientViewModel.ExportPatientEvent += new ExportPatientEventHandler(ExportPatientEvent);
                _searchPatientViewModel.DeletePatientEvent += new DeletePatientEventHandler(DeletePatientEvent);
                _searchPatientViewModel.ModifyPatientInEvent += new ModifyPatientEventHandler(ModifyPatientEvent);
                _searchPatientViewModel.AcquisitionFMXEvent += new AcquisitionFMXEventHandler(AcquisitionFMXEvent);
                _searchPatientViewModel.AcquisitionCameraEvent += new AcquisitionCameraEventHandler(AcquisitionCameraEvent);

                // Set to false for the search view bound here.
                _searchPatientViewModel.IsScanner = false;

                // Garlevia Sync 처리
                if (!String.IsNullOrEmpty(GarleviaSync.Handle.PatientID) && !String.IsNullOrEmpty(GarleviaSync.Handle.PatientName))
                {
                    // Under this call type, the synced ID and name only pre-fill the search
                    // fields, without checking for an existing patient.
                    if (CustomConfig.Handle.RIOViewCallCondition == CustomConfig.RIOViewCallType.ExpertDUO)
                    {
                        _searchPatientViewModel.ID = GarleviaSync.Handle.PatientID;
                        _searchPatientViewModel.Name = ConvertToDisplayName(GarleviaSync.Handle.PatientName);
                    }
                    else
                    {
                        PatientInformation patientInfo = AdaptorDataFactory.CreatePatientInformation();
                        patientInfo.PatientID = GarleviaSync.Handle.PatientID;
                        // The chained assignment also writes the converted name into the search
                        // model, so Name is set even when the patient is found below.
                        patientInfo.PatientName = _searchPatientViewModel.Name = ConvertToDisplayName(GarleviaSync.Handle.PatientName);
                        // DateTime.MinValue and -1 mark an unknown birth date and sex. Both are
                        // copied only when both are known, so a patient is never built with only
                        // one of them.
                        if (GarleviaSync.Handle.PatientBirth != DateTime.MinValue && GarleviaSync.Handle.PatientSex != -1)
                        {
                            patientInfo.PatientBirth = GarleviaSync.Handle.PatientBirth;
                            patientInfo.PatientSex = GarleviaSync.Handle.PatientSex;
                        }
                        Patient patient = this.CheckPatientExist(patientInfo);

                        // When no matching patient is found, the ID and name are pre-filled for a
                        // search. When a patient is found, CheckPatientExist's result is not used
                        // further here.
                        if (patient == null)
                        {
                            _searchPatientViewModel.ID = GarleviaSync.Handle.PatientID;
                            _searchPatientViewModel.Name = ConvertToDisplayName(GarleviaSync.Handle.PatientName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion
    }

    #endregion
}
