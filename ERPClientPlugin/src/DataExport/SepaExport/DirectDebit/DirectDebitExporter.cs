/*
 * Supplies the direct-debit specifics to SepaExporterBase. It converts a SepaDocument into the
 * pain.008 Document through DirectDebitTypeConverter, checks each transaction and each group, and
 * provides the labels, file-name suffix and maximum version the base uses. Both checks stop at the
 * first failure, set the message and return false.
 */
using System;
using System.Text.RegularExpressions;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.DirectDebit
{
    internal class DirectDebitExporter : SepaExporterBase
    {
        public DirectDebitExporter()
        { }

        protected override SepaBase ToExportType(SepaDocument sepaDoc)
        {
            return DirectDebitTypeConverter.ToExportType(sepaDoc);
        }

        /// <summary>
        /// Checks run in this order: signature date present, signature date not later than the
        /// local current time, mandate ID present, mandate ID characters valid, then other party's
        /// BIC present.
        /// </summary>
        protected override bool ValidateTransaction(SepaTransaction transaction, ref string message)
        {
            if (transaction.DateOfSignature == null)
            {
                message = tr._("Transaktion hat kein Ausfertigungsdatum");
                return false;
            }

            if (transaction.DateOfSignature > DateTime.Now)
            {
                message = tr._("Transaktion hat Ausfertigungsdatum in der Zukunft");
                return false;
            }

            if (string.IsNullOrEmpty(transaction.MandateId))
            {
                message = tr._("Transaktion hat keine Mandatsreferenz");
                return false;
            }

            // Allows one or more letters, digits or the characters - , + ? ( ) / : . ' only, so
            // "AB 12" fails on its space while "AB-12/3" passes.
            string mandateIdPattern = "^[a-zA-Z0-9\\-,\\+\\?\\(\\)/:\\.']+$";
            if (!Regex.Match(transaction.MandateId, mandateIdPattern).Success)
            {
                message = tr._("Mandatsreferenz enthält ungültige Zeichen");
                return false;
            }

            if (string.IsNullOrEmpty(transaction.OtherBIC))
            {
                message = tr._("Transaktion hat keine Gläubiger-BIC");
                return false;
            }

            return true;
        }

        protected override bool ValidateGroup(SepaGroup group, ref string message)
        {
            if (string.IsNullOrEmpty(group.CreditorIdentifier))
            {
                message = tr._("Gruppe hat keine Gläubiger-ID");
                return false;
            }

            //whitespaces entfernen beim CI
            group.CreditorIdentifier = Regex.Replace(group.CreditorIdentifier, @"\s+", string.Empty);

            // Two letters or digits, then two digits, three upper-case letters, and 1 to 30
            // letters or digits. For example, "AB12XYZ9" passes and "AB12xyz9" fails. The check
            // runs on the value after whitespace is stripped, and the stripped value stays on the
            // group.
            string ciPattern = "^[a-zA-Z0-9]{2}[0-9]{2}[A-Z]{3}[a-zA-Z0-9]{1,30}$";
            if (!Regex.Match(group.CreditorIdentifier, ciPattern).Success)
            {
                message = tr._("Gläubiger-ID ist nicht konform zur SEPA Schema Vorgabe");
                return false;
            }

            return true;
        }

        protected override string MyType => tr._("Mitglied");
        protected override string OtherType => tr._("Zahler");

        protected override int MaxVersion => 3;

        protected override string FileNameSuffix => tr._("Lastschriften");
    }
}
