using MelnoTec.DMS.ClientPlugin.API;
using TorroNix;
using Xunit;

namespace Program.Tests.Client
{
    /// <summary>
    /// The file view's toolbar: its model (FSActionToolbarModel) and the helper's actions hold WPF
    /// types (ImageSource) and do not load under Mono, so the slots are followed here by the names
    /// the model gives them to the helper's default texts, as InitToolbarItems reads them.
    /// </summary>
    public class FileViewToolbarTests
    {
        [Fact]
        public void TheSlotsFindTheHelpersEntryTypes()
        {
            string Text(ToolbarEntryType slot) => ToolbarActionHelper.ToolbarDefaults.TryGetValue(slot, out var values) ? values.Text : null;

            Assert.Equal("New...", Text(ToolbarEntryType.New));
            Assert.Equal("Send Link", Text(ToolbarEntryType.Send));
            Assert.Equal("Save Version", Text(ToolbarEntryType.Versions));
            Assert.Equal("Cancel Checkout", Text(ToolbarEntryType.Lock));
        }
    }
}
