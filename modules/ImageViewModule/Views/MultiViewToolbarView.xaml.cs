using System.Windows;
using System.Windows.Controls;
using Ray.Aproject.ImageViewModule.ViewModels;

namespace Ray.Aproject.ImageViewModule.Views
{
    /// <summary>
    /// A view toolbar; clicks go to the ViewToolbarViewModel in the DataContext (the main window
    /// gives both toolbars the same one).
    /// </summary>
    public partial class MultiViewToolbarView : UserControl
    {
        public MultiViewToolbarView()
        {
            InitializeComponent();
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            ViewToolbarViewModel viewModel = DataContext as ViewToolbarViewModel;
            if (viewModel != null)
            {
                viewModel.ButtonClick((string)((FrameworkElement)sender).Tag);
            }
        }
    }
}
