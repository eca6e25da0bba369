using System;
using System.Xml.Serialization;

// The ISO 20022 pain.001.001.09 (SEPA credit transfer initiation) types the credit transfer export writes, with the
// elements it fills; the existing classes of this folder (account, amount, agent) are used as they stand.
namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.CreditTransfer
{
    /// <summary>
    /// Root element. Namespace and Schema override SepaBase's members with the pain.001.001.09
    /// namespace and the bundled schema resource. Keep both in step with the XmlType namespaces of
    /// this file.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    [XmlRoot("Document", Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09", IsNullable = false)]
    public class Document : SepaBase
    {
        public override string Namespace => "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09";

        public override byte[] Schema => DMS.ClientPlugin.ERP.Properties.Resources.pain_001_001_09_GBIC_5;

        /// <summary>
        /// Written as xsi:schemaLocation on the root. It is a public field, so the serializer
        /// includes it like a property.
        /// </summary>
        [XmlAttribute("schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string xsiSchemaLocation = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09 pain.001.001.09.xsd";

        public CustomerCreditTransferInitiationV09 CstmrCdtTrfInitn { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class CustomerCreditTransferInitiationV09
    {
        public GroupHeader85 GrpHdr { get; set; }

        [XmlElement("PmtInf")]
        public PaymentInstruction30[] PmtInf { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class GroupHeader85
    {
        public string MsgId { get; set; }

        public DateTime CreDtTm { get; set; }

        /// <summary>
        /// Text rather than a number, as the schema types the count as numeric text.
        /// </summary>
        public string NbOfTxs { get; set; }

        public decimal CtrlSum { get; set; }

        /// <summary>
        /// The serializer writes CtrlSum only while CtrlSumSpecified is true; the flag itself never
        /// appears in the XML.
        /// </summary>
        [XmlIgnore]
        public bool CtrlSumSpecified { get; set; }

        public PartyIdentification135 InitgPty { get; set; }
    }

    /// <summary>
    /// The serializer writes members in declaration order, which follows the schema sequence.
    /// Moving a member breaks that order in the XML.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class PaymentInstruction30
    {
        public string PmtInfId { get; set; }

        public PaymentMethod3Code PmtMtd { get; set; }

        public bool BtchBookg { get; set; }

        [XmlIgnore]
        public bool BtchBookgSpecified { get; set; }

        public string NbOfTxs { get; set; }

        public decimal CtrlSum { get; set; }

        [XmlIgnore]
        public bool CtrlSumSpecified { get; set; }

        public PaymentTypeInformation26 PmtTpInf { get; set; }

        public DateAndDateTime2Choice ReqdExctnDt { get; set; }

        public PartyIdentification135 Dbtr { get; set; }

        public CashAccount38 DbtrAcct { get; set; }

        public BranchAndFinancialInstitutionIdentification6 DbtrAgt { get; set; }

        public ChargeBearerType1Code ChrgBr { get; set; }

        [XmlElement("CdtTrfTxInf")]
        public CreditTransferTransaction34[] CdtTrfTxInf { get; set; }
    }

    /// <summary>
    /// Each enum member is written as its name, so TRF and SLEV appear verbatim.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public enum PaymentMethod3Code
    {
        TRF,
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public enum ChargeBearerType1Code
    {
        SLEV,
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class PaymentTypeInformation26
    {
        public ServiceLevel8Choice SvcLvl { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class ServiceLevel8Choice
    {
        [XmlElement("Cd")]
        public string Item { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class DateAndDateTime2Choice
    {
        /// <summary>
        /// DataType date writes only the date part, without the time.
        /// </summary>
        [XmlElement("Dt", DataType = "date")]
        public DateTime Item { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class PartyIdentification135
    {
        public string Nm { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class CashAccount38
    {
        public AccountIdentification4Choice Id { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class FinancialInstitutionIdentification18
    {
        [XmlElement("BICFI")]
        public string Item { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class CreditTransferTransaction34
    {
        public PaymentIdentification6 PmtId { get; set; }

        public AmountType4Choice Amt { get; set; }

        /// <summary>
        /// CdtrAgt precedes Cdtr as in the schema sequence. A null CdtrAgt, Purp or RmtInf is left
        /// out of the XML.
        /// </summary>
        public BranchAndFinancialInstitutionIdentification6 CdtrAgt { get; set; }

        public PartyIdentification135 Cdtr { get; set; }

        public CashAccount38 CdtrAcct { get; set; }

        public Purpose2Choice Purp { get; set; }

        public RemittanceInformation16 RmtInf { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class PaymentIdentification6
    {
        public string EndToEndId { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class Purpose2Choice
    {
        [XmlElement("Cd")]
        public string Item { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class RemittanceInformation16
    {
        /// <summary>
        /// Each array entry becomes its own Ustrd element; the converter sends at most one.
        /// </summary>
        [XmlElement("Ustrd")]
        public string[] Ustrd { get; set; }
    }
}
