using System;
using System.IO;
using System.Xml.Serialization;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ConfigModule
{
    /// <summary>
    /// The administrator's settings (log mode, upload mode, program identity), kept in
    /// AdministratorConfig.xml in the config folder.
    /// </summary>
    public class AdministratorConfig
    {
        #region Fields

        private static readonly AdministratorConfig _handle = new AdministratorConfig();

        #endregion

        #region Handle

        public static AdministratorConfig Handle
        {
            get { return _handle; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The program's folder.
        /// </summary>
        [XmlIgnore]
        public string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        [XmlIgnore]
        public bool IsLoaded { get; set; }

        /// <summary>
        /// The entries that the text log lets through.
        /// </summary>
        public LogWriter.LOG_TYPE LogMode { get; set; } = LogWriter.LOG_TYPE.WARNING;

        /// <summary>
        /// Whether image files are uploaded to a remote volume (the server is not this machine).
        /// </summary>
        public bool IsUpload { get; set; } = false;

        public bool IsScanner { get; set; } = false;

        public string MachineModelName { get; set; } = string.Empty;

        public string SWName { get; set; } = string.Empty;

        public string SWVersion { get; set; } = string.Empty;

        public string IOVersion { get; set; } = string.Empty;

        private string FilePath
        {
            get { return Path.Combine(CommonConfig.Handle.ConfigPath, "AdministratorConfig.xml"); }
        }

        #endregion

        #region Methods

        public bool Load()
        {
            IsLoaded = ConfigFile.Load(this, FilePath);
            return IsLoaded;
        }

        public void Save()
        {
            if (ConfigFile.Save(this, FilePath, IsLoaded))
            {
                IsLoaded = true;
            }
        }

        #endregion
    }
}
