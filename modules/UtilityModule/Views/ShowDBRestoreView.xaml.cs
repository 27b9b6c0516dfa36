using System;
using System.Windows;

using Ray.Aproject.LogModule;
using Ray.Aproject.UtilityModule.ViewModels;

namespace Ray.Aproject.UtilityModule.Views
{
    /// <summary>
    /// Lists the backup files of its ShowDBRestoreViewModel; OK (or a double click) with a file
    /// chosen closes with DialogResult true.
    /// </summary>
    public partial class ShowDBRestoreView : WindowBase
    {
        public ShowDBRestoreView()
        {
            InitializeComponent();
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowDBRestoreViewModel model = this.DataContext as ShowDBRestoreViewModel;

                if (model != null && !string.IsNullOrEmpty(model.SelectedDbBackupFile))
                {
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
