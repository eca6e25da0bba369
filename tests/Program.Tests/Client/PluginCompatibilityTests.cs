using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix;
using Xunit;

namespace Program.Tests.Client
{
    /// <summary>A plug-in built against plug-in API 1.x (its metadata as MEF carries it).</summary>
    [Export(typeof(IDMSPlugin))]
    [ExportMetadata("Name", "Api1Plugin"), ExportMetadata("DisplayName", "Api1Plugin"), ExportMetadata("Version", "1.4.0.0")]
    [ExportMetadata("AssemblyPath", ""), ExportMetadata("PluginAPIVersion", "1.4")]
    public class Api1Plugin : IDMSPlugin
    {
    }

    /// <summary>
    /// The plug-in manager's entries as the about box shows them: a plug-in whose API version has
    /// another major version than the client's plug-in API (the API assembly's file version) is
    /// marked as not compatible. The real plug-ins need WPF to be read, so two exports of this
    /// assembly stand for them (this assembly declares API 2.1 for DMSPluginMetadata).
    /// </summary>
    public class PluginCompatibilityTests
    {
        [Fact]
        public void APluginOfAnotherMajorApiVersionIsMarkedIncompatible()
        {
            Assert.StartsWith("1.", typeof(IDMSPlugin).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version);
            using (var container = new CompositionContainer(new TypeCatalog(typeof(Api1Plugin), typeof(Program.Tests.PluginBase.MetadataTestPlugin))))
            {
                var entries = container.GetExports<IDMSPlugin, IDMSPluginMetadata>().Select(a => new PluginEntry<IDMSPlugin>(a)).ToDictionary(a => a.Metadata.PluginAPIVersion, a => a.Status);

                Assert.Equal(PluginCompatibilityStatus.None, entries["1.4"]);
                Assert.Equal(PluginCompatibilityStatus.WrongAPIVersion, entries["2.1"]);
            }
        }
    }
}
