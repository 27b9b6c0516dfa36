namespace Ray.Aproject.ImageViewModule.Objects
{
    using System.ComponentModel;

    /// <summary>
    /// One implant model: its manufacturer, type name, length and diameter (mm).
    /// The implant tool draws it on the image with this length and diameter.
    /// </summary>
    public class ImplantObject : INotifyPropertyChanged
    {
        #region Fields
        protected string _manufacturerName;
        protected string _typeName;
        protected double _length;
        protected double _diameter;
        #endregion

        #region Constructor
        public ImplantObject()
        {
            _manufacturerName = string.Empty;
            _typeName = string.Empty;
        }

        public ImplantObject(string manufacturerName, string typeName, double length, double diameter)
        {
            _manufacturerName = manufacturerName;
            _typeName = typeName;
            _length = length;
            _diameter = diameter;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Manufacturer name ("Custom" for the user's own implants).
        /// </summary>
        public string ManufacturerName
        {
            get { return _manufacturerName; }
            set
            {
                _manufacturerName = value;
                NotifyPropertyChanged("ManufacturerName");
            }
        }

        /// <summary>
        /// Model (type) name.
        /// </summary>
        public string TypeName
        {
            get { return _typeName; }
            set
            {
                _typeName = value;
                NotifyPropertyChanged("TypeName");
            }
        }

        /// <summary>
        /// Length in mm.
        /// </summary>
        public double Length
        {
            get { return _length; }
            set
            {
                _length = value;
                NotifyPropertyChanged("Length");
            }
        }

        /// <summary>
        /// Diameter in mm.
        /// </summary>
        public double Diameter
        {
            get { return _diameter; }
            set
            {
                _diameter = value;
                NotifyPropertyChanged("Diameter");
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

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
