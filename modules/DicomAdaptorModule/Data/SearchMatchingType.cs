namespace Ray.Aproject.DicomAdaptorModule.Data
{
    /// <summary>
    /// How a patient search compares the patient ID and name.
    /// All: every given field (ID, name, sex, birth) must be equal.
    /// The others compare only ID and name: FullMatching equal, PreLikeMatching ending with the value
    /// (wildcard before it), PostLikeMatching starting with the value (wildcard after it), MidLikeMatching containing it.
    /// </summary>
    public enum SearchMatchingType
    {
        All = 0,
        FullMatching,
        PreLikeMatching,
        PostLikeMatching,
        MidLikeMatching
    }
}
