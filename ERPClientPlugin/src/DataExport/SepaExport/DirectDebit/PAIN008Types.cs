using System;
using System.Xml.Serialization;

// The ISO 20022 pain.008.001.08 (SEPA direct debit initiation) types the direct debit export writes, with the
// elements it fills; the *_SDD types are the SEPA restrictions of the base types that the XmlInclude attributes of
// the existing classes name.
namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.DirectDebit
{
    /// <summary>
    /// As in pain.001, declaration order is the XML element order. The *Specified flags decide
    /// whether the value-type members they name are written.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class CustomerDirectDebitInitiationV08
    {
        public GroupHeader83 GrpHdr { get; set; }

        [XmlElement("PmtInf")]
        public PaymentInstruction29[] PmtInf { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class GroupHeader83
    {
        public string MsgId { get; set; }

        public DateTime CreDtTm { get; set; }

        public string NbOfTxs { get; set; }

        public decimal CtrlSum { get; set; }

        [XmlIgnore]
        public bool CtrlSumSpecified { get; set; }

        public PartyIdentification135 InitgPty { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class PaymentInstruction29
    {
        public string PmtInfId { get; set; }

        public PaymentMethod2Code PmtMtd { get; set; }

        public bool BtchBookg { get; set; }

        [XmlIgnore]
        public bool BtchBookgSpecified { get; set; }

        public string NbOfTxs { get; set; }

        public decimal CtrlSum { get; set; }

        [XmlIgnore]
        public bool CtrlSumSpecified { get; set; }

        public PaymentTypeInformation29 PmtTpInf { get; set; }

        /// <summary>
        /// Only the date is written, without the time.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime ReqdColltnDt { get; set; }

        public PartyIdentification135 Cdtr { get; set; }

        public CashAccount38 CdtrAcct { get; set; }

        public BranchAndFinancialInstitutionIdentification6 CdtrAgt { get; set; }

        public ChargeBearerType1Code ChrgBr { get; set; }

        /// <summary>
        /// In SEPA the creditor identifier is carried here, nested as Id, PrvtId and Othr.
        /// </summary>
        public PartyIdentification135 CdtrSchmeId { get; set; }

        [XmlElement("DrctDbtTxInf")]
        public DirectDebitTransactionInformation23[] DrctDbtTxInf { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public enum PaymentMethod2Code
    {
        DD,
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class PaymentTypeInformation29
    {
        /// <summary>
        /// Each array entry becomes its own SvcLvl element.
        /// </summary>
        [XmlElement("SvcLvl")]
        public ServiceLevel8Choice[] SvcLvl { get; set; }

        public LocalInstrument2Choice LclInstrm { get; set; }

        /// <summary>
        /// An enum is always written unless gated. SeqTp appears only while SeqTpSpecified is true;
        /// when unset it holds FRST, the first member.
        /// </summary>
        public SequenceType3Code SeqTp { get; set; }

        [XmlIgnore]
        public bool SeqTpSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class LocalInstrument2Choice
    {
        [XmlElement("Cd")]
        public string Item { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public enum SequenceType3Code
    {
        /// <summary>
        /// Members are written by name. Their order fixes only the numeric values and the default,
        /// FRST.
        /// </summary>
        FRST,
        RCUR,
        FNAL,
        OOFF,
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public enum ChargeBearerType1Code
    {
        DEBT,
        CRED,
        SHAR,
        SLEV,
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class PartyIdentification135
    {
        public string Nm { get; set; }

        public Party38Choice Id { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class Party38Choice
    {
        /// <summary>
        /// Only a PersonIdentification13 can be serialized in Item; the serializer throws for any
        /// other non-null type.
        /// </summary>
        [XmlElement("PrvtId", typeof(PersonIdentification13))]
        public object Item { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class PersonIdentification13
    {
        [XmlElement("Othr")]
        public GenericPersonIdentification1[] Othr { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class PersonIdentificationSchemeName1Choice
    {
        /// <summary>
        /// Both elements take a string, so ItemElementName decides whether Cd or Prtry is written.
        /// Left unset, it is Cd, the first member.
        /// </summary>
        [XmlElement("Cd", typeof(string))]
        [XmlElement("Prtry", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType1 ItemElementName { get; set; }
    }

    /// <summary>
    /// IncludeInSchema = false makes this a helper for the choice above, not a schema type.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08", IncludeInSchema = false)]
    public enum ItemChoiceType1
    {
        Cd,
        Prtry,
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class OrganisationIdentificationSchemeName1Choice
    {
        [XmlElement("Cd")]
        public string Item { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class CashAccount38
    {
        public AccountIdentification4Choice Id { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class AccountIdentification4Choice
    {
        [XmlElement("IBAN")]
        public string Item { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class BranchAndFinancialInstitutionIdentification6
    {
        public FinancialInstitutionIdentification18 FinInstnId { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class PaymentIdentification6
    {
        public string EndToEndId { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class ActiveOrHistoricCurrencyAndAmount
    {
        /// <summary>
        /// Ccy becomes an attribute and Value the element text. The value is written in invariant
        /// notation with the decimal's own scale, so 12.50m becomes "12.50".
        /// </summary>
        [XmlAttribute]
        public string Ccy { get; set; }

        [XmlText]
        public decimal Value { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class MandateRelatedInformation14
    {
        public string MndtId { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime DtOfSgntr { get; set; }

        /// <summary>
        /// DtOfSgntr is written only while this flag is true.
        /// </summary>
        [XmlIgnore]
        public bool DtOfSgntrSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class CreditorReferenceInformation2
    {
        public string Ref { get; set; }
    }

    /// <summary>
    /// The *_SDD classes add no members. They exist as types for the XmlInclude attributes of their
    /// bases to name, so removing one breaks those attributes.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class Purpose2Choice_SDD : Purpose2Choice
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class RemittanceInformation16_SDD : RemittanceInformation16
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class ServiceLevel8Choice_SDD : ServiceLevel8Choice
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class StructuredRemittanceInformation16_SDD : StructuredRemittanceInformation16
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class FinancialInstitutionIdentification18_SDD : FinancialInstitutionIdentification18
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class FinancialInstitutionIdentification18_SDD_2 : FinancialInstitutionIdentification18
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class GenericFinancialIdentification1_SDD : GenericFinancialIdentification1
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class GenericFinancialIdentification1_SDD_2 : GenericFinancialIdentification1
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class GenericPersonIdentification1_SDD : GenericPersonIdentification1
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class DirectDebitTransaction10_SDD : DirectDebitTransaction10
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    public class DirectDebitTransactionInformation23_SDD : DirectDebitTransactionInformation23
    {
    }
}
