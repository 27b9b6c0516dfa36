/*
 * Gives the DICOM import panel its click handlers, each of which does nothing when DataContext is
 * not a DicomImportViewModel. It shows a message box whenever the model raises
 * ImportFinishedEvent, and that subscription follows DataContext, moving from the old model to the
 * new one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Ray.Aproject.ImportViewModule.ViewModels;
using Ray.Aproject.LogModule;
using Ray.Aproject.ResourceModule;
using Ray.Aproject.UtilityModule;
using Ray.Aproject.UtilityModule.ViewModels;
using Ray.Aproject.UtilityModule.Views;

namespace Ray.Aproject.ImportViewModule.Views
{
    /// <summary>
    /// The DICOM import part of the import screen; the handlers forward to its DicomImportViewModel.
    /// </summary>
    public partial class DicomImportView : UserControl
    {
        #region Constructor
        public DicomImportView()
        {
            InitializeComponent();
        }
        #endregion

        #region Property
        private DicomImportViewModel ViewModel
        {
            get { return this.DataContext as DicomImportViewModel; }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Removing from the old model before adding to the new one keeps this view subscribed to
        /// one model only, so a replaced model shows no messages here.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                DicomImportViewModel oldModel = e.OldValue as DicomImportViewModel;
                if (oldModel != null)
                {
                    oldModel.ImportFinishedEvent -= new ImportFinishedEventHandler(ImportFinished);
                }
                DicomImportViewModel newModel = e.NewValue as DicomImportViewModel;
                if (newModel != null)
                {
                    newModel.ImportFinishedEvent += new ImportFinishedEventHandler(ImportFinished);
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

                // The drive dialog starts at the current folder and is owned by this view's
                // window, so it stays in front of that window while modal.
                ShowDriveView view = new ShowDriveView();
                ShowDriveViewModel model = new ShowDriveViewModel();
                model.LocalPath = ViewModel.ImportFolder;
                view.DataContext = model;
                view.Owner = Window.GetWindow(this);

                // ShowDialog returns a nullable bool. Only true, an accepted dialog, takes the
                // chosen path and starts a search; cancel or close leaves the folder unchanged.
                if (view.ShowDialog() == true)
                {
                    ViewModel.ImportFolder = model.LocalPath;
                    ViewModel.StartSearch();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnSearchClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    // StartSearch returns at once, and does nothing while a search or import is
                    // already running.
                    ViewModel.StartSearch();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnImportClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.StartImport();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void ImportFinished(bool isSuccess, string errorMessage)
        {
            try
            {
                // ImportFinishedEvent is raised on the job thread when the job came from
                // StartSearch or StartImport, so the message box is shown through the Dispatcher
                // on this view's UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    string message = StringResource.Handle.FindResource(isSuccess ? "MSG_Import_Completed" : "MSG_Import_Failed");
                    // The error detail goes on its own line only for a failure that has a message;
                    // a success shows just the completed text.
                    if (!isSuccess && !string.IsNullOrEmpty(errorMessage))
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
