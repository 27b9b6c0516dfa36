/*
 * Code-behind for the CD export screen. The buttons forward to the CDExportViewModel that the XAML
 * sets as DataContext, and the view model's completion event becomes a message box. The view model
 * is read from DataContext each time a handler runs, but the completion handler is attached only
 * once, in the constructor. Export asks for a folder first when a folder export has none chosen.
 * Every handler logs its exceptions so that none reaches the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ExportViewModule.ExportManagers;
using Ray.Aproject.ExportViewModule.ViewModels;
using Ray.Aproject.LogModule;
using Ray.Aproject.ResourceModule;
using Ray.Aproject.UtilityModule;
using Ray.Aproject.UtilityModule.ViewModels;
using Ray.Aproject.UtilityModule.Views;

namespace Ray.Aproject.ExportViewModule
{
    /// <summary>
    /// The CD export screen. Its XAML creates the CDExportViewModel; the handlers forward to it and
    /// show how an export ended.
    /// </summary>
    public partial class ExportViewViewer : UserControl
    {
        #region Constructor
        public ExportViewViewer()
        {
            InitializeComponent();

            // Only a DataContext that InitializeComponent has already set gets subscribed here.
            CDExportViewModel model = this.DataContext as CDExportViewModel;
            if (model != null)
            {
                model.ExportCompletedEvent += new ExportCompletedEventHandler(ExportCompleted);
            }
        }
        #endregion

        #region Property
        private CDExportViewModel ViewModel
        {
            get { return this.DataContext as CDExportViewModel; }
        }
        #endregion

        #region Event Handlers
        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each remove button sits inside a listed item, so its DataContext is the Series
                // it stands for.
                Series series = ((FrameworkElement)sender).DataContext as Series;
                if (ViewModel != null && series != null)
                {
                    ViewModel.RemoveSeries(series);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnRemoveAllClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.RemoveAll();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel == null)
                {
                    return;
                }

                ShowDriveView view = new ShowDriveView();
                ShowDriveViewModel model = new ShowDriveViewModel();
                // The dialog opens at the current path, and the path changes only when the dialog
                // returns true, so cancelling keeps the old one.
                model.LocalPath = ViewModel.ExportPath;
                view.DataContext = model;
                view.Owner = Window.GetWindow(this);

                if (view.ShowDialog() == true)
                {
                    ViewModel.ExportPath = model.LocalPath;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnExportClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel == null)
                {
                    return;
                }

                // A CD export does not use ExportPath, so only a folder export needs a path; if
                // the user closes the browse dialog without choosing one, nothing starts.
                if (!ViewModel.IsCD && string.IsNullOrWhiteSpace(ViewModel.ExportPath))
                {
                    OnBrowseClick(sender, e);
                    if (string.IsNullOrWhiteSpace(ViewModel.ExportPath))
                    {
                        return;
                    }
                }

                ViewModel.StartExport();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.CancelMethod();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void ExportCompleted(ExportResult result, string errorMessage)
        {
            try
            {
                // The view model raises this event from its export worker thread, so the message
                // box is queued onto this control's dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Completed and Cancelled have their own messages, and any other result shows
                    // the failure message. When there is error text, it is added on a new line.
                    string key = result == ExportResult.Completed ? "MSG_Export_Completed" : (result == ExportResult.Cancelled ? "MSG_Export_Cancelled" : "MSG_Export_Failed");
                    string message = StringResource.Handle.FindResource(key);
                    if (result == ExportResult.Failed && !string.IsNullOrEmpty(errorMessage))
                    {
                        message += Environment.NewLine + errorMessage;
                    }
                    UtilMessageBox.EmergencyShowDialog(message, StringResource.Handle.FindResource("Common_Information"), MessageBoxButton.OK, null);
                }));
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion
    }
}
