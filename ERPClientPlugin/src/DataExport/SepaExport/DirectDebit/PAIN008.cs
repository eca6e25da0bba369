namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.DirectDebit {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    [System.Xml.Serialization.XmlInclude(typeof(Purpose2Choice_SDD))]
    public partial class Purpose2Choice {

        private string itemField;

        public Purpose2Choice() {
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Cd")]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    [System.Xml.Serialization.XmlInclude(typeof(RemittanceInformation16_SDD))]
    public partial class RemittanceInformation16 {

        private string[] ustrdField;

        private StructuredRemittanceInformation16[] strdField;

        public RemittanceInformation16() {
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Ustrd")]
        public string[] Ustrd {
            get {
                return this.ustrdField;
            }
            set {
                this.ustrdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Strd")]
        public StructuredRemittanceInformation16[] Strd {
            get {
                return this.strdField;
            }
            set {
                this.strdField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    [System.Xml.Serialization.XmlInclude(typeof(ServiceLevel8Choice_SDD))]
    public partial class ServiceLevel8Choice {

        private string itemField;

        public ServiceLevel8Choice() {
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Cd")]
        public string Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:iso:std:iso:20022:tech:xsd:pain.008.001.08")]
    [System.Xml.Serialization.XmlInclude(typeof(StructuredRemittanceInformation16_SDD))]
    public partial class StructuredRemittanceInformation16 {

        private CreditorReferenceInformation2 cdtrRefInfField;

        public StructuredRemittanceInformation16() {
        }

        /// <remarks/>
        public CreditorReferenceInformation2 CdtrRefInf {
            get {
                return this.cdtrRefInfField;
            }
            set {
                this.cdtrRefInfField = value;
            }
        }
    }
}
