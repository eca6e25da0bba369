using System;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.CreditTransfer
{
    /// <summary>
    /// Writes a SEPA document as pain.001.001.09: one payment instruction per group (our account
    /// pays), one credit transfer per transaction (the other party receives).
    /// </summary>
    internal static class CreditTransferTypeConverter
    {
        /// <summary>
        /// NbOfTxs and CtrlSum are totals over all groups; groups of 3 and 2 transactions give "5".
        /// The initiating party's name comes from the first group only. With no groups both totals
        /// are zero and the name is null, so no Nm is written.
        /// </summary>
        public static Document ToExportType(SepaDocument doc)
        {
            return new Document
            {
                CstmrCdtTrfInitn = new CustomerCreditTransferInitiationV09
                {
                    GrpHdr = new GroupHeader85
                    {
                        MsgId = doc.MessageID,
                        CreDtTm = doc.CreationTime,
                        NbOfTxs = doc.Groups.Sum(a => a.TransactionsCount).ToString(),
                        CtrlSum = doc.Groups.Sum(a => a.ControlSum),
                        CtrlSumSpecified = true,
                        InitgPty = new PartyIdentification135 { Nm = doc.Groups.FirstOrDefault()?.InitiatorName }
                    },
                    PmtInf = doc.Groups.Select(a => a.ToExportType()).ToArray()
                }
            };
        }

        private static PaymentInstruction30 ToExportType(this SepaGroup a)
        {
            return new PaymentInstruction30
            {
                PmtInfId = Guid.NewGuid().ToString().Substring(0, 35),
                PmtMtd = PaymentMethod3Code.TRF,
                BtchBookg = a.BatchBooking,
                BtchBookgSpecified = true,
                NbOfTxs = a.TransactionsCount.ToString(),
                CtrlSum = a.ControlSum,
                CtrlSumSpecified = true,
                PmtTpInf = new PaymentTypeInformation26 { SvcLvl = new ServiceLevel8Choice { Item = "SEPA" } },
                ReqdExctnDt = new DateAndDateTime2Choice { Item = a.ExecutionDate },
                Dbtr = new PartyIdentification135 { Nm = a.MyName },
                DbtrAcct = new CashAccount38 { Id = new AccountIdentification4Choice { Item = a.MyIBAN } },
                DbtrAgt = new BranchAndFinancialInstitutionIdentification6 { FinInstnId = new FinancialInstitutionIdentification18 { Item = a.MyBIC } },
                ChrgBr = ChargeBearerType1Code.SLEV,
                CdtTrfTxInf = a.Transactions.Select(s => s.ToExportType()).ToArray()
            };
        }

        private static CreditTransferTransaction34 ToExportType(this SepaTransaction a)
        {
            var transactionInfo = new CreditTransferTransaction34
            {
                PmtId = new PaymentIdentification6 { EndToEndId = a.TransactionId },
                Amt = new AmountType4Choice { Item = new ActiveOrHistoricCurrencyAndAmount { Ccy = "EUR", Value = a.Amount } },
                Cdtr = new PartyIdentification135 { Nm = a.OtherName },
                CdtrAcct = new CashAccount38 { Id = new AccountIdentification4Choice { Item = a.OtherIBAN } }
            };

            // The receiver's BIC is optional in a SEPA credit transfer.
            if (!string.IsNullOrEmpty(a.OtherBIC))
            {
                transactionInfo.CdtrAgt = new BranchAndFinancialInstitutionIdentification6 { FinInstnId = new FinancialInstitutionIdentification18 { Item = a.OtherBIC } };
            }

            // When no purpose code is given, Purp stays null and is absent from the XML.
            if (!string.IsNullOrEmpty(a.PurposeCode))
            {
                transactionInfo.Purp = new Purpose2Choice { Item = a.PurposeCode };
            }

            string rmtInfToSend = a.RemittanceInformation;
            if (!string.IsNullOrEmpty(rmtInfToSend))
            {
                // The text is cut to 140 characters, so a 150-character text keeps its first 140.
                // An empty text sends no RmtInf at all.
                if (rmtInfToSend.Length > 140)
                {
                    rmtInfToSend = rmtInfToSend.Substring(0, 140);
                }
                transactionInfo.RmtInf = new RemittanceInformation16 { Ustrd = new[] { rmtInfToSend } };
            }

            return transactionInfo;
        }
    }
}
