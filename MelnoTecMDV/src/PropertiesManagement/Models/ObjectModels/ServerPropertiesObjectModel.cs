/*
 * Holds the properties of a server item: it loads server information, the root folder record and
 * credential rules from the connection, each only when the configuration grants the matching
 * permission. Reload runs LoadAdditionalData, which sets the permission flags and FolderInfo; the
 * Can* properties, the folder setters and SaveChanges all depend on those values. Credential rules
 * are split into the item's own rules and inherited ones. Edits replace only the own rules, and
 * SaveChanges sends only those back, together with the two inheritance flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Mvvm;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    internal class ServerPropertiesObjectModel : PropertiesObjectModelBase, 
            ICredentialPropertiesObjectModel, IFolderPropertyObjectModel
    {
        #region fields

        /// <summary>
        /// When null, rules were not loaded: CredRules returns null, its setter does nothing, and
        /// CanChangeCredentials is false.
        /// </summary>
        private List<CredRule> originalCredRules;
        private List<CredRule> inheritedCredRules;
        /// <summary>
        /// Set by the CredRules setter and cleared at the end of SaveChanges, so a later save
        /// without edits does not resend the rules.
        /// </summary>
        private bool credRulesChanged;

        private ServerInformationValue[] serverInformation;

        private FolderField[] folderFields;
        private bool folderInfoLoaded;
        private bool metadataLoaded;
        private bool credentialsAvailable;

        /// <summary>
        /// The getter turns null into false.
        /// </summary>
        private bool? stopInheritance = false;
        private bool? hideInaccessible;

        #endregion

        #region construction

        public ServerPropertiesObjectModel(ServerItem item) : base(item)
        {
        }

        #endregion

        #region methods

        public override void Reload()
        {
            LoadAdditionalData();
        }

        /// <summary>
        /// Folder settings and credential rules are saved separately, each behind its own
        /// permission checks. The rules are written only after an edit.
        /// </summary>
        public override void SaveChanges(IProgressParentWindow pgWin)
        {
            if (this.CanSaveChanges && this.CanChangeMetadata)
            {
                Connection.ModifyFolder(this.FolderInfo, FileSystemEditOptions.None);
            }

            if (this.CanChangeCredentials && credRulesChanged)
            {
                // Inherited rules are filtered out, so only the rules defined at this level are
                // written.
                Connection.SaveCredRules("", this.CredRules.Where(a => !a.Inherited).ToArray(), this.StopInheritance, this.HideInaccessible);
            }

            credRulesChanged = false;
        }

        internal override void LoadAdditionalData()
        {
            if (HasPermission("GetInfo"))
            {
                var sinfo = this.SystemItem.Connection.GetServerInformations();
                this.ServerInformation = sinfo.InformationValues;
            }
            else
            {
                this.ServerInformation = null;
            }

            
            // This flag comes from the permission alone and is set before GetFolder runs.
            this.folderInfoLoaded = this.HasPermission("FolderInfoGet");
            this.metadataLoaded = this.HasPermission("MetadataEditInfo") && this.HasPermission("MetadataEditDescription");

            // Example: with FolderInfoGet and MetadataEditInfo but without
            // MetadataEditDescription, credentialsAvailable ends up false. Without FolderInfoGet
            // it is always true.
            if (folderInfoLoaded)
            {
                this.credentialsAvailable = true;
                // credentialsAvailable was just set to true, so this test depends only on
                // MetadataEditInfo.
                if (credentialsAvailable && HasPermission("MetadataEditInfo"))
                {
                    this.credentialsAvailable = HasPermission("MetadataEditDescription");
                }

                this.FolderInfo = this.Connection.GetFolder("");
                this.folderFields = FolderInfo.Fields;
            }
            else
            {
                this.credentialsAvailable = true;
            }

            // Must run last, because LoadCredentials reads the credentialsAvailable flag set
            // above.
            LoadCredentials();
        }

        private bool HasPermission(string crede)
        {
            return Helper.HasPermission(SystemItem.Connection.Configuration, crede);
        }

        private void LoadCredentials()
        {
            // Cleared first, so a reload without access, or with a null rule array, leaves the
            // rules in the unloaded state.
            originalCredRules = null;
            inheritedCredRules = null;
            if (!credentialsAvailable)
            {
                return;
            }

            CredRule[] credentials = Connection.GetCredRules(
                    "",
                    out var stopIn,
                    out var hideIn);
            // Both flags are stored even when the returned rule array is null.
            this.StopInheritance = stopIn;
            this.HideInaccessible = hideIn;

            if (credentials == null)
            {
                return;
            }
            var notInheritedCredentials = credentials.Where(a => !a.Inherited);
            originalCredRules = new List<CredRule>(notInheritedCredentials);
            inheritedCredRules = new List<CredRule>(credentials.Where(a => a.Inherited));
        }

        #endregion

        #region properties

        /// <inheritdoc />
        public override string Name => Connection?.Name;
        /// <inheritdoc />
        public override string Type => tr._("Server");

        /// <summary>
        /// gets or sets all generated server informations
        /// </summary>
        public ServerInformationValue[] ServerInformation
        {
            get => serverInformation;
            set => serverInformation = value;
        }

        /// <inheritdoc />
        public CredRule[] CredRules
        {
            get
            {
                if (originalCredRules == null)
                {
                    return null;
                }
                // Union keeps the own rules first and drops duplicates according to CredRule's
                // default equality. The two lists are always assigned together, so
                // inheritedCredRules is not null here.
                return originalCredRules.Union(
                        inheritedCredRules)
                        .ToArray();
            }
            set
            {
                // Assigning before the rules are loaded is ignored and does not mark them changed.
                if (originalCredRules == null)
                {
                    return;
                }
                
                originalCredRules.Clear();
                // Inherited entries in the assigned array are dropped, and the inherited list
                // stays as loaded, so the getter still returns them.
                originalCredRules.AddRange(value.Where(a => !a.Inherited));
                this.credRulesChanged = true;
            }
        }

        /// <summary>
        /// Needs credentials to be available, the CustomDescGetInfos permission, and rules that
        /// were actually loaded.
        /// </summary>
        public bool CanChangeCredentials => this.credentialsAvailable && this.HasPermission("CustomDescGetInfos") && originalCredRules != null;

        public bool CanChangeMetadata => metadataLoaded;

        public bool StopInheritance
        {
            get => stopInheritance ?? false;
            set => stopInheritance = value;
        }

        public bool? HideInaccessible
        {
            get => hideInaccessible;
            set => hideInaccessible = value;
        }

        public string FolderName
        {
            get => FolderInfo?.Name;
            set
            {
                // can't alter name
            }
        }

        public bool CreateVersionCreate
        {
            get => this.FolderInfo?.CreateVersionCreate ?? false;
            set
            {
                // Unlike the getters, which fall back to false, the setter throws
                // InvalidOperationException when no folder record was loaded.
                if (this.FolderInfo != null)
                {
                    this.FolderInfo.CreateVersionCreate = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public bool CreateVersionCheckin
        {
            get => this.FolderInfo?.CreateVersionCheckin ?? false;
            set
            {
                if (this.FolderInfo != null)
                {
                    this.FolderInfo.CreateVersionCheckin = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public bool AutomaticOCR
        {
            get => this.FolderInfo?.AutomaticOCR ?? false;
            set
            {
                if (this.FolderInfo != null)
                {
                    this.FolderInfo.AutomaticOCR = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// True whenever the FolderInfoGet permission was present at the last load.
        /// </summary>
        public bool CanSaveChanges => this.folderInfoLoaded;

        public FolderInfo FolderInfo { get; private set; }

        /// <summary>
        /// A server item has no parent folder, so this is always null.
        /// </summary>
        public FolderInfo ParentFolderInfo => null;
        public string FolderType => tr._("Server");
        public PropertiesObjectModelBase PropertiesObjectModel => this;

        #endregion
    }
}
