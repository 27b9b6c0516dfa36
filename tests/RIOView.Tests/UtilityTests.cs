/*
 * Tests static helpers of the utility module. They cover whether a host name or address means this
 * machine, how free drive space maps to a capacity level, the memory block built for a copy-data
 * window message, and the result of running a program that isn't there. The class has no
 * collection attribute, so xUnit may run it alongside the shared-config tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Ray.Aproject.UtilityModule;
using Ray.Aproject.UtilityModule.Structure;
using Xunit;

namespace RIOView.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void CheckLocalHostKnowsLoopbackThisMachineAndNothingElse()
        {
            // The check ignores case, and the machine's own DNS host name counts as local.
            Assert.True(Utility.CheckLocalHost("localhost"));
            Assert.True(Utility.CheckLocalHost("LocalHost"));
            Assert.True(Utility.CheckLocalHost("127.0.0.1"));
            Assert.True(Utility.CheckLocalHost(Dns.GetHostName()));

            // Takes the first IPv4 address of any interface that isn't loopback. On a machine with
            // no such address, that check is skipped.
            IPAddress own = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(u => u.Address)
                .FirstOrDefault(a => !IPAddress.IsLoopback(a) && a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            if (own != null)
            {
                Assert.True(Utility.CheckLocalHost(own.ToString()));
            }

            Assert.False(Utility.CheckLocalHost(null));
            // The address is in a range reserved for documentation, and the ".invalid" name is
            // reserved never to resolve, so neither can be this machine. A null host gives false.
            Assert.False(Utility.CheckLocalHost("192.0.2.44"));
            Assert.False(Utility.CheckLocalHost("server.invalid"));
        }

        [Fact]
        public void CapacityLevelsFollowTheFreePercentOfTheDrive()
        {
            // With a total of 1000, each unit is a tenth of a percent. 400 free (40%) gives NONE.
            // 300 to 399 gives NORMAL_BUT_CANCREATE, 100 to 299 gives ERROR_WARN, and 99 (under
            // 10%) gives ERROR_FATAL. A total of zero gives ERROR_ACCESS_DENIED.
            const long total = 1000;
            Assert.Equal(Utility.HDD_CAPACITY_ERROR_TYPE.NONE, Utility.GetCapacityLevel(400, total));
            Assert.Equal(Utility.HDD_CAPACITY_ERROR_TYPE.NORMAL_BUT_CANCREATE, Utility.GetCapacityLevel(399, total));
            Assert.Equal(Utility.HDD_CAPACITY_ERROR_TYPE.NORMAL_BUT_CANCREATE, Utility.GetCapacityLevel(300, total));
            Assert.Equal(Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_WARN, Utility.GetCapacityLevel(299, total));
            Assert.Equal(Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_WARN, Utility.GetCapacityLevel(100, total));
            Assert.Equal(Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_FATAL, Utility.GetCapacityLevel(99, total));
            Assert.Equal(Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_ACCESS_DENIED, Utility.GetCapacityLevel(0, 0));

            // The main window takes the higher level of two drives, so fatal must outrank the rest.
            Assert.True(Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_FATAL > Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_ACCESS_DENIED);
            Assert.True(Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_WARN > Utility.HDD_CAPACITY_ERROR_TYPE.NORMAL_BUT_CANCREATE);

            // A folder is measured on the drive that holds it; a drive that isn't there can't be read.
            string folder = Path.GetTempPath();
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(folder));
            // The temp folder's drive, measured directly with DriveInfo, must give the same level
            // as ValidDriveCapacity. An empty path and a bare letter with no root both give
            // ERROR_ACCESS_DENIED.
            Assert.Equal(Utility.GetCapacityLevel(drive.AvailableFreeSpace, drive.TotalSize), Utility.ValidDriveCapacity(folder));
            Assert.Equal(Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_ACCESS_DENIED, Utility.ValidDriveCapacity(""));
            Assert.Equal(Utility.HDD_CAPACITY_ERROR_TYPE.ERROR_ACCESS_DENIED, Utility.ValidDriveCapacity("Q"));
        }

        [Fact]
        public void CopyDataBufferReadsBackAsTheReceiverReadsIt()
        {
            // Built as App.SendCopyMessage builds it, read as MainWindow.WndProc reads it.
            string data = "123/Kim Minsu/1980-01-02/1";
            COPYDATASTRUCT cd = new COPYDATASTRUCT();
            cd.dwData = IntPtr.Zero;
            // cbData counts the bytes of the text in Encoding.Default, plus one for the
            // terminating zero byte.
            cd.cbData = System.Text.Encoding.Default.GetBytes(data).Length + 1;
            cd.lpData = data;

            // GetStructBuffer returns an unmanaged block that the caller owns. The finally block
            // frees it even when an assertion fails.
            IntPtr lParam = cd.GetStructBuffer();
            try
            {
                COPYDATASTRUCT received = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                Assert.Equal(data, received.lpData);
                Assert.Equal(cd.cbData, received.cbData);
                Assert.Equal(IntPtr.Zero, received.dwData);

                // The text sits in the same block, so the one FreeHGlobal of the caller frees it.
                IntPtr text = Marshal.ReadIntPtr(lParam, (int)Marshal.OffsetOf(typeof(COPYDATASTRUCT), "lpData"));
                // The text pointer must start right after the structure, and the last byte counted
                // by cbData must be the zero terminator.
                Assert.Equal(lParam.ToInt64() + Marshal.SizeOf(typeof(COPYDATASTRUCT)), text.ToInt64());
                Assert.Equal(0, Marshal.ReadByte(text, cd.cbData - 1));
            }
            finally
            {
                Marshal.FreeHGlobal(lParam);
            }
        }

        [Fact]
        public void ConsoleProgramCallGivesMinusOneForAMissingProgram()
        {
            // A GUID-named folder under the temp path that is never created, so the program cannot
            // exist. The command-line arguments play no part in the -1 result.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "capture.exe");

            Assert.Equal(-1, ConsoleCaller.ConsoleProgramCall(missing, "EditFMXImage 1", ProcessWindowStyle.Hidden, true));
        }
    }
}
