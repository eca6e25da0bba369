using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// A record's values as the record dialog's field list holds them (EntityValueContainer, one value per dialog
    /// field whose type has a value model; the field models read them). The document, mail document and directory
    /// values lock and read their DMS entries through the add-on's connection, which needs the host: left out.
    /// </summary>
    public class RecordDialogTests
    {
        [Fact]
        public void ARecordWithOneFieldOfEachServerType_GetsAValueForEach()
        {
            var list = (EntityPropertyList)FormatterServices.GetUninitializedObject(typeof(EntityPropertyList));
            var fields = Enumerable.Range(1, 19).Except(new[] { 5, 15, 16 }).Select(t => new ERPDialogField { FieldName = ((ERPDataType)t).ToString(), DataType = (ERPDataType)t, Config = new Dictionary<string, string>() }).ToArray();
            var record = new EntityValueContainer(list, fields, new ERPEntity(), new Dictionary<ERPDialogField, object>(), 0);
            Assert.Equal(fields.Select(f => f.FieldName), fields.Select(f => f.FieldName).Where(record.Values.ContainsKey));
        }

        [Fact]
        public void ADocumentFieldWhoseFileIsStillToBeCreated_ShowsItsFileName()
        {
            // The value DMSUploadHelper gives a document field before its upload: the parent folder and the file name.
            string link = DMSHelper.CreateDMSLink(null, "4711", "Rechnung.pdf", true);
            Assert.Equal("Rechnung.pdf", DMSHelper.GetLinkName(null, link));
            Assert.Null(DMSHelper.GetLinkLink(null, link));
        }

        [Fact]
        public void ATranslatedNumberTypedIntoTheTranslationsGrid_IsKeptOnTheRecord()
        {
            var quantity = new ERPEntityIntegerProperty { FieldName = "Quantity_de", Value = 3, Options = new Dictionary<string, string> { ["__language"] = "de-DE", ["__field"] = "Quantity" } };
            var model = (EntityEditModel)FormatterServices.GetUninitializedObject(typeof(EntityEditModel));
            typeof(EntityEditModel).GetProperty(nameof(EntityEditModel.Entities)).SetValue(model, new[] { new ERPEntity { Properties = new ObservableCollection<ERPEntityPropertyBase> { quantity } } });
            var list = (EntityPropertyList)FormatterServices.GetUninitializedObject(typeof(EntityPropertyList));
            typeof(Collection<EntityPropertyModelBase>).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(list, new List<EntityPropertyModelBase>());
            typeof(EntityPropertyList).GetProperty(nameof(EntityPropertyList.Model)).SetValue(list, model);
            var translations = new EntityEditTranslationsModel(list);

            translations.DataTable.Rows[1]["Quantity"] = "5";

            Assert.Equal(5, quantity.Value);
        }
    }
}
