// Stand-in for the programs RIOView starts by path: the IO sensor and camera capture programs
// (CommonConfig IOAcquisitionPath with IOAcquisitionProcessName / ICAcquisitionProcessName) and the
// print program (RayPrintProgramPath). It only records the arguments it was started with, one
// line per start, in ProgramStandIn.args.txt beside itself, and exits with code 0.
using System;
using System.IO;

namespace ProgramStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}", DateTime.Now, string.Join("\t", args));
            File.AppendAllText(Path.Combine(folder, "ProgramStandIn.args.txt"), line + Environment.NewLine);
            return 0;
        }
    }
}
