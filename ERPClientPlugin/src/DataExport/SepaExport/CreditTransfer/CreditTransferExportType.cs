using MelnoTec.Common;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.CreditTransfer
{
    /// <summary>
    /// The SEPA credit transfer export (pain.001.001.09): the same record values as the direct
    /// debit export, without mandate and creditor identifier.
    /// </summary>
    internal class CreditTransferExportType : SepaExportTypeBase
    {
        /// <summary>
        /// Fixed identifier of this export type, handed out as ExportTypeId by Create.
        /// </summary>
        public const string EXPORT_TYPE_ID = "f3dea563-8a44-45c7-af05-74b0f68396e1";

        /// <summary>
        /// Each Name after "Settings.Transactions." matches a SepaTransaction property that the
        /// converter reads. Only the receiver's BIC is optional here. The converter also leaves out
        /// the BIC, purpose and remittance elements when their value is empty.
        /// </summary>
        private static readonly ExportField[] transactionTypeExportFields = new[]
        {
            new ExportField
            {
                // The 140 in the caption is the limit CreditTransferTypeConverter cuts the
                // remittance text to.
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
                DisplayName = tr._("IBAN Empfänger"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false
            },
            new ExportField
            {
                Name = "Settings.Transactions.OtherName",
                DisplayName = tr._("Name Empfänger"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false
            },
            new ExportField
            {
                Name = "Settings.Transactions.OtherBIC",
                DisplayName = tr._("BIC Empfänger"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = true
            },
            new ExportField
            {
                Name = "Settings.Transactions.TransactionId",
                DisplayName = tr._("Referenz"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false
            },
            new ExportField
            {
                Name = "Settings.Transactions.PurposeCode",
                DisplayName = tr._("Kategorie-Purpose"),
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text,
                Optional = false
            },
        };

        /// <summary>
        /// Builds a new definition on each call, but all of them share the one static field array,
        /// so the fields must not be changed in place.
        /// </summary>
        public static ExportTypeDefinition Create() => new ExportTypeDefinition
        {
            DisplayName = tr._("SEPA Überweisungen"),
            InternalName = "SepaExportCreditTransfer",
            Version = 3,
            ExportTypeId = EXPORT_TYPE_ID,
            MultiExport = true,
            Fields = transactionTypeExportFields,
            ExporterType = typeof(CreditTransferExporter),
            FieldLabel = tr._("XML Dateiname"),
            ActionName = "SEPAExportCreditTransfer_Action",
            IconName = "banktransfer-icon@2x,24x24",
            AdditionalConfigModelType = typeof(SepaAdditionalConfigModel),
            AdditionalConfigControlType = typeof(SepaAdditionalConfigControl),
            HasScript = true
        };
    }
}
