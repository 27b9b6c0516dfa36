/*
 * Turns the presses, moves and releases that a view passes in into changes to that view: window
 * level, panning and zooming, magnifying, picking and moving an overlay, or drawing a new one. The
 * base class keeps whether the button is down and the last point in both pixel spaces. While the
 * button is held it turns each move into a Drag call carrying the step in view pixels.
 * DrawingMouseAction keeps one unfinished overlay and the view model it was added to, adding
 * points on presses until the overlay is finished or cancelled. The factory picks the action class
 * for a MouseActionType and maps that type to an overlay type and a favourite tool.
 */
using System;
using System.Windows;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ImageViewModule.Imaging;

namespace Ray.Aproject.ImageViewModule.ViewModels.MouseAction
{
    /// <summary>
    /// What the left mouse button does on an image view. The view passes each press, move and
    /// release with the point in image pixels and in view pixels.
    /// </summary>
    public abstract class MouseActionBase
    {
        #region Fields
        /// <summary>
        /// The kind this instance was made for; DragMouseAction and DrawingMouseAction branch on
        /// it.
        /// </summary>
        protected MouseActionType _mouseActionType;
        /// <summary>
        /// Set by MouseDown and cleared by MouseUp; MouseMove only calls Drag while it is set.
        /// </summary>
        protected bool _isPressed;
        /// <summary>
        /// Previous pointer position in view pixels; the dx and dy that Drag receives are measured
        /// from it.
        /// </summary>
        protected Point _lastScreen;
        /// <summary>
        /// Previous pointer position in image pixels, used where a step must be taken in image
        /// space.
        /// </summary>
        protected Point _lastImage;
        #endregion

        protected MouseActionBase(MouseActionType mouseActionType)
        {
            _mouseActionType = mouseActionType;
        }

        public MouseActionType MouseActionType
        {
            get { return _mouseActionType; }
        }

        /// <summary>
        /// Recording both points here makes the first move after a press measure its step from the
        /// press point.
        /// </summary>
        public virtual void MouseDown(BaseImageViewModel viewModel, Point image, Point screen, int clickCount)
        {
            _isPressed = true;
            _lastScreen = screen;
            _lastImage = image;
        }

        /// <summary>
        /// Drag runs before the stored points are updated, so it sees the step from the previous
        /// event only: a move from (100,50) to (103,48) gives dx 3 and dy -2.
        /// </summary>
        public virtual void MouseMove(BaseImageViewModel viewModel, Point image, Point screen)
        {
            if (_isPressed)
            {
                Drag(viewModel, screen.X - _lastScreen.X, screen.Y - _lastScreen.Y, image);
            }
            _lastScreen = screen;
            _lastImage = image;
        }

        /// <summary>
        /// Only the pressed flag is cleared; the last points stay until the next press or move.
        /// </summary>
        public virtual void MouseUp(BaseImageViewModel viewModel, Point image, Point screen)
        {
            _isPressed = false;
        }

        /// <summary>
        /// The right button ends what is being drawn.
        /// </summary>
        public virtual void RightClick(BaseImageViewModel viewModel)
        {
        }

        /// <summary>
        /// Does nothing here, so a drag has no effect unless a subclass overrides this.
        /// </summary>
        protected virtual void Drag(BaseImageViewModel viewModel, double dx, double dy, Point image)
        {
        }
    }

    /// <summary>
    /// Window level (dragging right widens the window, down raises its centre), panning and
    /// zooming (dragging up zooms in).
    /// </summary>
    public class DragMouseAction : MouseActionBase
    {
        public DragMouseAction(MouseActionType mouseActionType) : base(mouseActionType) { }

