using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using MelnoTec.BAF.Connection;
using MelnoTec.BAF.Connection.ServerREST;
using MelnoTec.DMS.ClientPlugin.BAF.Configuration;
using MelnoTec.DMS.ClientPlugin.BAF.Models;
using Xunit;

namespace Program.Tests.BafPlugin
{
    /// <summary>
    /// The permissions editor of an application (CredEditModel with its rule lines) as the
    /// applications manager runs it: rules read from the BAF server stand-in, edited, written back.
    /// </summary>
    public class PermissionsEditorTests : IDisposable
    {
        /// <summary>
        /// Fixed id of the seeded application; its string form is the resource the rules are stored
        /// under.
        /// </summary>
        private static readonly Guid CrmId = new Guid("6f1d1a7e-94b3-4c1e-9a51-0d2b7c3f4e10");
        private readonly BafServer.Server m_server;

        public PermissionsEditorTests()
        {
            var store = new BafServer.Store();
            store.AddSession("s1", "t1", "alice");
            store.Applications.Add(new BafServer.Application { Id = CrmId, Name = "crm", DisplayName = "CRM", Version = "1.0", State = BafServer.ProcessState.Running });
            m_server = new BafServer.Server(store);
            m_server.Start();
        }

        public void Dispose() => m_server.Dispose();

        [Fact]
        public async Task RulesAreReadEditedAndWrittenBack()
        {
            // The session id and second value match those the store's session was added with in
            // the constructor.
            using (var baf = new BAFServerRESTConnection(m_server.BaseUri.ToString(), "s1", "t1"))
            {
                await baf.InitializeSession();
                string resource = CrmId.ToString();
                string[] names = CredPermissionInfo.ApplicationInfo.Select(a => a.Name).ToArray();
                var bob = new BAFCredObject { Id = "u2", Type = CredObjectType.User, Name = "Bob" };
                var staff = new BAFCredObject { Id = "g1", Type = CredObjectType.Group, Name = "Staff" };
                // Both entities start with every right of the application allowed and none denied,
                // so the editor loads a known state.
                await baf.SetCredRules(resource, names, new[]
                {
                    new BAFCredRule { Object = bob, Allowed = new HashSet<string>(names), Denied = new HashSet<string>() },
                    new BAFCredRule { Object = staff, Allowed = new HashSet<string>(names), Denied = new HashSet<string>() },
                });

                var model = new CredEditModel(null, CredPermissionInfo.ApplicationInfo);
                model.SetCredRules(await baf.GetCredRules(resource, names));
                Assert.False(model.HasChanges);
                // Groups before users; the first row is selected and the rule line shows its right.
                Assert.Equal(new[] { "g1", "u2" }, model.Entities.Select(e => e.Object.Id));
                var line = Assert.Single(model.RuleLines);
                Assert.True(line.Allowed);

                // Denying clears the allowed right of the same line; removing a row drops its rule.
                model.SelectedEntity = model.Entities.Single(e => e.Object.Id == "u2");
                // The user row is selected first, so the single rule line now edits the user's
                // rule.
                line.Denied = true;
                Assert.False(line.Allowed);
                model.SelectedEntity = model.Entities.Single(e => e.Object.Id == "g1");
                // Removing the selected group row means its rule is left out of GetCredRules.
                model.RemoveEntityCommand.Execute(null);
                Assert.True(model.HasChanges);

                // Writing the edited rules replaces the two seeded ones, so reading them back
                // yields only the user's rule.
                await baf.SetCredRules(resource, names, model.GetCredRules());

                var rule = Assert.Single(await baf.GetCredRules(resource, names));
                Assert.Equal("u2", rule.Object.Id);
                Assert.Empty(rule.Allowed);
                Assert.Equal(names, rule.Denied);
            }
        }

        [Fact]
        public void RevertBeforeTheRulesArriveLeavesTheEditorEmpty()
        {
            // A server that takes the rule request and has not answered yet.
            var slow = new TcpListener(IPAddress.Loopback, 0);
            slow.Start();
            // The connection's address uses the port the system picked for the silent listener.
            using (var baf = new BAFServerRESTConnection("http://127.0.0.1:" + ((IPEndPoint)slow.LocalEndpoint).Port + "/", "s1", "t1"))
            {
                // The addon is made without running its constructor, so its finalizer is
                // suppressed to keep it from running on an object that was never set up.
                var addon = (MelnoTec.DMS.ClientPlugin.BAF.ConnectionAddon)FormatterServices.GetUninitializedObject(typeof(MelnoTec.DMS.ClientPlugin.BAF.ConnectionAddon));
                GC.SuppressFinalize(addon);
                addon.BAFConnection = baf;
                // The manager without its constructor, which needs WPF's WeakEventManager.
                var parent = (ApplicationsManagerModel)FormatterServices.GetUninitializedObject(typeof(ApplicationsManagerModel));
                // Cache is filled through its backing field by reflection, because the constructor
                // that would set it is skipped.
                typeof(ApplicationsManagerModel).GetField("<Cache>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(parent, new ConfCache(addon, null));
                var app = new ManagerApplicationModel(parent, new BAFApplication { Id = CrmId, Name = "crm" });

                // Revert runs while the rule request is still unanswered.
                app.Revert();
                Assert.Empty(app.CredEditModel.Entities);
            }
            // The listener is stopped only after the connection has been disposed.
            slow.Stop();
        }
    }
}
