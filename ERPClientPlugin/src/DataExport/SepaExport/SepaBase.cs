/*
 * Abstract base exposing a SEPA message's XML namespace and schema bytes.
 */
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport {
    public abstract class SepaBase {
        public abstract string Namespace { get; }

        public abstract byte[] Schema { get; }
    }
}
