namespace Ray.Aproject.LogModule
{
    public static class LogWriter
    {
        public static int Probe() { return 1; }
    }
}
