/*
 * Code-behind for the thumbnail panel that turns mouse and menu input into calls on the
 * PatientsThumbnailViewModel in its DataContext. A single press on a thumbnail selects it and arms
 * a drag, and a double press opens it. Moving far enough with the button held starts a
 * drag-and-drop of the item, which MultiView accepts. The thumbnail context menu is filtered to
 * the views the layout shows before it opens, and the model is told when the menu opens and
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;

namespace Ray.Aproject.ImageViewModule.Views.ThumbnailView
{
    /// <summary>
    /// The thumbnail panel; its XAML creates its PatientsThumbnailViewModel. Clicks, double
    /// clicks and the thumbnail menu go to it.
    /// </summary>
    public partial class PatientsThumbnailView : UserControl
    {
        /// <summary>
        /// The pressed thumbnail and the press point relative to this control; both are set by a
        /// single press and read by OnThumbnailMouseMove.
        /// </summary>
        private DicomThumbnailItemViewModel _dragItem;
        private Point _dragStart;

        public PatientsThumbnailView()
        {
            InitializeComponent();
        }

        private PatientsThumbnailViewModel ViewModel
        {
            get { return DataContext as PatientsThumbnailViewModel; }
        }

        private static DicomThumbnailItemViewModel ItemOf(object sender)
        {
            return ((FrameworkElement)sender).DataContext as DicomThumbnailItemViewModel;
        }

        private void OnThumbnailMouseDown(object sender, MouseButtonEventArgs e)
        {
            DicomThumbnailItemViewModel item = ItemOf(sender);
            if (ViewModel == null || item == null)
            {
                return;
            }
            // The second press of a double click opens the item in view 0; the first press has
            // already selected it.
            if (e.ClickCount > 1)
            {
                ViewModel.OpenThumbnail(item, 0);
            }
            else
            {
                _dragItem = item;
                _dragStart = e.GetPosition(this);
                ViewModel.ClickThumbnail(item);
            }
        }

        /// <summary>
        /// Dragging a pressed thumbnail carries it to an image view of the multi view.
        /// </summary>
        private void OnThumbnailMouseMove(object sender, MouseEventArgs e)
        {
            Vector moved = e.GetPosition(this) - _dragStart;
            // A drag starts only while the left button is held over the same item that was
            // pressed, and only after the pointer has moved past the system's minimum drag
            // distance on either axis.
            if (e.LeftButton == MouseButtonState.Pressed && _dragItem != null && _dragItem == ItemOf(sender)
                && (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                DicomThumbnailItemViewModel item = _dragItem;
                // Cleared before DoDragDrop, which returns only when the drag ends, so one press
                // starts at most one drag.
                _dragItem = null;
                DragDrop.DoDragDrop((DependencyObject)sender, item, DragDropEffects.Copy);
            }
        }

        private void OnPatientClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.SelectedPatient(((FrameworkElement)sender).DataContext as PatientThumbnailViewModel);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            PatientThumbnailViewModel patient = ((FrameworkElement)sender).DataContext as PatientThumbnailViewModel;
            if (ViewModel != null && patient != null)
            {
                ViewModel.ClosePatient(patient.TargetPatient);
            }
        }

        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            DicomThumbnailItemViewModel item = ItemOf(sender);
            if (ViewModel != null && item != null)
            {
                // The menu item's Tag must be an integer string; it is the view number passed to
                // OpenThumbnail.
                ViewModel.OpenThumbnail(item, int.Parse((string)((FrameworkElement)sender).Tag));
            }
        }

        private void OnMenuClick(object sender, RoutedEventArgs e)
        {
            DicomThumbnailItemViewModel item = ItemOf(sender);
            if (ViewModel != null && item != null)
            {
                ViewModel.MenuCommand(item, (string)((FrameworkElement)sender).Tag);
            }
        }

        /// <summary>
        /// Offers only the views the layout shows, and shows the views' numbers.
        /// </summary>
        private void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            foreach (object entry in ((ContextMenu)sender).Items)
            {
                MenuItem item = entry as MenuItem;
                int index;
                if (item != null && int.TryParse((string)item.Tag, out index))
                {
                    // Numeric tags are view numbers: with WindowCount 2, items tagged 1 and 2 are
                    // shown and one tagged 3 is collapsed. Items with other tags keep their
                    // visibility, except Reject, which follows the viewer config.
                    item.Visibility = index <= ViewModel.WindowCount ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (item != null && (string)item.Tag == "Reject")
                {
                    item.Visibility = CommonConfig.Handle.IsRejectEnableForViewer ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            ViewModel.MenuOpened(true);
        }

        private void OnMenuClosed(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.MenuOpened(false);
            }
        }
    }
}
