/*
 * Launches an external acquisition program for a patient and folds its results back into the
 * application. CallRIO either registers a temporary worklist entry to start a new acquisition or
 * passes an existing series to edit. Before the launch it stops the configured acquisition process
 * and saves settings on the UI thread. After the launch it reloads the acquisition's IO
 * configuration. A successful new acquisition then gets its FMX mode and a study, while a failed
 * launch has its worklist entry removed. RejectSeries forwards a series rejection to both the
 * multi view and the FMX view.
 */
using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule;
using Ray.Aproject.ExportViewModule;
using Ray.Aproject.ExportViewModule.ExportManagers;
using Ray.Aproject.ExportViewModule.ViewModels;
using Ray.Aproject.ExportViewModule.Views;
using Ray.Aproject.DataStructureModule;
using Ray.Aproject.ImageViewModule.ViewModels;
using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
using Ray.Aproject.ImportViewModule;
using Ray.Aproject.ImportViewModule.ViewModels;
using Ray.Aproject.ImportViewModule.Views;
using Ray.Aproject.LogModule;
using Ray.Aproject.PatientViewModule.ViewModels;
using Ray.Aproject.SmartDent.ViewModels;
using Ray.Aproject.SmartDent.Views;
using Ray.Aproject.UtilityModule;
using Ray.Aproject.WebServiceAdaptorModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Ray.Aproject.SmartDent
{
    internal partial class MainWindowModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Runs the whole launch sequence; the UI-thread work (saving settings, refocusing, closing
        /// the wait dialog) goes through the window's dispatcher with Invoke, which waits until it
        /// has finished. A null seriesID means a new acquisition, and any other value means editing
        /// that series.
        /// </summary>
        private void CallRIO(string excutePath, PatientThumbnailViewModel viewmodel, long? seriesID = null)
        {
            try
            {
                SearchPatientPotrait(viewmodel.TargetPatient.PatientIndex, viewmodel.TargetPatient.PatientID, viewmodel.TargetPatient.PatientSex);
                // Stops any process with the configured acquisition process name before a new one
                // is started.
                ConsoleCaller.ConsoleProgramKill(CommonConfig.Handle.ICAcquisitionProcessName);

                _mainWindow.Dispatcher.Invoke((Action)(() => { CustomConfig.Handle.Save(); }));

                long mwlIndex = -1;
                string arguments = string.Empty;
                if (seriesID == null)
                {
                    MWLInformation mwlInfo = AdaptorDataFactory.CreateMWLInformation(-1, viewmodel.TargetPatient.PatientIndex, "RequestPhysician", "RequestProcedureID", "ScheduledProcedureID");
                    mwlInfo.ModalityCode = ModalityType.RIO;
                    mwlInfo.ScheduledProcedureStartDate = DateTime.Now;
                    mwlInfo.ScheduledStationAETitle = CommonConfig.Handle.LocalAETitle;

                    mwlInfo.StudyInstanceUID = " ";
                    mwlInfo.PatientIndex = viewmodel.TargetPatient.PatientIndex;
                    // Makes up to four attempts with 100 ms pauses: count runs 0, 1, 2, 3, and the
                    // check after the fourth failed attempt sees 3 > 2 and stops.
                    int count = 0;
                    while (true)
                    {
                        if (DataConnector.Handle.AddTempMWL(mwlInfo, out mwlIndex) && mwlIndex != -1)
                            break;
                        if (count > 2) break;
                        count++;
                        Thread.Sleep(100);
                    }

                    // Without a worklist index there is nothing to pass to the program, so the
                    // method stops here; the finally block still closes the wait dialog.
                    if (mwlIndex == -1)
                    {
                        LogWriter.WriteLog(LogWriter.LOG_TYPE.ERROR, string.Format("Failed to AddTempMWL."));
                        return;
                    }
                    // Paths are quoted so that a space in them does not split the argument; the
                    // program folder loses its trailing separator, which would escape the quote.
                    arguments = string.Format("{0} \"{1}\" \"{2}\" SMARTDent {3}", mwlIndex.ToString(), CommonConfig.Handle.ConfigPath, Utility.CurrentPatientPotrait, (int)DataConnector.CurrentServiceType);
                }
                else
                    arguments = string.Format("EditFMXImage {0} \"{1}\" \"{2}\" \"{3}\" {4}", seriesID, CommonConfig.Handle.ConfigPath, Utility.CurrentPatientPotrait, CommonConfig.Handle.AppPath.TrimEnd(System.IO.Path.DirectorySeparatorChar), (int)DataConnector.CurrentServiceType);

                LogWriter.WriteLog(LogWriter.LOG_TYPE.DEBUG, string.Format("{0} {1}", excutePath, arguments));

                int processID = ConsoleCaller.ConsoleProgramCall(excutePath, arguments, ProcessWindowStyle.Hidden, true);

                // Runs after ConsoleProgramCall has returned, so the window regains focus once the
                // launch step is over.
                _mainWindow.Dispatcher.Invoke((Action)(() => { AfterConsoleCaller(seriesID); }));

                // The IO configuration is read from the "sys" folder under the acquisition path,
                // and a missing file is only logged.
                string configFilePath = System.IO.Path.Combine(CommonConfig.Handle.IOAcquisitionPath, "sys", RayIOConfig.Handle.ConfigFileName);
                if (!File.Exists(configFilePath))
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.DEBUG, string.Format("Cannot found file - {0}", configFilePath));
                }
                else
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.DEBUG, string.Format("Success to load IOConfig"));
                    RayIOConfig.Handle.Load(configFilePath);
                    CommonConfig.Handle.Save();
                }

                // A process id of -1 means the launch failed; mwlIndex is then passed for deletion
                // so that a failed new acquisition does not leave its temporary worklist entry
                // behind.
                if (processID > -1)
                {
                    if (seriesID == null)
                    {
                        // This comes after the IO configuration reload above, so the recent FMX
                        // mode is the value the acquisition program left in its file.
                        ChangeFMXMode(RayIOConfig.Handle.ICAcquisitionRecentFMXMode);
                        AddNewStudy(viewmodel.TargetPatient.PatientIndex, processID);
                    }
                }
                else
                {
                    DataConnector.Handle.DeleteTempMWL(mwlIndex);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                // Runs on every path, including the early return and caught exceptions, so the
                // wait dialog never stays open.
                _mainWindow.Dispatcher.Invoke((Action)(() => { CloseWaitDialog(); }));
            }
        }

        private void AfterConsoleCaller(long? seriesID)
        {
            _mainWindow.Focus();
            // The patient list is refreshed only after editing an existing series.
            if (seriesID != null)
                RefreshPatients();
        }

        private void RejectSeries(DicomThumbnailItemViewModel viewmodel)
        {
            try
            {
                // If the multi view throws, the FMX view is skipped; the exception is logged and
                // not rethrown.
                _multiViewModel.Reject(viewmodel.TargetSeries);
                _fmxViewModel.Reject(viewmodel.TargetSeries);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
    }
}
