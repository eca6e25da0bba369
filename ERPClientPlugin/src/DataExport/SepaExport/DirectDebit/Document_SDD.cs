using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Diagnostics;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.DirectDebit
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [Serializable()]
    [DebuggerStepThrough()]
    [XmlTypeAttribute(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    [XmlRootAttribute("Document", Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08", IsNullable = false)]
    public class Document_SDD : Document
    {
    }
}
