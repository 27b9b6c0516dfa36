/*
 * Code-behind for the image tool buttons. A click passes the button's Tag to the
 * BaseImageToolbarViewModel in the DataContext, and the toggle buttons' checked state is then
 * recomputed from that model's MouseType rather than left as the click set it. The view listens to
 * PropertyChanged of whichever model is its current DataContext and moves the subscription when
 * the DataContext changes. IsUseFavoriteTool hides buttons whose tool is not in the configured
 * favourite list.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ImageViewModule.ViewModels;
using Ray.Aproject.ImageViewModule.ViewModels.MouseAction;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImageViewModule.Views
{
    /// <summary>
    /// The image tool buttons. Each button's tag names its tool (the favourite tool names where
    /// there is one); clicks go to the BaseImageToolbarViewModel in the DataContext.
    /// </summary>
    public partial class ImageToolbarView : UserControl
    {
        private bool _isUseFavoriteTool;

        public ImageToolbarView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows only the favourite tools (CommonConfig.SelectedFavoriteList); buttons without a
        /// favourite tool stay.
        /// </summary>
        public bool IsUseFavoriteTool
        {
            get { return _isUseFavoriteTool; }
            set
            {
                _isUseFavoriteTool = value;
                try
                {
                    // Only children whose Tag parses as a FavoriteType are touched. With value
                    // false all of them become visible again; with true each is visible only if
                    // its type is in SelectedFavoriteList.
                    foreach (UIElement child in _tools.Children)
                    {
                        FavoriteType type;
                        string tag = (string)((FrameworkElement)child).Tag;
                        if (Enum.TryParse(tag, out type))
                        {
                            child.Visibility = !value || CommonConfig.Handle.SelectedFavoriteList.Contains(type) ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            BaseImageToolbarViewModel viewModel = DataContext as BaseImageToolbarViewModel;
            if (viewModel != null)
            {
                viewModel.ButtonClick((string)((FrameworkElement)sender).Tag);
            }
            // A click toggles its own button; the checked one is the chosen tool's.
            ShowMouseType();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Moving the handler from the old model to the new one stops a model that is no longer
            // shown from updating these buttons.
            INotifyPropertyChanged oldModel = e.OldValue as INotifyPropertyChanged;
            if (oldModel != null)
            {
                oldModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
            INotifyPropertyChanged newModel = e.NewValue as INotifyPropertyChanged;
            if (newModel != null)
            {
                newModel.PropertyChanged += OnViewModelPropertyChanged;
            }
            ShowMouseType();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MouseType")
            {
                ShowMouseType();
            }
        }

        /// <summary>
        /// Checks the button of the chosen mouse tool.
        /// </summary>
        private void ShowMouseType()
        {
            BaseImageToolbarViewModel viewModel = DataContext as BaseImageToolbarViewModel;
            // The model's MouseType is mapped to the tool action type, whose name is compared with
            // each toggle button's Tag. With no view model, checkedTag is null and every button
            // with a non-null Tag is unchecked.
            string checkedTag = viewModel == null ? null : MouseActionFactory.ConverterMouseActionTypeToActionType(viewModel.MouseType).ToString();
            foreach (UIElement child in _tools.Children)
            {
                ToggleButton button = child as ToggleButton;
                if (button != null)
                {
                    button.IsChecked = (string)button.Tag == checkedTag;
                }
            }
        }
    }
}
