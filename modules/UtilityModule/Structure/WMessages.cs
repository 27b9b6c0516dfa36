namespace Ray.Aproject.UtilityModule.Structure
{
    /// <summary>
    /// Window messages that RIOView sends.
    /// </summary>
    public static class WMessages
    {
        public const int WM_COPYDATA = 0x004A;
    }

    /// <summary>
    /// Window messages that RIOView receives in its window procedure.
    /// </summary>
    public static class IMSConst
    {
        public const int WM_COPYDATA = 0x004A;
    }
}
