using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ImageViewModule.Objects;
using Ray.Aproject.ImageViewModule.ViewModels.MouseAction;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImageViewModule.ViewModels
{
    /// <summary>
    /// A set of image views (the multi view, the FMX view, the full-screen window) of which one
    /// is selected: the image tools work on the selected view, the mouse action and the implant
    /// model are shared by all views.
    /// </summary>
    public abstract class ViewContainer : INotifyPropertyChanged, IDisposable
    {
        #region Events
        public event SelectedViewEventHandler SelectedViewEvent;
        public event SelectedOverlayEventHandler SelectedAnnotation;
        public event FullScreenCallHandler FullScreenCall;
        public event CalibrationModeChangedEventHandler CalibrationModeChangedEvent;
        public event CalibraionCompleteEventHandler CalibrationCompleteEvent;
        #endregion

        #region Fields
        protected List<BaseImageViewModel> _imageViewModels = new List<BaseImageViewModel>();
        protected BaseImageViewModel _selectedImageViewModel;
        protected MouseActionBase _mouseAction = MouseActionFactory.CreateMouseAction(MouseActionType.WindowLevel);
        protected ImplantObject _selectedImplant;
        protected bool _isCalibrationMode;
        protected MouseActionType _beforeCalibrationAction = MouseActionType.WindowLevel;
        protected Brush _objectBrush;
        protected double _objectThickness;
        #endregion

        #region Properties
        public BaseImageViewModel SelectedImageViewModel
        {
            get { return _selectedImageViewModel; }
            set
            {
                try
                {
                    if (_selectedImageViewModel == value)
                    {
                        return;
                    }
                    foreach (BaseImageViewModel viewModel in _imageViewModels)
                    {
                        viewModel.IsSelected = viewModel == value;
                    }
                    _selectedImageViewModel = value;
                    NotifyPropertyChanged("SelectedImageViewModel");
                    if (SelectedViewEvent != null)
                    {
                        SelectedViewEvent(value);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }

        public MouseActionBase MouseAction
        {
            get { return _mouseAction; }
        }

        /// <summary>
        /// The implant model the implant tool places (null when none).
        /// </summary>
        public ImplantObject SelectedImplant
        {
            get { return _selectedImplant; }
            set
            {
                _selectedImplant = value;
                foreach (BaseImageViewModel viewModel in _imageViewModels)
                {
                    viewModel.SelectedImplant = value;
                }
            }
        }

        public bool IsCalibrationMode
        {
            get { return _isCalibrationMode; }
        }
        #endregion

        #region Views
        /// <summary>
        /// Joins a view to the container: its clicks, overlays, double clicks and calibration
        /// come here, and it gets the shared mouse action.
        /// </summary>
        protected void AddImageViewModel(BaseImageViewModel viewModel)
        {
            _imageViewModels.Add(viewModel);
            viewModel.MouseAction = _mouseAction;
            viewModel.SelectedImplant = _selectedImplant;
            viewModel.IsCalibrationMode = _isCalibrationMode;
            if (_objectBrush != null)
            {
                viewModel.SetObjectBrush(_objectBrush);
            }
            if (_objectThickness > 0)
            {
                viewModel.SetObjectThickness(_objectThickness);
            }
            viewModel.ViewSelected += OnViewSelected;
            viewModel.OverlaySelected += OnOverlaySelected;
            viewModel.FullScreenCall += OnFullScreenCall;
            viewModel.CalibrationApplied += OnCalibrationApplied;
        }

        protected void RemoveImageViewModel(BaseImageViewModel viewModel)
        {
            viewModel.ViewSelected -= OnViewSelected;
            viewModel.OverlaySelected -= OnOverlaySelected;
            viewModel.FullScreenCall -= OnFullScreenCall;
            viewModel.CalibrationApplied -= OnCalibrationApplied;
            _imageViewModels.Remove(viewModel);
            if (_selectedImageViewModel == viewModel)
            {
                _selectedImageViewModel = null;
            }
        }

        protected virtual void OnViewSelected(BaseImageViewModel viewModel)
        {
            SelectedImageViewModel = viewModel;
        }

        private void OnOverlaySelected(OverlayBase overlay)
        {
            if (SelectedAnnotation != null)
            {
                SelectedAnnotation(overlay);
            }
        }

        private void OnFullScreenCall()
        {
            // The main window reads the shown image's series and patient when it opens and
            // closes full screen, so an empty view does not open it.
            if (FullScreenCall != null && _selectedImageViewModel != null && _selectedImageViewModel.TargetInstance != null)
            {
                FullScreenCall();
            }
        }
        #endregion

        #region Mouse action and calibration
        /// <summary>
        /// Gives every view the action; choosing any other action ends the calibration mode.
        /// </summary>
        public virtual void SetMouseAction(MouseActionType mouseActionType)
        {
            try
            {
                _mouseAction = MouseActionFactory.CreateMouseAction(mouseActionType);
                foreach (BaseImageViewModel viewModel in _imageViewModels)
                {
                    viewModel.MouseAction = _mouseAction;
                }
                if (mouseActionType != MouseActionType.Calibration && _isCalibrationMode)
                {
                    SetCalibrationFlag(false);
                }
                NotifyPropertyChanged("MouseAction");
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        protected void SetCalibrationFlag(bool isOn)
        {
            _isCalibrationMode = isOn;
            foreach (BaseImageViewModel viewModel in _imageViewModels)
            {
                viewModel.IsCalibrationMode = isOn;
            }
            NotifyPropertyChanged("IsCalibrationMode");
        }

        /// <summary>
        /// Starts (the calibration tool draws the reference line) or ends the calibration mode.
        /// </summary>
        public void SetCalibrationMode(bool isOn)
        {
            try
            {
                if (isOn == _isCalibrationMode)
                {
                    return;
                }
                if (isOn)
                {
                    _beforeCalibrationAction = _mouseAction.MouseActionType;
                    SetCalibrationFlag(true);
                    SetMouseAction(MouseActionType.Calibration);
                }
                else
                {
                    SetCalibrationFlag(false);
                    SetMouseAction(_beforeCalibrationAction);
                }
                if (CalibrationModeChangedEvent != null)
                {
                    CalibrationModeChangedEvent();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Ends the calibration mode. A calibration line is applied as soon as it is drawn, so
        /// nothing is left to apply to the view; isOff only says the mode is turned off from
        /// outside.
        /// </summary>
        public void ApplyCalibration(BaseImageViewModel viewModel, bool isOff = false)
        {
            SetCalibrationMode(false);
        }

        private void OnCalibrationApplied()
        {
            SetCalibrationMode(false);
            if (CalibrationCompleteEvent != null)
            {
                CalibrationCompleteEvent();
            }
        }
        #endregion

        #region Image tools (on the selected view)
        public void Rotate() { Run(v => v.Rotate()); }

        public void VerticalFlip() { Run(v => v.VerticalFlip()); }

        public void HorizontalFlip() { Run(v => v.HorizontalFlip()); }

        public void VerticalFiton() { Run(v => v.VerticalFiton()); }

        public void HorizontalFiton() { Run(v => v.HorizontalFiton()); }

        public void InitializeImage() { Run(v => v.InitializeImage()); }

        public void ColorMapping() { Run(v => v.ColorMapping()); }

        public void Invert() { Run(v => v.Invert()); }

        public void Median() { Run(v => v.Median()); }

        public void Sharpen() { Run(v => v.Sharpen()); }

        public void InitializeProcess() { Run(v => v.InitializeProcess()); }

        /// <summary>
        /// Removes the measures (isClear) or draws them again after a calibration.
        /// </summary>
        public void InitializeMeasure(bool isClear) { Run(v => v.InitializeMeasure(isClear)); }

        public void InitializeAnnotation() { Run(v => v.InitializeAnnotation()); }

        /// <summary>
        /// Deletes the selected overlay.
        /// </summary>
        public void DeleteMeasure() { Run(v => v.DeleteSelectedOverlay()); }

        /// <summary>
        /// Deletes every overlay of the selected view.
        /// </summary>
        public void DeleteAnnotation() { Run(v => v.DeleteAllOverlays()); }

        /// <summary>
        /// The Delete key deletes the selected overlay.
        /// </summary>
        public void DeleteKeyDownAnnotation() { Run(v => v.DeleteSelectedOverlay()); }

        public void SelectedBrushChanged(Brush brush)
        {
            _objectBrush = brush;
            foreach (BaseImageViewModel viewModel in _imageViewModels)
            {
                viewModel.SetObjectBrush(brush);
            }
        }

        public void SelectedThicknessChanged(double thickness)
        {
            _objectThickness = thickness;
            foreach (BaseImageViewModel viewModel in _imageViewModels)
            {
                viewModel.SetObjectThickness(thickness);
            }
        }

        protected void Run(Action<BaseImageViewModel> action)
        {
            try
            {
                if (_selectedImageViewModel != null)
                {
                    action(_selectedImageViewModel);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        #region Contents
        /// <summary>
        /// Reads every view's image again.
        /// </summary>
        public virtual void Reload()
        {
            foreach (BaseImageViewModel viewModel in _imageViewModels)
            {
                viewModel.Reload();
            }
        }

        /// <summary>
        /// Writes every view's state into its image's Tag, which the prints read.
        /// </summary>
        public void UpdateInstanceTags()
        {
            foreach (BaseImageViewModel viewModel in _imageViewModels)
            {
                viewModel.UpdateInstanceTag();
            }
        }

        /// <summary>
        /// A reload makes new image objects from the database, read before the views stored
        /// their changes: the new objects take the Tag the views just wrote into the old ones.
        /// </summary>
        protected static void KeepTags(IEnumerable<Instance> before, IEnumerable<Instance> after)
        {
            Dictionary<long, string> tags = new Dictionary<long, string>();
            foreach (Instance instance in before)
            {
                tags[instance.InstanceID] = instance.Tag;
            }
            string tag;
            foreach (Instance instance in after)
            {
                if (tags.TryGetValue(instance.InstanceID, out tag))
                {
                    instance.Tag = tag;
                }
            }
        }

        /// <summary>
        /// Clears views that are not shown and hold the series (kept by containers that hide
        /// views).
        /// </summary>
        public virtual void RemoveSeriesFromHiddenView(Series series, Instance instance)
        {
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

        public virtual void Dispose()
        {
            foreach (BaseImageViewModel viewModel in _imageViewModels.ToArray())
            {
                RemoveImageViewModel(viewModel);
                viewModel.Dispose();
            }
            SelectedViewEvent = null;
            SelectedAnnotation = null;
            FullScreenCall = null;
            CalibrationModeChangedEvent = null;
            CalibrationCompleteEvent = null;
        }
        #endregion
    }
}
