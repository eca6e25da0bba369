using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.CreditTransfer
{
    /// <summary>
    /// Amount/ccy_Type
    /// </summary>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [Serializable]
    [DebuggerStepThrough]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    [XmlInclude(typeof(ActiveOrHistoricCurrencyAndAmount_SCT_SCTinst))]
    public class ActiveOrHistoricCurrencyAndAmount
    {
        private string? ccyField;

        private decimal valueField;

        /// <remarks/>
        [XmlAttribute]
        public string? Ccy
        {
            get
            {
                return ccyField;
            }
            set
            {
                ccyField = value;
            }
        }

        /// <remarks/>
        [XmlText]
        public decimal Value
        {
            get
            {
                return valueField;
            }
            set
            {
                valueField = value;
            }
        }
    }
}
