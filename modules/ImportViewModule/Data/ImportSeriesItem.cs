using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ray.Aproject.ImportViewModule.Data
{
    /// <summary>
    /// One series found in the import folder: the patient, study and series values read from its
    /// DICOM files, and the files themselves.
    /// </summary>
    public class ImportSeriesItem : INotifyPropertyChanged
    {
        #region Field
        private bool _isChecked = true;
        private List<string> _files = new List<string>();
        private string _fmxLayout = string.Empty;
        #endregion

        #region Event
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Property
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }

        public string PatientID { get; set; }
        public string PatientName { get; set; }
        /// <summary>
        /// The DICOM code (M, F, O) as read.
        /// </summary>
        public string PatientSex { get; set; }
        public DateTime PatientBirth { get; set; }

        public string StudyInstanceUID { get; set; }
        public DateTime StudyDate { get; set; }
        public string StudyID { get; set; }
        public string AccessionNumber { get; set; }
        public string StudyDescription { get; set; }

        public string SeriesInstanceUID { get; set; }
        public int SeriesNumber { get; set; }
        public DateTime SeriesDate { get; set; }
        public string Modality { get; set; }
        public string BodyPartExamined { get; set; }
        public string SeriesDescription { get; set; }

        /// <summary>
        /// The series' DICOM files.
        /// </summary>
        public List<string> Files
        {
            get { return _files; }
        }

        public int FileCount
        {
            get { return _files.Count; }
        }

        /// <summary>
        /// The highest instance number of the series' images (the FMX slot the last one fills).
        /// </summary>
        public int MaxInstanceNumber { get; set; }

        /// <summary>
        /// For an intraoral series, the FMX layout that shows all of its images; empty otherwise.
        /// </summary>
        public string FMXLayout
        {
            get { return _fmxLayout; }
            set
            {
                _fmxLayout = value;
                NotifyPropertyChanged("FMXLayout");
            }
        }
        #endregion

        #region Method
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
