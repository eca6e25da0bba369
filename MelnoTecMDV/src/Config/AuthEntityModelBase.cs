/*
 * View model for editing one user or group: it copies an entity's name, description, second-factor
 * flag, unsourced custom IDs and parent groups into bindable properties, compares them with the
 * entity to detect edits, and leaves the actual save to subclasses. Instances come from Create,
 * which wraps an existing entity and loads its data at once, or from CreateNew, which has no
 * entity yet. Parent groups are held as sibling models from the parent model's AuthEntityList, so
 * LoadDependencies only resolves them once those siblings exist. PropagateChanges keeps the
 * sibling groups' child ID arrays in step when membership changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.SME.GUI;
using MelnoTec.DMS.Connection.Types;
using System.ComponentModel;
using TorroNix;
using System.Windows.Controls;
using TorroNix.Config.Views;
using static MelnoTec.Common.tr;
using UserManagementEntity = MelnoTec.DMS.Connection.Types.UserManagementEntity;
namespace TorroNix.Config {
    internal abstract class AuthEntityModelBase : ViewModelBase {
        protected AuthEntityModelBase(UserManagementModel parent) {
            Parent = parent;
            CustomIds = new ObservableCollection<CustomIdWrapper>();
            ParentGroups = new ObservableCollection<AuthEntityModelBase>();
        }
        protected AuthEntityModelBase(UserManagementModel parent, UserManagementEntity entity) : this(parent) {
        }
        /// <summary>
        /// The concrete model is chosen by the entity's runtime type: users get UserAuthEntityModel
        /// with the password policies, groups get GroupAuthEntityModel, and any other type returns
        /// null. Only LoadData runs here, so ParentGroups stays empty until LoadDependencies or
        /// Reload is called.
        /// </summary>
        public static AuthEntityModelBase Create(UserManagementModel parent, UserManagementEntity entity, IEnumerable<string> passwordPolicies = null) {
            if (parent == null)
                throw new ArgumentNullException("parent");
            if (entity == null)
                throw new ArgumentNullException("entity");
            AuthEntityModelBase obj = null;
            UserManagementUser user = entity as UserManagementUser;
            if (user != null)
                obj = new UserAuthEntityModel(parent, user, passwordPolicies);
            else {
                UserManagementGroup group = entity as UserManagementGroup;
                if (group != null)
                    obj = new GroupAuthEntityModel(parent, group);
            }
            if (obj != null)
                obj.LoadData();
            return obj;
        }
        /// <summary>
        /// The model has no entity, so IsNewEntity is true and HasChanges reports true from the
        /// start; LoadData is skipped because there is nothing to copy. Types other than User and
        /// Group throw ArgumentException.
        /// </summary>
        public static AuthEntityModelBase CreateNew(UserManagementModel parent, CredentialObjectType credType, IEnumerable<string> passwordPolicies = null) {
            if (parent == null)
                throw new ArgumentNullException("parent");
            switch (credType) {
                case CredentialObjectType.User: return new UserAuthEntityModel(parent, passwordPolicies);
                case CredentialObjectType.Group: return new GroupAuthEntityModel(parent);
                default: throw new ArgumentException();
            }
        }
        public SystemConnection Connection { get { return Parent.Connection; } }
        public bool IsExternAuth { get { return Parent.IsExternAuth; } }
        public bool IsServerConnection { get { return Parent.IsServerConnection; } }
        public bool IsCloudConnection { get { return Parent.IsCloudConnection; } }
        public string Id { get { return Entity?.Id; } }
        public UserManagementModel Parent { get; }
        /// <summary>
        /// Evaluated again on each access, so it always reflects the current AuthEntityList minus
        /// this model; GetSibling and AddParent both draw from it.
        /// </summary>
        protected IEnumerable<AuthEntityModelBase> Siblings {
            get { return Parent.AuthEntityList.Where(ae => ae != this); }
        }
        protected IGridExtensionService GridExtensionService {
            get { return this.GetService<IGridExtensionService>(); }
        }
        public string Name {
            get {
                return GetValue<string>(nameof(Name));
            }
            set {
                SetValue(value, nameof(Name));
            }
        }
        public string Description {
            get {
                return GetValue<string>(nameof(Description));
            }
            set {
                SetValue(value, nameof(Description));
            }
        }
        public ObservableCollection<CustomIdWrapper> CustomIds {
            get {
                return GetValue<ObservableCollection<CustomIdWrapper>>(nameof(CustomIds));
            }
            set {
                SetValue(value, nameof(CustomIds));
            }
        }
        public CustomIdWrapper SelectedCustomId {
            get {
                return GetValue<CustomIdWrapper>(nameof(SelectedCustomId));
            }
            set {
                SetValue(value, nameof(SelectedCustomId));
            }
        }
        public ObservableCollection<AuthEntityModelBase> ParentGroups {
            get {
                return GetValue<ObservableCollection<AuthEntityModelBase>>(nameof(ParentGroups));
            }
            set {
                SetValue(value, nameof(ParentGroups));
            }
        }
        public AuthEntityModelBase SelectedParent {
            get {
                return GetValue<AuthEntityModelBase>(nameof(SelectedParent));
            }
            set {
                SetValue(value, nameof(SelectedParent));
            }
        }
        public virtual bool IsReadOnly { get { return Parent.IsReadOnly; } }
        public bool IsNewEntity { get { return Entity == null; } }
        internal abstract UserManagementEntity Entity { get; }
        public abstract CredentialObjectType CredObjectType { get; }
        /// <summary>
        /// A name that is empty or only whitespace counts as invalid and blocks CanSaveChanges.
        /// </summary>
        protected virtual bool HasValidName => !string.IsNullOrWhiteSpace(Name);
        public bool SecondFactorAuthEnabled {
            get {
                return GetValue<bool>(nameof(SecondFactorAuthEnabled));
            }
            set {
                SetValue(value, nameof(SecondFactorAuthEnabled));
            }
        }
        public bool HasChanges() {
            return HasChangesInt();
        }
        /// <summary>
        /// Name and description compare case-insensitively, so changing only the case ("admin" to
        /// "Admin") is not an edit. Custom IDs compare as sets of IDs, counting only entity IDs
        /// with an empty SourceName: local [a,b] against entity [a,c] has equal counts of 2, but
        /// the intersection {a} has 1 element, so this reports a change.
        /// </summary>
        protected virtual bool HasChangesInt() {
            if (IsNewEntity)
                return true;
            if (!string.Equals(Name, Entity?.Name, StringComparison.OrdinalIgnoreCase))
                return true;
            if (!string.Equals(Description, Entity?.Description, StringComparison.OrdinalIgnoreCase))
                return true;
            var customIds = Entity?.CustomIds?.Where(a => string.IsNullOrEmpty(a.SourceName))?.Select(a => a.Id) ?? Enumerable.Empty<string>();
            if (CustomIds.Count != customIds.Count())
                return true;
            if (CustomIds.Count > 0 && Enumerable.Intersect(CustomIds.Select(a => a.Id), customIds).Count() != CustomIds.Count)
                return true;
            // The exclusive-or is true exactly when one side has parents and the other has none.
            if ((ParentGroups?.Any()).GetValueOrDefault(false) ^ (Entity?.ParentGroups?.Any()).GetValueOrDefault(false))
                return true; // changed from 1 parent to 0 and back
            if (ParentGroups?.Any(pg => pg != null && !Entity.ParentGroups.Contains(pg.Id)) ?? false)
                return true; // contains parents that aren't in the Entity
            // Entity parent IDs that match no sibling are ignored, so groups outside the list
            // never count as removed.
            if (Entity?.ParentGroups?.Any(id => GetSibling(id) != null && !ParentGroups.Any(pg => pg != null && string.Equals(pg.Id, id))) ?? false)
                return true; // Entity has parents that aren't in the list of parents
            // The flag is compared with the stored attribute after ToBool, the same conversion
            // LoadData uses.
            if (SecondFactorAuthEnabled != GetAttribute(UserAuthEntityModel.EntityAttrSecondFactorEnabled).ToBool())
                return true;
            return false;
        }
        [Command]
        public void AddParent() {
            var wnd = new AuthEntityPickerWindow();
            // Candidates are sibling groups that are not already parents; this model is never
            // offered because Siblings excludes it.
            var model = new AuthEntityPickerModel(Siblings.Where(a => a.CredObjectType == CredentialObjectType.Group).Except(ParentGroups ?? Enumerable.Empty<AuthEntityModelBase>()));
            model.DialogTitle = _("Gruppe wählen");
            wnd.DataContext = model;
            // Groups are appended only on a true dialog result. SelectedParent moves to the first
            // added group, or keeps its value when nothing was picked.
            if (Parent.ParentWindow.HostDialog(wnd) == true) {
                var added = model.GetSelectedEntities();
                foreach (var ae in added)
                    ParentGroups.Add(ae);
                SelectedParent = added.FirstOrDefault() ?? SelectedParent;
            }
        }
        public bool CanAddParent() {
            return !IsReadOnly && !IsExternAuth;
        }
        [Command]
        public void RemoveParent() {
            // The selection is cleared before removing, then set to the first remaining parent, or
            // null when none remain.
            var parent = SelectedParent;
            SelectedParent = null;
            ParentGroups.Remove(parent);
            SelectedParent = ParentGroups.FirstOrDefault();
        }
        public bool CanRemoveParent() {
            return !IsReadOnly && !IsExternAuth && SelectedParent != null;
        }
        [Command]
        public void AddCustomId() {
            // The new entry gets a translated placeholder and is selected so the grid service can
            // open that row for editing at once; this needs an IGridExtensionService registered
            // for the model.
            var cid = new CustomIdWrapper(_("New ID"));
            CustomIds.Add(cid);
            SelectedCustomId = cid;
            GridExtensionService.EditSelectedRow();
        }
        public bool CanAddCustomId() {
            return !IsReadOnly;
        }
        [Command]
        public void RemoveCustomId() {
            var cid = SelectedCustomId;
            SelectedCustomId = null;
            CustomIds.Remove(cid);
            SelectedCustomId = CustomIds.FirstOrDefault();
        }
        public bool CanRemoveCustomId() {
            return !IsReadOnly && SelectedCustomId != null;
        }
        /// <summary>
        /// The subclass writes its data first; every property is then re-raised so bindings pick up
        /// the saved state.
        /// </summary>
        public void SaveChanges() {
            SaveChangesInt();
            RaisePropertiesChanged();
        }
        protected abstract void SaveChangesInt();
        public bool CanSaveChanges() {
            return CanSaveChangesInt();
        }
        protected virtual bool CanSaveChangesInt() {
            // Saving needs a connection, a valid name and at least one pending change.
            return Connection != null && HasValidName && HasChangesInt();
        }
        internal abstract bool CheckData(out IEnumerable<string> error);
        public bool CanDelete() {
            return CanDeleteInt();
        }
        protected virtual bool CanDeleteInt() {
            return true;
        }
        internal abstract void PropagateDeletion();
        /// <summary>
        /// Data is loaded before dependencies, so the custom IDs and scalar values are current
        /// before the parent groups are rebuilt.
        /// </summary>
        public void Reload() {
            LoadData();
            LoadDependencies();
        }
        internal void RefreshValues() {
            RaisePropertiesChanged();
        }
        /// <summary>
        /// The custom IDs are cleared and refilled, so any unsaved edits are discarded. Only IDs
        /// without a SourceName are shown, which matches the comparison in HasChangesInt. Parent
        /// groups are not touched here.
        /// </summary>
        internal virtual void LoadData() {
            if (Entity == null)
                return;
            // update name, description and id(s)
            Name = Entity.Name;
            Description = Entity.Description;
            SecondFactorAuthEnabled = GetAttribute(UserAuthEntityModel.EntityAttrSecondFactorEnabled).ToBool();

            CustomIds.Clear();
            foreach (var cid in Entity.CustomIds?.Where(a => string.IsNullOrEmpty(a.SourceName)) ?? Enumerable.Empty<UserManagementCustomId>())
                CustomIds.Add(new CustomIdWrapper(cid));
        }
        internal virtual void LoadDependencies() {
            if (ParentGroups == null)
                ParentGroups = new ObservableCollection<AuthEntityModelBase>();
            else
                ParentGroups.Clear();
            // Each parent ID goes through GetSibling, and an ID with no matching sibling is added
            // as a null entry; the checks in HasChangesInt skip null entries.
            if (Entity?.ParentGroups?.Any() == true) {
                foreach (var pg in Entity.ParentGroups)
                    ParentGroups.Add(GetSibling(pg));
            }
        }
        /// <summary>
        /// A new model has no entity, so every attribute reads as an empty string.
        /// </summary>
        protected string GetAttribute(string name) {
            if (Entity == null)
                return string.Empty;
            return GetAttribute(Entity, name);
        }
        /// <summary>
        /// Throws when the entity is null or the name is empty. A missing attribute dictionary or a
        /// missing key yields an empty string.
        /// </summary>
        protected static string GetAttribute(UserManagementEntity entity, string name) {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            if (!string.IsNullOrEmpty(name)) {
                if (entity?.EntityAttributes != null && entity.EntityAttributes.TryGetValue(name, out var val))
                    return val;
            }
            return string.Empty;
        }
        /// <summary>
        /// For a new model Entity is null, so the static overload throws ArgumentNullException.
        /// </summary>
        protected void SetAttribute(string name, string value) {
            SetAttribute(Entity, name, value);
        }
        protected static void SetAttribute(UserManagementEntity entity, string name, string value) {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            // A null or empty value removes the key rather than storing it, so an absent attribute
            // and an empty one look the same. The dictionary is created only on the first
            // non-empty write.
            if (string.IsNullOrEmpty(value)) {
                entity.EntityAttributes?.Remove(name);
                return;
            }
            if (entity.EntityAttributes == null)
                entity.EntityAttributes = new Dictionary<string, string>();
            entity.EntityAttributes[name] = value;
        }
        /// <summary>
        /// IDs are matched with ordinal, case-sensitive equality; the result is the first match, or
        /// null if none.
        /// </summary>
        protected AuthEntityModelBase GetSibling(string id) {
            return Siblings?.FirstOrDefault(a => string.Equals(a.Id, id));
        }
        /// <summary>
        /// The new entity's parent IDs are diffed against the current Entity. Old parents [g1,g2]
        /// and new parents [g2,g3] add this ID to g3's children and remove it from g1's. The diff
        /// reads the old Entity, so this has to run before Entity is replaced. Parents that do not
        /// resolve to a sibling group are skipped.
        /// </summary>
        protected virtual void PropagateChanges(UserManagementEntity newEntity) {
            // update parent objects that were added
            foreach (var parent in (newEntity.ParentGroups ?? new string[] { }).Except(Entity?.ParentGroups ?? new string[] { })) {
                var parentGroup = GetSibling(parent)?.Entity as UserManagementGroup;
                if (parentGroup == null)
                    continue;
                if (newEntity is UserManagementUser) {
                    var children = parentGroup.ChildUsers.ToList();
                    children.Add(newEntity.Id);
                    parentGroup.ChildUsers = children.ToArray();
                } else if (newEntity is UserManagementGroup) {
                    var children = parentGroup.ChildGroups.ToList();
                    children.Add(newEntity.Id);
                    parentGroup.ChildGroups = children.ToArray();
                } else
                    Logging.WriteError("New entity type not supported for ID {0}", newEntity.Id);
            }
            // update parent objects that were removed
            if (!IsNewEntity) {
                foreach (var parent in (Entity.ParentGroups ?? new string[] { }).Except(newEntity.ParentGroups ?? new string[] { })) {
                    var parentGroup = GetSibling(parent)?.Entity as UserManagementGroup;
                    if (parentGroup == null)
                        continue;
                    // An ID is removed only if the group actually lists it; when it is not listed,
                    // the else branch logs the error.
                    if (Entity is UserManagementUser && parentGroup.ChildUsers?.Contains(Entity.Id) == true) {
                        var children = parentGroup.ChildUsers.ToList();
                        children.Remove(Entity.Id);
                        parentGroup.ChildUsers = children.ToArray();
                    } else if (Entity is UserManagementGroup && parentGroup.ChildGroups?.Contains(Entity.Id) == true) {
                        var children = parentGroup.ChildGroups.ToList();
                        children.Remove(Entity.Id);
                        parentGroup.ChildGroups = children.ToArray();
                    } else
                        Logging.WriteError("Removed entity type not supported for ID {0}", Entity.Id);
                }
            }
        }
    }
}
