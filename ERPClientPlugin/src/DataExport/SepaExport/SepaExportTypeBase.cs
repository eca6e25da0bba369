/*
 * Holds the names of export configuration fields that the SEPA export looks up. Each value must
 * equal a configured field's Name. For example, SetData in SepaAdditionalConfigModel finds
 * INITING_PARTY_FIELD with an exact == comparison. Changing a string therefore changes which
 * configured field matches.
 */
using System.Xml.Serialization;
using MelnoTec.Common;
using MelnoTec.ERP.Util;
using Newtonsoft.Json;
using MelnoTec.DMS.App.Connect;
using System.Xml.Schema;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport {
    internal class SepaExportTypeBase {
        /// <summary>
        /// The comparison is ordinal, so case, spaces and the umlaut in EXECUTION_DATE_FIELD must
        /// match exactly.
        /// </summary>
        public const string AMOUNT_FIELD = "Betrag";
        public const string OTHER_NAME_FIELD = "Name";
        public const string OTHER_BIC_FIELD = "BIC";
        public const string OTHER_IBAN_FIELD = "IBAN";
        public const string REMITTANCE_FIELD = "Verwendungszweck";
        public const string EXPORTED_AT_FIELD = "Exportiert am";
        public const string MY_NAME_FIELD = "Name_Debitor";
        public const string MY_IBAN_FIELD = "Iban_Debitor";
        public const string MY_BIC_FIELD = "Bic_Debitor";
        public const string BATCH_BOOKING_FIELD = "BATCH_BOOKING";
        public const string GROUP_BOOKING_FIELD = "GROUP_BOOKING";
        public const string MERGE_FIELD = "MERGE_BOOKING";
        public const string EXECUTION_DATE_FIELD = "Ausführungstermin";
        public const string PURPOSE_CODE_FIELD = "PURPOSE_CODE";
        /// <summary>
        /// Target field of the legacy InitiatingParty migration in
        /// SepaAdditionalConfigModel.SetData.
        /// </summary>
        public const string INITING_PARTY_FIELD = "INITING_PARTY";
        public const string MANDATE_ID_FIELD = "mandate_id";
        public const string CREDITOR_IDENTIFIER_FIELD = "creditor_identifier";
        public const string B2B_FIELD = "b2b";
        public const string DATE_OF_SIGNATURE_FIELD = "date_of_signature";
    }
}
