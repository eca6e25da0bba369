using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.ResXImport;
using MelnoTec.ERP.Util.XmlImporter;
using Xunit;

namespace Program.Tests.ImportRobot
{
    /// <summary>
    /// The ERP jobs past their hidden-string settings: the ERP connection opened at the DMS
    /// server's address with the session id and token of the DMS login's plug-in settings, the
    /// job's view action and import configuration found in the ERP root properties, a file
    /// classified into what the job imports.
    /// </summary>
    [Collection("DmsSession")]
    public class ErpImportTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "import-robot-" + Guid.NewGuid().ToString("N"));
        readonly ImportServers servers = new ImportServers();

        public ErpImportTests()
        {
            Directory.CreateDirectory(dir);
            Assert.NotNull(Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetErpConnection(servers.DmsSection, Constants.SYSTEM_VISIBLE_NAME, "test"));
        }

        public void Dispose()
        {
            servers.Dispose();
            try { Directory.Delete(dir, true); } catch { }
        }

        [Fact]
        public void DataFileIsImportedIntoTheErpTable()
        {
            servers.Erp.Tables.Single(t => t.Name == "contacts").ImportConfigs.Single().Config = "{\"WithHeader\":true,\"Separator\":\";\",\"Encoding\":\"utf-8\"}";
            string csv = Path.Combine(dir, "kontakte.csv");
            File.WriteAllText(csv, "Name;City;Revenue\r\nAlpha;Bonn;10.5\r\nBeta;Kiel;20\r\n");
            var job = Jobs.Made<ErpFileImportTask>(("TableValue", "contacts"), ("ImportConfigName", "Kontakte"));

            job.Classify(Jobs.Attachment(new ContentFilter(), csv), out EntryBase entry, out IImportResult result);
            Assert.Null(result?.Text());
            var payload = Assert.IsType<ImportPayload>(entry);
            Assert.Equal(new[] { "Name", "City", "Revenue" }, payload.GetFields().Select(f => f.InternalName));

            // The import runs; the result's text after it is a hidden string, where the job stops.
            var stop = Assert.ThrowsAny<Exception>(() => new DataImportProcessor().ProcessEntries(new EntryBase[] { payload }));
            Assert.Contains("StringTable", stop.StackTrace);
            var records = servers.Erp.Table(100).Records.Values;
            Assert.Equal(5, records.Count);
            Assert.Equal(20m, records.Single(r => (string)r["Name"] == "Beta")["Revenue"]);
        }

        [Fact]
        public void XmlFileBecomesErpImportEntities()
        {
            servers.Erp.RootActions.Add(new ErpServer.RootAction { ActionType = 10, ActionName = "Kunden", ActionParameter = "Translationtable", DialogRef = 100 });
            string xml = Path.Combine(dir, "kunde.xml");
            File.WriteAllText(xml, "<ERPImport Culture=\"de-DE\"><Entity><Value FieldName=\"Name\">Meier GmbH</Value><Value FieldName=\"Revenue\">1.234,50</Value></Entity></ERPImport>");
            var source = new ContentFilter();
            var job = Jobs.Made<XmlImportTask>(("_actionName", "Kunden"),
                // As PrepareProcessor builds it (its connect step reads a hidden-string setting).
                ("_extractor", new XmlExtractor(() => Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetCurrentErpConnection(),
                    Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetViewActions(), source.GetFileLock())));

            job.Classify(Jobs.Attachment(source, xml), out EntryBase entry, out IImportResult result);
            Assert.Null(result?.Text());
            ResXImportEntity entity = Assert.IsType<ResXImportSource>(entry).GetEntityCollections().Single().Entities.Single();
            Assert.Equal(100, entity.RefId);
            Assert.True(entity.CreateNewEntity);
            Assert.Equal(new object[] { "Meier GmbH", 1234.5m }, entity.Actions.Cast<ResXImportAssignValueAction>().Select(a => a.Value));
        }
    }
}