        /// <summary>
        /// Any type other than Panning and Zooming, including WindowLevel, falls to the default and
        /// adjusts the window.
        /// </summary>
        protected override void Drag(BaseImageViewModel viewModel, double dx, double dy, Point image)
        {
            switch (_mouseActionType)
            {
                case MouseActionType.Panning: viewModel.Pan(dx, dy); break;
                // The factor is 1.01 to the power -dy: dragging up 10 view pixels gives dy -10 and
                // a factor of about 1.105, while dragging down 10 gives about 0.905.
                case MouseActionType.Zooming: viewModel.ZoomBy(Math.Pow(1.01, -dy)); break;
                default: viewModel.AdjustWindow(dx, dy); break;
            }
        }
    }

    /// <summary>
    /// While the button is held the image is shown twice as large around the pressed point.
    /// </summary>
    public class MagnifyMouseAction : MouseActionBase
    {
        public MagnifyMouseAction() : base(MouseActionType.Magnify) { }

        /// <summary>
        /// The base call comes first so _isPressed is set, which MouseUp checks before it ends
        /// magnification.
        /// </summary>
        public override void MouseDown(BaseImageViewModel viewModel, Point image, Point screen, int clickCount)
        {
            base.MouseDown(viewModel, image, screen, clickCount);
            viewModel.Magnify(image, screen);
        }

        /// <summary>
        /// EndMagnify is called only after a press this action saw, and the base then clears the
        /// flag.
        /// </summary>
        public override void MouseUp(BaseImageViewModel viewModel, Point image, Point screen)
        {
            if (_isPressed)
            {
                viewModel.EndMagnify();
            }
            base.MouseUp(viewModel, image, screen);
        }
    }

    /// <summary>
    /// Picks the overlay under the pointer and drags it.
    /// </summary>
    public class SelectingMouseAction : MouseActionBase
    {
        public SelectingMouseAction() : base(MouseActionType.Selecting) { }

        /// <summary>
        /// The overlay is chosen at the press point in image pixels.
        /// </summary>
        public override void MouseDown(BaseImageViewModel viewModel, Point image, Point screen, int clickCount)
        {
            base.MouseDown(viewModel, image, screen, clickCount);
            viewModel.SelectOverlayAt(image);
        }

        /// <summary>
        /// The step comes from image points rather than dx and dy, so the overlay follows the
        /// pointer by the same image distance at any zoom. _lastImage still holds the previous
        /// point because the base class updates it after Drag.
        /// </summary>
        protected override void Drag(BaseImageViewModel viewModel, double dx, double dy, Point image)
        {
            viewModel.MoveSelectedOverlay(image.X - _lastImage.X, image.Y - _lastImage.Y);
        }
    }

    /// <summary>
    /// Draws an annotation, a measure, an implant or the calibration line. Each press adds a
    /// point (a drag adds the release point too); the last point follows the pointer until the
    /// object has its points. Poly lines end with a double or right click, a free line when the
    /// button is released.
    /// </summary>
    public class DrawingMouseAction : MouseActionBase
    {
        /// <summary>
        /// Overlay being drawn, or null when nothing is in progress.
        /// </summary>
        protected OverlayBase _current;
        /// <summary>
        /// View model that _current was added to; moves and releases from other views leave the
        /// drawing alone.
        /// </summary>
        protected BaseImageViewModel _owner;

        public DrawingMouseAction(MouseActionType mouseActionType) : base(mouseActionType) { }

