/*
 * Code-behind for the configuration panel. Each event handler forwards straight to the
 * ConfigurationViewModel in DataContext, and the only state kept here is the password box, exposed
 * through Password.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ray.Aproject.SmartDent.ViewModels;

namespace Ray.Aproject.SmartDent.Views
{
    /// <summary>
    /// Interaction logic for ConfigView.xaml
    /// </summary>
    public partial class ConfigView : UserControl
    {
        public ConfigView()
        {
            InitializeComponent();
        }

        public String Password
        {
            // The server check reads this from its worker thread, so the read is passed to the
            // view's own thread.
            get { return Dispatcher.CheckAccess() ? _password.Password.ToString() : (string)Dispatcher.Invoke(new Func<string>(() => _password.Password)); }
            // The setter is not dispatched, so it must be called on the view's own thread.
            set { _password.Password = value; }
        }

        #region View joins

        private ConfigurationViewModel Model
        {
            // Cast on every access: a DataContext of another type throws InvalidCastException, and
            // a null one makes each handler throw when it calls through.
            get { return (ConfigurationViewModel)DataContext; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Sender and event args pass through unchanged, so the view model receives the loaded
            // control.
            Model.OnWindowLoaded(sender, e);
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            Model.SaveConfiguration(sender, e);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Model.CancelConfiguration(sender, e);
        }

        private void OnChangeLogo(object sender, RoutedEventArgs e)
        {
            Model.ChangeLogo();
        }

        /// <summary>
        /// The SQLite path, backup and restore handlers pass no arguments; all their work happens
        /// in the view model.
        /// </summary>
        private void OnChangeSQLitePath(object sender, RoutedEventArgs e)
        {
            Model.ChangeSQLiteDBPath();
        }

        private void OnBackup(object sender, RoutedEventArgs e)
        {
            Model.BackupSQLiteDB();
        }

        private void OnRestore(object sender, RoutedEventArgs e)
        {
            Model.RestoreSQLiteDB();
        }

        /// <summary>
        /// Adding, editing and deleting print targets is handled entirely by the view model.
        /// </summary>
        private void OnAddPrintSCP(object sender, RoutedEventArgs e)
        {
            Model.AddPrintSCP();
        }

        private void OnEditPrintSCP(object sender, RoutedEventArgs e)
        {
            Model.EditPrintSCP();
        }

        private void OnDeletePrintSCP(object sender, RoutedEventArgs e)
        {
            Model.DeletePrintSCP();
        }

        /// <summary>
        /// The three move handlers forward sender and args; the moving between the two collections
        /// happens in the view model.
        /// </summary>
        private void OnMoveToSelected(object sender, RoutedEventArgs e)
        {
            Model.Move_TotalToSelectCollection(sender, e);
        }

        private void OnMoveToTotal(object sender, RoutedEventArgs e)
        {
            Model.Move_SelectToTotalCollection(sender, e);
        }

        private void OnMoveAllToTotal(object sender, RoutedEventArgs e)
        {
            Model.Move_AllSelectToTotalCollection(sender, e);
        }

        private void OnCaptureKey(object sender, KeyEventArgs e)
        {
            // The key event is passed on so the view model can read which key was pressed.
            Model.SetCustomCaptureKey(sender, e);
        }

        private void OnChangeCredential(object sender, RoutedEventArgs e)
        {
            Model.ChangeNetworkCredential();
        }

        private void OnCancelCredential(object sender, RoutedEventArgs e)
        {
            Model.CancelChangeNetworkCredential();
        }

        private void OnServerVerify(object sender, RoutedEventArgs e)
        {
            Model.ServerVerifyMethod();
        }

        #endregion
    }
}
