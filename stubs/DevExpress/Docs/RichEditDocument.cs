// Stand-in for DevExpress (DevExpress.XtraRichEdit.API.Native): the document API of the rich edit control and the
// document server over a plain-text buffer - positions, ranges, paragraphs (one per line), selection, caret,
// insert/replace/get text and sections with page settings. No formatting and no layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DevExpress.XtraRichEdit.API.Native
{
    public class DocumentPosition : IComparable<DocumentPosition>
    {
        internal DocumentPosition(int offset) { Offset = offset; }

        internal int Offset { get; }

        public int ToInt() => Offset;

        // Updates of the document that holds this position are not tracked here; the pair brackets a change.
        public SubDocument BeginUpdateDocument() => null;
        public void EndUpdateDocument(SubDocument document) { }

        public int CompareTo(DocumentPosition other) => Offset.CompareTo(other?.Offset ?? 0);
        public override bool Equals(object obj) => obj is DocumentPosition other && other.Offset == Offset;
        public override int GetHashCode() => Offset;
        public override string ToString() => Offset.ToString();

        public static bool operator ==(DocumentPosition a, DocumentPosition b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        public static bool operator !=(DocumentPosition a, DocumentPosition b) => !(a == b);
        public static bool operator <(DocumentPosition a, DocumentPosition b) => a.Offset < b.Offset;
        public static bool operator >(DocumentPosition a, DocumentPosition b) => a.Offset > b.Offset;
        public static bool operator <=(DocumentPosition a, DocumentPosition b) => a.Offset <= b.Offset;
        public static bool operator >=(DocumentPosition a, DocumentPosition b) => a.Offset >= b.Offset;
    }

    public class DocumentRange
    {
        internal DocumentRange(int start, int length)
        {
            Start = new DocumentPosition(start);
            End = new DocumentPosition(start + length);
            Length = length;
        }

        public DocumentPosition Start { get; }
        public DocumentPosition End { get; }
        public int Length { get; }

        public bool Contains(DocumentPosition pos) => pos != null && pos.Offset >= Start.Offset && pos.Offset <= End.Offset;
    }

    public class Paragraph
    {
        internal Paragraph(int index, DocumentRange range)
        {
            Index = index;
            Range = range;
        }

        public int Index { get; }
        public DocumentRange Range { get; }

        public int GetParagraphStart() => Range.Start.ToInt();
    }

    public class ParagraphCollection : IEnumerable<Paragraph>
    {
        readonly SubDocument document;

        internal ParagraphCollection(SubDocument document) { this.document = document; }

        public int Count => document.GetLines().Count;

        public Paragraph this[int index] => document.GetLines()[index];

        public Paragraph Get(DocumentPosition pos)
        {
            var lines = document.GetLines();
            return lines.LastOrDefault(p => p.Range.Start.Offset <= pos.Offset) ?? lines[0];
        }

        public IEnumerable<Paragraph> Get(DocumentRange range)
            => document.GetLines().Where(p => p.Range.End.Offset >= range.Start.Offset && p.Range.Start.Offset <= range.End.Offset);

        // Splits the paragraph at the position; returns the new paragraph that starts there.
        public Paragraph Insert(DocumentPosition pos)
        {
            document.InsertText(pos, "\n");
            return Get(new DocumentPosition(pos.Offset + 1));
        }

        public IEnumerator<Paragraph> GetEnumerator() => document.GetLines().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CharacterProperties
    {
        public string FontName { get; set; }
        public float? FontSize { get; set; }
        public System.Drawing.Color? ForeColor { get; set; }
    }

    public class SectionPage
    {
        public float Width { get; set; } = 12240;
        public float Height { get; set; } = 15840;
    }

    public class SectionMargins
    {
        public float Left { get; set; } = 1440;
        public float Right { get; set; } = 1440;
        public float Top { get; set; } = 1440;
        public float Bottom { get; set; } = 1440;
    }

    public class Section
    {
        public SectionPage Page { get; } = new SectionPage();
        public SectionMargins Margins { get; } = new SectionMargins();
    }

    public class SubDocument
    {
        internal readonly StringBuilder text = new StringBuilder();
        int updateLevel;

        public event EventHandler ContentChanged;

        public DocumentRange Range => new DocumentRange(0, text.Length);

        public ParagraphCollection Paragraphs => new ParagraphCollection(this);

        public DocumentPosition CreatePosition(int offset) => new DocumentPosition(Clamp(offset));

        public DocumentRange CreateRange(DocumentPosition start, int length) => CreateRange(start.Offset, length);

        public DocumentRange CreateRange(int start, int length)
        {
            start = Clamp(start);
            return new DocumentRange(start, Math.Max(0, Math.Min(length, text.Length - start)));
        }

        public string GetText(DocumentRange range) => text.ToString(range.Start.Offset, Math.Min(range.Length, text.Length - range.Start.Offset));

        public DocumentRange InsertText(DocumentPosition pos, string value)
        {
            int offset = Clamp(pos.Offset);
            text.Insert(offset, value ?? string.Empty);
            OnChanged();
            return new DocumentRange(offset, (value ?? string.Empty).Length);
        }

        public void Replace(DocumentRange range, string value)
        {
            text.Remove(range.Start.Offset, Math.Min(range.Length, text.Length - range.Start.Offset));
            text.Insert(range.Start.Offset, value ?? string.Empty);
            OnChanged();
        }

        public void Delete(DocumentRange range) => Replace(range, string.Empty);

        public void AppendDocumentContent(DocumentRange range)
        {
            // A range handed over from another document carries no text of its own here.
        }

        public DocumentRange AppendText(string value) => InsertText(Range.End, value);

        // Plain text as HTML: escaped, one paragraph a line.
        public string GetHtmlText(DocumentRange range, DevExpress.Office.Services.IUriProvider uriProvider)
        {
            // The uriProvider argument is ignored in this stub, while DevExpress uses it to place
            // the images of the exported HTML.
            var html = new StringBuilder("<html><body>");
            foreach (var line in GetText(range).Split('\n'))
                html.Append("<p>").Append(System.Net.WebUtility.HtmlEncode(line.TrimEnd('\r'))).Append("</p>");
            return html.Append("</body></html>").ToString();
        }

        public ParagraphsUpdateToken BeginUpdateParagraphs(DocumentRange range)
        {
            updateLevel++;
            return new ParagraphsUpdateToken(range);
        }

        public void EndUpdateParagraphs(ParagraphsUpdateToken token)
        {
            if (--updateLevel == 0)
                OnChanged();
        }

        internal List<Paragraph> GetLines()
        {
            var result = new List<Paragraph>();
            int start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || text[i] == '\n')
                {
                    result.Add(new Paragraph(result.Count, new DocumentRange(start, i - start)));
                    start = i + 1;
                }
            }
            return result;
        }

        int Clamp(int offset) => Math.Max(0, Math.Min(offset, text.Length));

        void OnChanged()
        {
            if (updateLevel == 0)
                ContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ParagraphsUpdateToken
    {
        internal ParagraphsUpdateToken(DocumentRange range) { Range = range; }

        public DocumentRange Range { get; }
    }

    public class Document : SubDocument
    {
        DocumentPosition caret;
        DocumentRange selection;

        public DocumentPosition CaretPosition
        {
            get => caret != null && caret.Offset <= text.Length ? caret : new DocumentPosition(text.Length);
            set => caret = value;
        }

        public DocumentRange Selection
        {
            get => selection ?? CreateRange(CaretPosition, 0);
            set => selection = value;
        }

        public string Text
        {
            get => text.ToString();
            set => Replace(Range, value);
        }

        public int TextLength => text.Length;

        public List<Section> Sections { get; } = new List<Section> { new Section() };

        public CharacterProperties DefaultCharacterProperties { get; } = new CharacterProperties();

        public float DefaultTabWidth { get; set; } = 720;

        public DevExpress.Office.DocumentUnit Unit { get; set; }

        // The highlighting to show; the plain-text model keeps it and draws nothing.
        public IList<SyntaxHighlightToken> SyntaxHighlights { get; private set; } = new List<SyntaxHighlightToken>();

        public void ApplySyntaxHighlight(List<SyntaxHighlightToken> tokens) => SyntaxHighlights = tokens ?? new List<SyntaxHighlightToken>();

        /// <summary>
        /// Returns DefaultCharacterProperties whatever the range, so a change made through it lands
        /// on the document defaults; in DevExpress the returned properties apply only to the given
        /// range.
        /// </summary>
        public CharacterProperties BeginUpdateCharacters(int start, int length) => DefaultCharacterProperties;

        public CharacterProperties BeginUpdateCharacters(DocumentRange range) => DefaultCharacterProperties;

        public void EndUpdateCharacters(CharacterProperties properties) { }

        // The plain-text model is changed in place; an update of the document needs no bracketing.
        public void BeginUpdate() { }

        public void EndUpdate() { }
    }
}
