namespace Ray.Aproject.ImageViewModule.ViewModels
{
    /// <summary>
    /// The kinds of objects drawn over an image: annotations, measures, implants and the
    /// calibration line.
    /// </summary>
    public enum OverlayTypes
    {
        Line,
        Arrow,
        PolyLine,
        FreeLine,
        Text,
        Length,
        MultiLength,
        Angle,
        CobAngle,
        Implant,
        Calibration
    }
}
