/*
 * Stores, edits, soft-deletes and searches patient rows, and saves and reads patient picture files
 * in storage. Every public method catches any exception, logs it through LogWriter and returns
 * false, with results passed back through out or ref parameters. Searches build a WHERE suffix
 * from " AND ..." fragments made by Condition and TextCondition, and the @pN numbers in those
 * fragments follow the order in which values were added to one shared argument list. AddPatient
 * and EditPatient write the row first and then call SavePatientImage, because the storage folder
 * is named after the patient index. ReadPatient maps each result row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;

namespace Ray.Aproject.WebServiceAdaptorModule
{
    public partial class DataConnector
    {
        #region Patient

        /// <summary>
        /// ReadPatient reads each of these columns by name, so this list and ReadPatient must stay
        /// in step.
        /// </summary>
        private const string PatientColumns = "p.patient_index, p.patient_id, p.patient_name, p.patient_sex, p.patient_birth, p.patient_image_path, p.registration_date";

        /// <summary>
        /// A patient's last date is the latest study_date among their studies that are not deleted;
        /// with no such study, MAX gives NULL and COALESCE falls back to registration_date.
        /// </summary>
        private const string LastDateSql = "COALESCE((SELECT MAX(s.study_date) FROM study s WHERE s.patient_index = p.patient_index AND s.is_deleted = 0), p.registration_date)";

        /// <summary>
        /// Returns false without touching the database when the patient is null or has no ID; on
        /// success patientIndex holds the new key.
        /// </summary>
        public bool AddPatient(PatientInformation patient, byte[] patientImage, ref long patientIndex)
        {
            try
            {
                if (patient == null || string.IsNullOrEmpty(patient.PatientID))
                {
                    return false;
                }

                // A null sex is stored as -1, and a birth of DateTime.MinValue passes through
                // DateOnly unchanged and is written as NULL by CreateCommand; Insert reads the new
                // key back through RETURNING.
                patientIndex = Insert("INSERT INTO patient (patient_id, patient_name, patient_sex, patient_birth, registration_date, is_deleted) VALUES (@p0, @p1, @p2, @p3, @p4, 0) RETURNING patient_index",
                    patient.PatientID, patient.PatientName ?? string.Empty, patient.PatientSex ?? -1, DateOnly(patient.PatientBirth), DateTime.Now);
                // The key is written back to the patient before the picture is saved, so the
                // caller sees it even if the upload then fails.
                patient.PatientIndex = patientIndex;

                if (patientImage != null)
                {
                    // The result now depends on the upload: if it fails, the row stays inserted
                    // and the method still returns false.
                    return SavePatientImage(patientIndex, patientImage, patient);
                }
                return true;
            }
            catch (Exception ex)
            {
                // If the exception came from the picture save, patientIndex already holds the new
                // row's key.
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Requires PatientIndex; all four columns are overwritten, so a null ID or name becomes an
        /// empty string instead of keeping the old value, and the WHERE does not look at
        /// is_deleted.
        /// </summary>
        public bool EditPatient(PatientInformation patient, byte[] patientImage)
        {
            try
            {
                if (patient == null || !patient.PatientIndex.HasValue)
                {
                    return false;
                }

                int count = Execute("UPDATE patient SET patient_id = @p0, patient_name = @p1, patient_sex = @p2, patient_birth = @p3 WHERE patient_index = @p4",
                    patient.PatientID ?? string.Empty, patient.PatientName ?? string.Empty, patient.PatientSex ?? -1, DateOnly(patient.PatientBirth), patient.PatientIndex.Value);
                // No row has this index; the picture is then not stored.
                if (count == 0)
                {
                    return false;
                }
                if (patientImage != null)
                {
                    return SavePatientImage(patient.PatientIndex.Value, patientImage, patient);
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
        /// Sets or clears the soft-delete flag (the bool becomes 1 or 0 in CreateCommand); returns
        /// false when no row has that index.
        /// </summary>
        public bool EditPatientForDelete(long patientIndex, bool isDelete)
        {
            try
            {
                return Execute("UPDATE patient SET is_deleted = @p0 WHERE patient_index = @p1", isDelete, patientIndex) > 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool SearchPatientByPatientInfo(PatientInformation patient, SearchMatchingType? matchingType, out PatientInformation[] result, bool ignoreCase = false)
        {
            return SearchPatientByPatientInfo(patient, matchingType, null, null, out result, ignoreCase);
        }

        public bool SearchPatientByPatientInfo(PatientInformation patient, SearchMatchingType? matchingType, DateTime? fromDate, DateTime? toDate, out PatientInformation[] result, bool ignoreCase = false)
        {
            result = null;

            try
            {
                SearchMatchingType matching = matchingType ?? SearchMatchingType.All;
                List<object> args = new List<object>();
                string where = string.Empty;

                if (patient != null)
                {
                    // A negative index means no index was given.
                    if (patient.PatientIndex.HasValue && patient.PatientIndex.Value >= 0)
                    {
                        where += Condition(args, "p.patient_index", "=", patient.PatientIndex.Value);
                    }
                    where += TextCondition(args, "p.patient_id", patient.PatientID, matching, ignoreCase);
                    where += TextCondition(args, "p.patient_name", patient.PatientName, matching, ignoreCase);

                    // Sex and birth date are only filtered on for All matching; the LIKE and
                    // FullMatching modes use only index, ID and name.
                    if (matching == SearchMatchingType.All)
                    {
                        if (patient.PatientSex.HasValue && patient.PatientSex.Value >= 0)
                        {
                            where += Condition(args, "p.patient_sex", "=", patient.PatientSex.Value);
                        }
                        // MinValue means no birth date; otherwise the range covers the whole day
                        // of the given date, whatever its time part.
                        if (patient.PatientBirth != DateTime.MinValue)
                        {
                            where += Condition(args, "p.patient_birth", ">=", patient.PatientBirth.Date);
                            where += Condition(args, "p.patient_birth", "<", patient.PatientBirth.Date.AddDays(1));
                        }
                    }
                }
                if (fromDate.HasValue)
                {
                    where += Condition(args, LastDateSql, ">=", fromDate.Value.Date);
                }
                // The bound is midnight after toDate with "<", so every moment of the toDate day
                // is included.
                if (toDate.HasValue)
                {
                    where += Condition(args, LastDateSql, "<", toDate.Value.Date.AddDays(1));
                }

                // The fragments in where start with " AND", so they join directly onto the
                // is_deleted test.
                result = Query("SELECT " + PatientColumns + " FROM patient p WHERE p.is_deleted = 0" + where + " ORDER BY p.patient_name, p.patient_id, p.patient_index",
                    ReadPatient, args.ToArray()).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs one query, on its own connection, per index, and keeps input order, so duplicate
        /// indexes give duplicate rows. Indexes with no row or an empty picture path are skipped,
        /// and deleted patients are not filtered out. A null array gives an empty result.
        /// </summary>
        public bool SearchPatientImage(long[] patientIndexes, out PatientInformation[] result)
        {
            result = null;

            try
            {
                List<PatientInformation> list = new List<PatientInformation>();
                foreach (long index in patientIndexes ?? new long[0])
                {
                    list.AddRange(Query("SELECT " + PatientColumns + " FROM patient p WHERE p.patient_index = @p0 AND p.patient_image_path IS NOT NULL AND p.patient_image_path <> ''",
                        ReadPatient, index));
                }
                result = list.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the whole file into memory; a missing file logs a warning and returns false with
        /// data left null.
        /// </summary>
        public bool DownloadFile(string filePath, out byte[] data)
        {
            data = null;

            try
            {
                string path = AdaptorDataFactory.GetStoragePath(filePath, AdaptorDataFactory.IsLocalStorage);
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("DownloadFile: no file - {0}", path));
                    return false;
                }
                data = File.ReadAllBytes(path);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        // The picture goes to Patient\<index> in the active volume, and its path there to the patient row.
        private bool SavePatientImage(long patientIndex, byte[] patientImage, PatientInformation patient)
        {
            // UploadFileToStorage takes a file path, so the bytes go to a temporary file first;
            // the finally block deletes it whether the upload succeeds, fails or throws.
            string localFile = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(localFile, patientImage);
                string stored = AdaptorDataFactory.UploadFileToStorage(localFile, Path.Combine("Patient", patientIndex.ToString()));
                // An empty result means the upload failed; the row's path is then left as it was.
                if (string.IsNullOrEmpty(stored))
                {
                    return false;
                }
                // Exceptions here are not caught and reach the calling method's catch block.
                Execute("UPDATE patient SET patient_image_path = @p0 WHERE patient_index = @p1", stored, patientIndex);
                // The caller's object gets the path only after the row has it.
                patient.PatientImagePath = stored;
                return true;
            }
            finally
            {
                File.Delete(localFile);
            }
        }

        // ID and name: equal for All and FullMatching, otherwise LIKE (ignoring case) with the wildcard where the
        // matching type puts it.
        private static string TextCondition(List<object> args, string column, string value, SearchMatchingType matching, bool ignoreCase)
        {
            // A null or empty value adds no condition and no argument.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            string op = "LIKE";
            switch (matching)
            {
                case SearchMatchingType.PreLikeMatching:
                    value = "%" + value;
                    break;
                case SearchMatchingType.PostLikeMatching:
                    value = value + "%";
                    break;
                case SearchMatchingType.MidLikeMatching:
                    value = "%" + value + "%";
                    break;
                default:
                    op = "=";
                    break;
            }

            // A LIKE search ignores case on both services (SQLite's LIKE would, PostgreSQL's would not).
            if (ignoreCase || op == "LIKE")
            {
                // The value is added before the index is taken, so @pN is args.Count - 1: with one
                // argument already present, MidLikeMatching of "ab" adds "%ab%" and gives " AND
                // LOWER(p.patient_name) LIKE LOWER(@p1)".
                args.Add(value);
                return string.Format(" AND LOWER({0}) {1} LOWER(@p{2})", column, op, args.Count - 1);
            }
            // Plain equality, with case respected when ignoreCase is false.
            return Condition(args, column, op, value);
        }

        /// <summary>
        /// NULL numbers come back as -1, NULL text as null and NULL dates as DateTime.MinValue,
        /// which match the -1 sex and NULL birth that AddPatient and EditPatient write for missing
        /// values.
        /// </summary>
        private static PatientInformation ReadPatient(DbDataReader reader)
        {
            PatientInformation info = new PatientInformation();
            info.PatientIndex = GetLong(reader, "patient_index");
            info.PatientID = GetString(reader, "patient_id");
            info.PatientName = GetString(reader, "patient_name");
            info.PatientSex = GetInt(reader, "patient_sex");
            info.PatientBirth = GetDate(reader, "patient_birth");
            info.PatientImagePath = GetString(reader, "patient_image_path");
            info.RegistrationDate = GetDate(reader, "registration_date");
            return info;
        }

        /// <summary>
        /// Drops the time of day; MinValue comes back as MinValue, so CreateCommand still writes it
        /// as NULL.
        /// </summary>
        private static DateTime DateOnly(DateTime value)
        {
            return value == DateTime.MinValue ? value : value.Date;
        }

        #endregion
    }
}
