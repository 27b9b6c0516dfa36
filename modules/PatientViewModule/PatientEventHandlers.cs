using Ray.Aproject.DicomAdaptorModule.Data;

namespace Ray.Aproject.PatientViewModule
{
    #region Patient Event Delegates

    /// <summary>
    /// A patient chosen in the search screen is to be opened.
    /// </summary>
    public delegate void OpenPatientEventHandler(Patient patient);

    /// <summary>
    /// A patient chosen in the search screen is to be exported.
    /// </summary>
    public delegate void ExportPatientEventHandler(Patient patient);

    /// <summary>
    /// A patient's studies were marked deleted.
    /// </summary>
    public delegate void DeletePatientEventHandler(Patient patient);

    /// <summary>
    /// A patient's ID, name, birth date or sex was changed and saved.
    /// </summary>
    public delegate void ModifyPatientEventHandler(Patient patient);

    /// <summary>
    /// An IO sensor (FMX) acquisition is to start for the patient.
    /// </summary>
    public delegate void AcquisitionFMXEventHandler(Patient patient, string seriesID, bool isRIOScanCall);

    /// <summary>
    /// A camera acquisition is to start for the patient.
    /// </summary>
    public delegate void AcquisitionCameraEventHandler(Patient patient, string seriesID);

    #endregion
}
