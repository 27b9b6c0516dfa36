using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ConfigModule
{
    /// <summary>
    /// Reads and writes one config object as an XML file (XmlSerializer). Loading copies every
    /// stored property of the read object onto the target, so a config keeps its values when the
    /// file is missing or cannot be read.
    /// </summary>
    internal static class ConfigFile
    {
        internal static bool Load(object target, string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.INFORM, string.Format("Config file not found, defaults kept - {0}", filePath));
                    return false;
                }

                object loaded;
                XmlSerializer serializer = new XmlSerializer(target.GetType());
                using (FileStream stream = File.OpenRead(filePath))
                {
                    loaded = serializer.Deserialize(stream);
                }

                foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (IsStored(property))
                    {
                        property.SetValue(target, property.GetValue(loaded, null), null);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("Failed to load config file, defaults kept - {0}", filePath));
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the file. A file that exists but failed to load (isLoaded false) is not
        /// overwritten, so a broken file is kept until the user saves the settings again.
        /// </summary>
        internal static bool Save(object source, string filePath, bool isLoaded)
        {
            try
            {
                if (!isLoaded && File.Exists(filePath))
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("Config was not loaded, file not overwritten - {0}", filePath));
                    return false;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                XmlSerializer serializer = new XmlSerializer(source.GetType());
                using (FileStream stream = File.Create(filePath))
                {
                    serializer.Serialize(stream, source);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        private static bool IsStored(PropertyInfo property)
        {
            return property.CanRead && property.CanWrite && property.GetSetMethod() != null
                && property.GetIndexParameters().Length == 0
                && !Attribute.IsDefined(property, typeof(XmlIgnoreAttribute));
        }
    }
}
