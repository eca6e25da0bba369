using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using Xunit;

[assembly: PluginAPIVersion("2.1")]

namespace Program.Tests.PluginBase
{
    [Export(typeof(IDMSPlugin))]
    [DMSPluginMetadata(typeof(MetadataTestPlugin), Name = "Program.Tests.Plugin")]
    public class MetadataTestPlugin : IDMSPlugin
    {
    }

    public class DMSPluginMetadataTests
    {
        [Fact]
        public void ThePluginMetadataCarriesNameVersionAndApiVersion()
        {
            using (var container = new CompositionContainer(new TypeCatalog(typeof(MetadataTestPlugin))))
            {
                // The catalog holds only this one type, so exactly one export is expected.
                var plugin = container.GetExports<IDMSPlugin, IDMSPluginMetadata>().Single();

                Assert.Equal("Program.Tests.Plugin", plugin.Metadata.Name);
                // Version is the test assembly's own version. The attribute does not set it.
                Assert.Equal(typeof(MetadataTestPlugin).Assembly.GetName().Version.ToString(), plugin.Metadata.Version);
                // "2.1" comes from the assembly-level PluginAPIVersion attribute above, not from
                // the plug-in class.
                Assert.Equal("2.1", plugin.Metadata.PluginAPIVersion);
                Assert.EndsWith("Program.Tests.dll", plugin.Metadata.AssemblyPath);
                Assert.IsType<MetadataTestPlugin>(plugin.Value);
            }
        }
    }
}
