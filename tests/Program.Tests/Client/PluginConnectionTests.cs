/*
 * Starts a DMS server whose store has one admin user, logs a DMSConnection in as that user and
 * wraps it in a SystemConnection made without its constructor. It then opens a plug-in connection
 * whose link passes every action to a ConnectionDispatch over that client connection. xUnit makes
 * a new instance for each test, so each test gets its own server and connections. The link tests
 * touch no server: they split action links, fill ConnectionManager's private static lists (emptied
 * again afterwards), call LinkHelper's private parser and compare ResolveLink's errors.
 */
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
using Types = MelnoTec.DMS.Connection.Types;

namespace Program.Tests.Client
{
    /// <summary>
    /// A plug-in's connection (012) through the client's dispatch (017 ConnectionDispatch) to a
    /// server connection on the DMS stand-in (012's id lists and rules go one parameter each), and
    /// the client's action links. The client's link
    /// resolution (LinkHelper, ConnectionManager.ConnectionForUri) loads WPF types (Helper) and is
    /// followed through the code.
    /// </summary>
    public class PluginConnectionTests : IDisposable
    {
        /// <summary>
        /// Started in the constructor and disposed after the client's DMS connection.
        /// </summary>
        private readonly Server.Server m_server;
        private readonly SystemConnection m_connection;
        /// <summary>
        /// The plug-in side: each of its calls travels through DispatchLink into m_connection in
        /// the same process.
        /// </summary>
        private readonly MelveVoConnection m_plugin;
        private readonly string m_root;
        /// <summary>
        /// Its Id is the rule object saved and read back in the rules test.
        /// </summary>
        private readonly Server.User m_alice;

        /// <summary>
        /// A link with no transport: a new handle is the dispatch's own handle, destroying a handle
        /// does nothing, and each action goes straight to ConnectionDispatch.ConnectionAction.
        /// </summary>
        private class DispatchLink : IConnectionLink
        {
            /// <summary>
            /// Every member reads this field, so it is set in the object initializer before the
            /// link reaches OpenConnection.
            /// </summary>
            public ConnectionDispatch Dispatch;
            public ConnectionCreateHandleResult ConnectionCreateHandle(ConnectionCreateHandleRequest request) => new ConnectionCreateHandleResult { ConnectionHandle = Dispatch.Handle };
            public void ConnectionDestroyHandle(ConnectionDestroyHandleRequest request) { }
            public ConnectionActionResult ConnectionAction(ConnectionActionRequest request) => Dispatch.ConnectionAction(request);
        }

        // The client's connection builds its item tree from WPF types in its constructor: made here without it.
        private static SystemConnection Client(DMSConnection dms)
        {
            // No constructor runs, so every field stays at its default except the two set below.
            var client = (SystemConnection)FormatterServices.GetUninitializedObject(typeof(SystemConnection));
            // These are the ContentConnection and Id auto-property backing fields; the (object)
            // cast lets both values share one tuple type. If a name does not match, GetField
            // returns null and SetValue throws.
            foreach (var (field, value) in new[] { ("<ContentConnection>k__BackingField", (object)dms), ("<Id>k__BackingField", Guid.NewGuid().ToString()) })
                typeof(SystemConnection).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, value);
            return client;
        }

        /// <summary>
        /// The order matters: the server must be started before BaseUri is used, and the login must
        /// come before the wrap so plug-in calls run as alice.
        /// </summary>
        public PluginConnectionTests()
        {
            var store = new Server.Store();
            m_alice = store.AddUser("alice", "alice-pw", admin: true);
            m_root = Server.Store.RootFolderId;
            m_server = new Server.Server(store);
            m_server.Start();
            var dms = DMSConnectionFactory.GetConnection(m_server.BaseUri.ToString(), "Archive", null, null);
            dms.Login(DummyProgressStatus.Instance, "alice", "alice-pw", null);
            m_connection = Client(dms);
            // Only the connection argument of the dispatch is given; the other two are null.
            m_plugin = MelveVoConnection.OpenConnection(new DispatchLink { Dispatch = new ConnectionDispatch(null, m_connection, null) }, m_server.BaseUri);
        }

