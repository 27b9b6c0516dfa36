namespace Ray.Aproject.ConfigModule
{
    /// <summary>
    /// The country chosen on the first start; Unseleted until the welcome prompt is answered.
    /// </summary>
    public enum Country
    {
        Unseleted = 0,
        US,
        Others
    }

    /// <summary>
    /// How this program reaches its data. The configuration screen lists server (0) then client (1)
    /// and indexes that list with this value.
    /// </summary>
    public enum RIOVIEWTYPE
    {
        RIOVIEWSERVER = 0,
        RIOVIEWCLIENT = 1,
        RIOVIEW,
        LOCALVIEW,
        SERVERVIEW
    }

    /// <summary>
    /// The database service: a SQLite file or a PostgreSQL server.
    /// </summary>
    public enum SERVICETYPE
    {
        SQLite = 0,
        Postgresql = 1
    }

    public enum PATIENTNAMEFORMAT
    {
        CommaSeparatedAndPaddedComponents = 0,
        CommaSeparatedAndNoPaddedComponents,
        SpaceSeparated,
        FACE,
        GIVENNAME_MIDDLENAME_SURNAME,
        SURNAME_GIVENNAME_MIDDLENAME,
        SURNAME_MIDDLENAME_GIVENNAME
    }

    /// <summary>
    /// Thumbnails per series or per instance; LocalLoad for images loaded from local files.
    /// </summary>
    public enum ThumbnailType
    {
        SERIES = 0,
        INSTANCE,
        LocalLoad
    }

    /// <summary>
    /// The FMX layout set: 4, 7, 12, 18 or 10, 12, 14, 18.
    /// </summary>
    public enum FMXViewMode
    {
        FMXView4 = 0,
        FMXView10
    }

    /// <summary>
    /// The FMX layout last used by the capture program (stored there as a number).
    /// </summary>
    public enum FMXMode
    {
        Bitewing4 = 0,
        Bitewing7,
        FMX10,
        FMX12,
        FMX14,
        FMX18
    }

    /// <summary>
    /// The device whose program edits an FMX series.
    /// </summary>
    public enum EDITDICOMFILETYPE
    {
        Sensor = 0,
        Camera
    }

    public enum FavoriteType
    {
        Panning = 0,
        Zooming,
        Rotating,
        Magnify,
        VerticalFlip,
        HorizontalFlip,
        VerticalFiton,
        HorizontalFiton,
        ColorMapping,
        Windowing,
        PixelInvert,
        Median,
        Sharpen,
        Preset,
        Arrow,
        Line,
        PolyLine,
        FreeLine,
        Text,
        Angle,
        Length,
        MultiLength,
        Implant,
        CobbsAngle,
        Delete,
        DeleteAll
    }

    public enum FavoriteGroup
    {
        None = 0,
        Common,
        ImageControl,
        Manipulation,
        Process,
        Annotation,
        Measurement
    }

    /// <summary>
    /// How a patient ID is matched in a search. The configuration screen lists them in this order
    /// and casts its selected index to this type.
    /// </summary>
    public enum IDSearchMatchingType
    {
        MidLikeMatching = 0,
        PreLikeMatching = 1,
        PostLikeMatching = 2,
        FullMatching = 3
    }

    /// <summary>
    /// The search run when the patient search opens.
    /// </summary>
    public enum DefaultPatientSearchType
    {
        None = 0,
        CurrentMonth,
        Immediate
    }

    public enum UnitOfLengthType
    {
        PIXCEL = 0,
        MM,
        INCH
    }

    public enum ToothNumberingType
    {
        FDI = 0,
        USA
    }

    /// <summary>
    /// The intraoral sensor model. The configuration screen lists them in this order and casts its
    /// selected index to this type.
    /// </summary>
    public enum IOSensorType
    {
        RIS500 = 0,
        E2V = 1
    }
}
