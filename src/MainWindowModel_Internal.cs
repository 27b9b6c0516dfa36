/*
 * Handles printing, rejection and selection events for the main window. A series is printed either
 * by an external print program, or by a modal DICOM print dialog. For the external program, this
 * code writes an XML list and copies each DICOM file with its windowing. FMX and multi-view images
 * go through their own print dialogs. Rejection flags worklist entries, studies or instances
 * through the web service, then updates the views on the UI thread. The event handlers keep the
 * toolbar, thumbnail panel and object configuration panel in step with the current view container.
 * Anything that reads an image's Tag first calls UpdateInstanceTags. Exceptions are logged through
 * LogWriter rather than rethrown.
 */
namespace Ray.Aproject.SmartDent
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Linq;

    using Ray.Aproject.ConfigModule;
    using Ray.Aproject.DicomAdaptorModule;
    using Ray.Aproject.DicomAdaptorModule.Data;
    using Ray.Aproject.ExportViewModule.ViewModels;
    using Ray.Aproject.ExportViewModule.Views;
    using Ray.Aproject.ImageViewModule.Objects;
    using Ray.Aproject.ImageViewModule.ViewModels;
    using Ray.Aproject.ImageViewModule.ViewModels.FMXViewModel;
    using Ray.Aproject.ImageViewModule.ViewModels.FullScreenViewModel;
    using Ray.Aproject.ImageViewModule.ViewModels.MultiViewModel;
    using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
    using Ray.Aproject.LogModule;
    using Ray.Aproject.UtilityModule;
    using Ray.Aproject.WebServiceAdaptorModule;
    using Ray.Aproject.WebServiceAdaptorModule.WebService;
    using Ray.Aproject.DataStructureModule;

    internal partial class MainWindowModel : INotifyPropertyChanged
    {
        #region Sub-routine
        /// <summary>
        /// Prints the thumbnail's series, then disposes the thumbnail view model in finally whether
        /// printing worked or threw, so the caller must not use it afterwards.
        /// </summary>
        protected void PrintThumbnail(DicomThumbnailItemViewModel viewmodel)
        {
            try
            {
                if (viewmodel != null)
                {
                    this.Print(viewmodel.TargetSeries);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                if (viewmodel != null)
                {
                    viewmodel.Dispose();
                    viewmodel = null;
                }
            }
        }
        /// <summary>
        /// Uses the external print program only when the config enables it and its executable file
        /// exists. Otherwise it opens a modal DICOMPrintView for the series' parent with the flag
        /// false. A null or empty series returns before anything is shown. The outer catch also
        /// covers the config reads and CallRayPrinter.
        /// </summary>
        protected void Print(Series series)
        {
            try
            {
                if (series == null || series.Count == 0) { return; }

                if (CommonConfig.Handle.UseRayPrintProgram && File.Exists(CommonConfig.Handle.RayPrintProgramPath))
                {
                    this.CallRayPrinter(series);
                }
                else
                {
                    DICOMPrintView view = null;
                    DICOMPrintViewModel viewmodel = null;

                    try
                    {
                        if (series != null)
                        {
                            view = new DICOMPrintView();
                            viewmodel = new DICOMPrintViewModel(series.Parent, false);
                            view.DataContext = viewmodel;
                            view.Owner = _mainWindow;
                            view.Topmost = true;
                            // ShowDialog blocks until the user closes the dialog, so the cleanup
                            // right after it runs only once printing is finished.
                            view.ShowDialog();

                            view.DataContext = null;
                            view = null;
                            viewmodel.Dispose();
                            viewmodel = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteException(ex);
                    }
                    finally
                    {
                        // Reached with non-null locals only when an exception interrupted the
                        // normal cleanup above, because that cleanup nulls both locals. The Owner
                        // is detached here as well.
                        if (view != null)
                        {
                            view.Owner = null;
                            view.DataContext = null;
                            view = null;
                        }

                        if (viewmodel != null)
                        {
                            viewmodel.Dispose();
                            viewmodel = null;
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
        /// Shows the FMX print dialog for the given images, using the toolbar's selected FMX layout
        /// and mode. A null or empty list returns before any tags are updated or any view is
        /// created.
        /// </summary>
        protected void FMXPrint(List<Instance> list)
        {
            if (list == null || list.Count == 0) { return; }

            FMXPrintView view = null;
            FMXPrintViewModel viewmodel = null;

            try
            {
                // The print reads each image's Tag: the FMX slots and a full-screen view write
                // what they show.
                _fmxViewModel.UpdateInstanceTags();
                _currentViewContainer.UpdateInstanceTags();
                view = new FMXPrintView();
                viewmodel = new FMXPrintViewModel(list, _viewToolbarViewModel.SelectedLayoutFMX, _viewToolbarViewModel.SelectedFMXMode);
                view.DataContext = viewmodel;
                view.Owner = _mainWindow;
                view.Topmost = true;
                view.ShowDialog();

                view.DataContext = null;
                view = null;
                viewmodel.Dispose();
                viewmodel = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                if (view != null)
                {
                    view.Owner = null;
                    view.DataContext = null;
                    view = null;
                }

                if (viewmodel != null)
                {
                    viewmodel.Dispose();
                    viewmodel = null;
                }
            }
        }
        /// <summary>
        /// Reuses FMXPrintView with a MultiPrintViewModel. The layout is selectedLayout when a
        /// value is passed, otherwise the toolbar's current SelectedLayout. For example,
        /// MultiPrint(list) prints with the toolbar layout, and MultiPrint(list, X) prints with X
        /// whatever the toolbar shows.
        /// </summary>
        protected void MultiPrint(List<Instance> list, ViewToolbarViewModel.SelectedMultiLayout? selectedLayout = null)
        {
            if (list == null || list.Count == 0) { return; }

            FMXPrintView view = null;
            MultiPrintViewModel viewmodel = null;

            try
            {
                // The print reads each image's Tag: the shown views write what they show.
                _currentViewContainer.UpdateInstanceTags();
                view = new FMXPrintView();
                viewmodel = new MultiPrintViewModel(list, !selectedLayout.HasValue ? _viewToolbarViewModel.SelectedLayout : selectedLayout);
                view.DataContext = viewmodel;
                view.Owner = _mainWindow;
                view.Topmost = true;
                view.ShowDialog();

                view.DataContext = null;
                view = null;
                viewmodel.Dispose();
                viewmodel = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                if (view != null)
                {
                    view.Owner = null;
                    view.DataContext = null;
                    view = null;
                }

                if (viewmodel != null)
                {
                    viewmodel.Dispose();
                    viewmodel = null;
                }
            }
        }
        /// <summary>
        /// Works like Print, except the dialog's view model receives the shown instance's
        /// InstanceNumber instead of false. The external program path prints the whole series and
        /// ignores instance. A null instance on the dialog path throws inside the inner try; it is
        /// only logged, and the finally disposes what was created.
        /// </summary>
        protected void PrintFullScreen(Series series, Instance instance)
        {
            try
            {
                if (series == null || series.Count == 0) { return; }

                if (CommonConfig.Handle.UseRayPrintProgram && File.Exists(CommonConfig.Handle.RayPrintProgramPath))
                {
                    this.CallRayPrinter(series);
                }
                else
                {
                    DICOMPrintView view = null;
                    DICOMPrintViewModel viewmodel = null;

                    try
                    {
                        if (series != null)
                        {
                            view = new DICOMPrintView();
                            viewmodel = new DICOMPrintViewModel(series.Parent, instance.InstanceNumber);
                            view.DataContext = viewmodel;
                            view.Owner = _mainWindow;
                            view.Topmost = true;
                            view.ShowDialog();

                            view.DataContext = null;
                            view = null;
                            viewmodel.Dispose();
                            viewmodel = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteException(ex);
                    }
                    finally
                    {
                        if (view != null)
                        {
                            view.Owner = null;
                            view.DataContext = null;
                            view = null;
                        }

                        if (viewmodel != null)
                        {
                            viewmodel.Dispose();
                            viewmodel = null;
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
        /// Creates a folder named by the current time under AppPath\Print and writes
        /// PrintModule.xml there. The XML lists every image that loads, with its window width and
        /// center. Each such image is saved as a copy in the same folder with that windowing. The
        /// print program is then launched with /List:"path". Two calls within the same second
        /// resolve to the same folder and file.
        /// </summary>
        private void CallRayPrinter(Series series)
        {
            IConnector webService = DataConnector.Handle;
            try
            {
                if (series == null || series.Count == 0) { return; }

                // The list reads each image's window from its Tag: the shown views write theirs.
                _currentViewContainer.UpdateInstanceTags();

                string filepath = Path.Combine(CommonConfig.Handle.AppPath, "Print", DateTime.Now.ToString("yyyyMMddHHmmss"), "PrintModule.xml");
                // XmlWriter.Create needs the folder to exist, so it is created first.
                if (!Directory.Exists(Path.GetDirectoryName(filepath))) { Directory.CreateDirectory(Path.GetDirectoryName(filepath)); }

                using (XmlWriter writer = XmlWriter.Create(filepath))
                {
                    writer.WriteStartElement("ImagePath");

                    int windowCenter = 0, windowWidth = 0;
                    RayDicomFile dicomFile = null;
                    string newpath = null;

                    // For CT, the window comes once from the first instance's Tag and applies to
                    // every image. Other modalities read each image's own Tag inside the loop.
                    // Either way the initial zeros are replaced, because GetWindowingFromTag
                    // always assigns both outputs.
                    if (series.Modality == "CT")
                    {
                        this.GetWindowingFromTag(series[0].Tag, out windowCenter, out windowWidth);
                    }

                    foreach (Instance item in series)
                    {
                        dicomFile = RayDicomFile.CreateHandle();
                        newpath = Path.Combine(Path.GetDirectoryName(filepath), Path.GetFileName(item.ImagePath));

                        // Makes sure the file at ImagePath is present before Load. A failed
                        // download is only logged, so the Load below decides whether the image is
                        // listed.
                        this.DownloadInstance(item, series, webService);

                        // Images that fail to load are left out of both the XML and the folder, so
                        // the list can be shorter than the series. If none load, the file holds
                        // only an empty root element.
                        if (dicomFile.Load(item.ImagePath))
                        {
                            writer.WriteStartElement("Data");
                            writer.WriteAttributeString("Type", "File");
                            // The Path attribute points at the copy saved below in the print
                            // folder, not at the original ImagePath. If Save throws, the exception
                            // leaves the loop, the outer catch logs it, and the program is not
                            // launched.
                            writer.WriteAttributeString("Path", newpath);
                            if (series.Modality != "CT")
                            {
                                this.GetWindowingFromTag(item.Tag, out windowCenter, out windowWidth);
                            }
                            writer.WriteAttributeString("WindowWidth", windowWidth.ToString());
                            writer.WriteAttributeString("WindowCenter", windowCenter.ToString());
                            writer.WriteAttributeString("IsSubFoler", "FALSE");
                            writer.WriteEndElement();

                            dicomFile.WindowCenter = windowCenter;
                            dicomFile.WindowWidth = windowWidth;
                            dicomFile.Save(newpath);
                        }
                    }

                    // Closing the root and leaving the using block completes the XML file before
                    // the external program is started to read it.
                    writer.WriteEndElement();
                    writer.Close();
                }

                // The list path is wrapped in quotes so that an AppPath containing spaces still
                // reaches the program as one argument.
                ConsoleCaller.ConsoleProgramCall(CommonConfig.Handle.RayPrintProgramPath, "/List:\"" + filepath + "\"", System.Diagnostics.ProcessWindowStyle.Normal, false);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                webService = null;
            }
        }
        /// <summary>
        /// Defaults to center 2048 and width 4096. These defaults stay when the tag is null or
        /// empty, is not valid XML, or its root lacks a Windowing child; a missing child throws on
        /// the first lookup and the exception is logged. Width and Center are each optional, and
        /// the int cast truncates toward zero. For example,
        /// &lt;T&gt;&lt;Windowing&gt;&lt;Width&gt;400.6&lt;/Width&gt;&lt;Center&gt;40&lt;/Center&gt;&lt;/Windowing&gt;&lt;/T&gt;
        /// gives width 400 and center 40. With only a Width element, the width comes from the tag
        /// and the center stays 2048.
        /// </summary>
        protected void GetWindowingFromTag(string data, out int windowCenter, out int windowWidth)
        {
            windowCenter = 2048;
            windowWidth = 4096;

            StringBuilder builder = null;
            XElement element = null;

            try
            {
                if (string.IsNullOrEmpty(data)) { return; }

                builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                builder.Append(data);

                element = XElement.Parse(builder.ToString());
                double dou = 0;

                if (element.Element("Windowing").Element("Width") != null && double.TryParse(element.Element("Windowing").Element("Width").Value, out dou))
                {
                    windowWidth = (int)dou;
                }

                dou = 0;
                if (element.Element("Windowing").Element("Center") != null && double.TryParse(element.Element("Windowing").Element("Center").Value, out dou))
                {
                    windowCenter = (int)dou;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                if (builder != null) { builder.Clear(); }
                builder = null;
                element = null;
            }
        }
        /// <summary>
        /// isLocal is the inverse of the administrator IsUpload setting. The lock on the instance's
        /// LockObject keeps two downloads of the same instance from running at once. A failed
        /// download is logged, not thrown.
        /// </summary>
        private void DownloadInstance(Instance instance, Series targetSeries, IConnector webService)
        {
            try
            {
                bool isLocal = !AdministratorConfig.Handle.IsUpload;

                lock (instance.LockObject)
                {
                    if (!AdaptorDataFactory.DownloadFile(isLocal, instance.ImageServerFullPath, instance.ImagePath, false))
                    {
                        LogWriter.WriteLog(LogWriter.LOG_TYPE.SYSTEM, string.Format("Failed to download image. - {0}", instance.ImagePath));
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Acts only when the view model has a series and the config enables rejection in the
        /// viewer. Worklist entries found for the study are each marked rejected. When none are
        /// found, the study itself is flagged for delete. The series is then removed from the multi
        /// and FMX views. The thumbnail view model is disposed in finally in every case.
        /// </summary>
        protected void RejectThumbnail(DicomThumbnailItemViewModel viewmodel)
        {
            IConnector webService = DataConnector.Handle;
            try
            {
                if (viewmodel != null && null != viewmodel.TargetSeries && CommonConfig.Handle.IsRejectEnableForViewer)
                {
                    MWLInformation[] sets = null;
                    MWLInformation search = AdaptorDataFactory.CreateMWLInformation();
                    search.StudyIndex = viewmodel.TargetSeries.Parent.StudyIndex;
                    webService.SearchMWL(search, ref sets);

                    if (sets != null && sets.Length > 0)
                    {
                        // A single block object is reused for every entry. Each pass overwrites
                        // its MWLID, description and accession number, and sets IsReject.
                        MWLInformation block = AdaptorDataFactory.CreateMWLInformation();
                        // The search object is turned into the edit key. Its study index is set to
                        // -1, and on each pass it takes the current entry's MWLID.
                        search.StudyIndex = -1;
                        foreach (MWLInformation item in sets)
                        {
                            block.MWLID = item.MWLID;
                            search.MWLID = item.MWLID;
                            block.ScheduledProcedureStepDescription = item.ScheduledProcedureStepDescription;
                            block.AccessionNumber = item.AccessionNumber;
                            block.IsReject = true;
                            webService.EditMWL(search, block);
                        }
                    }
                    else
                    {
                        webService.EditStudyForDelete(viewmodel.TargetSeries.Parent.StudyIndex, true);
                    }

                    // Invoke runs the lambda on the UI thread and waits for it. That lets this
                    // method run from another thread, and the lambda reads viewmodel.TargetSeries
                    // before the finally disposes it.
                    _mainWindow.Dispatcher.Invoke(new Action(() =>
                     {
                         try
                         {
                             _multiViewModel.Reject(viewmodel.TargetSeries);
                             _fmxViewModel.Reject(viewmodel.TargetSeries);
                         }
                         catch (Exception ex)
                         {
                             LogWriter.WriteException(ex);
                         }
                     }));
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                webService = null;

                if (viewmodel != null)
                {
                    viewmodel.Dispose();
                    viewmodel = null;
                }
            }
        }
        /// <summary>
        /// Flags each instance for delete through the web service. On the UI thread, each instance
        /// is then removed from the multi view and the patient list is refreshed. A null list
        /// throws in the first loop and is only logged. The viewmodel argument is not read here; it
        /// is only disposed.
        /// </summary>
        protected void RejectImageView(List<Instance> instancelist, DicomThumbnailItemViewModel viewmodel)
        {
            IConnector webService = DataConnector.Handle;
            try
            {
                foreach (Instance item in instancelist)
                {
                    webService.EditInstanceForDelete(item.InstanceID, true);
                }

                _mainWindow.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        for (int i = 0; i < instancelist.Count; i++)
                        {
                            _multiViewModel.Reject(instancelist[i]);
                        }

                        this.RefreshPatients();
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
            finally
            {
                webService = null;

                if (viewmodel != null)
                {
                    viewmodel.Dispose();
                    viewmodel = null;
                }
            }
        }
        /// <summary>
        /// Patient와 Study가 선택되었을 때 이벤트 처리기 입니다.
        /// </summary>
        /// <param name="viewmodel">patient viewmodel</param>
        protected void Thumbnail_PatientSelectionChanged(PatientThumbnailViewModel viewmodel)
        {
            try
            {
                // Runs even when viewmodel is null, so the full-screen counter is refreshed on
                // every patient selection.
                this.SetThumbnailInformation();

                if (viewmodel != null)
                {
                    // Removing before adding keeps the patient from appearing twice; in an ordered
                    // list, the latest selection ends up last.
                    if (_openPatientList.Contains(viewmodel.TargetPatient)) { _openPatientList.Remove(viewmodel.TargetPatient); }
                    _openPatientList.Add(viewmodel.TargetPatient);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Series가 선택되었을 때 이벤트 처리기 입니다.
        /// </summary>
        /// <param name="isEnableBefore">이전 Series 선택 가능 여부</param>
        /// <param name="isEnableNext">다음 Series 선택 가능 여부</param>
        protected void Thumbnail_SeriesSelectionChanged(bool isEnableBefore, bool isEnableNext)
        {
            try
            {
                if (_viewToolbarViewModel != null)
                {
                    // The toolbar's before and next buttons take the thumbnail panel's flags as
                    // given.
                    _viewToolbarViewModel.IsBeforeEnable = isEnableBefore;
                    _viewToolbarViewModel.IsNextEnable = isEnableNext;
                }

                this.SetThumbnailInformation();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// 썸네일 뷰 헤더의 환자 & 시리 정보를 갱신합니다.
        /// </summary>
        /// <returns>Refresh 성공 여부</returns>
        private bool SetThumbnailInformation()
        {
            try
            {
                // Applies only in full-screen mode with a selected image and a current patient
                // that has an image list. It passes the image count and current index, so 12
                // images at index 3 become SetThumnailIndexCount(12, 3). In every other case,
                // including a logged exception, it returns false.
                if (_isImageFullScreenMode && _fullScreenViewModel != null && _fullScreenViewModel.SelectedImageViewModel != null && _patientsThumbnailViewModel != null && _patientsThumbnailViewModel.CurrentPatient != null && _patientsThumbnailViewModel.CurrentPatient.TargetImages != null)
                {
                    _fullScreenViewModel.SetThumnailIndexCount(_patientsThumbnailViewModel.CurrentPatient.TargetImages.Count, _patientsThumbnailViewModel.CurrentPatient.CurrentIndex);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

            return false;
        }
        /// <summary>
        /// MultiView 셀렉트 뷰 변경 시 이벤트 처리기 입니다.
        /// </summary>
        /// <param name="viewmodel">선택된 이미지 viewmodel</param>
        protected void MultiView_SelectedViewEvent(BaseImageViewModel viewmodel)
        {
            try
            {
                // Selection events from the multi view are acted on only while it is the current
                // view container.
                if (_currentViewContainer == _multiViewModel)
                {
                    if (_viewToolbarViewModel != null) _viewToolbarViewModel.SelectedImageView = viewmodel;
                    // The patient panel follows the selected image by walking up from the instance
                    // through its parents. When the view has no instance, all three arguments are
                    // null.
                    if (_patientsThumbnailViewModel != null && viewmodel != null) _patientsThumbnailViewModel.SelectedPatient(null == viewmodel.TargetInstance ? null : viewmodel.TargetInstance.Parent.Parent.Parent, null == viewmodel.TargetInstance ? null : viewmodel.TargetInstance.Parent, null == viewmodel.TargetInstance ? null : viewmodel.TargetInstance);
                    // Refreshes the brush and thickness so the configuration panel matches the
                    // newly selected view. Unlike the FMX handler, this also runs for a null
                    // viewmodel.
                    this.ObjectConfiguration_SelectedBrushChanged();
                    this.ObjectConfiguration_SelectedThicknessChanged();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// FMXView 셀렉트 뷰 변경 시 이벤트 처리기 입니다.
        /// </summary>
        /// <param name="viewmodel">선택된 이미지 viewmodel</param>
        protected void FMXView_SelectedViewEvent(BaseImageViewModel viewmodel)
        {
            try
            {
                if (_currentViewContainer == _fmxViewModel)
                {
                    if (_viewToolbarViewModel != null)
                    {
                        _viewToolbarViewModel.SelectedImageView = viewmodel;
                        // History is enabled only with more than one entry for this view: a count
                        // of 1 gives false, and 2 gives true.
                        _viewToolbarViewModel.IsHistoryEnable = _fmxViewModel.GetHistoryCountByImageViewModel(viewmodel) > 1;
                    }

                    if (viewmodel != null)
                    {
                        this.ObjectConfiguration_SelectedBrushChanged();
                        this.ObjectConfiguration_SelectedThicknessChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Annotation 객체가 선택 시 설정 패널을 갱신하는 이벤트 처리기 입니다.
        /// </summary>
        /// <param name="annotation">선택된 Annotation 객체</param>
        protected void SelectedAnnotationObject(OverlayBase annotation)
        {
            try
            {
                if (_objectConfigurationViewModel != null && annotation != null)
                {
                    // For an implant, the settings are read from the XML that
                    // annotation.ToString() returns. The matching catalog item is then selected in
                    // the implant panel. Any other annotation only copies its brush and thickness
                    // to the configuration panel.
                    if (OverlayTypes.Implant == annotation.OverlayType)
                    {
                        string manufac = string.Empty;
                        string type = string.Empty;
                        double length = double.NaN;
                        double dia = double.NaN;

                        XElement element = XElement.Parse(annotation.ToString());
                        foreach (XElement item in element.Elements())
                        {
                            switch (item.Name.ToString())
                            {
                                case "Manufacture":
                                    manufac = item.Value;
                                    break;
                                case "TypeName":
                                    type = item.Value;
                                    break;
                                case "Length":
                                    // A missing or unparsable Length or Diameter stays NaN. NaN
                                    // never equals anything under ==, so such an implant matches
                                    // no catalog item, and SelectedImplant keeps its previous
                                    // value.
                                    if (!double.TryParse(item.Value, out length)) { length = double.NaN; }
                                    break;
                                case "Diameter":
                                    if (!double.TryParse(item.Value, out dia)) { dia = double.NaN; }
                                    break;
                            }
                        }

                        // The comparison ignores case, so "Custom" and "CUSTOM" also take the
                        // custom branch. Custom items match on manufacturer and type only, and
                        // sizes are ignored. In both lists the first match wins.
                        if ("custom" != manufac.ToLower())
                        {
                            _implantSelectingViewModel.IsCheckedEtc = false;
                            foreach (ImplantObject imp in _implantSelectingViewModel.ImplantItems)
                            {
                                if (imp.ManufacturerName == manufac && imp.TypeName == type && imp.Length == length && imp.Diameter == dia)
                                {
                                    _implantSelectingViewModel.SelectedImplant = imp;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            _implantSelectingViewModel.IsCheckedEtc = true;
                            foreach (ImplantObject imp in _implantSelectingViewModel.CustomImplantItems)
                            {
                                if (imp.ManufacturerName == manufac && imp.TypeName == type)
                                {
                                    _implantSelectingViewModel.SelectedCustomImplant = imp;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        _objectConfigurationViewModel.ObjectBrush = annotation.ObjectBrush;
                        _objectConfigurationViewModel.ObjectThickness = annotation.ObjectThickness;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// FMX Refreshed 이벤트 처리기 입니다.
        /// </summary>
        /// <param name="isEmpty">비어 있는 여부</param>
        protected void FMXView_Refreshed(bool isEmpty)
        {
            try
            {
                _viewToolbarViewModel.IsEmptyFMXView = isEmpty;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Calibration 모드 변경 이벤트 처리기 입니다. 
        /// </summary>
        protected void CalibrationModeChanged()
        {
            try
            {
                // Passes the current mouse action back through the toolbar button handler.
                // Calibration mode is then set from whether that action is Calibration.
                this.ImageToolbarViewModelButtonEvent(_currentViewContainer.MouseAction.MouseActionType);
                _viewToolbarViewModel.IsCalibrationMode = _currentViewContainer.MouseAction.MouseActionType == Ray.Aproject.ImageViewModule.ViewModels.MouseAction.MouseActionType.Calibration;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Calibration 완료 이벤트 처리기 입니다. 
        /// </summary>
        protected void CalibrationComplete()
        {
            try
            {
                if (_currentViewContainer != null && _mainWindow != null)
                {
                    // Measurement is reinitialized only when a view container and main window
                    // exist. The toolbar reset below runs in every case.
                    _currentViewContainer.InitializeMeasure(false);
                }

                this.ImageToolbar_InitializeProcess();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Implant 선택 변경 이벤트 처리기 입니다.
        /// </summary>
        /// <param name="beforeImplant">이전에 선택된 Implant Object</param>
        /// <param name="newImplant">새로 선택된 Implant Object</param>
        protected void ImplantSelectingViewModel_ImplantSelectionChanged(ImplantObject beforeImplant, ImplantObject newImplant)
        {
            try
            {
                if (_currentViewContainer != null && _mainWindow != null)
                {
                    // Only the new implant is used; beforeImplant is not read.
                    _currentViewContainer.SelectedImplant = newImplant;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// ThumbNailViewModel과 FMXViewModel의 메세지를 출력합니다.
        /// </summary>
        /// <param name="message">나타낼 메세지</param>
        protected void ShowMessage(string message)
        {
            try
            {
                // Setting Description shows the message; nothing else is done with it.
                this.Description = message;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Color Mapping Data를 설정 파일에서 읽어들입니다.
        /// </summary>
        /// <returns>ColorMapping BitmapPalette</returns>
        protected BitmapPalette ColorMapping()
        {
            BitmapPalette colorMapping = null;

            try
            {
                // Loads ConfigPath\ColorMappingTable.xml and uses the first Table element whose
                // Name attribute equals the configured ColorMappingName. Each child's Value
                // attribute becomes one palette color through ColorConverter, such as "#FF0000" or
                // "Red". Null is returned when the file is missing, when no table matches, or when
                // an error is logged. A Table without a Name attribute also throws here and leads
                // to null.
                string filepath = Path.Combine(CommonConfig.Handle.ConfigPath, "ColorMappingTable.xml");

                if (File.Exists(filepath))
                {
                    XElement element = XElement.Load(filepath);

                    foreach (XElement item in element.Elements())
                    {
                        if (item.Name.ToString().CompareTo("Table") == 0)
                        {
                            if (item.Attribute("Name").Value.CompareTo(CommonConfig.Handle.ColorMappingName) == 0)
                            {
                                LogWriter.WriteLog(LogWriter.LOG_TYPE.TRACE, string.Format("선택된 Color Mapping Data가 존재합니다."));
                                System.Collections.Generic.IList<System.Windows.Media.Color> colors = new System.Collections.Generic.List<System.Windows.Media.Color>();

                                foreach (XElement item2 in item.Elements())
                                {
                                    colors.Add((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(item2.Attribute("Value").Value));
                                }

                                colorMapping = new BitmapPalette(colors);
                                break;
                            }
                        }
                        else if (colorMapping == null)
                        {
                            LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNNING, string.Format("선택된 Color Mapping Data가 없습니다."));
                        }
                    }
                }
                else
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNNING, string.Format("Color Mapping Data File이 없습니다."));

                }
                return colorMapping;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return null;
            }
            finally
            {
                // The return value has already been taken when the finally runs, so nulling the
                // local does not change what the caller receives.
                colorMapping = null;
            }
        }
        #endregion

        #region ClickPopupButton
        /// <summary>
        /// Moves the object configuration panel's left margin to 42 when value is true and to 1
        /// when it is false. The top margin is always 580.
        /// </summary>
        public void ClickPopupButton(bool value)
        {
            try
            {
                int pop_x = 0;
                int pop_y = 580;

                if (value == false)
                {
                    pop_x = 1;
                }
                else
                {
                    pop_x = 42;
                }

                _mainWindow.ObjectConfigurationView.Margin = new Thickness(pop_x, pop_y, 0, 0);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion
    }
}
