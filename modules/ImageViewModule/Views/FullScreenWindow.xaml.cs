/*
 * Code-behind for the full-screen window that forwards its buttons and the Escape key to the
 * FullScreenViewModel found in its DataContext. When the DataContext arrives, the view model's
 * image toolbar model is handed this window's toolbar view, and the favourite-tool setting is
 * applied to that view. Closing is routed through the view model: a close the model has not
 * started is cancelled and replayed as CloseClick, so closing from the keyboard takes the same
 * path as the buttons.
 */
namespace Ray.Aproject.ImageViewModule.Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using Ray.Aproject.ConfigModule;
    using Ray.Aproject.ImageViewModule.ViewModels.FullScreenViewModel;
    using Ray.Aproject.LogModule;

    /// <summary>
    /// Full-screen (and compare) window. Its DataContext is a FullScreenViewModel or
    /// CompareViewModel; the buttons forward to it.
    /// </summary>
    public partial class FullScreenWindow : Window
    {
        public FullScreenWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null whenever the DataContext is not a FullScreenViewModel or a type derived from it;
        /// each handler below then does nothing.
        /// </summary>
        protected FullScreenViewModel ViewModel
        {
            get { return DataContext as FullScreenViewModel; }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The handed-over image toolbar works with the toolbar view shown here, which
                // shows the same tools as the main window's.
                if (ViewModel != null && ViewModel.ImageToolbarViewModel != null)
                {
                    ViewModel.ImageToolbarViewModel.ImageToolbarView = _imageToolbarView;
                    _imageToolbarView.IsUseFavoriteTool = CommonConfig.Handle.IsUseFavorite;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // A close from the keyboard (Alt+F4) goes through the view model, whose owner
                // closes the window.
                if (ViewModel != null && !ViewModel.IsClosing)
                {
                    // A close the view model did not start (its IsClosing is false) is cancelled
                    // here and replayed as CloseClick after this event has returned. The model is
                    // copied to a local so the deferred call reaches the model present now, even
                    // if the DataContext changes before it runs.
                    e.Cancel = true;
                    FullScreenViewModel viewModel = ViewModel;
                    Dispatcher.BeginInvoke(new Action(() => viewModel.CloseClick()));
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the same way as the close button.
            if (e.Key == Key.Escape && ViewModel != null)
            {
                ViewModel.CloseClick();
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.CloseClick();
            }
        }

        private void OnOlderSeriesClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.OlderSeriesClick();
            }
        }

        private void OnNewerSeriesClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.NewerSeriesClick();
            }
        }

        private void OnCalibrationClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.CalibrationClick();
            }
        }

        private void OnPrintClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.PrintClick();
            }
        }
    }
}
