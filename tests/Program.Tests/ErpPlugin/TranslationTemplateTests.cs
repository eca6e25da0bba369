using System;
using System.Reflection;
using System.Runtime.Serialization;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.ERP.Connection;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// The translation template (.pot) the application editor exports (TranslateHelper.CreatePOTFile), read
    /// from the element cache as it holds a loaded application; the save dialog is left out.
    /// </summary>
    public class TranslationTemplateTests
    {
        /// <summary>
        /// The cache is created without running its constructor. Only its lock object and element
        /// data are set, so CreatePOTFile sees just the given dialogs. The other element arrays are
        /// empty rather than null.
        /// </summary>
        private static MgmtCache Cache(params MgmtDialog[] dialogs)
        {
            var cache = (MgmtCache)FormatterServices.GetUninitializedObject(typeof(MgmtCache));
            typeof(MgmtCache).GetField("m_lockObj", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cache, new object());
            typeof(MgmtCache).GetField("m_data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cache, new MgmtElements { Views = new MgmtView[0], Dialogs = dialogs, Interfaces = new MgmtInterface[0], Tables = new MgmtTable[0], ViewGroups = new MgmtViewGroup[0] });
            return cache;
        }

        private static string Export(params MgmtDialog[] dialogs)
        {
            // The menu is empty, so any dialog entries come from the cache alone.
            var app = new MgmtApplication { Id = 1, DisplayName = "Orders", Menu = new IERPMenu[0] };
            return TranslateHelper.CreatePOTFile(app, Cache(dialogs));
        }

        private static MgmtDialog Dialog(MgmtDialogField field)
        {
            return new MgmtDialog { ApplicationId = 1, Name = "Order", InternalName = "Order", Fields = new[] { field }, Actions = new MgmtDialogAction[0] };
        }

        [Fact]
        public void TheHeaderEntry_HasAnEmptyMsgstr()
        {
            // The header's msgid is expected on the second line and its msgstr on the third.
            string[] lines = Export().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("msgid \"\"", lines[1]);
            Assert.Equal("msgstr \"\"", lines[2]);
        }

        [Fact]
        public void ACaptionWithQuotes_IsEscapedInItsMsgid()
        {
            string pot = Export(Dialog(new MgmtDialogField { Name = "Note", DisplayName = "Say \"hi\"", IsVisibleExpr = "True" }));
            // Each inner quote is written as backslash-quote. The trailing NewLine checks that the
            // msgid line ends right after its closing quote.
            Assert.Contains("msgid \"Say \\\"hi\\\"\"" + Environment.NewLine, pot);
        }

        [Fact]
        public void ADialogFieldWithoutAVisibilityExpression_IsExported()
        {
            // Unlike the quote test, IsVisibleExpr is left unset here.
            string pot = Export(Dialog(new MgmtDialogField { Name = "Note", DisplayName = "Remark" }));
            Assert.Contains("msgid \"Remark\"", pot);
        }
    }
}
