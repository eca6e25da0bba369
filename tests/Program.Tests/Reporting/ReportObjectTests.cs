using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DevExpress.XtraReports.UI;
using MelnoTec.Reporting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Reporting
{
    public class ReportObjectTests
    {
        public class Customer
        {
            public string Name { get; set; }
        }

        public class Line
        {
            public int Amount { get; set; }
        }

        public class Order
        {
            [DisplayName("Nummer")]
            public string Number { get; set; }
            public int? Count { get; set; }
            public List<Line> Lines { get; set; }
            [FieldImage(FieldImageType.Folder)]
            public Customer Customer { get; set; }
        }

        /// <summary>
        /// The picture link and the empty rule condition are the two things Load changes.
        /// </summary>
        static ReportObject CreateReport(string labelText)
        {
            var report = new ReportObject { Name = "Invoice" };
            var detail = new DetailBand { Name = "Detail" };
            detail.Controls.Add(new XRLabel { Name = "label1", Text = labelText });
            detail.Controls.Add(new XRPictureBox { Name = "logo", ImageUrl = "logo.png" });
            report.Bands.Add(detail);
            report.FormattingRuleSheet.Add(new FormattingRule { Name = "rule1", Condition = "" });
            return report;
        }

        static NamedDataSet CreateDataSet()
        {
            var ds = new NamedDataSet("Kunden");
            var customers = ds.Tables.Add("Kunde");
            customers.Columns.Add("Id", typeof(int));
            customers.Columns.Add("Name", typeof(string));
            var orders = ds.Tables.Add("Auftrag");
            orders.Columns.Add("Id", typeof(int));
            orders.Columns.Add("KundeId", typeof(int));
            ds.Relations.Add("KundeAuftrag", customers.Columns["Id"], orders.Columns["KundeId"], false);
            // Matching by the end of the path, "Name" is shown as "Kundenname" for Kunde.Name.
            ds.FieldNames.Add(new FieldName("Name", "Kundenname", MatchingType.End));
            return ds;
        }

        static MemoryStream Save(ReportObject report)
        {
            var stream = new MemoryStream();
            report.Save(stream);
            // The stream is rewound so Load reads from the first header byte.
            stream.Position = 0;
            return stream;
        }

        static JObject ReadBody(MemoryStream stream)
        {
            var bytes = stream.ToArray();
            // The first 8 bytes are the header; the rest is a raw deflate stream of UTF-8 JSON.
            using (var deflate = new DeflateStream(new MemoryStream(bytes, 8, bytes.Length - 8), CompressionMode.Decompress))
            using (var reader = new StreamReader(deflate, Encoding.UTF8))
                return JObject.Parse(reader.ReadToEnd());
        }

        static string LabelText(XtraReport report) => report.AllControls<XRLabel>().Single().Text;

        [Fact]
        public void SavesAndLoadsVersion1WithDataSetMetadata()
        {
            var report = CreateReport("[Kunde.Name]");
            report.DataSource = CreateDataSet();
            // A DataSet data source makes a version 1 report. A typed list makes version 2, as the
            // next test shows.
            Assert.Equal(1, report.CurrentVersion);

            var stream = Save(report);
            // "CKRP" is followed by the version as a little-endian UInt16 and then two more header
            // bytes.
            Assert.Equal(new byte[] { (byte)'C', (byte)'K', (byte)'R', (byte)'P', 1, 0, 8, 0 }, stream.ToArray().Take(8).ToArray());

            var loaded = ReportObject.Load(stream);

            Assert.Equal(1, loaded.CurrentVersion);
            Assert.Equal("[Kunde.Name]", LabelText(loaded));
            // Links to pictures are dropped and empty rule conditions become True.
            Assert.Null(loaded.AllControls<XRPictureBox>().Single().ImageUrl);
            Assert.Equal("True", loaded.FormattingRuleSheet.Single().Condition);
            var ds = Assert.IsType<NamedDataSet>(loaded.DataSource);
            Assert.Equal("Kunden", ds.GetDataSourceDisplayName());
            Assert.Equal(typeof(int), ds.Tables["Auftrag"].Columns["KundeId"].DataType);
            // The loaded data set holds one sample row whose string column holds the column's own
            // name.
            Assert.Equal("Name", ds.Tables["Kunde"].Rows[0]["Name"]);
            var relation = ds.Relations["KundeAuftrag"];
            Assert.Equal("Kunde", relation.ParentTable.TableName);
            Assert.Equal("KundeId", relation.ChildColumns.Single().ColumnName);
            Assert.Equal("Kundenname", ds.GetFieldDisplayName(new[] { "Kunde", "Name" }));
            // The stream stays open for its owner.
            Assert.True(stream.CanRead);
        }

        [Fact]
        public void SavesAndLoadsVersion2WithTypedMetadata()
        {
            var report = CreateReport("[Number]");
            report.DataSource = new List<Order>();
            Assert.Equal(2, report.CurrentVersion);

            var stream = Save(report);
            // The version sits as a UInt16 at offset 4.
            Assert.Equal(2, BitConverter.ToUInt16(stream.ToArray(), 4));
            var metadata = ReadBody(stream)["Metadata"];
            Assert.Equal("Order", (string)metadata["MainType"]);
            var order = metadata["Types"].Single(t => (string)t["Name"] == "Order")["Properties"];
            var number = order.Single(p => (string)p["Name"] == "Number");
            Assert.Equal("Nummer", (string)number["DisplayName"]);
            // Enum values are stored as numbers in the JSON, so the checks compare them as ints.
            Assert.Equal((int)PropertyType.BuildIn, (int)number["Type"]);
            Assert.Equal((int)PropertyType.NullableBuildIn, (int)order.Single(p => (string)p["Name"] == "Count")["Type"]);
            var lines = order.Single(p => (string)p["Name"] == "Lines");
            Assert.Equal((int)PropertyType.List, (int)lines["Type"]);
            Assert.Equal("Line", (string)lines["TypeName"]);
            var customer = order.Single(p => (string)p["Name"] == "Customer");
            Assert.Equal((int)PropertyType.SubType, (int)customer["Type"]);
            Assert.Equal((int)FieldImageType.Folder, (int)customer["ImageType"]);

            // Without the sample data source: its list type names WPF, which Mono lacks (the
            // typed classes themselves are checked in MetadataV2Tests).
            var loaded = ReportObject.Load(stream, loadEmptyParameters: false);

            Assert.Equal(2, loaded.CurrentVersion);
            Assert.Null(loaded.DataSource);
            Assert.Equal("[Number]", LabelText(loaded));
        }

        [Fact]
        public void ConvertToV2RenamesBindingsAndIsSavedAsVersion2()
        {
            var v1 = CreateReport("[Kunde.Name] [Kunde.Ort]");
            v1.DataSource = CreateDataSet();
            var report = ReportObject.Load(Save(v1));
            Assert.Equal(1, report.CurrentVersion);

            // The keys are regular expressions. The result needs the first pattern to run first,
            // or [Kunde.Name] would become [Customer.Name].
            report.ConvertToV2(new Dictionary<string, string> { { @"Kunde\.Name", "Name" }, { @"\[Kunde\.", "[Customer." } });

            Assert.Equal("[Name] [Customer.Ort]", LabelText(report));
            // Converting drops the version 1 data source.
            Assert.Null(report.DataSource);
            Assert.Equal(2, report.CurrentVersion);
            // Conversion marks the report changed, and saving clears the mark.
            Assert.True(report.HasUnsavedChanges());

            // A version 2 report is left as it is.
            report.ConvertToV2(new Dictionary<string, string> { { "Name", "Other" } });
            Assert.Equal("[Name] [Customer.Ort]", LabelText(report));

            var stream = Save(report);
            Assert.False(report.HasUnsavedChanges());
            Assert.Equal(2, BitConverter.ToUInt16(stream.ToArray(), 4));
            Assert.Equal("[Name] [Customer.Ort]", LabelText(ReportObject.Load(stream, loadEmptyParameters: false)));
        }

        class Provider : DevExpress.Xpf.Reports.UserDesigner.IReportProvider
        {
            public XtraReport Report;
            public XtraReport GetReport() => Report;
        }

        [Fact]
        public void SavingOverALongerFileLeavesOnlyTheNewReport()
        {
            var file = Path.GetTempFileName();
            // The 100000 zero bytes are longer than any report here, so stale bytes would remain
            // if the file were not cut to the new length.
            File.WriteAllBytes(file, new byte[100000]);
            var report = CreateReport("x");
            try
            {
                // Save returns the path it wrote to.
                Assert.Equal(file, new ReportFileStorage().Save(file, new Provider { Report = report }, false, "Invoice", null));
                Assert.Equal(Save(report).ToArray(), File.ReadAllBytes(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LoadRejectsWhatIsNoReportFile()
        {
            var valid = Save(CreateReport("x")).ToArray();
            var wrongVersion = (byte[])valid.Clone();
            // Version 3 is unknown to Load.
            wrongVersion[4] = 3;
            // A valid header followed by a body that does not inflate.
            var brokenBody = valid.Take(8).Concat(Encoding.ASCII.GetBytes("no deflate data here")).ToArray();

            // These are too short, a zip signature, an unknown version and a broken body.
            foreach (var bytes in new[] { new byte[] { 1, 2, 3 }, Encoding.ASCII.GetBytes("PK\u0003\u0004 not a report"), wrongVersion, brokenBody })
            {
                // Assert.Throws needs exactly Exception, not a subclass, so every case must end in
                // the same generic error.
                var ex = Assert.Throws<Exception>(() => ReportObject.Load(new MemoryStream(bytes)));
                Assert.Equal("Layout-Datei ist nicht richtig formatiert oder beschädigt.", ex.Message);
            }
        }
    }
}
