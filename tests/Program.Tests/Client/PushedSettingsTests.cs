using System;
using Newtonsoft.Json.Linq;
using TorroNix.Config;
using Xunit;

namespace Program.Tests.Client
{
    /// <summary>
    /// The client settings an administrator pushes from the server's configuration page: the
    /// configuration part's JSON read into the page's values and written back as the server keeps it.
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
    }
}