        /// <summary>
        /// The DMS connection is closed before the server it talks to.
        /// </summary>
        public void Dispose()
        {
            m_connection.ContentConnection.Dispose();
            m_server.Dispose();
        }

        [Fact]
        public void APluginStoresAndDownloadsAFileThroughTheClient()
        {
            // The folder and the file are both created through the plug-in, under the store's root
            // folder.
            var id = m_plugin.CreateFile(m_plugin.CreateFolder(m_root, new FolderInfo { Name = "Reports" }), "q1.txt", new MemoryStream(Encoding.UTF8.GetBytes("figures")));
            var ms = new MemoryStream();
            // A second, separately logged-in SDK connection supplies the file info, so the
            // download is checked against data not read through the plug-in.
            var sdk = Connection.CreateServerConnection("Archive", m_server.BaseUri.ToString());
            sdk.Login("alice", "alice-pw");
            m_plugin.DownloadToStream(sdk.GetFiles(new[] { id }).Single(), ms);
            // The bytes are already in ms, so the SDK connection can be closed before the assert.
            sdk.Dispose();
            Assert.Equal("figures", Encoding.UTF8.GetString(ms.ToArray()));
        }

        [Fact]
        public void APluginReadsEntriesFilesFoldersVersionsAndFieldsByTheirIds_AndSavesServerRules()
        {
            // Here the data is created directly on the DMS connection and read only through the
            // plug-in.
            var dms = m_connection.ContentConnection;
            var folder = dms.CreateFolder(null, new Types.FolderInfo { Name = "Letters" });
            var a = dms.CreateFile(DummyProgressStatus.Instance, folder, "a.txt", new MemoryStream(Encoding.UTF8.GetBytes("a")), new Types.FieldData[0]);
            var b = dms.CreateFile(DummyProgressStatus.Instance, folder, "b.txt", new MemoryStream(Encoding.UTF8.GetBytes("b")), new Types.FieldData[0]);
            dms.CreateVersion(new Types.VersionInfo { Id = a, Version = "0.0.1.0", FieldData = new Types.FieldData[0] });
            var field = dms.CreateField("00000000-0000-4000-a000-000000000001", new Types.MetaField { Name = "Number", Type = "line", Config = "" });

            Assert.Equal(new[] { "a.txt", "b.txt" }, m_plugin.GetFiles(new[] { a, b }).Select(f => f.Name).ToArray());
            // The result follows the order of the ids asked for: b then a gives b.txt, a.txt.
            Assert.Equal(new[] { "b.txt", "a.txt" }, m_plugin.GetEntries(new[] { b, a }).Select(e => e.Name).ToArray());
            Assert.Equal("Letters", m_plugin.GetFolders(new[] { folder }).Single().Name);
            Assert.Equal(a, m_plugin.GetVersions(new[] { a }).Single().Id);
            Assert.Equal("Number", m_plugin.GetFieldData(new[] { field }).Single().Name);
            // One rule gives alice UserManagement with nothing denied; reading the rules back must
            // return exactly that one rule.
            m_plugin.SaveConnectionRules(new[] { new CredRule { Object = new CredObject { Id = m_alice.Id, Type = CredObjectType.User }, Allowed = new[] { Credential.UserManagement }, Denied = new Credential[0] } });
            Assert.Equal(m_alice.Id, m_plugin.GetConnectionRules().Single().Object.Id);
        }

        [Fact]
        public void ACloudConnectionsActionLinkGivesItsAddress()
        {
            var cloud = Client(new CloudConnection("Cloud", "AB12CD34", "app", null));
            // CreateLink and SplitLink are run as a round trip: the host, owner and data come back
            // out of the link that was built.
            ActionLink.SplitLink(ActionLink.CreateLink(cloud, new byte[] { 1, 2 }), out Uri host, out string owner, out byte[] data);

            // ConnectionManager.ConnectionForUri (WPF types) takes a cloud:// address's authority as the client id.
            Assert.Equal(new Uri("cloud://ab12cd34"), host);
            // The bytes passed in come back unchanged, with the core owner.
            Assert.Equal(ActionLink.CoreOwner, owner);
            Assert.Equal(new byte[] { 1, 2 }, data);
        }

