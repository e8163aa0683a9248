/*
 * Reaches the nested NTFSAccessControl class by reflection through the ntfs alias and runs
 * TraceDirectorySecurity on the temp folder. It checks the return value, the error text in the out
 * argument and the lines logged next to the assembly. The log is deleted first so that only this
 * run's lines count.
 */
extern alias ntfs;

namespace ZaldeRia.Tests
{
    using System;
    using System.IO;
    using System.Reflection;
    using Xunit;

    /// <summary>
    /// NTFSAccess's trace job through its own NTFSAccessControl, as Main calls it.
    /// </summary>
    public class NTFSAccessTests
    {
        [Fact]
        public void TraceReportsPlatformErrorAndLogs()
        {
            Assembly asm = typeof(ntfs::ZaldeRia.Diagnostics.LogHelper).Assembly;
            string sLog = Path.ChangeExtension(asm.Location, ".log");
            File.Delete(sLog);

            object ac = Activator.CreateInstance(asm.GetType("NTFSAccess.Program+NTFSAccessControl"), true);
            // After Invoke, args[1] holds the value of the out parameter.
            object[] args = new object[] { Path.GetTempPath(), null };
            int res = (int)ac.GetType().GetMethod("TraceDirectorySecurity").Invoke(ac, args);

            // Here the security lookup throws, giving a result of 1 and an error message.
            Assert.Equal(1, res);
            Assert.StartsWith("ERROR: On retrieving directory security information.", (string)args[1]);
            Assert.Contains("Error Details: ", (string)args[1]);
            string sText = File.ReadAllText(sLog);
            Assert.Contains("INF: Begin TraceDirectorySecurity('" + Path.GetTempPath() + "')", sText);
            Assert.Contains("ERR: Exception Type: ", sText);
            Assert.Contains("INF: Ready TraceDirectorySecurity() = 1", sText);
        }
    }
}
