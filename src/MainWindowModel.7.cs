/*
 * Decides whether the program may close, and sets the menu buttons and the visible panel. It also
 * fetches and saves the selected patient's portrait, opens and closes the modal full-screen image
 * window, prints a compare view, and prunes old temporary files on a background worker. Opening
 * full screen creates or reuses _fullScreenViewModel and takes the main window's toolbar, implant
 * and object-configuration view models away from their main-window views. It hands those shared
 * models to the full-screen model and blocks in ShowDialog. CloseFullScreenView, wired to the
 * model's CloseWindow event, gives the models back, copies the selection into the multi view,
 * unhooks handlers and disposes the model. SearchPatientPotrait feeds CreatePatientImage, which
 * returns either a saved file path or a packed resource fallback that is stored in
 * Utility.CurrentPatientPotrait.
 */
namespace Ray.Aproject.SmartDent
{
    #region using


    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.ComponentModel;
    using System.IO;
    using System.Windows.Threading;

    using Ray.Aproject.LogModule;
    using Ray.Aproject.DicomAdaptorModule;
    using Ray.Aproject.DicomAdaptorModule.Data;
    using Ray.Aproject.ImageViewModule.ViewModels;
    using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
    using Ray.Aproject.ImageViewModule.ViewModels.FMXViewModel;
    using Ray.Aproject.ImageViewModule.ViewModels.MultiViewModel;
    using Ray.Aproject.ImageViewModule.ViewModels.FullScreenViewModel;
    using Ray.Aproject.ImageViewModule.Views;
    using Ray.Aproject.ConfigModule;
    using Ray.Aproject.WebServiceAdaptorModule;

    using System.Reflection;

    using WebSvc = Ray.Aproject.WebServiceAdaptorModule.WebService;
    using Ray.Aproject.UtilityModule;
    using Ray.Aproject.ResourceModule;
    

    #endregion

    /// <summary>
    /// MainWindow Model.
    /// </summary>
    internal partial class MainWindowModel : INotifyPropertyChanged
    {
        #region Methods

