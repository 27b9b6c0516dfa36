/*
 * Connects the main window's child views to this model and handles patient lookup, window
 * dragging, thumbnail refresh and FMX edit requests. The Load methods read each view's DataContext
 * once, keep it in a field, and subscribe this model's handlers to its events. LoadMultiView and
 * LoadFMXView share _viewToolbarViewModel, so only the first toolbar whose context is taken gets
 * the toolbar handlers. An external patient call goes through ExcuteParam, SearchPatient and
 * CheckPatientExist: a known patient is opened or shown in the search panel, and an unknown one is
 * registered first. ConvertToDisplayName turns '^'-separated stored names into the configured
 * display order.
 */
namespace Ray.Aproject.SmartDent
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using Ray.Aproject.ConfigModule;
    using Ray.Aproject.DicomAdaptorModule;
    using Ray.Aproject.DicomAdaptorModule.Data;
    using Ray.Aproject.ExportViewModule.ViewModels;
    using Ray.Aproject.ImageViewModule.Objects;
    using Ray.Aproject.ImageViewModule.ViewModels;
    using Ray.Aproject.ImageViewModule.ViewModels.FMXViewModel;
    using Ray.Aproject.ImageViewModule.ViewModels.MultiViewModel;
    using Ray.Aproject.ImageViewModule.ViewModels.MouseAction;
    using Ray.Aproject.ImageViewModule.ViewModels.Overlay;
    using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
    using Ray.Aproject.ImportViewModule;
    using Ray.Aproject.ImportViewModule.ViewModels;
    using Ray.Aproject.LogModule;
    using Ray.Aproject.PatientViewModule.ViewModels;
    using Ray.Aproject.ResourceModule;
    using Ray.Aproject.UtilityModule;
    using Ray.Aproject.WebServiceAdaptorModule;
    using Ray.Aproject.WebServiceAdaptorModule.WebService;
    using System.Windows.Threading;

    internal partial class MainWindowModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 다중 뷰 툴바 뷰의 초기 설정과 프로젝트를 수행합니다.
        /// </summary>
        private void LoadMultiView()
        {
            // Every region below runs only while its field is still null, so calling this again
            // does not subscribe the same handlers twice. An exception is logged and ends the
            // method, and any later regions stay unwired. A field assigned just before the throw
            // is not redone on the next call.
            try
            {
                #region Object 설정 툴바

                if (this._objectConfigurationViewModel == null)
                {
                    // The view model is the view's DataContext, so the view must already be bound;
                    // the cast throws if the context has another type.
                    this._objectConfigurationViewModel = (ObjectConfigurationViewModel)this._mainWindow.ObjectConfigurationView.DataContext;
                    this._objectConfigurationViewModel.SelectedBrushChanged += new SelectedChangedEventHandler(this.ObjectConfiguration_SelectedBrushChanged);
                    this._objectConfigurationViewModel.SelectedThicknessChanged += new SelectedChangedEventHandler(this.ObjectConfiguration_SelectedThicknessChanged);
                }
                #endregion

                #region 썸네일뷰
                if (this._patientsThumbnailViewModel == null)
                {
                    // The thumbnail panel is the source of patient and series selection, close,
                    // export, send, print, reject and FMX-edit requests. Each one is routed to a
                    // handler on this model.
                    this._patientsThumbnailViewModel = (PatientsThumbnailViewModel)this._mainWindow.PatientsThumbnailView.DataContext;
                    this._patientsThumbnailViewModel.PatientSelectionChanged += new PatientSelectionChangedHandler(this.Thumbnail_PatientSelectionChanged);
                    this._patientsThumbnailViewModel.SeriesSelectionChanged += new SeriesSelectionChangedEventHandler(this.Thumbnail_SeriesSelectionChanged);
                    this._patientsThumbnailViewModel.ClosePatientEvent += new ClosePatientEventHandler(this.ClosePatientEvent);
                    this._patientsThumbnailViewModel.ExportThumbnailEvent += new ExportEventHandler(this.ExportThumbnail);
                    this._patientsThumbnailViewModel.SendThumbnailEvent += new ExportEventHandler(this.SendThumbnail);
                    this._patientsThumbnailViewModel.PrintThumbnailEvent += new ExportEventHandler(this.PrintThumbnail);
                    this._patientsThumbnailViewModel.RejectThumbnailEvent += new RejectEventHandler(this.RejectThumbnail);
                    this._patientsThumbnailViewModel.RejectImageViewEvent += new RejectImageViewEventHandler(this.RejectImageView);
                    this._patientsThumbnailViewModel.PatientLoadCompleted += new LoadCompletedEventHandler(this.PatientLoadCompleted);
                    this._patientsThumbnailViewModel.ViewOpendEvent += new ViewOpendEventHandler(this.ViewOpendEvent);
                    this._patientsThumbnailViewModel.ViewMenuItemOpenedEvent += new ViewMenuItemOpenedEventHandler(this.ViewMenuItemOpenedEvent);
                    // RefreshPatients disables the refresh button, and this completion event is
                    // what lets RefreshPatients_Completed re-enable it.
                    this._patientsThumbnailViewModel.RefreshCompleted += new RefreshCompletedEventHandler(this.RefreshPatients_Completed);
                    this._patientsThumbnailViewModel.FMXEditCall += new PatientsThumbnailViewModel.FMXEditEventHandler(this.FMXEditEventCalled);
                }

                #endregion

                #region 이미지 툴바
                if (this._imageToolbarViewModel == null)
                {
                    this._imageToolbarViewModel = (BaseImageToolbarViewModel)this._mainWindow.ImageToolbarView.DataContext;
                    // The toolbar gets the model's current mouse action before any button events
                    // are wired, so the toolbar starts out showing the active tool.
                    _imageToolbarViewModel.MouseType = _currentMouseAction;
                    // Every drawing, measuring and navigation tool button raises the same
                    // SelectedMouseActionsEventHandler, and all of them share one handler that
                    // reads the chosen action from the event.
                    this._imageToolbarViewModel.AngleButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.ArrowButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.FreelineButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.LengthButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.LineButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.MagnifyButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.PanningButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.PolylengthButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.PolylineButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.ImplantButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.SelectingButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.TextButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.WindowingButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.ZoomingButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    this._imageToolbarViewModel.CobAngleButtonEvent += new SelectedMouseActionsEventHandler(this.ImageToolbarViewModelButtonEvent);
                    // Image operations such as rotate, flip, fit, color map, invert, filters,
                    // reset and delete each have their own ClickImageViewEventHandler, unlike the
                    // mouse-action tools above.
                    this._imageToolbarViewModel.RotatingButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_RotateImage);
                    this._imageToolbarViewModel.VerticalFlipButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_VerticalFlipImage);
                    this._imageToolbarViewModel.HorizontalFlipButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_HorizontalFlipImage);
                    this._imageToolbarViewModel.VerticalFitonButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_VerticalFitonImage);
                    this._imageToolbarViewModel.HorizontalFitonButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_HorizontalFitonImage);
                    this._imageToolbarViewModel.ColorMappingButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_ColormappingImage);
                    this._imageToolbarViewModel.InvertButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_InvertImage);
                    this._imageToolbarViewModel.MedianButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_MedianImage);
                    this._imageToolbarViewModel.SharpenButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_SharpenImage);
                    this._imageToolbarViewModel.InitializeButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_InitializeImage);
                    this._imageToolbarViewModel.InitializeProcessButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_InitializeProcess);
                    this._imageToolbarViewModel.InitializeMeasureButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_InitializeMeasure);
                    this._imageToolbarViewModel.InitializeAnnotationButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_InitializeAnnotation);
                    this._imageToolbarViewModel.DeleteMeasureButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_DeleteMeasure);
                    this._imageToolbarViewModel.DeleteAnnotationButtonEvent += new ClickImageViewEventHandler(this.ImageToolbar_DeleteAnnotation);
                    this._imageToolbarViewModel.ObjectConfigurationViewEvent += new ObjectConfigurationViewEventHandler(this.ObjectConfigurationView_VisibleSet);
                    this._imageToolbarViewModel.ClickPopupButtonEvent += new ClickPopupToolbarEventHandler(this.ClickPopupButton);
                    // The Delete key is handled on the toolbar view control itself, not on its
                    // view model. It is attached together with the rest, so it is also wired only
                    // once.
                    this._mainWindow.ImageToolbarView.KeyDown += new KeyEventHandler(this.ImageTollbar_DeleteKeyDownAnnotation);
                }
                #endregion

                #region  MultiView
                if (this._multiViewModel == null)
                {
                    // The multi view reports view selection, annotation selection, full-screen
                    // requests and calibration mode and completion back to this model.
                    this._multiViewModel = (MultiViewModel)this._mainWindow.MultiView.DataContext;
                    this._multiViewModel.SelectedViewEvent += new SelectedViewEventHandler(MultiView_SelectedViewEvent);
                    this._multiViewModel.SelectedAnnotation += new SelectedOverlayEventHandler(SelectedAnnotationObject);
                    this._multiViewModel.FullScreenCall += new FullScreenCallHandler(OpenFullScreenView);
                    this._multiViewModel.CalibrationModeChangedEvent += new CalibrationModeChangedEventHandler(CalibrationModeChanged);
                    this._multiViewModel.CalibrationCompleteEvent += new CalibraionCompleteEventHandler(CalibrationComplete);
                }
                #endregion

                #region 보기 툴바 뷰
                if (this._mainWindow.MultiViewToolbar.DataContext == null || this._viewToolbarViewModel == null)
                {
                    // This condition also passes when the field is already set but the toolbar has
                    // no DataContext. In that case the cast yields null and the subscriptions
                    // below throw, and that exception is logged by the catch.
                    this._viewToolbarViewModel = (ViewToolbarViewModel)this._mainWindow.MultiViewToolbar.DataContext;

                    // The same handler set is attached to the FMX toolbar in LoadFMXView, so both
                    // toolbars drive the same actions on this model.
                    this._viewToolbarViewModel.NewerSeries += new NewerSeriesHandler(this.NewerSeries);
                    this._viewToolbarViewModel.OlderSeries += new OlderSeriesHandler(this.OlderSeries);
                    this._viewToolbarViewModel.ViewLayoutChanged += new ViewLayoutChangedHandler(this.MultiView_ViewLayoutChanged);
                    this._viewToolbarViewModel.BeforeImageCall += new BeforeImageCallHandler(this.MultiView_BeforeImageCall);
                    this._viewToolbarViewModel.FullScreenCall += new FullScreenCallHandler(this.MultiView_FullScreenCall);
                    this._viewToolbarViewModel.IsFMXViewModeChanged += new IsFMXViewModeChangedHandler(this.IsFMXViewModeChanged);
                    this._viewToolbarViewModel.PatientSelectionChanged += new PatientSelectionChangedHandler(this.ViewToolbar_PatientSelectionChanged);
                    this._viewToolbarViewModel.FMXLayoutSelectionChanged += new FMXLayoutSelectionChangedHandler(this.FMXLayoutSelectionChanged);
                    this._viewToolbarViewModel.AcquisitionFMXCall += new AcquisitionIOCallHandler(this.ViewToolbar_AcqusitionIOSensor);
                    this._viewToolbarViewModel.AcquisitionCameraCall += new AcquisitionCameraCallHandler(this.ViewToolbar_AcqusitionIOCamera);
                    this._viewToolbarViewModel.CalibrationEvent += new CalibrationEventHandler(this.ViewToolbar_Calibration);
                    this._viewToolbarViewModel.SaveEvent += new SaveEventHandler(this.ViewToolbar_Save);
                    this._viewToolbarViewModel.PrintEvent += new PrintEventHandler(this.ViewToolbar_Print);
                    this._viewToolbarViewModel.CompareEvent += new CompareEventHandler(this.ViewToolbar_Compare);
                }
                #endregion

                #region 임플란트 모델 선택

                if (this._implantSelectingViewModel == null)
                {
                    // Implant model selection and the manufacturer list load are passed on to this
                    // model for the implant tool.
                    this._implantSelectingViewModel = (ImplantSelectingViewModel)this._mainWindow.ImplantView.DataContext;
                    this._implantSelectingViewModel.ImplantSelectionChanged += new ImplantSelectionChangedHandler(this.ImplantSelectingViewModel_ImplantSelectionChanged);
                    this._implantSelectingViewModel.ManufactureLoadedEvent += new ManufactureListLoadedEventHandler(this.ImplantManufactureListLoaded);
                }

                #endregion

            }
            catch (Exception ex)
            {
                // Failures are only logged. The caller does not learn that some views may be left
                // without handlers.
                LogWriter.WriteException(ex);
            }

        }

        /// <summary>
        /// FMX 뷰의 초기 설정과 프로젝트를 수행합니다.
        /// </summary>
        private void LoadFMXView()
        {
            try
            {
            #region FMX뷰

                if (this._fmxViewModel == null)
                {
                    // The FMX view shares SelectedAnnotationObject and OpenFullScreenView with the
                    // multi view, but has its own selection and refresh handlers.
                    this._fmxViewModel = (FMXViewModel)this._mainWindow.FMXView.DataContext;
                    this._fmxViewModel.SelectedViewEvent += new SelectedViewEventHandler(this.FMXView_SelectedViewEvent);
                    this._fmxViewModel.SelectedAnnotation += new SelectedOverlayEventHandler(this.SelectedAnnotationObject);
                    this._fmxViewModel.FullScreenCall += new FullScreenCallHandler(this.OpenFullScreenView);
                    this._fmxViewModel.FMXViewRefreshedEvent += new FMXViewRefreshed(this.FMXView_Refreshed);
                }
            #endregion

            #region 보기 툴바 뷰(FMX)
            if (this._mainWindow.FMXViewToolbar.DataContext == null || this._viewToolbarViewModel == null)
            {
                // _viewToolbarViewModel is replaced with the FMX toolbar's context only if it is
                // still null or this toolbar has no DataContext. If LoadMultiView ran first, the
                // multi-view toolbar stays in the field and this block is skipped.
                this._viewToolbarViewModel = (ViewToolbarViewModel)this._mainWindow.FMXViewToolbar.DataContext;

                this._viewToolbarViewModel.NewerSeries += new NewerSeriesHandler(this.NewerSeries);
                this._viewToolbarViewModel.OlderSeries += new OlderSeriesHandler(this.OlderSeries);
                this._viewToolbarViewModel.ViewLayoutChanged += new ViewLayoutChangedHandler(this.MultiView_ViewLayoutChanged);
                this._viewToolbarViewModel.BeforeImageCall += new BeforeImageCallHandler(this.MultiView_BeforeImageCall);
                this._viewToolbarViewModel.FullScreenCall += new FullScreenCallHandler(this.MultiView_FullScreenCall);
                this._viewToolbarViewModel.IsFMXViewModeChanged += new IsFMXViewModeChangedHandler(this.IsFMXViewModeChanged);
                this._viewToolbarViewModel.PatientSelectionChanged += new PatientSelectionChangedHandler(this.ViewToolbar_PatientSelectionChanged);
                this._viewToolbarViewModel.FMXLayoutSelectionChanged += new FMXLayoutSelectionChangedHandler(this.FMXLayoutSelectionChanged);
                this._viewToolbarViewModel.AcquisitionFMXCall += new AcquisitionIOCallHandler(this.ViewToolbar_AcqusitionIOSensor);
                this._viewToolbarViewModel.AcquisitionCameraCall += new AcquisitionCameraCallHandler(this.ViewToolbar_AcqusitionIOCamera);
                this._viewToolbarViewModel.CalibrationEvent += new CalibrationEventHandler(this.ViewToolbar_Calibration);
                this._viewToolbarViewModel.SaveEvent += new SaveEventHandler(this.ViewToolbar_Save);
                this._viewToolbarViewModel.PrintEvent += new PrintEventHandler(this.ViewToolbar_Print);
                this._viewToolbarViewModel.CompareEvent += new CompareEventHandler(this.ViewToolbar_Compare);


            }
            #endregion
        }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

        }

        /// <summary>
        /// CD 내보내기 뷰의 초기 설정과 프로젝트를 수행합니다.
        /// </summary>
        private void LoadExportView()
        {
            try
            {
                #region ExportView

                if (this._exportViewViewerModel == null)
                {
                    // The CD export view only tells this model when the export menu button should
                    // be enabled.
                    this._exportViewViewerModel = (CDExportViewModel)this._mainWindow.ExportView.DataContext;
                    this._exportViewViewerModel.ExportMenuButtonEnableEvent += new CDExportViewModel.ExportMenuButtonEnableEventHandler(ExportButtonEnable);
                }

                #endregion
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

        }

        /// <summary>
        /// 가져오기 뷰의 초기 설정과 프로젝트를 수행합니다.
        /// </summary>
        private void LoadImportView()
        {
            try
            {
                #region ImportView

                if (this._importViewModel == null)
                {
                    // A finished import is passed to AddNewStudy so the new study can be shown.
                    this._importViewModel = (ImportViewModel)this._mainWindow.ImportView.DataContext;
                    this._importViewModel.ImporCompletedtEvent += new ImportCompletedEventHandler(this.AddNewStudy);
                }

                #endregion
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

        }

        /// <summary>
        /// Stored names keep their parts separated by '^'. A name with no '^' is split on spaces
        /// instead, and a single-part name is returned unchanged. For example, "Kim Min Su" has no
        /// '^', so its parts become "Kim", "Min" and "Su" and are then ordered like "A^B^C".
        /// </summary>
        private string ConvertToDisplayName(string patientName)
        {
            string result = string.Empty;
            // A null or empty name, or the full-display setting, skips reordering. Null becomes an
            // empty string, and "A^B^C" becomes "A B C" with all separators replaced by spaces.
            if (String.IsNullOrEmpty(patientName) || CommonConfig.Handle.IsPatientNameDisplayFull)
            {
                result = (patientName ?? string.Empty).Replace('^', ' ');
                return result;
            }

            string[] arrName = patientName.Split('^');
            if (arrName.Length < 2)
            {
                // The space split is tried only when the '^' split gave fewer than two parts.
                arrName = patientName.Split(' ');
                if (arrName.Length < 2)
                {
                    result = patientName.Replace('^', ' ');
                    return result;
                }
            }

            // The first stored part goes to firstName and the second to lastName, whatever they
            // mean in the data. The format switch below alone decides their display order.
            string firstName = arrName[0].Replace("^", "");
            string lastName = arrName[1].Replace("^", "");
            string OtherName = string.Empty;

            // Parts from the third on are joined with single spaces. For "A^B^C^D", OtherName is
            // "C D".
            for (int idx = 2; idx < arrName.Length; idx++)
            {
                if (OtherName.Length > 0)
                {
                    OtherName += " ";
                }

                OtherName += arrName[idx].ToString();
                
            }

            OtherName = OtherName.Replace("^", "");

            result = string.Empty;

            // Each format arranges the stored parts in a fixed order. For "A^B^C": the
            // GIVENNAME_MIDDLENAME_SURNAME format gives "B C A", SURNAME_MIDDLENAME_GIVENNAME
            // gives "A C B", and SURNAME_GIVENNAME_MIDDLENAME gives "A B C". Any other format
            // value leaves the result as an empty string.
            switch (CommonConfig.Handle.PatientNameFormat)
            {
                // Without a third part, each format prints just the two parts. For "A^B",
                // GIVENNAME_MIDDLENAME_SURNAME gives "B A", while the other two formats give "A
                // B".
                case PATIENTNAMEFORMAT.GIVENNAME_MIDDLENAME_SURNAME:
                    if (!String.IsNullOrEmpty(OtherName))
                    {
                        result = String.Format("{0} {1} {2}", lastName, OtherName, firstName);
                    }
                    else
                    {
                        result = String.Format("{0} {1}", lastName, firstName);
                    }
                    break;
                case PATIENTNAMEFORMAT.SURNAME_MIDDLENAME_GIVENNAME:
                    if (!String.IsNullOrEmpty(OtherName))
                    {
                        result = String.Format("{0} {1} {2}", firstName, OtherName, lastName);
                    }
                    else
                    {
                        result = String.Format("{0} {1}", firstName, lastName);
                    }
                    break;
                case PATIENTNAMEFORMAT.SURNAME_GIVENNAME_MIDDLENAME:
                    if (!String.IsNullOrEmpty(OtherName))
                    {
                        result = String.Format("{0} {1} {2}", firstName, lastName, OtherName);
                    }
                    else
                    {
                        result = String.Format("{0} {1}", firstName, lastName);
                    }
                    break;
            }

            // Every early return above gives separators as spaces; only the switch reorders parts.
            return result;
        }

        #region Call To RIO Viewer API

        /// <summary>
        /// 넘어온 파라미터 값으로 환자 검색 및 뷰어 컨트롤 합니다.
        /// </summary>
        /// <param name="patientID">환자 ID</param>
        /// <param name="patientName">환자명</param>
        /// <param name="patientbirth">환자 생년월일</param>
        /// <param name="patientsex">환자 성별</param>
        public void ExcuteParam(string patientID, string patientName, Nullable<DateTime> patientbirth, Nullable<int> patientsex)
        {
            // An external viewer call lands here. The parameters become a search record that
            // SearchPatient either finds or registers.
            PatientInformation searchPatient = AdaptorDataFactory.CreatePatientInformation();
            PatientInformation[] result = null;

            searchPatient.PatientID = patientID;
            searchPatient.PatientName = patientName;
            if(patientbirth.HasValue)
            {
                // Formatting as "yyyy-MM-dd" and parsing back keeps only the date, so a time of
                // day in the caller's value does not affect matching.
                searchPatient.PatientBirth = DateTime.Parse(((DateTime)patientbirth).ToString("yyyy-MM-dd"));
            }
            if (patientsex.HasValue)
            {
                // Sex is copied only when given. Otherwise the record keeps the factory's value,
                // which SearchPatient maps from -1 to Unknown when it registers a new patient.
                searchPatient.PatientSex = (int)patientsex;
            }
            // isnew is false here, so an existing patient may be opened directly in Reference
            // mode. result starts as null and is only handed on.
            SearchPatient(searchPatient, result, false);
        }

        /// <summary>
        /// 환자 정보가 있는지 확인합니다.
        /// </summary>
        public Patient CheckPatientExist(PatientInformation patientInfomation)
        {
            Patient patient = null;
            PatientInformation[] resultPatientInfo;

            try
            {
                
                // Only the first match is used when several patients fit. A search that returns
                // null or nothing gives a null Patient, and callers register a new one. A search
                // that fails throws to the caller, so a patient is not registered twice.
                if (!DataConnector.Handle.SearchPatientByPatientInfo(patientInfomation, SearchMatchingType.All, out resultPatientInfo, true))
                {
                    throw new InvalidOperationException("Failed to search patient.");
                }
                if (resultPatientInfo != null
                    && resultPatientInfo.Length > 0)
                {
                    // PatientIndex is narrowed to int for the Patient constructor. Index, ID,
                    // name, sex and birth all come from the first record.
                    patient = new Patient((int)resultPatientInfo[0].PatientIndex, 
                        resultPatientInfo[0].PatientID, 
                        resultPatientInfo[0].PatientName, 
                        resultPatientInfo[0].PatientSex, 
                        resultPatientInfo[0].PatientBirth);
                }

                return patient;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);

                // After logging, the exception is rethrown so that SearchPatient's catch stops the
                // flow before registration.
                throw;
            }
        }

        /// <summary>
        /// 환자를 검색합니다.
        /// </summary>
        /// <param name="patientInfomation">검색할 환자 정보</param>
        /// <param name="result">얻어진 환자 정보들</param>
        public void SearchPatient(PatientInformation patientInfomation, PatientInformation[] result, bool isnew)
        {
            try
            {
                // A failed search throws from CheckPatientExist and goes to the catch below, so
                // nothing is registered or opened.
                Patient patient = CheckPatientExist(patientInfomation);

                if (patient != null)
                {
                    // A first call in Reference mode opens the patient straight away. A patient
                    // that was just registered (isnew true), or any other call type, goes through
                    // the search panel instead.
                    if (!isnew && CustomConfig.Handle.RIOViewCallCondition == CustomConfig.RIOViewCallType.Reference)
                    {
                        
                        this.OpenPatientEvent(patient);

                        return;
                    }
                   
                    
                    // The search panel is reset and filled with the display-form name and ID, and
                    // its search is started before the worker thread waits for it.
                    _searchPatientViewModel.ClearMethod();
                    _searchPatientViewModel.Name = ConvertToDisplayName(patient.PatientName);
                    _searchPatientViewModel.ID = patient.PatientID;
                    _searchPatientViewModel.SearchMethod();

                    // The wait dialog stays open until FileSizeCheckThread closes it on the UI
                    // thread.
                    ShowWaitDialog(StringResource.Handle.FindResource("Searching_Patient"));

                    // The wait runs off the UI thread, so the dispatcher stays free to finish the
                    // search that the thread is polling for.
                    _patientscheckThread = new Thread(() => FileSizeCheckThread(patient));
                    _patientscheckThread.Start();
                }
                else
                {
                    // 환자 정보가 없으므로 새롭게 등록합니다.
                    long patientIndex = -1;
                    if (patientInfomation.PatientBirth == DateTime.MinValue)
                    {
                        // The default birth is moved back twenty years, then to January, then to
                        // day 1. With today in month 5, day 17: AddMonths(-4) gives month 1, day
                        // 17, and AddDays(-16) gives January 1 of that year.
                        patientInfomation.PatientBirth = DateTime.Today.AddYears(-20).AddMonths(-DateTime.Today.Month + 1).AddDays(-DateTime.Today.Day + 1);
                    }
                    if (patientInfomation.PatientSex == -1)
                    {
                        // -1 is the "no sex given" value; it is stored as the Unknown enum value.
                        patientInfomation.PatientSex = (int)PatientSex.Unknown;
                    }
                    // AddPatient returns the new index through patientIndex. A value that is not
                    // positive means nothing further happens for this call.
                    DataConnector.Handle.AddPatient(patientInfomation, null, ref patientIndex);

                    if (patientIndex > 0)
                    {
                        // The search is repeated with isnew true, so the new patient is found by
                        // CheckPatientExist and shown in the search panel rather than opened
                        // directly.
                        SearchPatient(patientInfomation, result, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void FileSizeCheckThread(Patient patient)
        {
            // With no search view model, the thread ends at once and the wait dialog opened by
            // SearchPatient is left as it is.
            if (_searchPatientViewModel != null)
            {
                // The loop spins on this worker thread until the search panel reports
                // IsSearchable, that is, until the search started in SearchPatient is done.
                while (!_searchPatientViewModel.IsSearchable)
                    ;

                // The patient is selected only after searching ends, so it can be picked from
                // fresh results.
                _searchPatientViewModel.SearchSelectPatientMethod(patient);

                // The wait dialog is a UI element, so it is closed through the window dispatcher
                // and not from this worker thread.
                _mainWindow.Dispatcher.Invoke(new Action(() => { CloseWaitDialog(); }));
            }
        }
        #endregion

        #region MouseEvents

        /// <summary>
        /// UserControl에서 Mouse Left Button Down를 처리합니다.
        /// </summary>
        /// <param name="sender">sender Rectangle</param>
        /// <param name="e">MouseButtonEventArgs</param>
        public void OnLButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a Rectangle sender starts a drag; other senders and full-screen mode are
                // ignored.
                System.Windows.Shapes.Rectangle rectangle = sender as System.Windows.Shapes.Rectangle;

                if (rectangle != null && !IsFullScreen)
                {
                    // The start point is stored in screen coordinates, because the window moves
                    // under the cursor and positions relative to the rectangle would keep
                    // shifting.
                    _previousPosition = Utility.PointToScreen(rectangle, e.GetPosition(rectangle));

                    // Capture keeps mouse moves coming to the rectangle even when a fast drag
                    // leaves it.
                    rectangle.CaptureMouse();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// UserControl에서 MouseMove 이벤트를 처리합니다.
        /// </summary>
        /// <param name="sender">sender Rectangle</param>
        /// <param name="e">MouseButtonEventArgs</param>
        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                System.Windows.Shapes.Rectangle rectangle = sender as System.Windows.Shapes.Rectangle;

                // A move counts only while the left button is down and a start point exists, so
                // moves after OnLButtonUp cleared it do nothing.
                if (rectangle != null && !IsFullScreen && e.LeftButton == MouseButtonState.Pressed && _previousPosition.HasValue)
                {
                    // The window moves by the screen-space change since the last event. From (100,
                    // 100) to (130, 90), Left grows by 30 and Top shrinks by 10.
                    Point currnetPosition = Utility.PointToScreen(rectangle, e.GetPosition(rectangle));

                    _mainWindow.Left += currnetPosition.X - _previousPosition.Value.X;
                    _mainWindow.Top += currnetPosition.Y - _previousPosition.Value.Y;

                    // The reference point moves to the current position, so each event adds only
                    // its own step and not the total drag.
                    _previousPosition = currnetPosition;

                    // The position is saved on every move, divided by DPIScale like the saved
                    // size, so the window reopens where it was last left.
                    CommonConfig.Handle.ViewerLeftPosition = _mainWindow.Left / WindowBase.DPIScale;
                    CommonConfig.Handle.ViewerTopPosition = _mainWindow.Top / WindowBase.DPIScale;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// UserControl에서 Mouse Left Button Up를 처리합니다.
        /// </summary>
        /// <param name="sender">sender Rectangle</param>
        /// <param name="e">MouseButtonEventArgs</param>
        public void OnLButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Shapes.Rectangle rectangle = sender as System.Windows.Shapes.Rectangle;

                if (rectangle != null && !IsFullScreen)
                {
                    // Releasing capture and clearing the start point ends the drag. The next move
                    // then needs a new OnLButtonDown.
                    rectangle.ReleaseMouseCapture();

                    _previousPosition = null;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        #region Refresh Patients

        /// <summary>
        /// 환자 썸네일을 새로 고침합니다.
        /// </summary>
        public void RefreshPatients()
        {
            try
            {
                // Without a thumbnail view model (before LoadMultiView), the call does nothing and
                // the button stays enabled.
                if (this._patientsThumbnailViewModel != null)
                {
                    // The button stays disabled until the RefreshCompleted event calls
                    // RefreshPatients_Completed, which blocks overlapping refreshes from the UI.
                    this.IsEnabledRefreshButton = false;
                    this._patientsThumbnailViewModel.RefreshPatients();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

        }

        /// <summary>
        /// 환자 썸네일 새로고침 작업이 완료 되었을 때
        /// </summary>
        public void RefreshPatients_Completed()
        {
            try
            {
                // The button is re-enabled before the multi view refresh, so a failure in that
                // refresh does not leave the button disabled.
                this.IsEnabledRefreshButton = true;
                // The multi view is reloaded for the patient that is current in the thumbnail
                // panel after the refresh. With no current patient this throws and is logged.
                this._multiViewModel.Refresh(this._patientsThumbnailViewModel.CurrentPatient.TargetPatient);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

        }
        #endregion

        #region 수정 콜

        public void FMXEditEventCalled(Aproject.DicomAdaptorModule.Data.Series series, ConfigModule.EDITDICOMFILETYPE editType)
        {
            try
            {
                // A series' parent's parent is taken as its patient, which the acquisition calls
                // need.
                Patient patient = series.Parent.Parent;
                // Sensor edits reopen FMX acquisition for this series by its ID as a string, and
                // camera edits reopen camera acquisition. Other edit types do nothing here.
                if (editType == ConfigModule.EDITDICOMFILETYPE.Sensor)
                {
                    // The false argument is passed as given to AcquisitionFMXEvent. How it is read
                    // is set there.
                    this.AcquisitionFMXEvent(patient, series.SeriesID.ToString(), false);
                }
                else if (editType == ConfigModule.EDITDICOMFILETYPE.Camera)
                {
                    this.AcquisitionCameraEvent(patient, series.SeriesID.ToString());
                }


            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

        }

        #endregion
    }
}
