using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.DirectDebit
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [Serializable()]
    [DebuggerStepThrough()]
    [XmlTypeAttribute(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    [XmlIncludeAttribute(typeof(DirectDebitTransactionInformation23_SDD))]
    public class DirectDebitTransactionInformation23
    {
        private PaymentIdentification6 pmtIdField;

        private PaymentTypeInformation29 pmtTpInfField;

        private ActiveOrHistoricCurrencyAndAmount instdAmtField;

        private ChargeBearerType1Code chrgBrField;

        private bool chrgBrFieldSpecified;

        private DirectDebitTransaction10 drctDbtTxField;

        private PartyIdentification135 ultmtCdtrField;

        private BranchAndFinancialInstitutionIdentification6 dbtrAgtField;

        private PartyIdentification135 dbtrField;

        private CashAccount38 dbtrAcctField;

        private PartyIdentification135 ultmtDbtrField;

        private Purpose2Choice purpField;

        private RemittanceInformation16 rmtInfField;

        /// <remarks/>
        public PaymentIdentification6 PmtId
        {
            get
            {
                return this.pmtIdField;
            }
            set
            {
                this.pmtIdField = value;
            }
        }

        /// <remarks/>
        public PaymentTypeInformation29 PmtTpInf
        {
            get
            {
                return this.pmtTpInfField;
            }
            set
            {
                this.pmtTpInfField = value;
            }
        }

        /// <remarks/>
        public ActiveOrHistoricCurrencyAndAmount InstdAmt
        {
            get
            {
                return this.instdAmtField;
            }
            set
            {
                this.instdAmtField = value;
            }
        }

        /// <remarks/>
        public ChargeBearerType1Code ChrgBr
        {
            get
            {
                return this.chrgBrField;
            }
            set
            {
                this.chrgBrField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool ChrgBrSpecified
        {
            get
            {
                return this.chrgBrFieldSpecified;
            }
            set
            {
                this.chrgBrFieldSpecified = value;
            }
        }

        /// <remarks/>
        public DirectDebitTransaction10 DrctDbtTx
        {
            get
            {
                return this.drctDbtTxField;
            }
            set
            {
                this.drctDbtTxField = value;
            }
        }

        /// <remarks/>
        public PartyIdentification135 UltmtCdtr
        {
            get
            {
                return this.ultmtCdtrField;
            }
            set
            {
                this.ultmtCdtrField = value;
            }
        }

        /// <remarks/>
        public BranchAndFinancialInstitutionIdentification6 DbtrAgt
        {
            get
            {
                return this.dbtrAgtField;
            }
            set
            {
                this.dbtrAgtField = value;
            }
        }

        /// <remarks/>
        public PartyIdentification135 Dbtr
        {
            get
            {
                return this.dbtrField;
            }
            set
            {
                this.dbtrField = value;
            }
        }

        /// <remarks/>
        public CashAccount38 DbtrAcct
        {
            get
            {
                return this.dbtrAcctField;
            }
            set
            {
                this.dbtrAcctField = value;
            }
        }

        /// <remarks/>
        public PartyIdentification135 UltmtDbtr
        {
            get
            {
                return this.ultmtDbtrField;
            }
            set
            {
                this.ultmtDbtrField = value;
            }
        }

        /// <remarks/>
        public Purpose2Choice Purp
        {
            get
            {
                return this.purpField;
            }
            set
            {
                this.purpField = value;
            }
        }

        /// <remarks/>
        public RemittanceInformation16 RmtInf
        {
            get
            {
                return this.rmtInfField;
            }
            set
            {
                this.rmtInfField = value;
            }
        }
    }
}
