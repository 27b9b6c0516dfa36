/*
 * Lets the user start a DICOM print through the DICOMPrintViewModel held in DataContext, then
 * reports how the job ended. The window keeps its completion handler on whichever model is current
 * and checks that a printer is chosen before starting. When the completion event arrives it shows
 * the result, and it closes itself only if the print succeeded.
 */
using System;
using System.Windows;

using Ray.Aproject.ExportViewModule.ViewModels;
using Ray.Aproject.LogModule;
using Ray.Aproject.ResourceModule;
using Ray.Aproject.UtilityModule;

namespace Ray.Aproject.ExportViewModule.Views
{
    /// <summary>
    /// The DICOM print dialog; its DICOMPrintViewModel is set by the caller.
    /// </summary>
    public partial class DICOMPrintView : WindowBase
    {
        public DICOMPrintView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the completion handler from the replaced model to the new one, so an old model no
        /// longer calls back into this window. Removing works with a fresh delegate because
        /// delegates with the same target and method compare equal.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                DICOMPrintViewModel oldModel = e.OldValue as DICOMPrintViewModel;
                if (oldModel != null)
                {
                    oldModel.PrintCompletedEvent -= new DicomJobCompletedEventHandler(PrintCompleted);
                }
                DICOMPrintViewModel newModel = e.NewValue as DICOMPrintViewModel;
                if (newModel != null)
                {
                    newModel.PrintCompletedEvent += new DicomJobCompletedEventHandler(PrintCompleted);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnPrintClick(object sender, RoutedEventArgs e)
        {
            try
            {
                DICOMPrintViewModel model = this.DataContext as DICOMPrintViewModel;
                if (model == null)
                {
                    return;
                }
                // Without a chosen printer nothing starts; a warning is shown and the dialog stays
                // open.
                if (model.SelectedPrinter == null)
                {
                    UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("MSG_Print_No_Printer"), StringResource.Handle.FindResource("Common_Warning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // The outcome arrives later through PrintCompletedEvent, which PrintCompleted
                // handles.
                model.StartPrint();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PrintCompleted(bool isSuccess, string errorMessage)
        {
            try
            {
                // Queued to the window's dispatcher so the message box and Close run on the
                // window's thread, whichever thread raises the event.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    string message = StringResource.Handle.FindResource(isSuccess ? "MSG_Print_Completed" : "MSG_Print_Failed");
                    if (!isSuccess && !string.IsNullOrEmpty(errorMessage))
                    {
                        message += Environment.NewLine + errorMessage;
                    }
                    UtilMessageBox.EmergencyShowDialog(message, StringResource.Handle.FindResource("Common_Information"), MessageBoxButton.OK, null);
                    // After a failure the window stays open so the print can be tried again.
                    if (isSuccess)
                    {
                        Close();
                    }
                }));
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
    }
}
