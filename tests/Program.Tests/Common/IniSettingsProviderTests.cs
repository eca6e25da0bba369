using System.Configuration;
using System.IO;
using MelnoTec.Common;
using Xunit;

namespace Program.Tests.Common
{
    public class IniSettingsProviderTests
    {
        private static readonly string Dir = Path.Combine(Path.GetTempPath(), "Program.Tests.IniSettings");

        // As the desktop client's own provider does, the derived one only chooses the file.
        private class FileProvider : IniSettingsProvider
        {
            public override string GetSettingsPath(bool user, bool roaming)
            {
                return Path.Combine(Dir, (user ? "user" : "machine") + ".ini");
            }
        }

        private class Settings : ApplicationSettingsBase
        {
            [UserScopedSetting, SettingsProvider(typeof(FileProvider)), DefaultSettingValue("3")]
            public int Count
            {
                get { return (int)this["Count"]; }
                set { this["Count"] = value; }
            }
        }

        [Fact]
        public void SavedSettingsAreReadBackFromTheIniFile()
        {
            if (Directory.Exists(Dir))
                Directory.Delete(Dir, true);

            var settings = new Settings();
            Assert.Equal(3, settings.Count);
            settings.Count = 7;
            settings.Save();

            Assert.Equal(7, new Settings().Count);
            Assert.Equal("7", new IniConfig(Path.Combine(Dir, "user.ini")).Sections["Settings"]["Count"].Value);
        }
    }
}
