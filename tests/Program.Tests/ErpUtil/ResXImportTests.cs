/*
 * Writes XML import files and small document files into a temporary folder, one folder per test.
 * It turns them into import entities with XmlExtractor, against dialogs served from an in-memory
 * dictionary, and checks the resulting actions and attached bytes. Another test builds a package
 * of entities with document bytes, saves it as a PAC file and reads it back. Two tests check how
 * PDFExtractor applies scan-profile field assignments to an entity. xUnit creates a new instance
 * for every test, so the constructor creates the folder and Dispose removes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MelnoTec.Common.ResXImport;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.ERP.Util.ScanImporter;
using MelnoTec.ERP.Util.XmlImporter;
using Xunit;

namespace Program.Tests.ErpUtil
{
    /// <summary>
    /// XML files turned into import entities against the ERP dialogs (021 XmlImportTask, 026
    /// FileImportHelper), and the import package that carries entities and documents to the ERP
    /// server in a PAC file (021 ResXImportProcessor, 026 ViewUploader). The package is not
    /// disposed after SaveTo: closing a writable PAC archive stops at a hidden string in 005.
    /// </summary>
    public class ResXImportTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each test its own folder under the temp path, so tests
        /// running side by side never see each other's files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "erputil-" + Guid.NewGuid().ToString("N"));

        public ResXImportTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes every file the test wrote.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Hands out the dialogs that the ERP server describes; everything else as the dummy.
        /// </summary>
        class DialogConnection : ERPDummyConnection
        {
            /// <summary>
            /// Dialogs keyed by their RefId. A test fills the dictionary before the extractor asks
            /// for a dialog.
            /// </summary>
            internal readonly Dictionary<int, ERPDialogConfig> Dialogs = new Dictionary<int, ERPDialogConfig>();

            /// <summary>
            /// Returns the registered dialog, or null for any id not in the dictionary.
            /// </summary>
            internal override ERPDialogConfig GetDialogInternal(int refId)
            {
                return Dialogs.TryGetValue(refId, out var dialog) ? dialog : null;
            }
        }

        static ERPDialogField Field(string name, ERPDataType type, string dialogField = null)
        {
            // Config is empty, or holds only DialogField when one is given.
            return new ERPDialogField { FieldName = name, DataType = type, Config = dialogField == null ? new Dictionary<string, string>() : new Dictionary<string, string> { { "DialogField", dialogField } } };
        }

        [Fact]
        public void Xml_file_becomes_import_entities_with_typed_values_documents_and_sub_entities()
        {
            var conn = new DialogConnection();
            // Dialog 7 is the main dialog. Its Kontakte field names the action Kontakt through
            // DialogField, and that action's DialogRef 8 is the dialog the sub-entities are read
            // against.
            conn.Dialogs[7] = new ERPDialogConfig { Id = 7, Fields = new[] {
                Field("Name", ERPDataType.TextLine), Field("Umsatz", ERPDataType.DecimalNumber), Field("Seit", ERPDataType.Date),
                Field("Vertrag", ERPDataType.Document), Field("Kontakte", ERPDataType.ExtReference, "Kontakt") } };
            conn.Dialogs[8] = new ERPDialogConfig { Id = 8, Fields = new[] { Field("Name", ERPDataType.TextLine) } };
            var actions = new[] { new ERPViewAction { ActionName = "Kontakt", ActionType = ERPActionType.DialogConfig, ActionParameter = "Reference", DialogRef = 8 } };
            // The document's bytes lie next to the XML file, which names the document only by file
            // name.
            File.WriteAllBytes(Path.Combine(dir, "vertrag.pdf"), new byte[] { 1, 2, 3 });
            string xml = Path.Combine(dir, "kunde.xml");
            // Culture de-DE makes "1.234,50" read as 1234.5 and "31.01.2020" as 31 January 2020.
            File.WriteAllText(xml,
                "<ERPImport Culture=\"de-DE\"><Entity>" +
                "<Value FieldName=\"Name\">Meier GmbH</Value>" +
                "<Value FieldName=\"Umsatz\">1.234,50</Value>" +
                "<Value FieldName=\"Seit\">31.01.2020</Value>" +
                "<Value FieldName=\"Vertrag\">vertrag.pdf</Value>" +
                "<Assign FieldName=\"Name\" Overwrite=\"false\">upper([Name])</Assign>" +
                "<SubEntities FieldName=\"Kontakte\"><Entity><Value FieldName=\"Name\">Karl</Value></Entity></SubEntities>" +
                "</Entity></ERPImport>");

            var extractor = new XmlExtractor(() => conn, actions);
            // The actions list given to the constructor is where Kontakt is found. The out
            // parameter lists the files that the entities refer to.
            var result = extractor.GetXmlImportEntities(dir, true, new ERPViewAction { DialogRef = 7 }, out IEnumerable<ReferencedFileData> references);

            // Results are keyed by the XML file's full path.
            ResXImportEntityCollection coll = result[xml];
            ResXImportEntity entity = coll.Entities.Single();
            // RefId comes from the DialogRef 7 passed to the call.
            Assert.Equal(7, entity.RefId);
            Assert.True(entity.CreateNewEntity);
            // Actions keep the XML's order: the four values, then the Assign, then the
            // sub-entities.
            Assert.Equal("Meier GmbH", ((ResXImportAssignValueAction)entity.Actions[0]).Value);
            Assert.Equal(1234.5m, ((ResXImportAssignValueAction)entity.Actions[1]).Value);
            Assert.Equal(new DateTime(2020, 1, 31), ((ResXImportAssignValueAction)entity.Actions[2]).Value);
            var document = (ResXImportAssignDocumentAction)entity.Actions[3];
            // The file name is split into its name and its extension.
            Assert.Equal(new[] { "vertrag", ".pdf" }, new[] { document.DefaultFileName, document.DefaultFileNameExtension });
            // The document's bytes are held in the collection's Data, keyed by the action.
            Assert.Equal(new byte[] { 1, 2, 3 }, coll.Data[document]);
            var assign = (ResXImportAssignExpressionAction)entity.Actions[4];
            Assert.Equal("upper([Name])", assign.Expression);
            // Overwrite="false" in the XML must come out as false.
            Assert.False(assign.Overwrite);
            var sub = ((ResXImportAssignExtReferenceAction)entity.Actions[5]).Entities.Single();
            Assert.Equal("Karl", ((ResXImportAssignValueAction)sub.Actions.Single()).Value);
            // The referenced file is reported with its full path.
            Assert.Equal(Path.Combine(dir, "vertrag.pdf"), references.Single().References.Single());
        }

        [Fact]
        public void Xml_file_with_a_field_the_dialog_lacks_a_value_it_cannot_read_no_entity_or_malformed_xml_is_left_out()
        {
            var conn = new DialogConnection();
            conn.Dialogs[7] = new ERPDialogConfig { Id = 7, Fields = new[] { Field("Umsatz", ERPDataType.DecimalNumber) } };
            // Five files: one with a field the dialog lacks, one with a value not readable as a
            // decimal, one with no entity, one with unclosed XML, and one valid file.
            string unknown = Path.Combine(dir, "a.xml"), wrong = Path.Combine(dir, "b.xml"), empty = Path.Combine(dir, "c.xml"), broken = Path.Combine(dir, "d.xml"), good = Path.Combine(dir, "e.xml");
            File.WriteAllText(unknown, "<ERPImport><Entity><Value FieldName=\"Farbe\">rot</Value></Entity></ERPImport>");
            File.WriteAllText(wrong, "<ERPImport><Entity><Value FieldName=\"Umsatz\">viel</Value></Entity></ERPImport>");
            File.WriteAllText(empty, "<ERPImport></ERPImport>");
            File.WriteAllText(broken, "<ERPImport><Entity>");
            File.WriteAllText(good, "<ERPImport><Entity><Value FieldName=\"Umsatz\">12.5</Value></Entity></ERPImport>");
            var extractor = new XmlExtractor(() => conn, new ERPViewAction[0]);

            // With false as the second argument, files that fail are dropped from the result
            // instead of stopping the run.
            var result = extractor.GetXmlImportEntities(new[] { unknown, wrong, empty, broken, good }, false, new ERPViewAction { DialogRef = 7 });

            // Only the valid file is a key. The other four leave no entry.
            Assert.Equal(new[] { good }, result.Keys);
            // The text 12.5 must come out as the decimal 12.5.
            Assert.Equal(12.5m, ((ResXImportAssignValueAction)result[good].Entities.Single().Actions.Single()).Value);
            // With true, the unreadable value makes the call throw. Assert.Throws requires exactly
            // Exception, not a subtype.
            Assert.Throws<Exception>(() => extractor.GetXmlImportEntities(new[] { wrong }, true, new ERPViewAction { DialogRef = 7 }));
        }

        [Fact]
        public void Xml_value_for_an_ext_reference_field_becomes_a_document_in_its_list()
        {
            var conn = new DialogConnection();
            // The ext reference field has no DialogField in its Config.
            conn.Dialogs[7] = new ERPDialogConfig { Id = 7, Fields = new[] { Field("Anlagen", ERPDataType.ExtReference) } };
            File.WriteAllBytes(Path.Combine(dir, "anlage.pdf"), new byte[] { 4, 5 });
            string xml = Path.Combine(dir, "kunde.xml");
            File.WriteAllText(xml, "<ERPImport><Entity><Value FieldName=\"Anlagen\">anlage.pdf</Value></Entity></ERPImport>");

            var result = new XmlExtractor(() => conn, new ERPViewAction[0]).GetXmlImportEntities(new[] { xml }, true, new ERPViewAction { DialogRef = 7 });

            // Without a DialogField, a plain value for an ext reference field is read as a file
            // name and added to the field's list as a document, not as a sub-entity.
            var document = (ResXImportAddDocumentToDirectoryAction)result[xml].Entities.Single().Actions.Single();
            Assert.Equal("Anlagen", document.FieldName);
            Assert.Equal(new byte[] { 4, 5 }, result[xml].Data[document]);
        }

        [Fact]
        public void Import_package_is_written_to_a_pac_file_and_read_back()
        {
            // The package holds two entities. The new one has a value, a document and a sub-entity
            // carrying its own document. The existing one, with EntityId 42, has an expression.
            // The bytes of both documents go in through the data dictionary.
            var entity = new ResXImportEntity { RefId = 7, CreateNewEntity = true };
            var document = new ResXImportAssignDocumentAction { FieldName = "Vertrag", DefaultFileName = "vertrag", DefaultFileNameExtension = ".pdf" };
            var sub = new ResXImportEntity { CreateNewEntity = true };
            var subDocument = new ResXImportAddDocumentToDirectoryAction { FieldName = "Akte", DefaultFileName = "brief.txt" };
            sub.Actions.Add(subDocument);
            entity.Actions.Add(new ResXImportAssignValueAction { FieldName = "Name", Value = "Meier GmbH" });
            entity.Actions.Add(document);
            entity.Actions.Add(new ResXImportAssignExtReferenceAction { FieldName = "Kontakte", Entities = new[] { sub } });
            var existing = new ResXImportEntity { RefId = 7, EntityId = 42 };
            existing.Actions.Add(new ResXImportAssignExpressionAction { FieldName = "Stand", Expression = "now()", Overwrite = false });
            var data = new Dictionary<ResXImportAction, byte[]> { { document, new byte[] { 1, 2, 3 } }, { subDocument, Encoding.UTF8.GetBytes("Hallo") } };
            string pac = Path.Combine(dir, "import.pac");

            // Each AddEntities call files its entities under its own key, t1 or t2, which the
            // read-back below expects as separate transactions.
            var package = new ResXImportFile();
            package.AddEntities("t1", new[] { entity }, data);
            package.AddEntities("t2", new[] { existing }, new Dictionary<ResXImportAction, byte[]>());
            package.SaveTo(pac);

            // The file is reopened read-only with FileShare.ReadWrite, so opening it does not
            // conflict with another handle still open on it.
            using (var read = new ResXImportFile(new FileStream(pac, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var transactions = read.EnumerateEntities().ToDictionary(t => t.Key, t => t.Value);
                // The keys are sorted because enumeration order is not what is being checked.
                Assert.Equal(new[] { "t1", "t2" }, transactions.Keys.OrderBy(k => k));

                ResXImportEntity first = transactions["t1"].Single();
                Assert.Equal(7, first.RefId);
                Assert.Equal("Meier GmbH", ((ResXImportAssignValueAction)first.Actions[0]).Value);
                var doc = (ResXImportAssignDocumentAction)first.Actions[1];
                // The bytes are read back through the FileId of each action, which the test never
                // sets itself.
                Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)read.ReadFileVerified(doc.FileId)).ToArray());
                // The sub-entity's document must be stored as well, not only the top-level one.
                var subDoc = (ResXImportAddDocumentToDirectoryAction)((ResXImportAssignExtReferenceAction)first.Actions[2]).Entities.Single().Actions.Single();
                Assert.Equal("Hallo", Encoding.UTF8.GetString(((MemoryStream)read.ReadFileVerified(subDoc.FileId)).ToArray()));

                ResXImportEntity second = transactions["t2"].Single();
                Assert.Equal(42, second.EntityId);
                Assert.Equal("now()", ((ResXImportAssignExpressionAction)second.Actions.Single()).Expression);
                Assert.False(((ResXImportAssignExpressionAction)second.Actions.Single()).Overwrite);
            }
        }

        [Fact]
        public void Scan_profile_field_assignments_fill_in_barcode_groups_and_replace_actions_of_another_kind()
        {
            var entity = new ResXImportEntity();
            entity.Actions.Add(new ResXImportAssignValueAction { FieldName = "Nummer", Value = "alt" });
            entity.Actions.Add(new ResXImportAssignValueAction { FieldName = "Summe", Value = "alt" });
            // Values hold placeholders in percent signs. Only those found in the dictionary passed
            // below are replaced: %nr% becomes 4711, while %x% stays as it is.
            var assignments = new[] {
                new ERPScanProfileFieldAssignment { FieldName = "Nummer", Value = "Auftrag %nr% (%x%)" },
                new ERPScanProfileFieldAssignment { FieldName = "Summe", Expression = "[Netto] * 1.19" } };

            // PDFExtractor is created with null, which is enough for ProcessFieldAssignments.
            new PDFExtractor(null).ProcessFieldAssignments(entity, assignments, new Dictionary<string, string> { { "nr", "4711" } });

            // The existing value action for Nummer is replaced rather than joined by a second one,
            // as Single shows.
            Assert.Equal("Auftrag 4711 (%x%)", ((ResXImportAssignValueAction)entity.Actions.Single(a => a.FieldName == "Nummer")).Value);
            // Summe held a value action and the assignment brings an expression, so an expression
            // action takes its place.
            var sum = (ResXImportAssignExpressionAction)entity.Actions.Single(a => a.FieldName == "Summe");
            Assert.Equal("[Netto] * 1.19", sum.Expression);
            // The barcode groups are handed to the expression action as AdditionalValues, so the
            // expression can use nr.
            Assert.Equal("4711", sum.AdditionalValues["nr"]);
        }

        [Fact]
        public void Scan_profile_field_assignment_with_an_expression_and_a_value_keeps_only_the_value()
        {
            var entity = new ResXImportEntity();

            // No barcode group dictionary is passed here.
            new PDFExtractor(null).ProcessFieldAssignments(entity, new[] { new ERPScanProfileFieldAssignment { FieldName = "Summe", Expression = "[Netto]", Value = "0" } });

            // With both set, the value wins and no expression action is added.
            Assert.Equal("0", ((ResXImportAssignValueAction)entity.Actions.Single()).Value);
        }
    }
}
