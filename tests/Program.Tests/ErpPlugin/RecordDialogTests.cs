/*
 * Builds record dialog models by reflection and checks the values they create and write back.
 * EntityPropertyList, EntityEditModel, ConnectionAddon and ScriptContext are created with
 * GetUninitializedObject, so no constructor runs. Only the members a test reaches are set
 * afterwards. Where a DMS connection is needed, it is opened on a FakeConnectionLink whose results
 * are registered per call name. The add-on, lock dictionary and links of a test all use that one
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting.DMS;
using MelnoTec.ERP.Connection;
using Program.Tests.PluginBase;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// A record's values as the record dialog's field list holds them (EntityValueContainer, one value per dialog
    /// field whose type has a value model; the field models read them). The document, mail document and directory
    /// values lock and read their DMS entries through the add-on's connection, which needs the host: left out, but
    /// for a folder assigned to a directory value, on a stand-in host.
    /// </summary>
    public class RecordDialogTests
    {
        [Fact]
        public void ARecordWithOneFieldOfEachServerType_GetsAValueForEach()
        {
            var list = (EntityPropertyList)FormatterServices.GetUninitializedObject(typeof(EntityPropertyList));
            // ERPDataType values 1 to 19, less 5, 15 and 16, give 16 fields. Each is named after
            // its type and has an empty Config.
            var fields = Enumerable.Range(1, 19).Except(new[] { 5, 15, 16 }).Select(t => new ERPDialogField { FieldName = ((ERPDataType)t).ToString(), DataType = (ERPDataType)t, Config = new Dictionary<string, string>() }).ToArray();
            // The list is uninitialized, and the entity and the preset value dictionary are empty.
            // So the values can only come from the field definitions.
            var record = new EntityValueContainer(list, fields, new ERPEntity(), new Dictionary<ERPDialogField, object>(), 0);
            // Filtering the names by ContainsKey and comparing the result, in order, with all
            // names shows that every one of the 16 fields has a value entry.
            Assert.Equal(fields.Select(f => f.FieldName), fields.Select(f => f.FieldName).Where(record.Values.ContainsKey));
        }

        [Fact]
        public void ADocumentFieldWhoseFileIsStillToBeCreated_ShowsItsFileName()
        {
            // The value DMSUploadHelper gives a document field before its upload: the parent folder and the file name.
            string link = DMSHelper.CreateDMSLink(null, "4711", "Rechnung.pdf", true);
            // With the last argument true, the link must give back the file name as its name, even
            // with a null connection.
            Assert.Equal("Rechnung.pdf", DMSHelper.GetLinkName(null, link));
            // It must also give no link, since the file is still to be created.
            Assert.Null(DMSHelper.GetLinkLink(null, link));
        }

        [Fact]
        public void ATranslatedNumberTypedIntoTheTranslationsGrid_IsKeptOnTheRecord()
        {
            // The Options tie Quantity_de to the de-DE language and the base field Quantity; its
            // stored value is 3.
            var quantity = new ERPEntityIntegerProperty { FieldName = "Quantity_de", Value = 3, Options = new Dictionary<string, string> { ["__language"] = "de-DE", ["__field"] = "Quantity" } };
            var model = (EntityEditModel)FormatterServices.GetUninitializedObject(typeof(EntityEditModel));
            typeof(EntityEditModel).GetProperty(nameof(EntityEditModel.Entities)).SetValue(model, new[] { new ERPEntity { Properties = new ObservableCollection<ERPEntityPropertyBase> { quantity } } });
            var list = (EntityPropertyList)FormatterServices.GetUninitializedObject(typeof(EntityPropertyList));
            // EntityPropertyList derives from Collection<EntityPropertyModelBase>. Setting its
            // private items list makes the uninitialized list empty rather than null.
            typeof(Collection<EntityPropertyModelBase>).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(list, new List<EntityPropertyModelBase>());
            typeof(EntityPropertyList).GetProperty(nameof(EntityPropertyList.Model)).SetValue(list, model);
            // The translations model is built from the list, which reaches the entity through
            // Model.Entities.
            var translations = new EntityEditTranslationsModel(list);

            // The text "5" typed into the grid cell for Quantity must reach the integer property
            // as the number 5, replacing 3.
            translations.DataTable.Rows[1]["Quantity"] = "5";

            Assert.Equal(5, quantity.Value);
        }

        [Fact]
        public void AnExistingFolderAssignedToADirectoryField_IsStoredWithItsNameAndLink()
        {
            string folderId = "6f9619ff-8b86-d011-b42d-00c04fc964ff";
            var host = new FakeConnectionLink();
            // GetURI, SplitLink and GetFolders get fixed answers: SplitLink yields the folder id,
            // and GetFolders yields a folder with that id named Rechnungen.
            host.Answer("GetURI", new Uri("https://dms.example/archive"));
            host.Answer("SplitLink", folderId);
            host.Answer("GetFolders", new[] { new FolderInfo { Id = folderId, Name = "Rechnungen" } });
            // This one connection serves the add-on, the lock dictionary and the link built below,
            // so all of them see the same answers.
            var connection = MelveVoConnection.OpenConnection(host, new Uri("https://dms.example/archive"));
            var addon = (MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon)FormatterServices.GetUninitializedObject(typeof(MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon));
            typeof(MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon).GetProperty("Connection").SetValue(addon, connection);
            var model = (EntityEditModel)FormatterServices.GetUninitializedObject(typeof(EntityEditModel));
            typeof(EntityEditModel).GetProperty(nameof(EntityEditModel.LockDict)).SetValue(model, new DMSLockDictionary(connection));
            var list = (EntityPropertyList)FormatterServices.GetUninitializedObject(typeof(EntityPropertyList));
            typeof(EntityPropertyList).GetProperty(nameof(EntityPropertyList.Addon)).SetValue(list, addon);
            typeof(EntityPropertyList).GetProperty(nameof(EntityPropertyList.Model)).SetValue(list, model);
            var field = new ERPDialogField { FieldName = "Ordner", DataType = ERPDataType.Directory, Config = new Dictionary<string, string>() };
            var record = new EntityValueContainer(list, new[] { field }, new ERPEntity(), new Dictionary<ERPDialogField, object>(), 0);
            // The directory field's value model is found in record.Values under the field name.
            var directory = (EntityDirectoryValueModel)record.Values["Ordner"];

            // The folder is assigned through a link that the connection creates from its id.
            directory.AssignDirectory(connection.CreateLink(folderId));

            // The stored value must carry the folder name from GetFolders and the same link that
            // was assigned.
            Assert.Equal("Rechnungen", DMSHelper.GetLinkName(connection, directory.Value));
            Assert.Equal(connection.CreateLink(folderId), DMSHelper.GetLinkLink(connection, directory.Value));
        }

        [Fact]
        public void AScriptReadingAFileWhoseDownloadFails_GetsTheErrorInsteadOfWaiting()
        {
            var host = new FakeConnectionLink();
            // Every download answers with a result carrying an exception of type FileNotFound, so
            // the read fails at the host.
            host.Answers["DownloadToStreamFile"] = new ConnectionActionResult { Exception = new SerializedException { Type = "FileNotFound" } };
            var addon = (MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon)FormatterServices.GetUninitializedObject(typeof(MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon));
            typeof(MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon).GetProperty("Connection").SetValue(addon, MelveVoConnection.OpenConnection(host, new Uri("https://dms.example/archive")));
            var context = (ScriptContext)FormatterServices.GetUninitializedObject(typeof(ScriptContext));
            // The add-on is written straight into the backing field of the context's Addon
            // property.
            typeof(ScriptContext).GetField("<Addon>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(context, addon);
            var file = new FileObject(context, new FileSystemEntry { Id = "4711", Name = "Notiz.txt" }, new FileDataInfo { Id = "4711", Name = "Notiz.txt" });

            // The read runs on a worker task, so a read that never returns cannot block the test
            // thread.
            var read = System.Threading.Tasks.Task.Run(() => file.ReadTextFile());

            // The continuation ends whether the task fails or not. The assertion fails if nothing
            // has ended within 10 seconds.
            Assert.True(read.ContinueWith(_ => { }).Wait(10000));
            // The failure must surface as a ConnectionException inside the task's
            // AggregateException.
            Assert.IsType<ConnectionException>(read.Exception?.InnerException);
        }
    }
}
