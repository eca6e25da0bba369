using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MelnoTec.DMS.App.Connect;
using Xunit;
using Server = DmsServer;

namespace Program.Tests.AppConnect
{
    /// <summary>
    /// The SDK's jobs through Connection.CreateServerConnection against the DMS server stand-in
    /// (stubs/DmsServer) started in-process on a free port of 127.0.0.1.
    /// </summary>
    public class AppConnectionTests : IDisposable
    {
        private const string Root = "00000000-0000-4000-a000-000000000000";
        private readonly Server.Server m_server;
        private readonly List<Connection> m_connections = new List<Connection>();

        public AppConnectionTests()
        {
            var store = new Server.Store();
            var staff = store.AddGroup("Staff", store.AddUser("alice", "alice-pw", "Alice Meier"), store.AddUser("carol", "carol-pw"));
            store.Grant(Server.Store.RootFolderId, staff.Id, Server.Credential.ReadFolder | Server.Credential.ModifyFolder | Server.Credential.Read
                | Server.Credential.Write | Server.Credential.Create | Server.Credential.Delete);
            m_server = new Server.Server(store);
            m_server.Start();
        }

        public void Dispose()
        {
            m_connections.ForEach(c => c.Dispose());
            m_server.Dispose();
        }

        private Connection LoggedIn(string user)
        {
            var connection = Connection.CreateServerConnection("Archive", m_server.BaseUri.ToString());
            m_connections.Add(connection);
            connection.Login(user, user + "-pw");
            return connection;
        }

        /// <summary>Whether every session has its notification socket open on the stand-in.</summary>
        private bool Listening()
        {
            lock (m_server.Store.SyncRoot)
                return m_server.Store.Sessions.All(s => s.Notifications != null);
        }

        [Fact]
        public void Login_ThenStoreAndReadAFile()
        {
            var connection = LoggedIn("alice");
            var folder = connection.CreateFolder(Root, new FolderInfo { Name = "Reports" });

            var id = connection.CreateFile(folder, "q1.txt", new MemoryStream(Encoding.UTF8.GetBytes("figures")));

            Assert.Equal(ConnectionStatus.Connected, connection.Status);
            Assert.Equal("Alice Meier", connection.UserDisplayName);
            Assert.Equal(new[] { "q1.txt" }, connection.GetChildEntries(folder, FileSystemEntryType.File).Entries.Select(e => e.Name).ToArray());
            var file = connection.GetFiles(new[] { id }).Single();
            Assert.Equal(new[] { folder }, file.GuidPath);
            var ms = new MemoryStream();
            connection.DownloadToStream(file, ms);
            Assert.Equal("figures", Encoding.UTF8.GetString(ms.ToArray()));
        }

        [Fact]
        public void Login_WithWrongPassword_GivesLoginException()
        {
            var connection = Connection.CreateServerConnection("Archive", m_server.BaseUri.ToString());
            m_connections.Add(connection);

            var ex = Assert.Throws<LoginException>(() => connection.Login("alice", "wrong"));

            Assert.Equal(LoginErrorType.WrongUsernameOrPassword, ex.Type);
        }

        [Fact]
        public void ItemAdded_IsRaised_ForAFileAnotherSessionStores()
        {
            var alice = LoggedIn("alice");
            var carol = LoggedIn("carol");
            var folder = alice.CreateFolder(Root, new FolderInfo { Name = "Shared" });
            var added = new List<ItemNotificationEventArgs>();
            var raised = new ManualResetEventSlim();
            alice.ItemAdded += (s, e) =>
            {
                lock (added)
                    added.Add(e);
                // the folder's own "added" may still come in first
                if (e.ParentId == folder)
                    raised.Set();
            };
            for (int i = 0; i < 100 && !Listening(); i++)
                Thread.Sleep(50);

            var id = carol.CreateFile(folder, "note.txt", new MemoryStream(new byte[] { 1, 2, 3 }));

            Assert.True(raised.Wait(TimeSpan.FromSeconds(10)));
            lock (added)
            {
                var e = added.Single(a => a.ParentId == folder);
                Assert.Equal(id, e.Entries.Single()["item"]);
            }
        }

    }
}
