/*
 * Checks LogWriter's filtering by mode. A unique prefix gives the test its own file, named with
 * today's date under LogWriter.LogPath, which is read back and deleted. Mode Error lets None,
 * ERROR and exceptions through but not warnings, mode None silences both WriteLog and
 * WriteException, and DEBUG lets LOG_DEBUG through.
 */
using System;
using System.IO;
using Ray.Aproject.LogModule;
using Xunit;

namespace RIOView.Tests
{
    public class LogTests
    {
        [Fact]
        public void EntriesAreWrittenOnlyAsTheModeLetsThrough()
        {
            string prefix = "LogTest_" + Guid.NewGuid().ToString("N") + "_";
            LogWriter.SetPrefix(prefix);
            LogWriter.SetLogMode(LogWriter.LOG_TYPE.Error);
            LogWriter.WriteLog(LogWriter.LOG_TYPE.None, "always-entry");
            LogWriter.WriteLog(LogWriter.LOG_TYPE.ERROR, "error-entry");
            LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNNING, "warning-entry");
            LogWriter.WriteException(new InvalidOperationException("exception-entry"));
            LogWriter.SetLogMode(LogWriter.LOG_TYPE.None);
            LogWriter.WriteLog(LogWriter.LOG_TYPE.Error, "silenced-entry");
            LogWriter.WriteException(new InvalidOperationException("silenced-exception"));
            LogWriter.SetLogMode(LogWriter.LOG_TYPE.DEBUG);
            LogWriter.WriteLog(LogWriter.LOG_TYPE.LOG_DEBUG, "debug-entry");

            // The name is prefix + today's date as yyyyMMdd + ".log"; the text is read before the
            // file is deleted.
            string file = Path.Combine(LogWriter.LogPath, prefix + DateTime.Now.ToString("yyyyMMdd") + ".log");
            string text = File.ReadAllText(file);
            File.Delete(file);

            Assert.Contains("always-entry", text);
            Assert.Contains("error-entry", text);
            Assert.Contains("exception-entry", text);
            Assert.Contains("debug-entry", text);
            Assert.DoesNotContain("warning-entry", text);
            // One check covers both "silenced-entry" and "silenced-exception".
            Assert.DoesNotContain("silenced", text);
        }
    }
}
