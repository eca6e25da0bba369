using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.Connection;
using TorroNix;
using Xunit;
using Server = DmsServer;
using Types = MelnoTec.DMS.Connection.Types;

namespace Program.Tests.Client
{
    /// <summary>
    /// A plug-in's connection (012 MelveVoConnection) through the desktop client's dispatch (017
    /// ConnectionDispatch, over a SystemConnection without its tree) to the DMS stand-in; the link
    /// hands each action to the dispatch as PluginBridge does.
    /// </summary>
    public class PluginLinkDispatchTests : IDisposable
    {
        private readonly Server.Server m_server = new Server.Server(new Server.Store());
        private DMSConnection m_dms;
        private ConnectionDispatch m_dispatch;

        private class Link : IConnectionLink
        {
            public ConnectionDispatch Dispatch;
            public ConnectionCreateHandleResult ConnectionCreateHandle(ConnectionCreateHandleRequest request) => new ConnectionCreateHandleResult { ConnectionHandle = Dispatch.Handle };
            public void ConnectionDestroyHandle(ConnectionDestroyHandleRequest request) { }
            public ConnectionActionResult ConnectionAction(ConnectionActionRequest request) => Dispatch.ConnectionAction(request);
        }

        /// <summary>A SystemConnection with its DMS connection and id only (its tree needs WPF).</summary>
        private static SystemConnection Connection(DMSConnection dms)
        {
            var c = (SystemConnection)FormatterServices.GetUninitializedObject(typeof(SystemConnection));
            typeof(SystemConnection).GetField("<ContentConnection>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, dms);
            typeof(SystemConnection).GetField("<Id>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, Guid.NewGuid().ToString());
            return c;
        }

        public void Dispose()
        {
            m_dispatch?.Dispose();
            m_dms?.Dispose();
            m_server.Dispose();
        }

        [Fact]
        public void APluginReadsEntriesFilesFoldersVersionsAndFieldsByTheirIds_AndSavesServerRules()
        {
            var admin = m_server.Store.AddUser("admin", "admin-pw", admin: true);
            m_server.Start();
            m_dms = DMSConnectionFactory.GetConnection(m_server.BaseUri.ToString(), "Archive", null, null);
            m_dms.Login(DummyProgressStatus.Instance, "admin", "admin-pw", null);
            var folder = m_dms.CreateFolder(null, new Types.FolderInfo { Name = "Letters" });
            var a = m_dms.CreateFile(DummyProgressStatus.Instance, folder, "a.txt", new MemoryStream(Encoding.UTF8.GetBytes("a")), new Types.FieldData[0]);
            var b = m_dms.CreateFile(DummyProgressStatus.Instance, folder, "b.txt", new MemoryStream(Encoding.UTF8.GetBytes("b")), new Types.FieldData[0]);
            m_dms.CreateVersion(new Types.VersionInfo { Id = a, Version = "0.0.1.0", FieldData = new Types.FieldData[0] });
            var field = m_dms.CreateField("00000000-0000-4000-a000-000000000001", new Types.MetaField { Name = "Number", Type = "line", Config = "" });
            m_dispatch = new ConnectionDispatch(null, Connection(m_dms), null);
            var plugin = MelveVoConnection.OpenConnection(new Link { Dispatch = m_dispatch }, m_server.BaseUri);

            Assert.Equal(new[] { "a.txt", "b.txt" }, plugin.GetFiles(new[] { a, b }).Select(f => f.Name).ToArray());
            Assert.Equal(new[] { "b.txt", "a.txt" }, plugin.GetEntries(new[] { b, a }).Select(e => e.Name).ToArray());
            Assert.Equal("Letters", plugin.GetFolders(new[] { folder }).Single().Name);
            Assert.Equal(a, plugin.GetVersions(new[] { a }).Single().Id);
            Assert.Equal("Number", plugin.GetFieldData(new[] { field }).Single().Name);
            plugin.SaveConnectionRules(new[] { new MelnoTec.DMS.App.Connect.CredRule { Object = new MelnoTec.DMS.App.Connect.CredObject { Id = admin.Id, Type = MelnoTec.DMS.App.Connect.CredObjectType.User }, Allowed = new[] { MelnoTec.DMS.App.Connect.Credential.UserManagement }, Denied = new MelnoTec.DMS.App.Connect.Credential[0] } });
            Assert.Equal(admin.Id, plugin.GetConnectionRules().Single().Object.Id);
        }
    }
}
