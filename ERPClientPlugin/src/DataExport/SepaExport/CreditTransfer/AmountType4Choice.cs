using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.CreditTransfer
{
    /// <summary>
    /// Provides a choice for the amount as this instruction can be given with only an instructed amount.
    /// </summary>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [Serializable]
    [DebuggerStepThrough]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    [XmlInclude(typeof(AmountType4Choice_SCT_SCTinst))]
    public class AmountType4Choice
    {
        private ActiveOrHistoricCurrencyAndAmount? itemField;

        /// <remarks/>
        [XmlElement("InstdAmt")]
        public ActiveOrHistoricCurrencyAndAmount? Item
        {
            get
            {
                return itemField;
            }
            set
            {
                itemField = value;
            }
        }
    }
}
