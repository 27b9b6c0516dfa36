using System;
using Ray.Aproject.DataStructureModule;

namespace Ray.Aproject.WebServiceAdaptorModule.WebService
{
    /// <summary>
    /// A patient row. As a search filter, a field that is null, empty, -1 or DateTime.MinValue is not compared.
    /// </summary>
    public class PatientInformation
    {
        public long? PatientIndex { get; set; }
        public string PatientID { get; set; }
        /// <summary>
        /// The name in DICOM form (parts separated by '^').
        /// </summary>
        public string PatientName { get; set; }
        /// <summary>
        /// A PatientSex value; null or -1 when not given.
        /// </summary>
        public int? PatientSex { get; set; }
        public DateTime PatientBirth { get; set; }
        /// <summary>
        /// The patient's picture in the image volume.
        /// </summary>
        public string PatientImagePath { get; set; }
        public DateTime RegistrationDate { get; set; }
    }

    /// <summary>
    /// An image row. As a search filter, -1 and null fields are not compared.
    /// </summary>
    public class InstanceInformation
    {
        public InstanceInformation()
        {
            InstanceID = -1;
            SeriesID = -1;
            VolumeID = -1;
        }

        public long InstanceID { get; set; }
        public long SeriesID { get; set; }
        public string SOPInstanceUID { get; set; }
        public int InstanceNumber { get; set; }
        /// <summary>
        /// The file relative to its volume's LocalPath.
        /// </summary>
        public string ImagePath { get; set; }
        /// <summary>
        /// The volume that holds the file.
        /// </summary>
        public long VolumeID { get; set; }
        public string BodyPartExamined { get; set; }
        public DateTime AcquisitionDate { get; set; }
        /// <summary>
        /// The image's settings as XML text (see Instance.Tag).
        /// </summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// An image volume: the folder (local or UNC) that holds the image files. VolumeState 1 is the active volume.
    /// As a search filter, null fields are not compared.
    /// </summary>
    public class VolumeInformation
    {
        public long? VolumeID { get; set; }
        public string VolumeName { get; set; }
        public string LocalPath { get; set; }
        public string IP { get; set; }
        public int? Port { get; set; }
        public string UserID { get; set; }
        public string UserPW { get; set; }
        public int? VolumeState { get; set; }
    }

    /// <summary>
    /// The institution shown on prints and exports. As a search filter, null fields are not compared.
    /// </summary>
    public class InstitutionInformation
    {
        public string InstitutionID { get; set; }
        public string InstitutionName { get; set; }
        public string Director { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// The logo file in the image volume.
        /// </summary>
        public string LogoPath { get; set; }
    }

    /// <summary>
    /// A modality worklist entry. As a search filter, -1 indexes and null texts are not compared.
    /// A temporary entry is made for one capture and removed when the capture does not start.
    /// </summary>
    public class MWLInformation
    {
        public MWLInformation()
        {
            MWLID = -1;
            PatientIndex = -1;
            StudyIndex = -1;
            ScheduledProcedureStartDate = DateTime.MinValue;
        }

        public long MWLID { get; set; }
        public long PatientIndex { get; set; }
        public long StudyIndex { get; set; }
        public string AccessionNumber { get; set; }
        public string StudyInstanceUID { get; set; }
        public ModalityType ModalityCode { get; set; }
        public string RequestingPhysician { get; set; }
        public string RequestedProcedureID { get; set; }
        public string ScheduledProcedureStepID { get; set; }
        public string ScheduledProcedureStepDescription { get; set; }
        public DateTime ScheduledProcedureStartDate { get; set; }
        public string ScheduledStationAETitle { get; set; }
        public bool IsReject { get; set; }
    }
}
