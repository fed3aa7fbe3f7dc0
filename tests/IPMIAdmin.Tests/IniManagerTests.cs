/*
 * Tests Tools.IniManager as Window_Main.LoadIni and SaveIni use it on setting.ini.
 */
using System;
using System.IO;
using System.Linq;
using Tools;
using Xunit;

namespace IPMIAdmin.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own temporary folder and
    /// Dispose removes it afterwards.
    /// </summary>
    public class IniManagerTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format, 32 hex digits without dashes, keeps separate runs from sharing
        /// one folder.
        /// </summary>
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "IniManagerTests_" + Guid.NewGuid().ToString("N"));
        private readonly string mIniPath;

        public IniManagerTests()
        {
            Directory.CreateDirectory(mFolder);
            // Only the path is built and no file is created, which the first read in
            // MissingFileSectionOrKeyGivesTheDefault depends on.
            mIniPath = Path.Combine(mFolder, "setting.ini");
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public void SavedSettingsAreLoadedBack()
        {
            // Writer and reader are separate instances, so the values must come back from the file
            // on disk.
            IniManager saver = new IniManager(mIniPath);
            saver.WriteIniFile("IPMI", "UTIL", ".\\ipmiutil.exe");
            saver.WriteIniFile("HTTPS", "FileName", "https.txt");
            saver.WriteIniFile("Download_V2", "FileName", "zephyr.hpm");
            // The reads below expect these nullable booleans back as text that bool.TryParse
            // accepts.
            saver.WriteIniFile("Setting", "AutoLog", (bool?)true);
            saver.WriteIniFile("Setting", "HideDetail", (bool?)false);
            saver.WriteIniFile("Setting", "RetryDelayTime(Sec)", "5");

            IniManager loader = new IniManager(mIniPath);
            Assert.Equal(".\\ipmiutil.exe", loader.ReadIniFile("IPMI", "UTIL", "x"));
            Assert.Equal("https.txt", loader.ReadIniFile("HTTPS", "FileName", "x"));
            Assert.Equal("zephyr.hpm", loader.ReadIniFile("Download_V2", "FileName", "x"));
            bool autoLog, hideDetail;
            // Each default is the opposite of the saved value, so a returned default would fail
            // the asserts.
            Assert.True(bool.TryParse(loader.ReadIniFile("Setting", "AutoLog", "False"), out autoLog));
            Assert.True(bool.TryParse(loader.ReadIniFile("Setting", "HideDetail", "True"), out hideDetail));
            Assert.True(autoLog);
            Assert.False(hideDetail);
            Assert.Equal("5", loader.ReadIniFile("Setting", "RetryDelayTime(Sec)", "1"));
        }

        [Fact]
        public void MissingFileSectionOrKeyGivesTheDefault()
        {
            IniManager manager = new IniManager(mIniPath);
            // No file exists yet, so the default is expected.
            Assert.Equal(".\\ipmitool.exe", manager.ReadIniFile("IPMI", "TOOL", ".\\ipmitool.exe"));

            manager.WriteIniFile("IPMI", "UTIL", "u.exe");
            // The file now has an IPMI section without TOOL, and no BurnIn section at all, so both
            // reads give their defaults.
            Assert.Equal(".\\ipmitool.exe", manager.ReadIniFile("IPMI", "TOOL", ".\\ipmitool.exe"));
            Assert.Equal("1000", manager.ReadIniFile("BurnIn", "DelayMs", "1000"));
        }

        [Fact]
        public void HandWrittenFileIsReadWithoutRegardToCase()
        {
            // Section and key differ in case from the lookup, and the value has spaces around it,
            // so a match needs case-insensitive lookup and trimming.
            File.WriteAllLines(mIniPath, new[] { "; edited by hand", "[ipmi]", " util = C:\\tools\\ipmiutil.exe ", "", "[Setting]", "autolog=True" });
            IniManager manager = new IniManager(mIniPath);
            Assert.Equal("C:\\tools\\ipmiutil.exe", manager.ReadIniFile("IPMI", "UTIL", "x"));
            Assert.Equal("True", manager.ReadIniFile("Setting", "AutoLog", "False"));
        }

        [Fact]
        public void RewritingOneKeyKeepsEveryOtherLine()
        {
            File.WriteAllLines(mIniPath, new[] { "; edited by hand", "[IPMI]", "UTIL=u.exe", "TOOL=t.exe", "", "[Setting]", "AutoLog=True" });
            IniManager manager = new IniManager(mIniPath);
            manager.WriteIniFile("IPMI", "UTIL", "new.exe");
            manager.WriteIniFile("IPMI", "PW", "secret");

            // UTIL is changed in place, PW follows the last key of IPMI before the blank line, and
            // the comment and Setting section are unchanged.
            Assert.Equal(new[] { "; edited by hand", "[IPMI]", "UTIL=new.exe", "TOOL=t.exe", "PW=secret", "", "[Setting]", "AutoLog=True" }, File.ReadAllLines(mIniPath));
            Assert.Equal("new.exe", manager.ReadIniFile("IPMI", "UTIL", "x"));
        }
    }
}
