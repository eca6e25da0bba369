using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.DirectDebit
{
    internal static class DirectDebitTypeConverter
    {
        public static Document ToExportType(SepaDocument doc)
        {
            return new Document_SDD
            {
                CstmrDrctDbtInitn = new CustomerDirectDebitInitiationV08
                {
                    GrpHdr = new GroupHeader83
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

        private static PaymentInstruction29 ToExportType(this SepaGroup a)
        {
            return new PaymentInstruction29
            {
                PmtInfId = Guid.NewGuid().ToString().Substring(0, 35),
                PmtMtd = PaymentMethod2Code.DD,
                BtchBookg = a.BatchBooking,
                BtchBookgSpecified = true,
                NbOfTxs = a.TransactionsCount.ToString(),
                CtrlSum = a.ControlSum,
                CtrlSumSpecified = true,
                PmtTpInf = new PaymentTypeInformation29
                {
                    SvcLvl = new[] { new ServiceLevel8Choice { Item = "SEPA" } },
                    LclInstrm = new LocalInstrument2Choice { Item = a.UseB2B ? "B2B" : "CORE" },
                    SeqTp = SequenceType3Code.RCUR,
                    SeqTpSpecified = true
                },
                ReqdColltnDt = a.ExecutionDate,
                Cdtr = new PartyIdentification135
                {
                    Nm = a.MyName
                },

                CdtrAcct = new CashAccount38
                {
                    Id = new AccountIdentification4Choice
                    {
                        Item = a.MyIBAN
                    }
                },

                CdtrAgt = new BranchAndFinancialInstitutionIdentification6
                {
                    FinInstnId = new FinancialInstitutionIdentification18
                    {
                        Item = a.MyBIC
                    }
                },

                CdtrSchmeId = new PartyIdentification135
                {
                    Id = new Party38Choice
                    {
                        Item = new PersonIdentification13
                        {
                            Othr = new GenericPersonIdentification1[]
                            {
                                new GenericPersonIdentification1
                                {
                                    Id = a.CreditorIdentifier,
                                    SchmeNm = new PersonIdentificationSchemeName1Choice
                                    {
                                        Item = "SEPA",
                                        ItemElementName = ItemChoiceType1.Prtry
                                    }
                                }
                            }
                        }
                    }
                },
                ChrgBr = ChargeBearerType1Code.SLEV,
                DrctDbtTxInf = a.Transactions.Select(s => s.ToExportType()).ToArray()
            };
        }

        private static DirectDebitTransactionInformation23 ToExportType(this SepaTransaction a)
        {
            DirectDebitTransactionInformation23 transactionInfo = new DirectDebitTransactionInformation23
            {
                PmtId = new PaymentIdentification6
                {
                    EndToEndId = a.TransactionId
                },

                InstdAmt = new ActiveOrHistoricCurrencyAndAmount
                {
                    Ccy = "EUR",
                    Value = a.Amount
                },

                DbtrAgt = new BranchAndFinancialInstitutionIdentification6
                {
                    FinInstnId = new FinancialInstitutionIdentification18
                    {
                        Item = a.OtherBIC
                    }
                },

                Dbtr = new PartyIdentification135
                {
                    Nm = a.OtherName
                },

                DbtrAcct = new CashAccount38
                {
                    Id = new AccountIdentification4Choice
                    {
                        Item = a.OtherIBAN
                    }
                }
            };

            if (!string.IsNullOrEmpty(a.PurposeCode))
            {
                transactionInfo.Purp = new Purpose2Choice { Item = a.PurposeCode };
            }

            string rmtInfToSend = a.RemittanceInformation;
            if (!string.IsNullOrEmpty(rmtInfToSend))
            {
                transactionInfo.RmtInf = new RemittanceInformation16();

                if (rmtInfToSend.Length > 140)
                {
                    rmtInfToSend = rmtInfToSend.Substring(0, 140);
                }

                transactionInfo.RmtInf.Ustrd = new[] { rmtInfToSend };
            }

            transactionInfo.DrctDbtTx = new DirectDebitTransaction10
            {
                MndtRltdInf = new MandateRelatedInformation14
                {
                    MndtId = a.MandateId,
                    DtOfSgntr = a.DateOfSignature ?? new DateTime(),
                    DtOfSgntrSpecified = true
                }
            };

            return transactionInfo;
        }
    }

    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [Serializable()]
    [DebuggerStepThrough()]
    [XmlTypeAttribute(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    [XmlIncludeAttribute(typeof(Document_SDD))]
    public class Document : SepaBase
    {
        public override string Namespace => "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08";

        public override byte[] Schema => DMS.ClientPlugin.ERP.Properties.Resources.pain_008_001_08_GBIC_5;

        [XmlAttributeAttribute("schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string xsiSchemaLocation = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08 pain.008.001.08.xsd";

        private CustomerDirectDebitInitiationV08 cstmrDrctDbtInitnField;

        /// <remarks/>
        public CustomerDirectDebitInitiationV08 CstmrDrctDbtInitn
        {
            get
            {
                return this.cstmrDrctDbtInitnField;
            }
            set
            {
                this.cstmrDrctDbtInitnField = value;
            }
        }
    }
}
