using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// An ERP Office link as ERPOfficeActionLinkModel.GetActionLinkModel hands it to the Office add-in.
    /// </summary>
    public class OfficeLinkTests
    {
        [Fact]
        public void OfficeLink_ReferenceFieldKeyAndPlaceholder_AreTheFormsTheirReadersTake()
        {
            // FieldData values are ERPFieldDataInfo serialized as JSON, here the field "Company"
            // with the reference expression "Name".
            var link = new ERPOfficeActionLinkModel { Version = 1 };
            link.FieldData["Customer"] = JsonConvert.SerializeObject(new ERPFieldDataInfo { Field = "Company", ReferenceExpression = "Name" });
            // CreateEntryWithFileAction splits the key at ':'; the add-in replaces "%name%".
            var model = typeof(ERPOfficeActionLinkModel).GetMethod("GetActionLinkModel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(link, null);
            // The result's type is not public either, so FieldData is also read by reflection and
            // taken as a string dictionary.
            var fieldData = (IDictionary<string, string>)model.GetType().GetProperty("FieldData").GetValue(model);
            // The key is the entry key plus ':' plus ReferenceExpression, and the value is the
            // Field wrapped in '%'.
            Assert.Equal("%Company%", fieldData["Customer:Name"]);
        }

        [Fact]
        public void OfficeAction_WithTextAndReferenceFields_OffersThemAsDataFields()
        {
            // Mail fields as OfficeActionDescription.AddFields gives them: the server's table field types, a reference
            // with the lookup columns of its table.
            var action = new OfficeActionDescription
            {
                ActionName = "Neu",
                MailFields = new[]
                {
                    new OfficeFieldInfo { InternalName = "Name", FieldType = ERPDataType.TextLine },
                    new OfficeFieldInfo { InternalName = "Customer", FieldType = ERPDataType.Reference, LookupColumns = new[] { new OfficeLookupColumn("Name", "Name") } },
                    new OfficeFieldInfo { InternalName = "File", FieldType = ERPDataType.Document },
                },
            };
            var link = new ERPOfficeActionLinkModel { Version = 1 };
            link.Init(new[] { action }, null, true);
            // The Document field is left out of the data fields and becomes FileFieldName instead.
            // The other fields keep their order.
            Assert.Equal(new[] { "Name", "Customer" }, link.DataFieldInfos.Select(f => f.InternalName));
            // Only the field of type Reference is flagged.
            Assert.Equal(new[] { false, true }, link.Fields.Select(f => f.IsReferenceField));
            Assert.Equal("File", link.FileFieldName);
        }
    }
}
