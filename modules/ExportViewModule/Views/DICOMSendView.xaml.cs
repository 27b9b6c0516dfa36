/*
 * Lets the user start a DICOM send through the DICOMSendViewModel held in DataContext and reports
 * the result. The completion handler follows the current model. The result message is shown on the
 * window's thread, and the window closes only after a successful send.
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
    /// The DICOM send dialog; its DICOMSendViewModel is set by the caller.
    /// </summary>
    public partial class DICOMSendView : WindowBase
    {
        public DICOMSendView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps a single subscription on the current model: the old model loses the handler before
        /// the new one gets it.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                DICOMSendViewModel oldModel = e.OldValue as DICOMSendViewModel;
                if (oldModel != null)
                {
                    oldModel.SendCompletedEvent -= new DicomJobCompletedEventHandler(SendCompleted);
                }
                DICOMSendViewModel newModel = e.NewValue as DICOMSendViewModel;
                if (newModel != null)
                {
                    newModel.SendCompletedEvent += new DicomJobCompletedEventHandler(SendCompleted);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnSendClick(object sender, RoutedEventArgs e)
        {
            try
            {
                DICOMSendViewModel model = this.DataContext as DICOMSendViewModel;
                if (model != null)
                {
                    // No destination is checked here; StartSend is called whenever a model is set,
                    // and the result comes back through SendCompletedEvent.
                    model.StartSend();
                }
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

        private void SendCompleted(bool isSuccess, string errorMessage)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    string message = StringResource.Handle.FindResource(isSuccess ? "MSG_Send_Completed" : "MSG_Send_Failed");
                    // The error text is appended only on failure, and only when there is any.
                    if (!isSuccess && !string.IsNullOrEmpty(errorMessage))
                    {
                        message += Environment.NewLine + errorMessage;
                    }
                    UtilMessageBox.EmergencyShowDialog(message, StringResource.Handle.FindResource("Common_Information"), MessageBoxButton.OK, null);
                    // On failure the dialog stays open for another try.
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
