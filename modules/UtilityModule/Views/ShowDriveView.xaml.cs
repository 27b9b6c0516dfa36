/*
 * Lets the user set the LocalPath of the ShowDriveViewModel in DataContext, by typing it or by
 * picking a folder in a Windows Forms browser, and accepts it on OK. Both handlers do nothing when
 * DataContext holds no such model, and they log any exception instead of letting it escape the
 * event.
 */
using System;
using System.Windows;

using Ray.Aproject.LogModule;
using Ray.Aproject.UtilityModule.ViewModels;

namespace Ray.Aproject.UtilityModule.Views
{
    /// <summary>
    /// Lets the user type or browse for a folder into its ShowDriveViewModel's LocalPath; OK
    /// closes with DialogResult true.
    /// </summary>
    public partial class ShowDriveView : WindowBase
    {
        public ShowDriveView()
        {
            InitializeComponent();
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowDriveViewModel model = this.DataContext as ShowDriveViewModel;
                if (model == null)
                {
                    return;
                }

                // The using block disposes the Windows Forms dialog even when ShowDialog throws.
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // The browser opens at the current LocalPath, and a cancelled browse leaves
                    // LocalPath as it was.
                    dialog.SelectedPath = model.LocalPath;
                    dialog.ShowNewFolderButton = true;

                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        model.LocalPath = dialog.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowDriveViewModel model = this.DataContext as ShowDriveViewModel;

                // An empty path is not a choice; the dialog stays open.
                if (model != null && !string.IsNullOrWhiteSpace(model.LocalPath))
                {
                    // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog
                    // then returns true.
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
    }
}
