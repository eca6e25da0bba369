// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): the text editor control as a plain WPF control that holds a
// document, a caret and a selection and keeps them in step with the document's changes; nothing is rendered, no
// keyboard input is handled and the search panel is a plain element.
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    /// <summary>The editor: a document with a caret and a selection.</summary>
    public class TextEditor : Control
    {
        private TextDocument document;
        private int caretOffset;

        public TextEditor()
        {
            Document = new TextDocument();
        }

        /// <summary>Raised when the document's text changes.</summary>
        public event EventHandler TextChanged;

        public TextArea TextArea { get; } = new TextArea();

        public TextEditorOptions Options { get; } = new TextEditorOptions();

        public TextDocument Document
        {
            get => document;
            set
            {
                if (document != null)
                    document.Changed -= OnDocumentChanged;
                document = value;
                if (document != null)
                    document.Changed += OnDocumentChanged;
                caretOffset = 0;
                SelectionStart = 0;
                SelectionLength = 0;
            }
        }

        /// <summary>The caret position, kept within the document.</summary>
        public int CaretOffset
        {
            get => caretOffset;
            set => caretOffset = Math.Max(0, Math.Min(value, document?.TextLength ?? 0));
        }

        public int SelectionStart { get; private set; }

        public int SelectionLength { get; private set; }

        /// <summary>Selects the text from start on; the caret goes to the end of the selection.</summary>
        public void Select(int start, int length)
        {
            int textLength = document?.TextLength ?? 0;
            if (start < 0 || length < 0 || start + length > textLength)
                throw new ArgumentOutOfRangeException(nameof(start));
            SelectionStart = start;
            SelectionLength = length;
            CaretOffset = start + length;
        }

        // Text inserted at or over the caret leaves the caret after it; text changed before the caret shifts it.
        // The selection does not survive a change.
        private void OnDocumentChanged(int offset, int removedLength, int insertedLength)
        {
            if (caretOffset > offset + removedLength)
                caretOffset += insertedLength - removedLength;
            else if (caretOffset >= offset)
                caretOffset = offset + insertedLength;
            SelectionStart = caretOffset;
            SelectionLength = 0;
            TextChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The editor's settings.</summary>
    public class TextEditorOptions
    {
        public bool ConvertTabsToSpaces { get; set; }

        public int IndentationSize { get; set; } = 4;
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    using ICSharpCode.AvalonEdit.Indentation;

    /// <summary>The editing area: its indentation strategy and the events around text typed into it.</summary>
    public class TextArea : Control
    {
        public IIndentationStrategy IndentationStrategy { get; set; }

        public event TextCompositionEventHandler TextEntering;

        public event TextCompositionEventHandler TextEntered;
    }
}

namespace ICSharpCode.AvalonEdit.Search
{
    /// <summary>The editor's search box (a plain element here).</summary>
    public class SearchPanel : Control
    {
        private SearchPanel(TextEditor editor)
        {
            Editor = editor;
        }

        public TextEditor Editor { get; }

        /// <summary>Gives the editor a search panel.</summary>
        public static SearchPanel Install(TextEditor editor)
        {
            if (editor == null)
                throw new ArgumentNullException(nameof(editor));
            return new SearchPanel(editor);
        }
    }
}

namespace ICSharpCode.AvalonEdit.Indentation
{
    /// <summary>Indents lines of a document.</summary>
    public interface IIndentationStrategy
    {
        void IndentLine(TextDocument document, DocumentLine line);

        void IndentLines(TextDocument document, int beginLine, int endLine);
    }
}
