using System;
using System.IO;
using System.Reflection;
using System.Xml;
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

        // An XmlConfig over a document already loaded in its place, so the hidden root name is not needed;
        // a negative interval keeps that document.
        private static XmlConfig Loaded(string file, string xml)
        {
            var config = new XmlConfig(file, -1);
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            typeof(XmlConfig).GetField("xmlDoc", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, doc);
            typeof(XmlConfig).GetField("memberMasterNode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, doc.DocumentElement);
            return config;
        }

        [Fact]
        public void ASettingThatWasReadReportsWhatTheDocumentHolds()
        {
            string file = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                var config = Loaded(file, "<config><st name=\"a\" val=\"1\"/></config>");

                Assert.Null(config.GetStringSetting("missing"));
                Assert.False(config.HasSetting("missing"));

                Assert.Equal("1", config.GetStringSetting("a"));
                config.SaveStringSetting("a", "2");
                Assert.Equal("2", config.GetStringSetting("a"));
                config.SaveStringSetting("a", null);
                Assert.False(config.HasSetting("a"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ADefaultSettingsCommentIsFoundBeforeItsElement()
        {
            string file = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                var config = Loaded(file, "<config/>");
                config.SetDefaultSettings(new[] { new ConfigDefaultSetting { Name = "a", Value = "1", Comment = "the a" } });

                Assert.True(config.HasSettingComment("a"));
                Assert.Equal("the a", config.GetSettingComment("a"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
