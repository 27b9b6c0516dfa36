namespace Ray.Aproject.ImageViewModule.ViewModels.MouseAction
{
    /// <summary>
    /// What the left mouse button does on an image view.
    /// </summary>
    public enum MouseActionType
    {
        WindowLevel,
        Panning,
        Zooming,
        Magnify,
        Selecting,
        Ruler,
        PolyRuler,
        Angle,
        CobAngle,
        PolygonAdd,
        Calibration,
        Arrow,
        Line,
        PolyLine,
        FreeLine,
        Text
    }
}
