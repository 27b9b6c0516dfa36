using System;
using System.IO;
using System.Linq;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;

namespace Ray.Aproject.WebServiceAdaptorModule
{
    /// <summary>
    /// Makes the information objects, fills a patient's tree from the database, and copies files between the
    /// image volume and this program's local folders. A path in the volume is either full (as the server sees it)
    /// or relative to the active volume; on a client (isLocal false) a drive path on the server is reached through
    /// the server's administrative share (\\WebServerIP\C$\...).
    /// </summary>
    public static class AdaptorDataFactory
    {
        #region Create

        public static PatientInformation CreatePatientInformation()
        {
            PatientInformation info = new PatientInformation();
            info.PatientIndex = -1;
            info.PatientSex = -1;
            info.PatientBirth = DateTime.MinValue;
            return info;
        }

        public static MWLInformation CreateMWLInformation()
        {
            return new MWLInformation();
        }

        public static MWLInformation CreateMWLInformation(long mwlID, long patientIndex, string requestingPhysician, string requestedProcedureID, string scheduledProcedureStepID)
        {
            MWLInformation info = new MWLInformation();
            info.MWLID = mwlID;
            info.PatientIndex = patientIndex;
            info.RequestingPhysician = requestingPhysician;
            info.RequestedProcedureID = requestedProcedureID;
            info.ScheduledProcedureStepID = scheduledProcedureStepID;
            return info;
        }

        /// <summary>
        /// A volume with no field set (a search filter that matches every volume).
        /// </summary>
        public static VolumeInformation CreateVolumeInformation()
        {
            return new VolumeInformation();
        }

        #endregion

        #region Patient tree

