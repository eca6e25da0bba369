using System;
using System.IO;
using System.Linq;
using System.Text;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using Xunit;
using Server = DmsServer;

namespace Program.Tests.Client
{
    /// <summary>
    /// The connection calls of the client's file jobs against the DMS stand-in, as the client makes them (its
    /// items are WPF types and do not load under Mono: SystemConnection forwards these calls to 019).
    /// </summary>
    public class FileJobTests : IDisposable
    {
        private readonly Server.Server m_server;
        private readonly DMSConnection m_dms;

        public FileJobTests()
        {
            var store = new Server.Store();
            var alice = store.AddUser("alice", "alice-pw");
            store.Grant(Server.Store.RootFolderId, alice.Id, Server.Credential.ReadFolder | Server.Credential.ModifyFolder | Server.Credential.Read | Server.Credential.Write
                | Server.Credential.Create | Server.Credential.Version);
            store.Grant(Server.Store.RootFieldGroupId, alice.Id, Server.Credential.ModifyFields);
            m_server = new Server.Server(store);
            m_server.Start();
            m_dms = DMSConnectionFactory.GetConnection(m_server.BaseUri.ToString(), "Archive", null, null);
            m_dms.Login(DummyProgressStatus.Instance, "alice", "alice-pw", null);
        }

        public void Dispose()
        {
            m_dms.Dispose();
            m_server.Dispose();
        }

        private string FileWithVersions(string folder, string name, params string[] versions)
        {
            var id = m_dms.CreateFile(DummyProgressStatus.Instance, folder, name, new MemoryStream(Encoding.UTF8.GetBytes(name)), new FieldData[0]);
            foreach (var v in versions)
                m_dms.CreateVersion(new VersionInfo { Id = id, Version = v, FieldData = new FieldData[0] });
            return id;
        }

        /// <summary>
        /// Save Version and Archive (FileSystemActions, the archive dialog's keep date, BgJobs after an upload)
        /// read each file's last version as id@MaxVersion: one version per file, in the files' order.
        /// </summary>
        [Fact]
        public void SaveVersionAndArchiveReadEachFilesLastVersion()
        {
            var folder = m_dms.CreateFolder(null, new FolderInfo { Name = "Projects" });
            var a = FileWithVersions(folder, "a.txt", "0.0.1.0", "0.0.2.0");
            var b = FileWithVersions(folder, "b.txt", "0.0.1.0");
            var infos = m_dms.GetFiles(new[] { a, b });

            var last = m_dms.GetVersions(infos.Select(i => i.Id + "@" + i.MaxVersion).ToArray(), true);

            Assert.Equal(new[] { a, b }, last.Select(v => v.Id));
            Assert.Equal(new[] { new CKVersion("0.0.2.0"), new CKVersion("0.0.1.0") }, last.Select(v => new CKVersion(v.Version)));
            m_dms.CreateVersion(new VersionInfo { Id = a, Version = "0.0.3.0", FieldData = last[0].FieldData ?? new FieldData[0] });
            Assert.Equal(new CKVersion("0.0.3.0"), new CKVersion(m_dms.GetFile(a).MaxVersion));
        }

        /// <summary>
        /// Field management (FieldManagementModel) takes its root by Globals.FieldRootId: the entry is a
        /// field group (SystemConnection makes a FieldGroupItem of it) whose children are the groups.
        /// </summary>
        [Fact]
        public void FieldManagementFindsTheFieldRoot()
        {
            var group = m_dms.CreateFieldGroup(Globals.FieldRootId, "Invoice");

            var root = m_dms.GetEntries(new[] { Globals.FieldRootId }).Single();

            Assert.True(root.Type.HasFlag(FileSystemEntryType.FieldGroup));
            Assert.Contains(m_dms.GetChildEntries(root.Id, FileSystemEntryType.Field | FileSystemEntryType.FieldGroup).Entries, e => e.Id == group);
        }
    }
}
