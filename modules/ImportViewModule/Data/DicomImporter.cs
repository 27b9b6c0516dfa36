/*
 * Imports DICOM files from a folder in two steps. Scan reads every file under the folder, skips
 * those that cannot be used, and groups the rest into ImportSeriesItem entries keyed by study and
 * series UID. Import then walks the checked items: for each it finds or adds the patient, study
 * and series rows through DataConnector.Handle, copies each new image file into storage under a
 * path built from their indexes, and adds its instance row. ErrorMessage, SkippedCount and
 * ImportedStudies hold the outcome of the last call, and ImportProgressEvent reports each file
 * processed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Ray.Aproject.DicomAdaptorModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;

namespace Ray.Aproject.ImportViewModule.Data
{
    #region Delegates
    /// <summary>
    /// importedCount is the number of files handled so far across all checked series, including
    /// files already in the database; totalCount is the sum of FileCount over the checked series.
    /// </summary>
    public delegate void ImportProgressEventHandler(int importedCount, int totalCount);
    #endregion

    /// <summary>
    /// Reads the DICOM files of a folder and adds their patients, studies, series and images to the
    /// database, copying the files into the active image volume. A patient, study, series or image
    /// that is there already (same patient ID, study, series or SOP instance UID) is used, not added again.
    /// </summary>
    public class DicomImporter
    {
        #region Field
        /// <summary>
        /// Reset to null at the start of Scan and Import, and set to the message of the last
        /// failure or exception.
        /// </summary>
        private string _errorMessage = null;
        private int _skippedCount = 0;
        /// <summary>
        /// Pairs of (patient index, study index). Each Import clears the list and fills it even
        /// when it stops on a failure, so callers can see which studies got rows.
        /// </summary>
        private List<KeyValuePair<long, long>> _importedStudies = new List<KeyValuePair<long, long>>();
        #endregion

        #region Event
        public event ImportProgressEventHandler ImportProgressEvent;
        #endregion

        #region Property
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        /// <summary>
        /// Files of the last Scan that were not DICOM images with a patient ID and the three UIDs.
        /// </summary>
        public int SkippedCount
        {
            get { return _skippedCount; }
        }

        /// <summary>
        /// The studies (patient index, study index) of the series the last Import went through, each once.
        /// </summary>
        public List<KeyValuePair<long, long>> ImportedStudies
        {
            get { return _importedStudies; }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// The series found in the folder and its subfolders, in the order their first file was found.
        /// </summary>
        public List<ImportSeriesItem> Scan(string folder)
        {
            List<ImportSeriesItem> result = new List<ImportSeriesItem>();
            Dictionary<string, ImportSeriesItem> bySeries = new Dictionary<string, ImportSeriesItem>();
            _skippedCount = 0;
            _errorMessage = null;

            try
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    _errorMessage = "Folder not found.";
                    return result;
                }

                // Every file under the folder, sorted case-insensitively by full path, so the
                // series order of the result and the file order within each series follow this
                // sort rather than the file system's.
                List<string> files = new List<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.OrdinalIgnoreCase);

                foreach (string file in files)
                {
                    // DICOMDIR files are passed over without counting toward SkippedCount.
                    if (string.Equals(Path.GetFileName(file), "DICOMDIR", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    RayDicomFile dicom = RayDicomFile.CreateHandle();
                    // A file counts as skipped when it cannot be loaded, when its patient ID is
                    // blank or whitespace, when any of the three UIDs is empty, or when it has no
                    // pixel data.
                    if (!dicom.Load(file)
                        || string.IsNullOrWhiteSpace(dicom.PatientID)
                        || string.IsNullOrEmpty(dicom.StudyInstanceUID)
                        || string.IsNullOrEmpty(dicom.SeriesInstanceUID)
                        || string.IsNullOrEmpty(dicom.SOPInstanceUID)
                        || dicom.PixelData == null)
                    {
                        _skippedCount++;
                        continue;
                    }

                    // Study and series UID together identify a series: two files with study A and
                    // series 1 share one item, while series 1 under study B gets its own. The
                    // item's patient and study fields come from the first file with that key.
                    string key = dicom.StudyInstanceUID + "|" + dicom.SeriesInstanceUID;
                    ImportSeriesItem item;
                    if (!bySeries.TryGetValue(key, out item))
                    {
                        item = new ImportSeriesItem();
                        item.PatientID = dicom.PatientID.Trim();
                        item.PatientName = dicom.PatientName;
                        item.PatientSex = dicom.PatientSex;
                        item.PatientBirth = RayDataConvert.ConvertToDateTime(dicom.PatientBirthDate);
                        item.StudyInstanceUID = dicom.StudyInstanceUID;
                        item.StudyDate = RayDataConvert.ConvertToDateTime(dicom.StudyDate, dicom.StudyTime);
                        item.StudyID = dicom.StudyID;
                        item.AccessionNumber = dicom.AccessionNumber;
                        item.StudyDescription = dicom.StudyDescription;
                        item.SeriesInstanceUID = dicom.SeriesInstanceUID;
                        item.SeriesNumber = ToInt(dicom.SeriesNumber);
                        item.SeriesDate = RayDataConvert.ConvertToDateTime(dicom.SeriesDate);
                        item.Modality = dicom.Modality;
                        item.BodyPartExamined = dicom.BodyPartExamined;
                        item.SeriesDescription = dicom.SeriesDescription;
                        bySeries.Add(key, item);
                        result.Add(item);
                    }
                    item.Files.Add(file);
                    // Keeps the largest instance number seen; text that is not an integer counts
                    // as 0.
                    item.MaxInstanceNumber = Math.Max(item.MaxInstanceNumber, ToInt(dicom.InstanceNumber));
                }
            }
            catch (Exception ex)
            {
                // An exception keeps the series found before it, and that partial list is returned
                // with ErrorMessage set.
                LogWriter.WriteException(ex);
                _errorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Imports the checked series (see ImportedStudies); false at the first series that fails.
        /// </summary>
        public bool Import(IList<ImportSeriesItem> items)
        {
            _errorMessage = null;
            _importedStudies.Clear();

            try
            {
                // The total is computed up front over checked items only, so progress events
                // report a fixed denominator.
                int total = 0;
                foreach (ImportSeriesItem item in items)
                {
                    if (item.IsChecked)
                    {
                        total += item.FileCount;
                    }
                }

                int done = 0;
                foreach (ImportSeriesItem item in items)
                {
                    if (!item.IsChecked)
                    {
                        continue;
                    }
                    long patientIndex;
                    long studyIndex;
                    // done is passed by ref so the progress count runs on across series instead of
                    // restarting at each one.
                    bool isImported = ImportSeries(item, ref done, total, out patientIndex, out studyIndex);

                    KeyValuePair<long, long> study = new KeyValuePair<long, long>(patientIndex, studyIndex);
                    // The study is recorded before the result is checked, so a series that fails
                    // after its study row was found or added still reports that study. A study
                    // shared by several series is listed once.
                    if (studyIndex >= 0 && !_importedStudies.Contains(study))
                    {
                        _importedStudies.Add(study);
                    }
                    if (!isImported)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                _errorMessage = ex.Message;
                return false;
            }
        }
        #endregion

        #region Private Method
        private bool ImportSeries(ImportSeriesItem item, ref int done, int total, out long patientIndex, out long studyIndex)
        {
            IConnector db = DataConnector.Handle;
            patientIndex = -1;
            studyIndex = -1;

            // Patient: matched by its ID.
            PatientInformation[] patients;
            PatientInformation findPatient = new PatientInformation();
            findPatient.PatientID = item.PatientID;
            // Only the first match is used, and only if it has a PatientIndex. With no match, or a
            // first match without an index, a new patient row is added with the ID trimmed by
            // Scan.
            if (!db.SearchPatientByPatientInfo(findPatient, SearchMatchingType.FullMatching, out patients))
            {
                return Fail("Patient search failed.");
            }
            if (patients != null && patients.Length > 0 && patients[0].PatientIndex.HasValue)
            {
                patientIndex = patients[0].PatientIndex.Value;
            }
            else
            {
                PatientInformation patient = new PatientInformation();
                patient.PatientID = item.PatientID;
                patient.PatientName = item.PatientName;
                patient.PatientSex = ToPatientSex(item.PatientSex);
                patient.PatientBirth = item.PatientBirth;
                if (!db.AddPatient(patient, null, ref patientIndex))
                {
                    return Fail("The patient could not be added.");
                }
            }

            // Study: matched by its instance UID within the patient.
            Study[] studies;
            Study findStudy = new Study();
            findStudy.PatientIndex = patientIndex;
            findStudy.StudyInstanceUID = item.StudyInstanceUID;
            if (!db.SearchStudy(findStudy, out studies))
            {
                return Fail("Study search failed.");
            }
            if (studies != null && studies.Length > 0)
            {
                studyIndex = studies[0].StudyIndex;
            }
            else
            {
                Study study = new Study();
                study.PatientIndex = patientIndex;
                study.StudyInstanceUID = item.StudyInstanceUID;
                // A study date of DateTime.MinValue is replaced with the current time; the series
                // date below follows the same rule.
                study.StudyDate = item.StudyDate != DateTime.MinValue ? item.StudyDate : DateTime.Now;
                study.StudyID = item.StudyID;
                study.AccessionNumber = item.AccessionNumber;
                study.StudyDescription = item.StudyDescription;
                if (!db.AddStudy(study, ref studyIndex))
                {
                    return Fail("The study could not be added.");
                }
            }

            // Series: matched by its instance UID within the study.
            long seriesID = -1;
            Series[] seriesFound;
            Series findSeries = new Series();
            findSeries.StudyIndex = studyIndex;
            findSeries.SeriesInstanceUID = item.SeriesInstanceUID;
            if (!db.SearchSeries(findSeries, out seriesFound))
            {
                return Fail("Series search failed.");
            }
            if (seriesFound != null && seriesFound.Length > 0)
            {
                seriesID = seriesFound[0].SeriesID;
            }
            else
            {
                Series series = new Series();
                series.StudyIndex = studyIndex;
                series.SeriesInstanceUID = item.SeriesInstanceUID;
                series.SeriesNumber = item.SeriesNumber;
                series.SeriesDate = item.SeriesDate != DateTime.MinValue ? item.SeriesDate : DateTime.Now;
                series.Modality = item.Modality;
                series.BodyPartExamined = item.BodyPartExamined;
                series.SeriesDescription = item.SeriesDescription;
                if (!db.AddSeries(series, ref seriesID))
                {
                    return Fail("The series could not be added.");
                }
            }

            // Images: copied into the active volume, one row each; ones already there are skipped.
            string folder = Path.Combine("Image", patientIndex.ToString(), studyIndex.ToString(), seriesID.ToString());
            // Files are loaded again because Scan keeps only their paths. They go under the
            // relative folder Image, patient index, study index, series ID, so patient 3, study 7
            // and series 12 give Image/3/7/12/<SOP instance UID>.dcm. Any unreadable or failing
            // file ends the whole series.
            foreach (string file in item.Files)
            {
                RayDicomFile dicom = RayDicomFile.CreateHandle();
                if (!dicom.Load(file))
                {
                    return Fail(string.Format("Cannot read {0}", file));
                }

                InstanceInformation[] instances;
                InstanceInformation findInstance = new InstanceInformation();
                findInstance.SeriesID = seriesID;
                findInstance.SOPInstanceUID = dicom.SOPInstanceUID;
                if (!db.SearchInstance(findInstance, out instances))
                {
                    return Fail("Image search failed.");
                }

                // An image whose SOP instance UID already exists in the series is neither copied
                // nor added, but still counts toward progress.
                if (instances == null || instances.Length == 0)
                {
                    string relative = Path.Combine(folder, ToFileName(dicom.SOPInstanceUID) + ".dcm");
                    // A null or empty path back from UploadFileToStorage counts as a failed copy;
                    // the instance row is added only after a successful copy.
                    if (string.IsNullOrEmpty(AdaptorDataFactory.UploadFileToStorage(file, relative)))
                    {
                        return Fail(string.Format("Cannot copy {0} into the image volume.", file));
                    }

                    InstanceInformation instance = new InstanceInformation();
                    instance.SeriesID = seriesID;
                    instance.SOPInstanceUID = dicom.SOPInstanceUID;
                    instance.InstanceNumber = ToInt(dicom.InstanceNumber);
                    instance.ImagePath = relative;
                    instance.BodyPartExamined = dicom.BodyPartExamined;
                    instance.AcquisitionDate = RayDataConvert.ConvertToDateTime(dicom.SeriesDate);

                    long instanceID = -1;
                    if (!db.AddInstance(instance, ref instanceID))
                    {
                        return Fail("The image could not be added.");
                    }
                }

                done++;
                if (ImportProgressEvent != null)
                {
                    ImportProgressEvent(done, total);
                }
            }

            return true;
        }

        /// <summary>
        /// Records the message for ErrorMessage, logs it as an error, and returns false so callers
        /// can end with return Fail(...).
        /// </summary>
        private bool Fail(string message)
        {
            _errorMessage = message;
            LogWriter.WriteLog(LogWriter.LOG_TYPE.ERROR, "Import: " + message);
            return false;
        }

        /// <summary>
        /// The stored sex of a DICOM code; a missing or unknown code is stored as Unknown, never -1.
        /// </summary>
        private static int ToPatientSex(string code)
        {
            // Case and surrounding spaces are ignored, so " m " maps to Male.
            switch ((code ?? string.Empty).Trim().ToUpper())
            {
                case "M":
                    return (int)PatientSex.Male;
                case "F":
                    return (int)PatientSex.Female;
                case "O":
                    return (int)PatientSex.Other;
                default:
                    return (int)PatientSex.Unknown;
            }
        }

        private static string ToFileName(string name)
        {
            // Each character that cannot appear in a file name becomes an underscore; other
            // characters, such as dots, are kept.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        private static int ToInt(string text)
        {
            int value;
            // Parses an integer with the invariant culture after trimming: " 12 " gives 12, while
            // null, empty, non-numeric or out-of-range text gives 0.
            return int.TryParse((text ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
        #endregion
    }
}
