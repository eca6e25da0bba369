using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelnoTec.BAF;
using MelnoTec.BAF.Connection;
using MelnoTec.BAF.Connection.ServerREST;
using MelnoTec.Common;
using Xunit;
using Lib = MelnoTec.BAF.Connection;

namespace Program.Tests.BAF
{
    /// <summary>
    /// The BAF client's jobs, each through BAFServerRESTConnection against the BAF server stand-in
    /// (stubs/BafServer) started in-process on a free port of 127.0.0.1.
    /// </summary>
    public class BafConnectionTests : IDisposable
    {
        private static readonly Guid CrmId = new Guid("6f1d1a7e-94b3-4c1e-9a51-0d2b7c3f4e10");
        private readonly BafServer.Server m_server;
        private readonly List<BAFServerRESTConnection> m_connections = new List<BAFServerRESTConnection>();

        public BafConnectionTests()
        {
            var store = new BafServer.Store();
            store.Configuration["serverName"] = "bafhost";
            store.AddSession("s1", "t1", "alice");
            store.AddSession("s2", "t2", "bob");
            store.Applications.Add(new BafServer.Application
            {
                Id = CrmId, Name = "crm", DisplayName = "CRM", Version = "1.2.0", State = BafServer.ProcessState.Running,
                Menu =
                {
                    new BafServer.MainMenuItem
                    {
                        Id = "m1", Name = "Customers", Url = "/crm/customers", MergeGroup = "sales",
                        MainAction = new BafServer.SubMenuItem { Id = "m1a", Name = "Open", Url = "/crm/customers/open" },
                        Items = new[] { new BafServer.SubMenuItem { Id = "m1b", Name = "Tasks", Url = "/crm/tasks", IndicatorId = "open-tasks", IndicatorName = "Open tasks", IndicatorUrl = "/crm/tasks/count" } },
                    }
                },
                Actions = { new BafServer.ExtAction { ActionId = "archive", Name = "Archive mail", Application = 8, Flags = 1 | 16, Url = "/crm/archive" } },
                Imports = { new BafServer.ImportDefinition { Id = "contacts", DisplayName = "Contacts" } },
            });
            m_server = new BafServer.Server(store);
            m_server.Start();
        }

        public void Dispose()
        {
            m_connections.ForEach(c => c.Dispose());
            m_server.Dispose();
        }

        private BafServer.Store Store => m_server.Store;

        private BAFServerRESTConnection Connect(string session = "s1", string token = "t1")
        {
            var connection = new BAFServerRESTConnection(m_server.BaseUri.ToString(), session, token);
            m_connections.Add(connection);
            return connection;
        }

        private async Task<BAFServerRESTConnection> Initialized(string session = "s1", string token = "t1")
        {
            var connection = Connect(session, token);
            await connection.InitializeSession();
            return connection;
        }

        [Fact]
        public async Task InitializeSession_AgreesOnApiVersion_AndRefusesAnUnsupportedOne()
        {
            Store.MaxApi = 5;
            var connection = await Initialized();
            Assert.Equal(2u, connection.ServerAPI);
            Assert.Equal("bafhost", connection.ServerConfiguration["serverName"]);

            Store.MinApi = 3;
            var ex = await Assert.ThrowsAsync<BAFInitException>(() => Connect("s2", "t2").InitializeSession());
            Assert.Equal(Lib.RequestResultType.InitializeError, ex.Type);
            Assert.StartsWith("Nicht unterstützte ERP-Serverversion festgestellt.", ex.Message);
        }

        [Fact]
        public async Task GetMenuItems_ReturnsMenusWithIndicators_OfRunningApplications()
        {
            var connection = await Initialized();
            var menu = Assert.Single(await connection.GetMenuItems());
            Assert.Equal(("m1", "Customers", "sales", CrmId.ToString(), "CRM"), (menu.Id, menu.Name, menu.MergeGroup, menu.ApplicationId, menu.ApplicationName));
            Assert.Equal("/crm/customers/open", menu.MainAction.Url);
            IIndicatorItem item = Assert.Single(menu.Items);
            Assert.Equal(("open-tasks", "Open tasks", "/crm/tasks/count"), (item.IndicatorId, item.IndicatorName, item.IndicatorUrl));

            await connection.StopApplication(CrmId);
            Assert.Empty(await connection.GetMenuItems());
        }

