using System;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.BAF.Connection;
using MelnoTec.BAF.Connection.ServerREST;
using MelnoTec.DMS.ClientPlugin.BAF.Configuration;
using Xunit;

namespace Program.Tests.BafPlugin
{
    /// <summary>
    /// An application's virtual groups as their editor (EditApplicationVirtualGroupsControl) runs them: the
    /// configuration read from the BAF server stand-in, a member removed, the changed group written back.
    /// </summary>
    public class VirtualGroupsEditorTests : IDisposable
    {
        private static readonly Guid CrmId = new Guid("0b5c2f3e-7a41-4d8e-9c0f-2e6a1d9b4c71");
        private readonly BafServer.Server m_server;

        public VirtualGroupsEditorTests()
        {
            var store = new BafServer.Store();
            store.AddSession("s1", "t1", "alice");
            var app = new BafServer.Application { Id = CrmId, Name = "crm", DisplayName = "CRM", Version = "1.0", State = BafServer.ProcessState.Running };
            // A single group with two users. The member ids are different from each other and from
            // the group id.
            app.VirtualGroups.Add(new BafServer.ConfVirtualGroup
            {
                Id = 1, Name = "editors", DisplayName = "Editors",
                Members = new[]
                {
                    new BafServer.ConfVirtualGroupMember { Id = 2, Object = new BafServer.CredObject { Id = "u2", Type = BafServer.CredObjectType.User, Name = "Bob" } },
                    new BafServer.ConfVirtualGroupMember { Id = 3, Object = new BafServer.CredObject { Id = "u3", Type = BafServer.CredObjectType.User, Name = "Carol" } },
                }
            });
            store.Applications.Add(app);
            m_server = new BafServer.Server(store);
            m_server.Start();
        }

        public void Dispose() => m_server.Dispose();

        [Fact]
        public async Task MemberIsRemovedAndWrittenBack()
        {
            using (var baf = new BAFServerRESTConnection(m_server.BaseUri.ToString(), "s1", "t1"))
            {
                await baf.InitializeSession();
                // Editing is switched on before any member is touched. The null goes straight into
                // the cache.
                var model = new ApplicationVirtualGroupsModel(new ConfCache(null, await baf.GetConfigurations()), CrmId) { IsEditable = true };
                // The application's only group is selected on load.
                var group = model.SelectedVirtualGroup;
                Assert.Equal("editors", group.Group.Name);
                Assert.False(model.HasChanges);

                // The removed member's neighbour becomes the selection.
                group.SelectedEntities.Add(group.Entities.Single(e => e.Object.Id == "u2"));
                Assert.True(group.CanRemoveEntity());
                group.RemoveEntity();
                Assert.Contains(group.SelectedEntities, e => e.Object.Id == "u3");
                Assert.Equal("u3", Assert.Single(group.Entities).Object.Id);
                Assert.True(model.HasChanges);

                // What Save hands to the cache: the application with its changed groups.
                var app = model.Application.Clone();
                // Unchanged groups are left out. Here the one group has changed, so the saved
                // configuration still holds exactly one group.
                app.VirtualGroups = model.VirtualGroups.Where(g => g.HasChanges).Select(g => g.ToGroup()).ToArray();
                await baf.SaveConfigurations(new[] { app });

                // One configuration with one group, which has lost u2.
                var saved = Assert.Single(Assert.Single(await baf.GetConfigurations()).VirtualGroups);
                Assert.Equal("u3", Assert.Single(saved.Members).Object.Id);
            }
        }

        [Fact]
        public async Task RemovingTwiceWithoutReselectingSendsEachMemberOnce()
        {
            using (var baf = new BAFServerRESTConnection(m_server.BaseUri.ToString(), "s1", "t1"))
            {
                await baf.InitializeSession();
                var model = new ApplicationVirtualGroupsModel(new ConfCache(null, await baf.GetConfigurations()), CrmId) { IsEditable = true };
                var group = model.SelectedVirtualGroup;
                group.SelectedEntities.Add(group.Entities.Single(e => e.Object.Id == "u2"));
                // The first removal moves the selection to u3, so the second removes u3 without a
                // new selection.
                group.RemoveEntity();
                group.RemoveEntity();

                Assert.Empty(group.Entities);
                // Removed members stay in ToGroup's members, each once. They are sorted here
                // because only the set of ids is checked.
                Assert.Equal(new[] { "u2", "u3" }, group.ToGroup().Members.Select(m => m.Object.Id).OrderBy(i => i));
            }
        }
    }
}
