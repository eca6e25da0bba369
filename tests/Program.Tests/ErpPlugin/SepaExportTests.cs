using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.CreditTransfer;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport.DirectDebit;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// The SEPA exports' documents as SepaExporterBase writes them: the groups and transactions
    /// converted to pain.001 (credit transfer) or pain.008 (direct debit), serialized and checked
    /// against the message's schema (SepaBase.Namespace/Schema) before any file is written.
    /// </summary>
    public class SepaExportTests
    {
        /// <summary>
        /// One group with two transactions of 12.50 and 7 to the same IBAN. Only the receiver BIC
        /// varies, so a test can pass null or a malformed one.
        /// </summary>
        private static SepaDocument Document(string otherBic)
        {
            var doc = new SepaDocument();
            var group = new SepaGroup { InitiatorName = "Verein e.V.", MyName = "Verein", MyIBAN = "DE02120300000000202051", MyBIC = "BYLADEM1001", ExecutionDate = new DateTime(2024, 3, 5), BatchBooking = true, CreditorIdentifier = "DE98ZZZ09999999999" };
            group.Transactions.Add(new SepaTransaction(null, null) { Amount = 12.50m, OtherName = "Max Muster", OtherIBAN = "DE02500105170137075030", OtherBIC = otherBic, MandateId = "M-1", DateOfSignature = new DateTime(2020, 1, 1), RemittanceInformation = "Beitrag 2024" });
            group.Transactions.Add(new SepaTransaction(null, null) { Amount = 7m, OtherName = "Erika Muster", OtherIBAN = "DE02500105170137075030", OtherBIC = otherBic, MandateId = "M-2", DateOfSignature = new DateTime(2020, 1, 1) });
            doc.Groups.Add(group);
            return doc;
        }

        /// <summary>
        /// Serializes the message, validates it against its own schema and namespace, then loads
        /// the same bytes. The error returned is null when the document is valid.
        /// </summary>
        private static XDocument Write(SepaBase message, out string error)
        {
            var stream = new MemoryStream();
            // leaveOpen keeps the stream usable after the writer is disposed, and
            // UTF8Encoding(false) writes no byte order mark.
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
                new XmlSerializer(message.GetType()).Serialize(writer, message);
            stream.Seek(0, SeekOrigin.Begin);
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add(message.Namespace, XmlReader.Create(new MemoryStream(message.Schema)));
            string found = null;
            // Warnings are ignored, and a later error overwrites an earlier one.
            settings.ValidationEventHandler += (s, e) => { if (e.Severity == XmlSeverityType.Error) found = e.Message; };
            using (var reader = XmlReader.Create(stream, settings))
                while (reader.Read()) { }
            error = found;
            // The validating read consumed the stream, so it is rewound before loading.
            stream.Seek(0, SeekOrigin.Begin);
            return XDocument.Load(stream);
        }

        [Fact]
        public void CreditTransfer_IsWrittenAsValidPain001_OnePaymentPerGroupOneTransferPerTransaction()
        {
            XDocument xml = Write(CreditTransferTypeConverter.ToExportType(Document("INGDDEFFXXX")), out string error);

            Assert.Null(error);
            XNamespace ns = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09";
            Assert.Equal("2", xml.Descendants(ns + "GrpHdr").Single().Element(ns + "NbOfTxs").Value);
            // 12.50 + 7 = 19.50, which keeps two decimal places.
            Assert.Equal("19.50", xml.Descendants(ns + "GrpHdr").Single().Element(ns + "CtrlSum").Value);
            XElement payment = xml.Descendants(ns + "PmtInf").Single();
            Assert.Equal("TRF", payment.Element(ns + "PmtMtd").Value);
            Assert.Equal("2024-03-05", payment.Element(ns + "ReqdExctnDt").Element(ns + "Dt").Value);
            Assert.Equal("DE02120300000000202051", payment.Element(ns + "DbtrAcct").Descendants(ns + "IBAN").Single().Value);
            Assert.Equal(new[] { "Max Muster", "Erika Muster" }, payment.Elements(ns + "CdtTrfTxInf").Select(t => t.Element(ns + "Cdtr").Element(ns + "Nm").Value));
            // Each amount keeps the scale its decimal was given: 12.50m is written as "12.50" and
            // 7m as "7".
            Assert.Equal(new[] { "12.50", "7" }, payment.Elements(ns + "CdtTrfTxInf").Select(t => t.Descendants(ns + "InstdAmt").Single().Value));
        }

        [Fact]
        public void CreditTransfer_WithoutReceiverBic_LeavesTheAgentOut()
        {
            XDocument xml = Write(CreditTransferTypeConverter.ToExportType(Document(null)), out string error);

            Assert.Null(error);
            // Without a BIC the document still validates and has no CdtrAgt element at all.
            Assert.Empty(xml.Descendants(XName.Get("CdtrAgt", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.09")));
        }

        [Fact]
        public void DirectDebit_IsWrittenAsValidPain008_AndAMalformedBicIsRefused()
        {
            Write(DirectDebitTypeConverter.ToExportType(Document("INGDDEFFXXX")), out string error);
            Assert.Null(error);

            Write(DirectDebitTypeConverter.ToExportType(Document("ING-DE")), out error);
            // "ING-DE" does not match the BIC pattern, and the validation message names the BICFI
            // type.
            Assert.Contains("BICFI", error);
        }
    }
}
