/*
 * Dialog for a print target whose closing waits for an exit animation. The first close request is
 * cancelled, its DialogResult is saved and the endAnimation storyboard starts. When the storyboard
 * completes, Close runs again and goes through with the saved result.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;

using Ray.Aproject.UtilityModule;

namespace Ray.Aproject.SmartDent.Views
{
    /// <summary>
    /// Interaction logic for PrintSCPInformationView.xaml
    /// </summary>
    public partial class PrintSCPInformationView : WindowBase
    {
        /// <summary>
        /// False until the first close request; after that, closing is allowed.
        /// </summary>
        private bool isclosed = false;
        private Nullable<bool> bResult = false;

        public PrintSCPInformationView()
        {
            InitializeComponent();
        }

        void ClickClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Loaded and OK forward to the dialog's view model, which keeps this window to close it.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            ((ViewModels.PrintSCPInformationViewModel)DataContext).Window_Loaded(this, e);
        }

        void ClickOK(object sender, RoutedEventArgs e)
        {
            ((ViewModels.PrintSCPInformationViewModel)DataContext).OK();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (isclosed == true)
            {
                this.DialogResult = bResult;
                base.OnClosing(e);
            }
            else
            {
                // The result set before the first close is saved, because that close is cancelled.
                if (this.DialogResult != null)
                    bResult = this.DialogResult.Value;

                isclosed = true;
                e.Cancel = true;
                Storyboard sb = (Storyboard)LayoutRoot.Resources["endAnimation"];
                sb.Begin();
            }
        }

        /// <summary>
        /// Second Close; isclosed is now true, so OnClosing lets it through.
        /// </summary>
        void Storyboard_Completed(object sender, EventArgs e)
        {
            Close();
        }
    }
}
