using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.DirectDebit
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [DebuggerStepThrough()]
    [XmlTypeAttribute(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    [XmlIncludeAttribute(typeof(FinancialInstitutionIdentification18_SDD))]
    [XmlIncludeAttribute(typeof(FinancialInstitutionIdentification18_SDD_2))]
    public class FinancialInstitutionIdentification18
    {
        private object itemField;

        /// <remarks/>
        [XmlElementAttribute("BICFI", typeof(string))]
        [XmlElementAttribute("Othr", typeof(GenericFinancialIdentification1))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }
    }
}
