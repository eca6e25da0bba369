/*
 * Builds the read-only view model for a properties tab that shows one or more selected file
 * versions: size, creation and import data, merged metadata fields and attached file groups. The
 * constructor fills the folder field-position map first, then computes size and metadata, and
 * creates the file group model before loading attached files, because each later step reads what
 * an earlier one set. With exactly one version selected, the increment and decrement commands move
 * its selected version, and RefreshVersionData recomputes every value that depends on it. With
 * several selected, sizes are summed and metadata and groups are merged, while creation data and
 * the version label are not filled.
 */
using TorroNix.PropertiesManagement.Models.Editors;
using MelnoTec.Common;
using MelnoTec.Common.GUI;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection.Types;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using TorroNix.PropertiesManagement.Models.ObjectModels;
using TorroNix.SystemItems;

namespace TorroNix.PropertiesManagement.Models.TabModels
{
	internal class VersionPropertiesTabModel : PropertiesTabModelBase, IFileGroupEditParentModel
	{
		internal VersionPropertiesTabModel(IParentWindow pwin, IFileSystemPropertyObjectModel[] versions)
		{
			Name = tr._("Version information");
			IsReadOnly = true;
			MetaListModel = new MetadataListModel(true);
			m_parentWindow = pwin;
			m_versions = versions.Select(a => a.Version).ToArray() ?? [];
			// Must run before UpdateMetadata, which looks up m_metaFieldPositions and would throw
			// on a null dictionary.
			GetMetafieldSorting();
			UpdateFileSize();
			UpdateMetadata();
			if (m_versions?.Any() == true)
			{
				if (LastRootPath == null)
				{
					// try setting path to parent folder of first version
					var data = m_versions[0].Connection.GetItem(m_versions[0].ParentFolder.Id);
					// Only an item that exposes a GotoPath can seed LastRootPath; otherwise it
					// stays null.
					if (data is IActionItem item)
					{
						LastRootPath = item.GotoPath;
					}
				}
				// Uses the first version's connection and must exist before UpdateAttachedFiles,
				// which otherwise only logs.
				FileGroupEditModel = new FileGroupEditModel(this)
				{
					ReadOnly = true,
					Connection = m_versions[0].Connection
				};
				UpdateAttachedFiles();
			}
			if (IsSingleObjectSelected)
			{
				ItemImage = versions.First().FileIcon;
				UpdateCreationData();
				UpdateCurrentVersionDisplay();
			}
		}

		#region Bindable Properties
		public bool IsSingleObjectSelected => SelectionSize == 1;
		public int SelectionSize => m_versions?.Length ?? 0;
		/// <summary>
		/// Null unless exactly one version is selected, so every member reading it treats a
		/// multi-selection as no selection.
		/// </summary>
		public VersionPropertiesObjectModel SelectedObject
		{
			get
			{
				return m_versions?.Length == 1 ? m_versions[0] : null;
			}
		}
		public VersionInfo CurrentVersionInfo => SelectedObject?.SelectedVersion?.Info;

		public ImageSource ItemImage
		{
			get { return GetValue<ImageSource>(); }
			set { SetValue(value); }
		}
		public string FileSize
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
		public long FileSizeInByte
		{
			get { return GetValue<long>(); }
			set { SetValue(value); }
		}
		public string ImportTime
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
		public string ImportedBy
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
		public string ImportedOnBehalf
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
		public string CreationTime
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
		public string CreatedBy
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
		public string CreatedOnBehalf
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
		public string CurrentVersionDisplay
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
		public MetadataListModel MetaListModel { get; private set; }
		public bool HasAttachedFiles
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}
		#endregion

		#region FileGroup relevant Properties/Methods
		public FileGroupEditModel FileGroupEditModel { get; set; }
		public GotoPath LastRootPath { get; set; }
		public IParentWindow ParentWindow => m_parentWindow;
		#endregion

		#region Version management
		public bool MultipleVersionsAvailable => SelectedObject?.AvailableVersions?.Count > 1;

