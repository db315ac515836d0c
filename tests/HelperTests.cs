/*
 * Runs both helpers against the real config.ini and log.txt in the base directory, so each test
 * first resets the file it checks.
 */
using System;
using System.IO;
using Xunit;

namespace AutoUpdate
{
    public class HelperTests
    {
        [Fact]
        public void WriteIniSetsKeysAndKeepsOtherLines()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");
            // Deleting first tests the no-file path: a missing section is appended with its key.
            File.Delete(path);
            InIFileHelper.write_ini("ProVer", "123", "App");
            Assert.Equal(new[] { "[App]", "ProVer=123" }, File.ReadAllLines(path));

            // Because [Other] also holds ProVer, this checks that the update stays within [App]
            // and that a new key lands before the next header.
            File.WriteAllLines(path, new[] { "[App]", "Name=FileChannel", "ProVer=123", "[Other]", "ProVer=9" });
            InIFileHelper.write_ini("ProVer", "124", "App");
            InIFileHelper.write_ini("ProVerStr", "V 1.2.4", "App");
            Assert.Equal(new[] { "[App]", "Name=FileChannel", "ProVer=124", "ProVerStr=V 1.2.4", "[Other]", "ProVer=9" }, File.ReadAllLines(path));
        }

        [Fact]
        public void WriteLogAppendsMessage()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            File.WriteAllText(path, "old" + Environment.NewLine);
            LogHelper.WriteLog("boom");
            string[] lines = File.ReadAllLines(path);
            Assert.Equal("old", lines[0]);
            Assert.EndsWith(" boom", lines[1]);
        }
    }
}
