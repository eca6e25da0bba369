/*
 * Defines the SEPA direct-debit export type for the plugin's export framework. A static array
 * describes each per-transaction value the user maps: its path, whether it is required, its data
 * type, and whether it may come from an expression, a reference or a system field. Create combines
 * that array with the exporter, additional-config model and config control types into an
 * ExportTypeDefinition, so the host gets the field list and the working classes from one call.
 * Each call returns a new definition object, but all of them share the same static ExportField
 * instances.
 */
using System;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.DirectDebit
{
    /// <summary>
    /// Holds no instance state, so everything this export type provides comes from the constants
    /// and the static Create factory.
    /// </summary>
    internal class DirectDebitExportType : SepaExportTypeBase
    {
        public const string EXPORT_TYPE_NAME = "sepa_debit_3_0";
        /// <summary>
        /// This is the same string as the ExportTypeId literal set in Create, so both identify the
        /// same export type.
        /// </summary>
        public const string EXPORT_TYPE_ID = "ec7ce58f-b7cb-4a25-bbae-fa9929712b94";

        public DirectDebitExportType()
        { }

        /// <summary>
        /// Nineteen field descriptors: eleven are required (Optional = false) and eight are
        /// optional. Names are dotted paths under Settings.Transactions, and the address fields sit
        /// one level deeper under Address. Every entry except EndToEndIdentification accepts
        /// expression, reference and system-field sources. EndToEndIdentification accepts none of
        /// them, uses the Default data type and is the only entry with ShowInDialog set.
        /// DateOfSignature is optional here, yet the exporter's ValidateTransaction still rejects a
        /// transaction whose DateOfSignature is null.
        /// </summary>
        private static readonly ExportField[] transactionTypeExportFields = new[]
        {
            new ExportField
            {
                // The 140 in the display name matches the converter's handling of
                // RemittanceInformation. Text longer than 140 characters is cut to its first 140
                // before it goes into the XML, so a 150-character subject loses its last 10
                // characters. An empty subject leaves out the remittance block entirely.
                Name = "Settings.Transactions.RemittanceInformation",
                DisplayName = tr._("Betreff (140)"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false
            },
            new ExportField
            {
                Name = "Settings.Transactions.Amount",
                DisplayName = tr._("Betrag"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false
            },
            new ExportField
            {
                Name = "Settings.Transactions.OtherIBAN",
                DisplayName = tr._("IBAN Zahler"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false
            },
            new ExportField
            {
                Name = "Settings.Transactions.OtherName",
                DisplayName = tr._("Name Zahler"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false
            },
            new ExportField
            {
                Name = "Settings.Transactions.OtherBIC",
                DisplayName = tr._("BIC Zahler"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false
            },
            new ExportField
            {
                Name = "Settings.Transactions.TransactionId",
                DisplayName = tr._("Mitglieder-Nr."),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false
            },
            new ExportField
            {
                Name = "Settings.Transactions.MandateId",
                DisplayName = tr._("Mandat-ID"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false
            },
            new ExportField
            {
                Name = "Settings.Transactions.DateOfSignature",
                DisplayName = tr._("Mandatsdatum"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = true
            },
            new ExportField
            {
                Name = "Settings.Transactions.PurposeCode",
                DisplayName = tr._("Kategorie-Purpose"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false,
            },
            new ExportField
            {
                Name = "Settings.Transactions.IsSequenceTypeFirst",
                DisplayName = tr._("IsSequenceTypeFirst"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Bool,
                Optional = false
            },
            new ExportField
            {
                Name = "Settings.Transactions.Address.Street1",
                DisplayName = tr._("Strasse"),
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.MultilineText
            },
            new ExportField
            {
                Name = "Settings.Transactions.Address.City",
                DisplayName = tr._("Settings.Transactions.Address.City"),
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text
            },
            new ExportField
            {
                Name = "Settings.Transactions.UnstructuredRemittanceInformation",
                DisplayName = tr._("Settings.Transactions.UnstructuredRemittanceInformation"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = true
            },
            new ExportField
            {
                Name = "Settings.Transactions.RemittanceInformationCreditorReferenceType",
                DisplayName = tr._("RemittanceInformationCreditorReferenceType"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = true
            },
            new ExportField
            {
                Name = "Settings.Transactions.RemittanceInformationCreditorReferenceIssuer",
                DisplayName = tr._("Settings.Transactions.RemittanceInformationCreditorReferenceIssuer"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Bool,
                Optional = true
            },
            new ExportField
            {
                Name = "Settings.Transactions.ContactName",
                DisplayName = tr._("ContactName"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.MultilineText
            },
            new ExportField
            {
                Name = "Settings.Transactions.ContactPhone",
                DisplayName = tr._("ContactPhone"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.MultilineText
            },
            new ExportField
            {
                Name = "Settings.Transactions.ContactEMail",
                DisplayName = tr._("ContactEMail"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.MultilineText
            },
            new ExportField
            {
                Name = "Settings.Transactions.EndToEndIdentification",
                DisplayName = tr._("Settings.Transactions.EndToEndIdentification"),
                Optional = true,
                CanBeExpression = false,
                CanBeRef = false,
                CanBeSystemField = false,
                DataType = ERPDataType.Default,
                ShowInDialog = true
            },
        };

        /// <summary>
        /// Version 3 matches the exporter's MaxVersion of 3. MultiExport and HasScript are both
        /// enabled. Fields points at the shared static array rather than a copy, so changing an
        /// ExportField through one definition changes it in every definition Create has returned.
        /// ExporterType names DirectDebitExporter, which supplies the validation and the conversion
        /// into the pain.008 document.
        /// </summary>
        public static ExportTypeDefinition Create() => new ExportTypeDefinition
        {
            DisplayName = tr._("SEPA Lastschriften"),
            InternalName = "SepaExportDirectDebit",
            Version = 3,
            ExportTypeId = "ec7ce58f-b7cb-4a25-bbae-fa9929712b94",
            MultiExport = true,
            Fields = transactionTypeExportFields,
            ExporterType = typeof(DirectDebitExporter),
            FieldLabel = tr._("XML Dateiname"),
            ActionName = "SEPAExportDirectDebit_Action",
            IconName = "banktransfer-icon@2x,24x24",
            AdditionalConfigModelType = typeof(DirectDebitAdditionalConfigModel),
            AdditionalConfigControlType = typeof(SepaAdditionalConfigControl),
            HasScript = true
        };
    }
}
