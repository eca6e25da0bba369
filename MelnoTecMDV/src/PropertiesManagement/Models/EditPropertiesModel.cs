/*
 * Builds the model behind a properties dialog for items of a document-management connection.
 * Callers use it for selected items, for a new folder under a parent, or for a new PAC. The
 * multi-item path turns each selected item into a properties object model and links it to its
 * parent, source or file. Inside a progress job it loads folder, file, link and version data from
 * the connection, then groups all folder models into one root. The tab builder then picks tabs
 * from the mix of root models. Save and Apply validate every tab, commit it, and save the models.
 * While open, the model may hold a lock on items whose credentials can be edited, and it closes
 * the dialog if that lock or the session is lost. Dispose releases the lock and the handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TorroNix.PropertiesManagement.Models.ObjectModels;
using TorroNix.PropertiesManagement.Models.TabModels;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Message = TorroNix.Message;
using DMSLockType = MelnoTec.DMS.Connection.Types.LockFlags;

namespace TorroNix.PropertiesManagement.Models
{
    /// <summary>
    /// Every bindable property stores its value through the base class's GetValue/SetValue, so
    /// assigning one raises change notification for the view. A public constructor must finish
    /// before the instance is used, because it fills m_PropertiesObjectModels and then runs Init.
    /// Dispose must be called to release the property lock and the connection handlers.
    /// </summary>
    internal class EditPropertiesModel : ViewModelBase, IDisposable
    {
        #region -------------------------- MEMBERS ----------------------------
        #region ------------- Static ----------------
        /// <summary>
        /// Format text with one placeholder that prefixes the exception messages thrown while
        /// object models are built and checked. The constructors and Init append a colon, a line
        /// break and the unwrapped message of the inner exception.
        /// </summary>
        private static string propertyError = MelnoTec.Common.tr._("Die Eigenschaften {0} können nicht dargestellt werden.");
        /// <summary>
        /// Same use as propertyError, but for failures while the tab list is built in Init.
        /// </summary>
        private static string tabError = MelnoTec.Common.tr._("Die verschiedenen Informationen {0} können nicht angezeigt werden.");
        #endregion

        #region ------------- Public ----------------
        /// <summary>
        /// Shared by all instances of the dialog. It is only written and read through SaveState and
        /// RestoreState here, and it stays null until a size has been restored.
        /// </summary>
        internal static Size? LastDialogSize;
        #endregion

        #region ------------- Private ---------------
        /// <summary>
        /// Set by each public constructor from the items or the given connection. Every server call
        /// here goes through it, and the session-lost and item-notification handlers are attached
        /// to it.
        /// </summary>
        private SystemConnection m_Connection;
        /// <summary>
        /// Ids covered by m_PropertyLock. It stays empty when no lock was taken, and lock-change
        /// notifications are matched against it.
        /// </summary>
        private string[] m_LockIDs = Array.Empty<string>();
        /// <summary>
        /// Stays null unless the load step had credential-edit rights for every item and at least
        /// one lockable id. When non-null, BuildTabList leaves the tabs lockable. It is released if
        /// loading fails and in Dispose.
        /// </summary>
        private EntryLock? m_PropertyLock;

        /// <summary>
        /// Set by Close so that the lock-change loop stops after the dialog starts closing.
        /// </summary>
        private bool m_Closing;

        /// <summary>
        /// Becomes true only after Init has built the tabs. Lock notifications that arrive earlier
        /// are ignored.
        /// </summary>
        private bool m_InitCompleted;

        /// <summary>
        /// Root models shown by the dialog. After multi-item loading, every folder-type model in
        /// this list has been merged into one FolderGroupPropertiesObjectModel.
        /// </summary>
        private List<PropertiesObjectModelBase> m_PropertiesObjectModels = new List<PropertiesObjectModelBase>();

        /// <summary>
        /// Owner for messages and progress jobs, and the target of Invoke when work must run on the
        /// UI thread.
        /// </summary>
        private readonly IParentWindow? m_ParentWindow;
        /// <summary>
        /// View that tabs and Save use for navigation. The system-connection constructor passes
        /// null, so navigation requests are then ignored.
        /// </summary>
        private readonly IFileSystemView? m_ParentView;
        #endregion
        #endregion
        /// <summary>
        /// Stores nothing while no size is known, so keys left over from an earlier save stay
        /// untouched. Width and height are truncated to int; for example, 812.7 x 600.2 is stored
        /// as 812 and 600.
        /// </summary>
        public static void SaveState(UIState state)
        {
            if (LastDialogSize != null)
            {
                state.IntParameters["dialogSizeX"] = (int)LastDialogSize.Value.Width;
                state.IntParameters["dialogSizeY"] = (int)LastDialogSize.Value.Height;
            }
        }

        /// <summary>
        /// Restores the size only when both keys are present. A state holding only one of them
        /// leaves LastDialogSize unchanged.
        /// </summary>
        public static void RestoreState(UIState state)
        {
            if (state.IntParameters.ContainsKey("dialogSizeX") && state.IntParameters.ContainsKey("dialogSizeY"))
            {
                LastDialogSize = new Size(state.IntParameters["dialogSizeX"], state.IntParameters["dialogSizeY"]);
            }
        }

        /// <summary>
        /// Unwraps one proxy level and accepts ten item kinds. Search results and version groups
        /// pass this check even though CreatePropertiesObjectModel returns null for them, because
        /// BuildPropertiesObjectModelList handles those two kinds separately.
        /// </summary>
        public static bool ValidPropertiesObject(BaseItem item)
        {
            if (item is ProxyItem)
                item = ((ProxyItem)item).Item;

            return item is FolderItem ||
                   item is FileItem ||
                   item is VersionItem ||
                   item is VersionGroupItem ||
                   item is SearchResultItem ||
                   item is ServerItem ||
                   item is PACItem ||
                   item is VirtualFolderItem ||
                   item is FileLinkItem ||
                   item is FolderLinkItem;
        }
        /// <summary>
        /// Replaced as a whole by BuildTabList. It stays null when the constructor returns before
        /// Init.
        /// </summary>
        public ObservableCollection<PropertiesTabModelBase> Tabs
        {
            get { return this.GetValue<ObservableCollection<PropertiesTabModelBase>>(); }
            set { this.SetValue(value); }
        }

        /// <summary>
        /// Chosen by BuildTabList and moved by Save to the first tab whose data check fails.
        /// </summary>
        public PropertiesTabModelBase SelectedTab
        {
            get { return this.GetValue<PropertiesTabModelBase>(); }
            set { this.SetValue(value); }
        }

        public string Title
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        /// <summary>
        /// Reset to false in the private constructor and set to true by BuildTabList for tabs that
        /// allow editing. CanApply requires it.
        /// </summary>
        public bool ApplyVisible
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        /// <summary>
        /// Set when the selection cannot be shown. The multi-item constructor then skips Init, so
        /// Tabs stays null.
        /// </summary>
        public bool ErrorOccured
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        /// <summary>
        /// Looked up from the view model's service container on each access. It is null when no
        /// such service is registered, which is why callers use null-conditional access.
        /// </summary>
        public IHelperService? HelperService => this.GetService<IHelperService>();

        #region ------------- Constructors ----------------
        /// <summary>
        /// Shared setup for the public constructors. It replaces the field's initial list, so every
        /// instance starts with an empty list of roots.
        /// </summary>
        private EditPropertiesModel(IParentWindow? parentWindow, IFileSystemView? fsView)
        {
            m_ParentView = fsView;
            m_ParentWindow = parentWindow;
            ApplyVisible = false;
            m_PropertiesObjectModels = new List<PropertiesObjectModelBase>();
        }

        /// <summary>
        /// Prepares a dialog for a new folder under parentItem. If parentItem does not produce a
        /// folder-type model, an error is logged and the constructor returns before Init, leaving
        /// Tabs null.
        /// </summary>
        public EditPropertiesModel(IParentWindow? parentWindow, BaseItem parentItem, IFileSystemView? fsView) : this(parentWindow, fsView)
        {
            m_Connection = parentItem.Connection;
            var model = CreatePropertiesObjectModel(parentItem) as IFolderPropertyObjectModel;
            if (model == null)
            {
                Logging.WriteError("Interner Fehler: Falscher Ordner-Model");
                return;
            }

            FolderPropertiesObjectModel folderModel = new FolderPropertiesObjectModel(model, m_Connection);
            // The new folder gets a placeholder name and no id. Save later treats a blank id as
            // the sign of a newly created folder.
            FolderInfo fsInfo = new FolderInfo() {Name = MelnoTec.Common.tr._("< neuer Ordner >")};

            folderModel.FolderInfo = fsInfo;

            // A folder parent passes its field definitions on to the new folder. Each copy takes
            // its array index as Position; for example, parent fields at positions 3 and 7 become
            // positions 0 and 1.
            if (parentItem is FolderItem item)
            {
                fsInfo.Fields = new FolderField[item.DataInfo.Fields.Length];
                for (int i = 0; i < item.DataInfo.Fields.Length; i++)
                {
                    var field = item.DataInfo.Fields[i];
                    FolderField copy = new FolderField
                    {
                        FieldId = field.FieldId,
                        Flags = field.Flags,
                        DefaultValue = field.DefaultValue,
                        Position = i
                    };

                    fsInfo.Fields[i] = copy;
                }

                // Copies the configuration into a new dictionary, so editing the new folder does
                // not change the parent item's data.
                if (item.DataInfo.Configuration != null)
                    fsInfo.Configuration = new Dictionary<string, string>(item.DataInfo.Configuration);

                fsInfo.AutomaticOCR = item.AutomaticOCR;
                fsInfo.CreateVersionCheckin = item.CreateVersionCheckin;
                fsInfo.CreateVersionCreate = item.CreateVersionCreate;

                // Avoids a double slash below the root. Parent path "/" with name "Docs" gives
                // "/Docs", and parent path "/A" with name "B" gives "/A/B".
                if (item.DataInfo.Path == "/")
                {
                    fsInfo.Path = "/" + item.DataInfo.Name;
                }
                else
                {
                    fsInfo.Path = item.DataInfo.Path + "/" + item.DataInfo.Name;
                }
            }
            else
            {
                // A parent that is not a folder gives the new folder no fields and the root path.
                fsInfo.Fields = new FolderField[0];
                fsInfo.Path = "/";
            }

            // Loaded before the model is wrapped, because this path never runs the multi-item load
            // step.
            folderModel.LoadAdditionalData();

            // Wrapping the model as the only root lets BuildTabList take its folder branch, which
            // needs exactly one folder group.
            m_PropertiesObjectModels.Add(new FolderGroupPropertiesObjectModel(new IFolderPropertyObjectModel[] {folderModel}));
            Init();
            // Reset after Init because the folder branch of BuildTabList turns Apply on. A new
            // folder is only written through Save.
            ApplyVisible = false;
        }

        /// <summary>
        /// Prepares a dialog for a new PAC. It passes true to the PAC model, where
        /// CreatePropertiesObjectModel passes false for an existing PAC item. No session-lost
        /// handler is attached on this path.
        /// </summary>
        public EditPropertiesModel(IParentWindow? parentWindow, SystemConnection systemConnection) : this(parentWindow, (IFileSystemView)null)
        {
            m_Connection = systemConnection;
            m_PropertiesObjectModels.Add(new FolderGroupPropertiesObjectModel(new IFolderPropertyObjectModel[] {new PacPropertiesObjectModel(systemConnection, true)}));
            Init();
        }

        /// <summary>
        /// Builds the dialog for the selected items. loadParentWindow owns the progress job and any
        /// selection errors, and parentWindow owns the dialog itself. A build failure is logged and
        /// rethrown with the propertyError prefix, and a rejected selection skips Init.
        /// </summary>
        public EditPropertiesModel(IParentWindow? parentWindow, IParentWindow? loadParentWindow, BaseItem[] baseItems, IFileSystemView? fsView) : this(parentWindow, fsView)
        {
            try
            {
                BuildPropertiesObjectModelList(loadParentWindow, baseItems);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                throw new Exception(propertyError + ":\n" + e.Unwrap().Message);
            }

            if (!ErrorOccured)
                Init();
        }

        #endregion
        #region ------------- Methods ---------------
        /// <summary>
        /// Must run after m_PropertiesObjectModels is filled. Tab-building errors are logged and
        /// rethrown with the tabError prefix, then both lists are checked to be non-empty.
        /// </summary>
        private void Init()
        {
            try
            {
                BuildTabList();
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                throw new Exception(tabError + ":\n" + e.Unwrap().Message);
            }

            if (m_PropertiesObjectModels == null || !m_PropertiesObjectModels.Any())
                throw new Exception(propertyError + ":\nContainer ist null!");

            if (Tabs == null || !Tabs.Any())
                throw new Exception(tabError + ":\nContainer ist null!");

            // Set before the handlers are attached, so lock notifications are only acted on once
            // the tabs exist.
            m_InitCompleted = true;

            foreach (PropertiesTabModelBase propertiesTabModelBase in Tabs)
            {
                // Uses a weak event subscription, so the tabs do not keep this model alive.
                // Dispose removes the subscription explicitly.
                WeakEventManager<PropertiesTabModelBase, GotoEventArgs>.AddHandler(propertiesTabModelBase, "GotoPath",
                    Tab_GotoPath);
            }

            SetTitle();
        }

        /// <summary>
        /// Rejects a null or empty selection, or one whose items come from different connections,
        /// with an error message and ErrorOccured. Otherwise it subscribes to session loss and runs
        /// the build-and-load function as a progress job owned by pwin.
        /// </summary>
        private void BuildPropertiesObjectModelList(IParentWindow? pwin, BaseItem[] items)
        {
            if (items == null || !items.Any() || items.Any(a => a.Connection != items[0].Connection))
            {
                Message.Error(pwin, 0x55, null, null, MelnoTec.Common.tr._("Eigenschaften von Elementen verschiedener Verbindungen können nicht auf einmal angezeigt werden."));
                ErrorOccured = true;
                return;
            }

            m_Connection = items[0].Connection;
            // Attached before the job runs, so a session lost during loading already triggers the
            // close path.
            m_Connection.SessionLost += ConnectionSessionLost;

            // Runs inside the progress job. It returns false only when some items cannot be
            // matched to a model. Exceptions leave the job and reach the constructor, which wraps
            // them.
            var func = new Func<IProgressParentWindow, bool>(pw =>
            {
                // Maps each id to one model, so an item met twice, for example as a selected
                // folder and as the parent of a selected file, shares a single model. Version
                // models are keyed as the file id, a question mark and the version.
                Dictionary<string, PropertiesObjectModelBase> containerList = new Dictionary<string, PropertiesObjectModelBase>();
                // Ids whose models become dialog roots. Other entries, such as parents, link
                // sources and subfiles, only support those roots.
                HashSet<string> loadContainer = new HashSet<string>();
                // Ids to lock when credentials can be edited.
                HashSet<string> credContainer = new HashSet<string>();
                // Combined with AND over the items. Any item without the change-credential right
                // clears it, including items whose checked object is not an ICredentialItem,
                // because the null result falls back to false.
                bool credEdit = true;

                // Version models fetched later by MainId. An entry is added only when exactly one
                // item was selected.
                List<VersionPropertiesObjectModel> selVersionContainer = new List<VersionPropertiesObjectModel>();
                // Versions of files that are not on their last version, and of subfiles. The load
                // step fetches them through the non-selected path and checks them when it builds
                // working versions.
                List<VersionPropertiesObjectModel> notSelVersionContainer = new List<VersionPropertiesObjectModel>();

                List<BaseItem> itemList = new List<BaseItem>(items);

                //erstmal alle versionen raus, wegen padding
                foreach (VersionGroupItem vgroup in itemList.Where(a => a is VersionGroupItem).ToArray())
                {
                    itemList.AddRange(vgroup.GetChildItemsLegacy(ViewMode.ContentViewStructure).Where(a => a is VersionItem)
                        .ToArray());
                    itemList.Remove(vgroup);
                }

                //alle object models erstellen
                foreach (BaseItem baseItem in itemList.ToArray())
                {
                    PropertiesObjectModelBase objectModel = null;
                    if (containerList.ContainsKey(baseItem.Id))
                    {
                        objectModel = containerList[baseItem.Id];
                    }
                    else
                    {
                        objectModel = CreatePropertiesObjectModel(baseItem);
                        if (objectModel != null)
                            containerList.Add(baseItem.Id, objectModel);
                    }

                    if (objectModel == null)
                        continue;

                    //ordner
                    itemList.Remove(baseItem);
                    if (objectModel is FolderPropertiesObjectModel)
                    {
                        FolderPropertiesObjectModel folderModel = (FolderPropertiesObjectModel)objectModel;
                        // For a folder, the right is read from its parent, not from the folder
                        // itself.
                        credEdit &=
                            ((baseItem.Parent as ICredentialItem)?.Credentials?.Contains(Credential.CanChangeCredential) ??
                             false);

                        // The parent model is reused when present and created otherwise. No parent
                        // model is created when the parent id is "/", so top-level folders have no
                        // parent model. A parent that does not yield a folder-type model aborts
                        // the build.
                        if (containerList.ContainsKey(baseItem.Parent.Id))
                        {
                            folderModel.ParentFolderModel = containerList[baseItem.Parent.Id] as FolderPropertiesObjectModel ?? throw new InvalidCastException();
                        }
                        else if (baseItem.Parent.Id != "/")
                        {
                            if (CreatePropertiesObjectModel(baseItem.Parent) is IFolderPropertyObjectModel parent)
                            {
                                folderModel.ParentFolderModel = parent;
                                containerList.Add(baseItem.Parent.Id, parent.PropertiesObjectModel);
                            }
                            else
                            {
                                throw new InvalidOperationException(MelnoTec.Common.tr._("Kein ObjectModel für {0} {1} gefunden!", folderModel.Type, folderModel.Name));
                            }
                        }

                        loadContainer.Add(folderModel.Id);
                        credContainer.Add(folderModel.Id);
                    }
                    else if (objectModel is FolderLinkPropertiesObjectModel linkModel)
                    {
                        FolderLinkItem linkItem = (FolderLinkItem)baseItem;
                        if (linkItem?.SourceId == null)
                            throw new Exception(MelnoTec.Common.tr._("Interner Fehler: Falscher Link."));

                        if (containerList.ContainsKey(linkItem.SourceId))
                        {
                            linkModel.ReferencedFolderModel =  containerList[linkItem.SourceId] as FolderPropertiesObjectModel ?? throw new InvalidCastException();
                        }
                        else
                        {
                            linkModel.ReferencedFolderModel = (FolderPropertiesObjectModel)CreatePropertiesObjectModel(linkItem.Source);
                            containerList.Add(linkItem.SourceId, linkModel.ReferencedFolderModel);
                        }

                        // The source's parent is taken from the connection's current item for the
                        // source id. When that item or its parent is missing, the referenced
                        // folder keeps no parent model.
                        var parentItem = baseItem.Connection.GetItem(linkItem.SourceId)?.Parent;
                        if (parentItem != null)
                        {
                            if (containerList.ContainsKey(parentItem.Id))
                            {
                                linkModel.ReferencedFolderModel.ParentFolderModel = containerList[parentItem.Id] as IFolderPropertyObjectModel ?? throw new InvalidCastException();
                            }
                            else if (parentItem.Id != "/")
                            {
                                if (CreatePropertiesObjectModel(parentItem) is IFolderPropertyObjectModel parent)
                                {
                                    linkModel.ReferencedFolderModel.ParentFolderModel = parent;
                                    containerList.Add(parentItem.Id, parent.PropertiesObjectModel);
                                }
                                else
                                {
                                    throw new InvalidOperationException(MelnoTec.Common.tr._("Kein ObjectModel für {0} {1} gefunden!", linkModel.Type, linkModel.Name));
                                }
                            }
                        }

                        // Source and link are locked separately, each only when its own parent
                        // grants the right. credEdit is not changed for links.
                        if (((linkItem.Source.Parent as ICredentialItem)?.Credentials?.Contains(Credential.CanChangeCredential) ?? false))
                            credContainer.Add(linkModel.ReferencedFolderModel.Id);
                        if (((linkItem.Parent as ICredentialItem)?.Credentials?.Contains(Credential.CanChangeCredential) ?? false))
                            credContainer.Add(linkModel.Id);

                        loadContainer.Add(linkItem.Id);
                    }
                    //file
                    else if (objectModel is FilePropertiesObjectModel)
                    {
                        FilePropertiesObjectModel fileModel = (FilePropertiesObjectModel)objectModel;
                        if (containerList.ContainsKey(baseItem.Parent.Id))
                        {
                            fileModel.ParentFolder = containerList[baseItem.Parent.Id] as IFolderPropertyObjectModel ?? throw new InvalidCastException();
                        }
                        else
                        {
                            if (CreatePropertiesObjectModel(baseItem.Parent) is IFolderPropertyObjectModel parent)
                            {
                                fileModel.ParentFolder = parent;
                                containerList.Add(baseItem.Parent.Id, parent.PropertiesObjectModel);
                            }
                            else
                            {
                                throw new InvalidOperationException(MelnoTec.Common.tr._("Kein ObjectModel für {0} {1} gefunden!", fileModel.Type, fileModel.Name));
                            }
                        }

                        ICredentialItem? cBI = baseItem as ICredentialItem;
                        credEdit &= cBI?.Credentials?.Contains(Credential.CanChangeCredential) ?? false;

                        loadContainer.Add(fileModel.Id);
                        credContainer.Add(fileModel.Id);
                    }
                    else if (objectModel is FileLinkPropertiesObjectModel aModel)
                    {
                        FileLinkItem aItem = (FileLinkItem)baseItem;
                        if (aItem?.SourceId == null)
                            throw new Exception(MelnoTec.Common.tr._("Interner Fehler: Falscher Link."));

                        if (containerList.ContainsKey(aItem.SourceId))
                        {
                            aModel.ReferencedFileModel = containerList[aItem.SourceId] as FilePropertiesObjectModel ?? throw new InvalidCastException();
                        }
                        else
                        {
                            aModel.ReferencedFileModel = CreatePropertiesObjectModel(aItem.Source) as FilePropertiesObjectModel;
                            containerList.Add(aItem.SourceId, aModel.ReferencedFileModel);
                            if (containerList.ContainsKey(aItem.Source.Parent.Id))
                            {
                                aModel.ReferencedFileModel.ParentFolder = containerList[aItem.Source.Parent.Id] as IFolderPropertyObjectModel ?? throw new InvalidCastException();
                            }
                            else
                            {
                                if (CreatePropertiesObjectModel(aItem.Source.Parent) is IFolderPropertyObjectModel parent)
                                {
                                    aModel.ReferencedFileModel.ParentFolder = parent;
                                    containerList.Add(aItem.Source.Parent.Id, parent.PropertiesObjectModel);
                                }
                                else
                                {
                                    throw new InvalidOperationException(MelnoTec.Common.tr._("Kein ObjectModel für {0} {1} gefunden!", aModel.Type, aModel.Name));
                                }
                            }
                        }
                        if ((aItem.Source.Credentials?.Contains(Credential.CanChangeCredential) ?? false))
                            credContainer.Add(aModel.ReferencedFileModel.Id);
                        if (((aItem.Parent as ICredentialItem)?.Credentials?.Contains(Credential.CanChangeCredential) ?? false))
                            credContainer.Add(aModel.Id);

                        loadContainer.Add(aItem.Id);
                    }
                    else if (objectModel is InvalidLinkPropertiesObjectModel)
                    {
                        loadContainer.Add(baseItem.Id);
                    }
                    //version of file
                    else if (objectModel is VersionPropertiesObjectModel)
                    {
                        VersionPropertiesObjectModel model = (VersionPropertiesObjectModel)objectModel;
                        // Checks the original selection, not the expanded list. A single selected
                        // version group therefore marks every version it expands to as selected.
                        if (items.Length == 1) //nur eins ausgewählt
                            selVersionContainer.Add(model);

                        // A version's parent is its file and its grandparent is the file's folder.
                        // Both are created when missing, and the version and file models are
                        // linked both ways. The lock is taken on the file id, not the version id.
                        if (containerList.ContainsKey(baseItem.Parent.Id))
                        {
                            model.ReferencedFileModel = containerList[model.SystemItem.Parent.Id] as FilePropertiesObjectModel ?? throw new InvalidCastException();
                        }
                        else
                        {
                            var fileModel = (FilePropertiesObjectModel)CreatePropertiesObjectModel(baseItem.Parent);
                            model.ReferencedFileModel = fileModel;
                            containerList.Add(baseItem.Parent.Id, fileModel);

                            if (containerList.ContainsKey(baseItem.Parent.Parent.Id))
                            {
                                fileModel.ParentFolder = containerList[baseItem.Parent.Parent.Id] as IFolderPropertyObjectModel ?? throw new InvalidCastException();
                            }
                            else
                            {
                                if (CreatePropertiesObjectModel(baseItem.Parent.Parent) is IFolderPropertyObjectModel parent)
                                {
                                    fileModel.ParentFolder = parent;
                                    containerList.Add(baseItem.Parent.Parent.Id, parent.PropertiesObjectModel);
                                }
                                else
                                {
                                    throw new InvalidOperationException(MelnoTec.Common.tr._("Kein ObjectModel für {0} {1} gefunden!", model.Type, model.Name));
                                }
                            }
                        }

                        model.ReferencedFileModel.LinkedVersionModel = model;

                        ICredentialItem? cBI = baseItem.Parent as ICredentialItem;
                        credEdit &= cBI?.Credentials?.Contains(Credential.CanChangeCredential) ?? false;

                        loadContainer.Add(model.Id);
                        credContainer.Add(model.ReferencedFileModel.Id);
                    }
                    //server
                    else if (objectModel is ServerPropertiesObjectModel)
                    {
                        // A user without the general security permission leaves credEdit
                        // unchanged. One who has it also needs the server-wide permission, or
                        // credEdit is cleared.
                        if (Helper.HasPermission(baseItem.Connection.Configuration, "security.manage"))
                            credEdit &= Helper.HasPermission(baseItem.Connection.Configuration, "security.manage_all.server");
                        loadContainer.Add(objectModel.Id);
                        credContainer.Add(objectModel.Id);
                    }
                    //pac
                    else if (objectModel is PacPropertiesObjectModel)
                    {
                        credEdit &= (baseItem as PACItem)?.Credentials?.Contains(Credential.CanChangeCredential) ?? false;
                        credContainer.Add(objectModel.Id);
                        loadContainer.Add(objectModel.Id);
                    }
                    //virtuelle
                    else if (objectModel is VirtualItemPropertiesObjectModel)
                    {
                        loadContainer.Add(objectModel.Id);
                    }
                }

                // Search results are handled after the main loop, so models for files and folders
                // selected directly are found in containerList and reused.
                foreach (var searchRes in itemList.Where(a => a is SearchResultItem).ToArray())
                {
                    itemList.Remove(searchRes);

                    //container für aktuell suchergebnis
                    FilePropertiesObjectModel fileModel = null;
                    VersionPropertiesObjectModel versionModel = null;

                    //versuchen das fileObject zu holen
                    if (containerList.ContainsKey(((SearchResultItem)searchRes).FileInfo.Id))
                    {
                        fileModel = containerList[((SearchResultItem)searchRes).FileInfo.Id] as FilePropertiesObjectModel ?? throw new InvalidCastException();
                    }
                    else
                    {
                        // Built from the search result's file id rather than from an item. Its
                        // data comes in later through GetFiles.
                        fileModel = new FilePropertiesObjectModel(((SearchResultItem)searchRes).FileInfo.Id, searchRes.Connection);
                        containerList.Add(fileModel.Id, fileModel);
                        if (containerList.ContainsKey(((SearchResultItem)searchRes).ParentId))
                        {
                            fileModel.ParentFolder = containerList[((SearchResultItem)searchRes).ParentId] as IFolderPropertyObjectModel ?? throw new InvalidCastException();
                        }
                        else
                        {
                            if (CreatePropertiesObjectModel(searchRes.Parent) is IFolderPropertyObjectModel parent)
                            {
                                fileModel.ParentFolder = parent;
                                // Stored under the parent model's own id, which the next search
                                // result's ParentId lookup relies on.
                                containerList.Add(parent.Id, parent.PropertiesObjectModel);
                            }
                            else
                            {
                                throw new InvalidOperationException(MelnoTec.Common.tr._("Kein ObjectModel für {0} {1} gefunden!", fileModel.Type, fileModel.Name));
                            }
                        }
                    }

                    //version von einer suche
                    if (((SearchResultItem)searchRes).IsVersion)
                    {
                        // Builds the same key form used for version models. For example, file id
                        // "F1" with version "3" gives "F1?3", so a second hit on that version
                        // reuses the model.
                        string id = ((SearchResultItem)searchRes).VersionInfo.Id + "?" +
                                    ((SearchResultItem)searchRes).VersionInfo.Version;

                        //file schon da?
                        if (containerList.ContainsKey(id))
                        {
                            versionModel = containerList[id] as VersionPropertiesObjectModel ?? throw new InvalidCastException();
                        }
                        else
                        {
                            versionModel = new VersionPropertiesObjectModel(id, searchRes.Connection);
                            containerList.Add(id, versionModel);
                        }

                        //fileOpject <-> versionOpject verknüpfen
                        versionModel.ReferencedFileModel = fileModel;
                        fileModel.LinkedVersionModel = versionModel;

                        loadContainer.Add(id);
                        // As with selected version items, the version is fetched through the
                        // selected path only when exactly one item was selected.
                        if (items.Length == 1)
                            selVersionContainer.Add(versionModel);
                        //verknüpfung fertig
                    }
                    else
                        loadContainer.Add(fileModel.Id);

                    // The lock always targets the file, whether the hit was the file or one of its
                    // versions.
                    credContainer.Add(fileModel.Id);

                    ICredentialItem? cBI = searchRes as ICredentialItem;
                    credEdit &= cBI?.Credentials?.Contains(Credential.CanChangeCredential) ?? false;
                }

                // Items left over are kinds with no model. The job stops here with an error and
                // loads no data.
                if (itemList.Count > 0)
                {
                    Message.Error(pwin, 0x55, null, null, MelnoTec.Common.tr._("Eigenschaften konnten keinem Element zugewiesen werden."));
                    ErrorOccured = true;
                    return false;
                }

                #region ---------- Load Data From Server ----------
                // Wrapped so that any failure while loading releases a lock taken at its start
                // before the exception is rethrown.
                Action load = () =>
                {
                    try
                    {
                        //lock objectModel if user canChange Cred
                        if (credEdit && credContainer.Count > 0)
                            m_PropertyLock = m_Connection.AcquireLock(credContainer.ToArray(), true, false);

                        // Lock notifications are only followed when a lock is actually held. The
                        // ids list records exactly what the lock covers.
                        if (m_PropertyLock != null)
                        {
                            m_LockIDs = credContainer.ToArray();
                            m_Connection.ItemNotifications += ConnectionItemNotifications;
                        }
                        else
                            m_LockIDs = new string[] { };

                        //*************************
                        #region ------------ load File Data ------------
                        //alle links
                        var links = containerList.Where(a => a.Value is FileLinkPropertiesObjectModel || a.Value is FolderLinkPropertiesObjectModel);
                        // Fetches all link entries in one call. Every link id must come back,
                        // otherwise loading fails with a link-not-found error.
                        if (links != null && links.Any())
                        {
                            //get fileInfo of link
                            var result = m_Connection.GetEntries(links.Select(a => a.Key).ToArray()).ToDictionary(a => a.Id);
                            foreach (var link in links)
                            {
                                if (!result.ContainsKey(link.Key))
                                    throw new Exception(MelnoTec.Common.tr._("Link nicht gefunden"));

                                if (link.Value is FileLinkPropertiesObjectModel)
                                    ((FileLinkPropertiesObjectModel)link.Value).FSInfo = result[link.Key];
                                else if (link.Value is FolderLinkPropertiesObjectModel)
                                    ((FolderLinkPropertiesObjectModel)link.Value).FSInfo = result[link.Key];
                            }
                        }
                        #endregion

                        //*************************
                        #region ------------ load FolderInfo ------------
                        var folders = containerList.Where(a => a.Value is FolderPropertiesObjectModel).ToDictionary(a => a.Key, a => a.Value as FolderPropertiesObjectModel);
                        // Covers every folder model in containerList, including parents and link
                        // targets. Returned folders without a model are ignored, and any model
                        // left without FolderInfo afterwards fails the load.
                        if (folders != null && folders.Any())
                        {
                            //get fileInfo of link
                            var result = m_Connection.GetFolders(folders.Select(a => a.Key).ToArray());
                            foreach (var folder in result)
                            {
                                if (folders.ContainsKey(folder.Id))
                                {
                                    if (folders[folder.Id] == null)
                                        throw new Exception(MelnoTec.Common.tr._("Ordner nicht gefunden"));
                                    else
                                        folders[folder.Id].FolderInfo = folder;
                                }
                            }

                            if (folders.Values.Any(a => a.FolderInfo == null))
                                throw new Exception(MelnoTec.Common.tr._("Ordner nicht gefunden"));
                        }
                        #endregion

                        //*************************
                        #region ------------ load FileInfo ------------
                        var files = containerList.Where(a => a.Value is FilePropertiesObjectModel).ToDictionary(a => a.Key, a => a.Value as FilePropertiesObjectModel);
                        // Covers every file model, including parents of versions, link targets and
                        // search hits. Each returned info is stored in its model before the
                        // version models are linked.
                        if (files != null && files.Any())
                        {
                            //get fileInfo of file
                            var result = m_Connection.GetFiles(files.Keys.ToArray());

                            foreach (FileDataInfo fileInfo in result)
                            {
                                if (files.ContainsKey(fileInfo.Id))
                                {
                                    FilePropertiesObjectModel fileModel = files[fileInfo.Id];
                                    if (fileModel == null)
                                        throw new Exception(MelnoTec.Common.tr._("Interner Fehler: Datei nicht gefunden."));
                                    fileModel.FileInfo = fileInfo;

                                    // version means the file has a maximum version.
                                    // selectedVersion means the only selected item is the file
                                    // itself: a file, a file link, or a non-version search hit.
                                    bool version = !string.IsNullOrWhiteSpace(fileInfo.MaxVersion);
                                    bool selectedVersion = (items.Length == 1 && (items[0] is FileItem || items[0] is FileLinkItem || (items[0] as SearchResultItem)?.IsVersion == false));

                                    // Chooses the version the file currently stands on. A file on
                                    // its last version with MaxVersion "2" gets key "F1?2";
                                    // otherwise the key uses the three-part string of
                                    // CKVersion.Zero, the working version.
                                    string id = fileInfo.Id + "?" +
                                        (fileInfo.OnLastVersion ? fileInfo.MaxVersion : CKVersion.Zero.ToString(3));

                                    //wenn die version schon als suchergebnis kommt, nehmen wir das model noch fix mir
                                    if (containerList.ContainsKey(id) && containerList[id] is VersionPropertiesObjectModel)
                                    {
                                        VersionPropertiesObjectModel vModel = containerList[id] as VersionPropertiesObjectModel;
                                        vModel.ReferencedFileModel = fileModel;
                                        fileModel.LinkedVersionModel = vModel;
                                    }
                                    //dazu erstellen falls die version irgendwo per baum ausgewaehlt wurde
                                    else if ((selectedVersion && !Helper.GetMaxVersion(fileInfo).IsZero) || version)
                                    {
                                        VersionPropertiesObjectModel versionModel = new VersionPropertiesObjectModel(id, fileModel.Connection);
                                        versionModel.ReferencedFileModel = fileModel;
                                        fileModel.LinkedVersionModel = versionModel;

                                        containerList.Add(id, versionModel);

                                        if (selectedVersion)
                                            selVersionContainer.Add(versionModel);
                                    }

                                    // A file with versions that is not on its last version puts
                                    // its linked version model on the non-selected list, where the
                                    // working-version step below checks it.
                                    if (version && !fileInfo.OnLastVersion)
                                        notSelVersionContainer.Add(fileModel.LinkedVersionModel);
                                }
                            }

                            // Every file model must have data by now, including those that came
                            // only from search results.
                            if (files.Values.Any(a => a.FileInfo == null))
                                throw new Exception(MelnoTec.Common.tr._("Interner Fehler: Datei-Informationen nicht gefunden."));

                            // Collects the subfiles of grouped files. A subfile that is also a
                            // loaded file reuses that model; otherwise a model is built from the
                            // connection's item and its local data info, and it goes into
                            // containerList but never becomes a root.
                            var subFileContainer = new Dictionary<string, FilePropertiesObjectModel>();
                            var subFilesIds = new List<string>();
                            foreach (FilePropertiesObjectModel subFile in files.Values)
                            {
                                if (subFile.FileInfo?.GroupData != null)
                                    subFilesIds.AddRange(subFile.FileInfo.GroupData.Select(a => a.SubfileId));
                            }

                            foreach (string id in subFilesIds)
                            {
                                if (!subFileContainer.ContainsKey(id))
                                {
                                    if (files.ContainsKey(id))
                                    {
                                        subFileContainer.Add(id, files[id]);
                                    }
                                    else
                                    {
                                        var subFileModel = CreatePropertiesObjectModel(m_Connection.GetItem(id)) as FilePropertiesObjectModel;
                                        if (subFileModel != null)
                                        {
                                            subFileModel.FileInfo = (subFileModel.SystemItem as FileItem)?.DataInfo;
                                            subFileContainer.Add(id, subFileModel);
                                            containerList.Add(id, subFileModel);
                                            if (!string.IsNullOrWhiteSpace(subFileModel.FileInfo?.MaxVersion))
                                            {
                                                // A subfile with a maximum version gets a version
                                                // model keyed by that version, reused if one already
                                                // exists. The model is added to the non-selected
                                                // list so that version info is fetched for it.
                                                string versionId = subFileModel.Id + "?" + subFileModel.FileInfo.MaxVersion;
                                                if (containerList.ContainsKey(versionId))
                                                {
                                                    subFileModel.LinkedVersionModel = containerList[versionId] as VersionPropertiesObjectModel;
                                                    subFileModel.LinkedVersionModel.ReferencedFileModel = subFileModel;
                                                }
                                                else
                                                {
                                                    VersionPropertiesObjectModel versionModel = new VersionPropertiesObjectModel(versionId,subFileModel.Connection);
                                                    versionModel.ReferencedFileModel = subFileModel;
                                                    subFileModel.LinkedVersionModel = versionModel;
                                                    containerList.Add(versionId, versionModel);
                                                }
                                                notSelVersionContainer.Add(subFileModel.LinkedVersionModel);
                                            }
                                        }
                                    }
                                }
                            }

                            // Each file gets only the subfiles named in its own group data,
                            // matched by subfile id.
                            foreach (FilePropertiesObjectModel model in files.Values)
                            {
                                if (model.FileInfo?.GroupData != null)
                                    model.AttachedFiles = subFileContainer.Where(a =>
                                            model.FileInfo.GroupData.Any(c => c.SubfileId == a.Key)).Select(a => a.Value)
                                        .ToList();
                            }
                        }
                        #endregion

                        //*************************
                        //**************VERSIONS**************
                        var versions = containerList.Where(a => a.Value is VersionPropertiesObjectModel).Select(a => a.Value as VersionPropertiesObjectModel);

                        if (versions != null && versions.Any())
                        {
                            //get versionInfo
                            //(ids - ids von allen selectedn versionen)
                            List<VersionInfo> versionInfos = new List<VersionInfo>();

                            //fileInfos holen
                            if (selVersionContainer.Count > 0)
                            {
                                // Selected versions are fetched by their main id with a single
                                // GetVersions call.
                                versionInfos.AddRange(m_Connection.GetVersions(
                                    selVersionContainer.Select(a => a.MainId).ToArray(), true));
                            }

                            //allwo the version of the current file
                            foreach (VersionPropertiesObjectModel model in selVersionContainer.Union(notSelVersionContainer))
                            {
                                //dann version aus fileInfo erstellen
                                if (model.ReferencedFileModel.FileInfo?.OnLastVersion == false &&
                                    items.Any(a => a.Id.Equals(model.ReferencedFileModel.Id) ||
                                                   a.Id.Equals(model.Id)))
                                {
                                    VersionInfo vInfo = new VersionInfo();
                                    vInfo.FieldData = new FieldData[] { };
                                    vInfo.Id = model.ReferencedFileModel.FileInfo.Id;
                                    vInfo.Version = CKVersion.Zero.ToString(3);
                                    vInfo.Hash = model.ReferencedFileModel.FileInfo.Hash;
                                    vInfo.Size = model.ReferencedFileModel.FileInfo.Size;
                                    if (model.ReferencedFileModel.FileInfo.Modified != null)
                                    {
                                        vInfo.Created = model.ReferencedFileModel.FileInfo.Modified.Value;
                                        vInfo.CreatedBy = model.ReferencedFileModel.FileInfo.ModifiedBy;
                                    }
                                    else
                                    {
                                        vInfo.Created = model.ReferencedFileModel.FileInfo.Created;
                                        vInfo.CreatedBy = model.ReferencedFileModel.FileInfo.CreatedBy;
                                    }

                                    versionInfos.Add(vInfo);
                                }
                            }

                            var ncVersionList = versions.Where(a => !selVersionContainer.Contains(a));
                            // Fetches the remaining versions by full id, with the key's question
                            // mark turned into an at sign; for example, "F1?2" becomes "F1@2".
                            var ncVersionInfos = ncVersionList != null && ncVersionList.Any() ? m_Connection.GetVersions(ncVersionList.Select(a => a.Id.Replace('?', '@')).ToArray(), true).ToList() : new List<VersionInfo>();

                            versionInfos.AddRange(ncVersionInfos);
                            // Each info goes to every version model whose main id matches. One
                            // info can therefore fill several models, and a later info for the
                            // same version replaces an earlier one.
                            foreach (VersionInfo info in versionInfos)
                            {
                                //infos entpakcen
                                foreach (VersionPropertiesObjectModel model in versions.Where(a => info.Id.Equals(a.MainId)))
                                {
                                    //version in objekt schreiben
                                    model.AddOrReplaceVersionInfo(info);
                                }
                            }

                            //sync sachen zu datei
                            foreach (KeyValuePair<string, FilePropertiesObjectModel> pair in files)
                            {
                                pair.Value.Version?.SyncToFileVersion();
                            }

                            // Every version model must end up with a selected version, or loading
                            // fails.
                            if (versions.Any(a => a.SelectedVersion == null))
                                throw new Exception(MelnoTec.Common.tr._("Version nicht gefunden"));
                            //**************ENDE VERSIONS**************
                        }

                        //lade alle daten (und ordne ordnern container zu)
                        foreach (var objectModel in containerList.Values)
                        {
                            //ordner können erst nachdem jeder hat sein parent geladen
                            if (objectModel is IFolderPropertyObjectModel)
                            {
                                objectModel.LoadAdditionalData();
                            }
                        }

                        foreach (var objectModel in containerList.Values)
                        {
                            if (!(objectModel is IFolderPropertyObjectModel))
                                objectModel.LoadAdditionalData();
                        }
                    }
                    catch
                    {
                        // The lock is released before the original exception is rethrown. A
                        // failure during that release is only logged, so it does not hide the
                        // first error.
                        try
                        {
                            m_PropertyLock?.Dispose();
                        }
                        catch (Exception e)
                        {
                            Logging.WriteException(e);
                        }

                        throw;
                    }
                };

                load();
                #endregion

                // Keeps only the ids chosen as roots. Parents, link sources and subfiles stay
                // reachable only through the roots' references.
                m_PropertiesObjectModels = containerList.Where(a => loadContainer.Contains(a.Key)).Select(a => a.Value)
                    .ToList();

                // Every folder-type root is merged into one group, so BuildTabList and SetTitle
                // find folders in a single FolderGroupPropertiesObjectModel.
                var folderObjectModels = m_PropertiesObjectModels.Where(a => a is IFolderPropertyObjectModel);
                if (folderObjectModels != null && folderObjectModels.Any())
                {
                    FolderGroupPropertiesObjectModel folderGroup =
                        new FolderGroupPropertiesObjectModel(folderObjectModels
                            .Select(a => a as IFolderPropertyObjectModel).ToArray());
                    m_PropertiesObjectModels.RemoveAll(a => folderObjectModels.Contains(a));
                    m_PropertiesObjectModels.Add(folderGroup);
                }

                return true;
            });

            // The job's result is not used here. A rejected selection shows up through
            // ErrorOccured, and errors arrive as exceptions.
            ProgressWrapper.RunJob(pwin, MelnoTec.Common.tr._("Eigenschaften werden geholt..."), func);
        }

        /// <summary>
        /// Maps one item to a new model, with no lookup in containerList. Returns null for a null
        /// item and for kinds it does not know, including search results and version groups, and
        /// unwraps one proxy level first.
        /// </summary>
        private PropertiesObjectModelBase CreatePropertiesObjectModel(BaseItem item)
        {
            if (item == null)
                return null;

            if (item is ProxyItem)
                item = ((ProxyItem)item).Item;

            if (item is FolderItem)
            {
                return new FolderPropertiesObjectModel((FolderItem)item);
            }

            // A link whose source is gone gets an invalid-link model instead of a link model.
            if (item is FolderLinkItem)
            {
                if ((item as FolderLinkItem).Source != null)
                    return new FolderLinkPropertiesObjectModel((FolderLinkItem)item);
                else
                    return new InvalidLinkPropertiesObjectModel(item);
            }

            if (item is FileItem)
            {
                return new FilePropertiesObjectModel((FileItem)item);
            }

            if (item is FileLinkItem)
            {
                if ((item as FileLinkItem).Source != null)
                    return new FileLinkPropertiesObjectModel((FileLinkItem)item);
                else
                    return new InvalidLinkPropertiesObjectModel(item);
            }

            if (item is VersionItem)
            {
                return new VersionPropertiesObjectModel((VersionItem)item);
            }

            if (item is ServerItem)
            {
                return new ServerPropertiesObjectModel((ServerItem)item);
            }

            if (item is PACItem)
            {
                return new PacPropertiesObjectModel((PACItem)item, false);
            }

            if (item is VirtualFolderItem)
            {
                return new VirtualItemPropertiesObjectModel((VirtualFolderItem)item);
            }

            return null;
        }

        /// <summary>
        /// Chooses the tabs from the root models, in this order: folder-group tabs, then file tabs,
        /// then the credentials tab, then a generic fallback. It also sets ApplyVisible, the lock
        /// mode of the tabs, and the tab selected at first.
        /// </summary>
        private void BuildTabList()
        {
            if (m_PropertiesObjectModels == null || !m_PropertiesObjectModels.Any())
                throw new InvalidOperationException("Properties not loaded");

            //für das tab welches direkl geoeffnet wird (nur bei einem ausgewählten file)
            PropertiesTabModelBase selectTab = null;

            //alle tabs für für das eigenschaftsfenster
            ObservableCollection<PropertiesTabModelBase> tabs = new ObservableCollection<PropertiesTabModelBase>();

            //versionen 
            bool supressVersion = m_PropertiesObjectModels.Any(m => m is IFileSystemPropertyObjectModel model && model.Version?.IsWorkingVersionSelected == true &&
                                                                    m_PropertiesObjectModels.Any(a =>
                                                                        a != m && a is IFileSystemPropertyObjectModel && (a as IFileSystemPropertyObjectModel).Version?.IsWorkingVersionSelected == false && (a as IFileSystemPropertyObjectModel).File == model.File));


            FolderGroupPropertiesObjectModel folderModel =
                m_PropertiesObjectModels.OfType<FolderGroupPropertiesObjectModel>().FirstOrDefault();

            // Used only when the folder group is the sole root and holds at least one model.
            // Server and PAC groups are checked before the plain-folder case.
            if (folderModel != null && m_PropertiesObjectModels.Count == 1 && folderModel.Size > 0)
            {
                //multi folder tab hier, normal für ordner tab und meta tab
                if (folderModel.Folders.OfType<ServerPropertiesObjectModel>().Count() == 0 &&
                    folderModel.Folders.OfType<PacPropertiesObjectModel>().Count() == 0)
                {
                    tabs.Insert(tabs.Count,
                        new MultiFoldersPropertiesTabModel(m_ParentWindow, folderModel));

                    ApplyVisible = true;

                    //meta tags
                    if (folderModel.Folders.Any())
                    {
                        tabs.Insert(tabs.Count,
                            new MetaFieldsTabModel(m_ParentWindow, folderModel));
                        ApplyVisible = true;
                    }
                }
                else if (folderModel.Folders.OfType<ServerPropertiesObjectModel>().Count() == 1)
                {
                    var server = folderModel.Folders.OfType<ServerPropertiesObjectModel>().First();
                    tabs.Insert(tabs.Count, new ServerPropertiesTabModel(m_ParentWindow, server));

                    if (server.FolderInfo?.Fields?.Any() == true)
                    {
                        var metaTags = new MetaFieldsTabModel(m_ParentWindow, folderModel);
                        metaTags.IsReadOnly = !server.CanChangeMetadata;
                        tabs.Insert(tabs.Count, metaTags);
                    }
                }
                else if (folderModel.Folders.OfType<PacPropertiesObjectModel>().Count() == 1)
                {
                    var pac = folderModel.Folders.OfType<PacPropertiesObjectModel>().First();
                    tabs.Insert(tabs.Count, new PacPropertiesTabModel(m_ParentWindow, pac));
                    tabs.Insert(tabs.Count, new PacConfigurationTabModel(m_ParentWindow, pac));
                    tabs.Insert(tabs.Count, new MetaFieldsTabModel(m_ParentWindow, folderModel));

                    // Apply is offered only for an existing PAC that may be saved.
                    ApplyVisible = !pac.IsNew && (pac.CanSave || pac.CanSaveChanges);
                }
            }
            else if (m_PropertiesObjectModels.All(a => a is IFileSystemPropertyObjectModel fsModel && fsModel.File.Credentials.Contains(Credential.CanReadProperties)) && !supressVersion)
            {
                IFileSystemPropertyObjectModel[] fileObjects =
                    m_PropertiesObjectModels.OfType<IFileSystemPropertyObjectModel>().ToArray();

                //nur von einer datei anzeigen
                if (Helper.AllEqual(fileObjects, a => a.File))
                {
                    //md card tab
                    tabs.Insert(tabs.Count,
                        new MultiFilesPropertiesTabModel(m_ParentWindow, new IFileSystemPropertyObjectModel[]
                            {fileObjects.First().File}));
                }
                else
                    tabs.Insert(tabs.Count, new MultiFilesPropertiesTabModel(m_ParentWindow, fileObjects));

                ApplyVisible = true;

                var version = fileObjects.OfType<VersionPropertiesObjectModel>();

                var fileModel = version?.FirstOrDefault()?.ReferencedFileModel;

                //datei metatags
                if (fileObjects.All(a => a.FileInfo?.Archived == null) &&
                    fileObjects.All(a => a.ParentFolder == fileObjects.First().ParentFolder) &&
                    (version == null || !version.Any() || (fileObjects.All(a => a.File == fileModel) && !fileModel.LinkedVersionModel.IsWorkingVersionSelected)))
                {
                    FileMetadataPropertiesTabModel metaTab = new FileMetadataPropertiesTabModel(m_ParentWindow, fileObjects);
                    if (metaTab.MetadataList != null && metaTab.MetadataList.Any())
                    {
                        tabs.Insert(tabs.Count, metaTab);
                        selectTab = metaTab;
                    }
                }

                //man konnte hier 2 auswählen, hier sicher ein und das andere nut version
                if ((fileObjects.Count() == 1 && fileObjects.First().Version != null) ||
                    (version != null && version.Any() && fileObjects.All(a => a.Version?.HasWorkingVersion == false)))
                {
                    VersionPropertiesTabModel verTab = new VersionPropertiesTabModel(m_ParentWindow, fileObjects);
                    tabs.Insert(tabs.Count, verTab);

                    //wenn es eine version gibt, soll der tab beim oefnen sichtbar sein
                    if (fileObjects.OfType<VersionPropertiesObjectModel>().Any())
                        selectTab = verTab;
                }
            }

            //cred edit tab

            var credItems = m_PropertiesObjectModels.OfType<ICredentialPropertiesObjectModel>();
            var virtList = m_PropertiesObjectModels.OfType<VirtualItemPropertiesObjectModel>();

            // Folder models live inside the group, so they are added to the candidates for
            // credential editing.
            if (folderModel != null)
                credItems = credItems.Union(folderModel.Folders.OfType<ICredentialPropertiesObjectModel>());

            var credItemsProp = credItems.Where(a => a.CanChangeCredentials)?.ToArray();

            if (credItemsProp != null && credItemsProp.Any())
            {
                // No credentials tab is shown when any root is a virtual folder.
                if (virtList == null || !virtList.Any())
                {
                    bool cred = false;
                    CredEditTabModel.RightsToShow rights = CredEditTabModel.RightsToShow.Folder;
                    bool folderCredentials = false;
                    bool showInheritance = true;

                    //berechtigung nur auf dateien ändern
                    if (credItemsProp.All(a => (a is FilePropertiesObjectModel || a is FileLinkPropertiesObjectModel)) && !supressVersion)
                    {
                        string[] modelsId = credItemsProp.OfType<FilePropertiesObjectModel>().Select(a => a.ParentFolder?.Id).ToArray();
                        modelsId = credItemsProp.OfType<FileLinkPropertiesObjectModel>().Select(a => a.File.ParentFolder?.Id).Union(modelsId).ToArray();
                        cred = modelsId.Length != 0 && Helper.AllEqual(modelsId, a => string.IsNullOrEmpty(a) ? string.Empty : a);

                        rights = CredEditTabModel.RightsToShow.File;
                        showInheritance = false;
                    }
                    //berechtigung nur auf ordner ändern
                    else if (credItemsProp.All(a => a is FolderPropertiesObjectModel))
                    {
                        var modelsId = credItemsProp.OfType<FolderPropertiesObjectModel>().Select(a => a.ParentFolderModel?.Id).ToArray();
                        cred = modelsId.Length != 0 && Helper.AllEqual(modelsId, a => string.IsNullOrEmpty(a) ? string.Empty : a);

                        folderCredentials = true;
                    }
                    else if (credItemsProp.All(a => a is ServerPropertiesObjectModel))
                    {
                        cred = true;
                    }


                    //noch die entpsrechenden daten holen
                    if (cred)
                    {
                        tabs.Insert(tabs.Count, new CredEditTabModel(m_ParentWindow, credItemsProp, rights, folderCredentials, showInheritance));
                        ApplyVisible = true;
                    }
                }
            }

            // Ensures at least one tab exists, so Init's check and Tabs.First below hold.
            if (tabs.Count() == 0)
                tabs.Add(new GenericPropertiesTabModel(m_PropertiesObjectModels.ToArray()));

            //Lock nur für dateien möglich...
            if (m_PropertyLock == null)
            {
                IEnumerable<FolderGroupPropertiesObjectModel>? folders = m_PropertiesObjectModels?.OfType<FolderGroupPropertiesObjectModel>();

                if (folders == null || !folders.Any() || folders.Count() != m_PropertiesObjectModels?.Count || folders.Any(a => a.Folders?.Any(b => (b as FolderPropertiesObjectModel)?.IsNewFolder == false) == true))
                {
                    foreach (PropertiesTabModelBase tabModelBase in tabs)
                    {
                        tabModelBase.NoLock = true;
                    }
                }
            }

            Tabs = tabs;
            // Falls back to the first tab when no metadata or version tab asked to be selected
            // first.
            SelectedTab = selectTab ?? Tabs.First();
        }

        /// <summary>
        /// Names the single item in the title. A new folder or PAC shows only its placeholder,
        /// without the properties frame. Several roots, or a group with several folders, get the
        /// plain properties title.
        /// </summary>
        private void SetTitle()
        {
            //showe the name of the file or the folser in the title
            string addTitle = string.Empty;
            bool window = true;
            if (m_PropertiesObjectModels.Count() == 1)
            {
                PropertiesObjectModelBase propertiesObjectModelBase = m_PropertiesObjectModels.First();
                if (propertiesObjectModelBase is FolderGroupPropertiesObjectModel model)
                {
                    if (model.Folders.Count == 1)
                    {
                        IFolderPropertyObjectModel folderModel = model.Folders.First();
                        if (folderModel is FolderPropertiesObjectModel)
                        {
                            FolderPropertiesObjectModel folder = (FolderPropertiesObjectModel)folderModel;
                            if (folder.IsNewFolder)
                            {
                                addTitle = MelnoTec.Common.tr._("<neuer Ordner>");
                                window = false;
                            }
                            else
                                addTitle = folder.Name;
                        }
                        else if (folderModel is ServerPropertiesObjectModel)
                        {
                            ServerPropertiesObjectModel server = (ServerPropertiesObjectModel)folderModel;
                            addTitle = server.Name;
                        }
                        else if (folderModel is PacPropertiesObjectModel)
                        {
                            PacPropertiesObjectModel pac = (PacPropertiesObjectModel)folderModel;
                            if (pac.IsNew)
                            {
                                addTitle = MelnoTec.Common.tr._("<neuer PAC>");
                                window = false;
                            }
                            else
                                addTitle = pac.Name;
                        }
                    }
                }
                else if (propertiesObjectModelBase is FilePropertiesObjectModel fileModel)
                {
                    addTitle = fileModel.Name;
                }
                else if (propertiesObjectModelBase is VersionPropertiesObjectModel versionModel)
                {
                    addTitle = versionModel.Name;
                }
            }

            if (!string.IsNullOrEmpty(addTitle))
            {
                // Existing items are framed by the properties title template. For example, a file
                // named "a.pdf" shows its name inside the "Eigenschaften" text.
                if (window)
                    Title = MelnoTec.Common.tr._(" - {0} - Eigenschaften", addTitle);
                else
                    Title = addTitle;
            }
            else
            {
                Title = MelnoTec.Common.tr._("Eigenschaften");
            }
        }

        [Command]
        public void Close()
        {
            // Set first, so a lock-change loop already running stops after the current entry.
            m_Closing = true;
            try
            {
                // An InvalidOperationException from closing the window is only logged.
                HelperService?.CloseWindow();
            }
            catch (InvalidOperationException e)
            {
                Logging.WriteException(e);
            }
        }

        [Command]
        public void Save()
        {
            // Every tab is checked before anything is saved. The first tab that fails its check is
            // selected and the save stops.
            bool changes = false;

            foreach (PropertiesTabModelBase propertiesTabModel in Tabs)
            {
                if (!propertiesTabModel.CheckData())
                {
                    SelectedTab = propertiesTabModel;
                    return;
                }

                changes |= propertiesTabModel.HasChanges;
            }

            // With no changes, the dialog is confirmed and closed without calling SaveProperties.
            if (!changes || SaveProperties())
            {
                if (HelperService?.CurrentWindow != null) HelperService.CurrentWindow.DialogResult = true;

                //change the view to the new folder
                if (m_PropertiesObjectModels.Count == 1)
                {
                    FolderGroupPropertiesObjectModel model = m_PropertiesObjectModels.First() as FolderGroupPropertiesObjectModel;
                    if (model != null && model.Size == 1)
                    {
                        FolderPropertiesObjectModel folderModel = model.Folders.First() as FolderPropertiesObjectModel;
                        // A saved folder model with a blank id is the new-folder case. The view
                        // then navigates to the folder's parent, with the folder itself as
                        // content.
                        if (folderModel != null && string.IsNullOrWhiteSpace(folderModel.Id))
                        {
                            try
                            {
                                GotoPath path = (folderModel.SystemItem as FolderItem)?.GotoPath;
                                if (path != null)
                                {
                                    GotoPath back = new GotoPath();
                                    // Splits the last structure element into the content path. For
                                    // example, structure [S, A, B] becomes structure [S, A] with
                                    // content [B].
                                    back.StructurePath =
                                        path.StructurePath.Take(path.StructurePath.Length - 1).ToArray();
                                    back.ContentPath =
                                        path.StructurePath.Skip(path.StructurePath.Length - 1).ToArray();
                                    back.Server = path.Server;

                                    m_ParentView.GotoPath(back);
                                }
                            }
                            catch (Exception e)
                            {
                                // A navigation failure is logged, and the dialog still closes.
                                Logging.WriteException(e);
                            }
                        }
                    }
                }

                Close();
            }
        }

        /// <summary>
        /// False while Tabs is null, which happens when the constructor returned before Init.
        /// </summary>
        public bool CanSave()
        {
            return Tabs?.All(a => a.CheckData()) ?? false;
        }

        /// <summary>
        /// Saves without closing, then reloads so the tabs show the stored state.
        /// </summary>
        [Command]
        public void Apply()
        {
            if (SaveProperties())
            {
                Reload();
            }
        }

        /// <summary>
        /// Needs Apply to be offered, every tab to pass its check, and at least one tab to hold
        /// changes.
        /// </summary>
        public bool CanApply()
        {
            bool retval = false;
            if (ApplyVisible && CanSave())
                retval = Tabs.Any(a => a.HasChanges);
            return retval;
        }

        /// <summary>
        /// Reloads the models before the tabs, so the tabs re-read data that is already fresh.
        /// </summary>
        private void Reload()
        {
            foreach (PropertiesObjectModelBase propertiesObjectModelBase in m_PropertiesObjectModels)
            {
                propertiesObjectModelBase.Reload();
            }

            foreach (PropertiesTabModelBase propertiesTabModelBase in Tabs)
			{
				propertiesTabModelBase.ReloadData();
			}
        }

        private bool SaveProperties()
        {
            // Every tab commits before any model saves. The first tab that refuses aborts with
            // nothing written. Models then save in list order, using the progress window.
            var save = new Func<IProgressParentWindow, bool>(pw =>
            {
                foreach (var tab in Tabs)
                {
                    if (!tab.CommitData())
                        return false;
                }

                foreach (PropertiesObjectModelBase model in m_PropertiesObjectModels)
                {
                    model.SaveChanges(pw);
                }

                return true;
            });


            try
            {
                return ProgressWrapper.RunJob(m_ParentWindow,
                    MelnoTec.Common.tr._("Eigenschaften werden gespeichert..."), save);
            }
            catch (Exception e)
            {
                // A cancellation, direct or wrapped, returns false without a message.
                if (e is OperationCanceledException || e.InnerException is OperationCanceledException)
                    return false;

                // A lost session returns false without a message, because the session-lost handler
                // closes the dialog.
                if (e is DMSSessionLostException || (e is ContainerException && e.InnerException is DMSSessionLostException))
                    return false;

                Message.ErrorBox(m_ParentWindow, MelnoTec.Common.tr._("Eigenschaftenfehler: {0}", e.Unwrap().Message));
                return false;
            }
        }

        /// <summary>
        /// Navigation requests from tabs are ignored when there is no view. A request that also
        /// closes the dialog first asks whether pending changes may be discarded, but only when
        /// CanApply is true.
        /// </summary>
        private void Tab_GotoPath(object sender, GotoEventArgs args)
        {
            if (args.CloseDialog)
            {
                if (m_ParentView == null)
                    return;

                if (CanApply())
                {
                    var decision = Message.Question(m_ParentWindow,
                        MelnoTec.Common.tr._("Geänderte Daten verwerfen?"));

                    if (decision != MessageBoxResult.Yes)
                        return;
                }

                m_ParentView.GotoPath(args.Data);
                Close();
            }
            else
            {
                if (m_ParentView == null)
                    return;
                m_ParentView.GotoPath(args.Data);
            }
        }

        /// <summary>
        /// Passes on only lock-change notifications.
        /// </summary>
        private void ConnectionItemNotifications(object sender, DMSItemNotificationEventArgs e)
        {
            ConnectionItemLockChanged(e.Notifications.Where(a=>a.Type == DMSItemNotification.NotificationType.ItemLockChanged));
        }

        private void ConnectionSessionLost(object sender, SessionLostEventArgs e)
        {
            // Notifications can arrive off the UI thread, so the handler re-runs itself through
            // the parent window before it unsubscribes and closes.
            if (m_ParentWindow?.InvokeRequired ?? false)
            {
                m_ParentWindow.Invoke(new Action(() =>
                {
                    ConnectionSessionLost(sender, e);
                }));
                return;
            }

            m_Connection.SessionLost -= ConnectionSessionLost;
            Close();
        }

        /// <summary>
        /// Reacts only after Init and only to ids covered by the lock. It re-reads those entries,
        /// and closes the dialog with a message when an entry has no lock or its lock lacks the
        /// release flag.
        /// </summary>
        private void ConnectionItemLockChanged(IEnumerable<DMSItemNotification> notifications)
        {
            //nothing changed
            if (notifications == null || !notifications.Any())
                return;

            //file is not open
            if (!m_InitCompleted)
                return;

            IEnumerable<FileSystemEntry> results;
            Boolean close;

            try
            {
                //alle lock ids sammeln von denen neiue informationen kommen und prüfen ob im bereich betroffen
                string[] affectedItems = notifications
                    .Select(a => a.ItemId)
                    .Where(id => m_LockIDs.Contains(id))
                    .ToArray();

                if (affectedItems == null || !affectedItems.Any())
                    return;

                //hole dets aktuellen lock status der betroffenen locks
                results = m_Connection.GetEntries(affectedItems);
            }
            catch (Exception e)
            {
                // A failure while reading entries is logged. The dialog is then closed with an
                // error message, marshalled to the UI thread.
                Logging.WriteException(e);

                if (m_ParentWindow.InvokeRequired)
                {
                    m_ParentWindow.Invoke(new Action(() =>
                    {
                        Message.ErrorBox(m_ParentWindow, MelnoTec.Common.tr._("Informationen des Eigenschaftendialoges sind fehlerhaft. Tab wird geschlossen."));
                        Close();
                    }));
                }
                return;
            }

            close = false;
            foreach (FileSystemEntry entry in results)
            {
                if (m_LockIDs.Contains(entry.Id))
                {
                    try
                    {
                        // A lock without the release flag is treated as held by someone else. The
                        // handler is detached so that only one close is started.
                        if (entry.Lock == null || (entry.Lock.Flags & DMSLockType.CanRelease) == 0)
                        {
                            close = true;
                            m_Connection.ItemNotifications -= ConnectionItemNotifications;
                            if (m_ParentWindow.InvokeRequired)
                            {
                                m_ParentWindow.Invoke(new Action(() =>
                                {
                                    Message.ErrorBox(m_ParentWindow, MelnoTec.Common.tr._("Der Eigenschaftendialog der Datei ({0}) konnte nicht geöffnet werden. Von einem anderen Nutzer wird die grundlegende Eigenschaft geändert. Sie können die Information nur einsehen.", entry.Name));
                                    Close();
                                }));
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A failure while inspecting an entry also detaches the handler and closes
                        // the dialog, reporting the entry's id.
                        close = true;
                        m_Connection.ItemNotifications -= ConnectionItemNotifications;

                        if (m_ParentWindow.InvokeRequired)
                        {
                            m_ParentWindow.Invoke(new Action(() =>
                            {
                                Message.ErrorBox(m_ParentWindow, MelnoTec.Common.tr._("Die Datei ({0}) ist nicht mehr verfügbar.", entry.Id));
                                Close();
                            }));
                        }
                    }
                }

                // Stops after the first entry that starts a close, or once Close has run.
                if (m_Closing || close)
                    return;
            }
        }
        /// <summary>
        /// Detaches the navigation handlers and disposes the tabs that can be disposed. It then
        /// detaches from the connection and releases the lock, logging any error. Removing a
        /// handler that was never added has no effect on these events.
        /// </summary>
        public void Dispose()
        {
            if (Tabs?.Any() == true)
                foreach (PropertiesTabModelBase propertiesTabModelBase in Tabs)
                {
                    WeakEventManager<PropertiesTabModelBase, GotoEventArgs>.RemoveHandler(propertiesTabModelBase,
                        "GotoPath", Tab_GotoPath);
                    (propertiesTabModelBase as IDisposable)?.Dispose();
                }

            try
            {
                m_Connection.ItemNotifications -= ConnectionItemNotifications;
                m_Connection.SessionLost -= ConnectionSessionLost;
                m_PropertyLock?.Dispose();
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }
        #endregion
    }
}