        [Fact]
        public void ACloudHostsActionLinkGivesTheCloudAddress()
        {
            // A link on the cdms.cloud host with an id segment and a MelveVo segment.
            ActionLink.SplitLink("dmsaction://cdms.cloud/AB12CD34EF56GH/MelveVo?AQI", out Uri host, out string owner, out byte[] data);

            // The id segment becomes the path of the https address and keeps its case.
            Assert.Equal(new Uri("https://melvevo.cloud/AB12CD34EF56GH"), host);
            Assert.Equal(ActionLink.CoreOwner, owner);
        }

        /// <summary>
        /// A link's stored connection id of a cloud connection (LinkHelper) finds that cloud connection.
        /// </summary>
        [Fact]
        public void AStoredCloudConnectionIdFindsItsCloudConnection()
        {
            var cloud = Client(new CloudConnection("Cloud", "AB12CD34", "app", null));
            // The lists InitConnections fills from the settings (its connections need WPF types): set here.
            var lists = new (string, object)[] { ("clouds", new System.Collections.Generic.Dictionary<SystemConnection, TorroNix.Properties.CloudConfig> { [cloud] = new TorroNix.Properties.CloudConfig() }),
                ("servers", new System.Collections.Generic.Dictionary<SystemConnection, TorroNix.Properties.ServerConfig>()),
                ("cloudConnectionIds", new TorroNix.Properties.StringDict { new TorroNix.Properties.StringTuple { Key = cloud.ClientId, Value = "conn-1" } }),
                ("serverConnectionIds", new TorroNix.Properties.StringDict()) };
            // A null target because the fields are static.
            void Set(string name, object value) => typeof(ConnectionManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
            // The lists are static, so the finally block empties them even when the assert fails
            // and later tests do not see them.
            try
            {
                foreach (var (name, value) in lists)
                    Set(name, value);
                // The StringDict entry maps the cloud's ClientId to conn-1, so conn-1 resolves to
                // that exact instance.
                Assert.Same(cloud, ConnectionManager.ConnectionForConnectionId("conn-1"));
            }
            finally
            {
                foreach (var (name, _) in lists)
                    Set(name, null);
            }
        }

        [Fact]
        public void AHubLinkGivesItsCloudsAddress()
        {
            // LinkHelper's lookup loads WPF types: its reading of the link (a private step) is called alone.
            var args = new object[] { "dms:dms://hub/cloud/AB12CD34/Letters/x.pdf?7", null, null, null };
            // Invoke writes the method's three out values back into args[1..3]: here args[1]
            // becomes the cloud address with its folder and args[3] the text after '?'.
            typeof(LinkHelper).GetMethod("GetPartsFromHtmlLink", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new LinkHelper(), args);

            // Both sides are parsed as Uri, which lowercases the host, so AB12CD34 matches
            // ab12cd34.
            Assert.Equal(new Uri("cloud://ab12cd34/Letters"), new Uri((string)args[1]));
            Assert.Equal("7", args[3]);
        }

        [Fact]
        public async System.Threading.Tasks.Task APluginLinkWithADrivePrefixIsReadAsTheBareLink()
        {
            // The connection lookup loads WPF types: a link with too few segments stops before it, with the link it read.
            var bare = await Assert.ThrowsAnyAsync<Exception>(() => PluginAPIHelpers.ResolveLink("syntheos-omnios://host/item"));
            var prefixed = await Assert.ThrowsAnyAsync<Exception>(() => PluginAPIHelpers.ResolveLink(@"D:\syntheos-omnios://host/item"));

            // Equal messages mean the D:\ prefix was dropped before the link was read.
            Assert.Equal(bare.Message, prefixed.Message);
        }
    }
}
