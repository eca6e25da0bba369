using System;
using System.Collections.Generic;
using System.IO;
using MelnoTec.Common;
using Newtonsoft.Json.Linq;
using TorroNix.Config;
using Xunit;

namespace Program.Tests.Client
{
    /// <summary>
    /// The client settings an administrator pushes: the server configuration page's part (its JSON
    /// read into the page's values and written back as the server keeps it), and the client applying
    /// the defaults the server sends at login. The server makes the client's document from the parts
    /// (each value with its part's type); that is not in this source, so the two halves are tested
    /// apart. The client's ConfigManager loads WPF types (Helper) under Mono, so its general group is
    /// built and loaded here as ConfigManager does it.
    /// </summary>
    public class PushedSettingsTests
    {
        [Fact]
        public void AConfigurationPartsJsonIsReadAndWrittenBack()
        {
            var page = new PushedLocalConfigGeneralConfigManager();
            page.Load("{\"general\":{\"extended-logging\":true,\"notification-interval\":\"00:15:00\",\"preview-type\":\"MainFileOnly\","
                + "\"language\":\"{\\\"clientLanguage\\\":\\\"en\\\",\\\"applicationLanguage\\\":\\\"de\\\"}\"},\"General.Type\":2}");

            Assert.Equal(GlobalConfigType.Server, page.ConfigType);
            Assert.True(page.General.ExtendedLogging.Value);
            Assert.Equal(TimeSpan.FromMinutes(15), page.General.NotificationInterval.Value);
            Assert.Equal(ConfigPreviewType.MainFileOnly, page.General.PreviewType.Value);
            Assert.Equal("en", page.General.Languages.Value.PushedClientLanguage);
            Assert.True(page.General.ShowNotifications.Value); // not pushed: its default

            page.General.ShowNotifications.Value = false;
            page.ConfigType = GlobalConfigType.ClientOverwrite;
            string json = page.GetJsonString();

            Assert.False((bool)JObject.Parse(json)["general"]["show-notifications"]);
            var next = new PushedLocalConfigGeneralConfigManager();
            next.Load(json);
            Assert.Equal(GlobalConfigType.ClientOverwrite, next.ConfigType);
            Assert.False(next.General.ShowNotifications.Value);
            Assert.Equal(ConfigPreviewType.MainFileOnly, next.General.PreviewType.Value);
            Assert.Equal("de", next.General.Languages.Value.ApplicationLanguage);
        }

        private class ClientConfig : IGroupParent
        {
            public List<ConfigGroup> Groups { get; } = new List<ConfigGroup>();
            public GlobalConfigType GlobalConfigType => GlobalConfigType.Client;
        }

        [Fact]
        public void TheClientTakesTheServersDefaultsAsTheTypeSays()
        {
            var ini = new IniConfig(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini"));
            var general = new GeneralConfigGroup(new ClientConfig(), TorroNix.Strings.GENERAL, ini);
            var logging = general.ExtendedLogging;
            JObject Received(GlobalConfigType type, bool value) => new JObject { ["General.Type"] = (int)type, [logging.Name] = new JObject { [logging.Name] = value } };

            general.LoadConfig(Received(GlobalConfigType.Server, true));
            Assert.True(logging.Value);
            Assert.False(logging.CanModify);
            Assert.Equal("True", ini.Sections["General"]["ExtendedLogging"].Value);

            general.LoadConfig(Received(GlobalConfigType.ClientOverwrite, false));
            Assert.False(logging.DefaultValue);
            Assert.True(logging.Value); // the user's own value stays
            logging.Value = false;
            Assert.Equal("False", ini.Sections["General"]["ExtendedLogging"].Value);
        }
    }
}
