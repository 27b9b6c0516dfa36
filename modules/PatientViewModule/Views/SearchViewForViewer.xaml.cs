/*
 * Code-behind for the patient search screen. Each handler reads the view model from DataContext at
 * the moment it runs and calls one of its methods, and any exception is logged and not rethrown.
 * The search runs on a background thread inside the view model, so the search handlers return at
 * once. Delete is the only handler that asks the user before calling the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ray.Aproject.LogModule;
using Ray.Aproject.ResourceModule;
using Ray.Aproject.UtilityModule;
using Ray.Aproject.PatientViewModule.ViewModels;

namespace Ray.Aproject.PatientViewModule.Views
{
    /// <summary>
    /// The patient search screen. Its XAML creates the PatientViewModel; every handler here only
    /// forwards to it.
    /// </summary>
    public partial class SearchViewForViewer : UserControl
    {
        #region Constructor

        public SearchViewForViewer()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The 'as' cast yields null when DataContext is unset or holds another type, which is why
        /// every handler tests for null and then does nothing.
        /// </summary>
        private PatientViewModel ViewModel
        {
            get { return DataContext as PatientViewModel; }
        }

        #endregion

        #region Event Handlers

        private void OnSearchKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // A search that is still running turns IsSearchable false, so Enter does nothing
                // until it ends; SearchMethod would also ignore the call.
                if (e.Key == Key.Enter && ViewModel != null && ViewModel.IsSearchable)
                {
                    // The text box pushes its text on every change, so the search sees what was typed.
                    ViewModel.SearchMethod();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// There is no IsSearchable check here, because SearchMethod returns at once while a search
        /// runs.
        /// </summary>
        private void OnSearchClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.SearchMethod();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// The date range is emptied too, so a default current-month range from the constructor is
        /// not restored.
        /// </summary>
        private void OnClearClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.ClearMethod();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// When no row is selected, OpenPatientMethod raises nothing, so a double-click on an empty
        /// area has no effect.
        /// </summary>
        private void OnResultDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.OpenPatientMethod();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.OpenPatientMethod();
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
                if (ViewModel != null)
                {
                    ViewModel.ExportPatientMethod();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checking for a selection first keeps the confirmation box from appearing when
                // there is nothing to delete.
                if (ViewModel != null && ViewModel.IsPatientSelected)
                {
                    // Only Yes deletes. DeletePatientMethod's result is not used, so a failed
                    // delete shows no message and leaves the patient in the results.
                    if (MessageBoxResult.Yes == UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("MSG_Delete_Patient_Confirm"), StringResource.Handle.FindResource("Common_Confirm"), MessageBoxButton.YesNo))
                    {
                        ViewModel.DeletePatientMethod();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// BeginModifyMethod copies the selected patient into the Edit fields. Choosing another row
        /// later sets IsModifying false and closes them.
        /// </summary>
        private void OnModifyClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.BeginModifyMethod();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// The result is ignored. On an empty ID or a failed save, IsModifying stays true and the
        /// edit fields stay open for another try.
        /// </summary>
        private void OnSaveModifyClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.ModifyPatientMethod();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Cancel only hides the edit fields and leaves the patient unchanged. The Edit values
        /// remain until the next BeginModifyMethod overwrites them.
        /// </summary>
        private void OnCancelModifyClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.IsModifying = false;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// The FMX event gets a null series ID and true as its last argument.
        /// </summary>
        private void OnAcquisitionFMXClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.AcquisitionFMXMethod();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// The camera event gets the selected patient and a null series ID.
        /// </summary>
        private void OnAcquisitionCameraClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.AcquisitionCameraMethod();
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
