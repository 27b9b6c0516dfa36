/*
 * Handles several main-window actions: it steps through series and instances, reacts to multiview
 * and FMX layout events, and runs view-toolbar actions such as acquisition launch, print, compare
 * and save. It also places opened images into view slots and handles the export and send entries
 * of the thumbnail context menu. The handlers share state held by the class:
 * _patientsThumbnailViewModel, _multiViewModel, _fmxViewModel, _currentViewContainer,
 * _fullScreenViewModel, the _isFMXViewMode and _isImageFullScreenMode flags, _openPatientList and
 * _acquisitionCallThread. Most handlers wrap their body in try/catch and pass any exception to
 * LogWriter.WriteException, so a failure is logged and does not reach the UI event that called
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ImageViewModule.ViewModels;
using Ray.Aproject.ImageViewModule.ViewModels.FMXViewModel;
using Ray.Aproject.ImageViewModule.ViewModels.FullScreenViewModel;
using Ray.Aproject.ImageViewModule.ViewModels.MultiViewModel;
using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
using Ray.Aproject.ImageViewModule.Views;
using Ray.Aproject.ImportViewModule.Data;
using Ray.Aproject.LogModule;
using Ray.Aproject.UtilityModule;
using Ray.Aproject.WebServiceAdaptorModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ResourceModule;

namespace Ray.Aproject.SmartDent
{
    partial class MainWindowModel
    {
        #region Series,Instance의 Newer,Older

        /// <summary>
        /// 다음 시리즈를 보여준다.
        /// </summary>
        public void NewerSeries()
        {
            // Steps forward by calling SetNextSeries with isFindOlder set to false; SetNextSeries
            // logs its own exceptions, so this catch only sees failures from the call itself.
            try
            {
                SetNextSeries(false);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Moves the current patient's thumbnail one series older or newer and loads the result
        /// into the selected view of the current container. Pending calibration is committed first,
        /// so it lands on the image being left. Nothing happens when no patient is current.
        /// </summary>
        private void SetNextSeries(bool isFindOlder)
        {
            try
            {
                if (_patientsThumbnailViewModel.CurrentPatient != null)
                {
                    // In full-screen mode with full-screen calibration active, calibration is
                    // applied to the full-screen selected image.
                    if (_isImageFullScreenMode == true
                        && _fullScreenViewModel != null
                        && _fullScreenViewModel.IsCalibrationMode == true)
                    {
                        _fullScreenViewModel.ApplyCalibration(_fullScreenViewModel.SelectedImageViewModel);
                    }
                    else if (_isImageFullScreenMode == false
                        && IsNormalButton == true
                        && _viewToolbarViewModel.IsCalibrationMode == true)
                    {
                        _multiViewModel.ApplyCalibration(_multiViewModel.SelectedImageViewModel, false);
                    }

                    // The hidden-view entry for the current thumbnail is removed before the move.
                    // After OlderSeries or NewerSeries, CurrentThumbnail refers to a different
                    // thumbnail, so this call must come first.
                    _currentViewContainer.RemoveSeriesFromHiddenView(_patientsThumbnailViewModel.CurrentPatient.CurrentThumbnail.TargetSeries, _patientsThumbnailViewModel.CurrentPatient.CurrentThumbnail.TargetInstance);

                    if (isFindOlder)
                    {
                        _patientsThumbnailViewModel.CurrentPatient.OlderSeries();
                    }
                    else
                    {
                        _patientsThumbnailViewModel.CurrentPatient.NewerSeries();
                    }

                    // The selected view takes the series of the thumbnail that is current after
                    // the move.
                    _currentViewContainer.SelectedImageViewModel.TargetSeries = _patientsThumbnailViewModel.CurrentPatient.CurrentThumbnail.TargetSeries;

                    // The instance is assigned only when the new thumbnail has one, so a null
                    // instance is never written into the selected view here.
                    if (_patientsThumbnailViewModel.CurrentPatient.CurrentThumbnail.TargetInstance != null)
                    {
                        _currentViewContainer.SelectedImageViewModel.TargetInstance = _patientsThumbnailViewModel.CurrentPatient.CurrentThumbnail.TargetInstance;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        /// <summary>
        /// 다음 이미지를 보여준다.
        /// </summary>
        public void NewerInstance()
        {
            // The connector handle is taken before the try; the finally block only clears this
            // local reference.
            IConnector _connector = DataConnector.Handle;
            try
            {
                // All five references must be non-null. Otherwise nothing runs, including the
                // multiview download at the end.
                if (null != _patientsThumbnailViewModel
                    && null != _patientsThumbnailViewModel.CurrentPatient
                    && null != _fmxViewModel
                    && null != _fmxViewModel.SelectedImageViewModel
                    && null != _fmxViewModel.SelectedImageViewModel.TargetInstance)
                {
                    InstanceInformation[] _instanceInformationArray = null;

                    // Lists the patient's instances with the same modality and body part as the
                    // FMX selected image; the array order decides what counts as next. If the
                    // search returns false, the loop is skipped but the multiview download below
                    // still runs.
                    if (_connector.SearchInstanceByModality((long)_patientsThumbnailViewModel.CurrentPatient.TargetPatient.PatientIndex
                                                        , (long)RayDataConvert.ConvertToModalityType(_fmxViewModel.SelectedImageViewModel.Modality)
                                                        , _fmxViewModel.SelectedImageViewModel.TargetInstance.BodyPartExamined
                                                        , out _instanceInformationArray))
                    {
                        int InformationCount = _instanceInformationArray.Length;

                        for (int index = 0; index < InformationCount; index++)
                        {
                            // Finds the current instance in the result by InstanceID.
                            if (_instanceInformationArray[index].InstanceID == _fmxViewModel.SelectedImageViewModel.TargetInstance.InstanceID)
                            {
                                // When the current instance is last there is nothing newer, so the
                                // view is left as it is. Example: with 3 results, a current index
                                // of 1 moves to index 2, while a current index of 2 stops here.
                                if (index >= InformationCount - 1)
                                {
                                    break;
                                }

                                // Takes the Patient object that the current instance belongs to,
                                // three Parent levels up, so the search below covers every study
                                // and series of that patient.
                                Patient targetPatient = _fmxViewModel.SelectedImageViewModel.TargetInstance.Parent.Parent.Parent;
                                // TargetInstance is cleared so the nested loops can use it as a
                                // found flag. If no instance of the patient matches the next ID,
                                // the view keeps a null TargetInstance.
                                _fmxViewModel.SelectedImageViewModel.TargetInstance = null;

                                foreach (Study study in targetPatient)
                                {
                                    // Stops scanning further studies once an inner loop has set
                                    // the instance.
                                    if (null != _fmxViewModel.SelectedImageViewModel.TargetInstance)
                                    {
                                        break;
                                    }

                                    foreach (Series series in study)
                                    {
                                        // Stops scanning further series once a match is set.
                                        if (null != _fmxViewModel.SelectedImageViewModel.TargetInstance)
                                        {
                                            break;
                                        }

                                        foreach (Instance instance in series)
                                        {
                                            // Matches against the entry right after the current
                                            // one in the search result.
                                            if (instance.InstanceID == _instanceInformationArray[index + 1].InstanceID)
                                            {
                                                _fmxViewModel.SelectedImageViewModel.TargetInstance = instance;
                                                // The download starts only after the new instance is
                                                // assigned, so it loads the newly chosen image.
                                                _fmxViewModel.SelectedImageViewModel.ImageDownload();
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Only the first entry that matches the current InstanceID is
                                // processed.
                                break;
                            }
                        }
                    }

                    // Runs whenever the guard passed, whether or not a newer instance was found.
                    // It acts on the multiview selected image, not the FMX one.
                    _multiViewModel.SelectedImageViewModel.ImageDownload();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                _connector = null;
            }
        }

        /// <summary>
        /// 이전 이미지를 보여준다.
        /// </summary>
        public void OlderInstance()
        {
            // Mirrors NewerInstance but steps one entry back in the same search result.
            IConnector _connector = DataConnector.Handle;
            try
            {
                if (null != _patientsThumbnailViewModel
                    && null != _patientsThumbnailViewModel.CurrentPatient
                    && null != _fmxViewModel
                    && null != _fmxViewModel.SelectedImageViewModel
                    && null != _fmxViewModel.SelectedImageViewModel.TargetInstance)
                {
                    InstanceInformation[] _instanceInformationArray = null;

                    if (_connector.SearchInstanceByModality((long)_patientsThumbnailViewModel.CurrentPatient.TargetPatient.PatientIndex
                                                        , (long)RayDataConvert.ConvertToModalityType(_fmxViewModel.SelectedImageViewModel.Modality)
                                                        , _fmxViewModel.SelectedImageViewModel.TargetInstance.BodyPartExamined
                                                        , out _instanceInformationArray))
                    {
                        int InformationCount = _instanceInformationArray.Length;
                        for (int index = 0; index < InformationCount; index++)
                        {
                            if (_instanceInformationArray[index].InstanceID == _fmxViewModel.SelectedImageViewModel.TargetInstance.InstanceID)
                            {
                                // At index 0 there is nothing older, so the view is left
                                // unchanged. Example: a current index of 2 moves to index 1, while
                                // a current index of 0 stops here.
                                if (0 >= index)
                                {
                                    break;
                                }

                                Patient targetPatient = _fmxViewModel.SelectedImageViewModel.TargetInstance.Parent.Parent.Parent;
                                _fmxViewModel.SelectedImageViewModel.TargetInstance = null;

                                foreach (Study study in targetPatient)
                                {
                                    if (null != _fmxViewModel.SelectedImageViewModel.TargetInstance)
                                    {
                                        break;
                                    }

                                    foreach (Series series in study)
                                    {
                                        if (null != _fmxViewModel.SelectedImageViewModel.TargetInstance)
                                        {
                                            break;
                                        }

                                        foreach (Instance instance in series)
                                        {
                                            // Matches against the entry right before the current
                                            // one.
                                            if (instance.InstanceID == _instanceInformationArray[index - 1].InstanceID)
                                            {
                                                _fmxViewModel.SelectedImageViewModel.TargetInstance = instance;
                                                _fmxViewModel.SelectedImageViewModel.ImageDownload();
                                                break;
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }

                    // Runs whenever the guard passed, as in NewerInstance.
                    _multiViewModel.SelectedImageViewModel.ImageDownload();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                _connector = null;
            }
        }


        #endregion Series,Instance의 Newer,Older

        #region MultiView 이벤트 연결

        /// <summary>
        /// 레이아웃 타입이 변경되었을 때
        /// </summary>
        /// <param name="viewType"></param>
        protected void MultiView_ViewLayoutChanged(int viewType)
        {
            // Forwards one layout value to up to three targets: the multiview layout, the
            // thumbnail window count and the FMX layout. Each target is updated only when its view
            // model exists.
            try
            {
                if (null != _multiViewModel)
                {
                    _multiViewModel.SetViewLayout(viewType);
                }

                if (null != _patientsThumbnailViewModel)
                {
                    // Maps the layout to a thumbnail window count: 1x1 gives 1, 1x2 and 2x2 give
                    // 2, 1x3 and 3x3 give 3, and 4x4 gives 4. Any other value leaves the count
                    // unchanged.
                    switch (viewType)
                    {
                        case (int)LayoutType.Layout1x1:
                            _patientsThumbnailViewModel.SetWindowCount(1);
                            break;
                        case (int)LayoutType.Layout1x2:
                            _patientsThumbnailViewModel.SetWindowCount(2);
                            break;
                        case (int)LayoutType.Layout2x2:
                            _patientsThumbnailViewModel.SetWindowCount(2);
                            break;
                        case (int)LayoutType.Layout1x3:
                            _patientsThumbnailViewModel.SetWindowCount(3);
                            break;
                        case (int)LayoutType.Layout3x3:
                            _patientsThumbnailViewModel.SetWindowCount(3);
                            break;
                        case (int)LayoutType.Layout4x4:
                            _patientsThumbnailViewModel.SetWindowCount(4);
                            break;
                    }
                }

                if (null != _fmxViewModel)
                {
                    // Only the Ivory layout values change the FMX arrangement; other values leave
                    // it untouched.
                    switch (viewType)
                    {
                        case (int)LayoutType.LayoutIvoryFMXOne:
                            _fmxViewModel.FMXOneLayout();
                            break;
                        case (int)LayoutType.LayoutIvoryCameraOne:
                            _fmxViewModel.CameraOneLayout();
                            break;
                        case (int)LayoutType.LayoutIvoryCameraFMX:
                            _fmxViewModel.FMXCameraLayout();
                            break;
                        case (int)LayoutType.LayoutIvoryFMXPan:
                            _fmxViewModel.PanoramaFMXLayout();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// 이미지 다운로드 전 이벤트
        /// </summary>
        /// <param name="imageviewmodel"></param>
        protected void MultiView_BeforeImageCall(BaseImageViewModel imageviewmodel)
        {
            try
            {
                // The FMX view model is told about an image request only in FMX view mode, and
                // only when the toolbar and FMX view models exist.
                if (_viewToolbarViewModel != null
                    && _isFMXViewMode == true
                    && _fmxViewModel != null)
                {
                    _fmxViewModel.BeforeImage(_mainWindow, imageviewmodel);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// 전체화면 이벤트
        /// </summary>
        protected void MultiView_FullScreenCall()
        {
            try
            {
                // A full-screen request from the multiview opens the full-screen view; errors are
                // logged.
                OpenFullScreenView();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion MultiView 이벤트 연결


        #region FMXView 이벤트 연결

        /// <summary>
        /// FMX 뷰 모드가 변경되었을 때
        /// </summary>
        /// <param name="isFMXViewMode"></param>
        protected void IsFMXViewModeChanged(bool isFMXViewMode)
        {
            // Checks the FMX view button when FMX mode is on, otherwise the image view button.
            try
            {
                (isFMXViewMode ? _mainWindow.FMXViewButton : _mainWindow.ImageViewButton).IsChecked = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// FMX 선택이 변경되었을 때
        /// </summary>
        /// <param name="mode"></param>
        protected void FMXLayoutSelectionChanged(FMXMode mode)
        {
            try
            {
                // The mode is stored only when the FMX view model exists; otherwise the change is
                // ignored.
                if (_fmxViewModel != null)
                {
                    _fmxViewModel.FMXLayoutMode = mode;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion FMXView 이벤트 연결



        #region ViewToolbar 이벤트 연결

        /// <summary>
        /// IO センサー撮影ボタンを押した時
        /// </summary>
        protected void ViewToolbar_AcqusitionIOSensor(PatientThumbnailViewModel viewmodel, string seriesID, bool isRIOScanCall)
        {
            try
            {
                // The sensor acquisition executable path is the configured folder combined with
                // the configured process name.
                string excutePath = System.IO.Path.Combine(CommonConfig.Handle.IOAcquisitionPath, CommonConfig.Handle.IOAcquisitionProcessName);

                // If the executable is missing, a warning is shown and the method returns before
                // any thread is started.
                if (File.Exists(excutePath) == false)
                {
                    UtilMessageBox.ShowDialog("Acquisition_Install_RayIO", "Common_Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop, true);
                    return;
                }

                //ユーザコントロールなので、Windowの位置を取得(今は固定サイズなので固定値)
                _mainWindow.Dispatcher.Invoke((Action)(() =>
                {
                    var panelDiff = (_mainWindow.BottomFMXUserControl.ActualWidth - 212) / 2;

                    // Measures the bottom FMX control with unlimited space and then arranges it at
                    // its current actual size. This runs through Dispatcher.Invoke, which blocks
                    // until the UI thread has finished it.
                    _mainWindow.BottomFMXUserControl.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    _mainWindow.BottomFMXUserControl.Arrange(new Rect(0, 0, _mainWindow.BottomFMXUserControl.ActualWidth, _mainWindow.BottomFMXUserControl.ActualHeight));
                }));

                // A previous acquisition thread is waited on for up to 10000 ms (10 seconds) on
                // the calling thread and then dropped, whether or not it has ended.
                if (_acquisitionCallThread != null)
                {
                    _acquisitionCallThread.Join(10000);
                    _acquisitionCallThread = null;
                }

                // The launch runs on a separate thread so the caller does not wait for process
                // start-up or the RIO step.
                ThreadStart tempThreadStart = new ThreadStart(() =>
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = excutePath;
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    info.UseShellExecute = false;
                    // The configured argument format receives, in order: patient ID, AE title, IP,
                    // port, patient name and series ID. Slashes are removed from the name, so
                    // "A/B" becomes "AB".
                    info.Arguments = String.Format(CommonConfig.Handle.IOAcquisitionArguments
                        , viewmodel.TargetPatient.PatientID
                        , viewmodel.ExecuteAETitle
                        , CommonConfig.Handle.IOAcquisitionIP
                        , CommonConfig.Handle.IOAcquisitionPort
                        , viewmodel.TargetPatient.PatientName.Replace("/", string.Empty)
                        , seriesID);

                    // The Process object is disposed at once, which releases its handle without
                    // waiting for the launched program to exit.
                    Process.Start(info).Dispose();

                    // RIO対応
                    if (isRIOScanCall && CommonConfig.Handle.UseRIO)
                    {
                        // The RIO step runs only when the caller asked for it and RIO is enabled
                        // in the configuration. It runs on this background thread, after the
                        // launch.
                        CallRIO(excutePath, viewmodel);
                    }
                });

                // The thread is stored so the next acquisition call can wait on it.
                _acquisitionCallThread = new Thread(tempThreadStart);
                _acquisitionCallThread.Start();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        // カメラもRIO,ICを分離
        /// <summary>
        /// IO カメラ撮影ボタンを押した時
        /// </summary>
        protected void ViewToolbar_AcqusitionIOCamera(PatientThumbnailViewModel viewmodel, string seriesID)
        {
            try
            {
                // The camera variant uses the IC process name in the same folder and the same
                // argument format, and has no RIO step.
                string excutePath = System.IO.Path.Combine(CommonConfig.Handle.IOAcquisitionPath, CommonConfig.Handle.ICAcquisitionProcessName);

                if (File.Exists(excutePath) == false)
                {
                    UtilMessageBox.ShowDialog("Acquisition_Install_RayIO", "Common_Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop, true);
                    return;
                }

                //コントロールなので、Windowの位置を取得(今は固定サイズなので固定値)
                _mainWindow.Dispatcher.Invoke((Action)(() =>
                {
                    // Same measure and arrange of the bottom FMX control on the UI thread as in
                    // the sensor variant.
                    var panelDiff = (_mainWindow.BottomFMXUserControl.ActualWidth - 212) / 2;

                    _mainWindow.BottomFMXUserControl.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    _mainWindow.BottomFMXUserControl.Arrange(new Rect(0, 0, _mainWindow.BottomFMXUserControl.ActualWidth, _mainWindow.BottomFMXUserControl.ActualHeight));

                }));

                // Waits up to 10 seconds for a previous acquisition thread, as in the sensor
                // variant.
                if (_acquisitionCallThread != null)
                {
                    _acquisitionCallThread.Join(10000);
                    _acquisitionCallThread = null;
                }

                ThreadStart tempThreadStart = new ThreadStart(() =>
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = excutePath;
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    info.UseShellExecute = false;
                    info.Arguments = String.Format(CommonConfig.Handle.IOAcquisitionArguments
                        , viewmodel.TargetPatient.PatientID
                        , viewmodel.ExecuteAETitle
                        , CommonConfig.Handle.IOAcquisitionIP
                        , CommonConfig.Handle.IOAcquisitionPort
                        , viewmodel.TargetPatient.PatientName.Replace("/", string.Empty)
                        , seriesID);

                    Process.Start(info).Dispose();
                });

                // The thread is stored so the next acquisition call can wait on it.
                _acquisitionCallThread = new Thread(tempThreadStart);
                _acquisitionCallThread.Start();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Runs FMXMode on the UI thread: directly when the caller already has dispatcher access,
        /// otherwise through a blocking Dispatcher.Invoke. Nothing happens when there is no main
        /// window.
        /// </summary>
        protected void ChangeFMXMode(int fmxMode)
        {
            if (_mainWindow != null)
            {
                if (_mainWindow.Dispatcher.CheckAccess())
                {
                    FMXMode(fmxMode);
                }
                else
                {
                    _mainWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        FMXMode(fmxMode);
                    }));
                }
            }
        }

        /// <summary>
        /// Turns the numeric mode into one of the FMX toolbar view model's mode flags; nothing
        /// happens when the toolbar is absent.
        /// </summary>
        private void FMXMode(int fmxMode)
        {
            if (_mainWindow.FMXViewToolbar != null)
            {
                ViewToolbarViewModel viewmodel = _mainWindow.FMXViewToolbar.DataContext as ViewToolbarViewModel;

                // Only the flag for the matching mode is set to true, and no other flag is cleared
                // here. Unknown values change nothing.
                switch (fmxMode)
                {
                    case (int)ConfigModule.FMXMode.Bitewing4: viewmodel.IsBitewing4 = true; break;
                    case (int)ConfigModule.FMXMode.Bitewing7: viewmodel.IsBitewing7 = true; break;
                    case (int)ConfigModule.FMXMode.FMX10: viewmodel.IsFMX10 = true; break;
                    case (int)ConfigModule.FMXMode.FMX12: viewmodel.IsFMX12 = true; break;
                    case (int)ConfigModule.FMXMode.FMX14: viewmodel.IsFMX14 = true; break;
                    case (int)ConfigModule.FMXMode.FMX18: viewmodel.IsFMX18 = true; break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Calibration 적용 버튼 클릭 이벤트
        /// </summary>
        protected void ViewToolbar_Calibration()
        {
            try
            {
                // Switches the multiview into calibration mode; errors are logged.
                _multiViewModel.SetCalibrationMode(true);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// 저장 버튼 클릭 이벤트
        /// </summary>
        protected void ViewToolbar_Save()
        {
            try
            {
                // Saves only when a multiview image is selected, calling SaveSeries with true.
                if (_multiViewModel.SelectedImageViewModel != null)
                {
                    _multiViewModel.SelectedImageViewModel.SaveSeries(true);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// 프린트 버튼 클릭 이벤트
        /// </summary>
        protected void ViewToolbar_Print()
        {
            try
            {
                // In FMX mode, the instances currently displayed by the FMX view are printed
                // together.
                if (_isFMXViewMode == true)
                {
                    FMXPrint(_fmxViewModel.GetDisplayInstanceList());
                }
                else
                {
                    if (_multiViewModel.SelectedImageViewModel != null)
                    {
                        // The selected series is printed on its own when the second view is hidden
                        // or a full-screen view model exists. Otherwise the instances of all four
                        // views are printed as one job.
                        if (_multiViewModel.IsSecondViewVisibility == false
                            || _fullScreenViewModel != null)
                        {
                            Print(_multiViewModel.SelectedImageViewModel.TargetSeries);
                        }
                        else
                        {
                            // The list always holds four entries, first to fourth view, and an
                            // entry is null when that view has no instance.
                            List<Instance> instanceList = new List<Instance>();

                            instanceList.Add(_multiViewModel.FirstImageViewModel.TargetInstance);
                            instanceList.Add(_multiViewModel.SecondImageViewModel.TargetInstance);
                            instanceList.Add(_multiViewModel.ThirdImageViewModel.TargetInstance);
                            instanceList.Add(_multiViewModel.FourthImageViewModel.TargetInstance);

                            MultiPrint(instanceList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// 비교 버튼 클릭 이벤트
        /// </summary>

        protected void ViewToolbar_Compare()
        {
            try
            {
                // Compare opens only in FMX mode, and only when a container with a selected image
                // exists.
                if (_viewToolbarViewModel != null
                    && _isFMXViewMode == true
                    && _fmxViewModel != null
                    && _currentViewContainer != null
                    && _currentViewContainer.SelectedImageViewModel != null)
                {
                    // The selected image's instance tag is updated before its state is carried
                    // into the compare view.
                    _currentViewContainer.SelectedImageViewModel.UpdateInstanceTag();

                    // The compare view model is created once and reused. Its close and print
                    // handlers are attached only at creation, so repeated compares do not
                    // subscribe twice.
                    if (_fullScreenViewModel == null)
                    {
                        _fullScreenViewModel = new CompareViewModel();
                        _fullScreenViewModel.CloseWindow += new CloseWindowEventHandler(CloseFullScreenView);
                        _fullScreenViewModel.PrintEvent += new PrintEventHandler(CompareView_Print);
                    }

                    // The main window's toolbar, implant and object panels lose their DataContext,
                    // because the same view models are handed to the compare view below.
                    _mainWindow.ImageToolbarView.DataContext = null;
                    _mainWindow.ImplantView.DataContext = null;
                    _mainWindow.ObjectConfigurationView.DataContext = null;

                    // If the FMX selected view has no instance, the most recent instance for that
                    // view is used instead.
                    _fullScreenViewModel.SelectedImageViewModel.TargetInstance = _fmxViewModel.SelectedImageViewModel.TargetInstance == null ?
                                                                                 _fmxViewModel.GetRecentInstanceByImageViewModel(_fmxViewModel.SelectedImageViewModel) :
                                                                                 _fmxViewModel.SelectedImageViewModel.TargetInstance;

                    // The instance index is copied only when it is zero or more.
                    if (_fmxViewModel.SelectedImageViewModel.InstanceIndex >= 0)
                    {
                        _fullScreenViewModel.SelectedImageViewModel.InstanceIndex = _fmxViewModel.SelectedImageViewModel.InstanceIndex;
                    }

                    _fullScreenViewModel.IsFMXMode = _isFMXViewMode;

                    _fullScreenViewModel.SelectedImageViewModel.UseFMXControlStyle = false;
                    _fullScreenViewModel.ImageToolbarViewModel = _imageToolbarViewModel;
                    _fullScreenViewModel.ObjectConfigurationViewModel = _objectConfigurationViewModel;
                    _fullScreenViewModel.ImplantViewModel = _implantSelectingViewModel;

                    // IsBedded is forced to true before the toolbar view model is used by the
                    // compare view.
                    if (this._imageToolbarViewModel.IsBedded == false)
                    {
                        this._imageToolbarViewModel.IsBedded = true;
                    }

                    // The compare view starts with the mouse action of the currently selected
                    // view.
                    _fullScreenViewModel.SetMouseAction(_currentViewContainer.SelectedImageViewModel.MouseAction.MouseActionType);

                    // Any existing full-screen window is detached from its owner and data, then
                    // closed, before a new one is created.
                    if (_fullScreenWindow != null)
                    {
                        _fullScreenWindow.Owner = null;
                        _fullScreenWindow.DataContext = null;
                        _fullScreenWindow.Close();
                        _fullScreenWindow = null;
                    }

                    _fullScreenWindow = new FullScreenWindow();

                    _fullScreenWindow.Owner = _mainWindow;
                    _fullScreenWindow.DataContext = _fullScreenViewModel;

                    // The full-screen flag is set before the dialog opens. SetNextSeries reads it
                    // to choose full-screen calibration.
                    _isImageFullScreenMode = true;

                    SetThumbnailInformation();

                    // The toolbar buttons are synced to the compare view's mouse action, and the
                    // toolbar now targets the compare view's image.
                    ImageToolbarViewModelButtonEvent(_fullScreenViewModel.MouseAction.MouseActionType);
                    _viewToolbarViewModel.SelectedImageView = _fullScreenViewModel.SelectedImageViewModel;
                    _fullScreenViewModel.IsCompareViewMode = true;

                    // ShowDialog blocks here until the compare window closes.
                    _fullScreenWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion ViewToolbar 이벤트 연결

        #region FMX이나 CDImportView에서 이미지나 시리즈를 선택했을 때 처리

        /// <summary>
        /// 마우스 더블클릭으로 이미지가 오픈됐을 때
        /// </summary>
        protected void ViewOpendEvent(int index, Series series, Instance instance)
        {
            // Places an opened series or instance into a multiview slot, then records its patient
            // as the most recently opened.
            try
            {
                if (_patientsThumbnailViewModel != null && _multiViewModel != null)
                {
                    BaseImageViewModel firstViewModel;

                    // Indexes 1 to 4 drop straight into that fixed view; any other index lets the
                    // code choose a target.
                    switch (index)
                    {
                        case 1:
                            _multiViewModel.DroppedImage(_multiViewModel.FirstImageViewModel, series, instance);
                            break;
                        case 2:
                            _multiViewModel.DroppedImage(_multiViewModel.SecondImageViewModel, series, instance);
                            break;
                        case 3:
                            _multiViewModel.DroppedImage(_multiViewModel.ThirdImageViewModel, series, instance);
                            break;
                        case 4:
                            _multiViewModel.DroppedImage(_multiViewModel.FourthImageViewModel, series, instance);
                            break;
                        default:
                            // The default target is the selected view, used as-is when it holds no
                            // series.
                            firstViewModel = _multiViewModel.SelectedImageViewModel;
                            // 현재 선택된 ImageView에 시리즈가 할당되어 있을 경우
                            // 시리즈가 없는 보이는 다른 이미지뷰에 시리즈를 할당해 줌.
                            // CommonConfig에 ThumnailType이 LocalLoad일 때 현재 선택된 시리즈와 할당될 시리즈가 같지 않을 때만 적용.

                            if (null != firstViewModel.TargetSeries)
                            {
                                // With LocalLoad thumbnails, opening the series that is already
                                // selected sets the target to null, so nothing is dropped.
                                if (CommonConfig.Handle.ThumbnailType == ThumbnailType.LocalLoad
                                    && firstViewModel.TargetSeries == series)
                                {
                                    firstViewModel = null;
                                }
                                // The empty-view checks run from the fourth view to the first, and
                                // each later match overrides the earlier one, so the
                                // lowest-numbered visible view without a series wins. Example: if
                                // the second and fourth views are both visible and empty, the
                                // fourth is picked first and then replaced by the second. If no
                                // such view exists, the selected view's series is replaced.
                                if (firstViewModel != null && _multiViewModel.IsFourthViewVisibility == true && null == _multiViewModel.FourthImageViewModel.TargetSeries)
                                {
                                    firstViewModel = _multiViewModel.FourthImageViewModel;
                                }
                                if (firstViewModel != null && _multiViewModel.IsThirdViewVisibility == true && null == _multiViewModel.ThirdImageViewModel.TargetSeries)
                                {
                                    firstViewModel = _multiViewModel.ThirdImageViewModel;
                                }
                                if (firstViewModel != null && _multiViewModel.IsSecondViewVisibility == true && null == _multiViewModel.SecondImageViewModel.TargetSeries)
                                {
                                    firstViewModel = _multiViewModel.SecondImageViewModel;
                                }
                                if (firstViewModel != null && _multiViewModel.IsFirstViewVisibility == true && null == _multiViewModel.FirstImageViewModel.TargetSeries)
                                {
                                    firstViewModel = _multiViewModel.FirstImageViewModel;
                                }
                            }

                            // Drops into the chosen view and points the toolbar at it; when the
                            // target is null, only the patient list below is updated.
                            if (firstViewModel != null)
                            {
                                _multiViewModel.DroppedImage(firstViewModel, series, instance);
                                _viewToolbarViewModel.SelectedImageView = firstViewModel;
                            }
                            break;
                    }

                    if (series != null)
                    {
                        // The patient two parents above the series is removed and then re-added at
                        // the end. This keeps the list in order of most recent opening, with no
                        // duplicate for a patient added this way.
                        if (_openPatientList.Contains(series.Parent.Parent))
                        {
                            _openPatientList.Remove(series.Parent.Parent);
                        }

                        _openPatientList.Add(series.Parent.Parent);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        ///  Image Number visibilitiy 값 변경
        /// </summary>
        /// <param name="isVisibility">visibilitiy 값</param>
        protected void ViewMenuItemOpenedEvent(bool isVisibility)
        {
            try
            {
                // The image index display is changed only when both thumbnail and multiview view
                // models exist.
                if (_patientsThumbnailViewModel != null && _multiViewModel != null)
                {
                    _multiViewModel.IsWindowIndexVisibility = isVisibility;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion FMX나 CDImportView에서 이미지나 시리즈를 선택했을 때 처리

        #region Thumbnail 우 클릭 시 Context Menu 진행

        protected void ExportThumbnail(DicomThumbnailItemViewModel viewmodel)
        {
            try
            {
                // Adds the series to the export list only when the list does not already contain
                // the thumbnail's series.
                if (viewmodel != null
                    && _exportViewViewerModel != null
                    && !_exportViewViewerModel.ExportSeriesList.Contains(viewmodel.TargetSeries))
                {
                    // Enables and checks the export button so the export screen is shown.
                    _mainWindow.ExportViewButton.IsEnabled = true;        // Activate Export button
                    _mainWindow.ExportViewButton.IsChecked = true;        // Display Export Screen

                    // A clone of the series is added, not the thumbnail's own Series object.
                    _exportViewViewerModel.AddSeries((Series)viewmodel.TargetSeries.Clone());

                    // Raises change notifications for the export screen's derived properties so
                    // its bindings refresh after the add.
                    _exportViewViewerModel.NotifyPropertyChanged("IsPanoCephOnly");
                    _exportViewViewerModel.NotifyPropertyChanged("IsEnableRemoveAll");
                    _exportViewViewerModel.NotifyPropertyChanged("IsEnableExport");

                    // Shows an information dialog confirming that the series was added for export.
                    UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("MSG_Export_Add_Patient_Series"), StringResource.Handle.FindResource("Common_Information"), System.Windows.MessageBoxButton.OK, null);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                // The passed thumbnail view model is disposed on every path, including when
                // nothing was exported, so the caller must not use it afterwards.
                if (viewmodel != null)
                {
                    viewmodel.Dispose();
                    viewmodel = null;
                }
            }
        }

        protected void SendThumbnail(DicomThumbnailItemViewModel viewmodel)
        {
            try
            {
                if (viewmodel != null)
                {
                    // Opens a modal DICOM send dialog for the Parent of the thumbnail's series,
                    // owned by the application's main window.
                    ExportViewModule.Views.DICOMSendView sendView = new ExportViewModule.Views.DICOMSendView();
                    ExportViewModule.ViewModels.DICOMSendViewModel sendViewModel = new ExportViewModule.ViewModels.DICOMSendViewModel(viewmodel.TargetSeries.Parent);
                    sendView.DataContext = sendViewModel;

                    sendView.Owner = Application.Current.MainWindow;
                    sendView.ShowDialog();

                    sendViewModel = null;
                    sendView = null;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                // The thumbnail view model is disposed on every path, as in ExportThumbnail.
                if (viewmodel != null)
                {
                    viewmodel.Dispose();
                    viewmodel = null;
                }
            }
        }
        #endregion Thumbnail 우 클릭 시 Context Menu 진행
    }
}
