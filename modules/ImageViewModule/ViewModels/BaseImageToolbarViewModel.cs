/*
 * Turns toolbar button clicks, identified by their tag string, into events for whatever
 * subscribes, and holds the chosen mouse tool for binding. Mouse-tool buttons raise a
 * SelectedMouseActionsEventHandler with their MouseActionType and then raise
 * ObjectConfigurationViewEvent with whether a measure or annotation tool is chosen. The other
 * buttons raise events that carry no arguments. MouseType, IsBedded and IsExpanded notify bindings
 * when they change, and MouseType also notifies the two checked flags derived from it. The popup
 * button toggles IsExpanded and reports the new state.
 */
using System;
using System.ComponentModel;
using Ray.Aproject.ImageViewModule.ViewModels.MouseAction;
using Ray.Aproject.ImageViewModule.Views;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImageViewModule.ViewModels
{
    /// <summary>
    /// The image tools: each button raises its event (the main window applies it to the current
    /// view container); MouseType is the chosen mouse tool.
    /// </summary>
    public class BaseImageToolbarViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Events
        /// <summary>
        /// Each of these carries the MouseActionType its button stands for. ButtonClick raises them
        /// through Raise(handler, type), which then raises ObjectConfigurationViewEvent as well.
        /// </summary>
        public event SelectedMouseActionsEventHandler AngleButtonEvent;
        public event SelectedMouseActionsEventHandler ArrowButtonEvent;
        public event SelectedMouseActionsEventHandler FreelineButtonEvent;
        public event SelectedMouseActionsEventHandler LengthButtonEvent;
        public event SelectedMouseActionsEventHandler LineButtonEvent;
        public event SelectedMouseActionsEventHandler MagnifyButtonEvent;
        public event SelectedMouseActionsEventHandler PanningButtonEvent;
        public event SelectedMouseActionsEventHandler PolylengthButtonEvent;
        public event SelectedMouseActionsEventHandler PolylineButtonEvent;
        public event SelectedMouseActionsEventHandler ImplantButtonEvent;
        public event SelectedMouseActionsEventHandler SelectingButtonEvent;
        public event SelectedMouseActionsEventHandler TextButtonEvent;
        public event SelectedMouseActionsEventHandler WindowingButtonEvent;
        public event SelectedMouseActionsEventHandler ZoomingButtonEvent;
        public event SelectedMouseActionsEventHandler CobAngleButtonEvent;
        /// <summary>
        /// These carry no arguments; the subscriber decides which view the operation is applied to.
        /// </summary>
        public event ClickImageViewEventHandler RotatingButtonEvent;
        public event ClickImageViewEventHandler VerticalFlipButtonEvent;
        public event ClickImageViewEventHandler HorizontalFlipButtonEvent;
        public event ClickImageViewEventHandler VerticalFitonButtonEvent;
        public event ClickImageViewEventHandler HorizontalFitonButtonEvent;
        public event ClickImageViewEventHandler ColorMappingButtonEvent;
        public event ClickImageViewEventHandler InvertButtonEvent;
        public event ClickImageViewEventHandler MedianButtonEvent;
        public event ClickImageViewEventHandler SharpenButtonEvent;
        public event ClickImageViewEventHandler InitializeButtonEvent;
        public event ClickImageViewEventHandler InitializeProcessButtonEvent;
        public event ClickImageViewEventHandler InitializeMeasureButtonEvent;
        public event ClickImageViewEventHandler InitializeAnnotationButtonEvent;
        public event ClickImageViewEventHandler DeleteMeasureButtonEvent;
        public event ClickImageViewEventHandler DeleteAnnotationButtonEvent;
        /// <summary>
        /// Gets true when the current MouseType is a measure or annotation tool, so the brush and
        /// thickness settings can be shown only for drawing tools.
        /// </summary>
        public event ObjectConfigurationViewEventHandler ObjectConfigurationViewEvent;
        /// <summary>
        /// Gets the value of IsExpanded after the popup button has toggled it.
        /// </summary>
        public event ClickPopupToolbarEventHandler ClickPopupButtonEvent;
        #endregion

        #region Fields
        /// <summary>
        /// Starts on the window-level tool, which is the same type the "Windowing" button raises.
        /// </summary>
        protected MouseActionType _mouseType = MouseActionType.WindowLevel;
        protected bool _isBedded = true;
        protected bool _isExpanded = true;
        protected ImageToolbarView _imageToolbarView;
        #endregion

        #region Properties
        /// <summary>
        /// The chosen mouse tool (its button shows checked).
        /// </summary>
        public MouseActionType MouseType
        {
            get { return _mouseType; }
            set
            {
                // IsMeasureChecked and IsAnnotationChecked are derived from _mouseType and have no
                // setters. They must be notified here, or their bound buttons would keep showing
                // the previous tool's state.
                _mouseType = value;
                NotifyPropertyChanged("MouseType");
                NotifyPropertyChanged("IsMeasureChecked");
                NotifyPropertyChanged("IsAnnotationChecked");
            }
        }

        public bool IsMeasureChecked
        {
            get
            {
                // PolygonAdd is the type the "Implant" button raises, so the implant tool counts
                // as a measure tool.
                return _mouseType == MouseActionType.Ruler || _mouseType == MouseActionType.PolyRuler || _mouseType == MouseActionType.Angle
                    || _mouseType == MouseActionType.CobAngle || _mouseType == MouseActionType.PolygonAdd;
            }
        }

        public bool IsAnnotationChecked
        {
            get
            {
                // A type in neither list, such as Panning, Zooming or WindowLevel, leaves both
                // flags false.
                return _mouseType == MouseActionType.Arrow || _mouseType == MouseActionType.Line || _mouseType == MouseActionType.PolyLine
                    || _mouseType == MouseActionType.FreeLine || _mouseType == MouseActionType.Text;
            }
        }

        /// <summary>
        /// Whether the toolbar sits in the main window (false while a full-screen window uses it).
        /// </summary>
        public bool IsBedded
        {
            get { return _isBedded; }
            set
            {
                _isBedded = value;
                NotifyPropertyChanged("IsBedded");
            }
        }

        /// <summary>
        /// Whether the tool buttons are unfolded.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// The view the toolbar is shown in.
        /// </summary>
        public ImageToolbarView ImageToolbarView
        {
            get { return _imageToolbarView; }
            set { _imageToolbarView = value; }
        }
        #endregion

        #region Buttons
        /// <summary>
        /// A toolbar button was clicked; name is its tag.
        /// </summary>
        public void ButtonClick(string name)
        {
            try
            {
                // Tags are matched exactly and case-sensitively, and an unknown tag does nothing.
                // Several tags raise events under other names, as they stand: "Delete" raises
                // SelectingButtonEvent with Selecting, "Preset" raises InitializeButtonEvent,
                // "DeleteSelected" raises DeleteMeasureButtonEvent, and "DeleteAll" raises
                // DeleteAnnotationButtonEvent.
                switch (name)
                {
                    case "Panning": Raise(PanningButtonEvent, MouseActionType.Panning); break;
                    case "Zooming": Raise(ZoomingButtonEvent, MouseActionType.Zooming); break;
                    case "Magnify": Raise(MagnifyButtonEvent, MouseActionType.Magnify); break;
                    case "Windowing": Raise(WindowingButtonEvent, MouseActionType.WindowLevel); break;
                    case "Delete": Raise(SelectingButtonEvent, MouseActionType.Selecting); break;
                    case "Arrow": Raise(ArrowButtonEvent, MouseActionType.Arrow); break;
                    case "Line": Raise(LineButtonEvent, MouseActionType.Line); break;
                    case "PolyLine": Raise(PolylineButtonEvent, MouseActionType.PolyLine); break;
                    case "FreeLine": Raise(FreelineButtonEvent, MouseActionType.FreeLine); break;
                    case "Text": Raise(TextButtonEvent, MouseActionType.Text); break;
                    case "Angle": Raise(AngleButtonEvent, MouseActionType.Angle); break;
                    case "Length": Raise(LengthButtonEvent, MouseActionType.Ruler); break;
                    case "MultiLength": Raise(PolylengthButtonEvent, MouseActionType.PolyRuler); break;
                    case "Implant": Raise(ImplantButtonEvent, MouseActionType.PolygonAdd); break;
                    case "CobbsAngle": Raise(CobAngleButtonEvent, MouseActionType.CobAngle); break;
                    case "Rotating": Raise(RotatingButtonEvent); break;
                    case "VerticalFlip": Raise(VerticalFlipButtonEvent); break;
                    case "HorizontalFlip": Raise(HorizontalFlipButtonEvent); break;
                    case "VerticalFiton": Raise(VerticalFitonButtonEvent); break;
                    case "HorizontalFiton": Raise(HorizontalFitonButtonEvent); break;
                    case "ColorMapping": Raise(ColorMappingButtonEvent); break;
                    case "PixelInvert": Raise(InvertButtonEvent); break;
                    case "Median": Raise(MedianButtonEvent); break;
                    case "Sharpen": Raise(SharpenButtonEvent); break;
                    case "Preset": Raise(InitializeButtonEvent); break;
                    case "InitializeProcess": Raise(InitializeProcessButtonEvent); break;
                    case "InitializeMeasure": Raise(InitializeMeasureButtonEvent); break;
                    case "InitializeAnnotation": Raise(InitializeAnnotationButtonEvent); break;
                    case "DeleteSelected": Raise(DeleteMeasureButtonEvent); break;
                    case "DeleteAll": Raise(DeleteAnnotationButtonEvent); break;
                    case "Popup":
                        // The value is toggled before the event is raised, so the subscriber gets
                        // the new state. For example, an expanded toolbar becomes collapsed and
                        // the event receives false.
                        IsExpanded = !_isExpanded;
                        if (ClickPopupButtonEvent != null)
                        {
                            ClickPopupButtonEvent(_isExpanded);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception from any subscriber is logged and ends the click. For a mouse tool,
                // an exception in its handler means ObjectConfigurationViewEvent is not raised.
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// A mouse tool: the main window applies it (and sets MouseType); the brush panel is
        /// shown for the drawing tools.
        /// </summary>
        protected void Raise(SelectedMouseActionsEventHandler handler, MouseActionType mouseActionType)
        {
            // When the tool event has no subscriber it is skipped, but the configuration event
            // below is still raised.
            if (handler != null)
            {
                handler(mouseActionType);
            }
            if (ObjectConfigurationViewEvent != null)
            {
                // The flag is read only after the handler returns. It reflects the new tool only
                // if a subscriber has already set MouseType; otherwise it still reflects the tool
                // chosen before.
                ObjectConfigurationViewEvent(IsMeasureChecked || IsAnnotationChecked);
            }
        }

        protected void Raise(ClickImageViewEventHandler handler)
        {
            if (handler != null)
            {
                handler();
            }
        }
        #endregion

        #region INotifyPropertyChanged, IDisposable
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void Dispose()
        {
            // Only the view reference is dropped; the events keep their subscribers.
            _imageToolbarView = null;
        }
        #endregion
    }
}
