/*
 * Holds the JSON-persisted settings for an Office link that creates an entry with a file through a
 * chosen action, checks them, and turns them into runtime models. Init receives the available
 * actions and mail fields, then picks the action whose name matches ActionName, or the first one
 * if asked. Setting Action splits that action's mail fields into data fields and file-target
 * fields, then builds the Fields mappings from the stored FieldData. SaveFields writes the
 * mappings back into FieldData in a format chosen by Version, and GetActionLinkModel reads that
 * format back into plain key/value pairs.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.CodeParser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ERPOfficeActionLinkModel : ClientPlugin.Base.BindableClass, IERPOfficeActionLinkModel
	{
		private const string c_ActionName = "create_file_entry";
		public const int CurrentVersion = 1;

		/// <summary>
		/// Newtonsoft collects JSON properties this class does not declare here when loading and
		/// writes them out again when saving, so they survive a load-save round trip.
		/// </summary>
		[JsonExtensionData]
		public IDictionary<string, JToken> AdditionalData;

		/// <summary>
		/// SaveFields does nothing until InitFields has run, so saving a model that was never given
		/// its actions leaves FieldData untouched instead of clearing it.
		/// </summary>
		private bool m_FieldsInitialized = false;
		private List<OfficeField> m_documentFields;

		/// <summary>
		/// Version is not set here, so a new instance starts at 0 and uses the plain-string
		/// FieldData format unless JSON or a caller sets it.
		/// </summary>
		public ERPOfficeActionLinkModel()
		{
			FieldData = new Dictionary<string, string>();
			Name = string.Empty;
			FileName = "%DOCUMENTNAME%";
			ApplyToWord = true;
			ApplyToExcel = true;
			ApplyToPowerPoint = true;
			CreateCheckout = true;
			ShowEditDialog = false;
		}

		/// <summary>
		/// These types, plus TABLE, count as data fields. The ARR_* names stand in 011 for the server's
		/// types by the storage each implies (text, numbers, dates, references, ...). DOCUMENT fields
		/// are listed as file targets instead (ARR_BLOB and ARR_XMLDOC equal DOCUMENT, so such fields
		/// are file targets too), and every other type is ignored.
		/// </summary>
		private static readonly ERPDataType[] SupportedFieldTypes = new ERPDataType[]
		{
			ERPDataType.ARR_BLOB,
			ERPDataType.ARR_BOOL,
			ERPDataType.ARR_DATE,
			ERPDataType.ARR_DECIMAL,
			ERPDataType.ARR_INT,
			ERPDataType.ARR_LINK,
			ERPDataType.ARR_LISTBOX,
			ERPDataType.ARR_STRING,
			ERPDataType.ARR_TIME,
			ERPDataType.ARR_XML,
			ERPDataType.ARR_XMLDOC,
		};

		/// <summary>
		/// Selects the FieldData format: 0 stores each value as a plain string, and any other
		/// number stores a serialized ERPFieldDataInfo for each field.
		/// </summary>
		[JsonProperty]
		public int Version { get; set; }

		[JsonProperty]
		public string Name
		{
			get { return GetProperty(() => Name); }
			set
			{
				if (SetProperty(() => Name, value))
					CheckData();
			}
		}

		[JsonProperty]
		public string FileFieldName
		{
			get { return GetProperty(() => FileFieldName); }
			set
			{
				if (SetProperty(() => FileFieldName, value))
					CheckData();
			}
		}

		[JsonProperty]
		public bool ShowEditDialog
		{
			get { return GetProperty(() => ShowEditDialog); }
			set { SetProperty(() => ShowEditDialog, value); }
		}

		[JsonProperty]
		public string FileName
		{
			get { return GetProperty(() => FileName); }
			set
			{
				if (SetProperty(() => FileName, value))
					CheckData();
			}
		}

		/// <summary>
		/// Maps a target field name to its stored value. It is the persisted form of Fields and is
		/// only rewritten by SaveFields.
		/// </summary>
		[JsonProperty]
		public Dictionary<string, string> FieldData
		{
			get { return GetProperty(() => FieldData); }
			private set { SetProperty(() => FieldData, value); }
		}

		[JsonProperty]
		public bool ApplyToWord
		{
			get { return GetProperty(() => ApplyToWord); }
			set
			{
				if (SetProperty(() => ApplyToWord, value))
					CheckData();
			}
		}

		[JsonProperty]
		public bool ApplyToExcel
		{
			get { return GetProperty(() => ApplyToExcel); }
			set
			{
				if (SetProperty(() => ApplyToExcel, value))
					CheckData();
			}
		}

		[JsonProperty]
		public bool ApplyToPowerPoint
		{
			get { return GetProperty(() => ApplyToPowerPoint); }
			set
			{
				if (SetProperty(() => ApplyToPowerPoint, value))
					CheckData();
			}
		}

		[JsonProperty]
		public bool CreateCheckout
		{
			get { return GetProperty(() => CreateCheckout); }
			set { SetProperty(() => CreateCheckout, value); }
		}

		[JsonProperty]
		public string ActionName
		{
			get { return GetProperty(() => ActionName); }
			set { SetProperty(() => ActionName, value); }
		}

		/// <summary>
		/// Not serialized; InitFields rebuilds it, and it is null rather than empty when there are
		/// no data fields.
		/// </summary>
		public OfficeFieldMapping[] Fields
		{
			get { return GetProperty(() => Fields); }
			private set { SetProperty(() => Fields, value); }
		}

		/// <summary>
		/// Each mapping receives its field info, the saved FieldData and Version so it can restore
		/// its own state, plus the sorted mail fields to choose from.
		/// </summary>
		private void InitFields(IEnumerable<OfficeFieldInfo> fieldInfos, IEnumerable<OfficeField> mailFields)
		{
			this.Fields = null;
			if (fieldInfos != null)
			{
				Fields = fieldInfos.Select(a => new OfficeFieldMapping(a, FieldData, Version, mailFields)).ToArray();
				if (Fields.Length == 0)
					Fields = null;
			}
			m_FieldsInitialized = true;
		}

		public void SaveFields()
		{
			if (m_FieldsInitialized)
			{
				// Clearing first means entries for fields that are no longer mapped are dropped.
				// Version 0 example: a non-text mapping to field "Customer" is stored as
				// "%Customer%".
				FieldData.Clear();
				if (Fields != null)
				{
					if (Version == 0)
					{
						foreach (var field in Fields.Where(a => !string.IsNullOrEmpty(a.Field)))
						{
							string value = null;
							if (field.IsText)
								value = field.Text;
							else
								value = "%" + field.Field + "%";
							FieldData[field.FieldInfo.FieldName] = value;
						}
					}
					else
					{
						// Reference fields without a reference expression are left out entirely,
						// so they vanish from FieldData.
						foreach (var field in Fields.Where(a => !string.IsNullOrEmpty(a.Field) && (!a.IsReferenceField || !string.IsNullOrEmpty(a.ReferenceExpression))))
						{
							var info = new ERPFieldDataInfo()
							{
								IsText = field.IsText,
								Field = field.Field,
								Text = field.Text,
								ReferenceExpression = field.ReferenceExpression,
							};
							FieldData[field.FieldInfo.FieldName] = JsonConvert.SerializeObject(info);
						}
					}
				}
			}
		}

		/// <summary>
		/// The application flags are combined with OR: with Word and Excel enabled and PowerPoint
		/// off, Application is Word|Excel.
		/// </summary>
		internal OfficeActionLinkModel GetActionLinkModel()
		{
			var model = new OfficeActionLinkModel();
			model.Name = Name;
			model.FileName = FileName;
			model.Application = 0;
			if (ApplyToWord)
				model.Application |= OfficeApplication.Word;
			if (ApplyToExcel)
				model.Application |= OfficeApplication.Excel;
			if (ApplyToPowerPoint)
				model.Application |= OfficeApplication.PowerPoint;
			model.CreateCheckout = CreateCheckout;
			model.FieldData.Clear();
			foreach (var fieldItem in FieldData)
			{
				if (Version == 0)
					model.FieldData[fieldItem.Key] = fieldItem.Value;
				else
				{
					// A value that is not valid JSON, such as one written in the Version 0 format,
					// makes deserialization throw, and the raw string is copied unchanged.
					try
					{
						var info = JsonConvert.DeserializeObject<ERPFieldDataInfo>(fieldItem.Value);
						if (info != null)
						{
							string value;
							if (info.IsText)
								value = info.Text;
							else
								value = "%" + info.Field + "%";
							string key = fieldItem.Key;
							// A reference expression becomes part of the key as
							// "FieldName:Expression" (CreateEntryWithFileAction splits it there),
							// so the same field name can appear once for each expression.
							if (!string.IsNullOrEmpty(info.ReferenceExpression))
								key = key + ":" + info.ReferenceExpression;
							model.FieldData[key] = value;
						}
						else
							model.FieldData[fieldItem.Key] = fieldItem.Value;
					}
					catch
					{
						model.FieldData[fieldItem.Key] = fieldItem.Value;
					}
				}
			}
			return model;
		}

		/// <summary>
		/// The payload carries only the view, file field, dialog flag and action name; FieldData is
		/// not part of it.
		/// </summary>
		internal byte[] GenerateLinkData(ConnectionAddon addon, int viewId)
		{
			var actionConfig = new ExternalActions.CreateEntryWithFileAction.CreateEntryWithFileActionConfig
			{
				ViewId = viewId,
				FileFieldName = FileFieldName,
				ShowEditDialog = ShowEditDialog,
				ActionName = ActionName,
			};
			return addon.ActionManager.GenerateLinkData(ExternalActions.CreateEntryWithFileAction.ACTION_NAME, JsonConvert.SerializeObject(actionConfig));
		}

		public string ErrorString
		{
			get { return GetProperty(() => ErrorString); }
			set { SetProperty(() => ErrorString, value); }
		}

		public bool HasError
		{
			get { return GetProperty(() => HasError); }
			set { SetProperty(() => HasError, value); }
		}

		/// <summary>
		/// The checks run in order and the first failure wins, so only one message is shown at a
		/// time. A value of only whitespace counts as missing.
		/// </summary>
		private void CheckData()
		{
			if (string.IsNullOrEmpty(Name?.Trim()))
			{
				ErrorString = tr._("Es wurde kein Name für den Link angegeben.");
				HasError = true;
				return;
			}
			if (string.IsNullOrEmpty(FileName?.Trim()))
			{
				ErrorString = tr._("Es wurde kein Dateiname angegeben.");
				HasError = true;
				return;
			}
			if (string.IsNullOrEmpty(ActionName?.Trim()))
			{
				ErrorString = tr._("Es wurde kein Actionname angegeben.");
				HasError = true;
				return;
			}
			ErrorString = string.Empty;
			HasError = false;
		}

		public OfficeFieldInfo[] DataFieldInfos
		{
			get { return GetProperty(() => DataFieldInfos); }
			set { SetProperty(() => DataFieldInfos, value); }
		}

		public IEnumerable<OfficeFieldInfo> DocumentFields
		{
			get { return GetProperty(() => DocumentFields); }
			set { SetProperty(() => DocumentFields, value); }
		}

		private IList<OfficeActionDescription> m_Actions;

		public IEnumerable<OfficeActionDescription> Actions
		{
			get { return m_Actions; }
		}

		public OfficeActionDescription Action
		{
			get { return GetProperty(() => Action); }
			set
			{
				// ActionName is copied before CheckData so the check sees the new action, and the
				// field arrays are rebuilt for it afterwards.
				if (SetProperty(() => Action, value))
				{
					ActionName = value?.ActionName;
					CheckData();
					InitFieldArrays();
				}
			}
		}

		/// <summary>
		/// m_documentFields must be filled before Action is assigned, because InitFieldArrays
		/// passes it to InitFields. actions must not be null, since FirstOrDefault throws on null.
		/// If nothing matches and selectFirstAction is false, Action becomes null.
		/// </summary>
		internal void Init(IList<OfficeActionDescription> actions, IEnumerable<OfficeField> mailFields, bool selectFirstAction)
		{
			m_Actions = actions;

			m_documentFields = new List<OfficeField>();
			if (mailFields != null)
			{
				m_documentFields.AddRange(mailFields);
				m_documentFields.Sort(OfficeField.Compare);
			}

			var action = m_Actions.FirstOrDefault(a => a.ActionName == ActionName);
			if (action == null && selectFirstAction)
				action = m_Actions.FirstOrDefault();
			Action = action;
		}

		/// <summary>
		/// Remembers the action the arrays were built for, so repeated calls for the same action
		/// keep the current Fields and any unsaved edits in them.
		/// </summary>
		private OfficeActionDescription m_InititializedWithAction;

		private void InitFieldArrays()
		{
			if (this.Action == m_InititializedWithAction)
				return;
			var dataFields = new List<OfficeFieldInfo>();
			var documentFields = new List<OfficeFieldInfo>();
			if (this.Action != null && this.Action.MailFields != null)
			{
				foreach (var info in Action.MailFields)
				{
					if (info.FieldType == ERPDataType.DOCUMENT)
						documentFields.Add(info);
					else if (info.FieldType == ERPDataType.TABLE || SupportedFieldTypes.Contains(info.FieldType))
						dataFields.Add(info);
				}
			}
			if (dataFields.Count > 0)
				this.DataFieldInfos = dataFields.ToArray();
			else
				this.DataFieldInfos = null;

			this.DocumentFields = documentFields.ToArray();

			// A stored file field is kept if it names a document field or if there are none.
			// Example: "Scan" with document fields "Contract" and "Invoice" is cleared, then
			// becomes "Contract"; with no document fields, an empty name stays null.
			if (!string.IsNullOrEmpty(FileFieldName) && DocumentFields.Count() > 0 && !DocumentFields.Any(df => df.InternalName == FileFieldName))
				FileFieldName = null;
			if (string.IsNullOrEmpty(FileFieldName))
				FileFieldName = DocumentFields.FirstOrDefault()?.InternalName;

			// This is set before InitFields so the arrays count as built for this action.
			m_InititializedWithAction = this.Action;

			InitFields(DataFieldInfos, m_documentFields);
		}

		/// <summary>
		/// The sorted copy of the mail fields passed to Init; it is null before Init runs.
		/// </summary>
		public IEnumerable<OfficeField> DocFields
		{
			get { return m_documentFields; }
		}

		public bool HasDocumentFields
		{
			// This is false when DocumentFields is null or when every entry has an empty
			// InternalName.
			get { return DocumentFields?.Any(a => !string.IsNullOrEmpty(a.InternalName)) ?? false; }
		}
	}
}
