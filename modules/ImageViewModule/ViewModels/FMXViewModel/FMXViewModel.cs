/*
 * Keeps a grid of numbered slots for the selected patient's images, one per position of the chosen
 * FMX mode, plus one extra view. Changing the mode, the patient or the layout first saves the
 * views. A mode change then makes new slots with BuildSlots, and Refresh sorts the patient's
 * images by acquisition date and instance ID into per-slot histories keyed by instance number,
 * showing the last image of each. ShowSlots derives the displayed collection from the slots, the
 * single-layout flag and the selected slot. A rejected series is kept in a set and left out of
 * every later refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImageViewModule.ViewModels.FMXViewModel
{
    /// <summary>
    /// The FMX (full-mouth series) view of the selected patient: one slot per position of the
    /// FMX mode. An image goes to the slot of its instance number; a slot shows its most recent
    /// image and keeps the earlier ones as its history. The camera layout fills the slots with
    /// the camera (XC) images, the others with the intraoral sensor images; "camera + FMX" and
    /// "FMX + panorama" show after the slots one more view with the patient's most recent camera
    /// (XC) or panoramic (PX) image.
    /// </summary>
    public class FMXViewModel : ViewContainer
    {
        /// <summary>
        /// Raised at the end of each Refresh that completes, with true when no slot shows an image.
        /// </summary>
        public event FMXViewRefreshed FMXViewRefreshedEvent;

        #region Fields
        /// <summary>
        /// Starts from the FMX mode derived from the configured view mode.
        /// </summary>
        protected FMXMode _fmxLayoutMode = ViewToolbarViewModel.FirstFMXMode(CommonConfig.Handle.SelectedFMXViewMode);
        protected PatientThumbnailViewModel _selectedPatient;
        /// <summary>
        /// The slot views in position order; slot i shows images whose instance number is i + 1.
        /// </summary>
        protected ObservableCollection<BaseImageViewModel> _slots = new ObservableCollection<BaseImageViewModel>();
        /// <summary>
        /// Rebuilt in place by ShowSlots, so bindings to this collection stay valid.
        /// </summary>
        protected ObservableCollection<BaseImageViewModel> _displaySlots = new ObservableCollection<BaseImageViewModel>();
        /// <summary>
        /// Per slot, the matching images in ascending acquisition order, and the last entry is what
        /// the slot shows after a refresh. BuildSlots adds an entry for each slot, which Refresh
        /// relies on when it indexes the dictionary.
        /// </summary>
        protected Dictionary<BaseImageViewModel, List<Instance>> _history = new Dictionary<BaseImageViewModel, List<Instance>>();
        protected bool _isSingleLayout;
        protected bool _isCameraLayout;
        /// <summary>
        /// Modality of the extra view shown after the slots; null means no extra view. It starts as
        /// XC, the camera + FMX layout.
        /// </summary>
        protected string _extraModality = "XC";
        protected BaseImageViewModel _extraView = new BaseImageViewModel();
        /// <summary>
        /// Series IDs left out of every refresh once rejected.
        /// </summary>
        protected HashSet<long> _rejectedSeries = new HashSet<long>();
        #endregion

        public FMXViewModel()
        {
            // The extra view is registered with the container before the slots, so Save and Reject
            // cover it too.
            AddImageViewModel(_extraView);
            BuildSlots();
        }

        #region Properties
        /// <summary>
        /// The FMX mode; the slots are made again for it.
        /// </summary>
        public FMXMode FMXLayoutMode
        {
            get { return _fmxLayoutMode; }
            set
            {
                // Saves while the old slots still exist, because BuildSlots disposes them.
                Save();
                _fmxLayoutMode = value;
                BuildSlots();
                Refresh();
            }
        }

        public PatientThumbnailViewModel SelectedPatient
        {
            get { return _selectedPatient; }
            set
            {
                // Saves the previous patient's views before the slots are refilled.
                Save();
                _selectedPatient = value;
                NotifyPropertyChanged("SelectedPatient");
                Refresh();
            }
        }

        /// <summary>
        /// The slots shown: all of them, or the selected one in a one-image layout.
        /// </summary>
        public ObservableCollection<BaseImageViewModel> DisplaySlots
        {
            get { return _displaySlots; }
        }

        public int Columns
        {
            get
            {
                // A one-image layout shows one slot, so it has one column.
                if (_isSingleLayout)
                {
                    return 1;
                }
                switch (_fmxLayoutMode)
                {
                    // FMX modes use two rows, e.g. FMX10 puts 10 slots in 5 columns; other modes
                    // put all slots in one row.
                    case FMXMode.FMX10: return 5;
                    case FMXMode.FMX12: return 6;
                    case FMXMode.FMX14: return 7;
                    case FMXMode.FMX18: return 9;
                    default: return _slots.Count;
                }
            }
        }
        #endregion

        #region Slots
        public static int GetSlotCount(FMXMode mode)
        {
            switch (mode)
            {
                case FMXMode.Bitewing7: return 7;
                case FMXMode.FMX10: return 10;
                case FMXMode.FMX12: return 12;
                case FMXMode.FMX14: return 14;
                case FMXMode.FMX18: return 18;
                // Any other mode has 4 slots, so BuildSlots always has a first slot to select.
                default: return 4;
            }
        }

        protected void BuildSlots()
        {
            // Old slots are unregistered and disposed before the new set is made.
            foreach (BaseImageViewModel slot in _slots)
            {
                RemoveImageViewModel(slot);
                slot.Dispose();
            }
            _slots.Clear();
            _history.Clear();
            for (int i = 0; i < GetSlotCount(_fmxLayoutMode); i++)
            {
                BaseImageViewModel slot = new BaseImageViewModel();
                // WindowIndex is 1-based, matching the instance number that Refresh maps to this
                // slot.
                slot.WindowIndex = i + 1;
                AddImageViewModel(slot);
                _slots.Add(slot);
                _history[slot] = new List<Instance>();
            }
            // Selects the first slot so a one-image layout has a slot to show.
            SelectedImageViewModel = _slots[0];
            ShowSlots();
        }

        protected void ShowSlots()
        {
            _displaySlots.Clear();
            // In a one-image layout only the selected slot passes the filter; otherwise all slots
            // pass, in order.
            foreach (BaseImageViewModel slot in _slots.Where(s => !_isSingleLayout || s == _selectedImageViewModel))
            {
                _displaySlots.Add(slot);
            }
            // The extra view is shown only in multi-image layouts that name an extra modality.
            if (_extraModality != null && !_isSingleLayout)
            {
                _displaySlots.Add(_extraView);
            }
            // Columns depends on the layout flag, so the view is told to read it again.
            NotifyPropertyChanged("Columns");
        }

        /// <summary>
        /// Fills the slots, and the view after them, from the selected patient's images.
        /// </summary>
        public void Refresh()
        {
            try
            {
                // Histories are emptied first, so with no patient every slot ends up empty.
                foreach (BaseImageViewModel slot in _slots)
                {
                    _history[slot].Clear();
                }
                Instance extra = null;
                if (_selectedPatient != null && _selectedPatient.TargetPatient != null)
                {
                    // Extra-modality images of non-rejected series, oldest first; with a null
                    // extra modality the filter keeps none and the extra view is cleared.
                    Instance[] extras = _selectedPatient.TargetPatient.SelectMany(s => s)
                        .Where(s => _extraModality != null && !_rejectedSeries.Contains(s.SeriesID) && s.Modality == _extraModality)
                        .SelectMany(s => s).OrderBy(i => i.AcquisitionDate).ThenBy(i => i.InstanceID).ToArray();
                    // KeepTags gets the currently shown extra image together with the new
                    // candidates before the extra view is reassigned.
                    KeepTags(new[] { _extraView.TargetInstance }.Where(i => i != null), extras);
                    // The images are sorted ascending, so the last element is the most recent
                    // image.
                    extra = extras.LastOrDefault();
                    // Camera layouts take XC series and the others take IO or RIO series, again
                    // skipping rejected series and ordering by acquisition date, then instance ID.
                    IEnumerable<Instance> instances = _selectedPatient.TargetPatient.SelectMany(s => s)
                        .Where(s => !_rejectedSeries.Contains(s.SeriesID) && (_isCameraLayout ? s.Modality == "XC" : (s.Modality == "IO" || s.Modality == "RIO")))
                        .SelectMany(s => s)
                        .OrderBy(i => i.AcquisitionDate).ThenBy(i => i.InstanceID);
                    KeepTags(_slots.Where(s => s.TargetInstance != null).Select(s => s.TargetInstance), instances);
                    foreach (Instance instance in instances)
                    {
                        // Only instance numbers from 1 to the slot count are placed: in FMX10,
                        // number 3 goes to the third slot, and numbers 0 and 11 are dropped.
                        if (instance.InstanceNumber >= 1 && instance.InstanceNumber <= _slots.Count)
                        {
                            // Images are added in ascending order, so each history ends with its
                            // most recent image.
                            _history[_slots[instance.InstanceNumber - 1]].Add(instance);
                        }
                    }
                }
                foreach (BaseImageViewModel slot in _slots)
                {
                    // Each slot shows the last entry of its history, or nothing when the history
                    // is empty.
                    slot.TargetInstance = GetRecentInstanceByImageViewModel(slot);
                }
                _extraView.TargetInstance = extra;
                if (FMXViewRefreshedEvent != null)
                {
                    // An exception earlier in Refresh is logged and the event is not raised.
                    FMXViewRefreshedEvent(GetDisplayInstanceList().Count == 0);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Shows the selected patient's images again (after they were saved or changed). A slot
        /// keeping its image reads it again, with the Tag another view (full screen, multi) wrote.
        /// </summary>
        public override void Reload()
        {
            // Saves before reloading so the views' current state is written first.
            Save();
            base.Reload();
            Refresh();
        }

        /// <summary>
        /// A study was added to the selected patient (already read by the thumbnail panel).
        /// </summary>
        public void Reload(Study study)
        {
            // Does the same save, reload and refresh as Reload().
            Reload();
        }

        public void Save()
        {
            // Covers every registered view, the extra view included, not only the slots.
            foreach (BaseImageViewModel slot in _imageViewModels)
            {
                slot.SaveSeries(true);
            }
        }

        public void ReloadConfiguration()
        {
            BaseImageViewModel.ResetColorPalette();
        }

        /// <summary>
        /// The shown images in slot order; empty when no slot shows one.
        /// </summary>
        public List<Instance> GetDisplayInstanceList()
        {
            List<Instance> list = _slots.Select(s => s.TargetInstance).ToList();
            // Nulls are kept for empty slots so positions match slot order.
            return list.Any(i => i != null) ? list : new List<Instance>();
        }

        public Instance GetRecentInstanceByImageViewModel(BaseImageViewModel viewModel)
        {
            List<Instance> history;
            // The last history entry is the most recent image; the result is null for an unknown
            // view or an empty history.
            return viewModel != null && _history.TryGetValue(viewModel, out history) && history.Count > 0 ? history[history.Count - 1] : null;
        }

        public int GetHistoryCountByImageViewModel(BaseImageViewModel viewModel)
        {
            List<Instance> history;
            // Zero for a null or unknown view.
            return viewModel != null && _history.TryGetValue(viewModel, out history) ? history.Count : 0;
        }

        /// <summary>
        /// Shows the slot's previous image in its history (after the first comes the most recent
        /// again).
        /// </summary>
        public void BeforeImage(Window owner, BaseImageViewModel viewModel)
        {
            try
            {
                List<Instance> history;
                // With fewer than two images there is nothing to step to.
                if (viewModel == null || !_history.TryGetValue(viewModel, out history) || history.Count < 2)
                {
                    return;
                }
                // A history [a, b, c] showing c steps to b, then a, then back to c; a shown image
                // that is not in the history (index -1) also goes to c.
                int index = history.IndexOf(viewModel.TargetInstance);
                viewModel.TargetInstance = history[index <= 0 ? history.Count - 1 : index - 1];
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void RemovePatientImage(Patient patient)
        {
            // Matches by PatientIndex; clearing the selection saves and empties the slots through
            // the SelectedPatient setter.
            if (_selectedPatient != null && patient != null && _selectedPatient.TargetPatient.PatientIndex == patient.PatientIndex)
            {
                SelectedPatient = null;
            }
        }

        public void Reject(Series series)
        {
            // A series is rejected, and a refresh runs, only when it is shown in one of the
            // registered views, the extra view included.
            if (series != null && _imageViewModels.Any(s => s.TargetSeries != null && s.TargetSeries.SeriesID == series.SeriesID))
            {
                _rejectedSeries.Add(series.SeriesID);
                Refresh();
            }
        }

        protected override void OnViewSelected(BaseImageViewModel viewModel)
        {
            base.OnViewSelected(viewModel);
            // In a one-image layout the displayed slot follows the selection.
            if (_isSingleLayout)
            {
                ShowSlots();
            }
        }
        #endregion

        #region Layouts
        /// <summary>
        /// One-image layouts pass no extra modality, and the FMX layouts pass false for camera so
        /// the slots take intraoral images.
        /// </summary>
        public void FMXOneLayout() { SetLayout(true, false, null); }

        public void CameraOneLayout() { SetLayout(true, true, null); }

        public void FMXCameraLayout() { SetLayout(false, false, "XC"); }

        public void PanoramaFMXLayout() { SetLayout(false, false, "PX"); }

        protected void SetLayout(bool isSingle, bool isCamera, string extraModality)
        {
            // Compared before the fields are overwritten, because only a change of image source
            // needs a save and refill.
            bool isSourceChanged = isCamera != _isCameraLayout || extraModality != _extraModality;
            _isSingleLayout = isSingle;
            _isCameraLayout = isCamera;
            _extraModality = extraModality;
            // The extra view is not displayed in a one-image layout, so the first slot is selected
            // instead.
            if (isSingle && _selectedImageViewModel == _extraView)
            {
                SelectedImageViewModel = _slots[0];
            }
            if (isSourceChanged)
            {
                Save();
                Refresh();
            }
            // Runs every time, since the single-layout flag alone changes what is shown.
            ShowSlots();
        }
        #endregion
    }
}
