using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.CreditTransfer
{
    /// <summary>
    /// Provides the financial institution information.
    /// </summary>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [Serializable]
    [DebuggerStepThrough]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    [XmlInclude(typeof(BranchAndFinancialInstitutionIdentification6_SCT_SCTinst))]
    [XmlInclude(typeof(BranchAndFinancialInstitutionIdentification6_SCT_SCTinst_2))]
    public class BranchAndFinancialInstitutionIdentification6
    {

        private FinancialInstitutionIdentification18 finInstnIdField;

        /// <remarks/>
        public FinancialInstitutionIdentification18 FinInstnId
        {
            get
            {
                return finInstnIdField;
            }
            set
            {
                finInstnIdField = value;
            }
        }
    }
}
