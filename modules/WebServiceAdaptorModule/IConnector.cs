using System;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.WebServiceAdaptorModule.WebService;

namespace Ray.Aproject.WebServiceAdaptorModule
{
    /// <summary>
    /// The data service: patients, their studies, series and images, the image volumes, the institution and the
    /// worklist. Every method answers false when the service fails (the reason is logged). Rows marked deleted
    /// are left out of every search.
    /// </summary>
    public interface IConnector
    {
        #region Patient

        /// <summary>
        /// Adds a patient (and its picture, stored in the active volume, when given); patientIndex gets the new index.
        /// </summary>
        bool AddPatient(PatientInformation patient, byte[] patientImage, ref long patientIndex);

        /// <summary>
        /// Changes the patient with patient.PatientIndex to the given values; the picture is replaced when one is given.
        /// </summary>
        bool EditPatient(PatientInformation patient, byte[] patientImage);

        /// <summary>
        /// Marks a patient deleted (or not deleted).
        /// </summary>
        bool EditPatientForDelete(long patientIndex, bool isDelete);

        /// <summary>
        /// Patients matching the given fields (see SearchMatchingType; null means All), ordered by name and ID.
        /// ignoreCase compares ID and name without regard to case (the LIKE kinds always do).
        /// </summary>
        bool SearchPatientByPatientInfo(PatientInformation patient, SearchMatchingType? matchingType, out PatientInformation[] result, bool ignoreCase = false);

        /// <summary>
        /// As above, and the patient's newest study date (its registration date when it has no study) lies from
        /// fromDate to toDate, both days included; a null bound is open.
        /// </summary>
        bool SearchPatientByPatientInfo(PatientInformation patient, SearchMatchingType? matchingType, DateTime? fromDate, DateTime? toDate, out PatientInformation[] result, bool ignoreCase = false);

        /// <summary>
        /// The patients among the given indexes that have a picture (PatientImagePath set).
        /// </summary>
        bool SearchPatientImage(long[] patientIndexes, out PatientInformation[] result);

        /// <summary>
        /// Reads a file of the active volume (a path relative to it, or a full path).
        /// </summary>
        bool DownloadFile(string filePath, out byte[] data);

        #endregion

        #region Study, series and image

        bool AddStudy(Study study, ref long studyIndex);

        /// <summary>
        /// Adds a series; its modality type is stored beside the modality code for the modality search.
        /// </summary>
        bool AddSeries(Series series, ref long seriesID);

        /// <summary>
        /// Adds an image row; a VolumeID below 0 means the active volume.
        /// </summary>
        bool AddInstance(InstanceInformation instance, ref long instanceID);

        /// <summary>
        /// Studies by PatientIndex, StudyIndex (-1: any) and StudyInstanceUID (null: any), oldest first, without series.
        /// </summary>
        bool SearchStudy(Study find, out Study[] result);

        /// <summary>
        /// Series by StudyIndex, SeriesID (-1: any) and SeriesInstanceUID (null: any), by series number, without images.
        /// </summary>
        bool SearchSeries(Series find, out Series[] result);

        /// <summary>
        /// Images by SeriesID, InstanceID (-1: any) and SOPInstanceUID (null: any), by instance number.
        /// </summary>
        bool SearchInstance(InstanceInformation find, out InstanceInformation[] result);

        /// <summary>
        /// A patient's images of one modality type (and body part, when given), ordered by study date, series number,
        /// instance number.
        /// </summary>
        bool SearchInstanceByModality(long patientIndex, long modalityType, string bodyPartExamined, out InstanceInformation[] result);

        bool EditStudyForDelete(long studyIndex, bool isDelete);

        bool EditInstanceForDelete(long instanceID, bool isDelete);

        /// <summary>
        /// Stores an image's own settings (the view's window, processing and overlays as XML).
        /// </summary>
        bool EditInstanceTag(long instanceID, string tag);

        #endregion

        #region Worklist

        /// <summary>
        /// Adds a temporary worklist entry; mwlIndex gets its ID (-1 on failure).
        /// </summary>
        bool AddTempMWL(MWLInformation mwl, out long mwlIndex);

        /// <summary>
        /// Removes a temporary worklist entry.
        /// </summary>
        bool DeleteTempMWL(long mwlIndex);

        /// <summary>
        /// Worklist entries by MWLID, PatientIndex, StudyIndex (-1: any) and AccessionNumber (null: any).
        /// </summary>
        bool SearchMWL(MWLInformation find, ref MWLInformation[] result);

        /// <summary>
        /// Sets AccessionNumber and ScheduledProcedureStepDescription (when not null) and IsReject of the entries
        /// that find matches.
        /// </summary>
        bool EditMWL(MWLInformation find, MWLInformation newInfo);

        /// <summary>
        /// isReceipt becomes true when a worklist entry of the study is rejected.
        /// </summary>
        bool SearchMWLRejectInfo(long studyIndex, ref bool isReceipt);

        #endregion

        #region Volume and institution

        bool AddVolume(VolumeInformation volume, ref long volumeID);

        /// <summary>
        /// Sets the given (not null) fields of newInfo on the volumes that find matches.
        /// </summary>
        bool EditVolume(VolumeInformation find, VolumeInformation newInfo);

        bool SearchVolume(VolumeInformation find, ref VolumeInformation[] result);

        /// <summary>
        /// Sets every volume inactive (VolumeState 0).
        /// </summary>
        bool DeactivateVolume();

        bool SearchInstitution(InstitutionInformation find, ref InstitutionInformation[] result);

        /// <summary>
        /// Sets the given (not null) fields of newInfo on the institution that find names by InstitutionID.
        /// </summary>
        bool EditInstitution(InstitutionInformation find, InstitutionInformation newInfo);

        #endregion
    }
}
