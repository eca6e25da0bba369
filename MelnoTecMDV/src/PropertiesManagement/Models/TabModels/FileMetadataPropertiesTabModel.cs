/*
 * Merges the metadata fields of one or more selected files into one editable list and writes
 * edited values back into each file's field data. The two-argument constructor keeps only the
 * non-null files, creates the list model and calls ReloadData, which groups each file's field
 * wrappers by the field's position in its parent folder and merges values for the same field Id.
 * CommitData saves every line that can be saved, through the parent window when a thread switch is
 * needed, then rebuilds each affected file's FieldData array. Setting IsReadOnly also switches the
 * list model's raw field data display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TorroNix.PropertiesManagement.Models.Editors;
using TorroNix.PropertiesManagement.Models.ObjectModels;
using TorroNix.PropertiesManagement.Views;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.PropertiesManagement.Models.TabModels
{
    class FileMetadataPropertiesTabModel : PropertiesTabModelBase
    {
        /// <summary>
        /// Used in CommitData to run SaveChanges through the parent window when InvokeRequired is
        /// true.
        /// </summary>
        private MelnoTec.DMS.ClientPlugin.API.IParentWindow m_parent { get; }
        /// <summary>
        /// Set only by the two-argument constructor; it holds the File of each input entry that is
        /// non-null and has a non-null File.
        /// </summary>
        private FilePropertiesObjectModel[] m_propobj;

        private MetadataListModel m_metaListModel;

        /// <summary>
        /// MetaListModel stays null here, which is why the IsReadOnly setter checks it before use.
        /// </summary>
        internal FileMetadataPropertiesTabModel(MelnoTec.DMS.ClientPlugin.API.IParentWindow parent)
        {
            m_parent = parent;

            Name = tr._("Metadaten");
        }

        internal FileMetadataPropertiesTabModel(MelnoTec.DMS.ClientPlugin.API.IParentWindow parent, IFileSystemPropertyObjectModel[] fileData) : this(parent)
        {
            m_propobj = fileData.Where(a => a != null && a.File != null).Select(a => a.File).ToArray();

            // Created before IsReadOnly is first assigned, so the setter can pass the value on as
            // ShowRawFieldData.
            MetaListModel = new MetadataListModel(false);

            if (m_propobj == null || !m_propobj.Any())
            {
                MetaListModel.LineItems = null;
                IsReadOnly = true;
            }
            else
            {
                ReloadData();
            }

            // Covers both branches: no files leaves LineItems null, and files without any field
            // data give an empty list, so the tab is read-only in either case.
            if (MetadataList == null || !MetadataList.Any())
            {
                IsReadOnly = true;
            }
        }

        public MetadataListModel MetaListModel
        {
            get { return m_metaListModel; }
            private set { m_metaListModel = value; }

        }

        public ObservableCollection<MetadataWrapper> MetadataList
        {
            get
            {
                return MetaListModel.LineItems;
            }
        }

        public override bool IsReadOnly
        {
            get { return base.IsReadOnly; }
            set
            {
                if (MetaListModel != null)
                {
                    MetaListModel.ShowRawFieldData = value;
                }

                base.IsReadOnly = value;
            }
        }

        /// <summary>
        /// Reports false while read-only, even when some lines hold changes.
        /// </summary>
        internal override bool HasChanges
        {
            get { return (MetadataList?.Any(a => a.HasChanges) ?? false) && !IsReadOnly; }
        }

        /// <summary>
        /// Only lines with changes are checked; unchanged lines count as valid.
        /// </summary>
        internal override bool CheckData()
        {
            return MetadataList.All(a => !a.HasChanges || a.CanSave);
        }

        internal override bool CommitData()
        {
            if (IsReadOnly)
            {
                return true;
            }

            if (m_propobj != null && m_propobj.Any())
            {
                if (MetadataList != null && MetadataList.Any())
                {
                    // Lines are picked by CanSave alone, not by HasChanges.
                    var toChange = MetadataList.Where(a => a.CanSave).ToArray();

                    if (toChange == null || !toChange.Any())
                    {
                        return base.CommitData();
                    }

                    //Save all changes
                    foreach (var md in toChange)
                    {
                        if (m_parent.InvokeRequired)
                        {
                            m_parent.Invoke(new Action(() => md.SaveChanges()));
                        }
                        else
                        {
                            md.SaveChanges();
                        }
                    }

                    // For each file, the lines to apply are the saved lines whose Files list
                    // contains this file's Id.
                    foreach (var propObj in m_propobj)
                    {
                        var changedFields = toChange.Where(a => a.Files.Contains(propObj.Id));
                        if ((changedFields?.Any() ?? false) && propObj.FileInfo != null)
                        {
                            // Example: the file holds fields 1, 2 and 3, and the changed lines are
                            // 2 and 5. existingFields is {2}, otherFields is {1, 3}, and the
                            // result is 1, 3, a new entry for 2 and a new entry for 5. When
                            // nothing matches, all current fields are kept.
                            var existingFields = propObj.FileInfo.FieldData?.Where(a => changedFields.Any(b => b.Id.Equals(a.FieldId)));
                            var otherFields = (existingFields?.Any() ?? false)
                                ? propObj.FileInfo.FieldData?.Where(a => !existingFields.Contains(a))
                                : propObj.FileInfo?.FieldData;
                            var allFields = otherFields != null && otherFields.Any() ? otherFields.ToList() : new List<FieldData>();

                            foreach (var field in changedFields)
                            {
                                string data = field.FieldData;
                                // An empty value adds no entry. The old entry was already left out
                                // through existingFields, so the field is removed from the file.
                                if (!String.IsNullOrEmpty(data))
                                {
                                    var curField = existingFields?.Where(a => field.Id.Equals(a.FieldId)).FirstOrDefault();

                                    // A replaced field keeps its previous Version and Flags. A
                                    // field the file did not have yet starts at "0" and 0.
                                    var fdata = new FieldData()
                                    {
                                        Data = data,
                                        FileId = propObj.Id,
                                        FieldId = field.Id,
                                        Version = curField?.Version ?? "0",
                                        Flags = curField?.Flags ?? 0,
                                    };

                                    allFields.Add(fdata);
                                }
                            }

                            //Set all metadata of the current file
                            propObj.FileInfo.FieldData = allFields.ToArray();
                        }
                    }
                }
            }
            return base.CommitData();
        }

        /// <summary>
        /// The read-only check runs before merging, so the IsReadOnly value passed to AddFileData
        /// already reflects it. A single file that has no edit credential, has no FileInfo or is
        /// archived makes the whole tab read-only. The check only ever sets the flag to true.
        /// </summary>
        internal override void ReloadData()
        {
            if (m_propobj.Any(a => a.Credentials == null || !a.Credentials.Contains(Credential.File_Edit) || a.FileInfo == null || a.FileInfo.Archived != null))
            {
                IsReadOnly = true;
            }

            var metaDic = new Dictionary<int, List<MetadataWrapper>>();

            //Combine all metadata fieldddata
            foreach (var file in m_propobj)
            {
                var folderInfo = file.ParentFolder?.FolderInfo;

                foreach (var mdata in file.FieldData)
                {
                    //Get position of metadata field in parent folder
                    var pos = folderInfo?.Fields.Where(a => a.FieldId.Equals(mdata.Field.Id)).FirstOrDefault()?.Position ?? Int32.MaxValue;

                    //Find combined metadata
                    MetadataWrapper addata = null;
                    // The first file's wrapper for a field becomes the combined entry, and values
                    // from later files are merged into it. A field Id that sits at different
                    // positions in different parent folders produces separate entries. Different
                    // fields that share a position stay in the same bucket in the order they were
                    // found.
                    if (!metaDic.ContainsKey(pos))
                    {
                        metaDic.Add(pos, new List<MetadataWrapper>());
                    }
                    else
                    {
                        addata = metaDic[pos].Where(a => mdata.Field.Id.Equals(a.Id)).FirstOrDefault();
                    }

                    if (addata == null)
                    {
                        metaDic[pos].Add(mdata);
                        continue;
                    }

                    addata.AddFileData(file.Id, mdata.FieldData, IsReadOnly);
                }
            }

            var madatalist = new List<MetadataWrapper>();

            //Sort by Metadata Field position
            while (metaDic != null && metaDic.Any())
            {
                // Each pass takes the smallest remaining key. For example, keys 3, 1 and MaxValue
                // give their lists in the order 1, 3, MaxValue.
                var min = metaDic.Keys.Min();

                madatalist.AddRange(metaDic[min]);
                metaDic.Remove(min);
            }

            MetaListModel.LineItems = new ObservableCollection<MetadataWrapper>(madatalist);
        }
    }
}
