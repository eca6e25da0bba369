using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.CreditTransfer
{
    /// <summary>
    /// Credit-transfer exporter: our account pays the other party; converts the document to the
    /// pain.001 type. The receiver's BIC is optional and no mandate is needed.
    /// </summary>
    internal class CreditTransferExporter : SepaExporterBase
    {
        protected override SepaBase ToExportType(SepaDocument sepaDoc)
        {
            return CreditTransferTypeConverter.ToExportType(sepaDoc);
        }

        protected override bool ValidateTransaction(SepaTransaction transaction, ref string message)
        {
            return true;
        }

        protected override bool ValidateGroup(SepaGroup group, ref string message)
        {
            return true;
        }

        protected override string MyType => tr._("Auftraggeber");
        protected override string OtherType => tr._("Empfänger");

        protected override int MaxVersion => 3;

        protected override string FileNameSuffix => tr._("Überweisungen");
    }
}
