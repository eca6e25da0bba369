/*
 * Highlights JSON, or JavaScript in JavaScriptMode, inside a RichEditControl using the DevExpress
 * code parser's tokens. Execute tokenizes the editor text, converts the parser's 1-based line and
 * column positions to document positions, and applies the highlight colors. It also stores each
 * token's document range and category in CurrentTokens for other code to query. In JSON mode, the
 * text is wrapped as a JavaScript assignment before parsing, and first-line offsets are shifted
 * back by the prefix length. Changing JavaScriptMode re-runs highlighting at once, and any failure
 * is logged instead of thrown.
 */
using DevExpress.CodeParser;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraRichEdit.Services;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class JsonHighlightService : ISyntaxHighlightService
	{
		private readonly RichEditControl _richEditController;
		private readonly SyntaxHighlightInfo _info;
		private bool _javaScriptMode;
		/// <summary>
		/// Ten characters long; this length is subtracted from first-line token offsets in
		/// CreateSyntaxHighlightToken.
		/// </summary>
		private const string JsonPrefix = "var test =";
		/// <summary>
		/// Replaced only by a run that yields tokens; when the parser returns none, the previous
		/// list stays.
		/// </summary>
		private List<JsonTokenRange> _currentTokens = new List<JsonTokenRange>();

		public JsonHighlightService(RichEditControl editor)
		{
			this._richEditController = editor;
			this._info = new SyntaxHighlightInfo();
		}

		public List<JsonTokenRange> CurrentTokens => _currentTokens;

		private void SetCurrentTokens(List<JsonTokenRange> tokens)
		{
			_currentTokens = tokens;
		}

		void ISyntaxHighlightService.ForceExecute()
		{
			Execute();
		}
		void ISyntaxHighlightService.Execute()
		{
			Execute();
		}

		private void Execute()
		{
			try
			{
				ITokenCategoryHelper helper = TokenCategoryHelperFactory.CreateHelper(ParserLanguageID.JSON);
				TokenCollection tokens;
				var text = _richEditController.Text;
				// Empty text is not wrapped, so no prefix or semicolon tokens are produced for it.
				if (!string.IsNullOrEmpty(text) && !_javaScriptMode)
				{
					text = JsonPrefix + text + ";";
				}
				tokens = helper.GetTokens(text);
				ApplyHighlight(tokens);
			}
			catch (Exception exc)
			{
				MelnoTec.Common.Logging.WriteException(exc);
			}
		}


		public bool JavaScriptMode
		{
			get { return _javaScriptMode; }
			set
			{
				_javaScriptMode = value;
				Execute();
			}
		}

		void ApplyHighlight(TokenCollection tokens)
		{
			if (tokens == null || tokens.Count == 0)
				return;

			Document document = _richEditController.Document;

			// Highlights are applied between BeginUpdateCharacters and EndUpdateCharacters, and
			// the finally block closes the update even if applying fails.
			CharacterProperties cp = document.BeginUpdateCharacters(0, 1);
			try
			{
				List<SyntaxHighlightToken> syntaxTokens = new List<SyntaxHighlightToken>(tokens.Count);
				List<JsonTokenRange> ranges = new List<JsonTokenRange>();
				foreach (CategorizedToken token in tokens)
				{
					AddTokenToSyntaxTokensList(token, syntaxTokens, ranges);
				}
				SetCurrentTokens(ranges);
				document.ApplySyntaxHighlight(syntaxTokens);
			}
			finally
			{
				document.EndUpdateCharacters(cp);
			}
		}

		private void AddTokenToSyntaxTokensList(CategorizedToken token, List<SyntaxHighlightToken> syntaxTokens, List<JsonTokenRange> ranges)
		{
			SyntaxHighlightProperties highlightProperties = _info.CalculateTokenCategoryHighlight(token.Category);
			// Tokens the converter drops come back as null and get neither a highlight nor a
			// stored range.
			SyntaxHighlightToken syntaxToken = CreateSyntaxHighlightToken(token, highlightProperties, _richEditController.ActiveView?.BackColor ?? Color.White);
			if (syntaxToken != null)
			{

				syntaxTokens.Add(syntaxToken);
				JsonTokenRange range = new JsonTokenRange();
				// The stored range covers the same document span as the highlight token.
				range.Range = _richEditController.Document.CreateRange(syntaxToken.Start, syntaxToken.Length);
				range.Category = token.Category;
				ranges.Add(range);
			}
		}

		SyntaxHighlightToken CreateSyntaxHighlightToken(Token token, SyntaxHighlightProperties props, Color documentBackColor)
		{
			int parCount = _richEditController.Document.Paragraphs.Count;

			// Parser lines are 1-based, so a token starting beyond the last paragraph, such as the
			// appended semicolon, is skipped.
			if (parCount < token.Range.Start.Line)
				return null;

			int startOffset = token.Range.Start.Offset;
			int endOffset = token.Range.End.Offset;
			if (!_javaScriptMode)
			{
				// First-line offsets include the prefix added in Execute; tokens of the prefix itself are dropped.
				if (token.Range.Start.Line == 1)
					startOffset -= JsonPrefix.Length;
				if (token.Range.End.Line == 1)
					endOffset -= JsonPrefix.Length;
				if (startOffset < 1)
					return null;
			}

			int lineStart = _richEditController.Document.Paragraphs[token.Range.Start.Line - 1].GetParagraphStart();
			int startPosition = lineStart + startOffset - 1;

			// A token spanning several lines measures its end offset from the start of its own end
			// line.
			if (token.Range.End.Line != token.Range.Start.Line)
				lineStart = _richEditController.Document.Paragraphs[token.Range.End.Line - 1].GetParagraphStart();
			int endPosition = lineStart + endOffset - 1;

			return new SyntaxHighlightToken(startPosition, endPosition - startPosition, props);
		}
	}

	/// <summary>
	/// Pairs a document range with the parser's token category for one highlighted token.
	/// </summary>
	public class JsonTokenRange
	{
		private DocumentRange _range;
		private TokenCategory _category;

		public JsonTokenRange() { }

		public DocumentRange Range { get => _range; set => _range = value; }
		public TokenCategory Category { get => _category; set => _category = value; }
	}
}
