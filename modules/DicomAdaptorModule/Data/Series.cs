using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ray.Aproject.DicomAdaptorModule.Data
{
    /// <summary>
    /// A series of a study and its images. Each instance's Parent is this series.
    /// </summary>
    public class Series : List<Instance>, INotifyPropertyChanged, ICloneable
    {
        #region Fields

        private string _seriesDescription = string.Empty;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        public Series()
        {
            SeriesID = -1;
            StudyIndex = -1;
            SeriesDate = DateTime.MinValue;
            Modality = string.Empty;
        }

        #endregion

        #region Properties

        public Study Parent { get; set; }

        public long SeriesID { get; set; }

        public long StudyIndex { get; set; }

        public string SeriesInstanceUID { get; set; }

        public int SeriesNumber { get; set; }

        public DateTime SeriesDate { get; set; }

        /// <summary>
        /// DICOM modality code (IO, PX, CT, ...).
        /// </summary>
        public string Modality { get; set; }

        public string BodyPartExamined { get; set; }

        public string SeriesDescription { get { return _seriesDescription; } set { _seriesDescription = value; NotifyPropertyChanged("SeriesDescription"); } }

        #endregion

        #region Methods

        /// <summary>
        /// Adds an instance and makes this series its parent.
        /// </summary>
        public new void Add(Instance instance)
        {
            if (instance != null)
            {
                instance.Parent = this;
            }
            base.Add(instance);
        }

        /// <summary>
        /// A new series with the same values, the same parent study and the same instance objects, so changes to
        /// the list of this series do not alter the copy.
        /// </summary>
        public object Clone()
        {
            Series result = new Series();
            result.Parent = Parent;
            result.SeriesID = SeriesID;
            result.StudyIndex = StudyIndex;
            result.SeriesInstanceUID = SeriesInstanceUID;
            result.SeriesNumber = SeriesNumber;
            result.SeriesDate = SeriesDate;
            result.Modality = Modality;
            result.BodyPartExamined = BodyPartExamined;
            result._seriesDescription = _seriesDescription;
            result.AddRange(this);
            return result;
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
