/*
 * Shows the machine model name and the software and I/O version strings, read live from
 * AdministratorConfig, by making the window its own data context for XAML bindings. Closing takes
 * two passes: the first close request is cancelled and starts the "endAnimation" storyboard, and
 * Storyboard_Completed then calls Close again, which the _isClosed flag lets through to the base
 * class. OnClose goes through CloseWindow, which clears the data context before closing and logs
 * any exception instead of throwing it.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.ComponentModel;

using Ray.Aproject.UtilityModule;
using Ray.Aproject.ResourceModule;
using Ray.Aproject.LogModule;
using Ray.Aproject.ConfigModule;

namespace Ray.Aproject.SmartDent
{
    /// <summary>
    /// AboutWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AboutWindow : WindowBase
    {
        #region DEFINE

        #endregion

        #region ATTRIBUTE

        /// <summary>
        /// Set on the first close request so that the second request, made after the end animation,
        /// really closes the window instead of restarting the animation.
        /// </summary>
        protected bool _isClosed;

        #endregion

        #region PROPERTIES

        public string ModelName
        {
            get { return AdministratorConfig.Handle.MachineModelName; }
        }

        public string SWVersion
        {
            // SWVersion returns the configured SWName, and SWMinorVersion returns the configured
            // SWVersion.
            get { return AdministratorConfig.Handle.SWName; }
        }

        public string SWMinorVersion
        {
            get { return AdministratorConfig.Handle.SWVersion; }
        }

        public string SWIOVersion
        {
            get { return AdministratorConfig.Handle.IOVersion; }
        }

        #endregion

        #region EVENT

        #endregion

        #region CONSTRUCTOR

        public AboutWindow()
        {
            _isClosed = false;

            InitializeComponent();

            // Binding the window to itself lets the XAML reach ModelName and the version
            // properties directly.
            this.DataContext = this;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (_isClosed)
            {
                base.OnClosing(e);
                return;
            }

            _isClosed = true;

            // Cancelling keeps the window open while the end animation plays.
            e.Cancel = true;

            ((Storyboard)this.LayoutRoot.Resources["endAnimation"]).Begin();
        }
        #endregion

        #region PRIVATE METHOD

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        #endregion

        #region PROTECTED METHOD
        #endregion

        #region PUBLIC METHOD

        public void CloseWindow()
        {
            try
            {
                this.DataContext = null;
                this.Close();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion
    }
}
