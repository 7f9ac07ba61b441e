/*
 * Checks that Util.Log accepts a write before Init and, after Init with a new temp folder, writes
 * an exception's message into log.txt there.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class UtilTests
    {
        [Fact]
        public void LogWritesBeforeAndAfterInit()
        {
            Util.Log.WriteLine("before init");
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Util.Log.Init(dir);
            Util.Log.WriteException(new InvalidOperationException("boom"));
            Assert.Contains("boom", File.ReadAllText(Path.Combine(dir, "log.txt")));
        }
    }
}
