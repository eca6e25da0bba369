using System;
using System.Xml.Serialization;

namespace MelveVoCommon.DatevOnlineExport.Dok
{
    /// <summary>
    /// document.xml of the DATEV online export: the document set, one document per ledger with the
    /// file of the invoice and the ledger file it is booked by (extension elements naming the files
    /// of the upload).
    /// </summary>
    [XmlRoot(Namespace = DatevOnlineConstants.DOCUMENT_NS, IsNullable = false)]
    [XmlType(Namespace = DatevOnlineConstants.DOCUMENT_NS)]
    public class archive
    {
        public header header { get; set; }

        [XmlArrayItem("document", IsNullable = false)]
        public document[] content { get; set; }

        [XmlAttribute]
        public string version { get; set; } = DatevOnlineConstants.VERSION;

        [XmlAttribute]
        public string generatingSystem { get; set; } = DatevOnlineConstants.GENERATING_SYSTEM;
    }

    [XmlType(Namespace = DatevOnlineConstants.DOCUMENT_NS)]
    public class header
    {
        public DateTime date { get; set; }

        public string description { get; set; }

        public int consultantNumber { get; set; }

        [XmlIgnore]
        public bool consultantNumberSpecified { get; set; }

        public int clientNumber { get; set; }

        [XmlIgnore]
        public bool clientNumberSpecified { get; set; }
    }

    [XmlType(Namespace = DatevOnlineConstants.DOCUMENT_NS)]
    public class document
    {
        public string description { get; set; }

        [XmlElement("extension")]
        public extension[] extension { get; set; }

        [XmlArrayItem("level", IsNullable = false)]
        public level[] repository { get; set; }
    }

    [XmlType(Namespace = DatevOnlineConstants.DOCUMENT_NS)]
    [XmlInclude(typeof(File))]
    [XmlInclude(typeof(accountsPayableLedger))]
    [XmlInclude(typeof(accountsReceivableLedger))]
    public abstract class extension
    {
    }

    /// <summary>
    /// The invoice's own file (name as in the upload).
    /// </summary>
    [XmlType(Namespace = DatevOnlineConstants.DOCUMENT_NS)]
    public class File : extension
    {
        [XmlAttribute]
        public string name { get; set; }
    }

    /// <summary>
    /// A ledger file (datafile as in the upload) with its booking month and DATEV folder.
    /// </summary>
    [XmlType(Namespace = DatevOnlineConstants.DOCUMENT_NS)]
    public abstract class ledgerExtension : extension
    {
        [XmlElement("property")]
        public property[] property { get; set; }

        [XmlAttribute]
        public string datafile { get; set; }
    }

    [XmlType(Namespace = DatevOnlineConstants.DOCUMENT_NS)]
    public class accountsPayableLedger : ledgerExtension
    {
    }

    [XmlType(Namespace = DatevOnlineConstants.DOCUMENT_NS)]
    public class accountsReceivableLedger : ledgerExtension
    {
    }

    [XmlType(Namespace = DatevOnlineConstants.DOCUMENT_NS)]
    public class property
    {
        [XmlAttribute]
        public string key { get; set; }

        [XmlAttribute]
        public string value { get; set; }
    }

    [XmlType(Namespace = DatevOnlineConstants.DOCUMENT_NS)]
    public class level
    {
        [XmlAttribute]
        public int id { get; set; }

        [XmlAttribute]
        public string name { get; set; }
    }
}
