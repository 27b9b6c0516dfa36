/*
 * Holds the user's settings as one shared instance, Handle, which ConfigFile writes to and reads
 * from CommonConfig.xml with XmlSerializer. Load deserializes a fresh CommonConfig, which runs the
 * public constructor and the property setters. It then copies every public read/write property
 * without XmlIgnore onto Handle, and IsLoaded decides whether Save may replace an existing file.
 * The password is XmlIgnore, so Load and Save never touch it; LoadPassword and SavePassword handle
 * it as separate calls. ConfigPath, set in the constructor, also locates the other config files of
 * this module.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ConfigModule
{
    /// <summary>
    /// The user's settings, kept in CommonConfig.xml in the config folder. The connection
    /// password is kept apart, in Password.xml, through LoadPassword and SavePassword.
    /// </summary>
    public class CommonConfig
    {
        #region Fields

        /// <summary>
        /// Built on the type's first use, so ConfigPath is set before AdministratorConfig,
        /// CustomConfig or DatabaseConfig read it for their own file paths.
        /// </summary>
        private static readonly CommonConfig _handle = new CommonConfig();

        /// <summary>
        /// This default is not applied to the thread culture; only the UserDateString setter does
        /// that, for example when Load copies a stored value onto Handle.
        /// </summary>
        private string _userDateString = "yyyy-MM-dd";

        #endregion

        #region Handle

        public static CommonConfig Handle
        {
            get { return _handle; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Public for the XML reader; the program uses Handle.
        /// </summary>
        public CommonConfig()
        {
            // ConfigPath is XmlIgnore, so it is rebuilt from the program folder on every
            // construction and Load never changes it; a program in C:\App\ gives C:\App\Config.
            ConfigPath = Path.Combine(AppPath, "Config");
            // These two lists have private setters, so ConfigFile does not store them even without
            // XmlIgnore; the third date format matches the default UserDateString.
            LanguageList = new List<string> { "English", "Korean" };
            DateFormats = new List<string> { "MM/dd/yyyy", "dd/MM/yyyy", "yyyy-MM-dd" };
            // These lists are stored; on Load the deserialized object's lists are assigned onto
            // Handle in place of these empty ones.
            SelectedFavoriteList = new List<FavoriteType>();
            PrintInfoList = new List<PrintInformation>();
        }

        #endregion

        #region Files

        /// <summary>
        /// The program's folder.
        /// </summary>
        [XmlIgnore]
        public string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// The folder of the config files (Config under the program folder).
        /// </summary>
        [XmlIgnore]
        public string ConfigPath { get; set; }

        /// <summary>
        /// Whether the file holds these values: the last Load read it or a Save wrote it.
        /// </summary>
        [XmlIgnore]
        public bool IsLoaded { get; set; }

        private string FilePath
        {
            get { return Path.Combine(ConfigPath, "CommonConfig.xml"); }
        }

        /// <summary>
        /// Only LoadPassword and SavePassword use this file.
        /// </summary>
        private string PasswordFilePath
        {
            get { return Path.Combine(ConfigPath, "Password.xml"); }
        }

        #endregion

        #region Language and date

        public string Language { get; set; } = "English";

        /// <summary>
        /// The languages of the language table.
        /// </summary>
        [XmlIgnore]
        public List<string> LanguageList { get; private set; }

        [XmlIgnore]
        public List<string> DateFormats { get; private set; }

        /// <summary>
        /// The date format; setting it applies it as the short date pattern of the current culture.
        /// </summary>
        public string UserDateString
        {
            get { return _userDateString; }
            // The value is kept before the culture is touched, so it survives even if applying it
            // throws; null or empty leaves the culture alone. Only the thread running the setter
            // is changed, which during Load is the loading thread, once for the temporary object
            // and again for Handle.
            set
            {
                try
                {
                    _userDateString = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        // A cloned culture is writable, so the pattern is set on the clone and the
                        // clone becomes the thread's culture.
                        CultureInfo culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
                        culture.DateTimeFormat.ShortDatePattern = value;
                        Thread.CurrentThread.CurrentCulture = culture;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }

        public bool UseScreenKeyboardButton { get; set; } = false;

        public string VirtualKeyboardPath { get; set; } = @"C:\Program Files\Common Files\microsoft shared\ink\TabTip.exe";

        public Country SelectedCountry { get; set; } = Country.Unseleted;

        #endregion

        #region Server

        public SERVICETYPE? SelectedServiceType { get; set; } = SERVICETYPE.SQLite;

        public RIOVIEWTYPE SelectedRIOViewType { get; set; } = RIOVIEWTYPE.RIOVIEWSERVER;

        public string WebServerIP { get; set; } = "127.0.0.1";

        public string SQLServerIP { get; set; } = "127.0.0.1";

        public string SelectedRIOViewUserName { get; set; } = string.Empty;

        /// <summary>
        /// Kept apart from the other settings: see LoadPassword and SavePassword.
        /// </summary>
        [XmlIgnore]
        public string SelectedRIOViewPassword { get; set; } = string.Empty;

        #endregion

        #region Institution

        public string InstitutionName { get; set; } = string.Empty;

        public string InstitutionDirector { get; set; } = string.Empty;

        public string InstitutionLogoPath { get; set; } = string.Empty;

        #endregion

        #region General

        public ToothNumberingType ToothNumbering { get; set; } = ToothNumberingType.FDI;

        public string CiphersString { get; set; } = "0.0";

        public UnitOfLengthType UnitOfLength { get; set; } = UnitOfLengthType.MM;

        public DefaultPatientSearchType DefaultPatientSearch { get; set; } = DefaultPatientSearchType.CurrentMonth;

        public IDSearchMatchingType IDSearchMatchingType { get; set; } = IDSearchMatchingType.MidLikeMatching;

        public bool Is_PatientID_KeyPad_Normal { get; set; } = true;

        public bool IsPatientNameDisplayFull { get; set; } = true;

        public PATIENTNAMEFORMAT PatientNameFormat { get; set; } = PATIENTNAMEFORMAT.FACE;

        #endregion

        #region Viewer

        public ThumbnailType ThumbnailType { get; set; } = ThumbnailType.SERIES;

        public bool UseRuler { get; set; } = true;

        public bool ShowImagePosition { get; set; } = true;

        public string FirstManufacture { get; set; } = string.Empty;

        public string SecondManufacture { get; set; } = string.Empty;

        public string ThirdManufacture { get; set; } = string.Empty;

        /// <summary>
        /// ImplantColorName carries this colour to and from the file.
        /// </summary>
        [XmlIgnore]
        public Color ImplantColor { get; set; } = Color.Gray;

        /// <summary>
        /// ImplantColor as it is stored in the file (a colour name or #RRGGBB).
        /// </summary>
        public string ImplantColorName
        {
            get { return ColorTranslator.ToHtml(ImplantColor); }
            // Gray is saved as "Gray" and read back as Gray, and empty also gives Gray; a string
            // FromHtml cannot parse throws during deserialization, so ConfigFile.Load fails and
            // keeps all current values.
            set { ImplantColor = string.IsNullOrEmpty(value) ? Color.Gray : ColorTranslator.FromHtml(value); }
        }

        public string ColorMappingName { get; set; } = "Default";

        public bool IsRejectEnableForViewer { get; set; } = true;

        public bool IsUseFavorite { get; set; } = false;

        public List<FavoriteType> SelectedFavoriteList { get; set; }

        public bool IsFMXViewLastCheck { get; set; } = false;

        public int ViewerThumbnailPatientCount { get; set; } = 5;

        public bool ViewerIsFullScreen { get; set; } = false;

        public double ViewerLeftPosition { get; set; } = 0;

        public double ViewerTopPosition { get; set; } = 0;

        public double ViewerWindowWidth { get; set; } = 1280;

        public double ViewerWindowHeight { get; set; } = 800;

        #endregion

        #region DICOM and print

        public string SpecificCharacterSet { get; set; } = "ISO_IR 192";

        public string LocalAETitle { get; set; } = "RIOVIEW";

        public List<PrintInformation> PrintInfoList { get; set; }

        public bool UseRayPrintProgram { get; set; } = false;

        public string RayPrintProgramPath { get; set; } = @"C:\Ray\RayPrint\RayPrint.exe";

        #endregion

        #region Intraoral acquisition

        public IOSensorType UseIOSensorType { get; set; } = IOSensorType.RIS500;

        public FMXViewMode SelectedFMXViewMode { get; set; } = FMXViewMode.FMXView4;

        public double IOImagePercent { get; set; } = 1;

        public bool UseIOTwainDevice { get; set; } = false;

        public bool UseIOTwainVerticalFlip { get; set; } = false;

        public bool UseIOTwainHorizontalFlip { get; set; } = false;

        public int TwainVersion { get; set; } = 2;

        public bool IsUsePanoCeph { get; set; } = false;

        public bool IsUsePanoCutting { get; set; } = false;

        public bool UseICTwainDevice { get; set; } = false;

        public bool UseICTwainVerticalFlip { get; set; } = false;

        public bool UseICTwainHorizontalFlip { get; set; } = false;

        public bool IsUsedCameraCaptureKey { get; set; } = false;

        public string CameraCaptureKey { get; set; } = string.Empty;

        /// <summary>
        /// The folder of the sensor and camera capture programs.
        /// </summary>
        public string IOAcquisitionPath { get; set; } = @"C:\Ray\RayIO";

        public string IOAcquisitionProcessName { get; set; } = "RayIO.exe";

        public string ICAcquisitionProcessName { get; set; } = "RayIC.exe";

        /// <summary>
        /// Format of the capture program's arguments: {0} patient ID, {1} AE title, {2} IP,
        /// {3} port, {4} patient name, {5} series ID.
        /// </summary>
        public string IOAcquisitionArguments { get; set; } = "{0} {1} {2} {3} \"{4}\" {5}";

        public string IOAcquisitionIP { get; set; } = "127.0.0.1";

        public int IOAcquisitionPort { get; set; } = 104;

        public bool UseRIO { get; set; } = false;

        #endregion

        #region Methods

        /// <summary>
        /// Returns false and keeps current values when the file is missing or unreadable; IsLoaded
        /// keeps the result for Save.
        /// </summary>
        public bool Load()
        {
            IsLoaded = ConfigFile.Load(this, FilePath);
            return IsLoaded;
        }

        /// <summary>
        /// With IsLoaded false and the file present, ConfigFile.Save declines and IsLoaded stays
        /// false until a Load succeeds; with no file it writes one and IsLoaded becomes true.
        /// </summary>
        public void Save()
        {
            // A file this run has written holds these values, so later saves may replace it.
            if (ConfigFile.Save(this, FilePath, IsLoaded))
            {
                IsLoaded = true;
            }
        }

        /// <summary>
        /// Load skips this XmlIgnore property, so this is a separate call. The root element's whole
        /// text becomes the password; a missing file or a logged read error leaves the current
        /// value.
        /// </summary>
        public void LoadPassword()
        {
            try
            {
                if (File.Exists(PasswordFilePath))
                {
                    SelectedRIOViewPassword = XDocument.Load(PasswordFilePath).Root.Value;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Replaces Password.xml whatever IsLoaded is, creating the config folder first; a null
        /// password is written as an empty element.
        /// </summary>
        public void SavePassword()
        {
            try
            {
                Directory.CreateDirectory(ConfigPath);
                new XDocument(new XElement("Password", SelectedRIOViewPassword ?? string.Empty)).Save(PasswordFilePath);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion
    }
}
