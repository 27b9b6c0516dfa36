namespace Ray.Aproject.ImageViewModule.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using Ray.Aproject.ConfigModule;
    using Ray.Aproject.ImageViewModule.Objects;
    using Ray.Aproject.LogModule;

    /// <summary>
    /// Raised when the implant that the implant tool places changes.
    /// </summary>
    /// <param name="beforeImplant">the implant chosen before</param>
    /// <param name="newImplant">the implant chosen now (null when none)</param>
    public delegate void ImplantSelectionChangedHandler(ImplantObject beforeImplant, ImplantObject newImplant);

    /// <summary>
    /// Raised when the manufacturer list has been (re)loaded.
    /// </summary>
    public delegate void ManufactureListLoadedEventHandler();

    /// <summary>
    /// Implant selection panel: the manufacturers and implant models read from the implant data
    /// file shipped beside the program, and the implant the implant tool places.
    /// Catalogue implants and custom implants (manufacturer "Custom") are chosen separately; the
    /// "Etc" check switches to the custom list.
    /// </summary>
    public class ImplantSelectingViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Constants
        /// <summary>
        /// Implant data file name (beside the program). One implant a line:
        /// Manufacturer,TypeName,Length,Diameter (mm, '.' as decimal point). Lines that do not
        /// parse (the header) are skipped.
        /// </summary>
        public const string IMPLANT_DATA_FILE = "ImplantData.csv";

        /// <summary>
        /// Manufacturer name of the custom implants (compared ignoring case).
        /// </summary>
        public const string CUSTOM_MANUFACTURE = "Custom";
        #endregion

        #region Fields
        protected string _implantDataPath;
        protected ObservableCollection<string> _manufactures;
        protected ObservableCollection<ImplantObject> _implantItems;
        protected ObservableCollection<ImplantObject> _customImplantItems;
        protected ObservableCollection<ImplantObject> _manufactureImplantItems;
        protected string _selectedManufacture;
        protected ImplantObject _selectedImplant;
        protected ImplantObject _selectedCustomImplant;
        protected bool _isCheckedEtc;
        protected bool _isRefreshing;
        #endregion

        #region Events
        public event ImplantSelectionChangedHandler ImplantSelectionChanged;
        public event ManufactureListLoadedEventHandler ManufactureLoadedEvent;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructor
        public ImplantSelectingViewModel()
        {
            try
            {
                _implantDataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IMPLANT_DATA_FILE);
                _manufactures = new ObservableCollection<string>();
                _implantItems = new ObservableCollection<ImplantObject>();
                _customImplantItems = new ObservableCollection<ImplantObject>();
                _manufactureImplantItems = new ObservableCollection<ImplantObject>();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Path of the implant data file that ImplantDataSearch reads.
        /// </summary>
        public string ImplantDataPath
        {
            get { return _implantDataPath; }
            set { _implantDataPath = value; }
        }

        /// <summary>
        /// Catalogue manufacturers: the favourite ones (configuration) first, then file order.
        /// </summary>
        public ObservableCollection<string> Manufactures
        {
            get { return _manufactures; }
        }

        /// <summary>
        /// Every catalogue implant of every manufacturer.
        /// </summary>
        public ObservableCollection<ImplantObject> ImplantItems
        {
            get { return _implantItems; }
        }

        /// <summary>
        /// Custom implants (manufacturer "Custom").
        /// </summary>
        public ObservableCollection<ImplantObject> CustomImplantItems
        {
            get { return _customImplantItems; }
        }

        /// <summary>
        /// Catalogue implants of the selected manufacturer (the list the view shows).
        /// </summary>
        public ObservableCollection<ImplantObject> ManufactureImplantItems
        {
            get { return _manufactureImplantItems; }
        }

        /// <summary>
        /// Manufacturer whose models are shown.
        /// </summary>
        public string SelectedManufacture
        {
            get { return _selectedManufacture; }
            set
            {
                try
                {
                    if (_selectedManufacture == value)
                    {
                        return;
                    }

                    _selectedManufacture = value;
                    FillManufactureImplantItems();
                    NotifyPropertyChanged("SelectedManufacture");
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Chosen catalogue implant. Choosing one turns the "Etc" (custom) check off.
        /// </summary>
        public ImplantObject SelectedImplant
        {
            get { return _selectedImplant; }
            set
            {
                try
                {
                    // The list is being refilled: the view clearing its selection is ignored.
                    if (_isRefreshing || _selectedImplant == value)
                    {
                        return;
                    }

                    ImplantObject before = this.CurrentImplant;

                    if (value != null)
                    {
                        SelectedManufacture = value.ManufacturerName;
                        _isCheckedEtc = false;
                    }
                    _selectedImplant = value;

                    NotifyPropertyChanged("SelectedImplant");
                    NotifyPropertyChanged("IsCheckedEtc");
                    RaiseImplantSelectionChanged(before);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Chosen custom implant. Choosing one turns the "Etc" check on and clears the catalogue
        /// choice.
        /// </summary>
        public ImplantObject SelectedCustomImplant
        {
            get { return _selectedCustomImplant; }
            set
            {
                try
                {
                    if (_isRefreshing || _selectedCustomImplant == value)
                    {
                        return;
                    }

                    ImplantObject before = this.CurrentImplant;

                    _selectedCustomImplant = value;
                    if (value != null)
                    {
                        _isCheckedEtc = true;
                        _selectedImplant = null;
                    }

                    NotifyPropertyChanged("SelectedCustomImplant");
                    NotifyPropertyChanged("SelectedImplant");
                    NotifyPropertyChanged("IsCheckedEtc");
                    RaiseImplantSelectionChanged(before);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// "Etc" check: the custom implant list is used. Checking it clears the catalogue choice.
        /// </summary>
        public bool IsCheckedEtc
        {
            get { return _isCheckedEtc; }
            set
            {
                try
                {
                    if (_isCheckedEtc == value)
                    {
                        return;
                    }

                    ImplantObject before = this.CurrentImplant;

                    _isCheckedEtc = value;
                    if (value)
                    {
                        _selectedImplant = null;
                    }

                    NotifyPropertyChanged("IsCheckedEtc");
                    NotifyPropertyChanged("SelectedImplant");
                    RaiseImplantSelectionChanged(before);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// The implant the implant tool places: the custom one when "Etc" is checked, otherwise
        /// the catalogue one.
        /// </summary>
        public ImplantObject CurrentImplant
        {
            get { return _isCheckedEtc ? _selectedCustomImplant : _selectedImplant; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the implant data file into the manufacturer and implant lists, clears the
        /// choices and raises ManufactureLoadedEvent. An unreadable file leaves the lists empty.
        /// </summary>
        public void ImplantDataSearch()
        {
            try
            {
                List<ImplantObject> catalogue = new List<ImplantObject>();
                List<ImplantObject> custom = new List<ImplantObject>();
                List<string> manufactures = new List<string>();

                try
                {
                    foreach (string line in File.ReadAllLines(_implantDataPath))
                    {
                        ImplantObject implant = ParseImplant(line);
                        if (implant == null)
                        {
                            continue;
                        }

                        if (string.Equals(implant.ManufacturerName, CUSTOM_MANUFACTURE, StringComparison.OrdinalIgnoreCase))
                        {
                            custom.Add(implant);
                        }
                        else
                        {
                            catalogue.Add(implant);
                            if (!manufactures.Contains(implant.ManufacturerName))
                            {
                                manufactures.Add(implant.ManufacturerName);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The lists stay empty when the file cannot be read.
                    LogWriter.WriteException(ex);
                    catalogue.Clear();
                    custom.Clear();
                    manufactures.Clear();
                }

                // The configured favourite manufacturers come first, in their order.
                List<string> favorites = new List<string>();
                try
                {
                    favorites.Add(CommonConfig.Handle.FirstManufacture);
                    favorites.Add(CommonConfig.Handle.SecondManufacture);
                    favorites.Add(CommonConfig.Handle.ThirdManufacture);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
                for (int i = favorites.Count - 1; i >= 0; i--)
                {
                    if (!string.IsNullOrEmpty(favorites[i]) && manufactures.Remove(favorites[i]))
                    {
                        manufactures.Insert(0, favorites[i]);
                    }
                }

                ImplantObject before = this.CurrentImplant;

                _isRefreshing = true;
                _selectedImplant = null;
                _selectedCustomImplant = null;
                _implantItems.Clear();
                _customImplantItems.Clear();
                _manufactures.Clear();
                foreach (ImplantObject implant in catalogue)
                {
                    _implantItems.Add(implant);
                }
                foreach (ImplantObject implant in custom)
                {
                    _customImplantItems.Add(implant);
                }
                foreach (string manufacture in manufactures)
                {
                    _manufactures.Add(manufacture);
                }
                _isRefreshing = false;

                _selectedManufacture = manufactures.Count > 0 ? manufactures[0] : null;
                FillManufactureImplantItems();
                NotifyPropertyChanged("SelectedManufacture");

                NotifyPropertyChanged("SelectedImplant");
                NotifyPropertyChanged("SelectedCustomImplant");
                RaiseImplantSelectionChanged(before);

                if (ManufactureLoadedEvent != null)
                {
                    ManufactureLoadedEvent();
                }
            }
            catch (Exception ex)
            {
                _isRefreshing = false;
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// One data line to an implant; null when the line does not hold one.
        /// </summary>
        protected ImplantObject ParseImplant(string line)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    return null;
                }

                string[] values = line.Split(',');
                double length;
                double diameter;

                if (values.Length < 4
                    || string.IsNullOrWhiteSpace(values[0])
                    || !double.TryParse(values[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out length)
                    || !double.TryParse(values[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out diameter))
                {
                    return null;
                }

                return new ImplantObject(values[0].Trim(), values[1].Trim(), length, diameter);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Refills the shown list with the selected manufacturer's models.
        /// </summary>
        protected void FillManufactureImplantItems()
        {
            try
            {
                _isRefreshing = true;
                _manufactureImplantItems.Clear();
                foreach (ImplantObject implant in _implantItems)
                {
                    if (implant.ManufacturerName == _selectedManufacture)
                    {
                        _manufactureImplantItems.Add(implant);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                _isRefreshing = false;
            }
        }

        protected void RaiseImplantSelectionChanged(ImplantObject before)
        {
            ImplantObject current = this.CurrentImplant;
            if (before != current && ImplantSelectionChanged != null)
            {
                ImplantSelectionChanged(before, current);
            }
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Dispose()
        {
            try
            {
                ImplantSelectionChanged = null;
                ManufactureLoadedEvent = null;
                _manufactureImplantItems.Clear();
                _implantItems.Clear();
                _customImplantItems.Clear();
                _manufactures.Clear();
                _selectedImplant = null;
                _selectedCustomImplant = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion
    }
}
