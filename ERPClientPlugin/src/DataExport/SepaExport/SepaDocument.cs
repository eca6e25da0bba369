/*
 * One export message: an ID and local creation time fixed at construction, plus its groups.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport {
    internal class SepaDocument {
        public SepaDocument() {
            // A Guid string is 36 characters; the first 35 are kept.
            this.MessageID = Guid.NewGuid().ToString().Substring(0, 35);
            this.CreationTime = DateTime.Now;
        }

        internal string MessageID { get; }

        internal DateTime CreationTime { get; }

        public List<SepaGroup> Groups { get; } = new List<SepaGroup>();
    }
}
