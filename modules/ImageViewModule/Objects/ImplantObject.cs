namespace Ray.Aproject.ImageViewModule.Objects
{
    /// <summary>
    /// One implant model: its manufacturer, type name, length and diameter (mm).
    /// The implant tool draws it on the image with this length and diameter.
    /// </summary>
    public class ImplantObject
    {
        #region Fields
        protected string _manufacturerName;
        protected string _typeName;
        protected double _length;
        protected double _diameter;
        #endregion

        #region Constructor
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
        }

        public string TypeName
        {
            get { return _typeName; }
        }

        /// <summary>
        /// Length in mm.
        /// </summary>
        public double Length
        {
            get { return _length; }
        }

        /// <summary>
        /// Diameter in mm.
        /// </summary>
        public double Diameter
        {
            get { return _diameter; }
        }
        #endregion
    }
}
