/*
 * Checks LogHelper's log naming, marking on first error and rollover at the size limit. Each test
 * writes through new instances into a random temp folder from NewDir and reads the files back.
 */
namespace ZaldeRia.Tests
{
    using System.IO;
    using Xunit;
    using ZaldeRia.Diagnostics;

    /// <summary>
    /// The rules of EvviNorDiagLogger's LogHelper that the programs' logs rest on.
    /// </summary>
    public class LogHelperTests
    {
        private static string NewDir()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "zrlog_" + Path.GetRandomFileName());
            Directory.CreateDirectory(sDir);
            return sDir;
        }

        [Fact]
        public void LogNameFollowsModAndDiagnosticsFolder()
        {
            string sDir = NewDir();

            // With the second argument true, the path's extension becomes .log, or .log is added
            // as for "tool"; with false, the path is used as given. With the third argument false,
            // nothing is written.
            new LogHelper(Path.Combine(sDir, "app.exe"), true, true).LogMessage(LogType.EVVINOR_INF, "a");
            new LogHelper(Path.Combine(sDir, "tool"), true, true).LogMessage(LogType.EVVINOR_INF, "b");
            new LogHelper(Path.Combine(sDir, "plain.txt"), false, true).LogMessage(LogType.EVVINOR_INF, "c");
            new LogHelper(Path.Combine(sDir, "off.exe"), true, false).LogMessage(LogType.EVVINOR_INF, "d");
            Assert.True(File.Exists(Path.Combine(sDir, "app.log")));
            Assert.True(File.Exists(Path.Combine(sDir, "tool.log")));
            Assert.True(File.Exists(Path.Combine(sDir, "plain.txt")));
            Assert.False(File.Exists(Path.Combine(sDir, "off.log")));

            // An existing diagnostics folder takes the log.
            Directory.CreateDirectory(Path.Combine(sDir, "diagnostics"));
            new LogHelper(Path.Combine(sDir, "diag.exe"), true, true).LogMessage(LogType.EVVINOR_INF, "e");
            // The log moves into the diagnostics subfolder once that folder exists.
            Assert.True(File.Exists(Path.Combine(sDir, "diagnostics", "diag.log")));
        }

        [Fact]
        public void FirstErrorMarksTheFile()
        {
            string sLog = Path.Combine(NewDir(), "a.log");
            LogHelper log = new LogHelper(sLog, false, true);

            log.LogMessage(LogType.EVVINOR_INF, "first information line");
            Assert.DoesNotContain("Critical Log Entries", File.ReadAllText(sLog));
            log.LogMessage(LogType.EVVINOR_ERR, "failure");
            // The signature is written as a line before the first entry.
            string[] lines = File.ReadAllLines(sLog);
            Assert.Equal("Critical Log Entries", lines[0]);
            // The earlier INF entry stays, now below the marker.
            Assert.EndsWith("\"INF: first information line\"", lines[1]);
            Assert.EndsWith("\"ERR: failure\"", lines[2]);
        }

        [Fact]
        public void FullFileRollsToOldOrErrFile()
        {
            string sDir = NewDir();

            // A plain file at the 20 MB limit becomes <log>_old.log, replacing an older one.
            string sLog = Path.Combine(sDir, "plain.log");
            // MakeFull writes the first line and pads the file to exactly 20971520 bytes, the 20
            // MB limit.
            MakeFull(sLog, "x");
            File.WriteAllText(sLog + "_old.log", "older");
            // The entry that meets the limit goes into the renamed file with the limit marker, so
            // no plain.log remains.
            new LogHelper(sLog, false, true).LogMessage(LogType.EVVINOR_INF, "over");
            Assert.False(File.Exists(sLog));
            Assert.Contains("-----File Size Limit Reached-----", File.ReadAllText(sLog + "_old.log"));

            // A marked file is kept under the first free _errN.log name.
            sLog = Path.Combine(sDir, "marked.log");
            MakeFull(sLog, "Critical Log Entries");
            File.WriteAllText(sLog + "_err1.log", "kept");
            LogHelper log = new LogHelper(sLog, false, true);
            log.LogMessage(LogType.EVVINOR_INF, "over");
            Assert.Equal("kept", File.ReadAllText(sLog + "_err1.log"));
            // Because _err1 is taken, the file becomes _err2; it is larger than the limit because
            // the entry was added before renaming.
            Assert.True(new FileInfo(sLog + "_err2.log").Length > 20971520);

            // The next entry starts a fresh file.
            log.LogMessage(LogType.EVVINOR_INF, "next");
            // The fresh file holds only the "next" entry.
            Assert.Single(File.ReadAllLines(sLog));
        }

        private static void MakeFull(string sLog, string sFirst)
        {
            using (FileStream fs = File.Create(sLog))
            {
                byte[] first = System.Text.Encoding.ASCII.GetBytes(sFirst + "\r\n");
                fs.Write(first, 0, first.Length);
                // SetLength pads the rest of the file with zero bytes.
                fs.SetLength(20971520);
            }
        }
    }
}
