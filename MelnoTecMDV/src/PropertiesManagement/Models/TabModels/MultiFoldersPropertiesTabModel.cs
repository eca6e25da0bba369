namespace TorroNix.PropertiesManagement.Models.TabModels
{
    using TorroNix.PropertiesManagement.Models.ObjectModels;
    using MelnoTec.Common;
    using MelnoTec.DMS.ClientPlugin.API;
    using MelnoTec.DMS.Connection;
    using MelnoTec.DMS.Connection.Types;
    using DevExpress.Mvvm.DataAnnotations;
    using DevExpress.Xpf.Editors;
    using System;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// This is the implementation of the tab to show properties of multiple folders.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The following system callbacks of <see cref="PropertiesTabModelBase"/> can be implemented:
    /// <see cref="PropertiesTabModelBase.HasChanges"/> and <see cref="PropertiesTabModelBase.CheckData"/>.
    /// </para>
    /// </remarks>
    internal class MultiFoldersPropertiesTabModel : MultiPropertiesTabModel
    {
        /// <summary>
        /// The start value for the name.
        /// </summary>
        private string m_InitialFolderName;

        /// <summary>
        /// A value indicating whether this is the first time that we load the content of the tab.
        /// </summary>
        private bool m_firstLoad = true;

        /// <summary>
        /// The initial <see cref="CreateVersionCreate"/> value.
        /// </summary>
        private bool m_initCreateVersionCreate;

        /// <summary>
        /// The initial <see cref="CreateVersionCheckin"/> value.
        /// </summary>
        private bool m_initCreateVersionCheckin;

        /// <summary>
        /// The initial <see cref="AutomaticOCR"/> value.
        /// </summary>
        private bool m_initAutomaticOCR;

        /// <summary>
        /// The folder objects.
        /// </summary>
        private IFolderPropertyObjectModel[] m_Folders;

        /// <summary>
        /// Holds the MultiEditVersion value as loaded, so HasChanges counts only a switch from off
        /// to on as a change.
        /// </summary>
        private bool m_initMultiEditVersion;

        /// <summary>
        /// Holds the MultiEditOCR value as loaded, so HasChanges counts only a switch from off to
        /// on as a change.
        /// </summary>
        private bool m_initMultiEditOCR;

        /// <summary>
        /// Kept beside the folder array because CommitData writes the push-to-children flags on the
        /// group, and ShowExtendedConfig reads its connection.
        /// </summary>
        private FolderGroupPropertiesObjectModel m_folderGroup;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiFoldersPropertiesTabModel"/> class.
        /// </summary>
        /// <param name="parentWindow">TTThe parent window.</param>
        /// <param name="folderGroup">The folders.</param>
        internal MultiFoldersPropertiesTabModel(IParentWindow parentWindow, FolderGroupPropertiesObjectModel folderGroup)
            : base(parentWindow)
        {
            this.m_folderGroup = folderGroup;
            // An empty group gives an empty array, not null, so Count, Sum and All in UpdateData
            // still run; with zero folders HasOneElement is false and the multi-folder branch
            // fills the labels.
            this.m_Folders = folderGroup?.Size > 0 ? folderGroup.Folders.ToArray() : Array.Empty<IFolderPropertyObjectModel>();
            // This line reads HasChildFolder without a null check, so a null folderGroup fails
            // here even though the line above tolerates it.
            ShowTransferToChilds = m_folderGroup.HasChildFolder;
            // Loads the displayed values and the initial snapshot that HasChanges compares
            // against, so it must run after m_Folders is set.
            ReloadData();
        }

        /// <summary>
        /// Gets or sets the name of the folder.
        /// </summary>
        public string FolderName
        {
            get
            {
                return this.GetValue<string>("FolderName");
            }

            set
            {
                if (this.SetValue<string>(value, "FolderName"))
                {
                    RaisePropertiesChanged("HasChanges");
                }
            }
        }

        /// <summary>
        /// Gets or sets the content of the folder.
        /// </summary>
        public string FolderContent
        {
            get
            {
                return this.GetValue<string>("FolderContent");
            }

            set
            {
                this.SetValue<string>(value, "FolderContent");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a version should be created upon checkin of a document. #V124190.
        /// </summary>
        /// <value>
        ///   If <c>true</c>, a version will be created upon checkin.
        /// </value>
        public bool CreateVersionCreate
        {
            get
            {
                return this.GetValue<bool>("CreateVersionCreate");
            }

            set
            {
                if (this.SetValue<bool>(value, "CreateVersionCreate"))
                {
                    RaisePropertiesChanged("HasChanges");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value whether it is checked if a difference is more than 0 KB before a document gets saved. If yes, a version will be created.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is checked; otherwise, <c>false</c>.
        /// </value>
        public bool CreateVersionCheckin
        {
            get
            {
                return this.GetValue<bool>("CreateVersionCheckin");
            }

            set
            {
                if (this.SetValue<bool>(value, "CreateVersionCheckin"))
                {
                    RaisePropertiesChanged("HasChanges");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show and update the version transfer functionality.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the version transfer functionality should be modifyable, otherwise <c>false</c>.
        /// </value>
        public bool MultiEditVersion
        {
            get
            {
                return this.GetValue<bool>("MultiEditVersion");
            }

            set
            {
                if (this.SetValue<bool>(value, "MultiEditVersion"))
                {
                    RaisePropertiesChanged("HasChanges", "TransferToChildsEnabled");
                    // Turning multi-edit off restores both version flags to their loaded values,
                    // so a discarded edit no longer counts in HasChanges or reaches CommitData.
                    if (value == false)
                    {
                        CreateVersionCheckin = m_initCreateVersionCheckin;
                        CreateVersionCreate = m_initCreateVersionCreate;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the version transfer functionality can be changed by the user.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the version transfer functionality can be changed by the user, otherwise <c>false</c>.
        /// </value>
        public bool MultiEditVersionEnabled
        {
            get
            {
                return this.GetValue<bool>("MultiEditVersionEnabled");
            }

            set
            {
                this.SetValue<bool>(value, "MultiEditVersionEnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show and update the OCR transfer functionality.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the OCR transfer functionality should be modifyable, otherwise <c>false</c>.
        /// </value>
        public bool MultiEditOCR
        {
            get
            {
                return this.GetValue<bool>("MultiEditOCR");
            }

            set
            {
                if (this.SetValue<bool>(value, "MultiEditOCR"))
                {
                    RaisePropertiesChanged("HasChanges", "TransferToChildsEnabled");
                    // Turning OCR multi-edit off restores AutomaticOCR to its loaded value, so the
                    // discarded edit is neither reported nor committed.
                    if (value == false)
                    {
                        AutomaticOCR = m_initAutomaticOCR;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the OCR transfer functionality can be changed by the user.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the OCR transfer functionality can be changed by the user, otherwise <c>false</c>.
        /// </value>
        public bool MultiEditOCREnabled
        {
            get
            {
                return this.GetValue<bool>("MultiEditOCREnabled");
            }

            set
            {
                this.SetValue<bool>(value, "MultiEditOCREnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to activate transfering the version and OCR information to child folders.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the version and OCR information is changed; otherwise, <c>false</c>
        /// </value>
        public bool TransferToChilds
        {
            get
            {
                return this.GetValue<bool>("TransferToChilds");
            }

            set
            {
                if (this.SetValue<bool>(value, "TransferToChilds"))
                {
                    RaisePropertiesChanged("HasChanges");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show the transfer child settings.
        /// </summary>
        public bool ShowTransferToChilds
        {
            get
            {
                // A read-only tab never shows the transfer option, whatever value was stored.
                return !this.IsReadOnly && this.GetValue<bool>("ShowTransferToChilds");
            }

            set
            {
                this.SetValue<bool>(value, "ShowTransferToChilds");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the transfer child settings is enabled.
        /// </summary>
        public bool TransferToChildsEnabled
        {
            get
            {
                // Needs an editable setting (either multi-edit flag, or a single folder), a
                // writable tab and at least one child folder. A group with no child folders always
                // gives false.
                return (this.MultiEditVersion || this.MultiEditOCR || this.HasOneElement) && !this.IsReadOnly && (this.m_folderGroup?.HasChildFolder ?? false);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the OCR should happen automaticly.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the OCR should happend automaticly; otherwise, <c>false</c>.
        /// </value>
        public bool AutomaticOCR
        {
            get
            {
                return this.GetValue<bool>("AutomaticOCR");
            }

            set
            {
                if (this.SetValue<bool>(value, "AutomaticOCR"))
                {
                    RaisePropertiesChanged("HasChanges");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the name can be edited or not.
        /// </summary>
        public bool IsNameReadOnly
        {
            get
            {
                return this.GetValue<bool>("IsNameReadOnly");
            }

            set
            {
                this.SetValue<bool>(value, "IsNameReadOnly");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the name should be focused.
        /// </summary>
        public bool FocusFolderName
        {
            get
            {
                // True only until SelectNameOnLoad has run once, so the name is selected on the
                // first load and not on every later load.
                return this.m_firstLoad && this.HasOneElement && !this.IsReadOnly;
            }
        }

        /// <summary>
        /// Selects the text box content if the content changed.
        /// </summary>
        /// <param name="args">The arguments.</param>
        [Command]
        public void SelectNameOnLoad(RoutedEventArgs args)
        {
            // The flag is cleared only when the source is a TextEdit, so another source leaves
            // focusing enabled.
            if (args.Source is TextEdit edit)
            {
                this.m_firstLoad = false;
                edit.SelectAll();
            }
        }

        /// <summary>
        /// Checks whether the selection is valid.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>
        ///   <c>true</c> if we should run the command.
        /// </returns>
        public bool CanSelectNameOnLoad(RoutedEventArgs args)
        {
            // Once the first selection has cleared m_firstLoad, the command is disabled.
            return this.FocusFolderName;
        }

        /// <summary>
        /// Gets a value indicating whether there are changes or not.
        /// </summary>
        internal override bool HasChanges
        {
            get
            {
                bool hasChanges = m_InitialFolderName != FolderName;
                // Turning multi-edit on counts as a change only when it started off. If it started
                // on, only the value comparison below matters.
                hasChanges = hasChanges || (m_initMultiEditVersion == false && MultiEditVersion);
                hasChanges = hasChanges || (m_initMultiEditOCR == false && MultiEditOCR);
                // Any set TransferToChilds counts as a change, since UpdateData always resets it
                // to false.
                hasChanges = hasChanges || m_initAutomaticOCR != AutomaticOCR || m_initCreateVersionCreate != CreateVersionCreate || m_initCreateVersionCheckin != CreateVersionCheckin || TransferToChilds;
                // A single new folder always has changes, so it is committed even when the user
                // edited nothing.
                hasChanges = hasChanges || (HasOneElement && this.m_Folders.First() is FolderPropertiesObjectModel { IsNewFolder: true });
                return hasChanges;
            }
        }

        /// <summary>
        /// Checks and reports whether the tab contains correct data.
        /// </summary>
        /// <returns><c>true</c> if everything is okay, otherwise <c>false</c> and report errors.</returns>
        internal override bool CheckData()
        {
            // The name is checked only for a single folder. With several folders the field holds a
            // read-only summary text.
            return this.HasOneElement == false || UtilityFunctions.ValidFileSystemName(this.FolderName);
        }

        /// <summary>
        /// Gets a value indicating whether the system archive configuration options should be shown.
        /// </summary>
        public bool ShowExtendedConfig
        {
            get
            {
                // False when the group, its connection or its configuration is null.
                if (this.m_folderGroup is { Connection: { Configuration: { } config } })
                {
                    return Helper.HasPermission(config, DMSConnection.EXTENDED_FOLDER_CONFIG);
                }

                return false;
            }
        }

        /// <summary>
        /// Commits the data.
        /// </summary>
        /// <returns><c>true</c> if the tab can be closed, otherwise <c>false</c>.</returns>
        internal override bool CommitData()
        {
            // A read-only tab writes nothing back and still reports that it can close.
            if (IsReadOnly)
            {
                return true;
            }

            // Only a single folder is renamed. With several folders FolderName holds the summary
            // text and must not be written.
            if (HasOneElement)
            {
                this.m_Folders[0].FolderName = FolderName;
            }

            // Several folders are written only when the user enabled multi-edit, so folders with
            // mixed settings keep their own values otherwise.
            if (MultiEditVersion || HasOneElement)
            {
                foreach (IFolderPropertyObjectModel folder in this.m_Folders)
                {
                    folder.CreateVersionCheckin = CreateVersionCheckin;
                    folder.CreateVersionCreate = CreateVersionCreate;
                }
            }

            if (MultiEditOCR || HasOneElement)
            {
                foreach (IFolderPropertyObjectModel folder in this.m_Folders)
                {
                    folder.AutomaticOCR = AutomaticOCR;
                }
            }

            // Push to children happens only for the settings that are in multi-edit.
            // TransferToChilds alone pushes nothing.
            this.m_folderGroup.PushVersionConfigToChilds = TransferToChilds && MultiEditVersion;
            this.m_folderGroup.PushOCRConfigToChilds = TransferToChilds && MultiEditOCR;


            return base.CommitData();
        }

        /// <summary>
        /// Reloads tab data.
        /// </summary>
        internal override void ReloadData()
        {
            // HasChanges is computed, not stored, so the change notice is raised after the
            // snapshot is rebuilt.
            UpdateData();
            RaisePropertiesChanged("HasChanges");
        }

        /// <summary>
        /// Updates the data.
        /// </summary>
        private void UpdateData()
        {
            // First the values that might be changed and must be reverted if something is wrong.
            this.Name = this.CreateTabName();
            // Must be set before the branches below and before CreateTabName results are used,
            // since they all depend on it.
            this.HasOneElement = this.m_Folders.Count() == 1;
            // Reset first so that the reload never carries a pending transfer into the new
            // snapshot.
            this.TransferToChilds = false;

            if (this.HasOneElement)
            {
                IFolderPropertyObjectModel folder = this.m_Folders.First();
                // The name is read-only when the single folder cannot save changes.
                this.ImageName = "empty";
                this.FolderName = folder.FolderName;
                this.GUID = folder.Id;
                this.IsReadOnly = !folder.CanSaveChanges;
                this.IsNameReadOnly = !folder.CanSaveChanges;
            }
            else
            {
                // Example: three plain folders give "3 folders 3 Folders", using the localized tab
                // name.
                this.FolderName = string.Format("{0} folders {1}", this.m_Folders.Length, this.CreateTabName());
                this.IsNameReadOnly = true;
                // With no folders AllOrDefault falls back to false, so an empty tab stays
                // editable.
                this.IsReadOnly = this.m_Folders.AllOrDefault(false, item => !item.CanSaveChanges);
            }

            // Taken after both branches so HasChanges compares against exactly the text shown,
            // including the multi-folder summary.
            this.m_InitialFolderName = this.FolderName;
            this.ItemType = this.m_Folders.AllOrDefault(tr._("0 Folders"), a => a.FolderType);

            // A new folder takes its path from the model, and its content and dates are not filled
            // in here.
            if (this.HasOneElement && this.m_Folders.First() is FolderPropertiesObjectModel { IsNewFolder: true } f)
            {
                this.Path = f.Path;
            }
            else
            {
                this.Path = this.m_Folders.AllOrDefault(tr._("Different"), a => a.FolderInfo.Path);

                string lableFiles = string.Empty;
                string lableFolders = string.Empty;
                // Totals over all folders. Example: 2 and 3 files give "5 Files".
                var nrFiles = this.m_Folders.Sum(a => a.FolderInfo.NumFiles);
                var nrFolders = this.m_Folders.Sum(a => a.FolderInfo.NumFolders);
                if (nrFiles == 0)
                {
                    lableFiles = tr._("no Files");
                }
                else
                {
                    lableFiles = tr.P_("1 File", "{0} Files", nrFiles, nrFiles);
                }

                if (nrFolders == 0)
                {
                    lableFolders = tr._("no Folders");
                }
                else
                {
                    lableFolders = tr.P_("1 Folder", "{0} Folders", nrFolders, nrFolders);
                }

                this.FolderContent = string.Format("{0} and {1}", lableFiles, lableFolders);

                this.Created = this.m_Folders.Any() ? PropertiesTabModelBase.CommonDate(this.m_Folders, a => a.FolderInfo.Created) : string.Empty;
                this.CreatedOnBehalfOf = string.Empty;
                // One shared creator is shown by name. The on-behalf text appears only if at least
                // one folder has a non-blank value, and shows "Different" when the values differ.
                if (this.m_Folders.AllEqual(a => a.FolderInfo.CreatedBy))
                {
                    this.CreatedBy = this.m_Folders.FirstOrDefault()?.FolderInfo.CreatedBy ?? string.Empty;
                    if (this.m_Folders.Any(a => !string.IsNullOrWhiteSpace(a.FolderInfo.CreatedOnBehalfOf)))
                    {
                        this.CreatedOnBehalfOf = tr._("on behalf of {0}", this.m_Folders.AllOrDefault(tr._("Different"), a => a.FolderInfo.CreatedOnBehalfOf ?? string.Empty));
                    }
                }
                else
                {
                    this.CreatedBy = tr._("Different");
                }

                if (this.m_Folders.Any(a => a.FolderInfo.Modified.HasValue))
                {
                    this.HasModificationDate = true;
                    // A folder with no modification date falls back to its creation date, so mixed
                    // groups still compare on one value.
                    this.Modified = PropertiesTabModelBase.CommonDate(this.m_Folders, a => a.FolderInfo.Modified.HasValue ? a.FolderInfo.Modified.Value : a.FolderInfo.Created);
                    this.ModifiedOnBehalfOf = string.Empty;
                    // Folders with no modification date compare on their creator, in line with the
                    // date fallback above.
                    if (this.m_Folders.AllEqual(a => a.FolderInfo.Modified.HasValue ? a.FolderInfo.ModifiedBy : a.FolderInfo.CreatedBy))
                    {
                        // Takes the first folder that has a modification date. The enclosing Any
                        // check guarantees there is one.
                        this.ModifiedBy = this.m_Folders.First(a => a.FolderInfo.Modified.HasValue).FolderInfo.ModifiedBy;
                        if (this.m_Folders.Any(a => !string.IsNullOrWhiteSpace(a.FolderInfo.Modified.HasValue ? a.FolderInfo.ModifiedOnBehalfOf : a.FolderInfo.CreatedOnBehalfOf)))
                        {
                            this.ModifiedOnBehalfOf = tr._("on behalf of {0}", this.m_Folders.AllOrDefault(tr._("Different"), a => (a.FolderInfo.Modified.HasValue ? a.FolderInfo.ModifiedOnBehalfOf : a.FolderInfo.CreatedOnBehalfOf) ?? string.Empty));
                        }
                    }
                    else
                    {
                        this.ModifiedBy = tr._("Different");
                    }
                }
                else
                {
                    this.HasModificationDate = false;
                }
            }

            bool multiedit = true;
            bool multieditOCR = true;
            // The comparison uses FolderInfo values, while the value shown comes from the folder
            // model. A null FolderInfo gives a null that still compares as equal.
            if (this.m_Folders.AllEqual(a => a.FolderInfo?.AutomaticOCR))
            {
                // With zero folders AllOrDefault gives false.
                this.AutomaticOCR = this.m_Folders.AllOrDefault(false, a => a.AutomaticOCR);
            }
            else
            {
                multieditOCR = false;
            }

            // One differing version flag disables version multi-edit for both flags, since the two
            // are edited together.
            if (this.m_Folders.AllEqual(a => a.FolderInfo?.CreateVersionCreate))
            {
                this.CreateVersionCreate = this.m_Folders.AllOrDefault(false, a => a.CreateVersionCreate);
            }
            else
            {
                multiedit = false;
            }

            if (this.m_Folders.AllEqual(a => a.FolderInfo?.CreateVersionCheckin))
            {
                this.CreateVersionCheckin = this.m_Folders.AllOrDefault(false, a => a.CreateVersionCheckin);
            }
            else
            {
                multiedit = false;
            }

            // The snapshot is taken here. Later edits compare against it, and turning multi-edit
            // off reverts to it.
            this.MultiEditVersion = this.m_initMultiEditVersion = multiedit;
            // Enabled only when all folders agree, so mixed values cannot be overwritten by
            // accident.
            this.MultiEditVersionEnabled = this.m_initMultiEditVersion = multiedit;
            this.MultiEditOCR = this.m_initMultiEditOCR = multieditOCR;
            this.MultiEditOCREnabled = this.m_initMultiEditOCR = multieditOCR;
            // Taken after the values are set above. If the folders differ, these hold whatever
            // value the property had before.
            this.m_initAutomaticOCR = this.AutomaticOCR;
            this.m_initCreateVersionCreate = this.CreateVersionCreate;
            this.m_initCreateVersionCheckin = this.CreateVersionCheckin;

            // An empty or null path is shown as root.
            if (string.IsNullOrEmpty(this.Path))
            {
                this.Path = "/";
            }
        }

        /// <summary>
        /// Creates the tab name.
        /// </summary>
        /// <returns>A string with the tab name.</returns>
        private string CreateTabName()
        {
            // An empty array passes All, so zero folders give the plain folder wording.
            if (this.m_Folders.All(a => a is FolderPropertiesObjectModel))
            {
                return tr.P_("1 Folder", "{0} Folders", this.m_Folders.Length);
            }

            if (this.m_Folders.All(a => a is FolderLinkPropertiesObjectModel))
            {
                return tr.P_("1 Folder Group", "{0} Folder Groups", this.m_Folders.Length);
            }

            return tr.P_("1 Folder/Folder Group", "{0} Folders/Folder Groups", this.m_Folders.Length);
        }
    }
}
