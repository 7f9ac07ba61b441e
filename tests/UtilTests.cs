using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class SettingsFile
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }

    public class UtilTests
    {
        [Fact]
        public void SettingsRoundTripThroughXml()
        {
            var path = Path.GetTempFileName();
            Util.Serialization.SerializeToXML(typeof(SettingsFile), new SettingsFile { Name = "a", Count = 3 }, path);
            var back = (SettingsFile)Util.Serialization.DeserializeFromXML(typeof(SettingsFile), path);
            Assert.Equal("a", back.Name);
            Assert.Equal(3, back.Count);
            File.Delete(path);
            Assert.ThrowsAny<IOException>(() => Util.Serialization.DeserializeFromXML(typeof(SettingsFile), path));
        }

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