		[Command]
		public void IncrementVersion()
		{
			// The check makes the command a no-op at the last version or without a single
			// selection; RefreshVersionData then rebuilds all values tied to the selected version.
			if (CanIncrementVersion())
			{
				SelectedObject.SelectNextVersion();
				RefreshVersionData();
			}
		}

		public bool CanIncrementVersion()
		{
			return SelectedObject?.CanSelectNextVersion ?? false;
		}

		[Command]
		public void DecrementVersion()
		{
			if (CanDecrementVersion())
			{
				SelectedObject.SelectPreviousVersion();
				RefreshVersionData();
			}
		}

		public bool CanDecrementVersion()
		{
			return SelectedObject?.CanSelectPreviousVersion ?? false; ;
		}

		#endregion

		#region Update helper Methods

		private void UpdateCurrentVersionDisplay()
		{
			if (IsSingleObjectSelected)
			{
				// Shows a fixed label for the working version, otherwise the selected version
				// number formatted with the connection's configured displayed fields.
				CurrentVersionDisplay = SelectedObject.IsWorkingVersionSelected
					? tr._("Working version")
					: CKVersion.ToString(CurrentVersionInfo.Version, 1, SelectedObject.Connection.Configuration.DisplayedVersionFields);
			}
			else
			{
				CurrentVersionDisplay = string.Empty;
			}
		}

		private void UpdateFileSize()
		{
			// Single selection uses the selected version's size, or 0 without info; multiple
			// selection sums only versions that have info, e.g. 100 and 250 bytes give 350 before
			// formatting.
			FileSizeInByte = IsSingleObjectSelected ?
				CurrentVersionInfo?.Size ?? 0 :
				m_versions.Where(a => a.SelectedVersion != null && a.SelectedVersion.Info != null).Sum(a => a.SelectedVersion.Info.Size);
			FileSize = UtilityFunctions.FormatSize((ulong)FileSizeInByte);
		}

		private void UpdateCreationData()
		{
			// False both for the working version and when SelectedObject is null (null == false is
			// false), so both cases clear all six fields.
			if (SelectedObject?.IsWorkingVersionSelected == false)
			{
				if (CurrentVersionInfo?.Imported != null)
				{
					ImportTime = CurrentVersionInfo?.Imported?.ToLongDateString() + " " + CurrentVersionInfo?.Imported?.ToLongTimeString();
					ImportedBy = CurrentVersionInfo?.ImportedBy;
					ImportedOnBehalf = CurrentVersionInfo?.ImportedOnBehalfOf;
				}
				else
				{
					ImportTime = string.Empty;
					ImportedBy = string.Empty;
					ImportedOnBehalf = string.Empty;
				}
				CreationTime = CurrentVersionInfo?.Created.ToLongDateString() + " " + CurrentVersionInfo?.Created.ToLongTimeString();
				CreatedBy = CurrentVersionInfo?.CreatedBy;
				CreatedOnBehalf = CurrentVersionInfo?.CreatedOnBehalfOf;
			}
			else
			{
				ImportTime = string.Empty;
				ImportedBy = string.Empty;
				ImportedOnBehalf = string.Empty;
				CreationTime = string.Empty;
				CreatedBy = string.Empty;
				CreatedOnBehalf = string.Empty;
			}
		}

