using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TorroNix.FieldManagement.Models;
using TorroNix.PropertiesManagement.Models.Editors;
using Xunit;
using ErpTableConfiguration = MelnoTec.DMS.ClientPlugin.ERP.Models.TableConfiguration;

namespace Program.Tests.ClientFields
{
    /// <summary>
    /// The field management's type settings as they are stored in a field's configuration: a table field's
    /// columns, as the ERP plug-in reads them when it assigns its table columns to the field. (The line and
    /// selection settings hold the WPF help window, so they are not loaded under Mono.)
    /// </summary>
    public class FieldConfigurationTests
    {
        [Fact]
        public void ATablesColumnsAreReadByTheErpPlugin()
        {
            var model = new MetaDataTableConfiguration(null, false, null);
            Assert.False(model.IsValid);
            model.Columns.Add("Position");
            model.Columns.Add("Amount");
            Assert.True(model.IsValid && model.HasChanges);

            var erp = (ErpTableConfiguration)new XmlSerializer(typeof(ErpTableConfiguration)).Deserialize(new StringReader(model.GetConfig()));
            Assert.Equal(new[] { "Position", "Amount" }, erp.Columns.Select(a => a.Name));

            var again = new MetaDataTableConfiguration(null, true, model.GetConfig());
            Assert.Equal(new[] { "Position", "Amount" }, again.Columns);
            Assert.False(again.HasChanges);
        }

        /// <summary>
        /// A field shown for three files, two of them with the same value: once the differing file is
        /// removed, the common value is shown again.
        /// </summary>
        [Fact]
        public void AFieldIsNoLongerMixedWhenTheDifferingFileIsRemoved()
        {
            var field = new MelnoTec.DMS.Connection.Types.MetaField { Id = "customer", Name = "Customer", Type = "text" };
            var wrapper = MetadataWrapper.Create("a", field, "Miller", false);
            wrapper.AddFileData("b", "Miller");
            wrapper.AddFileData("c", "Smith");
            Assert.True(wrapper.MixedData);

            wrapper.ClearFileData("c");
            Assert.False(wrapper.MixedData);
            Assert.False(wrapper.ShowStaticTextDisplay);
            Assert.Equal("Miller", wrapper.DisplayData);
        }
    }
}
