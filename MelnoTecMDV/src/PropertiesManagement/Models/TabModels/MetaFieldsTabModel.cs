using TorroNix.FieldManagement.Models;
using TorroNix.FieldManagement.Views;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using DevExpress.Mvvm.DataAnnotations;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using D = MelnoTec.DMS.Connection.Types;
using PropertiesObjectModelType = TorroNix.PropertiesManagement.Models.ObjectModels.FolderGroupPropertiesObjectModel;
using TorroNix.PropertiesManagement.Models.ObjectModels;

namespace TorroNix.PropertiesManagement.Models.TabModels
{
	/// <summary>
	/// View model for the metadata tab of one or more folders; the edited field list is shared and,
	/// on commit, written identically to every folder that can save changes.
	/// </summary>
	internal class MetaFieldsTabModel : PropertiesTabModelBase, System.IDisposable
	{
		#region .. data members ..
		private IFolderPropertyObjectModel[] m_Folders;
		private IParentWindow m_ParentWindow;
		private PropertiesObjectModelType m_FolderGroup;
		private D.FolderField[] m_InitialFields;
		private bool m_ApplyParentFields;
		private bool m_InitialFromFilename;
		private string m_InitialFilenameRegex;

		private SystemConnection m_connection;

		private static string s_DifferentValues = tr._("[...]");

		#endregion

		#region .. construction / destruction ..

		internal MetaFieldsTabModel(IParentWindow parentWindow, PropertiesObjectModelType folderGroup)
		{
			m_ParentWindow = parentWindow;
			m_FolderGroup = folderGroup;
			m_Folders = folderGroup?.Folders?.ToArray() ?? new IFolderPropertyObjectModel[0];
			IsReadOnly =
				m_Folders.FirstOrDefault()?.Connection == null ||
				m_Folders.Any(a => !a.CanSaveChanges);
			// We use the folder with the existing meta data for now
			Connection = m_Folders.FirstOrDefault()?.Connection;
			ShowTransferToChilds = m_Folders.Any(a => a.FolderInfo.NumFolders > 0);

			if (Connection != null)
			{
				HasFolderConfiguration = true;
				OldFieldDefinition = false;
			}
			else
			{
				HasFolderConfiguration = false;
				OldFieldDefinition = true;
			}

			Name = tr._("Metadata");
			SelectedFields = new ObservableCollection<MetaFieldModel>();
			Fields = new ObservableCollection<MetaFieldModel>();
			SelectedFields.CollectionChanged += SelectedFields_CollectionChanged;

			ReloadData();
		}

		#endregion

		#region .. properties ..

		internal override bool HasChanges
		{
			get
			{
				// Field comparisons are skipped when differing folder configurations are shown,
				// because Fields then holds no editable list.
				if (!MultiFieldValues)
				{
					// m_ApplyParentFields alone marks the tab dirty, so fields shown from a common
					// parent are saved to the folders even if the user edits nothing.
					if (Fields.Any(a => a.HasChanges || a.Added) ||
						m_InitialFields.Length != Fields.Count ||
						m_ApplyParentFields)
					{
						// Something has been changed
						return true;
					}
					for (int i = 0; i < Fields.Count; i++)
					{
						var field = m_InitialFields.FirstOrDefault(a => a.FieldId == Fields[i].MetadataField.Id);
						// A field missing from the initial list gives a null position, which never
						// equals i, so it counts as a change even if the count matched.
						if (i != field?.Position)
						{
							// Filed order has changed
							return true;
						}
					}
				}
				if (FromFilename)
				{
					// The "[...]" marker from differing folder regexes counts as the initial
					// value, so only a real edit of the pattern marks a change.
					if (m_InitialFilenameRegex != FilenameRegex)
					{
						return true;
					}
				}
				else if (FromFilename != m_InitialFromFilename)
				{
					return true;
				}
				// Pushing to child folders is always treated as a change so the commit runs even
				// when nothing else differs.
				if (TransferToChilds)
				{
					return true;
				}
				return false;
			}
		}
		internal override bool CheckData()
		{
			if (FromFilename)
			{
				if (string.IsNullOrEmpty(FilenameRegex))
				{
					return false;
				}
			}
			return true;
		}

