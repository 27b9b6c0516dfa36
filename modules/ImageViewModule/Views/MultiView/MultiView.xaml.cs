/*
 * Code-behind for the multi view that handles drops. A DicomThumbnailItemViewModel dragged from
 * the thumbnail panel and dropped on an image view is passed to the MultiViewModel together with
 * its series and instance.
 */
using System.Windows;
using System.Windows.Controls;
using Ray.Aproject.ImageViewModule.ViewModels;
using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;

namespace Ray.Aproject.ImageViewModule.Views.MultiView
{
    /// <summary>
    /// The multi view; its XAML creates its MultiViewModel. A thumbnail dropped on a view is
    /// shown there.
    /// </summary>
    public partial class MultiView : UserControl
    {
        public MultiView()
        {
            InitializeComponent();
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            DicomThumbnailItemViewModel item = e.Data.GetData(typeof(DicomThumbnailItemViewModel)) as DicomThumbnailItemViewModel;
            ViewModels.MultiViewModel.MultiViewModel viewModel = DataContext as ViewModels.MultiViewModel.MultiViewModel;
            if (item != null && viewModel != null)
            {
                // The element dropped on carries the target view's BaseImageViewModel as its
                // DataContext; when that is not one, null is passed on.
                viewModel.DroppedImage(((FrameworkElement)sender).DataContext as BaseImageViewModel, item.TargetSeries, item.TargetInstance);
            }
        }
    }
}
