using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Program.Tests.ImportRobot
{
    /// <summary>
    /// The program as README starts it: WeldaVik.exe /CONFIG (the settings file shipped beside
    /// it) /CONSOLE under mono. The settings are read through XmlConfig, whose root element name
    /// is a hidden string, so the run stops in its initialization with exit code 4.
    /// </summary>
    public class ProgramStartTests
    {
        [Fact]
        public void ConsoleRunStopsAtTheSettingsWithExitCode4()
        {
            // CodeBase: the test runner may run a shadow copy of the assembly.
            string exe = new System.Uri(typeof(ProviderRegistry).Assembly.CodeBase).LocalPath;
            string config = Path.Combine(Path.GetDirectoryName(exe), CkCfg.DEFAULTXMLFILENAME);
            Assert.True(File.Exists(config));
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" /CONFIG \"" + config + "\" /CONSOLE")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(4, process.ExitCode);
                Assert.Contains(Strings.Logging_Initialization_Failed + Environment.NewLine, output);
                Assert.Contains("XmlConfig.LoadXml", output);
            }
        }

        [Fact]
        public void XMLEscapeKeepsQuotesAtTheEnds()
        {
            var escape = typeof(ProviderRegistry).Assembly.GetType("Program").GetMethod("XMLEscape", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.Equal("\"a&lt;b\"", escape.Invoke(null, new object[] { new object[] { "\"a<b\"" } }));
        }
    }
}
