using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using TorroNix;
using TorroNix.Properties;
using Xunit;

namespace Program.Tests.Client
{
    /// <summary>
    /// The client's list settings (multi-line XML when serialized) written through its settings
    /// provider and read back after a new load, as at the next start.
    /// </summary>
    public class ClientSettingsTests
    {
        private static readonly string File = Path.Combine(Path.GetTempPath(), "Program.Tests.ClientSettings.ini");

        // The client's provider; only the file is chosen here (its own path asks Helper, a WPF type).
        private class Provider : IniSettingsProviderEx
        {
            public override string GetSettingsPath(bool user, bool roaming) => File;
        }

        private class ClientSettings : ApplicationSettingsBase
        {
            [UserScopedSetting, SettingsProvider(typeof(Provider))]
            public ServerList Servers { get => (ServerList)this["Servers"]; set => this["Servers"] = value; }

            [UserScopedSetting, SettingsProvider(typeof(Provider))]
            public StringCollection IgnoredServerIds { get => (StringCollection)this["IgnoredServerIds"]; set => this["IgnoredServerIds"] = value; }
        }

        [Fact]
        public void ListSettingsReadBackAfterANewLoad()
        {
            System.IO.File.Delete(File);
            var settings = new ClientSettings();
            settings.Servers = new ServerList { new ServerConfig { Name = "dms", Uri = "https://dms.example/", AutoConnect = true, ConnectionIds = { "a", "b" } } };
            settings.IgnoredServerIds = new StringCollection { "x\\1", "y" };
            settings.Save();

            var read = new ClientSettings();
            Assert.Equal("https://dms.example/", read.Servers[0].Uri);
            Assert.True(read.Servers[0].AutoConnect);
            Assert.Equal(new[] { "a", "b" }, read.Servers[0].ConnectionIds);
            Assert.Equal(new[] { "x\\1", "y" }, read.IgnoredServerIds.Cast<string>());
        }
    }
}
