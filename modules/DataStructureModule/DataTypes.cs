namespace Ray.Aproject.DataStructureModule
{
    /// <summary>
    /// Image modality; stored as a number with each instance and worklist entry.
    /// RIO is the intraoral sensor acquisition.
    /// </summary>
    public enum ModalityType
    {
        Unknown = 0,
        CR,
        CT,
        DX,
        IO,
        PX,
        XC,
        OT,
        RIO
    }
}

namespace Ray.Aproject.DicomAdaptorModule
{
    /// <summary>
    /// Patient sex as stored with the patient (a number; -1 where none was given).
    /// </summary>
    public enum PatientSex
    {
        Male = 0,
        Female = 1,
        Other = 2,
        Unknown = 3
    }
}