		private void UpdateMetadata()
		{
			List<MetadataWrapper> list = [];
			if (IsSingleObjectSelected)
			{
				list = SelectedObject?.FieldData?.Any() == true ? SelectedObject.FieldData.ToList() : list;
			}
			else
			{
				// Merges fields across versions by Id: the first wrapper seen for an Id is kept,
				// and later versions' values are added to it under their selected version id.
				foreach (var item in m_versions)
				{
					if (item.HasMetadata && (item.SelectedVersion != null))
					{
						foreach (var field in item.FieldData)
						{
							var temp = list.Where(a => a.Id.Equals(field.Id)).FirstOrDefault();
							if (temp == null)
							{
								list.Add(field);
							}
							else
							{
								temp.AddFileData(item.SelectedVersionId, field.FieldData, false);
							}
						}
					}
				}
				if (list.Count > 0)
				{
					// Pads every field with an empty value for each version lacking it, e.g. field
					// Y present only on version A gets an empty entry for version B, so each field
					// holds one value per version.
					foreach (var field in list)
					{
						foreach (var item in m_versions.Where(a => !field.Files.Contains(a.SelectedVersionId)))
						{
							field.AddFileData(item.SelectedVersionId, string.Empty, false);
						}
					}
				}
			}
			// Fields with a known folder position come first in position order; the rest follow in
			// merge order.
			var tempOutlineData = list.Where(f => m_metaFieldPositions.ContainsKey(f.Id)).OrderBy(x => m_metaFieldPositions[x.Id]).ToList();
			tempOutlineData.AddRange(list.Where(f => !m_metaFieldPositions.ContainsKey(f.Id)));
			// Subclass wrappers keep their own label color; plain MetadataWrapper instances are
			// set to black.
			tempOutlineData.ForEach((a) => { a.LabelColor = a.GetType().IsSubclassOf(typeof(MetadataWrapper)) ? a.LabelColor : "Black"; });
			// An empty result is published as null rather than an empty array.
			MetaListModel.LineItems = tempOutlineData.Count > 0 ? [.. tempOutlineData] : null;
		}

		private void UpdateAttachedFiles()
		{
			if (FileGroupEditModel != null)
			{
				if (IsSingleObjectSelected)
				{
					// The working version, or no selection, loads group data without a version; a
					// stored version loads its own.
					if ((SelectedObject?.IsWorkingVersionSelected ?? true)) FileGroupEditModel.InitGroupData();
					else FileGroupEditModel.InitGroupData(SelectedObject, true);
				}
				else if (m_versions?.Any() == true)
				{
					// mv means some version has group data, grp means all do, and eqMv means all
					// do and share the first one's key; grp is tested first, so curGroup is not
					// null when Equals runs.
					bool mv = m_versions.Any(a => a.SelectedVersionInfo?.GroupData != null && a.SelectedVersionInfo.GroupData.Length != 0);
					bool grp = m_versions.All(a => a.SelectedVersionInfo?.GroupData != null && a.SelectedVersionInfo.GroupData.Length != 0);

					string curGroup = m_versions[0].SelectedVersionInfo?.GroupData?.GetKey();
					bool eqMv = grp && m_versions.Skip(1).All(a => curGroup.Equals(a.SelectedVersionInfo.GroupData.GetKey()));
					// True in the mixed case, where some have groups but not all share one key,
					// which is shown as differing multi-values; all equal loads the first
					// version's group; none having groups leaves the model untouched.
					if (mv ^ eqMv)
					{
						FileGroupEditModel.EqualMultiValues = false;
						FileGroupEditModel.MultiValues = true;
					}
					else if (eqMv)
					{
						FileGroupEditModel.InitGroupData(m_versions[0], true);
					}
				}
				// A multi-value state counts as having attached files even when Items is empty.
				HasAttachedFiles = FileGroupEditModel.Items?.Any() == true || FileGroupEditModel.MultiValues;
			}
			else
			{
				// Reached only when FileGroupEditModel was never created; logs only if some entry
				// has no Version.
				if (m_versions?.Any(x => x.Version == null) == true) Logging.WriteError("Attached File Group initialization has no version data.");
			}
		}

		private void RefreshVersionData()
		{
			UpdateMetadata();
			UpdateFileSize();
			UpdateCreationData();
			UpdateCurrentVersionDisplay();
			UpdateAttachedFiles();
		}
		private void GetMetafieldSorting()
		{
			// For a field id defined by several parent folders, the first version's folder sets
			// the position and later ones are ignored.
			if (m_metaFieldPositions == null) m_metaFieldPositions = [];
			foreach (var item in m_versions)
			{
				if (item.ParentFolder?.FolderInfo?.Fields?.Any() == true)
				{
					foreach (var field in item.ParentFolder.FolderInfo.Fields)
					{
						if (!m_metaFieldPositions.ContainsKey(field.FieldId)) m_metaFieldPositions.Add(field.FieldId, field.Position);
					}
				}
			}
		}
		#endregion

		VersionPropertiesObjectModel[] m_versions;
		Dictionary<string, int> m_metaFieldPositions;

		private readonly IParentWindow m_parentWindow;
	}
}
