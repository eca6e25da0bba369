/*
 * Holds editable properties and access rules for one folder, either an existing one or a new one
 * to be created under ParentFolderModel. LoadAdditionalData, called by Reload, fetches the
 * folder's own rules and the rules it inherits, and decides whether credentials may be edited.
 * CredRules presents both lists merged and stores edits back into the own list only. SaveChanges
 * creates or modifies the folder when allowed; then, if rules were edited and editing is
 * permitted, it sends the own rules with the inheritance and visibility settings. A folder counts
 * as new while its FolderInfo has no id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorroNix.PropertiesManagement.Models.ObjectModels;
using TorroNix.SystemItems;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using Common = MelnoTec.Common;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    class FolderPropertiesObjectModel : PropertiesObjectModelBase, IFolderPropertyObjectModel, ICredentialPropertiesObjectModel
    {
        /// <summary>
        /// The folder's own, non-inherited rules. Null means the rules are not loaded or could not
        /// be fetched, which turns CanChangeCredentials off.
        /// </summary>
        private List<CredRule> mCredRules;
        /// <summary>
        /// Rules that come from above, each flagged Inherited. LoadAdditionalData sets this list
        /// whenever it sets mCredRules, so the two are non-null together.
        /// </summary>
        private List<CredRule> mParentCredRules;

        private bool mCredentialsChanged;
        private bool mCanChangeCredentials;
        private bool mStopInheritance;
        /// <summary>
        /// Nullable; it stays null for a new folder, since only the server response in
        /// LoadAdditionalData assigns it.
        /// </summary>
        private bool? mHideInaccessible;

        public FolderPropertiesObjectModel(FolderItem item)
            : base(item)
        {
        }

        public FolderPropertiesObjectModel(IFolderPropertyObjectModel parent, SystemConnection connection = null)
            : base(null, connection)
        {
            ParentFolderModel = parent;
            // Credential editing stays off for a new model until LoadAdditionalData decides it
            // from the parent item.
            CanChangeCredentials = false;
        }

        public override void Reload()
        {
            LoadAdditionalData();
        }

        public override void SaveChanges(IProgressParentWindow pgWin)
        {
            if (CanSave)
            {
                if (IsNewFolder)
                {
                    // Creates the folder under the parent. It then refreshes SystemItem, copies UI
                    // state from the parent item to the new id, and replaces FolderInfo with the
                    // copy fetched by that id.
                    string id = Connection.CreateFolder(ParentFolderModel.Id, FolderInfo);
                    SystemItem = Connection.GetItem(id);
                    Helper.CopyUIState(Connection.GetItem(ParentFolderModel.Id), id);
                    FolderInfo = Connection.GetFolder(id);
                }
                else
                {
                    Connection.ModifyFolder(FolderInfo);
                }
            }
            // Runs after the folder block, so for a new folder the FolderInfo fetched by its new
            // id supplies the id under which the rules are saved.
            if (CanChangeCredentials && mCredentialsChanged)
            {
                // Sends only the folder's own rules, excluding inherited ones, and only those
                // whose SourceName is set and that have allowed or denied entries.
                Connection.SaveCredRules(FolderInfo.Id, CredRules.Where(a => !a.Inherited && !(string.IsNullOrWhiteSpace(a.SourceName) || (((a.Allowed == null) || a.Allowed.Length == 0) && ((a.Denied == null) || a.Denied.Length == 0)))).ToArray(), StopInheritance, HideInaccessible);
            }
            // Cleared even when nothing was sent, so an edit made while editing was not permitted
            // is not sent by a later save.
            mCredentialsChanged = false;
        }

        internal override bool CanSave => IsNewFolder || CanChangeFolderInfo;
        internal override void LoadAdditionalData()
        {
            // Both lists are reset first, so a failed fetch below leaves the rules unloaded and
            // CanChangeCredentials false.
            mCredRules = null;
            mParentCredRules = null;
            CredRule[] creds;
            if (IsNewFolder)
            {
                // A new folder has no rules of its own yet and starts with inheritance not
                // stopped.
                creds = new CredRule[0];
                StopInheritance = false;
            }
            else
            {
                creds = Connection.GetCredRules(Id, out var stopInheritance, out var hideInaccessible);
                StopInheritance = stopInheritance;
                HideInaccessible = hideInaccessible;
            }
            if (creds == null)
            {
                return;
            }
            // The server result can hold both own and inherited rules; only the own ones are kept
            // here.
            mCredRules = new List<CredRule>(creds.Where(a => !a.Inherited));
            // When inheritance is stopped or the folder is new, the parent's rules are fetched
            // instead, and only those marked Inheritable are kept, each set to Inherited. For
            // example, a parent holding rule A (inheritable) and rule B (not) yields [A]. If the
            // parent fetch fails, everything stays unloaded.
            if ((StopInheritance || IsNewFolder) && ParentFolderModel?.Id != null)
            {
                creds = Connection.GetCredRules(ParentFolderModel.Id, out var stopInheritance, out var hideInaccessible);
                if (creds == null)
                {
                    mCredRules = null;
                    return;
                }

                mParentCredRules = new List<CredRule>();
                foreach (var cred in creds)
                {
                    if (cred.Inheritable)
                    {
                        cred.Inherited = true;
                        mParentCredRules.Add(cred);
                    }
                }
            }
            else
            {
                // Otherwise the inherited rules are those that the folder's own result already
                // flags as Inherited. A new folder without a parent id ends up here with an empty
                // list.
                mParentCredRules = new List<CredRule>(creds.Where(a => a.Inherited));
            }

            // The credential right is read from the parent item: first SystemItem's parent, else
            // the item fetched by ParentFolderModel.Id. Editing is allowed only if that item's
            // Credentials contain SECURITY.
            ICredentialItem credentialItem = SystemItem?.Parent as ICredentialItem;
            if (credentialItem == null)
            {
                if (!string.IsNullOrEmpty(ParentFolderModel?.Id))
                {
                    credentialItem = Connection.GetItem(ParentFolderModel.Id) as ICredentialItem;
                }
            }
            CanChangeCredentials = credentialItem?.Credentials?.Contains(MelnoTec.DMS.Connection.Types.Credential.SECURITY) == true;
        }

        #region PropertiesObjectModel Override

        public override string Name => FolderInfo?.Name ?? Id;

        public override string Type
        {
            get { return Common.tr._("Ordner"); }
        }

        public override string Path => FolderInfo?.Path ?? base.Path;

        #endregion

        #region Specific PropertyObjectModel

        public IFolderPropertyObjectModel ParentFolderModel
        {
            get { return GetValue<IFolderPropertyObjectModel>(); }
            set { SetValue(value); }
        }

        public FolderInfo FolderInfo
        {
            get { return GetValue<FolderInfo>(); }
            set { SetValue(value); }
        }

        #endregion

        #region IFolderPropertyObjectModel interface

        public FolderInfo ParentFolderInfo => ParentFolderModel?.FolderInfo;

        /// <summary>
        /// Existing folders need a lock with the OWNER bit; new folders are always editable.
        /// </summary>
        public bool CanChangeFolderInfo => !IsNewFolder ? FolderInfo?.Lock != null && (FolderInfo.Lock.Flags & LockFlags.OWNER) == LockFlags.OWNER : true;

        public bool IsNewFolder => string.IsNullOrEmpty(FolderInfo?.Id);

        /// <summary>
        /// Setting the name, or any of the three options below, without a FolderInfo throws
        /// InvalidOperationException, while the getters return null or false.
        /// </summary>
        public string FolderName
        {
            get => FolderInfo?.Name;
            set
            {
                if (FolderInfo != null)
                {
                    FolderInfo.Name = value;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        public bool CreateVersionCreate
        {
            get => FolderInfo?.CreateVersionCreate ?? false;
            set
            {
                if (FolderInfo != null)
                {
                    FolderInfo.CreateVersionCreate = value;
                }
                else
                {
                    throw new InvalidOperationException();
                }

            }
        }

        public bool CreateVersionCheckin
        {
            get => FolderInfo?.CreateVersionCheckin ?? false;
            set
            {
                if (FolderInfo != null)
                {
                    FolderInfo.CreateVersionCheckin = value;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }
        public bool AutomaticOCR
        {
            get => FolderInfo?.AutomaticOCR ?? false;
            set
            {
                if (FolderInfo != null)
                {
                    FolderInfo.AutomaticOCR = value;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        public bool CanSaveChanges => CanSave;
        public string FolderType => Common.tr._("Ordner");

        #endregion

        #region ICredentialPropertiesObjectModel interface

        public CredRule[] CredRules
        {
            get
            {
                if (mCredRules == null)
                {
                    return null;
                }
                // Union returns the own rules followed by the parent rules and drops duplicates
                // according to CredRule's equality.
                return mCredRules.Union(mParentCredRules).ToArray();
            }
            // Ignored while the rules are not loaded. Otherwise it replaces the own list with the
            // non-inherited entries of value and marks the rules changed, so inherited rules
            // passed back from the getter are filtered out again.
            set
            {
                if (mCredRules == null)
                {
                    return;
                }
                mCredRules.Clear();
                mCredRules.AddRange(value.Where(a => !a.Inherited));
                mCredentialsChanged = true;
            }
        }

        public bool CanChangeCredentials
        {
            // Requires both the permission flag and loaded rules.
            get => mCanChangeCredentials && (mCredRules != null);
            set => mCanChangeCredentials = value;
        }

        public bool StopInheritance
        {
            get => mStopInheritance;
            set => mStopInheritance = value;
        }

        public bool? HideInaccessible
        {
            get => mHideInaccessible;
            set => mHideInaccessible = value;
        }

        public PropertiesObjectModelBase PropertiesObjectModel => this;
        #endregion
    }
}
