using System;
using System.IO;
using MelnoTec.Common;
using Xunit;

namespace Program.Tests.Common
{
    public class XmlSettingsTests
    {
        // Every read or write of an XmlConfig (and so of its sections, lists, linked files,
        // encrypted values and a MergedConfig over it) first loads the document and looks up its
        // root element by a hidden name (StringResolver); without the string resource the path
        // stops there.
        [Fact]
        public void ReadingASettingStopsAtTheHiddenRootElementName()
        {
            string file = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<config><st name=\"a\" val=\"1\"/></config>");
            try
            {
                var config = new MergedConfig(new XmlConfig(file, 0), new XmlConfig(file, 0));

                Exception ex = Record.Exception(() => config.GetStringSetting("a"));

                Assert.NotNull(ex);
                Assert.Contains("StringResolver", ex.StackTrace);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
