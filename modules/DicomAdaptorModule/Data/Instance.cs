using System;
using System.ComponentModel;

namespace Ray.Aproject.DicomAdaptorModule.Data
{
    /// <summary>
    /// One image of a series. ImageServerFullPath is the file in its image volume, ImagePath the local copy the
    /// viewer reads (both the same path when the volume is on this machine and no copy is needed).
    /// </summary>
    public class Instance : INotifyPropertyChanged
    {
        #region Fields

        private readonly object _lockObject = new object();
        private string _tag = string.Empty;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        public Instance()
        {
            InstanceID = -1;
            AcquisitionDate = DateTime.MinValue;
        }

        #endregion

        #region Properties

        public Series Parent { get; set; }

        public long InstanceID { get; set; }

        public int InstanceNumber { get; set; }

        /// <summary>
        /// The local file the viewer loads.
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// The file in the image volume (a local or UNC path).
        /// </summary>
        public string ImageServerFullPath { get; set; }

        public string BodyPartExamined { get; set; }

        public DateTime AcquisitionDate { get; set; }

        /// <summary>
        /// The image's own settings as XML text without declaration, e.g.
        /// &lt;Tag&gt;&lt;Windowing&gt;&lt;Width&gt;4096&lt;/Width&gt;&lt;Center&gt;2048&lt;/Center&gt;&lt;/Windowing&gt;&lt;/Tag&gt;.
        /// </summary>
        public string Tag { get { return _tag; } set { _tag = value; NotifyPropertyChanged("Tag"); } }

        /// <summary>
        /// Locked while the image file is written, so two callers do not write it at once.
        /// </summary>
        public object LockObject { get { return _lockObject; } }

        #endregion

        #region Methods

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
