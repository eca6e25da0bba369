/*
 * Edits the list of subfiles grouped into a file and turns that list back into GroupData records.
 * InitGroupData clones the source records. ResetGroupData rebuilds Items from those clones and
 * fills each row's version choices. Add and Remove then edit Items, while Data turns each row back
 * into a record through GetResult, and HasChanges compares the rows with the clones. ConfigMode
 * decides which version texts are offered and how they are read; setting it clears the loaded data
 * through InitGroupData(null), so it has to be set before InitGroupData is called with a model.
 * GroupItem is one row and remembers its first version text so edits can be detected.
 */
using TorroNix;
using TorroNix.Models;
using TorroNix.PropertiesManagement.Models.ObjectModels;
using TorroNix.SystemItems;
using TorroNix.Views;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using static TorroNix.MainActions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace TorroNix.PropertiesManagement.Models
{
    internal class FileGroupEditModel : ViewModelBase
    {
        /// <summary>
        /// The parent supplies the owner window, the last location used by the file dialog and the
        /// handler that receives goto paths.
        /// </summary>
        private IFileGroupEditParentModel m_Parent;
        private ObservableCollection<GroupItem> m_Items;
        /// <summary>
        /// Cloned records captured by InitGroupData; rows built by ResetGroupData hold these same
        /// instances, which is what HasChanges relies on.
        /// </summary>
        private GroupData[] m_InitialGroupData;
        /// <summary>
        /// Kept so ResetGroupData can find attached files and their versions; while it is null
        /// ResetGroupData leaves Items empty.
        /// </summary>
        private IFileSystemPropertyObjectModel m_InitialIFileSystemPropertyObjectModel;

        internal FileGroupEditModel(IFileGroupEditParentModel parent)
        {
            m_Parent = parent;
            m_InitialGroupData = Array.Empty<GroupData>();
            m_Items = new ObservableCollection<GroupItem>();
            SelectedItems = new ObservableCollection<GroupItem>();
        }
        #region Static Data
        /// <summary>
        /// Pairs a combo box label with the version-selection flag it stands for.
        /// </summary>
        private sealed class VersionInfo
        {
            public string Text;
            public SubfileFlags Flags;
        }
        /// <summary>
        /// Index 0 is the label for UseMaxVersion; ResetGroupData and Add offer only that one when
        /// the file's MaxVersion is zero. GetVersionValue maps flags to these texts and GetResult
        /// maps the texts back to flags.
        /// </summary>
        private static VersionInfo[] VersionInfos = new VersionInfo[]
        {
            new VersionInfo { Text = tr._("height of version"), Flags = SubfileFlags.UseMaxVersion },
            new VersionInfo { Text = tr._("latest version"), Flags = SubfileFlags.UseMajorVersion },
        };
        private static SubfileFlags[] s_SubfileFlagsList = new SubfileFlags[]
        {
            SubfileFlags.UseMaxVersion,
            SubfileFlags.UseMajorVersion
        };
        /// <summary>
        /// The two version-selection bits; all other flags pass through GetResult untouched.
        /// </summary>
        private static SubfileFlags s_flagMask = SubfileFlags.UseMajorVersion | SubfileFlags.UseMaxVersion;
        #endregion
        #region Properties
        public bool MultiValues
        {
            get { return GetValue<bool>(); }
            // Setting false only clears the value. Setting true actually stores the negation of
            // EqualMultiValues, so when the selected files share equal groups the value stays
            // false and the rows stay editable. Example: with EqualMultiValues false, true is
            // stored, ResetGroupData rebuilds the rows from the initial data and ChangeEnabled is
            // re-evaluated.
            set
            {
                if (!value)
                {
                    if (SetValue(false))
                        RaisePropertiesChanged(nameof(ChangeEnabled));
                }
                else if (SetValue(!EqualMultiValues))
                {
                    ResetGroupData();
                    RaisePropertiesChanged(nameof(ChangeEnabled));
                }
            }
        }
        public bool HasMultiValues
        {
            // In read-only mode this reports false whatever value is stored.
            get { return GetValue<bool>() && !ReadOnly; }
            set { SetValue(value); }
        }
        public bool ShowMultiValuesLabel
        {
            get { return !EqualMultiValues && MultiValues; }
        }
        public bool EqualMultiValues
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public ObservableCollection<GroupItem> Items
        {
            get { return m_Items; }
        }
        public ObservableCollection<GroupItem> SelectedItems { get; private set; }
        public IEnumerable<SubfileFlags> FlagItemsSource
        {
            get { return s_SubfileFlagsList; }
        }
        public bool ReadOnly
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool ConfigMode
        {
            get { return GetValue<bool>(); }
            // Rebuilding with null discards both the initial records and the rows, because
            // GetVersionValue and the version lists depend on this mode.
            set
            {
                SetValue(value);
                InitGroupData(null);
            }
        }
        public bool ChangeEnabled
        {
            // Editing is disabled only while the model is writable, holds differing values and
            // shows them as multiple values.
            get { return !HasMultiValues || !MultiValues; }
        }
        #endregion
        #region Internal Properties
        internal SystemConnection Connection { get; set; }
        /// <summary>
        /// Each read builds new clones through GetResult, so changing the returned records does not
        /// affect the rows.
        /// </summary>
        internal GroupData[] Data
        {
            get { return Items.Select((item) => GetResult(item)).ToArray(); }
        }

        /// <summary>
        /// Ids that Add refuses to put into the group, with a warning that an item can't be added
        /// to itself or its subitems.
        /// </summary>
        internal string[] RootItemIds { get; set; }
        #endregion
        #region Public Methods
        [Command]
        public void Goto()
        {
            var item = SelectedItems.FirstOrDefault();
            if (item?.FileItem == null)
                return;

            var path = item.FileItem.GotoPath;
            // UseMajorVersion opens the file's current MaxVersion, a fixed version opens the
            // stored SubfileVersion, and UseMaxVersion leaves the path without a version segment;
            // this reads the flags in item.Data, not the row's current version text.
            if (item.Data.Flags.HasFlag(SubfileFlags.UseMajorVersion))
                path.ContentPath = path.ContentPath.Concat(new[] { item.FileItem.MaxVersion.ToString() }).ToArray();
            else if (!item.Data.Flags.HasFlag(SubfileFlags.UseMaxVersion))
                path.ContentPath = path.ContentPath.Concat(new[] { item.Data.SubfileVersion }).ToArray();

            m_Parent.OnGotoPath(path);
        }

        public bool CanGoto()
        {
            return SelectedItems.Count == 1 && SelectedItems[0].FileItem != null;
        }

        [Command]
        public void Add()
        {
            var view = new FileDialog("Select item");
            using (var model = new OpenFileDialogModel(view.Window, Connection, false, false))
            {
                model.MultiSelection = true;
                // Opening at the last used location and storing the new one after confirmation
                // lets successive adds continue in the same place.
                model.GotoItem = m_Parent.LastRootPath;
                // A cancelled or closed dialog gives false or null, and nothing is added.
                if (!FileDialog.Show(m_Parent.ParentWindow, view, model).GetValueOrDefault())
                    return;

                m_Parent.LastRootPath = model.GotoItem;
                foreach (var item in model.SelItems.ToArray())
                {
                    var actionItem = item as IActionItem;

                    // Checks run in order: ids listed in RootItemIds, an id already in the group,
                    // then a name already present ignoring case under the current culture; each
                    // rejection warns and moves on to the next selected item.
                    if (RootItemIds != null && RootItemIds.Any((a) => a == actionItem.FileId))
                    {
                        Message.Warning(m_Parent.ParentWindow, tr._("'{0}' can't be added to itself or any subitem of itself. This item is ignored!", actionItem.FileName));
                    }
                    else
                    {
                        var groupItem = Items.FirstOrDefault((a) => a.Data.SubfileId == actionItem.FileId);
                        if (groupItem != null)
                        {
                            Message.Warning(m_Parent.ParentWindow, tr._("Item '{0}' is already contained in this group. This item is ignored!", groupItem.FileName));
                        }
                        else
                        {
                            groupItem = Items.FirstOrDefault((a) => a.FileName != null && a.FileName.Equals(actionItem.FileName, StringComparison.CurrentCultureIgnoreCase));
                            if (groupItem != null)
                            {
                                Message.Warning(m_Parent.ParentWindow, tr._("An item with the name '{0}' is already contained in this group. This item is ignored!", groupItem.FileName));
                            }
                            else
                            {
                                // Flags start at zero, meaning a fixed version, unless changed
                                // below.
                                groupItem = new GroupItem(ConfigMode, new GroupData() { Flags = 0 });
                                groupItem.FileItem = Connection.GetItem(actionItem.FileId) as FileItem;
                                groupItem.Data.SubfileId = actionItem.FileId;
                                if (actionItem.IsVersion)
                                {
                                    // A picked version is stored as a three-field version string
                                    // with no flag.
                                    groupItem.Data.SubfileVersion = actionItem.Version.ToString(3);
                                }
                                else
                                {
                                    // FileItem may be null here, as the code below also
                                    // allows; the version then stays zero.
                                    if (groupItem.FileItem != null && groupItem.FileItem.State != FileState.Archived && groupItem.FileItem.State != FileState.Expired)
                                        groupItem.Data.Flags = SubfileFlags.UseMaxVersion;

                                    groupItem.Data.SubfileVersion = groupItem.FileItem?.MaxVersion.ToString(3) ?? CKVersion.Zero.ToString(3);
                                }
                                // Computes the initial display text, which also becomes the row's
                                // baseline for HasChanges.
                                groupItem.SubfileVersion = GetVersionValue(groupItem.Data);

                                //fill versions for combobox
                                List<string> versionStrings = new List<string>();
                                if (groupItem.FileItem!=null)
                                {
                                    var versionItems = Connection.GetVersions(groupItem.FileItem)?.ToArray();
                                    if (versionItems!=null && versionItems.Count() > 0)
                                    {
                                        // Versions are listed newest first, formatted with the
                                        // configured number of displayed fields.
                                        versionStrings.AddRange(versionItems.Select((vi) => new CKVersion(vi.Version)).OrderByDescending((v) => v).Select((v) => v.ToString(1, Connection.Configuration.DisplayedVersionFields)));
                                    }
                                    // In config mode, files that are neither archived nor expired
                                    // also get the version-following labels placed before the
                                    // concrete versions; only the first label is used when
                                    // MaxVersion is zero.
                                    if (ConfigMode && groupItem.FileItem.State != FileState.Archived && groupItem.FileItem.State != FileState.Expired)
                                    {
                                        if (groupItem.FileItem.MaxVersion.IsZero)
                                            versionStrings.Insert(0, VersionInfos[0].Text);
                                        else
                                            versionStrings.InsertRange(0, VersionInfos.Select((a) => a.Text));
                                    }
                                }
                                else
                                {
                                    // Without a file item the only choice is the stored version
                                    // text.
                                    versionStrings.Add(groupItem.SubfileVersion);
                                }

                                groupItem.SubfileVersions = versionStrings.ToArray();

                                Items.Add(groupItem);
                                // Clears the multi-value state now that the list has been edited.
                                MultiValues = false;
                            }
                        }
                    }
                }
            }
        }

        public bool CanAdd()
        {
            return !ReadOnly && !MultiValues;
        }

        [Command]
        public void Remove()
        {
            // A snapshot is taken before the selection is cleared, so the loop does not walk a
            // collection that Clear empties.
            GroupItem[] items = SelectedItems.ToArray();
            SelectedItems.Clear();
            foreach (var item in items)
                Items.Remove(item);

            MultiValues = false;
        }

        public bool CanRemove()
        {
            if (SelectedItems.Count > 0 && !ReadOnly && !MultiValues)
                return true;
            return false;
        }
        #endregion
        #region Internal Methods
        /// <summary>
        /// Cloning keeps the source records unchanged while rows are edited. With useVersionData
        /// and a version model whose selected version has group data, that version's records are
        /// used instead of the file's current ones.
        /// </summary>
        internal void InitGroupData(IFileSystemPropertyObjectModel fsPOM = null, bool useVersionData = false)
        {
            m_InitialIFileSystemPropertyObjectModel = fsPOM;
            if (fsPOM == null)
            {
                m_InitialGroupData = Array.Empty<GroupData>();
            }
            else
            {
                if (useVersionData &&
                    fsPOM is VersionPropertiesObjectModel vMdl &&
                    vMdl.SelectedVersionInfo?.GroupData != null)
                {
                    m_InitialGroupData = vMdl.SelectedVersionInfo.GroupData.Select((a) => Clone(a)).ToArray();
                }
                else
                {
                    m_InitialGroupData = fsPOM.FileInfo.GroupData.Select((a) => Clone(a)).ToArray();
                }
            }

            ResetGroupData();
        }

        internal bool HasChanges
        {
            get
            {
                //check if item count changed
                if (m_InitialGroupData.Length != Items.Count)
                    return true;

                //check if an item has changed
                foreach (var initgd in m_InitialGroupData)
                {
                    // Rows are matched to initial records with ==. Rows built by ResetGroupData
                    // hold the same instances, while rows created by Add hold new ones, so
                    // removing one item and adding another keeps the count but still reports a
                    // change.
                    var item = Items.Any((a) => a.Data == initgd);
                    if (item == false)
                        return true;

                    // Any row whose version text differs from its first value counts as a change;
                    // this check does not depend on initgd.
                    if (Items.Any((a) => a.HasChanges))
                        return true;
                }

                // With no initial records and no rows the result is false.
                return false;
            }
        }
        #endregion

        #region Private Methods
        private void ResetGroupData()
        {
            Items.Clear();
            if (m_InitialGroupData != null && m_InitialIFileSystemPropertyObjectModel != null)
            {
                foreach (var gd in m_InitialGroupData)
                {
                    var item = new GroupItem(ConfigMode, gd);
                    item.SubfileVersion = GetVersionValue(gd);
                    List<string> versionStrings = new List<string>();

                    // Deleted entries are not looked up among attached files, so they keep no file
                    // item and get no labels in config mode.
                    if (!gd.Deleted.HasValue)
                    {
                        var file = m_InitialIFileSystemPropertyObjectModel.AttachedFiles.FirstOrDefault((a) => a.Id == gd.SubfileId);
                        if (file != null)
                        {
                            item.FileItem = file.SystemItem as FileItem;
                            // Versions come from the attached file's linked version model; when it
                            // has none, the list holds only the labels added below, if any.
                            if (file.LinkedVersionModel?.AvailableVersions?.Count() > 0)
                            {
                                versionStrings.AddRange(file.LinkedVersionModel.AvailableVersions.Select((a) => new CKVersion(a.Version)).OrderByDescending((a) => a).Select((CKVersion v) => v.ToString(1, Connection.Configuration.DisplayedVersionFields)));
                            }
                        }
                    }
                    if (ConfigMode && item.FileItem != null && item.FileItem.State != FileState.Archived && item.FileItem.State != FileState.Expired)
                    {
                        if (item.FileItem.MaxVersion.IsZero)
                            versionStrings.Insert(0, VersionInfos[0].Text);
                        else
                            versionStrings.InsertRange(0, VersionInfos.Select((a) => a.Text));
                    }

                    item.SubfileVersions = versionStrings.ToArray();

                    Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Produces the row's display text. In config mode a set flag maps to its label, and if
        /// both flags are set no label matches and the text is empty. Without flags, or outside
        /// config mode, a zero version gives an empty text, and any other version is formatted with
        /// the configured field count.
        /// </summary>
        private string GetVersionValue(GroupData data)
        {
            if (ConfigMode)
            {
                var cver = new CKVersion(data.SubfileVersion);
                if ((data.Flags & s_flagMask) != 0)
                {
                    foreach (var vi in VersionInfos)
                        if ((data.Flags & s_flagMask) == vi.Flags)
                            return vi.Text;

                    return string.Empty;
                }

                if (cver.IsZero)
                    return string.Empty;

                return cver.ToString(1, Connection.Configuration.DisplayedVersionFields);
            }
            else
            {
                var cver = new CKVersion(data.SubfileVersion);
                if (cver.IsZero)
                    return string.Empty;

                return cver.ToString(1, Connection.Configuration.DisplayedVersionFields);
            }
        }

        private GroupData GetResult(GroupItem item)
        {
            var gd = Clone(item.Data);
            // Text that equals a label means a version-following option: the version is reset to
            // zero and that label's flag is set. Any other text clears both flags and is passed to
            // CKVersion.ToString for three fields.
            var version = VersionInfos.FirstOrDefault((a) => a.Text == item.SubfileVersion);
            if (version != null && version.Text != null)
            {
                gd.SubfileVersion = CKVersion.Zero.ToString(3);
                gd.Flags &= (~s_flagMask);
                gd.Flags |= version.Flags;
            }
            else
            {
                gd.Flags &= (~s_flagMask);
                gd.SubfileVersion = CKVersion.ToString(item.SubfileVersion, 3);
            }
            return gd;
        }
        #endregion
        /// <summary>
        /// A field-by-field copy, so edited records never share an instance with their source.
        /// </summary>
        private static GroupData Clone(GroupData gd)
        {
            return new GroupData()
            {
                Deleted = gd.Deleted,
                DeletedBy = gd.DeletedBy,
                DeletedOnBehalfOf = gd.DeletedOnBehalfOf,
                FileId = gd.FileId,
                Flags = gd.Flags,
                LastName = gd.LastName,
                SubfileId = gd.SubfileId,
                SubfileVersion = gd.SubfileVersion,
                Version = gd.Version
            };
        }
    }

    /// <summary>
    /// One row of the group list, wrapping a GroupData record and, when resolved, its FileItem.
    /// </summary>
    internal class GroupItem : ViewModelBase
    {
        #region Private Fields
        private ImageSource m_Image;
        private bool m_ConfigMode;
        /// <summary>
        /// The first value assigned to SubfileVersion, used as the baseline for HasChanges.
        /// </summary>
        private string m_InitialSubFileVersion;
        #endregion
        #region Public Properties
        public string FileName
        {
            // Service entries show their SubfileId. In config mode the live file name wins and the
            // stored LastName is used only for deleted entries; otherwise LastName wins and the
            // file name is the fallback. Both paths can yield null.
            get
            {
                if (Data.Flags.HasFlag(SubfileFlags.Meta))
                    return Data.SubfileId;

                if (m_ConfigMode)
                {
                    if (FileItem != null)
                        return FileItem.Name;

                    if (Data.Deleted.HasValue)
                        return Data.LastName;

                    return null;
                }
                else
                {
                    if (!string.IsNullOrEmpty(Data.LastName))
                        return Data.LastName;

                    if (FileItem != null)
                        return FileItem.Name;

                    return null;
                }
            }
        }
        public string DisplayFileName
        {
            get
            {
                var name = FileName;

                // Deleted and service suffixes take precedence. Outside config mode, a file
                // renamed since LastName was stored also shows its current name in brackets, e.g.
                // "old.txt [new.txt]".
                if (Data.Deleted.HasValue)
                    name += tr._(" (deleted)");
                else if (Data.Flags.HasFlag(SubfileFlags.Meta))
                    name += tr._(" (service)");
                else if (!m_ConfigMode && FileItem != null && FileItem.Name != name)
                    name = name + " [" + FileItem.Name + "]";

                return name;
            }
        }
        public string SubfileVersion
        {
            get { return GetValue<string>(); }
            set
            {
                // Only the first assignment, normally from ResetGroupData or Add, becomes the
                // baseline; a null first value leaves the baseline to the next assignment.
                if (m_InitialSubFileVersion == null)
                    m_InitialSubFileVersion = value;

                SetValue(value);
            }
        }
        public IEnumerable<string> SubfileVersions { get; set; }
        public string IconName
        {
            get
            {
                if (Data.Deleted.HasValue || Data.Flags.HasFlag(SubfileFlags.Meta))
                    return @"Images/group.32.x32.ico";

                return null;
            }
        }
        public ImageSource Image
        {
            get
            {
                // Deleted and service entries use IconName instead of an image.
                if (Data.Deleted.HasValue || Data.Flags.HasFlag(SubfileFlags.Meta))
                    return null;

                if (FileItem != null)
                    return FileItem.Image;

                if (m_Image != null)
                    return m_Image;

                // Without a file item, the system icon for the name's extension is fetched once
                // and cached.
                m_Image = IconWrapper.getSystemIconForExtension(System.IO.Path.GetExtension(FileName));
                return m_Image;
            }
        }
        #endregion
        #region Internal Properties
        internal GroupData Data { get; private set; }
        internal FileItem FileItem { get; set; }
        internal bool HasChanges
        {
            get
            {
                return SubfileVersion != m_InitialSubFileVersion;
            }
        }
        #endregion
        #region Internal Methods
        internal GroupItem(bool configMode, GroupData data)
        {
            m_ConfigMode = configMode;
            this.Data = data;
        }
        #endregion
    }
}
