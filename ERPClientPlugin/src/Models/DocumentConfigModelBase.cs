/*
 * Edits the document settings of one ERP table column and reads and writes each setting through
 * GetValue/SetValue, with most of them tied to a config key by ConfigValue. InitCompleted runs
 * once after the values are loaded. It builds the metafield selection over Fields, turns the
 * stored root-folder and template ids into display names, fills the list of report output types
 * and wires the commands, and only at its end does m_initCompleted become true. The commands open
 * the DMS file dialog or the DevExpress report designer, store the chosen link as an id through
 * DMSHelper.LinkToId, and then refresh the shown name with UpdateFile or UpdateFolder. Several
 * setters keep related flags consistent: for example, turning IsReportTemplate on also turns OCR
 * off. PerformSave swaps the saved root-directory key depending on whether an expression is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Connection;
using MelnoTec.Reporting;
using MelnoTec.SME.GUI;
using DevExpress.CodeParser.JavaScript;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.XtraReports.UI;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models;
using Connection = MelnoTec.DMS.App.Connect.Connection;

internal partial class DocumentConfigModelBase : ConfigModelBase
{
	/// <summary>
	/// Output format of a report template. ToString gives the list text, e.g. "Name (.docx)", and
	/// SelectedReportFileType matches entries by Extension alone.
	/// </summary>
	public class ReportFileType
	{
		public string Extension;

		public string Name;

		public override string ToString()
		{
			return Name + " (" + Extension + ")";
		}
	}

	/// <summary>
	/// Stays false until the end of InitCompleted, including while AfterInit runs. The DoOCR setter
	/// checks it, so setting DoOCR to true before then leaves OCRReplaceDocument unchanged.
	/// </summary>
	private bool m_initCompleted;

	/// <summary>
	/// Built in InitCompleted. Until then ReportFileTypes returns null.
	/// </summary>
	private List<ReportFileType> m_reportFileTypes;

	/// <summary>
	/// Filled on first access from ElementCache.Addon and kept for the lifetime of the model.
	/// </summary>
	private CustomFunctionCollection m_customFunctions;

	public ICurrentWindowService CurrentWindowService => GetService<ICurrentWindowService>();

	public virtual bool ShowOCRTab => false;

	public virtual bool IsMailDocument => false;

	public MetafieldSelectionModel MetafieldSelectionModel { get; private set; }

	public string BaseFolderName
	{
		get
		{
			return GetValue<string>();
		}
		set
		{
			SetValue(value);
		}
	}

	[ConfigValue("filename_template", MelnoTec.ERP.Connection.ERPConfigType.String)]
	public string FilenameTemplate
	{
		get
		{
			return GetValue<string>();
		}
		set
		{
			SetValue(value);
		}
	}

	[ConfigValue("dms_fields", MelnoTec.ERP.Connection.ERPConfigType.Array)]
	public string DMSFieldString
	{
		get
		{
			// Serializes only entries whose Field is non-empty, so columns without a metafield are
			// dropped when the setting is saved.
			return Newtonsoft.Json.JsonConvert.SerializeObject(Fields.Where((ColumnWithMetaField a) => !string.IsNullOrEmpty(a.Field))).ToString();
		}
		set
		{
			// A null or empty value yields an empty list, so Fields is not left null by this
			// setter. A non-empty value replaces the list with a new instance built from the JSON.
			if (string.IsNullOrEmpty(value))
			{
				Fields = new ObservableBindingList<ColumnWithMetaField>();
			}
			else
			{
				Fields = new ObservableBindingList<ColumnWithMetaField>(Newtonsoft.Json.JsonConvert.DeserializeObject<List<ColumnWithMetaField>>(value));
			}
		}
	}

	public CustomFunctionCollection CustomFunctions
	{
		get
		{
			if (m_customFunctions == null)
			{
				m_customFunctions = ElementCache.Addon.CustomFileFunctions;
			}
			return m_customFunctions;
		}
	}

	public ObservableBindingList<ColumnWithMetaField> Fields
	{
		get
		{
			return GetValue<ObservableBindingList<ColumnWithMetaField>>();
		}
		set
		{
			SetValue(value);
		}
	}

	[ConfigValue("create_on_save", MelnoTec.ERP.Connection.ERPConfigType.Bool, true)]
	public bool CreateOnSave
	{
		get
		{
			return GetValue<bool>();
		}
		set
		{
			SetValue(value);
		}
	}

	public bool ShowTemplateExpr => true;

	public virtual bool ShowCreateOnSave => true;

	[ConfigValue("template_file_expr", MelnoTec.ERP.Connection.ERPConfigType.String)]
	public string TemplateFileExpr
	{
		get
		{
			return GetValue<string>();
		}
		set
		{
			// Passes TemplateFileExprChanged to SetValue, which keeps IsReportTemplate in step
			// with whether an expression is set.
			SetValue(value, TemplateFileExprChanged);
		}
	}

	[ConfigValue("root_dir", MelnoTec.ERP.Connection.ERPConfigType.DMSRootPath)]
	public string RootDir
	{
		get
		{
			return GetValue<string>();
		}
		set
		{
			SetValue(value);
		}
	}

	[ConfigValue("root_dir_expr", MelnoTec.ERP.Connection.ERPConfigType.String)]
	public string RootDirExpr
	{
		get
		{
			return GetValue<string>();
		}
		set
		{
			SetValue(value);
		}
	}

	[ConfigValue("template_file", MelnoTec.ERP.Connection.ERPConfigType.File)]
	public string TemplateFile
	{
		get
		{
			return GetValue<string>();
		}
		set
		{
			SetValue(value, TemplateFileChanged);
		}
	}

	public string TemplateName
	{
		get
		{
			return GetValue<string>();
		}
		set
		{
			SetValue(value, TemplateNameChanged);
		}
	}

	/// <summary>
	/// True as soon as any of the expression, display name or file is set. Example: with only
	/// TemplateFile set it returns true, and with all three empty it returns false.
	/// </summary>
	private bool IsTemplateAssigned
	{
		get
		{
			if (string.IsNullOrEmpty(TemplateFileExpr) && string.IsNullOrEmpty(TemplateName))
			{
				return !string.IsNullOrEmpty(TemplateFile);
			}
			return true;
		}
	}

	[ConfigValue("template_script", MelnoTec.ERP.Connection.ERPConfigType.Script)]
	public string TemplateScript
	{
		get
		{
			return GetValue<string>();
		}
		set
		{
			SetValue(value);
		}
	}

	public IEnumerable<string> TemplateScriptFunctions
	{
		get
		{
			// Parses the parent application's script with the DevExpress JavaScript parser and
			// walks only the siblings that start at the root's first child, so nested functions
			// are not listed. Only methods with one or two parameters are offered: "function
			// a(x){} function b(){}" yields just "a". A parse error is swallowed and gives an
			// empty sequence, as does a missing or blank script.
			if (!string.IsNullOrWhiteSpace((Parent as MgmtEditTableColumnModel)?.Parent.App.Script))
			{
				try
				{
					List<string> list = new List<string>();
					JavaScriptParser javaScriptParser = new JavaScriptParser();
					DevExpress.CodeParser.SourceStringReader sourceReader = new DevExpress.CodeParser.SourceStringReader((Parent as MgmtEditTableColumnModel)?.Parent.App.Script);
					for (DevExpress.CodeParser.LanguageElement languageElement = javaScriptParser.Parse(sourceReader).FirstChild; languageElement != null; languageElement = languageElement.NextSibling)
					{
						if (languageElement is DevExpress.CodeParser.Method)
						{
							DevExpress.CodeParser.Method method = languageElement as DevExpress.CodeParser.Method;
							if (method.ParameterCount == 1 || method.ParameterCount == 2)
							{
								list.Add(method.Name);
							}
						}
					}
					return list;
				}
				catch
				{
				}
			}
			return new string[0];
		}
	}

	[ConfigValue("create_version", MelnoTec.ERP.Connection.ERPConfigType.Bool, true)]
	public bool CreateVersion
	{
		get
		{
			return GetValue<bool>();
		}
		set
		{
			// Only a change to true clears the two narrower version flags. Turning CreateVersion
			// off leaves them as they are.
			if (SetValue(value) && value)
			{
				CreateVersionOnExport = false;
				CreateVersionOnCreate = false;
			}
		}
	}

	[ConfigValue("create_version_on_export", MelnoTec.ERP.Connection.ERPConfigType.Bool, false)]
	public bool CreateVersionOnExport
	{
		get
		{
			return GetValue<bool>();
		}
		set
		{
			SetValue(value);
		}
	}

	[ConfigValue("create_version_on_create", MelnoTec.ERP.Connection.ERPConfigType.Bool, false)]
	public bool CreateVersionOnCreate
	{
		get
		{
			return GetValue<bool>();
		}
		set
		{
			SetValue(value);
		}
	}

	[ConfigValue("preview_type", MelnoTec.ERP.Connection.ERPConfigType.Enum, PreviewType.PreferAttached)]
	public PreviewType PreviewType
	{
		get
		{
			return GetValue<PreviewType>();
		}
		set
		{
			SetValue(value);
		}
	}

	[ConfigValue("show_preview_if_empty", MelnoTec.ERP.Connection.ERPConfigType.Bool, false)]
	public bool ShowPreviewIfEmpty
	{
		get
		{
			return GetValue<bool>();
		}
		set
		{
			SetValue(value);
		}
	}

	public IEnumerable<PreviewType> PreviewTypeValues => EnumLoader.GetEnumSorted<PreviewType>();

	[ConfigValue("do_ocr", MelnoTec.ERP.Connection.ERPConfigType.Bool, true)]
	public bool DoOCR
	{
		get
		{
			return GetValue<bool>();
		}
		set
		{
			// Runs only when SetValue reports a change. Switching OCR off forces
			// OCRReplaceDocument off, while switching it on sets OCRReplaceDocument only after
			// init. CanEditOcrFunc depends on DoOCR, so its change is raised here.
			if (SetValue(value))
			{
				if (!value)
				{
					OCRReplaceDocument = false;
				}
				else if (m_initCompleted)
				{
					OCRReplaceDocument = true;
				}
				RaisePropertyChanged("CanEditOcrFunc");
			}
		}
	}

	[ConfigValue("ocr_replace_document", MelnoTec.ERP.Connection.ERPConfigType.Bool, true)]
	public bool OCRReplaceDocument
	{
		get
		{
			return GetValue<bool>();
		}
		set
		{
			SetValue(value);
		}
	}

	[ConfigValue("ocr_callback", MelnoTec.ERP.Connection.ERPConfigType.Script)]
	public string OCRCallback
	{
		get
		{
			return GetValue<string>();
		}
		set
		{
			SetValue(value);
		}
	}

	private bool CanResetOCRCallback => !string.IsNullOrEmpty(OCRCallback);

	public IEnumerable<string> ServerFunctions
	{
		get
		{
			// Returns null, not an empty sequence, when the parent chain does not lead to a
			// MgmtEditTableModel.
			if (!((Parent as MgmtEditTableColumnModel)?.Parent is MgmtEditTableModel mgmtEditTableModel))
			{
				return null;
			}
			return from a in mgmtEditTableModel.App.ExportedFunctions
				select a.Name;
		}
	}

	public bool OCRSupport => true;

	public bool CanEditOcrFunc
	{
		get
		{
			if (!IsReadOnly)
			{
				return DoOCR;
			}
			return false;
		}
	}

	public string ReportType
	{
		get
		{
			return GetValue<string>();
		}
		set
		{
			SetValue(value);
		}
	}

	public bool IsReportTemplate
	{
		get
		{
			return GetValue<bool>();
		}
		set
		{
			// Setting this to true switches OCR off through the DoOCR setter, which also clears
			// OCRReplaceDocument. Setting it to false clears CreateOnSave. Nothing happens when
			// the value is unchanged.
			if (SetValue(value))
			{
				if (value)
				{
					DoOCR = false;
				}
				else
				{
					CreateOnSave = false;
				}
			}
		}
	}

	public IEnumerable<ReportFileType> ReportFileTypes => m_reportFileTypes;

	public virtual bool ShowTypeSelection => true;

	public ReportFileType SelectedReportFileType
	{
		get
		{
			// ReportType is lower-cased before matching, so ".DOCX" finds the ".docx" entry. An
			// empty type gives null, and setting null clears ReportType.
			string ext = ReportType?.ToLower();
			if (string.IsNullOrEmpty(ext))
			{
				return null;
			}
			return m_reportFileTypes.FirstOrDefault((ReportFileType a) => a.Extension == ext);
		}
		set
		{
			ReportType = value?.Extension;
		}
	}

	public bool ExternalTemplateScriptSupport
	{
		get
		{
			// Depends only on whether the server configuration contains the key
			// "dms_template_extern": it returns false whenever the key is present, whatever its
			// value.
			if (!ElementCache.Addon.ERPConnection.ServerConfiguration.ContainsKey("dms_template_extern"))
			{
				return true;
			}
			return false;
		}
	}

	public bool CanSelectTemplateScript
	{
		get
		{
			if (!IsReadOnly && AllowSelectTemplate)
			{
				return IsTemplateAssigned;
			}
			return false;
		}
	}

	public DelegateCommand SelectBaseFolder { get; set; }

	public DelegateCommand EditTemplateCommand { get; set; }

	public DelegateCommand CreateTemplateCommand { get; set; }

	public DelegateCommand CreateTemplateFile { get; set; }

	public DelegateCommand SelectTemplateFile { get; set; }

	public DelegateCommand EditTemplateFile { get; set; }

	public DelegateCommand ClearTemplateEdit { get; set; }

	public DelegateCommand ResetTemplateScript { get; set; }

	public DelegateCommand ClearRootDirEdit { get; set; }

	public DelegateCommand ClearTemplateExpression { get; set; }

	public DelegateCommand ResetOCRCallback { get; set; }

	protected override void InitCompleted()
	{
		// Created only when the parent is a table column model, otherwise it stays null. It works
		// on the same Fields instance, and its changes are forwarded through
		// MetafieldSelectionModel_PropertyChanged.
		if (Parent is MgmtEditTableColumnModel mgmtEditTableColumnModel)
		{
			MetafieldSelectionModel = new MetafieldSelectionModel(Fields, mgmtEditTableColumnModel.Parent, Parent.HelperService, IsReadOnly);
			MetafieldSelectionModel.PropertyChanged += MetafieldSelectionModel_PropertyChanged;
		}
		base.DataInfo = base.Parent.DataInfo;
		// Resolves display names from the stored ids once at start. An unset id gives an empty
		// name rather than "<Not Set>", which is shown only when a set id cannot be resolved.
		if (!string.IsNullOrEmpty(RootDir))
		{
			UpdateFolder();
		}
		else
		{
			BaseFolderName = string.Empty;
		}
		if (!string.IsNullOrEmpty(TemplateFile))
		{
			UpdateFile();
		}
		else
		{
			TemplateName = string.Empty;
		}
		// Fixed list of twelve output extensions. The first one, ".doc", is the default that
		// CreateTemplate, EditTemplate and SelectFile pick when no type is selected yet.
		m_reportFileTypes = new List<ReportFileType>();
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".doc",
			Name = FileTypeNames.GetNameForExtension(".doc")
		});
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".docx",
			Name = FileTypeNames.GetNameForExtension(".docx")
		});
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".htm",
			Name = FileTypeNames.GetNameForExtension(".htm")
		});
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".html",
			Name = FileTypeNames.GetNameForExtension(".html")
		});
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".mht",
			Name = FileTypeNames.GetNameForExtension(".mht")
		});
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".mhtml",
			Name = FileTypeNames.GetNameForExtension(".mhtml")
		});
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".odt",
			Name = FileTypeNames.GetNameForExtension(".odt")
		});
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".rtf",
			Name = FileTypeNames.GetNameForExtension(".rtf")
		});
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".txt",
			Name = FileTypeNames.GetNameForExtension(".txt")
		});
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".xls",
			Name = FileTypeNames.GetNameForExtension(".xls")
		});
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".xlsx",
			Name = FileTypeNames.GetNameForExtension(".xlsx")
		});
		m_reportFileTypes.Add(new ReportFileType
		{
			Extension = ".xps",
			Name = FileTypeNames.GetNameForExtension(".xps")
		});
		SelectBaseFolder = new DelegateCommand(SelectFolder);
		CreateTemplateFile = new DelegateCommand(CreateTemplate);
		SelectTemplateFile = new DelegateCommand(SelectFile);
		// These commands take a CanExecute predicate, so the bound buttons stay disabled while
		// there is nothing to edit, clear or reset.
		EditTemplateFile = new DelegateCommand(EditTemplate, CanEditTemplate);
		ClearTemplateEdit = new DelegateCommand(ClearTemplate, CanClearTemplate);
		ResetTemplateScript = new DelegateCommand(DoResetTemplateScript, CanResetTemplateScript);
		ClearRootDirEdit = new DelegateCommand(ClearRootdir, CanClearRootdir);
		ClearTemplateExpression = new DelegateCommand(ClearTemplateExpr, CanClearTemplateExpr);
		ResetOCRCallback = new DelegateCommand(DoResetOCRCallback, CanResetOCRCallback);
		CreateTemplateCommand = new DelegateCommand(CreateTemplateDirect);
		EditTemplateCommand = new DelegateCommand(EditTemplateDirect);
		// AfterInit runs before m_initCompleted is set, so setting DoOCR in an override behaves as
		// it does during loading.
		AfterInit();
		m_initCompleted = true;
	}

	protected override void PerformSave(List<PropertyInformation> rv)
	{
		// With a root expression, the key "dms_dir" is removed and "dms_dir_expr" is added with
		// type DMSRootPath. Otherwise "dms_dir_expr" is removed and "dms_dir" is added with type
		// String. Both are added with a null value before the base class saves the list.
		if (!string.IsNullOrEmpty(RootDirExpr))
		{
			rv.RemoveAll((PropertyInformation a) => a.Key == "dms_dir");
			rv.Add(new PropertyInformation("dms_dir_expr", null, MelnoTec.ERP.Connection.ERPConfigType.DMSRootPath));
		}
		else
		{
			rv.RemoveAll((PropertyInformation a) => a.Key == "dms_dir_expr");
			rv.Add(new PropertyInformation("dms_dir", null, MelnoTec.ERP.Connection.ERPConfigType.String));
		}
		base.PerformSave(rv);
	}

	protected virtual void AfterInit()
	{
	}

	private void MetafieldSelectionModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Any metafield change other than the selected column raises FilenameTemplate, so views
		// bound to the file name template refresh.
		if (e.PropertyName != "SelectedColumn")
		{
			RaisePropertyChanged("FilenameTemplate");
		}
	}

	private void TemplateFileExprChanged()
	{
		// An empty expression sets IsReportTemplate to false, which in turn clears CreateOnSave
		// through its setter.
		IsReportTemplate = !string.IsNullOrEmpty(TemplateFileExpr);
		TemplateUpdated();
	}

	private void TemplateFileChanged()
	{
		TemplateUpdated();
	}

	private void TemplateNameChanged()
	{
		TemplateUpdated();
	}

	private void TemplateUpdated()
	{
		// All three template change callbacks end here because CanSelectTemplateScript depends on
		// IsTemplateAssigned.
		RaisePropertiesChanged("CanSelectTemplateScript");
	}

	private void DoResetTemplateScript()
	{
		TemplateScript = null;
	}

	private bool CanResetTemplateScript()
	{
		return !string.IsNullOrEmpty(TemplateScript);
	}

	private void DoResetOCRCallback()
	{
		OCRCallback = null;
	}

	private void SelectFolder()
	{
		// The dialog starts at the current root folder. A null SelectedFiles is treated as a
		// cancel; otherwise the first entry is stored as an id and BaseFolderName is refreshed.
		string initialDirectory = DMSHelper.ToValidLink(Parent.ElementCache.DMSConnection, RootDir);
		OpenFileResult openFileResult = Helper.MelveVo.OpenFile(new OpenFileRequest
		{
			MultiSelection = false,
			RootConnection = Parent.ElementCache.DMSConnection.URI.ToString(),
			InitialDirectory = initialDirectory,
			SelectFolder = true,
			ParentWindow = Parent.HelperService
		});
		if (openFileResult.SelectedFiles != null)
		{
			RootDir = DMSHelper.LinkToId(Parent.ElementCache.DMSConnection, openFileResult.SelectedFiles.FirstOrDefault().FileLink, Parent.ElementCache.Addon.ERPConnection);
			UpdateFolder();
		}
	}

	public bool AllowSelectTemplate
	{
		get
		{
			// An editable model may always select a template. A read-only model may do so only
			// when a template file is already set.
			if (!IsReadOnly)
			{
				return true;
			}
			return !string.IsNullOrEmpty(TemplateFile);
		}
	}

	protected virtual string GetTemplateName()
	{
		// The new report is named after the parent table's display name, or after the translated
		// default name when there is no column parent.
		if (Parent is MgmtEditTableColumnModel mgmtEditTableColumnModel)
		{
			return mgmtEditTableColumnModel.Parent.DisplayName;
		}
		return MelnoTec.Common.tr._("report.rpx");
	}

	/// <summary>
	/// Opens the designer on a new report without assigning the stored file to TemplateFile. Any
	/// error is logged and shown in a message box.
	/// </summary>
	private void CreateTemplateDirect()
	{
		try
		{
			CreateTemplateInternal();
		}
		catch (Exception ex)
		{
			Logging.WriteException(ex);
			MessageBoxServicePlatformExtensions.Show(Parent.HelperService, ex.Message, MelnoTec.Common.tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
		}
	}

	private void CreateTemplate()
	{
		try
		{
			// A null parent or a false result from CheckForNewFields aborts. When
			// CheckForNewFields names another model, that model creates the template instead, and
			// this one stays unchanged.
			if (!(Parent?.CheckForNewFields(out var forModel) ?? false))
			{
				return;
			}
			if (forModel != null && forModel != this)
			{
				(forModel as DocumentConfigModelBase)?.CreateTemplate();
				return;
			}
			string text = CreateTemplateInternal();
			if (text != null)
			{
				// The stored link becomes the template id, and the name is refreshed. ".doc" is
				// chosen if no output type is set yet, and the model is marked as a report
				// template, which also turns OCR off.
				TemplateFile = DMSHelper.LinkToId(Parent.ElementCache.DMSConnection, text, Parent.ElementCache.Addon.ERPConnection);
				UpdateFile();
				if (SelectedReportFileType == null)
				{
					SelectedReportFileType = ReportFileTypes.First();
				}
				IsReportTemplate = true;
			}
		}
		catch (Exception ex)
		{
			Logging.WriteException(ex);
			MessageBoxServicePlatformExtensions.Show(Parent.HelperService, ex.Message, MelnoTec.Common.tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
		}
	}

	private void ClearTemplate()
	{
		TemplateFile = null;
		TemplateName = null;
		// The model stays a report template only while a template expression remains set.
		IsReportTemplate = !string.IsNullOrEmpty(TemplateFileExpr);
	}

	private void ClearTemplateExpr()
	{
		TemplateFileExpr = null;
	}

	private bool CanClearTemplateExpr()
	{
		return !string.IsNullOrEmpty(TemplateFileExpr);
	}

	private void ClearRootdir()
	{
		// Clears the display name together with the id so the folder field shows empty.
		RootDir = null;
		BaseFolderName = null;
	}

	private bool CanClearRootdir()
	{
		return !string.IsNullOrEmpty(RootDir);
	}

	private bool CanClearTemplate()
	{
		return !string.IsNullOrEmpty(TemplateFile);
	}

	/// <summary>
	/// Picks the splash owner in this order: the ISMEHelperService window, then the HelperService
	/// window, then ParentWindow as a DependencyObject, and otherwise no owner. A missing file
	/// throws. The DMS lock is held for the whole designer session. The result is the id of the
	/// report's SourceUrl after the dialog closes, which differs from the input when the user used
	/// Save As. It is null when metadata creation fails.
	/// </summary>
	private string EditTemplateInternal(string file)
	{
		try
		{
			SplashScreenOwner splashScreenOwner = null;
			if (Parent.ParentWindow is ISMEHelperService sMEHelperService)
			{
				splashScreenOwner = new SplashScreenOwner(sMEHelperService.CurrentWindow);
			}
			else if (Parent.HelperService != null)
			{
				splashScreenOwner = new SplashScreenOwner(Parent.HelperService.CurrentWindow);
			}
			else if (Parent.ParentWindow is DependencyObject)
			{
				splashScreenOwner = new SplashScreenOwner((DependencyObject)Parent.ParentWindow);
			}
			DXSplashScreen.Show(typeof(SplashScreenLoad), WindowStartupLocation.CenterOwner, splashScreenOwner);
			DXSplashScreen.SetState(MelnoTec.Common.tr._("Open report"));
			FileDataInfo fileFromDMSLink = DMSHelper.GetFileFromDMSLink(Parent.ElementCache.DMSConnection, file);
			if (fileFromDMSLink == null)
			{
				throw new Exception(MelnoTec.Common.tr._("File not present anymore"));
			}
			using (Parent.ElementCache.DMSConnection.AcquireLock(fileFromDMSLink.Id, false))
			{
				byte[] array;
				// Downloads into one stream and loads from a new MemoryStream over the copied
				// bytes, so loading starts at position zero.
				using (MemoryStream memoryStream = new MemoryStream())
				{
					Parent.ElementCache.DMSConnection.DownloadToStream(fileFromDMSLink, memoryStream);
					array = memoryStream.ToArray();
				}
				ReportObject reportObject = ReportObject.Load(new MemoryStream(array), loadEmptyParameters: true);
				// SourceUrl points at the opened file so that saving in the designer writes back
				// to it.
				reportObject.SourceUrl = file;
				reportObject.DisplayName = Path.GetFileNameWithoutExtension(fileFromDMSLink.Name);
				if ((Parent as MgmtEditTableColumnModel)?.CreateReportMetadata(reportObject) != true)
				{
					return null;
				}
				reportObject.Parameters.Clear();
				DXSplashScreen.SetState(MelnoTec.Common.tr._("Start DevExpress Report Designer"));
				ReportDesigner reportDesigner = new ReportDesigner();
				reportDesigner.ReportStorage = new MelveVoReportStorage(Parent.HelperService, Parent.ElementCache.DMSConnection);
				reportDesigner.ShowSaveAs = true;
				reportDesigner.OpenReport(reportObject);
				// Registered through WeakEventManager. It closes the splash screen when the
				// designer closes, if it is still open.
				WeakEventManager<ReportDesigner, EventArgs>.AddHandler(reportDesigner, "Closed", delegate
				{
					if (DXSplashScreen.IsActive)
					{
						DXSplashScreen.Close();
					}
				});
				Parent.ParentWindow.HostDialog(reportDesigner);
				return DMSHelper.LinkToId(Parent.ElementCache.DMSConnection, reportObject.SourceUrl, Parent.ElementCache.Addon.ERPConnection);
			}
		}
		finally
		{
			// Closes the splash screen on every exit path, including the early null return and
			// exceptions.
			if (DXSplashScreen.IsActive)
			{
				DXSplashScreen.Close();
			}
		}
	}

	/// <summary>
	/// Opens the report designer on a new report named after GetTemplateName, with the metadata of the fields; the
	/// designer stores it in the DMS (Save As). Returns the link of the stored file, or null when nothing was stored or
	/// the report metadata could not be created.
	/// </summary>
	private string CreateTemplateInternal()
	{
		ReportObject reportObject = new ReportObject();
		reportObject.DisplayName = GetTemplateName();
		if ((Parent as MgmtEditTableColumnModel)?.CreateReportMetadata(reportObject) != true)
		{
			return null;
		}
		reportObject.Parameters.Clear();
		ReportDesigner reportDesigner = new ReportDesigner();
		reportDesigner.ReportStorage = new MelveVoReportStorage(Parent.HelperService, Parent.ElementCache.DMSConnection);
		reportDesigner.ShowSaveAs = true;
		reportDesigner.OpenReport(reportObject);
		Parent.ParentWindow.HostDialog(reportDesigner);
		// SourceUrl stays empty when the designer closed without storing the report, which gives
		// null.
		return string.IsNullOrEmpty(reportObject.SourceUrl) ? null : DMSHelper.LinkToId(Parent.ElementCache.DMSConnection, reportObject.SourceUrl, Parent.ElementCache.Addon.ERPConnection);
	}

	private void EditTemplateDirect()
	{
		try
		{
			// Lets the user pick any DMS file, starting at the current template, and edits it. The
			// result is not assigned to TemplateFile. Errors are logged and shown.
			string initialDirectory = DMSHelper.ToValidLink(Parent.ElementCache.DMSConnection, TemplateFile);
			OpenFileResult openFileResult = Helper.MelveVo.OpenFile(new OpenFileRequest
			{
				MultiSelection = false,
				RootConnection = Parent.ElementCache.DMSConnection.URI.ToString(),
				InitialDirectory = initialDirectory,
				SelectFolder = false,
				ParentWindow = Parent.HelperService
			});
			if (openFileResult.SelectedFiles != null)
			{
				string file = DMSHelper.LinkToId(Parent.ElementCache.DMSConnection, openFileResult.SelectedFiles.FirstOrDefault().FileLink, Parent.ElementCache.Addon.ERPConnection);
				EditTemplateInternal(file);
			}
		}
		catch (Exception ex)
		{
			Logging.WriteException(ex);
			MessageBoxServicePlatformExtensions.Show(Parent.HelperService, ex.Message, MelnoTec.Common.tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
		}
	}

	private void EditTemplate()
	{
		try
		{
			// Same delegation as in CreateTemplate: another model named by CheckForNewFields
			// handles the edit.
			if (!(Parent?.CheckForNewFields(out var forModel) ?? false))
			{
				return;
			}
			if (forModel != null && forModel != this)
			{
				(forModel as DocumentConfigModelBase)?.EditTemplate();
				return;
			}
			string currentFile = DMSHelper.ToValidLink(Parent.ElementCache.DMSConnection, TemplateFile);
			string editedFile = EditTemplateInternal(currentFile);
			// The template changes only when the designer returned a result that differs from the
			// link that was opened, for example after Save As to a new file.
			if (editedFile != null && editedFile != currentFile)
			{
				TemplateFile = editedFile;
				UpdateFile();
				if (SelectedReportFileType == null)
				{
					SelectedReportFileType = ReportFileTypes.First();
				}
				IsReportTemplate = true;
			}
		}
		catch (Exception ex)
		{
			Logging.WriteException(ex);
			MessageBoxServicePlatformExtensions.Show(Parent.HelperService, ex.Message, MelnoTec.Common.tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
		}
	}

	private bool CanEditTemplate()
	{
		// Editing needs a report template with a set file whose id still resolves to a valid DMS
		// link.
		if (IsReportTemplate && !string.IsNullOrEmpty(TemplateFile))
		{
			return DMSHelper.IsValidDMSLink(Parent.ElementCache.DMSConnection, TemplateFile);
		}
		return false;
	}

	protected void SelectFile()
	{
		string initialDirectory = DMSHelper.ToValidLink(Parent.ElementCache.DMSConnection, TemplateFile);
		OpenFileResult openFileResult = Helper.MelveVo.OpenFile(new OpenFileRequest
		{
			MultiSelection = false,
			RootConnection = Parent.ElementCache.DMSConnection.URI.ToString(),
			InitialDirectory = initialDirectory,
			SelectFolder = false,
			ParentWindow = Parent.HelperService
		});
		if (openFileResult.SelectedFiles != null)
		{
			TemplateFile = DMSHelper.LinkToId(Parent.ElementCache.DMSConnection, openFileResult.SelectedFiles.FirstOrDefault().FileLink, Parent.ElementCache.Addon.ERPConnection);
			UpdateFile();
			// Only a ".rpx" file, with the extension compared case-insensitively, counts as a
			// report template. "Invoice.RPX" gives true and picks ".doc" if no type is set.
			// "a.docx" gives false and clears the output type.
			IsReportTemplate = string.Equals(Path.GetExtension(openFileResult.SelectedFiles.FirstOrDefault().FileName), ".rpx", StringComparison.InvariantCultureIgnoreCase);
			if (IsReportTemplate)
			{
				if (SelectedReportFileType == null)
				{
					SelectedReportFileType = ReportFileTypes.First();
				}
			}
			else
			{
				SelectedReportFileType = null;
			}
		}
	}

	private void UpdateFolder()
	{
		FolderInfo folderFromDMSLink = DMSHelper.GetFolderFromDMSLink(Parent.ElementCache.DMSConnection, RootDir);
		if (folderFromDMSLink != null)
		{
			// The display name joins path and name with " \ ". Path "Docs" and name "Invoices"
			// give "Docs \ Invoices". An unresolved id shows the translated "<Not Set>".
			BaseFolderName = folderFromDMSLink.Path + " \\ " + folderFromDMSLink.Name;
		}
		else
		{
			BaseFolderName = MelnoTec.Common.tr._("<Not Set>");
		}
	}

	private void UpdateFile()
	{
		FileDataInfo fileFromDMSLink = DMSHelper.GetFileFromDMSLink(Parent.ElementCache.DMSConnection, TemplateFile);
		if (fileFromDMSLink != null)
		{
			// Builds the template display name the same way as the folder name: path and file name
			// joined with " \ ", or "<Not Set>" when the link no longer resolves.
			TemplateName = fileFromDMSLink.Path + " \\ " + fileFromDMSLink.Name;
		}
		else
		{
			TemplateName = MelnoTec.Common.tr._("<Not Set>");
		}
	}
}
