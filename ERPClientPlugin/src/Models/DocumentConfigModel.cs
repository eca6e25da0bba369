/*
 * Holds a document type's settings for a configuration dialog: the class attributes declare the
 * dialog controls, and properties marked ConfigValue are stored under ERP config keys with a value
 * type. Some properties only forward to base-class properties so those can be persisted under
 * their own key. The constructor sets up a command that edits the extraction settings as JSON in a
 * modal editor.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    [ControlDialog(typeof(DocumentSettingsControl), 877)]
    [SimpleConfigDialog(SettingsType.Boolean, "Pflichtfeld", 878, PropertyNames = new string[] { nameof(Mandatory) })]
    [SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 879, PropertyNames = new string[] { nameof(Uncloneable) })]
    [SimpleConfigDialog(SettingsType.EnumValue, "Vorschau", 880, PropertyNames = new string[] { nameof(PreviewType), nameof(PreviewTypeValues) })]
    [SimpleConfigDialog(SettingsType.Boolean, "Vorschau auch bei leerem Feld anzeigen", 881, PropertyNames = new string[] { nameof(ShowPreviewIfEmpty) })]
    internal class DocumentConfigModel : DocumentConfigModelBase
    {
        private static readonly string[] _attributeTranslationMarking = {
            tr._("Nicht dublizieren"),
            tr._("Vorschau auch bei leerem Feld anzeigen"),
            tr._("Vorschau"),
            tr._("Pflichtfeld")
        };

        [ConfigValue("report_type", ERPConfigType.Int)]
        public string ReportTypeInt
        {
            // Forwards to the inherited ReportType so it is persisted under the report_type key as
            // an Int config value.
            get { return ReportType; }
            set { ReportType = value; }
        }

        [ConfigValue("extraction_config", ERPConfigType.LargeText)]
        public string ExtractionConfig
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public DelegateCommand ExtractionConfigCommand
        {
            get { return GetValue<DelegateCommand>(); }
            set { SetValue(value); }
        }

        [ConfigValue("is_report_template", ERPConfigType.Bool, false)]
        public bool IsReportTemplateInt
        {
            // Forwards to the inherited IsReportTemplate so it is persisted under the
            // is_report_template key.
            get { return IsReportTemplate; }
            set { IsReportTemplate = value; }
        }

        public override bool ShowOCRTab
        {
            // The OCR tab is shown exactly when OCRSupport is set.
            get { return OCRSupport; }
        }

        public DocumentConfigModel()
        {
            this.ExtractionConfigCommand = new DelegateCommand(() =>
            {
                var editorWindow = new JsonEditorWindow();
                // In read-only mode the editor still opens, so the text can be viewed but not
                // changed.
                editorWindow.IsEnabled = !this.IsReadOnly;
                editorWindow.Value = this.ExtractionConfig;
                editorWindow.Title = tr._("Extraktion Konfiguration bearbeiten");
                // Parent must be set before the command runs, because both the owner window and
                // the dialog host come from it.
                editorWindow.Owner = this.Parent.HelperService.CurrentWindow;

                // The comparison is with true, so a false or null result discards the edit and
                // keeps the old value.
                if (this.Parent.HelperService.HostDialog(editorWindow) == true)
                {
                    this.ExtractionConfig = editorWindow.Value;
                }
            });
        }

        public void OnShown()
        {
            // The reload is skipped when no metafield selection model has been assigned.
            if (MetafieldSelectionModel != null)
                MetafieldSelectionModel.Reload();
        }
    }
}
