/*
 * Reads and writes the worklist (mwl), volume and institution tables, and inserts and removes
 * temporary worklist entries. Each public method catches any exception, logs it and returns false,
 * leaving ref results unchanged. The edit methods first build a SET list with Assignment and then
 * a WHERE suffix with Condition, MWLCondition or VolumeCondition, all into one argument list, so
 * SET values take the low @pN numbers and WHERE values the ones after them. "WHERE 1 = 1" lets
 * every fragment start with " AND", and the trailing ", " of the SET list is trimmed off. In the
 * finders, negative numbers, null values and (for some fields) empty strings mean "any value".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ray.Aproject.DataStructureModule;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;

namespace Ray.Aproject.WebServiceAdaptorModule
{
    public partial class DataConnector
    {
        #region Worklist

        /// <summary>
        /// Always writes is_temp = 1. IsReject becomes 1 or 0 and ModalityCode an integer in
        /// CreateCommand, and a MinValue start date is stored as NULL. mwlIndex is -1 on failure,
        /// and a null mwl also ends there.
        /// </summary>
        public bool AddTempMWL(MWLInformation mwl, out long mwlIndex)
        {
            mwlIndex = -1;

            try
            {
                mwlIndex = Insert("INSERT INTO mwl (patient_index, study_index, accession_number, study_instance_uid, modality_code, requesting_physician, requested_procedure_id, scheduled_procedure_step_id, " +
                    "scheduled_procedure_step_description, scheduled_procedure_start_date, scheduled_station_ae_title, is_reject, is_temp) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, 1) RETURNING mwl_id",
                    mwl.PatientIndex, mwl.StudyIndex, mwl.AccessionNumber, mwl.StudyInstanceUID, mwl.ModalityCode, mwl.RequestingPhysician, mwl.RequestedProcedureID,
                    mwl.ScheduledProcedureStepID, mwl.ScheduledProcedureStepDescription, mwl.ScheduledProcedureStartDate, mwl.ScheduledStationAETitle, mwl.IsReject);
                mwl.MWLID = mwlIndex;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                mwlIndex = -1;
                return false;
            }
        }

        /// <summary>
        /// Removes only rows flagged as temporary, so a regular worklist row with the same id is
        /// never deleted here; returns false when nothing matched.
        /// </summary>
        public bool DeleteTempMWL(long mwlIndex)
        {
            try
            {
                return Execute("DELETE FROM mwl WHERE mwl_id = @p0 AND is_temp = 1", mwlIndex) > 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// The finder must not be null, since MWLCondition reads its fields; a finder with no
        /// usable field returns every row.
        /// </summary>
        public bool SearchMWL(MWLInformation find, ref MWLInformation[] result)
        {
            try
            {
                List<object> args = new List<object>();
                string where = MWLCondition(find, args);
                result = Query("SELECT * FROM mwl WHERE 1 = 1" + where + " ORDER BY mwl_id", reader =>
                {
                    MWLInformation info = new MWLInformation();
                    info.MWLID = GetLong(reader, "mwl_id");
                    info.PatientIndex = GetLong(reader, "patient_index");
                    info.StudyIndex = GetLong(reader, "study_index");
                    info.AccessionNumber = GetString(reader, "accession_number");
                    info.StudyInstanceUID = GetString(reader, "study_instance_uid");
                    int modality = GetInt(reader, "modality_code");
                    // GetInt gives -1 for NULL, which is mapped to Unknown here instead of being
                    // cast.
                    info.ModalityCode = modality < 0 ? ModalityType.Unknown : (ModalityType)modality;
                    info.RequestingPhysician = GetString(reader, "requesting_physician");
                    info.RequestedProcedureID = GetString(reader, "requested_procedure_id");
                    info.ScheduledProcedureStepID = GetString(reader, "scheduled_procedure_step_id");
                    info.ScheduledProcedureStepDescription = GetString(reader, "scheduled_procedure_step_description");
                    info.ScheduledProcedureStartDate = GetDate(reader, "scheduled_procedure_start_date");
                    info.ScheduledStationAETitle = GetString(reader, "scheduled_station_ae_title");
                    // A NULL is_reject reads as -1 and so counts as not rejected.
                    info.IsReject = GetInt(reader, "is_reject") == 1;
                    return info;
                }, args.ToArray()).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool EditMWL(MWLInformation find, MWLInformation newInfo)
        {
            try
            {
                List<object> args = new List<object>();
                string set = string.Empty;
                if (newInfo.AccessionNumber != null)
                {
                    set += Assignment(args, "accession_number", newInfo.AccessionNumber);
                }
                if (newInfo.ScheduledProcedureStepDescription != null)
                {
                    set += Assignment(args, "scheduled_procedure_step_description", newInfo.ScheduledProcedureStepDescription);
                }
                set += Assignment(args, "is_reject", newInfo.IsReject);

                string where = MWLCondition(find, args);
                // An empty finder would match every row, so nothing is updated and false is
                // returned.
                if (string.IsNullOrEmpty(where))
                {
                    return false;
                }
                return Execute("UPDATE mwl SET " + set.TrimEnd(',', ' ') + " WHERE 1 = 1" + where, args.ToArray()) > 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// isReceipt is set to true when at least one worklist row of the study is marked rejected;
        /// Convert.ToInt64 accepts whatever integer type COUNT returns on either service.
        /// </summary>
        public bool SearchMWLRejectInfo(long studyIndex, ref bool isReceipt)
        {
            try
            {
                isReceipt = Convert.ToInt64(Scalar("SELECT COUNT(*) FROM mwl WHERE study_index = @p0 AND is_reject = 1", studyIndex)) > 0;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Adds an equality test for each id of zero or more and for a non-empty accession number;
        /// returns an empty string when none is set.
        /// </summary>
        private static string MWLCondition(MWLInformation find, List<object> args)
        {
            string where = string.Empty;
            if (find.MWLID >= 0)
            {
                where += Condition(args, "mwl_id", "=", find.MWLID);
            }
            if (find.PatientIndex >= 0)
            {
                where += Condition(args, "patient_index", "=", find.PatientIndex);
            }
            if (find.StudyIndex >= 0)
            {
                where += Condition(args, "study_index", "=", find.StudyIndex);
            }
            if (!string.IsNullOrEmpty(find.AccessionNumber))
            {
                where += Condition(args, "accession_number", "=", find.AccessionNumber);
            }
            return where;
        }

        #endregion

        #region Volume

        /// <summary>
        /// A null port is stored as -1 and a null state as 0; the new key is written back to the
        /// volume.
        /// </summary>
        public bool AddVolume(VolumeInformation volume, ref long volumeID)
        {
            try
            {
                volumeID = Insert("INSERT INTO volume (volume_name, local_path, ip, port, user_id, user_pw, volume_state) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6) RETURNING volume_id",
                    volume.VolumeName, volume.LocalPath, volume.IP, volume.Port ?? -1, volume.UserID, volume.UserPW, volume.VolumeState ?? 0);
                volume.VolumeID = volumeID;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Only fields that are non-null in newInfo are written. It returns false when there is
        /// nothing to set or the finder has no field, so an empty finder never updates every
        /// volume.
        /// </summary>
        public bool EditVolume(VolumeInformation find, VolumeInformation newInfo)
        {
            try
            {
                List<object> args = new List<object>();
                string set = string.Empty;
                if (newInfo.VolumeName != null) set += Assignment(args, "volume_name", newInfo.VolumeName);
                if (newInfo.LocalPath != null) set += Assignment(args, "local_path", newInfo.LocalPath);
                if (newInfo.IP != null) set += Assignment(args, "ip", newInfo.IP);
                if (newInfo.Port.HasValue) set += Assignment(args, "port", newInfo.Port.Value);
                if (newInfo.UserID != null) set += Assignment(args, "user_id", newInfo.UserID);
                if (newInfo.UserPW != null) set += Assignment(args, "user_pw", newInfo.UserPW);
                if (newInfo.VolumeState.HasValue) set += Assignment(args, "volume_state", newInfo.VolumeState.Value);

                string where = VolumeCondition(find, args);
                if (set.Length == 0 || where.Length == 0)
                {
                    return false;
                }
                return Execute("UPDATE volume SET " + set.TrimEnd(',', ' ') + " WHERE 1 = 1" + where, args.ToArray()) > 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public bool SearchVolume(VolumeInformation find, ref VolumeInformation[] result)
        {
            try
            {
                List<object> args = new List<object>();
                string where = VolumeCondition(find ?? new VolumeInformation(), args);
                // A NULL port or state reads back as -1, not null, so a volume read here and
                // passed as a finder would add those -1 conditions.
                result = Query("SELECT * FROM volume WHERE 1 = 1" + where + " ORDER BY volume_id", reader =>
                {
                    VolumeInformation info = new VolumeInformation();
                    info.VolumeID = GetLong(reader, "volume_id");
                    info.VolumeName = GetString(reader, "volume_name");
                    info.LocalPath = GetString(reader, "local_path");
                    info.IP = GetString(reader, "ip");
                    info.Port = GetInt(reader, "port");
                    info.UserID = GetString(reader, "user_id");
                    info.UserPW = GetString(reader, "user_pw");
                    info.VolumeState = GetInt(reader, "volume_state");
                    return info;
                }, args.ToArray()).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Sets the state of every volume to 0 and returns true even when the table has no rows.
        /// </summary>
        public bool DeactivateVolume()
        {
            try
            {
                Execute("UPDATE volume SET volume_state = 0");
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Each non-null field adds an equality test. The local path is compared in lower case on
        /// both sides, so "C:\Data" matches a stored "c:\data".
        /// </summary>
        private static string VolumeCondition(VolumeInformation find, List<object> args)
        {
            string where = string.Empty;
            if (find.VolumeID.HasValue) where += Condition(args, "volume_id", "=", find.VolumeID.Value);
            if (find.VolumeName != null) where += Condition(args, "volume_name", "=", find.VolumeName);
            if (find.LocalPath != null) where += Condition(args, "LOWER(local_path)", "=", find.LocalPath.ToLowerInvariant());
            if (find.IP != null) where += Condition(args, "ip", "=", find.IP);
            if (find.Port.HasValue) where += Condition(args, "port", "=", find.Port.Value);
            if (find.VolumeState.HasValue) where += Condition(args, "volume_state", "=", find.VolumeState.Value);
            return where;
        }

        #endregion

        #region Institution

        /// <summary>
        /// A null finder or null fields add no condition; the ID and name are compared for exact
        /// equality.
        /// </summary>
        public bool SearchInstitution(InstitutionInformation find, ref InstitutionInformation[] result)
        {
            try
            {
                List<object> args = new List<object>();
                string where = string.Empty;
                if (find != null && find.InstitutionID != null) where += Condition(args, "institution_id", "=", find.InstitutionID);
                if (find != null && find.InstitutionName != null) where += Condition(args, "institution_name", "=", find.InstitutionName);

                result = Query("SELECT * FROM institution WHERE 1 = 1" + where + " ORDER BY institution_id", reader =>
                {
                    InstitutionInformation info = new InstitutionInformation();
                    info.InstitutionID = GetString(reader, "institution_id");
                    info.InstitutionName = GetString(reader, "institution_name");
                    info.Director = GetString(reader, "director");
                    info.Email = GetString(reader, "email");
                    info.Phone = GetString(reader, "phone");
                    info.LogoPath = GetString(reader, "logo_path");
                    return info;
                }, args.ToArray()).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Requires the finder's InstitutionID; a null newInfo ends in the catch and returns false.
        /// With nothing to change it returns true without a query; otherwise it returns false when
        /// no row has that ID.
        /// </summary>
        public bool EditInstitution(InstitutionInformation find, InstitutionInformation newInfo)
        {
            try
            {
                if (find == null || find.InstitutionID == null)
                {
                    return false;
                }

                List<object> args = new List<object>();
                string set = string.Empty;
                if (newInfo.InstitutionName != null) set += Assignment(args, "institution_name", newInfo.InstitutionName);
                if (newInfo.Director != null) set += Assignment(args, "director", newInfo.Director);
                if (newInfo.Email != null) set += Assignment(args, "email", newInfo.Email);
                if (newInfo.Phone != null) set += Assignment(args, "phone", newInfo.Phone);
                if (newInfo.LogoPath != null) set += Assignment(args, "logo_path", newInfo.LogoPath);
                if (set.Length == 0)
                {
                    return true;
                }

                // Built after the SET list, so the ID takes the next parameter number after the
                // assignments.
                string where = Condition(args, "institution_id", "=", find.InstitutionID);
                return Execute("UPDATE institution SET " + set.TrimEnd(',', ' ') + " WHERE 1 = 1" + where, args.ToArray()) > 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        #endregion
    }
}