        /// <summary>
        /// The first press adds the point twice: once as a fixed point and once as a trailing point
        /// that follows the pointer. Each later press fixes the trailing point where it is and adds
        /// a new one.
        /// </summary>
        public override void MouseDown(BaseImageViewModel viewModel, Point image, Point screen, int clickCount)
        {
            base.MouseDown(viewModel, image, screen, clickCount);
            // A press in another view removes the unfinished overlay from its first view before a
            // new one is started here.
            if (_current != null && _owner != viewModel)
            {
                Cancel();
            }
            if (_current == null)
            {
                _current = viewModel.CreateOverlay(MouseActionFactory.ConvertToOverlayType(_mouseActionType));
                if (_current == null)
                {
                    // When no overlay is created nothing is drawn, although the base class has
                    // already marked the button as pressed.
                    return;
                }
                _owner = viewModel;
                _current.Points.Add(image);
                viewModel.AddOverlay(_current);
                // An overlay that needs only one point is finished at once and gets no trailing
                // point.
                if (_current.RequiredPoints == 1)
                {
                    Finish();
                    return;
                }
                _current.Points.Add(image);
            }
            else if (clickCount > 1 && _current.RequiredPoints == 0)
            {
                // For poly lines, the second press of a double click ends the drawing. Clicks at A
                // and B and a double click at C give [A,A], then [A,B,B], then [A,B,C,C];
                // RightClick then drops the trailing C and finishes [A,B,C].
                RightClick(viewModel);
                return;
            }
            else
            {
                // For an angle at [A,B], a press at B' gives [A,B',B'].
                _current.Points[_current.Points.Count - 1] = image;
                _current.Points.Add(image);
            }
            CheckFinished();
        }

        public override void MouseMove(BaseImageViewModel viewModel, Point image, Point screen)
        {
            // Free lines (-1) gain a point on every move while the button is held. All other kinds
            // move only the trailing point, even with the button up, so the next segment is
            // previewed under the pointer.
            if (_current != null && _owner == viewModel)
            {
                if (_current.RequiredPoints == -1)
                {
                    if (_isPressed)
                    {
                        _current.Points.Add(image);
                    }
                }
                else
                {
                    _current.Points[_current.Points.Count - 1] = image;
                }
                viewModel.RefreshOverlays();
            }
            // The base call comes last; it updates the last points after the overlay has been
            // changed.
            base.MouseMove(viewModel, image, screen);
        }

        public override void MouseUp(BaseImageViewModel viewModel, Point image, Point screen)
        {
            // Read before the base call clears it.
            bool wasPressed = _isPressed;
            base.MouseUp(viewModel, image, screen);
            // Nothing happens on a release with no drawing in progress, in another view, or
            // without a matching press.
            if (_current == null || _owner != viewModel || !wasPressed)
            {
                return;
            }
            // A free line ends at release with every point gathered while dragging.
            if (_current.RequiredPoints == -1)
            {
                Finish();
                return;
            }
            // A drag of more than a few view pixels places the point where the button is let go.
            Point fixedPoint = _current.Points[_current.Points.Count - 2];
            // fixedPoint is the point before the trailing one, normally the press point, and the
            // distance is taken through the view model with a limit of 4. Drawing a length by
            // dragging from A to B gives [A,B]; the release then makes it [A,B,B], and
            // CheckFinished trims and finishes [A,B]. Poly lines (0) are left unchanged here.
            if (_current.RequiredPoints > 0 && viewModel.ImageToViewDistance(fixedPoint, image) > 4)
            {
                _current.Points[_current.Points.Count - 1] = image;
                _current.Points.Add(image);
                CheckFinished();
            }
        }

        /// <summary>
        /// A poly line with more than two points loses its trailing point and is finished, so
        /// [A,B,B] becomes [A,B]. Any other overlay, or a poly line still at [A,A], is removed.
        /// </summary>
        public override void RightClick(BaseImageViewModel viewModel)
        {
            if (_current == null)
            {
                return;
            }
            if (_current.RequiredPoints == 0 && _current.Points.Count > 2)
            {
                _current.Points.RemoveAt(_current.Points.Count - 1);
                Finish();
            }
            else
            {
                Cancel();
            }
        }

        protected void CheckFinished()
        {
            // Finished once the count exceeds RequiredPoints by the trailing point: an angle (3)
            // at [A,B,C,C] has 4 points, so the last one is dropped. Otherwise the owner redraws
            // so the preview follows the pointer.
            if (_current != null && _current.RequiredPoints > 0 && _current.Points.Count > _current.RequiredPoints)
            {
                _current.Points.RemoveAt(_current.Points.Count - 1);
                Finish();
            }
            else if (_owner != null)
            {
                _owner.RefreshOverlays();
            }
        }

