using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.Connection;
using TorroNix;
using Xunit;
using ActionLink = TorroNix.ActionLink;
using Server = DmsServer;

namespace Program.Tests.Client
{
    /// <summary>
    /// A plug-in's connection (012) through the client's dispatch (017 ConnectionDispatch) to a
    /// server connection on the DMS stand-in, and the client's action links. The client's link
    /// resolution (LinkHelper, ConnectionManager.ConnectionForUri) loads WPF types (Helper) and is
    /// followed through the code.
    /// </summary>
    public class PluginConnectionTests : IDisposable
    {
        private readonly Server.Server m_server;
        private readonly SystemConnection m_connection;
        private readonly MelveVoConnection m_plugin;
        private readonly string m_root;

        private class DispatchLink : IConnectionLink
        {
            public ConnectionDispatch Dispatch;
            public ConnectionCreateHandleResult ConnectionCreateHandle(ConnectionCreateHandleRequest request) => new ConnectionCreateHandleResult { ConnectionHandle = Dispatch.Handle };
            public void ConnectionDestroyHandle(ConnectionDestroyHandleRequest request) { }
            public ConnectionActionResult ConnectionAction(ConnectionActionRequest request) => Dispatch.ConnectionAction(request);
        }

        // The client's connection builds its item tree from WPF types in its constructor: made here without it.
        private static SystemConnection Client(DMSConnection dms)
        {
            var c = (SystemConnection)FormatterServices.GetUninitializedObject(typeof(SystemConnection));
            foreach (var (field, value) in new[] { ("<ContentConnection>k__BackingField", (object)dms), ("<Id>k__BackingField", Guid.NewGuid().ToString()) })
                typeof(SystemConnection).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, value);
            return c;
        }

        public PluginConnectionTests()
        {
            var store = new Server.Store();
            var staff = store.AddGroup("Staff", store.AddUser("alice", "alice-pw"));
            store.Grant(Server.Store.RootFolderId, staff.Id, Server.Credential.ReadFolder | Server.Credential.ModifyFolder | Server.Credential.Read | Server.Credential.Write | Server.Credential.Create);
            m_root = Server.Store.RootFolderId;
            m_server = new Server.Server(store);
            m_server.Start();
            var dms = DMSConnectionFactory.GetConnection(m_server.BaseUri.ToString(), "Archive", null, null);
            dms.Login(DummyProgressStatus.Instance, "alice", "alice-pw", null);
            m_connection = Client(dms);
            m_plugin = MelveVoConnection.OpenConnection(new DispatchLink { Dispatch = new ConnectionDispatch(null, m_connection, null) }, m_server.BaseUri);
        }

        public void Dispose()
        {
            m_connection.ContentConnection.Dispose();
            m_server.Dispose();
        }

        [Fact]
        public void APluginStoresAndDownloadsAFileThroughTheClient()
        {
            var id = m_plugin.CreateFile(m_plugin.CreateFolder(m_root, new FolderInfo { Name = "Reports" }), "q1.txt", new MemoryStream(Encoding.UTF8.GetBytes("figures")));
            var ms = new MemoryStream();
            var sdk = Connection.CreateServerConnection("Archive", m_server.BaseUri.ToString());
            sdk.Login("alice", "alice-pw");
            m_plugin.DownloadToStream(sdk.GetFiles(new[] { id }).Single(), ms);
            sdk.Dispose();
            Assert.Equal("figures", Encoding.UTF8.GetString(ms.ToArray()));
        }

        [Fact]
        public void ACloudConnectionsActionLinkGivesItsAddress()
        {
            var cloud = Client(new CloudConnection("Cloud", "AB12CD34", "app", null));
            ActionLink.SplitLink(ActionLink.CreateLink(cloud, new byte[] { 1, 2 }), out Uri host, out string owner, out byte[] data);

            // ConnectionManager.ConnectionForUri (WPF types) takes a cloud:// address's authority as the client id.
            Assert.Equal(new Uri("cloud://ab12cd34"), host);
            Assert.Equal(ActionLink.CoreOwner, owner);
            Assert.Equal(new byte[] { 1, 2 }, data);
        }
    }
}
