/*
 * Adds rows to the study, series and instance tables, finds them, and marks or unmarks them as
 * deleted with an is_deleted flag instead of removing them. Each search builds its WHERE clause
 * from the fields of a find object: a negative index or an empty string means no filter on that
 * column, and Condition collects the parameter values in args. New rows always start with
 * is_deleted 0, and every search skips rows whose flag is set. Each method returns false after
 * logging when the database call throws.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;

namespace Ray.Aproject.WebServiceAdaptorModule
{
    public partial class DataConnector
    {
        #region Study, series and image

        /// <summary>
        /// SearchInstance and SearchInstanceByModality share this column list so that ReadInstance
        /// finds the same columns in both. It needs the table aliased as i.
        /// </summary>
        private const string InstanceColumns = "i.instance_id, i.series_id, i.sop_instance_uid, i.instance_number, i.image_path, i.volume_id, i.body_part_examined, i.acquisition_date, i.tag";

        public bool AddStudy(Study study, ref long studyIndex)
        {
            try
            {
                // When the study hangs under a patient, the parent's index wins over the study's
                // own PatientIndex, and it is written back below so the object matches the stored
                // row.
                long patientIndex = study.Parent != null ? study.Parent.PatientIndex : study.PatientIndex;
                // The values bind to @p0..@p5 in order, and the RETURNING clause hands back the
                // new study_index as the result.
                studyIndex = Insert("INSERT INTO study (patient_index, study_instance_uid, study_date, study_id, accession_number, study_description, is_deleted) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 0) RETURNING study_index",
                    patientIndex, study.StudyInstanceUID, study.StudyDate, study.StudyID, study.AccessionNumber, study.StudyDescription);
                study.StudyIndex = studyIndex;
                study.PatientIndex = patientIndex;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool AddSeries(Series series, ref long seriesID)
        {
            try
            {
                long studyIndex = series.Parent != null ? series.Parent.StudyIndex : series.StudyIndex;
                // modality_type is derived from Modality when the row is inserted, and
                // SearchInstanceByModality filters on it. A series whose Modality changes later
                // keeps its old modality_type.
                seriesID = Insert("INSERT INTO series (study_index, series_instance_uid, series_number, series_date, modality, modality_type, body_part_examined, series_description, is_deleted) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, 0) RETURNING series_id",
                    studyIndex, series.SeriesInstanceUID, series.SeriesNumber, series.SeriesDate, series.Modality, RayDataConvert.ConvertToModalityType(series.Modality), series.BodyPartExamined, series.SeriesDescription);
                series.SeriesID = seriesID;
                series.StudyIndex = studyIndex;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool AddInstance(InstanceInformation instance, ref long instanceID)
        {
            try
            {
                // A negative VolumeID means unset and is replaced on the caller's object by the
                // active volume's ID. With no active volume, or one without an ID, -1 is stored.
                if (instance.VolumeID < 0)
                {
                    VolumeInformation active = AdaptorDataFactory.GetActiveVolume();
                    instance.VolumeID = active != null && active.VolumeID.HasValue ? active.VolumeID.Value : -1;
                }
                instanceID = Insert("INSERT INTO instance (series_id, sop_instance_uid, instance_number, image_path, volume_id, body_part_examined, acquisition_date, tag, is_deleted) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, 0) RETURNING instance_id",
                    instance.SeriesID, instance.SOPInstanceUID, instance.InstanceNumber, instance.ImagePath, instance.VolumeID, instance.BodyPartExamined, instance.AcquisitionDate, instance.Tag);
                instance.InstanceID = instanceID;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool SearchStudy(Study find, out Study[] result)
        {
            // The out parameter is set first, so it stays null when the query throws. Callers go
            // by the return value, not by result.
            result = null;

            try
            {
                List<object> args = new List<object>();
                string where = string.Empty;
                // For example, PatientIndex 5 and StudyIndex -1 filter on the patient only, which
                // gives all of that patient's studies, the case SearchPatientInformation uses for
                // studyIndex -1.
                if (find.PatientIndex >= 0)
                {
                    where += Condition(args, "patient_index", "=", find.PatientIndex);
                }
                if (find.StudyIndex >= 0)
                {
                    where += Condition(args, "study_index", "=", find.StudyIndex);
                }
                if (!string.IsNullOrEmpty(find.StudyInstanceUID))
                {
                    where += Condition(args, "study_instance_uid", "=", find.StudyInstanceUID);
                }

                // study_index breaks ties between studies on the same date, which keeps the order
                // stable.
                result = Query("SELECT * FROM study WHERE is_deleted = 0" + where + " ORDER BY study_date, study_index", reader =>
                {
                    Study study = new Study();
                    study.StudyIndex = GetLong(reader, "study_index");
                    study.PatientIndex = GetLong(reader, "patient_index");
                    study.StudyInstanceUID = GetString(reader, "study_instance_uid");
                    study.StudyDate = GetDate(reader, "study_date");
                    study.StudyID = GetString(reader, "study_id");
                    study.AccessionNumber = GetString(reader, "accession_number");
                    study.StudyDescription = GetString(reader, "study_description");
                    return study;
                }, args.ToArray()).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool SearchSeries(Series find, out Series[] result)
        {
            result = null;

            try
            {
                List<object> args = new List<object>();
                string where = string.Empty;
                if (find.StudyIndex >= 0)
                {
                    where += Condition(args, "study_index", "=", find.StudyIndex);
                }
                if (find.SeriesID >= 0)
                {
                    where += Condition(args, "series_id", "=", find.SeriesID);
                }
                if (!string.IsNullOrEmpty(find.SeriesInstanceUID))
                {
                    where += Condition(args, "series_instance_uid", "=", find.SeriesInstanceUID);
                }

                result = Query("SELECT * FROM series WHERE is_deleted = 0" + where + " ORDER BY series_number, series_id", reader =>
                {
                    Series series = new Series();
                    series.SeriesID = GetLong(reader, "series_id");
                    series.StudyIndex = GetLong(reader, "study_index");
                    series.SeriesInstanceUID = GetString(reader, "series_instance_uid");
                    series.SeriesNumber = GetInt(reader, "series_number");
                    series.SeriesDate = GetDate(reader, "series_date");
                    // Modality is never null in the result, even when the column is NULL.
                    series.Modality = GetString(reader, "modality") ?? string.Empty;
                    series.BodyPartExamined = GetString(reader, "body_part_examined");
                    series.SeriesDescription = GetString(reader, "series_description");
                    return series;
                }, args.ToArray()).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool SearchInstance(InstanceInformation find, out InstanceInformation[] result)
        {
            result = null;

            try
            {
                List<object> args = new List<object>();
                string where = string.Empty;
                if (find.SeriesID >= 0)
                {
                    where += Condition(args, "i.series_id", "=", find.SeriesID);
                }
                if (find.InstanceID >= 0)
                {
                    where += Condition(args, "i.instance_id", "=", find.InstanceID);
                }
                if (!string.IsNullOrEmpty(find.SOPInstanceUID))
                {
                    where += Condition(args, "i.sop_instance_uid", "=", find.SOPInstanceUID);
                }

                // Only the instance's own flag is checked, so instances of a study marked deleted
                // through EditStudyForDelete still show up here when searched by series ID.
                result = Query("SELECT " + InstanceColumns + " FROM instance i WHERE i.is_deleted = 0" + where + " ORDER BY i.instance_number, i.instance_id",
                    ReadInstance, args.ToArray()).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool SearchInstanceByModality(long patientIndex, long modalityType, string bodyPartExamined, out InstanceInformation[] result)
        {
            result = null;

            try
            {
                List<object> args = new List<object>();
                // The patient and modality type filters are always applied. modalityType is
                // narrowed to int before it is bound.
                string where = Condition(args, "st.patient_index", "=", patientIndex) + Condition(args, "se.modality_type", "=", (int)modalityType);
                if (!string.IsNullOrEmpty(bodyPartExamined))
                {
                    where += Condition(args, "COALESCE(i.body_part_examined, se.body_part_examined)", "=", bodyPartExamined);
                }

                // The joins drop an instance when the instance, its series or its study is marked
                // deleted. The sort runs study, then series, then image, so images come out
                // grouped in that order.
                result = Query("SELECT " + InstanceColumns + " FROM instance i JOIN series se ON se.series_id = i.series_id JOIN study st ON st.study_index = se.study_index" +
                    " WHERE i.is_deleted = 0 AND se.is_deleted = 0 AND st.is_deleted = 0" + where +
                    " ORDER BY st.study_date, st.study_index, se.series_number, se.series_id, i.instance_number, i.instance_id", ReadInstance, args.ToArray()).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool EditStudyForDelete(long studyIndex, bool isDelete)
        {
            try
            {
                // isDelete true marks the study and false restores it. Its series and instances
                // keep their own flags. The result is false when no row has that index.
                return Execute("UPDATE study SET is_deleted = @p0 WHERE study_index = @p1", isDelete, studyIndex) > 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool EditInstanceForDelete(long instanceID, bool isDelete)
        {
            try
            {
                // Returns false when no instance has that ID, so a caller can tell an unknown ID
                // from a change that was made.
                return Execute("UPDATE instance SET is_deleted = @p0 WHERE instance_id = @p1", isDelete, instanceID) > 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool EditInstanceTag(long instanceID, string tag)
        {
            try
            {
                // The whole tag value is replaced, and a null tag is passed on to the database as
                // it is.
                return Execute("UPDATE instance SET tag = @p0 WHERE instance_id = @p1", tag, instanceID) > 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads columns by their names without the i. prefix, so every query passed here must
        /// select InstanceColumns.
        /// </summary>
        private static InstanceInformation ReadInstance(DbDataReader reader)
        {
            InstanceInformation info = new InstanceInformation();
            info.InstanceID = GetLong(reader, "instance_id");
            info.SeriesID = GetLong(reader, "series_id");
            info.SOPInstanceUID = GetString(reader, "sop_instance_uid");
            info.InstanceNumber = GetInt(reader, "instance_number");
            info.ImagePath = GetString(reader, "image_path");
            info.VolumeID = GetLong(reader, "volume_id");
            info.BodyPartExamined = GetString(reader, "body_part_examined");
            info.AcquisitionDate = GetDate(reader, "acquisition_date");
            info.Tag = GetString(reader, "tag");
            return info;
        }

        #endregion
    }
}