        protected void Finish()
        {
            // The fields are cleared before OverlayFinished runs, so during that call this action
            // already has no drawing in progress.
            OverlayBase overlay = _current;
            BaseImageViewModel owner = _owner;
            _current = null;
            _owner = null;
            owner.OverlayFinished(overlay);
        }

        protected void Cancel()
        {
            // With nothing in progress _owner is null, and only the fields are reset.
            if (_owner != null)
            {
                _owner.RemoveOverlay(_current);
            }
            _current = null;
            _owner = null;
        }
    }

    /// <summary>
    /// Creates the mouse actions and converts their types.
    /// </summary>
    public static class MouseActionFactory
    {
        public static MouseActionBase CreateMouseAction(MouseActionType mouseActionType)
        {
            // Window level, panning and zooming share DragMouseAction. Every drawing type, and any
            // value not listed, gets a DrawingMouseAction.
            switch (mouseActionType)
            {
                case MouseActionType.WindowLevel:
                case MouseActionType.Panning:
                case MouseActionType.Zooming:
                    return new DragMouseAction(mouseActionType);
                case MouseActionType.Magnify:
                    return new MagnifyMouseAction();
                case MouseActionType.Selecting:
                    return new SelectingMouseAction();
                default:
                    return new DrawingMouseAction(mouseActionType);
            }
        }

        /// <summary>
        /// The favourite tool that stands for a mouse action (selecting goes with Delete,
        /// calibration with Length).
        /// </summary>
        public static FavoriteType ConverterMouseActionTypeToActionType(MouseActionType mouseActionType)
        {
            // WindowLevel, and any type not listed, maps to Windowing.
            switch (mouseActionType)
            {
                case MouseActionType.Panning: return FavoriteType.Panning;
                case MouseActionType.Zooming: return FavoriteType.Zooming;
                case MouseActionType.Magnify: return FavoriteType.Magnify;
                case MouseActionType.Selecting: return FavoriteType.Delete;
                case MouseActionType.Ruler: return FavoriteType.Length;
                case MouseActionType.Calibration: return FavoriteType.Length;
                case MouseActionType.PolyRuler: return FavoriteType.MultiLength;
                case MouseActionType.Angle: return FavoriteType.Angle;
                case MouseActionType.CobAngle: return FavoriteType.CobbsAngle;
                case MouseActionType.PolygonAdd: return FavoriteType.Implant;
                case MouseActionType.Arrow: return FavoriteType.Arrow;
                case MouseActionType.Line: return FavoriteType.Line;
                case MouseActionType.PolyLine: return FavoriteType.PolyLine;
                case MouseActionType.FreeLine: return FavoriteType.FreeLine;
                case MouseActionType.Text: return FavoriteType.Text;
                default: return FavoriteType.Windowing;
            }
        }

        /// <summary>
        /// The overlay a drawing action makes.
        /// </summary>
        public static OverlayTypes ConvertToOverlayType(MouseActionType mouseActionType)
        {
            // Ruler, and any type not listed, gives a Length overlay; DrawingMouseAction passes
            // this value to CreateOverlay.
            switch (mouseActionType)
            {
                case MouseActionType.PolyRuler: return OverlayTypes.MultiLength;
                case MouseActionType.Angle: return OverlayTypes.Angle;
                case MouseActionType.CobAngle: return OverlayTypes.CobAngle;
                case MouseActionType.PolygonAdd: return OverlayTypes.Implant;
                case MouseActionType.Calibration: return OverlayTypes.Calibration;
                case MouseActionType.Arrow: return OverlayTypes.Arrow;
                case MouseActionType.Line: return OverlayTypes.Line;
                case MouseActionType.PolyLine: return OverlayTypes.PolyLine;
                case MouseActionType.FreeLine: return OverlayTypes.FreeLine;
                case MouseActionType.Text: return OverlayTypes.Text;
                default: return OverlayTypes.Length;
            }
        }
    }
}