		internal override bool CommitData()
		{
			// Read-only tabs report success without touching any folder, so saving other tabs is
			// not blocked.
			if (IsReadOnly)
			{
				// Nothing is changeable so return not changed data
				return true;
			}
			// With differing configurations shown, folder field lists stay untouched and only the
			// filename setting and child push are written.
			if (!MultiFieldValues)
			{
				var newFields = new System.Collections.Generic.List<D.FolderField>();
				lock (Fields)
				{
					int position = 0;
					foreach (var field in Fields)
					{
						var newField = new D.FolderField();
						newField.FieldId = field.MetadataField.Id;
						// Positions are rewritten from 0 in list order, so reordering in the list
						// is what defines the saved order.
						newField.Position = position;
						newField.Flags = field.Flags;
						newField.DefaultValue = field.DefaultValue;
						newFields.Add(newField);
						position++;
					}
				}
				foreach (var folder in m_Folders)
				{
					if (folder.CanSaveChanges)
					{
						// Each folder gets its own array and its own FolderField objects, so the
						// FolderId loop only touches this folder's fields.
						folder.FolderInfo.Fields = newFields.Select(f => new D.FolderField { FieldId = f.FieldId, Position = f.Position, Flags = f.Flags, DefaultValue = f.DefaultValue }).ToArray();
						foreach (var field in folder.FolderInfo.Fields)
						{
							field.FolderId = folder.FolderInfo.Id;
						}
					}
				}
			}
			foreach (var folder in m_Folders)
			{
				if (folder.CanSaveChanges)
				{
					// An empty pattern is saved as null, which clears filename filling even if the
					// checkbox stays on; CheckData rejects that case first.
					if (FromFilename && !string.IsNullOrEmpty(FilenameRegex))
					{
						folder.FolderInfo.SetFilenameRegex(FilenameRegex);
					}
					else
					{
						folder.FolderInfo.SetFilenameRegex(null);
					}
				}
			}

			if (m_FolderGroup != null)
			{
				m_FolderGroup.PushMetadataToChilds = TransferToChilds;
			}

			return base.CommitData();
		}

		internal override void ReloadData()
		{
			// Field data is loaded before the filename settings because reloading fields can
			// change MultiFieldValues.
			InternalReloadFieldsData(true);

			// FromFilename & Regex
			bool allEqual = true;
			if (m_Folders.Count() > 1)
			{
				// Folders whose regex differs from the first show the "[...]" marker; with one
				// folder the first folder's regex is taken directly.
				allEqual = !m_Folders.Any(
					info => 
						info?.FolderInfo?.GetFilenameRegex() != m_Folders.First()?.FolderInfo?.GetFilenameRegex()
				);
			}
			m_InitialFilenameRegex = string.Empty;
			if (allEqual)
			{
				var info = m_Folders.FirstOrDefault();
				if (info != null)
				{
					m_InitialFilenameRegex = info.FolderInfo.GetFilenameRegex() ?? string.Empty;
				}
			}
			else
			{
				m_InitialFilenameRegex = s_DifferentValues;
			}
			// A marker value is non-empty, so allEqual is required here to keep differing regexes
			// from enabling filename filling.
			m_InitialFromFilename = allEqual && !string.IsNullOrEmpty(m_InitialFilenameRegex);
			FromFilename = m_InitialFromFilename;
			FilenameRegex = m_InitialFilenameRegex;
		}

		/// <summary>
		/// Internal reloading of fields data.
		/// </summary>
		/// <param name="setMultiValues">If true sets the MultiFieldValues and EqualFieldValues otherwise not.</param>
		private void InternalReloadFieldsData(bool setMultiValues)
		{
			lock (Fields)
			{
				Fields.Clear();
				SelectedFields.Clear();
				m_InitialFields = new D.FolderField[0];
				m_ApplyParentFields = false;
				// The choice between multiple configurations is only offered for several editable
				// folders.
				HasMultiFieldValues = m_Folders.Count() > 1 && !IsReadOnly;
				bool equalFields = true;
				var firstFolder = m_Folders.FirstOrDefault();
				if (m_Folders.Count() == 1)
				{
					// With one folder the fields are always shown as its own, even if empty.
					SetFields(firstFolder.FolderInfo.Fields);
				}
				else if (firstFolder != null)
				{
					equalFields = !m_Folders.Any(a => !FieldsEqual(firstFolder.FolderInfo.Fields, a.FolderInfo.Fields));
					if (equalFields)
					{
						SetFields(firstFolder.FolderInfo.Fields);
					}
					else if (!MultiFieldValues)
					{
						// Lookup whether the parent has the same metadata this
						// could be the case if we view only childs of a valid folder.
						if (m_Folders.All(a => !string.IsNullOrEmpty(a.ParentFolderInfo?.Id)))
						{
							if (m_Folders.AllEqual(a => a.ParentFolderInfo.Id))
							{
								if (firstFolder.ParentFolderInfo != null)
								{
									SetFields(firstFolder.ParentFolderInfo.Fields);
									m_ApplyParentFields = true;
								}
							}
						}
					}
				}
				// Called from the MultiFieldValues setter with false, which avoids setting that
				// property again and looping.
				if (setMultiValues)
				{
					// Differing folders start in the multi-value view unless the parent's fields
					// were applied.
					MultiFieldValues = !equalFields && !m_ApplyParentFields;
				}
				EqualFieldValues = equalFields;
			}
		}

