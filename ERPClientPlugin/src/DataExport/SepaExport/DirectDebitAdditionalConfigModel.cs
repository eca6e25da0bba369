/*
 * Direct-debit SEPA config model that turns off grouping by debtor.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport {
    internal class DirectDebitAdditionalConfigModel : SepaAdditionalConfigModel {
        public override bool GroupedByDebtor => false;
    }
}
