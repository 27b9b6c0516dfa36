using System;
using System.Linq;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImageViewModule.ViewModels.MultiViewModel
{
    /// <summary>
    /// The multi view: four image views, of which the layout shows one to four.
    /// </summary>
    public class MultiViewModel : ViewContainer
    {
        #region Fields
        protected BaseImageViewModel[] _views = new BaseImageViewModel[4];
        protected int _viewCount = 1;
        protected int _rows = 1;
        protected int _columns = 1;
        protected bool _isWindowIndexVisibility;
        #endregion

        public MultiViewModel()
        {
            for (int i = 0; i < 4; i++)
            {
                _views[i] = new BaseImageViewModel();
                _views[i].WindowIndex = i + 1;
                _views[i].UseFMXControlStyle = false;
                AddImageViewModel(_views[i]);
            }
            SelectedImageViewModel = _views[0];
        }

        #region Properties
        public BaseImageViewModel FirstImageViewModel { get { return _views[0]; } }

        public BaseImageViewModel SecondImageViewModel { get { return _views[1]; } }

        public BaseImageViewModel ThirdImageViewModel { get { return _views[2]; } }

        public BaseImageViewModel FourthImageViewModel { get { return _views[3]; } }

        public bool IsFirstViewVisibility { get { return true; } }

        public bool IsSecondViewVisibility { get { return _viewCount > 1; } }

        public bool IsThirdViewVisibility { get { return _viewCount > 2; } }

        public bool IsFourthViewVisibility { get { return _viewCount > 3; } }

        public int Rows { get { return _rows; } }

        public int Columns { get { return _columns; } }

        /// <summary>
        /// Shows the views' numbers (while a thumbnail menu is open).
        /// </summary>
        public bool IsWindowIndexVisibility
        {
            get { return _isWindowIndexVisibility; }
            set
            {
                _isWindowIndexVisibility = value;
                foreach (BaseImageViewModel view in _views)
                {
                    view.IsWindowIndexVisibility = value;
                }
                NotifyPropertyChanged("IsWindowIndexVisibility");
            }
        }
        #endregion

        #region Layout and contents
        /// <summary>
        /// Sets the layout (a LayoutType): 1x1, 1x2 (side by side), 2x2 (two stacked), 1x3,
        /// 3x3 (three stacked) or 4x4 (2 by 2). A hidden selected view gives way to the first.
        /// </summary>
        public void SetViewLayout(int viewType)
        {
            try
            {
                switch ((LayoutType)viewType)
                {
                    case LayoutType.Layout1x1: SetGrid(1, 1, 1); break;
                    case LayoutType.Layout1x2: SetGrid(2, 1, 2); break;
                    case LayoutType.Layout2x2: SetGrid(2, 2, 1); break;
                    case LayoutType.Layout1x3: SetGrid(3, 1, 3); break;
                    case LayoutType.Layout3x3: SetGrid(3, 3, 1); break;
                    case LayoutType.Layout4x4: SetGrid(4, 2, 2); break;
                    default: return;
                }
                if (Array.IndexOf(_views, _selectedImageViewModel) >= _viewCount)
                {
                    SelectedImageViewModel = _views[0];
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        protected void SetGrid(int count, int rows, int columns)
        {
            _viewCount = count;
            _rows = rows;
            _columns = columns;
            NotifyPropertyChanged("Rows");
            NotifyPropertyChanged("Columns");
            NotifyPropertyChanged("IsSecondViewVisibility");
            NotifyPropertyChanged("IsThirdViewVisibility");
            NotifyPropertyChanged("IsFourthViewVisibility");
        }

        /// <summary>
        /// Shows a series (its remembered image) or one image in the view and selects it.
        /// </summary>
        public void DroppedImage(BaseImageViewModel viewModel, Series series, Instance instance)
        {
            try
            {
                if (viewModel == null)
                {
                    return;
                }
                if (instance != null)
                {
                    viewModel.TargetInstance = instance;
                }
                else
                {
                    viewModel.TargetSeries = series;
                }
                SelectedImageViewModel = viewModel;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// After the patient was read again, the views of its series show the new objects
        /// (or nothing when the series is gone).
        /// </summary>
        public void Refresh(Patient patient)
        {
            try
            {
                foreach (BaseImageViewModel view in ViewsOf(patient))
                {
                    Series before = view.TargetSeries;
                    int index = view.InstanceIndex;
                    view.SaveSeries(true);
                    Series series = patient.SelectMany(s => s).FirstOrDefault(s => s.SeriesID == before.SeriesID && s.Count > 0);
                    if (series != null)
                    {
                        KeepTags(before, series);
                    }
                    view.TargetSeries = series;
                    if (series != null && index >= 0)
                    {
                        view.InstanceIndex = Math.Min(index, series.Count - 1);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        protected BaseImageViewModel[] ViewsOf(Patient patient)
        {
            return _views.Where(v => patient != null && v.TargetSeries != null && v.TargetSeries.Parent != null && v.TargetSeries.Parent.Parent != null
                && v.TargetSeries.Parent.Parent.PatientIndex == patient.PatientIndex).ToArray();
        }

        /// <summary>
        /// Empties the views that show the rejected series.
        /// </summary>
        public void Reject(Series series)
        {
            foreach (BaseImageViewModel view in _views.Where(v => series != null && v.TargetSeries != null && v.TargetSeries.SeriesID == series.SeriesID))
            {
                view.TargetSeries = null;
            }
        }

        /// <summary>
        /// Empties the views that show the rejected image.
        /// </summary>
        public void Reject(Instance instance)
        {
            foreach (BaseImageViewModel view in _views.Where(v => instance != null && v.TargetInstance != null && v.TargetInstance.InstanceID == instance.InstanceID))
            {
                view.TargetSeries = null;
            }
        }

        /// <summary>
        /// Saves and empties the views of a closed patient.
        /// </summary>
        public void RemovePatientImage(Patient patient)
        {
            foreach (BaseImageViewModel view in ViewsOf(patient))
            {
                view.SaveSeries(true);
                view.TargetSeries = null;
            }
        }

        /// <summary>
        /// Shows the edited patient details in the views.
        /// </summary>
        public void ModifyPatient(Patient patient)
        {
            foreach (BaseImageViewModel view in _views)
            {
                view.NotifyPropertyChanged("InformationText");
            }
        }

        public override void RemoveSeriesFromHiddenView(Series series, Instance instance)
        {
            for (int i = _viewCount; i < 4; i++)
            {
                if (series != null && _views[i].TargetSeries != null && _views[i].TargetSeries.SeriesID == series.SeriesID)
                {
                    _views[i].SaveSeries(true);
                    _views[i].TargetSeries = null;
                }
            }
        }

        /// <summary>
        /// Stores the changed images of every view.
        /// </summary>
        public void Save()
        {
            foreach (BaseImageViewModel view in _views)
            {
                view.SaveSeries(true);
            }
        }

        public bool NeedSave()
        {
            return _views.Any(v => v.NeedSave);
        }

        /// <summary>
        /// Takes over changed settings (the colour map table).
        /// </summary>
        public void ReloadConfiguration()
        {
            BaseImageViewModel.ResetColorPalette();
        }
        #endregion
    }
}