		/// <summary>
		/// Called after fields data is known.
		/// </summary>
		private void SetFields(D.FolderField[] fields)
		{
			// Without a connection no field can be resolved, so the list stays empty and
			// m_InitialFields stays empty too.
			if (Connection != null)
			{
				foreach (var field in fields ?? new D.FolderField[0])
				{
					Fields.Add(
						new MetaFieldModel(
							this,
							Connection.GetField(field.FieldId),
							field.Flags,
							field.DefaultValue,
							false
						)
					);
				}
				if (Fields.Count > 0)
				{
					SelectedFields.Add(Fields[0]);
				}
				// Kept as loaded so HasChanges can compare count, ids and positions later.
				m_InitialFields = fields ?? new D.FolderField[0];
			}
		}

		/// <summary>
		/// Returns whether there is not a single field value or if all are multiple.
		/// </summary>
		public bool HasMultiFieldValues
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}
		/// <summary>
		/// Returns whether there MultiFieldLabel is displayed, normally this is true if all fields
		/// are different.
		/// </summary>
		public bool MultiFieldValues
		{
			get => GetValue<bool>();
			set
			{
				// Only a real change reloads the fields; reloading drops any unsaved field edits.
				if (SetValue(value))
				{
					InternalReloadFieldsData(false);
					if (value)
					{
						// Don't allow pushing metadata to childs because
						// this is confusing for the user.
						TransferToChilds = false;
					}
				}
				RaisePropertiesChanged(new string[] {
					nameof(ShowMultiFieldValuesLabel), nameof(EnableFieldInput), nameof(TransferToChildsEnabled) });
			}
		}
		/// <summary>
		/// Returns whether all fields are of greater than one, or only one file is selected.
		/// </summary>
		public bool EqualFieldValues
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}
		/// <summary>
		/// Returns whether field content is allowed to be edited.
		/// </summary>
		public bool EnableFieldInput => !IsReadOnly && !ShowMultiFieldValuesLabel && SelectedFields.Count > 0;
		/// <summary>
		/// Returns whether the MultiFieldValuesLabel should be visible.
		/// </summary>
		public bool ShowMultiFieldValuesLabel => !EqualFieldValues && MultiFieldValues;

		/// <summary>
		/// Returns whether the Metadata is filled from the filename.
		/// </summary>
		public bool FromFilename
		{
			get => GetValue<bool>();
			set
			{
				SetValue(value);
				// Turning on filename filling clears the "[...]" marker so it is not saved as a
				// pattern.
				if (value && FilenameRegex == s_DifferentValues)
				{
					FilenameRegex = string.Empty;
				}
				RaisePropertiesChanged(new[] {nameof(FilenameRegexEnabled)});
			}
		}
		/// <summary>
		/// Returns the filename regular expression for filling metadata.
		/// </summary>
		public string FilenameRegex
		{
			get => GetValue<string>();
			set => SetValue(value);
		}
		/// <summary>
		/// Returns whether the regex field should be editable. This is the case if the
		/// filename regex checkbox is enabled and the data is not read only.
		/// </summary>
		public bool FilenameRegexEnabled => FromFilename && !IsReadOnly;
		/// <summary>
		/// Returns whether metadata configuration should be copied to folder childs.
		/// </summary>
		public bool TransferToChilds
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}
		/// <summary>
		/// Returns whether TransferToChilds should be shown, this is the case if one of the
		/// folders has child folders.
		/// </summary>
		public bool ShowTransferToChilds
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}
		/// <summary>
		/// Returns whether TransferToChilds is allowed to be enabled, normally this is only
		/// allowed if metadata does not contain multiple selections and childs exist.
		/// </summary>
		public bool TransferToChildsEnabled => !MultiFieldValues && !IsReadOnly && m_FolderGroup?.HasChildFolder == true;
		/// <summary>
		/// Returns true if the current folder has it's own metadata configuration,
		/// otherwise false if it is missing.
		/// </summary>
		public bool HasFolderConfiguration
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}
		public bool OldFieldDefinition
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}
		/// <summary>
		/// Returns the currently selected fields.
		/// </summary>
		public ObservableCollection<MetaFieldModel> SelectedFields
		{
			get => GetValue<ObservableCollection<MetaFieldModel>>();
			set => SetValue(value);
		}
		/// <summary>
		/// Returns all fields.
		/// </summary>
		public ObservableCollection<MetaFieldModel> Fields
		{
			get => GetValue<ObservableCollection<MetaFieldModel>>();
			set => SetValue(value);
		}

		/// <summary>
		/// Returns the system connection, may be null if no connection is available.
		/// </summary>
		internal SystemConnection Connection
		{
			get => m_connection;
			private set
			{
				if (m_connection != null)
				{
					WeakEventManager<SystemConnection, DMSItemNotificationEventArgs>.RemoveHandler(m_connection, nameof(m_connection.DmsItemNotification), ItemNotifications);
				}
				m_connection = value;
				// Read-only tabs do not follow server changes; the old handler is removed first so
				// a connection is never subscribed twice.
				if (m_connection != null && !IsReadOnly)
				{
					WeakEventManager<SystemConnection, DMSItemNotificationEventArgs>.AddHandler(m_connection, nameof(m_connection.DmsItemNotification), ItemNotifications);
				}
			}
		}

		#endregion

		#region .. commands ..

		[Command]
		public void AddFields()
		{
			var dialog = new FieldManagement.Views.FieldManagement();
			var model = new FieldManagementModel(new WpfParentWindow(dialog), Connection, FieldManagementModel.ManagementViewMode.MultiSelection)
			{
				BlockedForSelection = Fields.Select(f => f.MetadataField.Id).ToArray()
			};
			dialog.DataContext = model;

			m_ParentWindow.HostDialog(dialog);

			if (model.SelectedResult)
			{
				// -1 means append at the end; otherwise new fields go after the highest selected
				// index, keeping the order the dialog returned.
				int pos = -1;
				if (SelectedFields.Count > 0)
				{
					// Insert after last field
					pos = SelectedFields.Select(sf => Fields.IndexOf(sf)).Max();
				}
				SelectedFields.Clear();
				foreach (var field in model.SelectedItems.Select(id => Connection.GetField(id)))
				{
					var metaField = new MetaFieldModel(this, field, FieldFlags.None, null, true);
					// Inserting after the last item is the same as appending, so Add is used to
					// keep the index in range.
					if (pos == -1 || pos >= Fields.Count - 1)
					{
						Fields.Add(metaField);
						pos = Fields.Count - 1;
					}
					else
					{
						Fields.Insert(pos + 1, metaField);
						pos++;
					}
					SelectedFields.Add(metaField);
				}
			}
		}
		public bool CanAddFields()
		{
			return !MultiFieldValues && !IsReadOnly;
		}

		[Command]
		public void RemoveFields()
		{
			int index = 0;
			var fields = SelectedFields.ToArray();
			SelectedFields.Clear();
			foreach (var field in fields)
			{
				// Only the index of the last removed field is kept; the next field there, or the
				// new last field, becomes the selection.
				index = Fields.IndexOf(field);
				Fields.Remove(field);
			}
			try
			{
				if (Fields.Count > 0)
				{
					if (index >= Fields.Count)
					{
						index = Fields.Count - 1;
					}
					SelectedFields.Add(Fields[index]);
				}
			}
			catch (System.Exception ex)
			{
				Logging.WriteException(ex);
			}
		}
		public bool CanRemoveFields()
		{
			return SelectedFields.Count > 0 && !MultiFieldValues && !IsReadOnly;
		}

		#endregion

		#region .. connection events ..

		private void ItemNotifications(object sender, DMSItemNotificationEventArgs e)
		{
			foreach (var notification in e.Notifications)
			{
				switch (notification.Type)
				{
					case DMSItemNotification.NotificationType.ItemRemoved:
						ItemRemoved(notification);
						break;
					case DMSItemNotification.NotificationType.ItemChanged:
						ItemChanged(notification);
						break;
				}
			}
		}

		private void ItemChanged(DMSItemNotification e)
		{
			var notification = e;
			lock (Fields)
			{
				// Only the cached field definition is marked stale; the list and its order stay as
				// they are.
				var field = Fields.FirstOrDefault(a => a.MetadataField.Id == notification.ItemId);
				if (field != null)
				{
					field.MetadataField.NeedsUpdate = true;
				}
			}
		}

		private void ItemRemoved(DMSItemNotification e)
		{
			lock (Fields)
			{
				// Copied to an array because the loop removes from the collection it filters.
				foreach (var field in Fields.Where(a => a.MetadataField.Id == e.ItemId).ToArray())
				{
					if (SelectedFields.Contains(field))
					{
						SelectedFields.Remove(field);
					}
					Fields.Remove(field);
				}
			}
		}

		#endregion

		#region .. private helpers ..

		internal static bool FieldsEqual(D.FolderField[] a, D.FolderField[] b)
		{
			// Two null arrays count as equal; null and an empty array do not.
			if (a == null || b == null)
			{
				// Both fields should be set or omitted
				return a == b;
			}
			if (a.Length != b.Length)
			{
				// Count should be equal
				return false;
			}
			for (int i = 0; i < a.Length; i++)
			{
				// Default values are not compared, so folders differing only in defaults are shown
				// as equal and take the first folder's defaults.
				if (a[i].FieldId != b[i].FieldId ||
					a[i].Flags != b[i].Flags ||
					a[i].Position != b[i].Position)
				{
					// Fields are not equal
					return false;
				}
			}
			return true;
		}

		private void SelectedFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertiesChanged(new[] {
				nameof(SelectedName), nameof(SelectedType), nameof(SelectedOptional), nameof(SelectedContinue),
				nameof(SelectedDefault), nameof(EnableFieldInput) });
		}

		public string SelectedName
		{
			get
			{
				// An empty selection shows blank or false instead of the "[...]" marker for mixed
				// values.
				if (SelectedFields.Count() == 0)
				{
					return string.Empty;
				}
				return SelectedFields.AllOrDefault(tr._("[...]"), a => a.Name);
			}
		}
		public string SelectedType
		{
			get
			{
				if (SelectedFields.Count() == 0)
				{
					return string.Empty;
				}
				return SelectedFields.AllOrDefault(tr._("[...]"), a => a.FieldType);
			}
		}
		public bool? SelectedOptional
		{
			get
			{
				if (SelectedFields.Count() == 0)
				{
					return false;
				}
				return SelectedFields.AllOrDefault<MetaFieldModel, bool?>(null, a => a.Optional);
			}
			set
			{
				// Null is the mixed state of a three-state checkbox and changes no field.
				if (value != null)
				{
					foreach (var field in SelectedFields)
					{
						field.Optional = (bool)value;
					}
				}
			}
		}
		public bool? SelectedContinue
		{
			get
			{
				if (SelectedFields.Count() == 0)
				{
					return false;
				}
				return SelectedFields.AllOrDefault<MetaFieldModel, bool?>(null, a => a.Continue);
			}
			set
			{
				if (value != null)
				{
					foreach (var field in SelectedFields)
					{
						field.Continue = (bool)value;
					}
				}
			}
		}
		public string SelectedDefault
		{
			get
			{
				if (SelectedFields.Count() == 0)
				{
					return string.Empty;
				}
				// Null and empty defaults both compare as empty, so they do not give a mixed
				// value; a real mix returns null.
				return SelectedFields.AllOrDefault<MetaFieldModel, string>(null, a => !string.IsNullOrEmpty(a.DefaultValue) ? a.DefaultValue : string.Empty);
			}
			set
			{
				foreach (var field in SelectedFields)
				{
					field.DefaultValue = value;
				}
			}
		}

		#endregion

		#region .. IDisposable ..

		public void Dispose()
		{
			if (m_connection != null)
			{
				WeakEventManager<SystemConnection, DMSItemNotificationEventArgs>.RemoveHandler(m_connection, nameof(m_connection.DmsItemNotification), ItemNotifications);
			}
		}

		#endregion
	}
}
