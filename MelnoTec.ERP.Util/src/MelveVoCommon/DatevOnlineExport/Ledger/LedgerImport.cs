using System;
using System.Xml.Serialization;

namespace MelveVoCommon.DatevOnlineExport.Ledger
{
    /// <summary>
    /// A ledger file of the DATEV online export: one invoice (consolidate) with its booking lines,
    /// as accounts payable (incoming invoice) or accounts receivable (outgoing invoice) entries.
    /// </summary>
    [XmlRoot(Namespace = DatevOnlineConstants.LEDGER_NS, IsNullable = false)]
    [XmlType(Namespace = DatevOnlineConstants.LEDGER_NS)]
    public class LedgerImport
    {
        /// <summary>
        /// Holds the invoice totals and its booking lines.
        /// </summary>
        public consolidate consolidate { get; set; }

        /// <summary>
        /// Both attributes default to the constants and are written on every file unless set
        /// otherwise.
        /// </summary>
        [XmlAttribute]
        public string version { get; set; } = DatevOnlineConstants.VERSION;

        [XmlAttribute]
        public string generating_system { get; set; } = DatevOnlineConstants.GENERATING_SYSTEM;
    }

    [XmlType(Namespace = DatevOnlineConstants.LEDGER_NS)]
    public class consolidate
    {
        /// <summary>
        /// The runtime type of each entry picks its element name. A ledgerEntry subclass not listed
        /// here cannot be serialized.
        /// </summary>
        [XmlElement("accountsPayableLedger", typeof(accountsPayableLedger))]
        [XmlElement("accountsReceivableLedger", typeof(accountsReceivableLedger))]
        public ledgerEntry[] Items { get; set; }

        [XmlAttribute]
        public decimal consolidatedAmount { get; set; }

        /// <summary>
        /// DataType "date" writes only the date part (e.g. 2024-03-05); the time of day is dropped.
        /// </summary>
        [XmlAttribute(DataType = "date")]
        public DateTime consolidatedDate { get; set; }

        [XmlAttribute]
        public string consolidatedInvoiceId { get; set; }

        [XmlAttribute]
        public string consolidatedCurrencyCode { get; set; }
    }

    /// <summary>
    /// One booking line; optional values are written only where their ...Specified is set or the
    /// text is not null.
    /// </summary>
    [XmlType(Namespace = DatevOnlineConstants.LEDGER_NS)]
    public abstract class ledgerEntry
    {
        /// <summary>
        /// Has no Specified flag, so it is always written, as DateTime's default if never set.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime date { get; set; }

        /// <summary>
        /// Always written, even when 0.
        /// </summary>
        public decimal amount { get; set; }

        public decimal discountAmount { get; set; }

        /// <summary>
        /// XmlIgnore keeps the flag itself out of the file. XmlSerializer pairs a member "x" with
        /// "xSpecified" by name to decide whether x is written, so renaming either breaks the
        /// pairing.
        /// </summary>
        [XmlIgnore]
        public bool discountAmountSpecified { get; set; }

        public uint accountNo { get; set; }

        [XmlIgnore]
        public bool accountNoSpecified { get; set; }

        public byte buCode { get; set; }

        [XmlIgnore]
        public bool buCodeSpecified { get; set; }

        public decimal costAmount { get; set; }

        [XmlIgnore]
        public bool costAmountSpecified { get; set; }

        /// <summary>
        /// Plain strings have no flag: null leaves the element out.
        /// </summary>
        public string costCategoryId { get; set; }

        public string costCategoryId2 { get; set; }

        public decimal tax { get; set; }

        [XmlIgnore]
        public bool taxSpecified { get; set; }

        public string information { get; set; }

        public string currencyCode { get; set; }

        public string invoiceId { get; set; }

        public string bookingText { get; set; }

        public string partyId { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime paidAt { get; set; }

        [XmlIgnore]
        public bool paidAtSpecified { get; set; }

        public string internalInvoiceId { get; set; }

        public string vatId { get; set; }

        public string iban { get; set; }

        public string swiftCode { get; set; }

        public string bankCountry { get; set; }

        public uint bpAccountNo { get; set; }

        [XmlIgnore]
        public bool bpAccountNoSpecified { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime deliveryDate { get; set; }

        [XmlIgnore]
        public bool deliveryDateSpecified { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime dueDate { get; set; }

        [XmlIgnore]
        public bool dueDateSpecified { get; set; }

        public decimal discountPercentage { get; set; }

        [XmlIgnore]
        public bool discountPercentageSpecified { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime discountPaymentDate { get; set; }

        [XmlIgnore]
        public bool discountPaymentDateSpecified { get; set; }
    }

    [XmlType(Namespace = DatevOnlineConstants.LEDGER_NS)]
    public class accountsPayableLedger : ledgerEntry
    {
        public string supplierName { get; set; }

        public string supplierCity { get; set; }
    }

    [XmlType(Namespace = DatevOnlineConstants.LEDGER_NS)]
    public class accountsReceivableLedger : ledgerEntry
    {
        public string customerName { get; set; }

        public string customerCity { get; set; }
    }
}