        /// <summary>
        /// Dicition을 종료할 수 있는지 검사 한  후 Response를 받는다.
        /// </summary>
        private bool IsDisitionClosed()
        {
            // Returns true when closing may go ahead. The checks run in order: a running export
            // (the user may cancel it), then a running import, then a web service upload. The
            // first one that blocks wins.
            try
            {
                if (_exportViewViewerModel != null)
                {
                    if (!_exportViewViewerModel.IsNotRunning)
                    {
                        // Export still running: OK cancels the export and allows closing at once,
                        // skipping the import and upload checks. Cancel keeps the program open.
                        // When the export model is null or idle, control falls through to the
                        // import check.
                        MessageBoxResult result = UtilMessageBox.ShowDialog(
                                                    "MainProgramClosingQuestion",
                                                    "",
                                                    MessageBoxButton.OKCancel,
                                                    MessageBoxImage.Exclamation,
                                                    true);

                        if (result == MessageBoxResult.OK)
                        {
                            _exportViewViewerModel.CancelMethod();
                            return true;
                        }
                        else { return false; }
                    }
                }

                // A null ImportView skips this check. A running import cannot be cancelled from
                // here; the user is only told the program will not close.
                if (_mainWindow.ImportView != null
                    && !_mainWindow.ImportView.GetDataContext().DicomImportViewModel.IsNotRunning)
                {
                    UtilMessageBox.ShowDialog(
                                            "MainProgramNotClosed",
                                            "",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Asterisk,
                                            true);

                    return false;
                }

                // Web Service UpLoading 중
                if (IsWebServiceUpLoading)
                {
                    // Uses the same message key as the import case, so the user sees the same
                    // notice for either cause.
                    UtilMessageBox.ShowDialog(
                                            "MainProgramNotClosed",
                                            "",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Asterisk,
                                            true);

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // A failure in any check is logged and treated as permission to close, so an
                // exception never traps the user in the program.
                LogWriter.WriteException(ex);

                return true;
            }
        }


        /// <summary>
        /// Button들을 활성/비활성화 한다.
        /// </summary>
        /// <param name="isEnabel"></param>
        private void MenuButtonEnableOrDisable(bool isEnabel)
        {
            // The first call after startup also closes the splash view; it is nulled so later
            // calls skip it. _exportViewViewerModel and _patientsThumbnailViewModel are read
            // without null checks, so they must exist before this runs. Otherwise the catch logs
            // the error and the remaining buttons and panels are left as they were.
            try
            {
                if (_mainWindow != null)
                {
                    if (_splashview != null)
                    {
                        _splashview.Close();
                        _splashview = null;
                        
                    }
                    _mainWindow._searchButton.IsEnabled = isEnabel;
					   _mainWindow._importButton.IsEnabled = isEnabel;
                    // The FMX and normal buttons also need at least one patient: with isEnabel
                    // true and PatientsCount 0 they stay disabled.
                    _mainWindow._fmxButton.IsEnabled = isEnabel && _patientsThumbnailViewModel.PatientsCount > 0;
                    // Export also needs a non-null, non-empty export series list; a list with 0
                    // entries keeps the button off.
                    _mainWindow._exportButton.IsEnabled = isEnabel
                                                            && _exportViewViewerModel.ExportSeriesList != null 
                                                            && _exportViewViewerModel.ExportSeriesList.Count > 0;

                    _mainWindow._normalButton.IsEnabled = isEnabel && _patientsThumbnailViewModel.PatientsCount > 0;

                    // Only the view of the first checked toggle is made visible, tested in the
                    // order config, search, image, FMX, import, export. Other views are not hidden
                    // here.
                    if (_mainWindow.configButton.IsChecked == true)
                    {
                        _mainWindow._configurationView.Visibility = Visibility.Visible;
                    }
                    else if (_mainWindow.SearchViewButton.IsChecked == true)
                    {
                        _mainWindow.SearchView.Visibility = Visibility.Visible;
                    }
                    else if (_mainWindow.ImageViewButton.IsChecked == true)
                    {
                        _mainWindow.MultiView.Visibility = Visibility.Visible;
                    }
                    else if (_mainWindow.FMXViewButton.IsChecked == true)
                    {
                        _mainWindow.FMXView.Visibility = Visibility.Visible;
                    }
                    else if (_mainWindow.ImportViewButton.IsChecked == true)
                    {
                        _mainWindow.ImportView.Visibility = Visibility.Visible;
                    }
                    else if (_mainWindow.ExportViewButton.IsChecked == true)
                    {
                        _mainWindow.ExportView.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }


        /// <summary>
        /// 선택된 Patient의 인물사진 조회.
        /// patientIndx가 -1이면 patientID, patientSex로 검색.
        /// </summary>
        /// <param name="patientIndex"></param>
        /// <param name="patientID"></param>
        /// <param name="patientSex"></param>
        private void SearchPatientPotrait(long patientIndex, string patientID, int patientSex)
        {
            // Fills Utility.CurrentPatientPotrait with the path of the patient's portrait, or the
            // fallback image path when none is found.
            IConnector connector = null;
            WebSvc.PatientInformation[] patientInformation;

            try
            {
                connector = DataConnector.Handle;

                // An index of -1 means the caller has only ID and sex; the first match's index is
                // used. If nothing matches, patientIndex stays -1 and is still passed to
                // SearchPatientImage.
                if (patientIndex == -1)
                {
                    var patient = AdaptorDataFactory.CreatePatientInformation();
                    patient.PatientID = patientID;
                    // The sex code is cast from int to a nullable sbyte to fit the patient record.
                    patient.PatientSex = (sbyte?)patientSex;

                    if (connector.SearchPatientByPatientInfo(patient, null, out patientInformation))
                    {
                        if (patientInformation != null && patientInformation.Length > 0)
                        {
                            patientIndex = patientInformation[0].PatientIndex.Value;
                        }
                    }
                }

                // The boolean result of SearchPatientImage is not checked; only the returned array
                // decides whether a download happens. Only the first entry's image path is
                // downloaded.
                connector.SearchPatientImage(new long[] { patientIndex }, out patientInformation);
                // Stays null when no image record is found. CreatePatientImage then returns the
                // fallback resource path.
                byte[] patientImage = null;
                if (patientInformation != null && patientInformation.Length > 0)
                {
                    connector.DownloadFile(patientInformation[0].PatientImagePath, out patientImage);
                }

                // SmartDent Working Directory "/Temp/PatientImage/"
                Utility.CurrentPatientPotrait = CreatePatientImage(patientIndex, patientImage);
            }
            catch (Exception ex)
            {
                // On failure the portrait path is not reassigned, so the previous patient's
                // portrait stays in Utility.CurrentPatientPotrait.
                LogWriter.WriteException(ex);
            }
        }

        // 인물 사진 파일 생성후 파일 경로 리턴
        string CreatePatientImage(long patinentIndex, byte[] patientImage)
        {
            // Returns a file path on success, or the noPhoto pack URI when there are no bytes or
            // the write fails.
            string targetPath = "";

            try
            {
                // No image bytes: return the packed resource path instead of writing an empty
                // file.
                if (patientImage == null)
                    return "pack://application:,,,/ResourceModule;component/VectorSource/MainWindow/noPhoto.png";

                targetPath = Path.Combine(AdministratorConfig.Handle.AppPath, "Temp", "PatientImage");

                if (!Directory.Exists(targetPath))
                    Directory.CreateDirectory(targetPath);

                var diretoryPath = targetPath;
                // The file name is the patient index, an underscore and an eight-digit day stamp,
                // with no extension. For index 42 it is "42_" followed by yyyyMMdd. A second call
                // for the same patient on the same day overwrites the file, because
                // FileMode.Create truncates it.
                targetPath = diretoryPath + @"\" + patinentIndex.ToString() + "_" + DateTime.Now.ToString("yyyyMMdd");
                
                // FileShare.ReadWrite lets other readers, such as an image already bound to an
                // earlier copy, keep the file open while it is rewritten.
                FileStream file = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

                // 파일에 저장
                using(file)
                {
                    file.Write(patientImage, 0, patientImage.Length);
                    file.Close();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                // Any I/O failure, including a directory that cannot be created, falls back to the
                // packed resource path rather than a partly written file.
                targetPath = "pack://application:,,,/ResourceModule;component/VectorSource/MainWindow/noPhoto.png";
            }

            return targetPath;
        }

        /// <summary>
        /// Open Image Full Screen View
        /// </summary>
        public void OpenFullScreenView()
        {
            try
            {
                // Nothing selected: full screen is not opened.
                if (this._currentViewContainer == null || this._currentViewContainer.SelectedImageViewModel == null) return;

                // Refreshes the selected image's instance tag before its series or instance is
                // handed to the full-screen model.
                this._currentViewContainer.SelectedImageViewModel.UpdateInstanceTag();

                // The model is built once and reused until CloseFullScreenView disposes and nulls
                // it. Handlers are attached only here, matching the detach there, so no event is
                // subscribed twice.
                if (this._fullScreenViewModel == null)
                {
                    this._fullScreenViewModel = new FullScreenViewModel();

                    this._fullScreenViewModel.CloseWindow += new CloseWindowEventHandler(this.CloseFullScreenView);
                    this._fullScreenViewModel.NewerSeries += new NewerSeriesHandler(this.NewerSeries);
                    this._fullScreenViewModel.OlderSeries += new OlderSeriesHandler(this.OlderSeries);
                    this._fullScreenViewModel.CalibrationModeChangedEvent += new CalibrationModeChangedEventHandler(CalibrationModeChanged);
                    this._fullScreenViewModel.CalibrationCompleteEvent += new CalibraionCompleteEventHandler(CalibrationComplete);
                    this._fullScreenViewModel.PrintEvent += new PrintEventHandler(ViewToolbar_Print);
                }

                // Clears the main window's bindings so the shared toolbar, implant and
                // object-configuration view models can be bound in the full-screen window instead.
                // CloseFullScreenView restores them.
                this._mainWindow.ImageToolbarView.DataContext = null;
                this._mainWindow.ImplantView.DataContext = null;
                this._mainWindow.ObjectConfigurationView.DataContext = null;

                if (this._isFMXViewMode)
                {
                    // FMX mode: an instance with no parent, or an empty parent, is given the multi
                    // view's selected series as its parent before it is shown alone.
                    if (this._fmxViewModel.SelectedImageViewModel.TargetInstance.Parent == null || this._fmxViewModel.SelectedImageViewModel.TargetInstance.Parent.Count == 0)
                    {
                        this._fmxViewModel.SelectedImageViewModel.TargetInstance.Parent = this._multiViewModel.SelectedImageViewModel.TargetSeries;
                    }

                    this._fullScreenViewModel.SelectedImageViewModel.TargetInstance = this._fmxViewModel.SelectedImageViewModel.TargetInstance;
                }
                else
                {
                    // Multi mode: the whole series is passed. The instance index is copied only
                    // when it is valid and different: multi index 3 against full-screen 0 sets 3,
                    // while -1 leaves the full-screen index as it is.
                    this._fullScreenViewModel.SelectedImageViewModel.TargetSeries = this._multiViewModel.SelectedImageViewModel.TargetSeries;

                    if (this._multiViewModel.SelectedImageViewModel.InstanceIndex >= 0 &&
                        this._multiViewModel.SelectedImageViewModel.InstanceIndex != this._fullScreenViewModel.SelectedImageViewModel.InstanceIndex)
                        this._fullScreenViewModel.SelectedImageViewModel.InstanceIndex = this._multiViewModel.SelectedImageViewModel.InstanceIndex;
                }
                this._fullScreenViewModel.IsFMXMode = this._isFMXViewMode;

                this._fullScreenViewModel.SelectedImageViewModel.UseFMXControlStyle = false;
                this._fullScreenViewModel.ImageToolbarViewModel = this._imageToolbarViewModel;
                this._fullScreenViewModel.ObjectConfigurationViewModel = this._objectConfigurationViewModel;
                this._fullScreenViewModel.ImplantViewModel = this._implantSelectingViewModel;
                // Marks the shared toolbar as embedded; CloseFullScreenView sets it again after
                // moving it back.
                if (!this._imageToolbarViewModel.IsBedded)
                {
                    this._imageToolbarViewModel.IsBedded = true;
                }

                // Carries the current mouse tool, such as ruler or zoom, into full screen so the
                // user keeps the same tool.
                this._fullScreenViewModel.SetMouseAction(this._currentViewContainer.SelectedImageViewModel.MouseAction.MouseActionType);

                // A leftover window is detached from its owner and context and closed before a new
                // one is built, so only one full-screen window exists.
                if (this._fullScreenWindow != null)
                {
                    this._fullScreenWindow.Owner = null;
                    this._fullScreenWindow.DataContext = null;
                    this._fullScreenWindow.Close();
                    this._fullScreenWindow = null;
                }

                this._fullScreenWindow = new FullScreenWindow();
                // Owned by the main window, so it stays above the main window.
                this._fullScreenWindow.Owner = this._mainWindow;
                this._fullScreenWindow.DataContext = this._fullScreenViewModel;
                this._isImageFullScreenMode = true;

                this.SetThumbnailInformation();
                this.ImageToolbarViewModelButtonEvent(_fullScreenViewModel.MouseAction.MouseActionType);
                this._viewToolbarViewModel.SelectedImageView = this._fullScreenViewModel.SelectedImageViewModel;
                this._fullScreenViewModel.IsCompareViewMode = false;

                // Blocks until the window closes. The close path raises CloseWindow, which runs
                // CloseFullScreenView.
                this._fullScreenWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Close Image Full Screen View 
        /// </summary>
        public void CloseFullScreenView()
        {
            try
            {
                // Reverses OpenFullScreenView: syncs the selection back, rebinds the shared
                // models, unhooks and disposes the full-screen model, and drops the window.
                this._isImageFullScreenMode = false;

                // Multi mode only: the thumbnail selection follows the series' grandparent
                // patient, and the series and index viewed in full screen become the multi view's
                // selection.
                if (!this._isFMXViewMode && this._multiViewModel != null && this._multiViewModel.SelectedImageViewModel != null)
                {
                    if (this._patientsThumbnailViewModel != null)
                        this._patientsThumbnailViewModel.SelectedPatient(this._fullScreenViewModel.SelectedImageViewModel.TargetSeries.Parent.Parent, this._fullScreenViewModel.SelectedImageViewModel.TargetSeries, this._fullScreenViewModel.SelectedImageViewModel.TargetInstance);

                    this._multiViewModel.SelectedImageViewModel.TargetSeries = this._fullScreenViewModel.SelectedImageViewModel.TargetSeries;
                    this._multiViewModel.SelectedImageViewModel.InstanceIndex = this._fullScreenViewModel.SelectedImageViewModel.InstanceIndex;
                }

                _currentViewContainer.Reload();

                // A missing toolbar model is rebuilt by loading the multi view before the
                // rebinding below uses it.
                if (this._imageToolbarViewModel == null)
                {
                    this.LoadMultiView();
                }

                this._mainWindow.ImageToolbarView.DataContext = this._imageToolbarViewModel;
                this._mainWindow.ObjectConfigurationView.DataContext = this._objectConfigurationViewModel;
                this._mainWindow._implantView.DataContext = this._implantSelectingViewModel;

                // Clears the full-screen series before disposal so the disposed model no longer
                // refers to the series.
                this._fullScreenViewModel.SelectedImageViewModel.TargetSeries = null;
                this._mainWindow.ImageToolbarView.UpdateLayout();
                this._imageToolbarViewModel.ImageToolbarView = this._mainWindow.ImageToolbarView;

                // FMX returns to the ruler tool. Other modes reapply the tool last used in full
                // screen to the main toolbar.
                if (this._isFMXViewMode)
                {
                    this._fmxViewModel.SetMouseAction(ImageViewModule.ViewModels.MouseAction.MouseActionType.Ruler);
                }
                else
                {
                    this.ImageToolbarViewModelButtonEvent(this._fullScreenViewModel.MouseAction.MouseActionType);
                }

                // The object-configuration panel shows only in normal mode while measure or
                // annotation is checked.
                ObjectConfigurationView_VisibleSet(_isNormalButton && (_imageToolbarViewModel.IsMeasureChecked || _imageToolbarViewModel.IsAnnotationChecked));
                this._imageToolbarViewModel.IsBedded = true;

                this._currentViewContainer.SelectedImplant = this._fullScreenViewModel.SelectedImplant;

                if (this._fullScreenViewModel != null)
                {
                    // Removing a newly built delegate works because delegates compare equal by
                    // target and method. This undoes the subscriptions made at creation.
                    this._fullScreenViewModel.CloseWindow -= new CloseWindowEventHandler(this.CloseFullScreenView);
                    this._fullScreenViewModel.NewerSeries -= new NewerSeriesHandler(this.NewerSeries);
                    this._fullScreenViewModel.OlderSeries -= new OlderSeriesHandler(this.OlderSeries);
                    this._fullScreenViewModel.CalibrationModeChangedEvent -= new CalibrationModeChangedEventHandler(CalibrationModeChanged);
                    this._fullScreenViewModel.CalibrationCompleteEvent -= new CalibraionCompleteEventHandler(CalibrationComplete);
                    this._fullScreenViewModel.PrintEvent -= new PrintEventHandler(ViewToolbar_Print);

                    // Disposed and nulled so the next OpenFullScreenView creates a fresh model and
                    // subscribes again.
                    this._fullScreenViewModel.Dispose();

                    this._fullScreenViewModel = null;
                }

                if (this._fullScreenWindow != null)
                {
                    // Close is called only if the window is still visible, since this method can
                    // itself run from the window's closing path.
                    if (this._fullScreenWindow.IsVisible)
                    {
                        this._fullScreenWindow.Close();
                    }
                    this._fullScreenWindow.Owner = null;
                    this._fullScreenWindow.DataContext = null;
                    this._fullScreenWindow = null;
                }

                if (this._isFMXViewMode)
                {
                    // FMX mode has no image toolbar in the main window, so it is collapsed again
                    // after being rebound.
                    this._mainWindow.ImageToolbarView.Visibility = Visibility.Collapsed;
                }

                this._viewToolbarViewModel.SelectedImageView = this._currentViewContainer.SelectedImageViewModel;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void CompareView_Print()
        {
            try
            {
                // Acts only when the full-screen model is a compare view. Its two images are
                // printed side by side in a 2x1 layout.
                if (!(this._fullScreenViewModel is CompareViewModel)) return;

                List<Instance> list = new List<Instance>();
                list.Add(((CompareViewModel)this._fullScreenViewModel).FirstImageViewModel.TargetInstance);
                list.Add(((CompareViewModel)this._fullScreenViewModel).SecondImageViewModel.TargetInstance);

                this.MultiPrint(list, ViewToolbarViewModel.SelectedMultiLayout.Layout2x1);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }            
        }


        /// <summary>
        /// backgroundWorker_DoWork : Delete the expired pages.
        /// </summary>
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. Paths are built from the executing assembly's folder,
            // which need not be the AppPath used by CreatePatientImage. One try covers every step,
            // so the first failure skips the rest.
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                if (worker != null)
                {
                    // Temp and RCN are pruned by age; the folders themselves are kept.
                    string deleteFilePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Temp\\";
                    if (Directory.Exists(deleteFilePath))
                    {
                        Delete_Files_After_SevenDays(deleteFilePath);
                    }

                    deleteFilePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\RCN\\";
                    if (Directory.Exists(deleteFilePath))
                    {
                        Delete_Files_After_SevenDays(deleteFilePath);
                    }

                    // Temp Folder 내 TempPatientImage 폴더 삭제
                    deleteFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Temp", "TempPatientImage");
                    if (Directory.Exists(deleteFilePath))
                    {
                        // Removed with all contents regardless of age, so portraits saved in an
                        // earlier session are cleared.
                        Directory.Delete(deleteFilePath, true);
                    }

                    // Temp Folder 내 PatientImage 폴더 삭제
                    deleteFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Temp", "PatientImage");
                    if (Directory.Exists(deleteFilePath))
                    {
                        Directory.Delete(deleteFilePath, true);
                    }

                    // Temp Folder 내 ScreenTemp 폴더 삭제
                    deleteFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Temp", "ScreenTemp");
                    if (Directory.Exists(deleteFilePath))
                    {
                        Directory.Delete(deleteFilePath, true);
                    }
                }
            }
            catch(Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// backgroundWorker_ProgressChanged
        /// </summary>
        void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// backgroundWorker_RunWorkerCompleted
        /// </summary>
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Delete the expired pages
        /// </summary>
        private void Delete_Files_After_SevenDays(string directory)
        {
            try
            {
                // Age is taken from creation time. TimeSpan.Days counts whole days, so a file aged
                // 7 days 23 hours has Days 7 and is kept, while one aged 8 days is deleted.
                foreach (string file in Directory.GetFiles(directory))
                {
                    if (DateTime.Now.Subtract(File.GetCreationTime(file)).Days > 7)
                        File.Delete(file);
                }

                {
                    // Depth-first: each subfolder is pruned before it is tested. It is deleted
                    // only when no file remains anywhere below it. Empty subfolders were already
                    // removed by the recursive call, so the non-recursive delete succeeds. A
                    // failure stops this level's loop and is logged.
                    string[] dirs = Directory.GetDirectories(directory);
                    foreach (string dir in dirs)
                    {
                        Delete_Files_After_SevenDays(dir);        // remove recursively
                        if (Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length == 0)
                        {
                            // remove current directory only if it has no files ANYWHERE in tree
                            Directory.Delete(dir);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        #region Loading...

        /// <summary>
        /// Switches the view toolbar to the single-image FMX layout, then shows the localized
        /// calibration wait message.
        /// </summary>
        private void ShowFMXCalibrationWait()
        {
            _viewToolbarViewModel.IsFMXOneLayout = true;
            ShowWaitDialog(StringResource.Handle.FindResource("MSG_IO_Calibration_Wait"));
        }

        /// <summary>
        /// Same as the FMX case, but for the single-image camera layout, using the same message
        /// key.
        /// </summary>
        private void ShowCameraCalibrationWait()
        {
            _viewToolbarViewModel.IsCameraOneLayout = true;
            ShowWaitDialog(StringResource.Handle.FindResource("MSG_IO_Calibration_Wait"));
        }

        #endregion
    }
}
