/*
 * Each test starts an ErpServer.Server over a fresh Store on a local port, sets the process-wide
 * API key, and connects ERPServerRESTConnection instances to it through ConnectionInfo; every
 * connection made is tracked and disposed with the server. The tests then exercise navigation, row
 * queries, dialogs and saves, named locks, background import jobs, ResX packages and type mapping,
 * asserting against the seeded data (three contacts under view 20, table reference 100). Some
 * tests change the Store directly to provoke a case, and some reach private members by reflection
 * or create plug-in objects without their constructors to test them apart from their host.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using LinqExpression = System.Linq.Expressions.Expression;
using System.Threading;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.Common.ResXImport;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Connection.ServerREST;
using Xunit;
using si = MelnoTec.ERP.Connection.ServerV2;

namespace Program.Tests.ERP
{
    /// <summary>
    /// The ERP client's jobs through ERPConnection as 021 and 026 create it (InitializeAPI,
    /// ERPServerRESTConnection, InitializeSession), against the ERP server stand-in
    /// (stubs/ErpServer) started in-process on a free port of 127.0.0.1. The API key is one for the
    /// whole process and a test here sets a wrong one, so these tests do not run beside the import
    /// robot's, whose ERP jobs connect with it.
    /// </summary>
    [Collection("DmsSession")]
    public class ErpConnectionTests : IDisposable
    {
        /// <summary>
        /// Table reference of the contacts data, used for dialogs, new entities and saves; it
        /// differs from the view id 20 by which the rows are listed.
        /// </summary>
        private const int ContactsRef = 100;
        private readonly ErpServer.Server m_server;
        /// <summary>
        /// Every connection created is added here, even ones whose session setup fails, so Dispose
        /// closes it.
        /// </summary>
        private readonly List<ERPConnection> m_connections = new List<ERPConnection>();

        public ErpConnectionTests()
        {
            m_server = new ErpServer.Server(new ErpServer.Store());
            m_server.Start();
            // Runs before every test and so restores the key that a test may change with
            // InitializeAPI, since the key is held for the whole process.
            ERPConnection.InitializeAPI("WeldaVik");
        }

        public void Dispose()
        {
            m_connections.ForEach(c => c.Dispose());
            m_server.Dispose();
        }

        /// <summary>
        /// Fixed credentials for every connection: user alice, no password, no added credentials;
        /// only the session id and token are set per connection, and a token other than "erp-token"
        /// is refused.
        /// </summary>
        private class ConnectionInfo : IERPServerRESTConnectionInfo
        {
            public string ConnectionUri { get; set; }
            public string SessionID { get; set; }
            public string Token { get; set; }
            public bool AddCredentials => false;
            public string UserName => "alice";
            public string Password => null;
        }

        private ERPServerRESTConnection Connect()
        {
            // The trailing slash of the base URI is trimmed before it is used as ConnectionUri.
            var connection = new ERPServerRESTConnection(new ConnectionInfo { ConnectionUri = m_server.BaseUri.ToString().TrimEnd('/'), SessionID = "erp-session", Token = "erp-token" });
            m_connections.Add(connection);
            // Session setup reads the server's API version and configuration and throws when the
            // server refuses, so callers get either a ready connection or an exception.
            connection.InitializeSession();
            return connection;
        }

        /// <summary>
        /// Progress may arrive on background job tasks, so every value passed to Status is queued
        /// in a thread-safe queue and the tests wait for 100.0 in it.
        /// </summary>
        private class RecordingStatus : DummyProgressStatus
        {
            public ConcurrentQueue<double> Values { get; } = new ConcurrentQueue<double>();
            public override void Status(double val, string line1, string line2, bool force) => Values.Enqueue(val);
        }

        [Fact]
        public void InitializeSession_ReadsTheServer_AndRefusesAWrongApiVersionOrKey()
        {
            var connection = Connect();
            // A fresh Store reports API version 74 and the server name ErpServer.
            Assert.Equal(74u, connection.ServerAPI);
            Assert.Equal("ErpServer", connection.ServerConfiguration["serverName"]);

            // Lowering the server's version to 70 makes the next session setup fail with a message
            // naming ERP-Serverversion.
            m_server.Store.ApiVersion = 70;
            var ex = Assert.Throws<ERPRESTInitException>(() => Connect());
            Assert.Contains("ERP-Serverversion", ex.Message);

            m_server.Store.ApiVersion = 74;
            // With the version restored, a different process-wide API key is refused as well; the
            // next test's constructor sets the right key again.
            ERPConnection.InitializeAPI("SomeoneElse");
            Assert.Throws<ERPRESTInitException>(() => Connect());
        }

        [Fact]
        public void Calls_WithAWrongToken_AreRefused()
        {
            var connection = new ERPServerRESTConnection(new ConnectionInfo { ConnectionUri = m_server.BaseUri.ToString(), SessionID = "erp-session", Token = "wrong" });
            m_connections.Add(connection);
            // ThrowsAny also accepts exceptions derived from ERPException; the refusal is reported
            // as NotAuthenticated.
            var ex = Assert.ThrowsAny<ERPException>(() => connection.InitializeSession());
            Assert.Equal(RequestResultType.NotAuthenticated, ex.Type);
        }

        [Fact]
        public void Navigation_GivesApplicationsViewGroupsViewsAndTheirStructure()
        {
            var connection = Connect();
            // The seeded server offers exactly one application, crm.
            var app = Assert.Single(connection.GetApplications(null));
            Assert.Equal("crm", app.Name);

            // Below 10 there is one view group, Kontakte, whose ViewId leads to the contacts view.
            var group = Assert.Single(connection.GetChildViewGroups(10, null));
            Assert.Equal("Kontakte", group.DisplayName);

            var view = Assert.Single(connection.GetViews(group.ViewId.Value));
            // The view is reached by the group's ViewId, but its actions name the table reference
            // 100.
            Assert.Equal(ContactsRef, view.Actions.ViewRef);
            Assert.Equal(new[] { "Name", "City", "Revenue", "Since", "Active" }, view.Info.ViewColumns.Select(col => col.FieldName));
            // The third column, Revenue, is stored as Decimal; the queries below read it back as a
            // decimal value.
            Assert.Equal(ERPStorageType.Decimal, view.Info.ViewColumns[2].StorageType);

            var structure = connection.GetViewStructure();
            // The structure holds two view groups but only one view; the path of that view lists
            // one group, CRM, and returns the application through its out parameter.
            Assert.Equal(2, structure.ViewGroups.Length);
            Assert.Equal("Kontakte", Assert.Single(structure.Views).Name);

            var path = connection.GetViewGroupPath(view.Id, out var pathApp);
            Assert.Equal("crm", pathApp.Name);
            Assert.Equal("CRM", Assert.Single(path).DisplayName);
        }

        [Fact]
        public void GridRows_AreQueriedThroughTheQueryable()
        {
            var connection = Connect();
            var view = connection.GetViews(20).Single();
            // The queryable's element type is a row type built for the view, so columns are
            // properties known only at run time.
            var result = connection.GetViewQuerable(view.Info, view.Actions.ViewRef);
            var rows = result.Queryable;

            Assert.Equal(3, rows.Count());

            var rowType = rows.ElementType;
            var parameter = LinqExpression.Parameter(typeof(ERPViewEntity), "e");
            // The filter is built as an expression tree because City exists only on the runtime
            // row type: the ERPViewEntity parameter is converted to that type before the property
            // is read.
            var cityIs = LinqExpression.Lambda<Func<ERPViewEntity, bool>>(
                LinqExpression.Equal(LinqExpression.Property(LinqExpression.Convert(parameter, rowType), "City"), LinqExpression.Constant("Hamburg")), parameter);
            var hamburg = Assert.Single(rows.Where(cityIs).ToList());
            // Of the three seeded rows only id 2 is in Hamburg; its Revenue comes back as 300m and
            // Since as 15 January 2021.
            Assert.Equal(2, hamburg.__Id);
            Assert.Equal(300m, rowType.GetProperty("Revenue").GetValue(hamburg));
            Assert.Equal(new DateTime(2021, 1, 15), rowType.GetProperty("Since").GetValue(hamburg));

            // Rows with __Id above 1 are 2 and 3; descending gives 3, 2; Skip(1).Take(1) leaves 2.
            var page = rows.Where(e => e.__Id > 1).OrderByDescending(e => e.__Id).Skip(1).Take(1).ToList();
            Assert.Equal(2, Assert.Single(page).__Id);

            // A quote in a value survives the query string.
            var name = LinqExpression.Lambda<Func<ERPViewEntity, bool>>(
                LinqExpression.Call(LinqExpression.Property(LinqExpression.Convert(parameter, rowType), "Name"), typeof(string).GetMethod("StartsWith", new[] { typeof(string) }), LinqExpression.Constant("O'B")), parameter);
            // StartsWith with "O'B" matches only row 3, so the quote reaches the server intact.
            Assert.Equal(3, Assert.Single(rows.Where(name).ToList()).__Id);
        }

        [Fact]
        public void Dialog_NewEntity_Save_AndRead()
        {
            var connection = Connect();
            var notified = new ManualResetEventSlim();
            connection.Notifications += (s, e) =>
            {
                // The names 026's list screen and pivot (ViewData), badges (EntryUpdate), look-up cache
                // (DataInvalidation) and reference fields (SaveView) wait for, under their key "ViewRef".
                if (e.Notifications.Any(n => n.Type == NotificationType.ViewData && n.Type == NotificationType.EntryUpdate
                    && n.Type == NotificationType.DataInvalidation && n.Type == NotificationType.SaveView && n.Values["ViewRef"] == "100"))
                    notified.Set();
            };

            var dialog = connection.GetDialog(ContactsRef);
            Assert.Equal("Kontakte", dialog.Title);
            // The contacts dialog has five fields.
            Assert.Equal(5, dialog.Fields.Length);

            // A new entity has id 0 until saved and already carries the server's defaults, City
            // Berlin and Active true.
            var entity = connection.GetNewEntity(ContactsRef);
            Assert.Equal(0, entity.Id);
            Assert.Equal("Berlin", entity.GetProperties<ERPEntityStringProperty>("City").Single().Value);
            Assert.True(entity.GetProperties<ERPEntityBooleanProperty>("Active").Single().Value);
            entity.GetProperties<ERPEntityStringProperty>("Name").Single().Value = "Neu AG";
            entity.GetProperties<ERPEntityDecimalProperty>("Revenue").Single().Value = 99.5m;

            // SaveEntities returns a task; Result blocks until it is done. With three seeded rows,
            // the first new contact gets id 4.
            var saved = connection.SaveEntities(ContactsRef, entity).Result.Single();
            Assert.Equal(4, saved.Id);
            Assert.True(notified.Wait(5000));

            var read = connection.GetEntities(ContactsRef, saved.Id).Single();
            Assert.Equal("Neu AG", read.GetProperties<ERPEntityStringProperty>("Name").Single().Value);
            Assert.Equal(99.5m, read.GetProperties<ERPEntityDecimalProperty>("Revenue").Single().Value);

            read.GetProperties<ERPEntityStringProperty>("City").Single().Value = "Köln";
            // The second save edits the entity read back, so it changes row 4 rather than creating
            // a row; Wait lets the read that follows see it.
            connection.SaveEntities(ContactsRef, read).Wait();
            Assert.Equal("Köln", connection.GetEntities(ContactsRef, saved.Id).Single().GetProperties<ERPEntityStringProperty>("City").Single().Value);
        }

        [Fact]
        public void AnEntitysFieldsFollowANewPropertyCollection_AndItsCloneKeepsTheReferenceState()
        {
            // Works on a local entity only, without the server.
            var entity = new ERPEntity { ReferenceState = EntityRefenceState.Set };
            entity.Properties = new System.Collections.ObjectModel.ObservableCollection<ERPEntityPropertyBase> { new ERPEntityStringProperty { FieldName = "Name", Value = "Alt" } };
            Assert.Equal("Alt", entity.GetProperties<ERPEntityStringProperty>("Name").Single().Value);

            // The whole collection is replaced, so GetProperties must read the new collection
            // rather than values kept from the old one.
            entity.Properties = new System.Collections.ObjectModel.ObservableCollection<ERPEntityPropertyBase> { new ERPEntityStringProperty { FieldName = "Name", Value = "Neu" } };

            Assert.Equal("Neu", entity.GetProperties<ERPEntityStringProperty>("Name").Single().Value);
            Assert.Equal(EntityRefenceState.Set, entity.Clone().ReferenceState);
        }

        [Fact]
        public void AnEntityPropertysCloneStillContainsItsReferenceEntities()
        {
            var property = new ERPEntityEntityProperty { FieldName = "Contacts", ContainsRefEntities = true };

            // Clone returns the base type, so it is cast back before its ContainsRefEntities flag
            // is read.
            Assert.True(((ERPEntityEntityProperty)property.Clone()).ContainsRefEntities);
        }

        /// <summary>026's add-on with its ERP connection only (its constructor needs the host).</summary>
        private static MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon Addon(ERPServerRESTConnection connection)
        {
            // GetUninitializedObject creates the add-on without running any constructor, so none
            // of its fields are set; only the ERPConnection property is filled by reflection,
            // which is enough for the callers here.
            var addon = (MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon)FormatterServices.GetUninitializedObject(typeof(MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon));
            typeof(MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon).GetProperty("ERPConnection").SetValue(addon, connection);
            return addon;
        }

        [Fact]
        public void PlugInMenuCount_IsCountedAgain_OnItsViewsDataNotice()
        {
            var connection = Connect();
            // 026's badge counter as its constructor sets it up; the notice subscription it makes through WPF's
            // WeakEventManager (not in Mono) is made here directly.
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            var addon = Addon(connection);
            // The manager is likewise created without its constructor, then given the add-on and
            // fresh instances of its requests, workQueue and rnd fields, each made with the field
            // type's parameterless constructor.
            var manager = (EntryCountManager)FormatterServices.GetUninitializedObject(typeof(EntryCountManager));
            typeof(EntryCountManager).GetProperty("Addon").SetValue(manager, addon);
            foreach (var field in new[] { "requests", "workQueue", "rnd" }.Select(n => typeof(EntryCountManager).GetField(n, flags)))
                field.SetValue(manager, Activator.CreateInstance(field.FieldType));
            // The private notice handler is invoked by reflection for every notification the
            // connection raises.
            var handler = typeof(EntryCountManager).GetMethod("Instance_NotificationEvent", flags);
            connection.Notifications += (s, e) => handler.Invoke(manager, new object[] { s, e });

            // The count for view 20 is filled in asynchronously, so the test polls until it
            // reaches the three seeded rows.
            var count = manager.RequestEntryCount(20, null);
            Assert.True(SpinWait.SpinUntil(() => count.Value == 3, 15000));

            // The save's notice names the view by its table reference (100), not by its id (20).
            var entity = connection.GetNewEntity(ContactsRef);
            entity.GetProperties<ERPEntityStringProperty>("Name").Single().Value = "Neu AG";
            connection.SaveEntities(ContactsRef, entity).Wait();
            // After the new contact is saved, the count is expected to reach 4 within 15 seconds.
            Assert.True(SpinWait.SpinUntil(() => count.Value == 4, 15000));
        }

        [Fact]
        public void ListScreenNew_GivesABlankRecord_WithOrWithoutASelectedRow()
        {
            var connection = Connect();
            // 026's "New" action of a list screen (TableViewModel) as it sets up its record: the selected row's id, or none.
            var addon = Addon(connection);
            // A New action on the contacts dialog whose ActionParameter names the Name field.
            var action = new ERPViewAction { DialogRef = ContactsRef, ActionType = ERPActionType.New, ActionParameter = "Name" };

            // Runs once with row 2 selected and once with none; both must give an unsaved entity
            // with id 0 and an empty Name.
            foreach (var selectedRow in new int?[] { 2, null })
            {
                var entity = new MelnoTec.DMS.ClientPlugin.ERP.Models.CreateForeignEntityContainer(addon, null, null, action, selectedRow).CreateNewEntity();
                Assert.Equal(0, entity.Id);
                Assert.True(string.IsNullOrEmpty(entity.GetProperties<ERPEntityStringProperty>("Name").Single().Value));
            }
        }

        [Fact]
        public void DialogFieldTypes_ReachTheNamesTheRecordDialogsEditorsAreChosenBy()
        {
            var connection = Connect();
            // The server's decimal number field arrives as the type the field editor selector (026) names Double.
            Assert.Equal(ERPDataType.Double, connection.GetDialog(ContactsRef).Fields.Single(f => f.FieldName == "Revenue").DataType);

            // Each of the selector's names is one of the server's types, on the wire and back (007 maps enums by name).
            var serverTypes = new Dictionary<ERPDataType, si::ERPDataType>
            {
                // Pairs each client type name with a server type; the loop maps each pair both
                // ways with MapTo and expects it back unchanged.
                [ERPDataType.XML_Export] = si::ERPDataType.Text, [ERPDataType.Object] = si::ERPDataType.Reference,
                [ERPDataType.Picture] = si::ERPDataType.Document, [ERPDataType.Double] = si::ERPDataType.DecimalNumber,
                [ERPDataType.Long] = si::ERPDataType.Money, [ERPDataType.LongTime] = si::ERPDataType.Percent,
                [ERPDataType.UInt] = si::ERPDataType.Color, [ERPDataType.ULong] = si::ERPDataType.Counter,
                [ERPDataType.Char] = si::ERPDataType.PhoneNo,
            };
            foreach (var type in serverTypes)
            {
                Assert.Equal(type.Value, connection.MapTo<ERPDataType, si::ERPDataType>(type.Key));
                Assert.Equal(type.Key, connection.MapTo<si::ERPDataType, ERPDataType>(type.Value));
            }
        }

        [Fact]
        public void AppMenuTypes_ReachTheNamesThePlugInsMenuTests()
        {
            // A legacy application entry (4) and a view entry (0) of the application's stored menu.
            m_server.Store.Applications[0].ExtendedConfiguration = "{\"menu\":[{\"type\":4,\"appName\":\"crm\"},{\"type\":0,\"appName\":\"crm\",\"viewName\":\"Kontakte\"}]}";
            var menu = Connect().GetApplications(null).Single().Menu;
            Assert.Equal(new[] { MenuConfigType.AppMenu, MenuConfigType.TableView }, menu.Select(m => m.Type).ToArray());
        }

        [Fact]
        public void ALegacyMenuThePlugInCannotRead_StaysInTheApplicationsConfiguration()
        {
            // 026's menu editor takes an application's old menu ("MenuConfig") out of its configuration, which is
            // then saved; this one names an entry type the plug-in does not know.
            var json = "{\"MenuConfig\":[{\"Type\":\"Dashboard\",\"Name\":\"Start\"}],\"Color\":\"blue\"}";
            // Migrate takes the JSON by reference and returns the menu entries it could read; an
            // unknown entry type gives none, and the JSON still contains Dashboard.
            Assert.Empty(MelnoTec.DMS.ClientPlugin.ERP.MenuEditor.MenuRootModel.Migrate(ref json));
            Assert.Contains("Dashboard", json);
        }

        [Fact]
        public void NamedLock_ExcludesOthers_UntilItIsReleased()
        {
            var connection = Connect();
            // An exclusive lock is held while a second request for the same name is made.
            var held = connection.AcquireNamedLock("export", exclusive: true);

            // The second request asks for the lock without exclusive and is still refused with
            // AlreadyLocked.
            var ex = Assert.Throws<ERPException>(() => connection.AcquireNamedLock("export"));
            Assert.Equal(RequestResultType.AlreadyLocked, ex.Type);

            held.Dispose();
            EntryLock again = null;
            // The release is retried up to 50 times with 100 ms between tries, about five seconds
            // in all, before the test gives up.
            for (int i = 0; i < 50 && again == null; i++)
            {
                try { again = connection.AcquireNamedLock("export"); }
                catch (ERPException) { Thread.Sleep(100); }
            }
            Assert.NotNull(again);
            // A shared lock admits a second shared holder.
            connection.AcquireNamedLock("export").Dispose();
        }

        [Fact]
        public async Task ImportData_RunsAsABackgroundJob_WithProgress()
        {
            var connection = Connect();
            var status = new RecordingStatus();
            // The table's import configuration and its Import action, found as 021's data file import finds them.
            var root = connection.GetRootProperties();
            // The contacts table has exactly one import configuration; its name also selects the
            // Import action below.
            var config = root.ImportConfiguration.Single(t => t.Table == "contacts").ImportConfig.Single();
            // The action is found by type POST_MAIL, name contacts and the configuration's name as
            // parameter; its DialogRef is passed to ImportData.
            var action = root.RootActions.Single(a => a.ActionType == ERPActionType.POST_MAIL && a.ActionName == "contacts" && a.ActionParameter == config.Name);
            // Two rows of three string columns are imported; added to the three seeded rows, the
            // view then holds five.
            await connection.ImportData(config.Name, action.DialogRef, new[] { "Name", "City", "Revenue" },
                new[] { new[] { "Alpha", "Bonn", "10.5" }, new[] { "Beta", "Kiel", "20" } }, status);

            var view = connection.GetViews(20).Single();
            Assert.Equal(5, connection.GetViewQuerable(view.Info, view.Actions.ViewRef).Queryable.Count());
            // Each job message is handled on a task of its own (BgJobManager), so the last progress may come after the end.
            Assert.True(SpinWait.SpinUntil(() => status.Values.Contains(100.0), 5000));

            // A column the table lacks fails the job with the server's error.
            var failing = connection.ImportData(config.Name, ContactsRef, new[] { "Nope" }, new[] { new[] { "x" } });
            var ex = await Assert.ThrowsAsync<ERPException>(() => failing);
            Assert.Equal(RequestResultType.InvalidImportData, ex.Type);
        }

        [Fact]
        public void ABackgroundJobThatGetsNoFurtherNotification_IsCancelledByALaterSweep()
        {
            // No further job is created after this one, and the server sends nothing more for it.
            var jobs = new BgJobManager(null);
            // The manager is created with null and the job is not started by a server.
            var task = jobs.CreateJob(1, null, false);
            // The sweep a second after CreateJob finds the job still within its time.
            Thread.Sleep(2500);
            // Sleeping 2.5 seconds lets at least one sweep pass, and the job must still be running
            // after it.
            Assert.False(task.IsCompleted);

            // As if the job's time without a notification had run out since then.
            var job = ((List<BgJob>)typeof(BgJobManager).GetField("m_jobs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(jobs)).Single();
            // Backdates the private m_lastNotificationTime by Timeout plus one second, so the next
            // sweep counts the job's time as expired.
            typeof(BgJob).GetField("m_lastNotificationTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(job, DateTime.Now.AddSeconds(-BgJobManager.Timeout - 1));

            // The next sweep must fault the job's task and remove the job, so HasJobs is false
            // afterwards.
            Assert.True(SpinWait.SpinUntil(() => task.IsCompleted, 5000));
            Assert.True(task.IsFaulted);
            Assert.False(jobs.HasJobs);
        }

        [Fact]
        public async Task ImportEntities_SendsAResXPackage_AndGetsAResultPerTransaction()
        {
            var connection = Connect();
            // A new contacts entity that sets Name and Revenue and attaches a document under field
            // Scan named brief.pdf.
            var created = new ResXImportEntity { RefId = ContactsRef, CreateNewEntity = true };
            var scan = new ResXImportAssignDocumentAction { FieldName = "Scan", DefaultFileName = "brief", DefaultFileNameExtension = ".pdf" };
            created.Actions.AddRange(new ResXImportAction[]
            {
                new ResXImportAssignValueAction { FieldName = "Name", Value = "Gamma" },
                new ResXImportAssignValueAction { FieldName = "Revenue", Value = 12.5m },
                scan
            });
            // Changes existing entity 1; the unknown column Nope makes the whole t2 transaction
            // fail, so City stays Berlin.
            var changed = new ResXImportEntity { RefId = ContactsRef, EntityId = 1 };
            changed.Actions.AddRange(new ResXImportAction[]
            {
                new ResXImportAssignValueAction { FieldName = "City", Value = "Bonn" },
                new ResXImportAssignValueAction { FieldName = "Nope", Value = "x" }
            });

            // Written as 021's ImportService and 026's ViewUploader write it: one transaction per collection.
            // Closing the writer stops at 005's hidden string (README, 005); the package is whole after SaveTo
            // and the writer keeps it open, hence FileShare.ReadWrite.
            var package = Path.GetTempFileName();
            var writer = new ResXImportFile();
            // The document's bytes are keyed by its action; t2 has no documents.
            writer.AddEntities("t1", new[] { created }, new Dictionary<ResXImportAction, byte[]> { [scan] = new byte[] { 37, 80, 68, 70 } });
            writer.AddEntities("t2", new[] { changed }, new Dictionary<ResXImportAction, byte[]>());
            writer.SaveTo(package);

            var status = new RecordingStatus();
            ResXImportResult[] results;
            using (var stream = new FileStream(package, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                results = await connection.ImportEntities(stream, status);

            // Results are matched by transaction id: t1 succeeds, while t2 fails with
            // InvalidColumnName and carries an ERPException.
            Assert.Equal(RequestResultType.Success, results.Single(r => r.TransactionId == "t1").Type);
            var failed = results.Single(r => r.TransactionId == "t2");
            Assert.Equal(RequestResultType.InvalidColumnName, failed.Type);
            Assert.IsType<ERPException>(failed.Exception);
            Assert.True(SpinWait.SpinUntil(() => status.Values.Contains(100.0), 5000));

            // The entity created by t1 gets id 4, after the three seeded rows.
            var gamma = connection.GetEntities(ContactsRef, 4).Single();
            Assert.Equal("Gamma", gamma.GetProperties<ERPEntityStringProperty>("Name").Single().Value);
            Assert.Equal(12.5m, gamma.GetProperties<ERPEntityDecimalProperty>("Revenue").Single().Value);
            // The server stored one document, on entity 4 and field Scan, with the default name
            // and extension joined as brief.pdf and the bytes as sent.
            var doc = m_server.Store.Documents.Single();
            Assert.Equal(new object[] { 4, "Scan", "brief.pdf" }, new object[] { doc.EntityId, doc.FieldName, doc.FileName });
            Assert.Equal(new byte[] { 37, 80, 68, 70 }, doc.Data);
            // A failed transaction changes nothing.
            Assert.Equal("Berlin", connection.GetEntities(ContactsRef, 1).Single().GetProperties<ERPEntityStringProperty>("City").Single().Value);
        }

        [Fact]
        public void Mapping_ClientAndWireTypes_BothWays()
        {
            var connection = Connect();
            var entity = new ERPEntity
            {
                Id = 7,
                State = EntityState.Edit,
                Properties = new System.Collections.ObjectModel.ObservableCollection<ERPEntityPropertyBase>
                {
                    new ERPEntityStringProperty { FieldName = "Name", Type = ERPStorageType.String, Value = "X" },
                    new ERPEntityIntegerProperty { FieldName = "Count", Type = ERPStorageType.Integer, Value = 3 },
                    new ERPEntityDateTimeProperty { FieldName = "Since", Type = ERPStorageType.DateTime, Value = new DateTime(2020, 2, 29) },
                }
            };
            // Integer values travel on the wire as strings, so Count 3 arrives as "3"; state Edit
            // maps to the server's Edit.
            var wire = connection.MapTo<ERPEntity, si::ERPEntity>(entity);
            Assert.Equal(7, wire.Id);
            Assert.Equal(si::EntityState.Edit, wire.State);
            Assert.Equal("3", wire.Properties.Single(p => p.FieldName == "Count").Value);
            var back = connection.MapTo<si::ERPEntity, ERPEntity>(wire);
            // The round trip keeps the DateTime, including 29 February 2020, and the string value.
            Assert.Equal(new DateTime(2020, 2, 29), back.GetProperties<ERPEntityDateTimeProperty>("Since").Single().Value);
            Assert.Equal("X", back.GetProperties<ERPEntityStringProperty>("Name").Single().Value);

            var iface = new MgmtInterface
            {
                Id = 3, Name = "ext", Type = MgmtInterfaceType.ExtReference, State = MgmtChangeState.Edit,
                Fields = new[] { new MgmtInterfaceField { FieldName = "a", Type = ERPDataType.Text, StorageType = ERPStorageType.String, Mandatory = true } }
            };
            // MgmtInterface is mapped to the server type and back; name, change state, the
            // Mandatory flag and the field's Text type must all survive.
            var wireIface = connection.MapTo<MgmtInterface, si::MgmtInterface>(iface);
            Assert.Equal(si::MgmtChangeState.Edit, wireIface.State);
            var backIface = connection.MapTo<si::MgmtInterface, MgmtInterface>(wireIface);
            Assert.Equal("ext", backIface.Name);
            Assert.True(Assert.Single(backIface.Fields).Mandatory);
            Assert.Equal(ERPDataType.Text, backIface.Fields[0].Type);
        }
    }
}
