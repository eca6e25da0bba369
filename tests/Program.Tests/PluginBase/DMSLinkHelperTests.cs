using System;
using MelnoTec.DMS.ClientPlugin.Base;
using Xunit;

namespace Program.Tests.PluginBase
{
    public class DMSLinkHelperTests
    {
        [Fact]
        public void LinksAreMadeFromTheConnectionUriCheckedAndSplitByTheHost()
        {
            var link = new FakeConnectionLink();
            link.Answer("GetURI", new Uri("https://dms.example:8443/archive"));
            // The host's answer "file-9?3" is split at the '?' into item "file-9" and version "3".
            link.Answer("SplitLink", "file-9?3");
            var connection = MelveVoConnection.OpenConnection(link, new Uri("https://dms.example:8443/archive"));

            var made = connection.CreateLink("file-9");
            Assert.Equal("url:melvevo://dms.example:8443/https/archive/file-9", made);

            Assert.True(connection.IsValidLink(made));
            // The newest request carries the made link as its first parameter.
            Assert.Equal(made, link.Requests[link.Requests.Count - 1].SerializedParameters[0]);
            Assert.False(connection.IsValidLink("https://dms.example:8443/archive/file-9"));

            connection.SplitLink(made, out var item, out var version);
            Assert.Equal(("file-9", "3"), (item, version));
        }
    }
}
