using System.IO;
using System.Xml.Serialization;

namespace Ray.Aproject.ConfigModule
{
    /// <summary>
    /// Settings for the program that starts RIOView, kept in CustomConfig.xml in the config folder.
    /// </summary>
    public class CustomConfig
    {
        #region Enum

        /// <summary>
        /// How a patient passed by the calling program is handled: ExpertDUO fills the search
        /// fields, Reference opens an existing patient directly.
        /// </summary>
        public enum RIOViewCallType
        {
            Normal = 0,
            ExpertDUO,
            Reference
        }

        #endregion

        #region Fields

        private static readonly CustomConfig _handle = new CustomConfig();

        #endregion

        #region Handle

        public static CustomConfig Handle
        {
            get { return _handle; }
        }

        #endregion

        #region Properties

        [XmlIgnore]
        public bool IsLoaded { get; set; }

        public bool IsUseAccount { get; set; } = false;

        public RIOViewCallType RIOViewCallCondition { get; set; } = RIOViewCallType.Normal;

        private string FilePath
        {
            get { return Path.Combine(CommonConfig.Handle.ConfigPath, "CustomConfig.xml"); }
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
