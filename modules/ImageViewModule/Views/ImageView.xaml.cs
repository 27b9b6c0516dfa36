/*
 * Code-behind that shows a BaseImageViewModel. It keeps the model it is subscribed to in
 * _viewModel, redraws the overlay canvas whenever that model raises OverlaysChanged, and reports
 * its own size through SetViewSize. It passes left-button presses, moves and releases, and right
 * clicks, to the model. Each mouse call carries two points: one relative to the overlay canvas and
 * one relative to this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ray.Aproject.ImageViewModule.ViewModels;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImageViewModule.Views
{
    /// <summary>
    /// Shows one BaseImageViewModel (its DataContext): the image, the overlays drawn on a canvas
    /// over it, and passes the mouse to the view model in image and view pixels.
    /// </summary>
    public partial class ImageView : UserControl
    {
        /// <summary>
        /// The model whose OverlaysChanged is subscribed, kept so the handler can be removed from
        /// exactly that model when the DataContext changes.
        /// </summary>
        private BaseImageViewModel _viewModel;

        public ImageView()
        {
            InitializeComponent();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (_viewModel != null)
                {
                    _viewModel.OverlaysChanged -= OnOverlaysChanged;
                }
                _viewModel = DataContext as BaseImageViewModel;
                if (_viewModel != null)
                {
                    _viewModel.OverlaysChanged += OnOverlaysChanged;
                    // Before the first layout ActualWidth is 0; the size is then passed later by
                    // OnSizeChanged.
                    if (ActualWidth > 0)
                    {
                        _viewModel.SetViewSize(ActualWidth, ActualHeight);
                    }
                }
                DrawOverlays();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnOverlaysChanged(object sender, EventArgs e)
        {
            DrawOverlays();
        }

        private void DrawOverlays()
        {
            // The canvas is emptied first so each call draws the overlays afresh with the model's
            // current pixel spacing and scale.
            _overlayCanvas.Children.Clear();
            if (_viewModel == null)
            {
                return;
            }
            foreach (OverlayBase overlay in _viewModel.Overlays)
            {
                overlay.Draw(_overlayCanvas, _viewModel.PixelSpacing, _viewModel.Scale);
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.SetViewSize(ActualWidth, ActualHeight);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_viewModel != null)
            {
                // Capturing the mouse keeps move and up events coming to this control while a drag
                // leaves it. The capture is released on button up before the null check, so it is
                // dropped even without a model.
                CaptureMouse();
                _viewModel.OnMouseDown(e.GetPosition(_overlayCanvas), e.GetPosition(this), e.ClickCount);
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.OnMouseMove(e.GetPosition(_overlayCanvas), e.GetPosition(this));
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            if (_viewModel != null)
            {
                _viewModel.OnMouseUp(e.GetPosition(_overlayCanvas), e.GetPosition(this));
            }
        }

        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.OnRightClick();
            }
        }
    }
}