        [Fact]
        public async Task ExecuteExtAction_UploadsTheFilesAndReturnsTheirLinks()
        {
            var connection = await Initialized();
            var action = Assert.Single(await connection.GetExtActions());
            Assert.Equal(("archive", "Archive mail", CrmId.ToString()), (action.ActionId, action.Name, action.ApplicationId));
            Assert.Equal(ActionApplication.Outlook, action.Application);
            Assert.Equal(ActionFlags.MultiFile | ActionFlags.SaveAttachments, action.Flags);

            var result = await connection.ExecuteExtAction(action.ApplicationId, action.ActionId, new[]
            {
                new ExtActionMainFileData
                {
                    Id = "1", FileName = "mail.msg", Stream = new MemoryStream(Encoding.UTF8.GetBytes("mail body")),
                    FieldData = new Dictionary<string, string> { ["subject"] = "Offer" },
                    SubFiles = new[] { new ExtActionFileData { Id = "2", FileName = "offer.pdf", Stream = new MemoryStream(new byte[] { 1, 2, 3 }) } },
                }
            });

            Assert.Equal("/crm/archive", result.ActionLink);
            var main = Assert.Single(result.Files);
            var sub = Assert.Single(main.SubFiles);
            Assert.Equal(("1", "2"), (main.Id, sub.Id));
            Assert.Equal("mail body", Encoding.UTF8.GetString(Store.Files[main.FileId].Content));
            Assert.Equal("Offer", Store.Files[main.FileId].FieldData["subject"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, Store.Files[sub.FileId].Content);
            Assert.EndsWith("app/core/file/" + sub.FileId, sub.Link);
        }

        [Fact]
        public async Task PerformImport_PostsDataAndFilesToTheListedImport()
        {
            var connection = await Initialized();
            var import = Assert.Single(await connection.GetImports());
            Assert.Equal(("contacts", "Contacts", "CRM"), (import.Id, import.DisplayName, import.ApplicationName));

            await connection.PerformImport(import.ApplicationId, import.Id, new ImportBase[]
            {
                new ImportData { Key = "mode", Data = "merge" },
                new ImportFile { Key = "file", Filename = "contacts.csv", Stream = new MemoryStream(Encoding.UTF8.GetBytes("name;mail")) },
            });

            var run = Assert.Single(Store.PerformedImports);
            Assert.Equal(("contacts", "s1", "merge"), (run.ImportId, run.SessionId, run.Data["mode"]));
            Assert.Equal("contacts.csv", run.Files["file"].Name);
            Assert.Equal("name;mail", Encoding.UTF8.GetString(run.Files["file"].Content));
        }

        [Fact]
        public async Task SaveConfigurations_CreatesAndDeletesVirtualGroups()
        {
            var connection = await Initialized();
            var app = Assert.Single(await connection.GetConfigurations());
            Assert.Equal((CrmId, "crm"), (app.Id, app.Name));
            app.VirtualGroups = new[]
            {
                new ConfVirtualGroup
                {
                    State = ConfChangeState.Create, Name = "sales", DisplayName = "Sales",
                    Members = new[] { new ConfVirtualGroupMember { State = ConfChangeState.Create, Object = new BAFCredObject { Id = "u1", Type = CredObjectType.User, Name = "Alice" } } },
                }
            };

            var saved = Assert.Single(await connection.SaveConfigurations(new[] { app }));
            var group = Assert.Single(saved.VirtualGroups);
            Assert.NotEqual(0, group.Id);
            Assert.Equal(("sales", ConfChangeState.Unchanged), (group.Name, group.State));
            Assert.Equal(CredObjectType.User, Assert.Single(group.Members).Object.Type);
            Assert.Equal(group.Id, Assert.Single(Assert.Single(await connection.GetConfigurations()).VirtualGroups).Id);

            group.State = ConfChangeState.Delete;
            await connection.SaveConfigurations(new[] { saved });
            Assert.Empty(Assert.Single(await connection.GetConfigurations()).VirtualGroups);
        }

        [Fact]
        public async Task AcquireLock_HoldsTheNameUntilTheLockIsDisposed()
        {
            var alice = await Initialized();
            var bob = await Initialized("s2", "t2");

            var held = await alice.AcquireLock("config", exclusive: true);
            var ex = await Assert.ThrowsAsync<BAFException>(() => bob.AcquireLock("config"));
            Assert.Equal(Lib.RequestResultType.ItemLocked, ex.Type);
            Assert.Equal("Der Datensatz ist von 'alice' gesperrt!", ex.Message);

            held.Dispose();
            for (int i = 0; i < 100 && Store.Locks.Count > 0; i++)
                await Task.Delay(50);
            (await bob.AcquireLock("config")).Dispose();
        }

        [Fact]
        public async Task SetCredRules_ReplacesTheRulesOfTheNamedPermissions()
        {
            var connection = await Initialized();
            var alice = new BAFCredObject { Id = "u1", Type = CredObjectType.User, Name = "Alice" };
            var staff = new BAFCredObject { Id = "g1", Type = CredObjectType.Group, Name = "Staff" };
            await connection.SetCredRules(CrmId.ToString(), new[] { "read", "write" }, new[]
            {
                new BAFCredRule { Object = alice, Allowed = new HashSet<string> { "read", "write" }, Denied = new HashSet<string>() },
                new BAFCredRule { Object = staff, Allowed = new HashSet<string> { "read" }, Denied = new HashSet<string> { "write" } },
            });
            await connection.SetCredRules(CrmId.ToString(), new[] { "write" }, new BAFCredRule[0]);

            var rules = (await connection.GetCredRules(CrmId.ToString(), "read", "write")).ToDictionary(r => r.Object.Id);
            Assert.Equal(new[] { "read" }, rules["u1"].Allowed);
            Assert.Equal(new[] { "read" }, rules["g1"].Allowed);
            Assert.Empty(rules["g1"].Denied);
            Assert.Equal(CredObjectType.Group, rules["g1"].Object.Type);

            var ex = await Assert.ThrowsAsync<BAFException>(() => connection.GetCredRules("no-such-app", "read"));
            Assert.Equal(Lib.RequestResultType.InvalidResource, ex.Type);
        }

        [Fact]
        public async Task Applications_AreStoppedStartedDisabledEnabledSavedAndDeleted()
        {
            var connection = await Initialized();
            Assert.Equal(Lib.ProcessState.Running, Assert.Single(await connection.GetApplications()).State);

            await connection.StopApplication(CrmId);
            Assert.Equal(Lib.ProcessState.Stopped, Assert.Single(await connection.GetApplications()).State);
            await connection.DisableApplication(CrmId);
            Assert.True(Assert.Single(await connection.GetApplications()).Disabled);
            Assert.Equal(Lib.RequestResultType.InvalidState, (await Assert.ThrowsAsync<BAFException>(() => connection.StartApplication(CrmId))).Type);
            await connection.EnableApplication(CrmId);
            await connection.StartApplication(CrmId);
            Assert.Equal(Lib.ProcessState.Running, Assert.Single(await connection.GetApplications()).State);

            var app = Assert.Single(await connection.GetApplications());
            app.RootDir = "/apps/crm";
            Assert.Equal("/apps/crm", (await connection.SaveApplication(app)).RootDir);

            var progress = new ConcurrentQueue<double>();
            BackgroundTask delete;
            // The stand-in answers and runs a job under its store's lock: held here, the handlers are
            // attached before the job's first message.
            lock (Store.SyncRoot)
            {
                delete = connection.DeleteApplication(CrmId);
                delete.Progress += (s, e) => progress.Enqueue(e.Progress);
            }
            await delete;
            Assert.Empty(await connection.GetApplications());
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public async Task GetApplications_ReadsCanDeleteAsTrueFromApiVersionOne()
        {
            Store.MaxApi = 1;
            Store.Applications[0].CanDelete = false;
            var connection = await Initialized();
            Assert.True(Assert.Single(await connection.GetApplications()).CanDelete);
        }

        private Guid AddPackage(string fileId, string version)
        {
            var id = Guid.NewGuid();
            Store.Packages[fileId] = new BafServer.Package
            {
                RootDirSuggestion = "/apps/invoices",
                Application = new BafServer.Application
                {
                    Id = id, Name = "invoices", DisplayName = "Invoices", Version = version,
                    Menu = { new BafServer.MainMenuItem { Id = "inv", Name = "Invoices", Url = "/invoices" } },
                },
            };
            return id;
        }

        [Fact]
        public async Task InstallPackage_RunsAsBackgroundJob_WithProgressOutputAndAnsweredHalt()
        {
            var id = AddPackage("file-1", "2.0.0");
            var connection = await Initialized();
            var check = await connection.ValidatePackage("file-1");
            Assert.Null(check.Error);
            Assert.Equal((id.ToString(), "Invoices", "/apps/invoices"), (check.ApplicationId, check.DisplayName, check.RootDirSuggestion));

            var progress = new ConcurrentQueue<string>();
            var output = new ConcurrentQueue<string>();
            var halts = new ConcurrentQueue<Dictionary<string, string>>();
            BackgroundTask install;
            lock (Store.SyncRoot)
            {
                install = connection.InstallPackage("file-1", null);
                install.Progress += (s, e) => progress.Enqueue(e.Progress + " " + e.Status);
                install.Output += (s, e) => output.Enqueue(e.Message);
                install.HaltHandler = question =>
                {
                    halts.Enqueue(question);
                    return Task.FromResult(new Dictionary<string, string> { ["rootDir"] = "/data/invoices" });
                };
            }
            await install;

            Assert.Equal("/apps/invoices", Assert.Single(halts)["suggestion"]);
            Assert.Equal(new[] { "0 Validating package", "50 Installing", "100 Installed" }, progress);
            Assert.Equal("Installing Invoices 2.0.0", Assert.Single(output));
            var app = (await connection.GetApplications()).Single(a => a.Id == id);
            Assert.Equal(("2.0.0", "/data/invoices", Lib.ProcessState.Stopped), (app.Version, app.RootDir, app.State));
        }

        [Fact]
        public async Task InstallPackage_IsCanceled_WhenTheHaltIsNotAnswered()
        {
            AddPackage("file-1", "2.0.0");
            var connection = await Initialized();
            var install = connection.InstallPackage("file-1", "");
            install.HaltHandler = question => Task.FromResult<Dictionary<string, string>>(null);
            // A failed background task reaches the awaiting caller wrapped, as the plug-in reads it (Unwrap).
            var ex = Assert.IsType<BAFException>((await Assert.ThrowsAnyAsync<Exception>(async () => await install)).Unwrap());
            Assert.Equal((Lib.RequestResultType.Failed, "Installation canceled"), (ex.Type, ex.SubMessage));
            Assert.Single(await connection.GetApplications());
        }

        [Fact]
        public async Task InitializeSession_AsksForTheSecondFactorUntilTheCodeIsRight_OrCanceled()
        {
            Store.Sessions[0].SecondFactorCode = "424242";
            var connection = Connect();
            var prompts = new List<bool>();
            var codes = new Queue<string>(new[] { "111111", "424242" });
            connection.TwoFactorAuthRequired += (s, e) => { prompts.Add(e.IsInitial); e.Code = codes.Dequeue(); e.Cancel = false; };
            await connection.InitializeSession();
            Assert.Equal(new[] { true, false }, prompts);
            Assert.NotEmpty(await connection.GetMenuItems());

            Store.Sessions[1].SecondFactorCode = "424242";
            var canceled = Connect("s2", "t2");
            canceled.TwoFactorAuthRequired += (s, e) => e.Cancel = true;
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => canceled.InitializeSession());
        }

        [Fact]
        public async Task ErrorReplies_BecomeBAFExceptions_AndImportErrorsReadAsTheirText()
        {
            var ex = await Assert.ThrowsAsync<BAFException>(() => Connect("s1", "wrong").GetMenuItems());
            Assert.Equal((Lib.RequestResultType.NotAuthenticated, "Keine Session gefunden."), (ex.Type, ex.Message));
            ex = await Assert.ThrowsAsync<BAFException>(() => Connect().GetMenuItems());
            Assert.Equal(Lib.RequestResultType.NotInitialized, ex.Type);

            var connection = await Initialized();
            AddPackage("old", "1.0.0");
            Store.Packages["old"].Application.Id = CrmId;
            Store.Packages["old"].Application.DisplayName = "CRM";
            var check = await connection.ValidatePackage("old");
            Assert.Equal(Lib.ImportErrorType.NewerVersionInstalled, check.Error.Type);
            Assert.Equal(ImportErrorToStringHelper.ImportErrorToString("NewerVersionInstalled", new Dictionary<string, string> { ["app"] = "CRM" }), check.Error.ToString());
            Assert.Equal("Die Anwendung 'CRM' ist bereits in einer neueren Version installiert.", check.Error.ToString());

            ex = Assert.IsType<BAFException>((await Assert.ThrowsAnyAsync<Exception>(async () => await connection.InstallPackage("old", "/x"))).Unwrap());
            Assert.Equal((Lib.RequestResultType.InvalidApplicationPackage, (int)Lib.ImportErrorType.NewerVersionInstalled), (ex.Type, ex.Code));
        }
    }
}
