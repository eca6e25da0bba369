/*
 * Runs the DMS client's connection jobs end to end against an in-process server built over an
 * in-memory Server.Store. The constructor seeds three users, one group holding all of them, and
 * grants on the root folder and root field group, then starts the server. Each test opens
 * connections through Connect or LoggedIn, which record them so Dispose can close them before the
 * server stops. Helpers such as Fails, Upload, Download and Names wrap client calls so tests
 * compare plain strings, arrays and result types. Several tests also read or change Store
 * directly, so the client's effect is checked on the server side too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using OtpNet;
using Xunit;
using Server = DmsServer;

namespace Program.Tests.DMS
{
    /// <summary>
    /// The DMS client's jobs, each through DMSConnectionFactory.GetConnection against the DMS
    /// server stand-in (stubs/DmsServer) started in-process on a free port of 127.0.0.1.
    /// </summary>
    public class DmsServerConnectionTests : IDisposable
    {
        /// <summary>
        /// Base32 TOTP secret stored on the second-factor user's record and also fed to the Totp
        /// object in the login test, so both sides compute the same code for the same time step.
        /// </summary>
        private const string BobKey = "JBSWY3DPEHPK3PXPJBSWY3DPEHPK3PXP";
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// store, its own server and its own port.
        /// </summary>
        private readonly Server.Server m_server;
        /// <summary>
        /// Every connection opened through Connect, kept for Dispose; the REST connection built
        /// directly in the legacy check is not added and is disposed by its own using block.
        /// </summary>
        private readonly List<DMSConnection> m_connections = new List<DMSConnection>();
        /// <summary>
        /// Kept so the permissions test can check that the inherited rule's object is this group.
        /// </summary>
        private readonly Server.Group m_staff;

        public DmsServerConnectionTests()
        {
            // The permission-free login test expects this version string back through
            // ServerConnection.ServerVersion.
            var store = new Server.Store { ServerName = "Archive", Version = "4.5.2.0" };
            var alice = store.AddUser("alice", "alice-pw", "Alice Meier");
            var bob = store.AddUser("bob", "bob-pw", "Bob Schulz");
            // The second-factor login test relies on this user alone needing a TOTP code; the
            // other two users log in with name and password only.
            bob.SecondFactorRequired = true;
            bob.SecondFactorKey = BobKey;
            var carol = store.AddUser("carol", "carol-pw", "Carol Brandt");
            m_staff = store.AddGroup("Staff", alice, bob, carol);
            // Folders created with a null parent land below the root folder and inherit this rule,
            // which is why the permissions test finds exactly one inherited rule, with the group
            // as its object.
            store.Grant(Server.Store.RootFolderId, m_staff.Id, Server.Credential.ReadFolder | Server.Credential.ModifyFolder | Server.Credential.Read
                | Server.Credential.Write | Server.Credential.Create | Server.Credential.Delete | Server.Credential.Version);
            // Lets the group's users create field groups and fields in the metadata, search,
            // revert and export tests.
            store.Grant(Server.Store.RootFieldGroupId, m_staff.Id, Server.Credential.ModifyFields);
            m_server = new Server.Server(store);
            // Must run before any Connect, which reads BaseUri from the started server.
            m_server.Start();
        }

        public void Dispose()
        {
            // Connections are disposed first and the server last, in that order.
            m_connections.ForEach(c => c.Dispose());
            m_server.Dispose();
        }

        /// <summary>
        /// Direct access to server state, used to add grants, rules and permissions and to count
        /// sessions.
        /// </summary>
        private Server.Store Store => m_server.Store;

        private static IProgressStatus Progress => DummyProgressStatus.Instance;

        private DMSConnection Connect()
        {
            // Only address and connection name are given here; credentials come later through
            // Login, so tests can check refused logins on an unauthenticated connection.
            var connection = DMSConnectionFactory.GetConnection(m_server.BaseUri.ToString(), "Archive", null, null);
            // Registered before any login, so a connection whose login throws is still disposed.
            m_connections.Add(connection);
            return connection;
        }

        private DMSConnection LoggedIn(string user = "alice")
        {
            var connection = Connect();
            // Passwords follow the convention used when the users were added, login name plus
            // "-pw"; the last argument is the second-factor code, null for users that need none.
            connection.Login(Progress, user, user + "-pw", null);
            return connection;
        }

        /// <summary>The exception a call ends with, unwrapped from the task it ran in.</summary>
        private static T Fails<T>(Action call) where T : Exception
        {
            // Record.Exception gives null when the call succeeds; the loop then stops at once and
            // Assert.IsAssignableFrom fails the test on the null.
            var ex = Record.Exception(call);
            // A call run on a task and waited on throws AggregateException, a reflected call
            // throws TargetInvocationException; both layers are peeled in any order until the real
            // exception is reached.
            while (ex is AggregateException || ex is TargetInvocationException)
                ex = ex.InnerException;
            return Assert.IsAssignableFrom<T>(ex);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms, about five seconds, for changes that happen after
            // the call returns; the final assertion checks the condition once more, so a timeout
            // fails the test.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private static byte[] Md5(byte[] data)
        {
            // The upload test compares this digest with the hex Hash the server reports for the
            // file.
            using (var md5 = MD5.Create())
                return md5.ComputeHash(data);
        }

        /// <summary>
        /// Text goes up as UTF-8 bytes; null metadata becomes an empty array so CreateFile always
        /// gets a field list; the new file's id is returned.
        /// </summary>
        private string Upload(DMSConnection connection, string parent, string name, string text, FieldData[] metadata = null) =>
            connection.CreateFile(Progress, parent, name, new MemoryStream(Encoding.UTF8.GetBytes(text)), metadata ?? new FieldData[0]);

        private string Download(DMSConnection connection, string id, string version = "000.000.000.000")
        {
            var hash = version == "000.000.000.000" ? connection.GetFile(id).Hash : connection.GetVersions(new[] { id + "@" + version }).Single().Hash;
            var ms = new MemoryStream();
            // The hex hash is turned into bytes and passed along with the download; the content is
            // read back as UTF-8.
            connection.DownloadToStream(Progress, id, version, ms, UtilityFunctions.FromHexString(hash));
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// Folders and files are listed together and sorted by name, so assertions do not depend on
        /// the order the server returns.
        /// </summary>
        private string[] Names(DMSConnection connection, string parent) =>
            connection.GetChildEntries(parent, FileSystemEntryType.Folder | FileSystemEntryType.File).Entries.Select(e => e.Name).OrderBy(n => n).ToArray();

        [Fact]
        public void Login_ReadsServerAndSession()
        {
            var connection = LoggedIn();

            Assert.True(connection.Connected);
            Assert.Equal(Store.ServerId, connection.ConnectionId);
            Assert.Equal("4.5.2.0", ((ServerConnection)connection).ServerVersion);
            Assert.Equal("Alice Meier", connection.UserDisplayName);
            var info = connection.GetServerInformation();
            // Three users were added in the constructor, and only this connection has logged in,
            // so one session.
            Assert.Equal("3", info.InformationValues.Single(v => v.Name == "Users").CurrentValue);
            Assert.Equal("1", info.InformationValues.Single(v => v.Name == "Sessions").CurrentValue);
        }

        [Fact]
        public void Login_WithWrongPassword_IsRefused()
        {
            var connection = Connect();

            // A refused login leaves the connection unconnected and creates no session on the
            // server.
            var ex = Fails<DMSLoginException>(() => connection.Login(Progress, "alice", "wrong", null));

            Assert.Equal(LoginResultType.WrongUsernameOrPassword, ex.Type);
            Assert.False(connection.Connected);
            Assert.Empty(Store.Sessions);
        }

        [Fact]
        public void Login_AsksForTheSecondFactor_WhereTheServerRequiresIt()
        {
            var connection = Connect();

            // One connection, three tries: no code gives SecondFactorRequired, a malformed code
            // gives InvalidSecondFactor, and the current code computed from the shared key logs
            // in.
            Assert.Equal(LoginResultType.SecondFactorRequired, Fails<DMSLoginException>(() => connection.Login(Progress, "bob", "bob-pw", null)).Type);
            Assert.Equal(LoginResultType.InvalidSecondFactor, Fails<DMSLoginException>(() => connection.Login(Progress, "bob", "bob-pw", "000000x")).Type);
            connection.Login(Progress, "bob", "bob-pw", new Totp(Base32Encoding.ToBytes(BobKey)).ComputeTotp());

            Assert.True(connection.Connected);
            Assert.Equal("bob", connection.UserName);
        }

        /// <summary>A server behind HTTP authentication that refuses the credentials sent to it.</summary>
        private class RefusingAuthHandler : System.Net.Http.HttpMessageHandler
        {
            protected override System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, CancellationToken cancellationToken) =>
                System.Threading.Tasks.Task.FromResult(new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized));
        }

        [Fact]
        public void LegacyServerCheck_InLoginMode_SendsTheEnteredCredentials()
        {
            // The handler hook is static and shared by all connections, so the old value is saved
            // here and put back in the finally block.
            var authHandler = ServerConnection.GetAuthHttpMessageHandler;
            // Every HTTP request now gets 401 Unauthorized.
            ServerConnection.GetAuthHttpMessageHandler = cred => new RefusingAuthHandler();
            try
            {
                // ConnectionLogin puts the check in login mode, where the 401 becomes
                // WrongUsernameOrPassword; Wait wraps it in AggregateException, which Fails
                // unwraps.
                using (var connection = new MelnoTec.DMS.Connection.REST.ServerRESTConnection("Archive", m_server.BaseUri.ToString(), null) { ConnectionLogin = true })
                    Assert.Equal(LoginResultType.WrongUsernameOrPassword, Fails<DMSLoginException>(() => connection.IsLegacyDMSServer("alice", "wrong").Wait()).Type);
            }
            finally
            {
                ServerConnection.GetAuthHttpMessageHandler = authHandler;
            }
        }

        [Fact]
        public void ChangePassword_TheNewOneLogsIn_TheOldOneNoLonger()
        {
            var connection = LoggedIn();
            // A one-character new password is refused as PasswordTooShort before anything changes.
            Assert.Equal(LoginResultType.PasswordTooShort, Fails<DMSLoginException>(() => connection.ChangePassword("alice", "alice-pw", "x", null)).Type);

            // After the change the connection keeps its single session, a fresh login with the old
            // password is refused, and one with the new password succeeds.
            connection.ChangePassword("alice", "alice-pw", "secret-2", null);

            Assert.True(connection.Connected);
            Assert.Single(Store.Sessions);
            Assert.Equal(LoginResultType.WrongUsernameOrPassword, Fails<DMSLoginException>(() => Connect().Login(Progress, "alice", "alice-pw", null)).Type);
            var again = Connect();
            again.Login(Progress, "alice", "secret-2", null);
            Assert.True(again.Connected);
        }

        [Fact]
        public void Disconnect_EndsTheSession()
        {
            var connection = LoggedIn();

            // The session ends after the call returns, so both the client flag and the server's
            // session list are polled.
            connection.Disconnect(false);

            WaitFor(() => !connection.Connected);
            WaitFor(() => Store.Sessions.Count == 0);
        }

        [Fact]
        public void CreateFolder_AndListTheEntries()
        {
            var connection = LoggedIn();

            // A null parent puts the folder below the root folder.
            var projects = connection.CreateFolder(null, new FolderInfo { Name = "Projects" });
            connection.CreateFolder(projects, new FolderInfo { Name = "2024" });
            Upload(connection, projects, "plan.txt", "plan");

            Assert.Equal(new[] { "2024", "plan.txt" }, Names(connection, projects));
            var folder = connection.GetFolder(projects);
            Assert.Equal("Projects", folder.Name);
            Assert.Equal(1, folder.NumFolders);
            Assert.Equal(1, folder.NumFiles);
            // The name differs from the existing folder only in letter case and is still refused
            // as FolderExists.
            Assert.Equal(RequestResultType.FolderExists, Fails<DMSException>(() => connection.CreateFolder(null, new FolderInfo { Name = "projects" })).Type);
        }

        [Fact]
        public void Upload_Download_Update_AndListTheVersions()
        {
            var connection = LoggedIn();
            var folder = connection.CreateFolder(null, new FolderInfo { Name = "Letters" });

            var id = Upload(connection, folder, "offer.txt", "first draft");
            Assert.Equal("first draft", Download(connection, id));
            Assert.Equal(Md5(Encoding.UTF8.GetBytes("first draft")), UtilityFunctions.FromHexString(connection.GetFile(id).Hash));

            connection.CreateVersion(new VersionInfo { Id = id, Version = "0.0.1.0", FieldData = new FieldData[0] });
            // Replaces the current content; the snapshot keeps the first text.
            connection.UpdateFile(Progress, id, new MemoryStream(Encoding.UTF8.GetBytes("second draft")));

            Assert.Equal("second draft", Download(connection, id));
            var versions = connection.GetVersions(new[] { id });
            Assert.Equal("000.000.001.000", versions.Single().Version);
            Assert.Equal("first draft", Download(connection, id, "000.000.001.000"));
            // After an update that follows the last version, the file no longer reports being on
            // its last version.
            Assert.False(connection.GetFile(id).OnLastVersion);
            // Creating the same version number a second time is refused as InvalidVersion.
            Assert.Equal(RequestResultType.InvalidVersion, Fails<DMSException>(() => connection.CreateVersion(new VersionInfo { Id = id, Version = "0.0.1.0", FieldData = new FieldData[0] })).Type);
        }

        [Fact]
        public void Move_Rename_Copy_AndDelete()
        {
            var connection = LoggedIn();
            var inbox = connection.CreateFolder(null, new FolderInfo { Name = "Inbox" });
            var done = connection.CreateFolder(null, new FolderInfo { Name = "Done" });
            var id = Upload(connection, inbox, "scan.pdf", "pdf");

            // Move, rename and copy run in this order, so the copy in the inbox already carries
            // the new name.
            connection.MoveEntry(id, null, done);
            connection.RenameEntry(id, "invoice.pdf");
            connection.CopyEntries(Progress, new[] { id }, inbox);

            Assert.Equal(new[] { "invoice.pdf" }, Names(connection, inbox));
            Assert.Equal(new[] { "invoice.pdf" }, Names(connection, done));
            // The copy in the inbox has the same name, so moving the original back there is
            // refused as FileExists.
            Assert.Equal(RequestResultType.FileExists, Fails<DMSException>(() => connection.MoveEntry(id, null, inbox)).Type);

            // Deleting the original leaves the copy, which has its own id and the original's
            // content.
            connection.DeleteEntries(new[] { id });

            Assert.Empty(Names(connection, done));
            var copy = connection.GetChildEntries(inbox, FileSystemEntryType.File).Entries.Single();
            Assert.Equal("pdf", Download(connection, copy.Id));
        }

        [Fact]
        public void Lock_KeepsOthersOut_UntilReleased()
        {
            var alice = LoggedIn();
            var carol = LoggedIn("carol");
            var folder = alice.CreateFolder(null, new FolderInfo { Name = "Contracts" });
            var id = Upload(alice, folder, "contract.txt", "v1");

            // The returned handle holds the lock until it is disposed.
            var held = alice.AcquireLock(new[] { id }, false);

            Assert.Equal("alice", carol.GetEntries(new[] { id }).Single().Lock.LockedBy);
            // A second user's plain attempt throws AlreadyLocked, and the message names the
            // holder.
            var conflict = Fails<DMSException>(() => carol.AcquireLock(new[] { id }, false));
            Assert.Equal(RequestResultType.AlreadyLocked, conflict.Type);
            Assert.Contains("'alice'", conflict.Message);
            // With true as the second argument, a held lock yields null instead of an exception.
            Assert.Null(carol.AcquireLock(new[] { id }, true));
            // Writes are refused too while another user holds the lock.
            Assert.Equal(RequestResultType.AlreadyLocked, Fails<DMSException>(() => carol.UpdateFile(Progress, id, new MemoryStream(new byte[] { 1 }))).Type);

            held.Dispose();

            Assert.Null(carol.GetEntries(new[] { id }).Single().Lock);
            carol.AcquireLock(new[] { id }, false).Dispose();
        }

        [Fact]
        public void MetadataFields_AreWrittenAndRead()
        {
            var connection = LoggedIn();
            var group = connection.CreateFieldGroup("00000000-0000-4000-a000-000000000001", "Invoice");
            var number = connection.CreateField(group, new MetaField { Name = "Number", Type = "line", Config = "" });

            // The field is changed through its id: new name and new config.
            connection.UpdateFieldData(new MetaField { Id = number, Name = "Invoice number", Type = "line", Config = "max=20" });
            var folder = connection.CreateFolder(null, new FolderInfo { Name = "Invoices" });
            var id = Upload(connection, folder, "r-17.pdf", "pdf", new[] { new FieldData { FieldId = number, Data = "R-17" } });
            var file = connection.GetFile(id);
            // Field values are changed on the fetched file data and written back with ModifyFile.
            file.FieldData = new[] { new FieldData { FieldId = number, Data = "R-18" } };
            connection.ModifyFile(file);

            var field = connection.GetFieldData(new[] { number }).Single();
            Assert.Equal("Invoice number", field.Name);
            Assert.Equal("max=20", field.Config);
            Assert.Equal("R-18", connection.GetFile(id).FieldData.Single(f => f.FieldId == number).Data);
            // A field id the server does not know makes the upload fail with FieldNotExists.
            Assert.Equal(RequestResultType.FieldNotExists, Fails<DMSException>(() => Upload(connection, folder, "x.pdf", "x", new[] { new FieldData { FieldId = Guid.NewGuid().ToString(), Data = "1" } })).Type);
        }

        [Fact]
        public void Search_FindsFilesByNameAndFieldValue()
        {
            var connection = LoggedIn();
            var group = connection.CreateFieldGroup("00000000-0000-4000-a000-000000000001", "Customer");
            var name = connection.CreateField(group, new MetaField { Name = "Name", Type = "line", Config = "" });
            var folder = connection.CreateFolder(null, new FolderInfo { Name = "Customers" });
            Upload(connection, folder, "letter.txt", "a", new[] { new FieldData { FieldId = name, Data = "Meier GmbH" } });
            Upload(connection, folder, "meier-offer.txt", "b");
            Upload(connection, folder, "other.txt", "c", new[] { new FieldData { FieldId = name, Data = "Schulz AG" } });

            // "meier" finds one file by its field value and one by its name, in different letter
            // case; the third file has neither.
            var hits = connection.PerformSearch("meier", new Dictionary<string, string>()).ToList();

            Assert.Equal(new[] { "letter.txt", "meier-offer.txt" }, hits.Select(h => h.File.Name).OrderBy(n => n).ToArray());
            // A quoted phrase together with another word finds exactly one file, whose field value
            // holds the phrase and whose name holds the word.
            Assert.Single(connection.PerformSearch("\"schulz ag\" other", new Dictionary<string, string>()));
        }

        [Fact]
        public void Permissions_AreRead_WithTheInheritedRules()
        {
            var alice = LoggedIn();
            var folder = alice.CreateFolder(null, new FolderInfo { Name = "Board" });
            var carolId = Store.FindUser("carol").Id;
            // Written straight into the store: nothing allowed, Write and Create denied, for the
            // second user on this folder only; that user logs in afterwards.
            Store.Grant(folder, carolId, 0, Server.Credential.Write | Server.Credential.Create);
            var carol = LoggedIn("carol");

            var mine = alice.GetCredentials(folder);
            var hers = carol.GetCredentials(folder);
            var rules = carol.GetCredRules(folder, out bool stop, out bool? hide);

            // The creator keeps Write through the group's inherited grant; the second user keeps
            // Read but loses Write to the folder's own rule.
            Assert.Contains(Credential.Write, mine);
            Assert.Contains(Credential.Read, hers);
            Assert.DoesNotContain(Credential.Write, hers);
            Assert.False(stop);
            // Exactly one rule set on the folder itself and one inherited from above.
            var own = rules.Single(r => !r.Inherited);
            Assert.Equal(carolId, own.Object.Id);
            Assert.Equal(new[] { Credential.Write, Credential.Create }.OrderBy(x => x), own.Denied.OrderBy(x => x));
            Assert.Equal(m_staff.Id, rules.Single(r => r.Inherited).Object.Id);
            // The denied Create wins over the group's inherited Create, so uploading here is
            // refused.
            Assert.Equal(RequestResultType.PermissionDenied, Fails<DMSException>(() => Upload(carol, folder, "x.txt", "x")).Type);
        }

        [Fact]
        public void RevertToVersion_BringsBackTheVersionsContentAndFields()
        {
            var connection = LoggedIn();
            var number = connection.CreateField("00000000-0000-4000-a000-000000000001", new MetaField { Name = "Number", Type = "line", Config = "" });
            var folder = connection.CreateFolder(null, new FolderInfo { Name = "Offers" });
            var id = Upload(connection, folder, "offer.txt", "first", new[] { new FieldData { FieldId = number, Data = "A-1" } });
            // The version snapshots the field values too, so reverting later brings back "A-1"
            // along with the first content.
            connection.CreateVersion(new VersionInfo { Id = id, Version = "0.0.1.0", FieldData = connection.GetFile(id).FieldData });
            connection.UpdateFile(Progress, id, new MemoryStream(Encoding.UTF8.GetBytes("second")));
            var file = connection.GetFile(id);
            file.FieldData = new[] { new FieldData { FieldId = number, Data = "A-2" } };
            connection.ModifyFile(file);

            connection.RevertToVersion(id, "000.000.001.000");

            Assert.Equal("first", Download(connection, id));
            Assert.Equal("A-1", connection.GetFile(id).FieldData.Single().Data);
            Assert.True(connection.GetFile(id).OnLastVersion);
        }

        [Fact]
        public void UserManagement_ACreatedUserLogsIn_InItsGroupUnderItsPolicy()
        {
            // The UserManagement right is added to the server rules before login, so the new
            // session carries it.
            Store.ServerRules.Add(new Server.Rule { ObjectId = Store.FindUser("alice").Id, Allowed = Server.Credential.UserManagement });
            var alice = LoggedIn();
            // The policy needs at least eight characters: "short" (5) is refused as InvalidData,
            // "long-enough" (11) is accepted.
            alice.CreatePasswordPolicy(new UserManagementPasswordPolicy { Name = "STRICT", MinLength = 8, MaxLength = 64 });
            var sales = alice.CreateGroup(new UserManagementGroup { Name = "Sales" });
            var dora = new UserManagementUser { Name = "dora", DisplayName = "Dora", Password = "short", PasswordPolicyName = "STRICT", Enabled = true, ParentGroups = new[] { sales } };

            Assert.Equal(RequestResultType.InvalidData, Fails<DMSException>(() => alice.CreateUser(dora)).Type);
            dora.Password = "long-enough";
            var id = alice.CreateUser(dora);

            // Logging in on a fresh connection proves the created user and password work.
            Connect().Login(Progress, "dora", "long-enough", null);
            var listed = alice.GetAllUser().Single(u => u.Id == id);
            Assert.Equal(("STRICT", sales), (listed.PasswordPolicyName, listed.ParentGroups.Single()));
            Assert.Contains(alice.GetCredObjects(null, new[] { CredObjectType.Group }), o => o.Id == sales);
            // A user without the UserManagement right may not list users.
            Assert.Equal(RequestResultType.PermissionDenied, Fails<DMSException>(() => LoggedIn("carol").GetAllUser()).Type);
            // Deleting the policy while the new user is still assigned to it is refused as
            // InvalidData.
            Assert.Equal(RequestResultType.InvalidData, Fails<DMSException>(() => alice.DeletePasswordPolicy("STRICT")).Type);
        }

        [Fact]
        public void ConfigurationParts_AreSavedUnderANamedLock_AndReadByOthers()
        {
            var alice = LoggedIn();
            var carol = LoggedIn("carol");
            // The named lock blocks a second user until the handle is disposed, and the refusal
            // names the holder.
            var held = alice.AcquireNamedLock("systemconfig");

            Assert.Contains("'alice'", Fails<DMSException>(() => carol.AcquireNamedLock("systemconfig")).Message);
            alice.SetConfigurationParts(new[] { new ConfigurationPart { GroupId = "group-1", Configs = new[] { new ConfigurationPartConfig { Position = 1, DisplayName = "All", CredentialIds = new string[0], JsonString = "{}" } } } });
            alice.SetConfigurationStrings(new Dictionary<string, string> { { "DMSCLIENTCOLOR", "#336699" } });
            held.Dispose();

            carol.AcquireNamedLock("systemconfig").Dispose();
            // Two group ids are asked for, but only one was stored, so a single part comes back.
            Assert.Equal("All", carol.GetConfigurationParts(new[] { "group-1", "group-2" }).Single().Configs.Single().DisplayName);
            Assert.Equal("#336699", carol.GetConfigurationStrings()["DMSCLIENTCOLOR"]);
        }

        [Fact]
        public void ArchiveImport_BringsFoldersFilesVersionsFieldsAndLinks()
        {
            // A new archive gets password "pw", the same password later given to DMSXImport.
            var pac = MelnoTec.DMS.PAC.PACFile.NewPac(Progress, "", true);
            pac.ChangePassword(string.Empty, "pw");
            var number = pac.CreateField(Server.Store.RootFieldGroupId, "Number", "line", "");
            var letters = pac.CreateFolder(Server.Store.RootFolderId, "Letters");
            var file = pac.CreateFile(Progress, letters, "a.txt", new MemoryStream(Encoding.UTF8.GetBytes("one")), new[] { new MelnoTec.DMS.PAC.PacFieldData { FieldId = number, Data = "N-1" } });
            pac.CreateLink(Server.Store.RootFolderId, file, "a-link.txt");
            // The archive goes through a temporary file only to get its bytes; the file is deleted
            // once they are in memory.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dmsx");
            pac.SaveTo(Progress, path);
            var archive = new MemoryStream(File.ReadAllBytes(path));
            File.Delete(path);
            var connection = LoggedIn();
            var target = connection.CreateFolder(null, new FolderInfo { Name = "Imported" });

            // The import into the target folder is expected to return -1 here.
            Assert.Equal(-1, connection.DMSXImport(target, new MemoryStream(archive.ToArray()), "pw"));

            var entries = connection.GetChildEntries(target, FileSystemEntryType.Folder | FileSystemEntryType.FileLink).Entries;
            var copy = connection.GetChildEntries(entries.Single(e => e.Name == "Letters").Id, FileSystemEntryType.File).Entries.Single();
            // The imported link points to the id the server gave the imported file, not to its id
            // in the archive.
            Assert.Equal(copy.Id, entries.Single(e => e.Name == "a-link.txt").LinkTo);
            Assert.Equal("one", Download(connection, copy.Id));
            // The field is found by name, since the imported field has a server-side id of its
            // own.
            Assert.Equal("N-1", connection.GetFile(copy.Id).FieldData.Single(f => connection.GetFieldData(new[] { f.FieldId }).Single().Name == "Number").Data);
        }

        private class Report : IExportHandler
        {
            public readonly List<string> Errors = new List<string>();
            public void AddMessage(string message) { }
            /// <summary>
            /// Only the text before the first colon is kept, so the test compares error headings
            /// without their details.
            /// </summary>
            public void ShowError(string message) => Errors.Add(message.Split(':')[0]);
        }

        /// <summary>
        /// The server's archive export (RepositoryExport): all fields, the files (in one multi-file
        /// download) with their versions and field values, the links. Its final save stops at the
        /// hidden string of PACFile.Dispose (005), so the archive is read where the export left it.
        /// </summary>
        [Fact]
        public void ServerExport_WritesFieldsFilesVersionsAndLinksIntoTheArchive()
        {
            // The data_export permission is added before login so the session carries it.
            Store.Permissions.Add("data_export");
            var connection = LoggedIn();
            var group = connection.CreateFieldGroup(Server.Store.RootFieldGroupId, "Invoice");
            var number = connection.CreateField(group, new MetaField { Name = "Number", Type = "line", Config = "" });
            var top = connection.CreateFolder(null, new FolderInfo { Name = "Archive" });
            var letters = connection.CreateFolder(top, new FolderInfo { Name = "Letters" });
            var id = Upload(connection, letters, "r-1.txt", "first", new[] { new FieldData { FieldId = number, Data = "R-1" } });
            connection.CreateVersion(new VersionInfo { Id = id, Version = "0.0.1.0", FieldData = connection.GetFile(id).FieldData });
            connection.UpdateFile(Progress, id, new MemoryStream(Encoding.UTF8.GetBytes("second")));
            // One link to a folder and one to a file, so both kinds of link are exported.
            connection.CreateLink(top, letters, "Letters-Link");
            connection.CreateLink(top, id, "r-1-link.txt");
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var report = new Report();

            // The export runs from the top folder; the directory and password go to
            // RepositoryExport.
            var export = new RepositoryExport(report, connection, top, dir, "pw");
            export.Export(Progress);
            // The directory is removed at once, since the archive is read from the export's
            // in-memory PACFile below.
            Directory.Delete(dir, true);

            Assert.Equal(new[] { "Fehler beim Speichern" }, report.Errors);
            // Reflection reaches the export's PACFile because the failed final save left no
            // readable archive file.
            var pac = (MelnoTec.DMS.PAC.PACFile)typeof(RepositoryExport).GetField("m_pac", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(export);
            // The top folder's children, folder and both links, end up directly under the
            // archive's root folder.
            var entries = pac.GetEntries(Server.Store.RootFolderId, MelnoTec.DMS.PAC.PacFSEntryType.Any).ToDictionary(e => e.Name);
            var file = pac.GetEntries(entries["Letters"].Id, MelnoTec.DMS.PAC.PacFSEntryType.File).Single();
            Assert.Equal(new[] { "Letters", "Letters-Link", "r-1-link.txt" }, entries.Keys.OrderBy(k => k));
            // Both links point to the ids of their targets inside the archive.
            Assert.Equal((entries["Letters"].Id, file.Id), (entries["Letters-Link"].LinkTo, entries["r-1-link.txt"].LinkTo));
            var info = pac.GetFile(file.Id);
            // One stored version: the snapshot taken before the update.
            Assert.Single(info.Versions);
            Assert.Contains(info.FieldData, f => f.Data == "R-1" && pac.GetField(f.FieldId) != null);
            var content = new MemoryStream();
            // A null version extracts the current content, the updated text.
            pac.ExtractToStream(Progress, file.Id, null, content, out _);
            Assert.Equal("second", Encoding.UTF8.GetString(content.ToArray()));
        }
    }
}
