using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ray.Aproject.DicomAdaptorModule.Data
{
    /// <summary>
    /// A study of a patient and its series. Each series' Parent is this study.
    /// An index of -1 means "not stored yet" (or, in a search filter, "any").
    /// </summary>
    public class Study : List<Series>, INotifyPropertyChanged
    {
        #region Fields

        private string _studyDescription = string.Empty;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        public Study()
        {
            StudyIndex = -1;
            PatientIndex = -1;
            StudyDate = DateTime.MinValue;
        }

        #endregion

        #region Properties

        public Patient Parent { get; set; }

        public long StudyIndex { get; set; }

        public long PatientIndex { get; set; }

        public string StudyInstanceUID { get; set; }

        public DateTime StudyDate { get; set; }

        public string StudyID { get; set; }

        public string AccessionNumber { get; set; }

        public string StudyDescription { get { return _studyDescription; } set { _studyDescription = value; NotifyPropertyChanged("StudyDescription"); } }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a series and makes this study its parent.
        /// </summary>
        public new void Add(Series series)
        {
            if (series != null)
            {
                series.Parent = this;
            }
            base.Add(series);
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
