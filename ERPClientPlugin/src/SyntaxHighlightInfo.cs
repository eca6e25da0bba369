/*
 * Holds a fixed table of foreground colours for code tokens, keyed by the DevExpress parser's
 * TokenCategory, and answers lookups from it. The constructor fills the table through Reset. Add
 * builds each entry as a SyntaxHighlightProperties with only ForeColor set.
 * CalculateTokenCategoryHighlight returns the stored entry, or the Text entry as a fallback.
 */
using System.Collections.Generic;
using DevExpress.CodeParser;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.Utils;

namespace MelnoTec.DMS.ClientPlugin.ERP {
    public class SyntaxHighlightInfo {
        readonly Dictionary<TokenCategory, SyntaxHighlightProperties> defaultColors;
        public SyntaxHighlightInfo() {
            defaultColors = new Dictionary<TokenCategory, SyntaxHighlightProperties>();
            Reset();
        }
        public void Reset() {
            // Clear must come first. Add uses Dictionary.Add, which throws ArgumentException for a
            // key that is already present, so a second Reset would fail without it.
            defaultColors.Clear();
            Add(TokenCategory.Text, DXColor.Black);
            Add(TokenCategory.Keyword, DXColor.Blue);
            Add(TokenCategory.String, DXColor.Brown);
            Add(TokenCategory.Comment, DXColor.Green);
            Add(TokenCategory.Identifier, DXColor.Blue);
            Add(TokenCategory.PreprocessorKeyword, DXColor.Blue);
            Add(TokenCategory.Number, DXColor.Red);
            Add(TokenCategory.Operator, DXColor.Black);
            Add(TokenCategory.Unknown, DXColor.Black);
            Add(TokenCategory.XmlComment, DXColor.Gray);
            Add(TokenCategory.CssComment, DXColor.Green);
            Add(TokenCategory.CssKeyword, DXColor.Brown);
            Add(TokenCategory.CssPropertyName, DXColor.Red);
            Add(TokenCategory.CssPropertyValue, DXColor.Blue);
            Add(TokenCategory.CssSelector, DXColor.Blue);
            Add(TokenCategory.CssStringValue, DXColor.Blue);
            Add(TokenCategory.HtmlAttributeName, DXColor.Red);
            Add(TokenCategory.HtmlAttributeValue, DXColor.Blue);
            Add(TokenCategory.HtmlComment, DXColor.Green);
            Add(TokenCategory.HtmlElementName, DXColor.Brown);
            Add(TokenCategory.HtmlEntity, DXColor.Gray);
            Add(TokenCategory.HtmlOperator, DXColor.Black);
            Add(TokenCategory.HtmlServerSideScript, DXColor.Black);
            Add(TokenCategory.HtmlString, DXColor.Blue);
            Add(TokenCategory.HtmlTagDelimiter, DXColor.Blue);
        }

        void Add(TokenCategory category, System.Drawing.Color color) {
            var highlight = new SyntaxHighlightProperties();
            highlight.ForeColor = color;
            defaultColors.Add(category, highlight);
        }

        /// <summary>
        /// Returns the shared stored instance, so a caller that changes its properties changes them
        /// for every later lookup of that category.
        /// </summary>
        public SyntaxHighlightProperties CalculateTokenCategoryHighlight(TokenCategory category) {
            SyntaxHighlightProperties highlight = null;
            if (defaultColors.TryGetValue(category, out highlight))
                return highlight;
            // Categories not listed in Reset get the Text colours. Reset must keep a Text entry,
            // or this line throws KeyNotFoundException.
            return defaultColors[TokenCategory.Text];
        }
    }
}
