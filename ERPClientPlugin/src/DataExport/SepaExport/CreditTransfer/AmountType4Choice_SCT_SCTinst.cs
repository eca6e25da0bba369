using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.CreditTransfer
{
    /// <summary>
    /// (InstdAmt) Provides a choice for the amount as this instruction can be given with only an instructed amount.
    /// </summary>
    [GeneratedCode("xsd", "4.8.3928.0")]
    [Serializable]
    [DebuggerStepThrough]
    [XmlType(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")]
    public class AmountType4Choice_SCT_SCTinst : AmountType4Choice
    {
    }
}
