/*
 * Copies the image files of a set of series into a patient/study/series folder tree and reports
 * progress after each file. Export first fills any series that has no instances through
 * AdaptorDataFactory and counts the total. It then builds each series folder with GetSeriesFolder
 * and copies each instance's file as found by GetLocalFile, which tries the local path, then a
 * download, then the server path. Cancel only raises a flag that the copy loop checks before each
 * file; the flag is never reset, so every later export on the same manager reports cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule;

namespace Ray.Aproject.ExportViewModule.ExportManagers
{
    #region Delegates
    /// <summary>
    /// Raised after each copied file with the running count and the total counted before copying
    /// started.
    /// </summary>
    public delegate void ExportProgressEventHandler(int exportedCount, int totalCount);
    #endregion

    /// <summary>
    /// Outcome of Export; every Failed result comes with a reason in ErrorMessage.
    /// </summary>
    public enum ExportResult
    {
        Completed,
        Cancelled,
        Failed
    }

    /// <summary>
    /// Copies the DICOM files of series under a patient/study/series folder tree; the copy can be
    /// cancelled between files.
    /// </summary>
    public class CDExportManager
    {
        #region Field
        /// <summary>
        /// volatile so that a Cancel from another thread is seen by the running copy loop, which
        /// reads the flag before every file.
        /// </summary>
        private volatile bool _isCancelled = false;
        private string _errorMessage = null;
        #endregion

        #region Event
        public event ExportProgressEventHandler ExportProgressEvent;
        #endregion

        #region Property
        /// <summary>
        /// Why the last export failed (null when it did not).
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Stops the running export before its next file.
        /// </summary>
        public void Cancel()
        {
            _isCancelled = true;
        }

        /// <summary>
        /// Copies every image of the series into targetFolder\patient\study\series\ (one export per manager).
        /// </summary>
        public ExportResult Export(IList<Series> seriesList, string targetFolder)
        {
            // Cleared at the start of each export, so a Completed or Cancelled result leaves it
            // null.
            _errorMessage = null;

            try
            {
                if (string.IsNullOrEmpty(targetFolder))
                {
                    _errorMessage = "No export folder.";
                    return ExportResult.Failed;
                }

                List<Series> list = new List<Series>();
                int total = 0;
                // A null seriesList throws here and ends in the catch as Failed. A series with no
                // instances is loaded first; the ref call may hand back a different Series object,
                // and that object is the one copied.
                foreach (Series item in seriesList)
                {
                    Series series = item;
                    if (series.Count == 0)
                    {
                        AdaptorDataFactory.SearchSeriesInformation(ref series);
                    }
                    list.Add(series);
                    // Example: two series of 3 and 5 images give a total of 8, and the progress
                    // event reports 1 through 8.
                    total += series.Count;
                }

                int exported = 0;
                foreach (Series series in list)
                {
                    string folder = GetSeriesFolder(targetFolder, series);
                    // The series folder is created before the cancel check, so a cancellation can
                    // leave an empty folder.
                    Directory.CreateDirectory(folder);

                    foreach (Instance instance in series)
                    {
                        if (_isCancelled)
                        {
                            // Files already copied stay in place after a cancel, and also after a
                            // failure.
                            return ExportResult.Cancelled;
                        }

                        string source = GetLocalFile(instance);
                        if (source == null)
                        {
                            _errorMessage = string.Format("Image not found. - {0}", instance.ImageServerFullPath);
                            // A single missing image stops the whole export with Failed.
                            return ExportResult.Failed;
                        }

                        // An existing file of the same name is overwritten, so two images with the
                        // same file name in one series leave only the last.
                        File.Copy(source, Path.Combine(folder, Path.GetFileName(source)), true);
                        exported++;

                        if (ExportProgressEvent != null)
                        {
                            ExportProgressEvent(exported, total);
                        }
                    }
                }

                // Also reports Cancelled when Cancel came after the last file was copied.
                return _isCancelled ? ExportResult.Cancelled : ExportResult.Completed;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                _errorMessage = ex.Message;
                return ExportResult.Failed;
            }
        }

        /// <summary>
        /// The folder of a series under root: patient (ID_name), study (date_ID), series (number_modality).
        /// </summary>
        public static string GetSeriesFolder(string root, Series series)
        {
            Study study = series.Parent;
            Patient patient = study != null ? study.Parent : null;

            // Example: patient 123 named DOE^JOHN, a StudyDate of MinValue with an empty StudyID
            // and StudyIndex 7, and series number 0 with SeriesID 42 and modality IO give
            // root\123_DOE JOHN\00000000_7\42_IO after ToFolderName.
            string patientFolder = patient != null ? patient.PatientID + "_" + patient.PatientName : "Unknown";
            string studyFolder = study != null
                ? (study.StudyDate != DateTime.MinValue ? study.StudyDate.ToString("yyyyMMdd") : "00000000") + "_" + (string.IsNullOrEmpty(study.StudyID) ? study.StudyIndex.ToString() : study.StudyID)
                : "Unknown";
            string seriesFolder = (series.SeriesNumber > 0 ? series.SeriesNumber : series.SeriesID) + "_" + series.Modality;

            return Path.Combine(root, ToFolderName(patientFolder), ToFolderName(studyFolder), ToFolderName(seriesFolder));
        }

        /// <summary>
        /// The local file of an image, downloaded from the image volume first when it is not here yet;
        /// null when there is none.
        /// </summary>
        public static string GetLocalFile(Instance instance)
        {
            try
            {
                // Order of preference: the existing local copy, then a download into ImagePath,
                // then a readable server path. Any exception is logged and gives null.
                if (!string.IsNullOrEmpty(instance.ImagePath) && File.Exists(instance.ImagePath))
                {
                    return instance.ImagePath;
                }

                if (!string.IsNullOrEmpty(instance.ImageServerFullPath) && !string.IsNullOrEmpty(instance.ImagePath))
                {
                    // Locking on the instance's object keeps two threads from downloading the same
                    // image at once; File.Exists confirms that the download left a file.
                    lock (instance.LockObject)
                    {
                        if (AdaptorDataFactory.DownloadFile(!AdministratorConfig.Handle.IsUpload, instance.ImageServerFullPath, instance.ImagePath, false)
                            && File.Exists(instance.ImagePath))
                        {
                            return instance.ImagePath;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(instance.ImageServerFullPath) && File.Exists(instance.ImageServerFullPath))
                {
                    return instance.ImageServerFullPath;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// The images of the study, series by series; series not loaded yet are read first.
        /// </summary>
        public static List<Instance> GetStudyInstances(Study study)
        {
            List<Instance> result = new List<Instance>();
            // A null study gives an empty list.
            for (int i = 0; study != null && i < study.Count; i++)
            {
                Series series = study[i];
                if (series.Count == 0)
                {
                    AdaptorDataFactory.SearchSeriesInformation(ref series);
                }
                result.AddRange(series);
            }
            return result;
        }
        #endregion

        #region Private Method
        private static string ToFolderName(string name)
        {
            // Invalid file-name characters become '_' first, then '^' becomes a space; for
            // example, "A:B^C" gives "A_B C". Text left empty after trimming becomes "_", so
            // Path.Combine never receives an empty segment.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            name = name.Replace('^', ' ').Trim();
            return name.Length > 0 ? name : "_";
        }
        #endregion
    }
}
