/*
 * Configuration model for a user-defined e-mail document, holding subject, sender, recipient, copy
 * and blind-copy settings. Each setting is a pair of properties: a literal string and an
 * expression, stored under separate config keys through GetValue and SetValue. The class
 * attributes build the settings dialog: the five mail entries go on an "E-Mail" tab and allow
 * fields in their expressions, followed by the general document options. The overrides mark the
 * model as a mail document and hide the create-on-save option, the OCR tab and the type selection.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.ERP.Connection;
using System.ComponentModel.Composition;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    // ExpressionProperty links each literal property to its expression counterpart, so the dialog
    // edits both from one entry.
    [SimpleConfigDialog(SettingsType.String, "Betreff", 943, PropertyNames = new[] { nameof(Subject) }, ExpressionProperty = nameof(SubjectExpression), AllowFieldsInExpression = true,
      TabName = "E-Mail")]
    [SimpleConfigDialog(SettingsType.String, "Absender", 944, PropertyNames = new[] { nameof(From) }, ExpressionProperty = nameof(FromExpression), AllowFieldsInExpression = true,
      TabName = "E-Mail")]
    [SimpleConfigDialog(SettingsType.String, "Empfänger", 945, PropertyNames = new[] { nameof(To) }, ExpressionProperty = nameof(ToExpression), AllowFieldsInExpression = true,
      TabName = "E-Mail")]
    [SimpleConfigDialog(SettingsType.String, "Kopie", 946, PropertyNames = new[] { nameof(Cc) }, ExpressionProperty = nameof(CcExpression), AllowFieldsInExpression = true,
      TabName = "E-Mail")]
    [SimpleConfigDialog(SettingsType.String, "Blindkopie", 947, PropertyNames = new[] { nameof(Bcc) }, ExpressionProperty = nameof(BccExpression), AllowFieldsInExpression = true,
      TabName = "E-Mail")]
    [ControlDialog(typeof(DocumentSettingsControl), 948)]
    [SimpleConfigDialog(SettingsType.Boolean, "Pflichtfeld", 949, PropertyNames = new[] { nameof(Mandatory) })]
    [SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 950, PropertyNames = new[] { nameof(Uncloneable) })]
    [SimpleConfigDialog(SettingsType.EnumValue, "Vorschau", 951, PropertyNames = new[] { nameof(PreviewType), nameof(PreviewTypeValues) })]
    [SimpleConfigDialog(SettingsType.Boolean, "Vorschau auch bei leerem Feld anzeigen", 952, PropertyNames = new[] { nameof(ShowPreviewIfEmpty) })]
    class MailDocumentConfigModel : DocumentConfigModel
    {
        public MailDocumentConfigModel()
        {
            // Every instance is flagged as a report template as soon as it is constructed.
            IsReportTemplate = true;
        }

        // Each tr._ call runs once, when the type is first initialised; the array only keeps their
        // results.
        private static readonly string[] _attributeTranslationMarking = {
            tr._(nameof(Subject)), tr._(nameof(SubjectExpression)), tr._(nameof(From)), tr._(nameof(FromExpression)), tr._(nameof(To)), tr._(nameof(ToExpression)),
            tr._(nameof(Cc)), tr._(nameof(CcExpression)), tr._(nameof(Bcc)), tr._(nameof(BccExpression))
        };

        // Literal and expression use different keys and config types, so both can be stored for
        // the same setting.
        [ConfigValue("mail_subject", ERPConfigType.String)]
        public string Subject { get => GetValue<string>(); set => SetValue(value); }

        [ConfigValue("mail_subject_expression", ERPConfigType.Expression)]
        public string SubjectExpression { get => GetValue<string>(); set => SetValue(value); }

        public override bool ShowCreateOnSave => false;

        public override bool ShowOCRTab => false;

        public override bool IsMailDocument => true;

        [ConfigValue("mail_from", ERPConfigType.String)]
        public string From { get => GetValue<string>(); set => SetValue(value); }

        [ConfigValue("mail_from_expression", ERPConfigType.Expression)]
        public string FromExpression { get => GetValue<string>(); set => SetValue(value); }

        [ConfigValue("mail_to", ERPConfigType.String)]
        public string To { get => GetValue<string>(); set => SetValue(value); }

        [ConfigValue("mail_to_expression", ERPConfigType.Expression)]
        public string ToExpression { get => GetValue<string>(); set => SetValue(value); }

        [ConfigValue("mail_cc", ERPConfigType.String)]
        public string Cc { get => GetValue<string>(); set => SetValue(value); }

        [ConfigValue("mail_cc_expression", ERPConfigType.Expression)]
        public string CcExpression { get => GetValue<string>(); set => SetValue(value); }

        [ConfigValue("mail_bcc", ERPConfigType.String)]
        public string Bcc { get => GetValue<string>(); set => SetValue(value); }

        [ConfigValue("mail_bcc_expression", ERPConfigType.Expression)]
        public string BccExpression { get => GetValue<string>(); set => SetValue(value); }

        protected override string GetTemplateName()
        {
            // When the model sits under a table column, that column's display name becomes the
            // template name; otherwise a translated default is returned.
            if (Parent is MgmtEditTableColumnModel model)
                return model.DisplayName;
            return tr._(@"Benutzerdefiniertes E-Mail-Dokument");
        }

        public override bool ShowTypeSelection => false;
    }
}
