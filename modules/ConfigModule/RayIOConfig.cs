using System.Xml.Serialization;

namespace Ray.Aproject.ConfigModule
{
    /// <summary>
    /// The settings that the intraoral capture program writes into its own sys folder
    /// (ConfigFileName); read back after it exits.
    /// </summary>
    public class RayIOConfig
    {
        #region Fields

        private static readonly RayIOConfig _handle = new RayIOConfig();

        #endregion

        #region Handle

        public static RayIOConfig Handle
        {
            get { return _handle; }
        }

        #endregion

        #region Properties

        [XmlIgnore]
        public string ConfigFileName
        {
            get { return "RayIOConfig.xml"; }
        }

        /// <summary>
        /// The FMX layout (FMXMode as a number) last used by the capture program.
        /// </summary>
        public int ICAcquisitionRecentFMXMode { get; set; } = (int)FMXMode.FMX18;

        #endregion

        #region Methods

        public void Load(string configFilePath)
        {
            ConfigFile.Load(this, configFilePath);
        }

        #endregion
    }
}
