/*
 * Partial view-model logic for the main window: teardown, a disk-capacity watchdog, server
 * connection checks and a wait overlay. Dispose saves whichever image view is active, then unhooks
 * every child view-model's events before disposing it. The capacity timer is one-shot:
 * Capacity_Elapsed stops it, measures the drives, lets CheckCapacitySituation set the UI state and
 * the _isCapacityTimerStart flag, and re-arms the timer only if that flag is set. Both connection
 * methods show the wait dialog on the UI thread, start a worker thread, and marshal all their work
 * back through the window's Dispatcher.
 */
namespace Ray.Aproject.SmartDent
{
	using System;
	using System.ComponentModel;
	using System.Reflection;
	using System.Threading;
	using System.Timers;
	using System.Windows;
	using Ray.Aproject.ConfigModule;
	using Ray.Aproject.DicomAdaptorModule.Data;
	using Ray.Aproject.ExportViewModule.ViewModels;
	using Ray.Aproject.ImageViewModule.Objects;
	using Ray.Aproject.ImageViewModule.ViewModels;
	using Ray.Aproject.ImageViewModule.ViewModels.FMXViewModel;
	using Ray.Aproject.ImageViewModule.ViewModels.FullScreenViewModel;
	using Ray.Aproject.ImageViewModule.ViewModels.MultiViewModel;
	using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
	using Ray.Aproject.LogModule;
	using Ray.Aproject.PatientViewModule.ViewModels;
	using Ray.Aproject.ResourceModule;
	using Ray.Aproject.SmartDent.ViewModels;
	using Ray.Aproject.UtilityModule;
	using Ray.Aproject.UtilityModule.Views;
	using Ray.Aproject.WebServiceAdaptorModule;

	/// <summary>
	/// MainWindow에서 사용하는 ViewModel 클래스
	/// </summary>
	internal partial class MainWindowModel : INotifyPropertyChanged
	{
		#region CommonMethod

