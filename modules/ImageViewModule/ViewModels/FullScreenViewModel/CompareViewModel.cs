/*
 * Shows a chosen image next to the same patient's most recent earlier image of the same region.
 * The constructor registers a second view and listens to the first view's PropertyChanged. Each
 * new TargetInstance on the first view triggers FindEarlierInstance, which walks every series of
 * every study of the image's patient and keeps the latest image dated before it. GetDate supplies
 * the date for both sides of that comparison, and Dispose removes the handler before the base
 * class disposes.
 */
namespace Ray.Aproject.ImageViewModule.ViewModels.FullScreenViewModel
{
    using System;
    using System.ComponentModel;
    using Ray.Aproject.DicomAdaptorModule.Data;
    using Ray.Aproject.LogModule;

    /// <summary>
    /// Two images side by side: the chosen one (FirstImageViewModel, the selected view at the
    /// start) and the most recent earlier image of the same patient taken of the same region
    /// (SecondImageViewModel).
    /// </summary>
    public class CompareViewModel : FullScreenViewModel
    {
        #region Fields
        protected BaseImageViewModel _secondImageViewModel;
        /// <summary>
        /// The first view's image that the second view was last filled for; a repeated notification
        /// with the same image starts no new search.
        /// </summary>
        protected Instance _comparedInstance;
        #endregion

        #region Constructor
        public CompareViewModel()
        {
            try
            {
                _secondImageViewModel = new BaseImageViewModel();
                _secondImageViewModel.UseFMXControlStyle = false;
                AddImageViewModel(_secondImageViewModel);
                // This handler is removed in Dispose.
                _imageViewModel.PropertyChanged += FirstImageViewModel_PropertyChanged;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        #region Properties
        public BaseImageViewModel FirstImageViewModel
        {
            get { return _imageViewModel; }
        }

        public BaseImageViewModel SecondImageViewModel
        {
            get { return _secondImageViewModel; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The first image changed: the second shows its most recent earlier image.
        /// </summary>
        protected void FirstImageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Other property changes are ignored.
                if (e.PropertyName != "TargetInstance" || _imageViewModel.TargetInstance == _comparedInstance)
                {
                    return;
                }

                _comparedInstance = _imageViewModel.TargetInstance;
                _secondImageViewModel.TargetInstance = FindEarlierInstance(_comparedInstance);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// The patient's most recent image taken before the given one of the same region (body
        /// part; the same modality when the body part is not known). Null when there is none.
        /// </summary>
        public static Instance FindEarlierInstance(Instance instance)
        {
            try
            {
                // Needs the full chain of instance, series, study and patient, because the search
                // runs over the patient's studies.
                if (instance == null || instance.Parent == null || instance.Parent.Parent == null || instance.Parent.Parent.Parent == null)
                {
                    return null;
                }

                DateTime date = GetDate(instance);
                // With a body part, items match on it case-insensitively, so items without one
                // never match; without a body part, the series modality decides.
                bool byBodyPart = !string.IsNullOrEmpty(instance.BodyPartExamined);
                Instance found = null;
                DateTime foundDate = DateTime.MinValue;

                foreach (Study study in instance.Parent.Parent.Parent)
                {
                    foreach (Series series in study)
                    {
                        foreach (Instance item in series)
                        {
                            // The given image is never its own earlier image.
                            if (item == instance)
                            {
                                continue;
                            }

                            bool sameRegion = byBodyPart ?
                                string.Equals(item.BodyPartExamined, instance.BodyPartExamined, StringComparison.OrdinalIgnoreCase) :
                                string.Equals(series.Modality, instance.Parent.Modality, StringComparison.OrdinalIgnoreCase);
                            DateTime itemDate = GetDate(item);

                            // The candidate must be strictly earlier than the given image and
                            // strictly later than the best so far. Given an image of day 30 and
                            // candidates of days 10, 20 and 30, day 20 wins; of two candidates
                            // with the same date, the first one met is kept.
                            if (sameRegion && itemDate < date && (found == null || itemDate > foundDate))
                            {
                                found = item;
                                foundDate = itemDate;
                            }
                        }
                    }
                }

                return found;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// When the image was taken: its acquisition date, else its series date, else its study
        /// date.
        /// </summary>
        protected static DateTime GetDate(Instance instance)
        {
            // MinValue marks a missing date, so the next level is tried.
            if (instance.AcquisitionDate != DateTime.MinValue)
            {
                return instance.AcquisitionDate;
            }
            if (instance.Parent != null && instance.Parent.SeriesDate != DateTime.MinValue)
            {
                return instance.Parent.SeriesDate;
            }
            if (instance.Parent != null && instance.Parent.Parent != null)
            {
                return instance.Parent.Parent.StudyDate;
            }
            // An undated item thus counts as earlier than any dated image, and an undated image
            // finds nothing, since no date is before MinValue.
            return DateTime.MinValue;
        }

        public override void Dispose()
        {
            try
            {
                if (_imageViewModel != null)
                {
                    // Unsubscribes so the first view no longer calls into this disposed object.
                    _imageViewModel.PropertyChanged -= FirstImageViewModel_PropertyChanged;
                }
                _comparedInstance = null;
                base.Dispose();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion
    }
}
