/*
 * Colours the text of a DevExpress rich edit control as XML. Execute tokenizes the whole current
 * text with the XML token helper. InitializeSyntaxHighlight then turns each categorized token into
 * a highlight token whose colour is chosen by its category, and applies the whole list to the
 * document in one call. Token positions arrive as line and column pairs, which GetHighlightToken
 * converts into document positions using the paragraph starts. The colour property objects are
 * rebuilt on every run before any token is mapped.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using DevExpress.CodeParser;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Services;
using Color = System.Drawing.Color;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    ////--------------------------------------------------------------------------
    #region --- public class XMLHighlightService ---
    ////--------------------------------------------------------------------------
    public class XMLHighlightService : ISyntaxHighlightService
    {
        ////----------------------------------------------
        private readonly RichEditControl mEditor;
        private SyntaxHighlightProperties mCommentHighlightProperties, mStringHighlightProperties, mElementHighlightProperties, mAttributeHighlightProperties, mQuoteHighlightProperties, mEntityHighlightProperties, mTagHighlightProperties;
        ////----------------------------------------------
        #region --- public constructor ---
        public XMLHighlightService(RichEditControl syntaxEditor)
        {
            mEditor = syntaxEditor;
        }
        #endregion
        ////----------------------------------------------
        #region --- private methods ---
        private void InitializeSyntaxHighlight(TokenCollection tokens)
        {
            mCommentHighlightProperties = new SyntaxHighlightProperties {ForeColor = Color.DarkGreen};
            mQuoteHighlightProperties = new SyntaxHighlightProperties {ForeColor = Color.DarkRed};
            mElementHighlightProperties = new SyntaxHighlightProperties {ForeColor = Color.Blue};
            mAttributeHighlightProperties = new SyntaxHighlightProperties {ForeColor = Color.Blue};
            mEntityHighlightProperties = new SyntaxHighlightProperties {ForeColor = Color.Blue};
            mTagHighlightProperties = new SyntaxHighlightProperties {ForeColor = Color.Red};
            mStringHighlightProperties = new SyntaxHighlightProperties {ForeColor = Color.Black};
            // With no tokens, the document is left untouched, although the properties above are
            // still recreated.
            if (tokens == null || tokens.Count == 0)
                return;
            var documentModel = mEditor.Document;
            // One highlight token is built per parser token, in parser order.
            var syntaxHighlights = new List<SyntaxHighlightToken>(tokens.Count);
            foreach (Token item in tokens)
            {
                // Each token must be a CategorizedToken, because the cast throws otherwise.
                PerformSyntaxHighlight((CategorizedToken)item, syntaxHighlights);
            }
            documentModel.ApplySyntaxHighlight(syntaxHighlights);
        }

        private void PerformSyntaxHighlight(CategorizedToken token, List<SyntaxHighlightToken> tokens)
        {
            var color = mEditor.ActiveView?.BackColor ?? Color.White;
            // Mapping: comments are dark green, attribute values dark red, operators red, and
            // element names, tag delimiters and server-side script blue. Everything else is black.
            switch (token.Category)
            {
                case TokenCategory.Comment: tokens.Add(GetHighlightToken(token, mCommentHighlightProperties, color)); break;
                case TokenCategory.HtmlAttributeValue: tokens.Add(GetHighlightToken(token, mQuoteHighlightProperties, color)); break;
                case TokenCategory.HtmlServerSideScript: tokens.Add(GetHighlightToken(token, mEntityHighlightProperties, color)); break;
                case TokenCategory.HtmlOperator: tokens.Add(GetHighlightToken(token, mTagHighlightProperties, color)); break;
                case TokenCategory.HtmlElementName: tokens.Add(GetHighlightToken(token, mAttributeHighlightProperties, color)); break;
                case TokenCategory.HtmlTagDelimiter: tokens.Add(GetHighlightToken(token, mElementHighlightProperties, color)); break;
                default: tokens.Add(GetHighlightToken(token, mStringHighlightProperties, color)); break;
            }
        }

        private SyntaxHighlightToken GetHighlightToken(Token token, SyntaxHighlightProperties properties,
            Color backgroundColor)
        {
            var paragraphsCount = mEditor.Document.Paragraphs.Count;

            int startIndex, endIndex, offset;
            // A token that starts past the last paragraph yields null, and that null is still
            // added to the list.
            if (paragraphsCount < token.Range.Start.Line)
                return null;
            offset = DocumentHelper.GetParagraphStart(mEditor.Document.Paragraphs[token.Range.Start.Line - 1]);
            startIndex = offset + token.Range.Start.Offset - 1;
            // For a token spanning several lines, the end column is counted from the start of the
            // end line's paragraph.
            if (token.Range.End.Line != token.Range.Start.Line)
                offset = DocumentHelper.GetParagraphStart(mEditor.Document.Paragraphs[token.Range.End.Line - 1]);
            endIndex = offset + token.Range.End.Offset - 1;

            return new SyntaxHighlightToken(startIndex, endIndex - startIndex, properties);
        }
        #endregion
        ////----------------------------------------------
        #region --- implemented members ---
        public void Execute()
        {
            var text = mEditor.Text;
            var extension = Path.GetExtension(mEditor.Options.DocumentSaveOptions.CurrentFileName).ToLowerInvariant();
            var language = ParserLanguage.FromFileExtension(extension);
            // The XML helper is used for every file, whatever its extension.
            var helper = TokenCategoryHelperFactory.CreateHelper(ParserLanguageID.Xml);
            var tokens = helper.GetTokens(text);
            InitializeSyntaxHighlight(tokens);
        }

        public void ForceExecute()
        {
            // Same as Execute; there is no separate forced path.
            this.Execute();
        }
        #endregion
    }
    //    --- public class XMLHighlightService --- //
    #endregion
}