		/// <summary>
		/// 이벤트 핸들러 제거
		/// </summary>
		private void Dispose()
		{
			// One try block covers the whole teardown, so an exception at any step is logged and
			// the remaining steps are skipped.
			try
			{
				// The patient-check thread is stopped first, and only if it is still running; the
				// field is cleared in either case.
				if (this._patientscheckThread != null)
				{
					if (this._patientscheckThread.IsAlive)
					{
						this._patientscheckThread.Abort();
					}

					this._patientscheckThread = null;
				}

				// The timer is stopped and its Elapsed handler removed before Dispose, so no
				// further Capacity_Elapsed callback reaches this model during teardown.
				if (this._capacityTimer != null)
				{
					this._capacityTimer.Stop();
					this._capacityTimer.Elapsed -= this.Capacity_Elapsed;
					this._capacityTimer.Dispose();
					this._capacityTimer = null;
				}

				// Only the active view mode is saved here: FMX saves its own model, and the normal
				// mode saves the multi view.
				if (this._isFMXViewMode == true)
				{
					// FMX Save
					if (this._fmxViewModel != null)
					{
						// The multi view is turned off for calibration (null, true) before saving,
						// so the save does not run in calibration mode.
						this._fmxViewModel.Save();
					}
				}
				else
				{
					// MultiView calibration apply
					if (this._multiViewModel != null)
					{
						// Calibration Off
						this._multiViewModel.ApplyCalibration(null, true);

						// Multi Save
						this._multiViewModel.Save();
					}
				}

				// MultiView Save
				if (this._multiViewModel != null)
				{
					// need save println
					if (this._multiViewModel.NeedSave() == true)
					{
						// If the multi view still reports unsaved data after the save, the image
						// view toggle button is checked.
						this._mainWindow.ImageViewButton.IsChecked = true;
					}

					// Each handler is removed before the child is disposed, so the disposed
					// view-model keeps no reference back to this model.
					this._multiViewModel.SelectedViewEvent -= this.MultiView_SelectedViewEvent;
					this._multiViewModel.SelectedAnnotation -= this.SelectedAnnotationObject;
					this._multiViewModel.FullScreenCall -= this.OpenFullScreenView;
					this._multiViewModel.CalibrationModeChangedEvent -= this.CalibrationModeChanged;
					this._multiViewModel.CalibrationCompleteEvent -= this.CalibrationComplete;
					this._multiViewModel.Dispose();
				}

				// The field is set to null even when it was already null, so later calls in this
				// class can rely on a null check.
				this._multiViewModel = null;

				// FMX Save & Event Remove
				if (this._fmxViewModel != null)
				{
					// The FMX model shares SelectedAnnotationObject and OpenFullScreenView with
					// the multi view, so each event is unhooked separately here.
					this._fmxViewModel.SelectedViewEvent -= this.FMXView_SelectedViewEvent;
					this._fmxViewModel.SelectedAnnotation -= this.SelectedAnnotationObject;
					this._fmxViewModel.FullScreenCall -= this.OpenFullScreenView;
					this._fmxViewModel.Dispose();
				}

				this._fmxViewModel = null;

				// ImplantSelectingViewModel Event Remove
				if (this._implantSelectingViewModel != null)
				{
					// The implant selector is unhooked from both its selection-change and
					// manufacturer-load callbacks before disposal.
					this._implantSelectingViewModel.ImplantSelectionChanged -= this.ImplantSelectingViewModel_ImplantSelectionChanged;
					this._implantSelectingViewModel.ManufactureLoadedEvent -= this.ImplantManufactureListLoaded;
					this._implantSelectingViewModel.Dispose();
				}

				this._implantSelectingViewModel = null;

				// ObjectConfigurationViewModel Event Remove
				if (this._objectConfigurationViewModel != null)
				{
					// The brush and thickness change events are removed before the configuration
					// panel model is disposed.
					this._objectConfigurationViewModel.SelectedBrushChanged -= this.ObjectConfiguration_SelectedBrushChanged;
					this._objectConfigurationViewModel.SelectedThicknessChanged -= this.ObjectConfiguration_SelectedThicknessChanged;
					this._objectConfigurationViewModel.Dispose();
				}

				this._objectConfigurationViewModel = null;

				// PatientsScreens 이벤트 핸들러 제거
				if (this._searchPatientViewModel != null)
				{
					// All six patient-search callbacks (open, export, delete, modify, FMX and
					// camera acquisition) are removed before the search view-model is disposed.
					this._searchPatientViewModel.OpenPatientEvent -= this.OpenPatientEvent;
					this._searchPatientViewModel.ExportPatientEvent -= this.ExportPatientEvent;
					this._searchPatientViewModel.DeletePatientEvent -= this.DeletePatientEvent;
					this._searchPatientViewModel.ModifyPatientInEvent -= this.ModifyPatientEvent;
					this._searchPatientViewModel.AcquisitionFMXEvent -= this.AcquisitionFMXEvent;
					this._searchPatientViewModel.AcquisitionCameraEvent -= this.AcquisitionCameraEvent;
					this._searchPatientViewModel.Dispose();
				}

				this._searchPatientViewModel = null;

				if (this._patientsThumbnailViewModel != null)
				{
					// The thumbnail model has no subscriptions from this class to remove, so it is
					// only disposed.
					this._patientsThumbnailViewModel.Dispose();
				}

				this._patientsThumbnailViewModel = null;

				// BaseImageToolbar 이벤트 핸들러 제거
				if (this._imageToolbarViewModel != null)
				{
					// Many tool buttons route to the same ImageToolbarViewModelButtonEvent
					// handler. Each event holds its own subscription, so each one must be removed
					// separately.
					this._imageToolbarViewModel.AngleButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.ArrowButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.FreelineButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.LengthButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.LineButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.MagnifyButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.PanningButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.PolylengthButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.PolylineButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.ImplantButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.SelectingButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.TextButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.WindowingButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.ZoomingButtonEvent -= this.ImageToolbarViewModelButtonEvent;

					// Geometry, fit, filter, reset, popup and delete buttons each have a dedicated
					// handler, removed here one for one.
					this._imageToolbarViewModel.RotatingButtonEvent -= this.ImageToolbar_RotateImage;
					this._imageToolbarViewModel.VerticalFlipButtonEvent -= this.ImageToolbar_VerticalFlipImage;
					this._imageToolbarViewModel.HorizontalFlipButtonEvent -= this.ImageToolbar_HorizontalFlipImage;

					this._imageToolbarViewModel.VerticalFitonButtonEvent -= this.ImageToolbar_VerticalFitonImage;
					this._imageToolbarViewModel.HorizontalFitonButtonEvent -= this.ImageToolbar_HorizontalFitonImage;

					this._imageToolbarViewModel.ColorMappingButtonEvent -= this.ImageToolbar_ColormappingImage;
					this._imageToolbarViewModel.InvertButtonEvent -= this.ImageToolbar_InvertImage;
					this._imageToolbarViewModel.MedianButtonEvent -= this.ImageToolbar_MedianImage;
					this._imageToolbarViewModel.SharpenButtonEvent -= this.ImageToolbar_SharpenImage;

					this._imageToolbarViewModel.InitializeButtonEvent -= this.ImageToolbar_InitializeImage;
					this._imageToolbarViewModel.InitializeProcessButtonEvent -= this.ImageToolbar_InitializeProcess;
					this._imageToolbarViewModel.InitializeMeasureButtonEvent -= this.ImageToolbar_InitializeMeasure;
					this._imageToolbarViewModel.InitializeAnnotationButtonEvent -= this.ImageToolbar_InitializeAnnotation;

					this._imageToolbarViewModel.ObjectConfigurationViewEvent -= this.ObjectConfigurationView_VisibleSet;
					this._imageToolbarViewModel.ClickPopupButtonEvent -= this.ClickPopupButton;

					this._imageToolbarViewModel.CobAngleButtonEvent -= this.ImageToolbarViewModelButtonEvent;
					this._imageToolbarViewModel.DeleteAnnotationButtonEvent -= this.ImageToolbar_DeleteAnnotation;
					this._imageToolbarViewModel.DeleteMeasureButtonEvent -= this.ImageToolbar_DeleteMeasure;
					this._imageToolbarViewModel.Dispose();
				}

				this._imageToolbarViewModel = null;

				// ViewToolbar 이벤트 핸들러 제거
				if (this._viewToolbarViewModel != null)
				{
					// The view toolbar forwards series navigation, layout, full-screen, FMX mode,
					// patient selection and acquisition requests; all of these are unhooked before
					// disposal.
					this._viewToolbarViewModel.NewerSeries -= this.NewerSeries;
					this._viewToolbarViewModel.OlderSeries -= this.OlderSeries;
					this._viewToolbarViewModel.ViewLayoutChanged -= this.MultiView_ViewLayoutChanged;
					this._viewToolbarViewModel.BeforeImageCall -= this.MultiView_BeforeImageCall;

					this._viewToolbarViewModel.FullScreenCall -= this.MultiView_FullScreenCall;
					this._viewToolbarViewModel.IsFMXViewModeChanged -= this.IsFMXViewModeChanged;
					this._viewToolbarViewModel.PatientSelectionChanged -= this.ViewToolbar_PatientSelectionChanged;
					this._viewToolbarViewModel.FMXLayoutSelectionChanged -= this.FMXLayoutSelectionChanged;
					this._viewToolbarViewModel.AcquisitionFMXCall -= this.ViewToolbar_AcqusitionIOSensor;
					this._viewToolbarViewModel.AcquisitionCameraCall -= this.ViewToolbar_AcqusitionIOCamera;
					this._viewToolbarViewModel.Dispose();
				}

				this._viewToolbarViewModel = null;

				// ExportView 해제
				if (this._exportViewViewerModel != null)
				{
					// The export view has no event links from this class, so it is only disposed.
					this._exportViewViewerModel.Dispose();
				}

				this._exportViewViewerModel = null;

				// ConfigurationViewModel 이벤트 핸들러 제거
				if (this._configurationViewModel != null)
				{
					// The configuration view-model is only unhooked, not disposed, and then
					// dropped.
					this._configurationViewModel.UIRestore -= this.RestoreUI;
					this._configurationViewModel.ServerChagnedEvent -= this.ServerChanged;					
				}

				this._configurationViewModel = null;

				// FullScreen View 이벤트 핸들러 제거
				if (this._fullScreenViewModel != null)
				{
					// The full-screen model's field is cleared inside the check, because it is
					// only set when that view was opened.
					this._fullScreenViewModel.CloseWindow -= this.CloseFullScreenView;
					this._fullScreenViewModel.NewerSeries -= this.NewerSeries;
					this._fullScreenViewModel.OlderSeries -= this.OlderSeries;
					this._fullScreenViewModel.Dispose();
					this._fullScreenViewModel = null;
				}

				// Backgound worker will be disposed
				if (this._backgroundWorker != null)
				{
					// A busy worker first gets a cancellation request. That only sets a flag the
					// worker can poll, so it does not wait for the work to end. Both branches then
					// dispose and clear the field.
					if (this._backgroundWorker.IsBusy == true)
					{
						this._backgroundWorker.CancelAsync();
						this._backgroundWorker.Dispose();
						this._backgroundWorker = null;
					}
					else
					{
						this._backgroundWorker.Dispose();
						this._backgroundWorker = null;
					}
				}

				// Clear open patient list
				if (this._openPatientList != null)
				{
					// The list is emptied before the reference is dropped, so any other holder of
					// the same list also sees it empty.
					this._openPatientList.Clear();
					this._openPatientList = null;
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		/// <summary>
		/// Capacity 체크하는 타이머 이벤트 핸들러
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">Elaspsed Event variable</param>
		protected void Capacity_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Both levels start at NONE, so a drive that is never checked adds nothing when the
			// two are combined below.
			Utility.HDD_CAPACITY_ERROR_TYPE capacityLevel = Utility.HDD_CAPACITY_ERROR_TYPE.NONE;
			Utility.HDD_CAPACITY_ERROR_TYPE repositoryLevel = Utility.HDD_CAPACITY_ERROR_TYPE.NONE;

			try
			{
				// The restart flag is cleared up front. A return or an exception before
				// CheckCapacitySituation sets it again leaves the one-shot timer stopped.
				this._isCapacityTimerStart = false;
				this._capacityTimer.Stop();

				// 체크 위치를 실행파일 위치로 설정
				if (string.IsNullOrEmpty(this._localDriveName))
				{
					// With no drive set, the path of the running assembly is used as the location
					// to check.
					this._localDriveName = Assembly.GetExecutingAssembly().Location;
				}

				// 프로그램 실행위치
				capacityLevel = Utility.ValidDriveCapacity(this._localDriveName);

				// 웹 리포지토리가 설치된 머신 체크
				if (capacityLevel < Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_FATAL
					&& Utility.CheckLocalHost(CommonConfig.Handle.WebServerIP) == true)
				{
					// The repository drive is worked out once and cached. Until the configuration
					// view-model exists, the method returns with the timer stopped.
					if (string.IsNullOrEmpty(this._repositoryDriveName))
					{
						if (this._configurationViewModel == null)
						{
							return;
						}

						if (string.IsNullOrEmpty(this._configurationViewModel.LocalPath))
						{
							// An empty LocalPath falls back to drive "C".
							this._repositoryDriveName = "C";
						}
						else
						{
							// Only the first character of LocalPath is kept; for example
							// "D:\Images" becomes "D".
							this._repositoryDriveName = this._configurationViewModel.LocalPath.Substring(0, 1);
						}
					}
					
					// Web Repository의 드라이브가 같지 않으면 체크
					if (this._localDriveName.ToLower() != this._repositoryDriveName.ToLower())
					{
						// The repository drive is measured only when the web server runs on this
						// machine and the local level is below ERROR_FATAL. The name comparison
						// ignores case.
						repositoryLevel = Utility.ValidDriveCapacity(this._repositoryDriveName);
					}
				}

				// Update UI 및 상태 조치
				this.CheckCapacitySituation(capacityLevel > repositoryLevel ? capacityLevel : repositoryLevel);

				// The timer is re-armed only when the chosen case asked for further checks.
				// AutoReset is false, so without Start no more checks happen.
				if (this._isCapacityTimerStart)
				{
					// A CapacityPercent of -1 (access denied) goes back to the CAPACITY_TIME
					// interval. Any other state polls every 120 * 1000 = 120000 ms, which is two
					// minutes. The interval is written only when it differs.
					if (this.CapacityPercent == -1)
					{
						// CAPACITY_TIME is the same interval the timer is created with in
						// LoadedConnectWindow.
						this._capacityTimer.Interval = this.CAPACITY_TIME;
					}
					else if (this._capacityTimer.Interval != 120 * 1000)
					{
						this._capacityTimer.Interval = 120 * 1000;
					}

					this._capacityTimer.Start();
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		/// <summary>
		/// Capacity를 체크하여 결과 메시지 보여주는 메소드
		/// </summary>
		/// <param name="type">Capacity Check Type</param>
		private void CheckCapacitySituation(Utility.HDD_CAPACITY_ERROR_TYPE type)
		{
			try
			{
				// Each case sets three things together: whether Capacity_Elapsed re-arms the
				// timer, whether the UI is locked, and the CapacityPercent level shown.
				switch (type)
				{
					// Access denied locks the UI and keeps polling. It sets no CapacityMessage;
					// the -1 percent is what marks this state.
					case Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_ACCESS_DENIED:
						this._isCapacityTimerStart = true;	// 용량체크 무한 시작
						this.IsUILock = true;				// 사용자 UI 작업 불가능
						this.CapacityPercent = -1;			// 용량부족알림 글자 표시
						break;
					// The fatal level shows its message and stops polling, and leaves IsUILock as
					// it was.
					case Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_FATAL:
						this.CapacityMessage = StringResource.Handle.FindResource("Common_CAPACITY_FATAL");
						this._isCapacityTimerStart = false;	// 용량체크 타이머 정지
						this.CapacityPercent = REDLEVEL;
						break;
					case Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_WARN:
						// The warning text is assigned only while _isCapacityWarnningMessageOnce
						// is false; this method never changes that flag.
						if (this._isCapacityWarnningMessageOnce == false)
						{
							this.CapacityMessage = StringResource.Handle.FindResource("Common_CAPACITY_WARN");
						}

						this._isCapacityTimerStart = true;
						this.IsUILock = false;
						this.CapacityPercent = ORANGELEVEL;
						break;
					// This case keeps the timer polling with CHECKSTART, but unlocks the UI.
					case Utility.HDD_CAPACITY_ERROR_TYPE.NORMAL_BUT_CANCREATE:
						this._isCapacityTimerStart = true;
						this.IsUILock = false;
						this.CapacityPercent = CHECKSTART;
						break;
					case Utility.HDD_CAPACITY_ERROR_TYPE.NONE:
					// NONE and any unlisted value reset the state to normal and stop polling.
					default:
						this._isCapacityTimerStart = false; // 용량체크 타이머 정지
						this.IsUILock = false;
						this.CapacityPercent = 0;
						break;
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		/// <summary>
		/// Connect Window From Config
		/// </summary>
		/// <param name="isServerConnect">Config에서 Server 연결 체크 여부</param>
		private void LoadedConnectWindow(bool isServerConnect)
		{
			try
			{
				// The wait dialog opens on the calling thread before the worker starts, and
				// CloseWaitDialog inside the dispatched block removes it.
				this.ShowWaitDialog(StringResource.Handle.FindResource("WebService_try_Connecting"));

				Action action = () =>
				{
					DataConnector manager = DataConnector.Handle;

					try
					{
						// The whole body is marshalled back to the UI thread, so the worker thread
						// only hands off the work; the wait dialog, message boxes and bound
						// properties must all be touched on the dispatcher.
						// At Normal priority it runs after the view loads queued by OnWindowLoaded.
						this._mainWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
						{
							try
							{
								this.CloseWaitDialog();

								if (isServerConnect == false)
								{
									// A failed connection is logged with the license tag. Then the
									// error is shown, the configuration view opens and its toolbar
									// button is checked.
									LogWriter.WriteLog(LogWriter.LOG_TYPE.ERROR, "License - " + ServerConnectionManager.Handle.ErrorMessage);
									UtilMessageBox.EmergencyShowDialog(ServerConnectionManager.Handle.ErrorMessage, StringResource.Handle.FindResource("Common_Webservice"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
									this.ConfigWindow();
									this._mainWindow.configButton.IsChecked = true;
								}
								else
								{
									// On success the implant data is searched, the automatic DB
									// backup runs, and the capacity watchdog starts.
									this._implantSelectingViewModel.ImplantDataSearch();

									// DB backup start
									RaySQLiteDbBackupManager.Handle.AutoDBBackup();

									// Capacity Timer
									if (this._capacityTimer == null)
									{
										// The timer is built once. Setting Enabled to true after
										// the handler is attached starts it, and the Start call
										// below restarts it on later calls too.
										this._capacityTimer = new System.Timers.Timer(this.CAPACITY_TIME);
										this._capacityTimer.AutoReset = false;
										this._capacityTimer.Enabled = false;
										this._capacityTimer.Elapsed += this.Capacity_Elapsed;
										this._capacityTimer.Enabled = true;
									}

									this._capacityTimer.Start();
								}

								// 뷰 화면전환 버튼 사용여부 설정
								this.IsSearchButton = this._configurationViewModel.IsSearchButton;
								// The view-switch buttons follow the configuration flags whatever
								// the connection result, and then MenuButtonEnableOrDisable
								// applies that result.
								this.IsNormalButton = this._configurationViewModel.IsNormalButton;
								this.IsFMXButton = this._configurationViewModel.IsFMXButton;
								this.IsExportButton = this._configurationViewModel.IsExportButton;
								this.IsImportButton = this._configurationViewModel.IsImportButton;

								this.MenuButtonEnableOrDisable(isServerConnect);

								// Patient data passed in through GarleviaSync is opened only when
								// both ID and name are present.
								if (string.IsNullOrEmpty(GarleviaSync.Handle.PatientID) == false &&
									string.IsNullOrEmpty(GarleviaSync.Handle.PatientName) == false)
								{
									DateTime? birthday = null;
									int? sex = null;

									// DateTime.MinValue is the marker for "no birth date", and -1
									// for "no sex"; both become null before ExcuteParam is called.
									if (GarleviaSync.Handle.PatientBirth != DateTime.MinValue)
									{
										birthday = GarleviaSync.Handle.PatientBirth;
									}

									if (GarleviaSync.Handle.PatientSex != -1)
									{
										sex = GarleviaSync.Handle.PatientSex;
									}

									// ExcuteParam
									this.ExcuteParam(GarleviaSync.Handle.PatientID, GarleviaSync.Handle.PatientName, birthday, sex);
								}
							}
							catch (Exception ex)
							{
								LogWriter.WriteException(ex);
							}
						}));
					}
					catch (Exception ex)
					{
						LogWriter.WriteException(ex);
					}
				};

				// The worker thread only calls Dispatcher.Invoke and then ends; it is not stored,
				// so nothing here can join or abort it.
				ThreadStart signalTask = new ThreadStart(action);
				Thread signalThread = new Thread(signalTask);
				signalThread.Start();
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		/// <summary>
		/// Config 뷰에서 Save버튼에 연결 테스트
		/// </summary>
		public void ConnectWindow()
		{
			try
			{
				this.ShowWaitDialog(StringResource.Handle.FindResource("WebService_try_Connecting"));

				Action action = () =>
				{
					DataConnector manager = DataConnector.Handle;

					try
					{
						// Unlike LoadedConnectWindow, this Invoke uses the default priority and
						// closes the wait view directly, not through CloseWaitDialog.
						this._mainWindow.Dispatcher.Invoke(new Action(() =>
						{
							try
							{
								this._showWaitView.Close();
								this._showWaitView = null;

								// The result stays false when client mode has no server IP. In
								// that case the ServerConnectionManager error message is shown.
								bool result = false;

								// Server 설정이면
								if (CommonConfig.Handle.SelectedRIOViewType == RIOVIEWTYPE.RIOVIEWCLIENT)
								{
									// Server IP가 셋팅된 상태이면
									if (string.IsNullOrEmpty(CommonConfig.Handle.WebServerIP) == false)
									{
										// Client mode checks the configured server with the stored
										// user name and password.
										result = ServerConnectionManager.Handle.ServerVerify(true, CommonConfig.Handle.SelectedRIOViewType, CommonConfig.Handle.WebServerIP, CommonConfig.Handle.SelectedRIOViewUserName, CommonConfig.Handle.SelectedRIOViewPassword);
									}
								}
								else
								{
									// Any other mode runs the check as LOCALVIEW, with no address
									// and no credentials.
									result = ServerConnectionManager.Handle.ServerVerify(true, RIOVIEWTYPE.LOCALVIEW, null, null, null);
								}

								if (result == true)
								{
									UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("MSG_Connect_Server"), StringResource.Handle.FindResource("Common_Information"), MessageBoxButton.OK);
								}
								else
								{
									UtilMessageBox.EmergencyShowDialog(ServerConnectionManager.Handle.ErrorMessage, StringResource.Handle.FindResource("Common_Webservice"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
								}
							}
							catch (Exception ex)
							{
								LogWriter.WriteException(ex);
							}
						}));
					}
					catch (Exception ex)
					{
						LogWriter.WriteException(ex);
					}
				};

				ThreadStart signalTask = new ThreadStart(action);
				Thread signalThread = new Thread(signalTask);
				signalThread.Start();
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		/// <summary>
		/// 뷰 화면 전환을 막기위한 Dialog 표시
		/// </summary>
		/// <param name="message">표시 메시지</param>
		protected void ShowWaitDialog(string message)
		{
			try
			{
				// The text is written only when it changes, so a repeated call with the same
				// message causes no property update.
				if (message != this.ReadyComment)
				{
					this.ReadyComment = message;
				}

				// Only one wait view exists at a time. A call while it is open just replaces the
				// text on the window already shown.
				if (this._showWaitView == null)
				{
					this._showWaitView = new ShowWaitView();
					this._showWaitView.DataContext = this;
					// The window opens modeless but owned by the main window, so it stays on top
					// of it without blocking the caller.
					this._showWaitView.Owner = Application.Current.MainWindow;
					this._showWaitView.Show();
					// The change is raised explicitly after Show, so the new window's binding
					// reads the current ReadyComment.
					this.NotifyPropertyChanged("ReadyComment");
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		/// <summary>
		/// 메세지 표시
		/// </summary>
		/// <param name="messageKey">Message Key</param>
		/// <param name="captionKey">Caption Key</param>
		/// <param name="button">MessageBoxButton</param>
		protected void ShowMessageDialog(string messageKey, string captionKey, MessageBoxButton button)
		{
			try
			{
				// With no main window nothing is shown. Dispatcher.Invoke is synchronous, so the
				// calling thread waits until the message-box call returns.
				if (this._mainWindow != null)
				{
					this._mainWindow.Dispatcher.Invoke(new Action(() =>
					{
						UtilMessageBox.ShowDialog(messageKey, captionKey, button, true);
					}));
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		/// <summary>
		/// ShowWaitDialog 종료
		/// </summary>
		protected void CloseWaitDialog()
		{
			try
			{
				// The dialog is closed and the field cleared, so a repeated call does nothing and
				// the next ShowWaitDialog creates a new window.
				if (this._showWaitView != null)
				{
					this._showWaitView.Close();
					this._showWaitView = null;
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		/// <summary>
		/// CD Export 버튼 클릭
		/// </summary>
		public void ClickedExport()
		{
			try
			{
				// IsCD is set and its change raised explicitly, so bindings on the export view
				// update at once.
				this._exportViewViewerModel.IsCD = true;
				this._exportViewViewerModel.NotifyPropertyChanged("IsCD");
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}
		#endregion
	}
}
