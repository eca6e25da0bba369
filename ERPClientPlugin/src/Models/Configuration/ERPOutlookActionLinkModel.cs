/*
 * Holds one configured Outlook link that creates an ERP entry with a file, as a bindable view
 * model that is also saved as JSON. Init takes the available actions and mail fields and selects
 * an Action. Setting Action copies its name, revalidates, and sorts the action's fields into data,
 * directory and document lists. The data fields are then turned into mapping rows in Fields, built
 * against the stored FieldData. SaveFields writes the edited rows back into FieldData in a format
 * chosen by Version. GetActionLinkModel flattens FieldData for the add-in, and GenerateLinkData
 * packs the file and directory settings into link bytes.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.ExternalActions;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using BindableClass = MelnoTec.DMS.ClientPlugin.Base.BindableClass;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
  /// <summary>
  /// Only members marked JsonProperty are written, so the computed and UI-only members (Fields,
  /// field lists, commands, error state) are not saved.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  public class ERPOutlookActionLinkModel : BindableClass, IERPOfficeActionLinkModel
  {
    private const string c_ActionName = "create_file_entry";

    public const int CurrentVersion = 1;

    /// <summary>
    /// Collects JSON properties that match no member on read and writes them back on save, so
    /// unknown settings survive a load and save.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JToken> AdditionalData;

    /// <summary>
    /// Defaults apply the link to the mail only, not to attachments, without an edit dialog, and
    /// with the file name "&amp;File".
    /// </summary>
    public ERPOutlookActionLinkModel()
    {
      FieldData = new Dictionary<string, string>();
      Name = String.Empty;
      FileName = "&File";
      SaveAsMsg = false;
      ApplyToMail = true;
      ApplyToAttachment = false;
      ShowEditDialog = false;

      // Each command's Can predicate disables it while the field name it clears is empty.
      ClearFileFieldCommand = new DelegateCommand(PerformClearFileFieldName, CanPerformClearFileFieldName);
      ClearAttachmntDirCommand = new DelegateCommand(PerformClearAttachmntDir, CanPerformClearAttachmntDir);
    }

    /// <summary>
    /// Value types a plain data mapping row may have. InitFieldArrays also accepts REFERENCE, and
    /// sends FILE and DIRECTORY fields to their own lists.
    /// </summary>
    private static readonly ERPDataType[] SupportedFieldTypes =
      new[]
      {
        ERPDataType.DECIMAL, ERPDataType.STRING_ERP, ERPDataType.FREE_TEXT, ERPDataType.DATE, ERPDataType.DATETIME, ERPDataType.INTEGER,
        ERPDataType.NUMBER, ERPDataType.EMAIL, ERPDataType.BIGSTRING_ERP, ERPDataType.STRING, ERPDataType.UNICODE_STRING
      };

    #region Properties

    /// <summary>
    /// Selects the FieldData format: 0 stores plain strings, and any other value stores one
    /// JSON-encoded ERPFieldDataInfo per field (see SaveFields and GetActionLinkModel).
    /// </summary>
    [JsonProperty]
    public int Version { get; set; }
    [JsonProperty]
    public string Name
    {
      get { return GetProperty<string>(() => Name); }
      set
      {
        if (SetProperty(() => Name, value))
        {
          CheckData();
        }
      }
    }
    /// <summary>
    /// EnableFileProperties is computed from this value, so its change is raised here as well.
    /// </summary>
    [JsonProperty]
    public string FileFieldName
    {
      get { return GetProperty<string>(() => FileFieldName); }
      set
      {
        if (SetProperty(() => FileFieldName, value))
        {
          CheckData();
          RaisePropertyChanged("EnableFileProperties");
        }
      }
    }
    [JsonProperty]
    public string AttachmentDirFieldName
    {
      get { return GetProperty<string>(() => AttachmentDirFieldName); }
      set
      {
        SetProperty(() => AttachmentDirFieldName, value);
      }
    }
    [JsonProperty]
    public bool ShowEditDialog
    {
      get { return GetProperty<bool>(() => ShowEditDialog); }
      set
      {
        SetProperty(() => ShowEditDialog, value);
      }
    }

    [JsonProperty]
    public bool AssignCategory
    {
      get { return GetProperty<bool>(() => AssignCategory); }
      set
      {
        SetProperty(() => AssignCategory, value);
      }
    }

    [JsonProperty]
    public string Category
    {
      get { return GetProperty<string>(() => Category); }
      set
      {
        SetProperty(() => Category, value);
      }
    }

    [JsonProperty]
    public string FileName
    {
      get { return GetProperty<string>(() => FileName); }
      set
      {
        if (SetProperty(() => FileName, value))
        {
          CheckData();
        }
      }
    }

    /// <summary>
    /// Maps an ERP field name to its stored value. The setter is private, the constructor creates
    /// the instance, and SaveFields rewrites its contents.
    /// </summary>
    [JsonProperty]
    public Dictionary<string, string> FieldData
    {
      get { return GetProperty<Dictionary<string, string>>(() => FieldData); }
      private set { SetProperty(() => FieldData, value); }
    }

    /// <summary>
    /// Also feeds EnableFileProperties.
    /// </summary>
    [JsonProperty]
    public bool ApplyToMail
    {
      get { return GetProperty<bool>(() => ApplyToMail); }
      set
      {
        if (SetProperty(() => ApplyToMail, value))
        {
          RaisePropertyChanged("EnableFileProperties");
        }
      }
    }

    [JsonProperty]
    public bool ApplyToAttachment
    {
      get { return GetProperty<bool>(() => ApplyToAttachment); }
      set
      {
        SetProperty(() => ApplyToAttachment, value);
      }
    }

    [JsonProperty]
    public bool SaveAsMsg
    {
      get { return GetProperty<bool>(() => SaveAsMsg); }
      set
      {
        SetProperty(() => SaveAsMsg, value);
      }
    }

    [JsonProperty]
    public string ActionName
    {
      get { return GetProperty<string>(() => ActionName); }
      set
      {
        SetProperty(() => ActionName, value);
      }
    }

    #endregion

    public DelegateCommand ClearFileFieldCommand { get; private set; }

    public DelegateCommand ClearAttachmntDirCommand { get; private set; }

    /// <summary>
    /// Holds one mapping row per data field of the current action, built by InitFields. It is null
    /// when the action has no data fields.
    /// </summary>
    public OutlookFieldMapping[] Fields
    {
      get { return GetProperty<OutlookFieldMapping[]>(() => Fields); }
      private set { SetProperty(() => Fields, value); }
    }

    /// <summary>
    /// Passes FieldData, Version and the mail fields to each row. An empty result becomes null
    /// rather than an empty array. It sets the flag that lets SaveFields write.
    /// </summary>
    private void InitFields(IEnumerable<OfficeFieldInfo> fieldInfos, IEnumerable<OfficeField> mailFields)
    {
      Fields = null;
      if (fieldInfos != null)
      {
        Fields = fieldInfos.Select(a => new OutlookFieldMapping(a, FieldData, Version, mailFields)).ToArray();
        if (Fields.Length == 0)
        {
          Fields = null;
        }
      }

      m_FieldsInitialized = true;
    }

    /// <summary>
    /// Does nothing until InitFields has run, so a loaded but never initialized model keeps its
    /// FieldData. Because the dictionary is cleared first, rows without a Field are dropped. In the
    /// JSON format, reference rows without a ReferenceExpression are dropped too.
    /// </summary>
    public void SaveFields()
    {
      if (m_FieldsInitialized)
      {
        FieldData.Clear();
        if (Fields != null)
        {
          // Version 0 stores plain strings: fixed text as is, a mail field wrapped as "%Field%" (the add-in replaces it),
          // so a field "Subject" is stored as "%Subject%".
          if (Version == 0)
          {
            foreach (var field in Fields.Where(a => !string.IsNullOrEmpty(a.Field)))
            {
              string text;
              if (field.IsText)
              {
                text = field.Text;
              }
              else
              {
                text = "%" + field.Field + "%";
              }

              FieldData[field.FieldInfo.FieldName] = text;
            }
          }
          else
          {
            // For example, a row with Field "Subject" and IsText false is stored under its
            // FieldInfo.FieldName as the JSON of an ERPFieldDataInfo with those values.
            foreach (var field in Fields.Where(a => !string.IsNullOrEmpty(a.Field) && (!a.IsReferenceField || !string.IsNullOrEmpty(a.ReferenceExpression))))
            {
              var fieldData = new ERPFieldDataInfo() {IsText = field.IsText, Field = field.Field, Text = field.Text, ReferenceExpression = field.ReferenceExpression};
              FieldData[field.FieldInfo.FieldName] = JsonConvert.SerializeObject(fieldData);
            }
          }
        }
      }
    }


    /// <summary>
    /// Builds the model the add-in works with. SaveAttachments is on when a directory field is set,
    /// and MultiFile is on when no edit dialog is shown. In the plain format, values are copied as
    /// they are.
    /// </summary>
    internal OutlookActionLinkModel GetActionLinkModel()
    {
      var data = new OutlookActionLinkModel();
      data.Name = Name;
      data.AssignCategory = AssignCategory;
      data.Category = Category;
      data.FileName = FileName;
      data.SaveAsMsg = SaveAsMsg;
      data.ApplyToMail = ApplyToMail;
      data.ApplyToAttachment = ApplyToAttachment;
      data.SaveAttachments = !string.IsNullOrEmpty(AttachmentDirFieldName);
      data.MultiFile = !ShowEditDialog;
      data.FieldData.Clear();
      foreach (var fieldData in FieldData)
      {
        if (Version == 0)
        {
          data.FieldData[fieldData.Key] = fieldData.Value;
        }
        else
        {
          // Each JSON value becomes fixed text or "%Field%". A value that fails to parse, or
          // parses to null, is passed through raw under its own key.
          try
          {
            var info = JsonConvert.DeserializeObject<ERPFieldDataInfo>(fieldData.Value);
            if (info != null)
            {
              string text;
              if (info.IsText)
              {
                text = info.Text;
              }
              else
              {
                text = "%" + info.Field + "%";
              }

              var fieldName = fieldData.Key;
              if (!string.IsNullOrEmpty(info.ReferenceExpression))
              {
                // For example, key "Customer" with reference expression "Code" is written as
                // "Customer:Code".
                fieldName = fieldName + ":" + info.ReferenceExpression;
              }
              data.FieldData[fieldName] = text;
            }
            else
            {
              data.FieldData[fieldData.Key] = fieldData.Value;
            }
          }
          catch
          {
            data.FieldData[fieldData.Key] = fieldData.Value;
          }
        }
      }

      return data;
    }

    /// <summary>
    /// Serializes the given view id with the file field, directory field, dialog flag and action
    /// name, then has the addon's action manager encode them for the create-entry-with-file action.
    /// Field mappings are not part of this data.
    /// </summary>
    internal byte[] GenerateLinkData(ConnectionAddon addon, int viewId)
    {
      var config = new CreateEntryWithFileAction.CreateEntryWithFileActionConfig()
      {
        ViewId = viewId, 
        FileFieldName = FileFieldName, 
        AttachmentDirFieldName = AttachmentDirFieldName, 
        ShowEditDialog = ShowEditDialog, 
        ActionName = ActionName
      };

      return addon.ActionManager.GenerateLinkData(CreateEntryWithFileAction.ACTION_NAME, JsonConvert.SerializeObject(config));
    }

    public string ErrorString
    {
      get { return GetProperty<string>(() => ErrorString); }
      set { SetProperty(() => ErrorString, value); }
    }

    public bool HasError
    {
      get { return GetProperty<bool>(() => HasError); }
      set { SetProperty(() => HasError, value); }
    }

    /// <summary>
    /// Checks the fields in a fixed order and reports only the first problem found. A null or
    /// whitespace-only value counts as empty. Messages pass through tr._ before display.
    /// </summary>
    private void CheckData()
    {
      if (String.IsNullOrEmpty(Name?.Trim()))
      {
        ErrorString = tr._("Link Name is empty!");
        HasError = true;
      }
      else if (String.IsNullOrEmpty(FileName?.Trim()))
      {
        ErrorString = tr._("File Name is empty!");
        HasError = true;
      }
      else if (String.IsNullOrEmpty(ActionName?.Trim()))
      {
        ErrorString = tr._("Action is empty!");
        HasError = true;
      }
      else
      {
        ErrorString = string.Empty;
        HasError = false;
      }
    }

    /// <summary>
    /// Applying to attachments is switched off together with the file field.
    /// </summary>
    private void PerformClearFileFieldName()
    {
      FileFieldName = null;
      ApplyToAttachment = false;
    }

    private bool CanPerformClearFileFieldName()
    {
      return !string.IsNullOrEmpty(FileFieldName);
    }

    private void PerformClearAttachmntDir()
    {
      AttachmentDirFieldName = null;
    }

    private bool CanPerformClearAttachmntDir()
    {
      return !string.IsNullOrEmpty(AttachmentDirFieldName);
    }

    public OfficeFieldInfo[] DataFieldInfos
    {
      get { return GetProperty<OfficeFieldInfo[]>(() => DataFieldInfos); }
      set { SetProperty(() => DataFieldInfos, value); }
    }

    public IEnumerable<OfficeFieldInfo> DocumentFields
    {
      get { return GetProperty<IEnumerable<OfficeFieldInfo>>(() => DocumentFields); }
      set
      {
        if (SetProperty(() => DocumentFields, value))
        {
          RaisePropertyChanged("HasDocumentFields");
        }
      }
    }

    public IEnumerable<OfficeFieldInfo> DirectoryFields
    {
      get { return GetProperty<IEnumerable<OfficeFieldInfo>>(() => DirectoryFields); }
      set
      {
        if (SetProperty(() => DirectoryFields, value))
        {
          RaisePropertyChanged("HasDirectoryFields");
        }
      }
    }

    /// <summary>
    /// Null until Init has stored the action list.
    /// </summary>
    public IEnumerable<OfficeActionDescription> Actions => m_Actions;

    private IList<OfficeActionDescription> m_Actions;

    /// <summary>
    /// When the value changes, ActionName follows it (null when cleared), then validation runs,
    /// then the field arrays are rebuilt for the new action.
    /// </summary>
    public OfficeActionDescription Action
    {
      get { return GetProperty<OfficeActionDescription>(() => Action); }
      set
      {
        if (SetProperty(() => Action, value))
        {
          ActionName = value?.ActionName;
          CheckData();
          InitFieldArrays();
        }
      }
    }

    /// <summary>
    /// The mail fields are copied and sorted with OfficeField.Compare. The action whose name
    /// matches the saved ActionName is then chosen. If none matches and selectFirstAction is true,
    /// the first action is taken instead. If the chosen action equals the current one, the setter
    /// changes nothing and the fields are not rebuilt.
    /// </summary>
    internal void Init(IList<OfficeActionDescription> actions, IEnumerable<OfficeField> mailFields, bool selectFirstAction)
    {
      m_Actions = actions;
      m_MailFields = new List<OfficeField>();
      if (mailFields != null)
      {
        m_MailFields.AddRange(mailFields);
        m_MailFields.Sort(OfficeField.Compare);
      }

      OfficeActionDescription action = m_Actions.FirstOrDefault(a => a.ActionName == ActionName);
      if (action == null && selectFirstAction)
      {
        action = m_Actions.FirstOrDefault();
      }

      Action = action;
    }

    /// <summary>
    /// The action the field arrays were last built for. InitFieldArrays compares against it to skip
    /// rebuilding for the same action.
    /// </summary>
    private OfficeActionDescription m_InititializedWithAction;

    private void InitFieldArrays()
    {
      // DroopDown options can be changed after save and clicking yes, so
      // he validate form method clears the field with the changed options.
      // Clearing the field after saving is not necessary anyway.
      if (Action == m_InititializedWithAction)
      {
        return;
      }

      // FILE fields go to the document list, DIRECTORY fields to the directory list, and REFERENCE
      // or supported types to the data rows. Fields of any other type are left out.
      var fields = new List<OfficeFieldInfo>();
      var dirFields = new List<OfficeFieldInfo>();
      var docFields = new List<OfficeFieldInfo>();
      if (Action != null && Action.MailFields != null)
      {
        foreach (var field in Action.MailFields)
        {
          if (field.FieldType == ERPDataType.FILE)
          {
            docFields.Add(field);
          }
          else if (field.FieldType == ERPDataType.DIRECTORY)
          {
            dirFields.Add(field);
          }
          else if (field.FieldType == ERPDataType.REFERENCE ||
                   SupportedFieldTypes.Contains(field.FieldType))
          {
            fields.Add(field);
          }
        }
      }
      
      // No data fields give null, which InitFields passes on as null Fields.
      if (fields.Count > 0)
      {
        DataFieldInfos = fields.ToArray();
      }
      else
      {
        DataFieldInfos = null;
      }

      DirectoryFields = dirFields.ToArray();
      DocumentFields = docFields.ToArray();

      // The stored file field is cleared only when the action offers document fields and none has
      // a matching InternalName. If the action offers none, the value is kept.
      if (!String.IsNullOrEmpty(FileFieldName) && 
          DocumentFields.Count() > 0 &&
          !DocumentFields.Any(df => df.InternalName == FileFieldName))
      {
        // Clear file field name
        PerformClearFileFieldName();
      }

      // Directory fields follow the same rule: the stored name is cleared only when directory
      // fields exist and none matches.
      if (!String.IsNullOrEmpty(AttachmentDirFieldName) &&
          DirectoryFields.Count() > 0 &&
          !DirectoryFields.Any(df => df.InternalName == AttachmentDirFieldName))
      {
        // Clear attachment dir name
        PerformClearAttachmntDir();
      }

      // Recorded before InitFields runs. InitFields reads m_MailFields, which Init fills before it
      // sets Action.
      m_InititializedWithAction = Action;
      InitFields(DataFieldInfos, m_MailFields);
    }

    // to bind to UI
    public IEnumerable<OfficeField> MailFields => m_MailFields;

    /// <summary>
    /// True only when some directory field has a non-empty InternalName. A null list gives false.
    /// </summary>
    public bool HasDirectoryFields => DirectoryFields?.Any(a => !String.IsNullOrEmpty(a.InternalName)) ?? false;

    /// <summary>
    /// Same rule for document fields. The DocumentFields setter raises this property's change.
    /// </summary>
    public bool HasDocumentFields => DocumentFields?.Any( a => !String.IsNullOrEmpty(a.InternalName)) ?? false;

    /// <summary>
    /// The FileFieldName and ApplyToMail setters both raise this property's change.
    /// </summary>
    public bool EnableFileProperties => !String.IsNullOrEmpty(FileFieldName) && ApplyToMail;

    private List<OfficeField> m_MailFields;
    /// <summary>
    /// Set once InitFields has run. Until then SaveFields leaves FieldData untouched.
    /// </summary>
    private bool m_FieldsInitialized;
  }
}
