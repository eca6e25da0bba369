using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.Config
{
    /// <summary>
    /// A group of the user administration: name, description, ids, parent groups and the two-factor switch (handed
    /// down to its users) as the base edits them; its child users and groups stay as the server has them.
    /// </summary>
    internal class GroupAuthEntityModel : AuthEntityModelBase
    {
        /// <summary>A new group (no entity until it is saved).</summary>
        internal GroupAuthEntityModel(UserManagementModel parent)
            : base(parent)
        {
        }

        internal GroupAuthEntityModel(UserManagementModel parent, UserManagementGroup group)
            : base(parent, group)
        {
            GroupEntity = group;
        }

        private UserManagementGroup GroupEntity { get; set; }

        internal override UserManagementEntity Entity => GroupEntity;

        public override CredentialObjectType CredObjectType => CredentialObjectType.Group;

        /// <summary>The name must not be used by another group.</summary>
        internal override bool CheckData(out IEnumerable<string> errors)
        {
            var errorList = new List<string>();
            if (Siblings?.OfType<GroupAuthEntityModel>().Any(s => string.Equals(Name, s.Name)) == true)
                errorList.Add(tr._("The name '{0}' is already used!", Name));
            errors = errorList;
            return errorList.Count == 0;
        }

        protected override void SaveChangesInt()
        {
            var tGroup = new UserManagementGroup
            {
                Id = GroupEntity?.Id,
                Name = Name.TrimEnd(),
                Description = Description,
                // Ids of a named source stay; the edited ones replace the others.
                CustomIds = (GroupEntity?.CustomIds ?? Array.Empty<UserManagementCustomId>())
                    .Where(a => !string.IsNullOrEmpty(a.SourceName))
                    .Concat(CustomIds.Select(a => a.ToServerType()))
                    .ToArray(),
                ParentGroups = ParentGroups?.Where(a => a != null).Select(a => a.Id).ToArray() ?? Array.Empty<string>(),
                ChildUsers = GroupEntity?.ChildUsers ?? Array.Empty<string>(),
                ChildGroups = GroupEntity?.ChildGroups ?? Array.Empty<string>(),
                EntityAttributes = new Dictionary<string, string>(GroupEntity?.EntityAttributes ?? new Dictionary<string, string>()),
            };
            SetAttribute(tGroup, UserAuthEntityModel.EntityAttrSecondFactorEnabled, SecondFactorAuthEnabled ? true.ToString() : null);

            if (IsNewEntity)
                tGroup.Id = Connection.ContentConnection.CreateGroup(tGroup);
            else
                Connection.ContentConnection.ModifyGroup(tGroup);

            PropagateChanges(tGroup);
            GroupEntity = tGroup;
        }

        /// <summary>The deleted group leaves the child lists of its parent groups.</summary>
        internal override void PropagateDeletion()
        {
            if (IsNewEntity)
                return;
            foreach (var pgroup in Entity.ParentGroups ?? Array.Empty<string>())
            {
                if (GetSibling(pgroup)?.Entity is UserManagementGroup owner && owner.ChildGroups?.Contains(Entity.Id) == true)
                    owner.ChildGroups = owner.ChildGroups.Where(a => a != Entity.Id).ToArray();
            }
        }
    }
}
