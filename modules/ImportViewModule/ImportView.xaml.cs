/*
 * Hosts the import screen, whose DataContext is expected to be an ImportViewModel; disposing the
 * view disposes that model.
 */
using System;
using System.Windows.Controls;

using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImportViewModule
{
    /// <summary>
    /// The import screen. Its XAML creates the ImportViewModel.
    /// </summary>
    public partial class ImportView : UserControl, IDisposable
    {
        #region Constructor
        public ImportView()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Method
        public ImportViewModel GetDataContext()
        {
            return this.DataContext as ImportViewModel;
        }

        public void Dispose()
        {
            try
            {
                // The as-cast yields null when DataContext is unset or of another type, and then
                // nothing is disposed; any exception is logged, not thrown.
                ImportViewModel model = GetDataContext();
                if (model != null)
                {
                    model.Dispose();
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