        /// <summary>
        /// Loads the patient's studies (without series): all of them for studyIndex -1, which replace the ones it
        /// holds, otherwise only that study, which is added or replaces the one with the same index.
        /// </summary>
        public static bool SearchPatientInformation(ref Patient patient, long studyIndex)
        {
            try
            {
                if (patient == null)
                {
                    return false;
                }

                Study find = new Study();
                find.PatientIndex = patient.PatientIndex;
                find.StudyIndex = studyIndex;
                Study[] studies;
                if (!DataConnector.Handle.SearchStudy(find, out studies))
                {
                    return false;
                }

                if (studyIndex < 0)
                {
                    patient.Clear();
                }
                foreach (Study study in studies)
                {
                    patient.RemoveAll(p => p.StudyIndex == study.StudyIndex);
                    patient.Add(study);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Loads the study's series (without images) in place of the ones it holds.
        /// </summary>
        public static bool SearchStudyInformationForStandAlone(ref Study study)
        {
            try
            {
                if (study == null)
                {
                    return false;
                }

                Series find = new Series();
                find.StudyIndex = study.StudyIndex;
                Series[] list;
                if (!DataConnector.Handle.SearchSeries(find, out list))
                {
                    return false;
                }

                study.Clear();
                foreach (Series series in list)
                {
                    study.Add(series);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Loads the series' images in place of the ones it holds. ImageServerFullPath is the file in its volume;
        /// ImagePath is the same file when the volume is on this machine, otherwise its copy under Temp\Image.
        /// </summary>
        public static bool SearchSeriesInformation(ref Series series)
        {
            try
            {
                if (series == null)
                {
                    return false;
                }

                InstanceInformation find = new InstanceInformation();
                find.SeriesID = series.SeriesID;
                InstanceInformation[] list;
                VolumeInformation[] volumes = null;
                if (!DataConnector.Handle.SearchInstance(find, out list) || !DataConnector.Handle.SearchVolume(new VolumeInformation(), ref volumes))
                {
                    return false;
                }

                bool isLocal = IsLocalStorage;
                series.Clear();
                foreach (InstanceInformation info in list)
                {
                    VolumeInformation volume = volumes.FirstOrDefault(v => v.VolumeID == info.VolumeID);
                    string relative = info.ImagePath ?? string.Empty;

                    Instance instance = new Instance();
                    instance.InstanceID = info.InstanceID;
                    instance.InstanceNumber = info.InstanceNumber;
                    instance.BodyPartExamined = info.BodyPartExamined ?? series.BodyPartExamined;
                    instance.AcquisitionDate = info.AcquisitionDate;
                    instance.Tag = info.Tag ?? string.Empty;
                    instance.ImageServerFullPath = volume != null && !string.IsNullOrEmpty(volume.LocalPath) ? Path.Combine(volume.LocalPath, relative) : relative;
                    instance.ImagePath = isLocal
                        ? GetStoragePath(instance.ImageServerFullPath, true)
                        : Path.Combine(AdministratorConfig.Handle.AppPath, "Temp", "Image", info.InstanceID.ToString() + "_" + Path.GetFileName(relative.Replace('\\', '/')));
                    series.Add(instance);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        #endregion

        #region Files

        /// <summary>
        /// Copies a file of the volume to a local path. A local file that exists already is kept unless overwrite
        /// is set; when both paths are the same file nothing is copied.
        /// </summary>
        public static bool DownloadFile(bool isLocal, string serverPath, string localPath, bool overwrite)
        {
            try
            {
                if (string.IsNullOrEmpty(serverPath) || string.IsNullOrEmpty(localPath))
                {
                    return false;
                }
                if (!overwrite && File.Exists(localPath))
                {
                    return true;
                }

                string source = GetStoragePath(serverPath, isLocal);
                if (string.IsNullOrEmpty(source) || !File.Exists(source))
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("DownloadFile: no file - {0}", source));
                    return false;
                }
                if (string.Equals(Path.GetFullPath(source), Path.GetFullPath(localPath), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                string folder = Path.GetDirectoryName(Path.GetFullPath(localPath));
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.Copy(source, localPath, true);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Copies a local file into the active volume at the relative path; answers the file's full path in the
        /// volume (as stored), or null when it failed.
        /// </summary>
        public static string UploadFileToStorage(string localFile, string relativePath)
        {
            try
            {
                VolumeInformation volume = GetActiveVolume();
                if (volume == null || string.IsNullOrEmpty(volume.LocalPath) || string.IsNullOrEmpty(localFile) || !File.Exists(localFile))
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("UploadFileToStorage: no volume or no file - {0}", localFile));
                    return null;
                }

                string stored = Path.Combine(volume.LocalPath, relativePath);
                string target = GetStoragePath(stored, IsLocalStorage);
                string folder = Path.GetDirectoryName(target);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.Copy(localFile, target, true);
                return stored;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Whether the image volume is reached as it is stored (this machine is the server, no upload).
        /// </summary>
        internal static bool IsLocalStorage
        {
            get { return !AdministratorConfig.Handle.IsUpload; }
        }

        /// <summary>
        /// The active image volume (VolumeState 1), null when there is none.
        /// </summary>
        internal static VolumeInformation GetActiveVolume()
        {
            VolumeInformation find = new VolumeInformation();
            find.VolumeState = 1;
            VolumeInformation[] volumes = null;
            if (DataConnector.Handle.SearchVolume(find, ref volumes) && volumes != null && volumes.Length > 0)
            {
                return volumes[0];
            }
            return null;
        }

        /// <summary>
        /// The path this machine opens for a path in the volume: relative paths are put under the active volume,
        /// and on a client a drive path of the server goes through the server's administrative share.
        /// </summary>
        internal static string GetStoragePath(string path, bool isLocal)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            bool isDrivePath = path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/');
            if (!isDrivePath && !Path.IsPathRooted(path))
            {
                VolumeInformation volume = GetActiveVolume();
                if (volume == null || string.IsNullOrEmpty(volume.LocalPath))
                {
                    return null;
                }
                path = Path.Combine(volume.LocalPath, path);
                isDrivePath = path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':';
            }

            if (!isLocal && isDrivePath)
            {
                path = string.Format(@"\\{0}\{1}${2}", CommonConfig.Handle.WebServerIP, path[0], path.Substring(2));
            }
            return path;
        }

        #endregion
    }
}
