// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit.Document): the editor's text document - text, replace and insert,
// the line around an offset, text of a segment and the run of whitespace at an offset.
using System;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A range of a document's text.</summary>
    public interface ISegment
    {
        int Offset { get; }

        int Length { get; }
    }

    /// <summary>How a replacement moves the positions in the replaced range.</summary>
    public enum OffsetChangeMappingType
    {
        Normal,
        RemoveAndInsert,
    }

    /// <summary>The text of the editor.</summary>
    public class TextDocument
    {
        private string text = string.Empty;

        /// <summary>Offset, removed length and inserted length of each change.</summary>
        internal event Action<int, int, int> Changed;

        public string Text
        {
            get => text;
            set => Replace(0, text.Length, value ?? string.Empty);
        }

        public int TextLength => text.Length;

        public string GetText(int offset, int length) => text.Substring(offset, length);

        public string GetText(ISegment segment) => GetText(segment.Offset, segment.Length);

        public void Insert(int offset, string text) => Replace(offset, 0, text);

        public void Replace(int offset, int length, string text) => Replace(offset, length, text, OffsetChangeMappingType.Normal);

        public void Replace(int offset, int length, string text, OffsetChangeMappingType offsetChangeMappingType)
        {
            if (offset < 0 || offset > this.text.Length)
                throw new ArgumentOutOfRangeException(nameof(offset));
            if (length < 0 || offset + length > this.text.Length)
                throw new ArgumentOutOfRangeException(nameof(length));
            text = text ?? string.Empty;
            this.text = this.text.Substring(0, offset) + text + this.text.Substring(offset + length);
            Changed?.Invoke(offset, length, text.Length);
        }

        /// <summary>The line that holds the offset (an offset in a line break belongs to the line it ends).</summary>
        public DocumentLine GetLineByOffset(int offset)
        {
            if (offset < 0 || offset > text.Length)
                throw new ArgumentOutOfRangeException(nameof(offset));
            int start = offset == 0 ? 0 : text.LastIndexOf('\n', offset - 1) + 1;
            int end = text.IndexOf('\n', start);
            if (end < 0)
                end = text.Length;
            if (end > start && text[end - 1] == '\r')
                end--;
            return new DocumentLine(this, start, end - start);
        }
    }

    /// <summary>One line of a document, without its line break.</summary>
    public sealed class DocumentLine : ISegment
    {
        private readonly TextDocument document;

        internal DocumentLine(TextDocument document, int offset, int length)
        {
            this.document = document;
            Offset = offset;
            Length = length;
        }

        public int Offset { get; }

        public int Length { get; }

        /// <summary>The line before this one; null for the first line.</summary>
        public DocumentLine PreviousLine => Offset == 0 ? null : document.GetLineByOffset(Offset - 1);
    }

    /// <summary>Helpers over a document's text.</summary>
    public static class TextUtilities
    {
        /// <summary>The run of spaces and tabs that starts at the offset (empty when there is none).</summary>
        public static ISegment GetWhitespaceAfter(TextDocument document, int offset)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            int end = offset;
            while (end < document.TextLength)
            {
                char c = document.GetText(end, 1)[0];
                if (c != ' ' && c != '\t')
                    break;
                end++;
            }
            return new Segment(offset, end - offset);
        }

        private sealed class Segment : ISegment
        {
            public Segment(int offset, int length)
            {
                Offset = offset;
                Length = length;
            }

            public int Offset { get; }

            public int Length { get; }
        }
    }
}
