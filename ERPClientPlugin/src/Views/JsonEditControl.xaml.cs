/*
 * Turns a DevExpress rich edit control into a JSON or JavaScript editor with syntax highlighting,
 * validation, auto-indent and snippet insertion. Changes to Value or CheckType schedule validation
 * 250 ms later; it deserializes the text into CheckType (or ExpandoObject), raises Validate so
 * handlers can reject it, and writes the outcome to IsValid and ErrorMessage. The page width grows
 * from the longest line times a measured character width, so long lines scroll instead of
 * wrapping, and the horizontal scroll offset is restored on the next layout pass. A nested
 * keyboard wrapper handles Enter, Tab, Shift+Tab and closing brackets, and JsonEditValidationArgs
 * carries the text and deserialized object to handlers.
 */
using MelnoTec.Common;
using DevExpress.Data;
using DevExpress.XtraPrinting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Portable.Input;
namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaction logic for JsonEditControl.xaml
    /// </summary>
    public partial class JsonEditControl : UserControl
    {

        #region fields
        /// <summary>
        /// Mutex for delayed execution
        /// </summary>
        private object m_validationDelay = new object();
        /// <summary>
        /// Width of a latin character
        /// </summary>
        private double m_charWidth = 0;

        /// <summary>
        /// Used to update horizontal scrollbar after multiple layout passes
        /// </summary>
        private double? m_lastHScroll;
        /// <summary>
        /// Used to update viewport width
        /// </summary>
        private double m_lastWidth = -1;
        /// <summary>
        /// Service to highlight json code
        /// </summary>
        private JsonHighlightService m_highlightService;


        #endregion

        #region construction and destruction

        public JsonEditControl()
        {
            // InitializeComponent must run first, because InitRichEdit uses richEdit, which the
            // XAML creates.
            InitializeComponent();
            InitRichEdit();
            // On load, JavaScriptMode is pushed to the highlight service again and validation runs
            // at once, so IsValid is correct before any edit.
            Loaded += (s, a) =>
            {
                if (m_highlightService != null)
                {
                    m_highlightService.JavaScriptMode = JavaScriptMode;
                }
                CheckValue();
            };
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets disable object value (which is output in event)
        /// </summary>
        public bool DisableObjectValidation
        {
            get { return (bool)GetValue(DisableObjectValidationProperty); }
            set { SetValue(DisableObjectValidationProperty, value); }
        }

        public static readonly DependencyProperty DisableObjectValidationProperty =
            DependencyProperty.Register("DisableObjectValidation", typeof(bool), typeof(JsonEditControl),
                                        new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Gets or sets the json which should be formatted and validated
        /// </summary>
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Binds two-way by default, so edits reach the bound source; each change calls
        /// ValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(JsonEditControl),
            new FrameworkPropertyMetadata(ValueChanged) { BindsTwoWayByDefault = true });

        /// <summary>
        /// Shared by Value and CheckType; each change schedules validation 250 ms later, not at
        /// once.
        /// </summary>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as JsonEditControl)?.CheckValueDelayed(250);
        }

        /// <summary>
        /// Gets or sets if the content of the editor is currently readonly
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(JsonEditControl), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets if the json is valid
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(JsonEditControl), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets the type the json should be compatible with
        /// </summary>
        public Type CheckType
        {
            get { return (Type)GetValue(CheckTypeProperty); }
            set { SetValue(CheckTypeProperty, value); }
        }
        public static readonly DependencyProperty CheckTypeProperty =
            DependencyProperty.Register("CheckType", typeof(Type), typeof(JsonEditControl), new PropertyMetadata(ValueChanged));

        /// <summary>
        /// Gets or sets the error message if the json is invalid
        /// </summary>
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(JsonEditControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Gets or sets the on cursor position selected json token
        /// </summary>
        public JsonTokenRange CurrentToken
        {
            get { return (JsonTokenRange)GetValue(CurrenTokenProperty); }
            set { SetValue(CurrenTokenProperty, value); }
        }

        /// <summary>
        /// The field is spelled CurrenTokenProperty, but the registered name is "CurrentToken",
        /// which is what bindings use.
        /// </summary>
        public static readonly DependencyProperty CurrenTokenProperty =
            DependencyProperty.Register("CurrentToken", typeof(JsonTokenRange), typeof(JsonEditControl), new PropertyMetadata(null));
        /// <summary>
        /// Should javascript syntax be used
        /// </summary>
        public bool JavaScriptMode
        {
            get { return (bool)GetValue(JavaScriptModeProperty); }
            set { SetValue(JavaScriptModeProperty, value); }
        }

        /// <summary>
        /// The lambda reads JavaScriptModeChanged when it is called, not when it is registered.
        /// Static initializers run in text order, so the field declared below is still null when
        /// this line runs.
        /// </summary>
        public static readonly DependencyProperty JavaScriptModeProperty =
            DependencyProperty.Register("JavaScriptMode", typeof(bool), typeof(JsonEditControl), new PropertyMetadata(false, (d, a) => JavaScriptModeChanged(d, a)));

        private static PropertyChangedCallback JavaScriptModeChanged = (d, a) =>
           {
               // Only JsonEditControl instances are handled, and the highlight service gets the
               // new mode only after InitRichEdit has created it.
               if ((d as JsonEditControl) is JsonEditControl ctrl)
               {
                   if (ctrl.m_highlightService != null)
                   {
                       ctrl.m_highlightService.JavaScriptMode = ctrl.JavaScriptMode;
                   }
               }
           };

        #endregion

        #region public events

        /// <summary>
        /// Event is called each time the content changed
        /// </summary>
        public event EventHandler<JsonEditValidationArgs> Validate;

        #endregion

        #region private methods

        /// <summary>
        /// Activates validation after some time
        /// </summary>
        /// <param name="delay">delay in millisecods to wait until the validation is called. Set to 0 to call validation instantly.</param>
        private void CheckValueDelayed(int delay)
        {
            // A positive delay defers the check through the key object; zero or less cancels any
            // pending check and validates at once.
            if (delay > 0)
            {
                m_validationDelay.DelayedExecute(delay, () =>
                {
                    CheckValue();
                });
            }
            else
            {
                m_validationDelay.RemoveDelayedExecute();
                CheckValue();
            }
        }

        /// <summary>
        /// Checks the edited value is valid
        /// </summary>
        private void CheckValue()
        {
            // Empty text and JavaScript mode skip all checks and count as valid.
            var type = CheckType;
            if (!string.IsNullOrEmpty(Value) && !JavaScriptMode)
            {
                if (type == null)
                {
                    // Without CheckType, the text is deserialized into an ExpandoObject, so any
                    // JSON Newtonsoft can map to a dynamic object passes.
                    type = typeof(ExpandoObject);
                }
                try
                {
                    object obj = null;
                    // With DisableObjectValidation set, nothing is parsed here, so handlers get a
                    // null Object and decide on the raw text alone.
                    if (!DisableObjectValidation)
                    {
                        obj = JsonConvert.DeserializeObject(Value, type);
                    }
                    var args = new JsonEditValidationArgs(Value, obj);
                    // With no handlers attached, args keeps its default IsValid of true and the
                    // text is accepted.
                    Validate?.Invoke(this, args);
                    if (!args.IsValid)
                    {
                        // If a handler rejects the text but leaves the message empty, the default
                        // "Invalid JSON" text is passed through tr._ instead.
                        ErrorMessage = string.IsNullOrEmpty(args.ErrorMessage) ? tr._("Invalid JSON") : args.ErrorMessage;
                        IsValid = false;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    IsValid = false;
                    return;
                }
                ErrorMessage = string.Empty;
                IsValid = true;
            }
            else
            {
                IsValid = true;
            }
        }

        /// <summary>
        /// Creates a js script with tab size 2 and javascript syntax
        /// </summary>
        private void InitRichEdit()
        {
            // The service is kept in a field so JavaScriptMode changes and CurrentTokens lookups
            // can reach the same instance that the control uses for highlighting.
            m_highlightService = new JsonHighlightService(richEdit);
            richEdit.ReplaceService<DevExpress.XtraRichEdit.Services.ISyntaxHighlightService>(m_highlightService);
            // BeginUpdate and EndUpdate batch the view and ruler changes into one layout pass.
            richEdit.BeginUpdate();
            richEdit.ActiveViewType = DevExpress.XtraRichEdit.RichEditViewType.Draft;
            richEdit.Options.HorizontalRuler.Visibility = DevExpress.XtraRichEdit.RichEditRulerVisibility.Hidden;
            richEdit.Options.VerticalRuler.Visibility = DevExpress.XtraRichEdit.RichEditRulerVisibility.Hidden;
            richEdit.EndUpdate();


            // Runs for each new document: it applies the control's font to the document defaults
            // and then measures one "X" at the current DPI. Layout therefore treats every
            // character as being that wide.
            richEdit.InitializeDocument += (s, a) =>
            {
                richEdit.Document.DefaultCharacterProperties.FontSize = (float)richEdit.FontSize;
                richEdit.Document.DefaultCharacterProperties.FontName = richEdit.FontFamily.Source;

                //recalculate character width on initialization
                var text = new FormattedText("X", System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight, new Typeface(richEdit.FontFamily, richEdit.FontStyle, richEdit.FontWeight, richEdit.FontStretch), richEdit.FontSize, Brushes.Black,VisualTreeHelper.GetDpi(this).PixelsPerDip);
                m_charWidth = text.Width;

                // With zero side margins, the page width set in RecalculateLayout equals the text
                // area width.
                richEdit.Document.Sections[0].Margins.Left = 0;
                richEdit.Document.Sections[0].Margins.Right = 0;

                //twice the size of a standard char
                richEdit.Document.DefaultTabWidth = (int)Math.Round(DevExpress.Office.Utils.Units.PointsToDocumentsF((float)m_charWidth * 2));

                // m_charWidth is now known, so the page width can be computed for the first time.
                RecalculateLayout();
            };

            // The keyboard service is wrapped, not replaced, so keys that the wrapper does not
            // handle still reach the original handler through base calls.
            richEdit.Loaded += (s, a) =>
            {
                var service = richEdit.GetService<DevExpress.Services.IKeyboardHandlerService>();
                if (service != null)
                {
                    var wrapper = new JsonEditControl.CustomKeyboardHandlerServiceWrapper(service, richEdit);
                    richEdit.ReplaceService<DevExpress.Services.IKeyboardHandlerService>(wrapper);
                }
                RecalculateLayout();
            };
            richEdit.Document.ContentChanged += (s, a) =>
            {
                // Width is recalculated 250 ms after content changes, keyed on this control.
                this.DelayedExecute(250, RecalculateLayout);
            };

            //trigger update of horizontal scroll bar
            richEdit.LayoutUpdated += (s, a) =>
            {
                if (m_lastHScroll.HasValue)
                {
                    var curHScroll = richEdit.HorizontalScrollBar?.Value ?? 0;
                    new DevExpress.XtraRichEdit.Commands.ScrollHorizontallyByPhysicalOffsetCommand(richEdit)
                    {
                        PhysicalOffset = Convert.ToInt32(m_lastHScroll.Value-curHScroll)
                    }.Execute();
                    m_lastHScroll = null;
                }
            };
            richEdit.ActiveViewChanged += (s, a) =>
            {
                //add small margins to content
                if (richEdit.Views.DraftView != null)
                {
                    // Adds 3 units of padding so text does not touch the edge of the draft view.
                    richEdit.Views.DraftView.Padding = new DevExpress.Portable.PortablePadding(3);
                }
            };


        }

        /// <summary>
        /// Calculates the maximum required width in the edit view
        /// </summary>
        private void RecalculateLayout()
        {
            // Scans the text and counts characters between '\n' characters; each line's length is
            // compared with the maximum when its '\n' is reached.
            var content = richEdit.Document.GetText(richEdit.Document.Range);
            // 60 characters is the minimum width. Lines of 40 and 75 characters give 75, and
            // adding 10 makes 85 characters of page width.
            var maxWidth = 60;
            var current = 0;
            foreach (var character in content)
            {
                if (character == '\n')
                {
                    if (current > maxWidth)
                    {
                        maxWidth = current;
                    }
                    current = 0;
                }
                else
                {
                    current++;
                }
            }
            maxWidth += 10;
            // The page is resized only when the character count changed and a character width is
            // known.
            if (m_lastWidth != maxWidth && m_charWidth != 0)
            {

                // The scroll offset is captured before the resize because the resize can move it;
                // only a positive offset is saved for restoring.
                var hscroll = richEdit.HorizontalScrollBar?.Value ?? 0;
                m_lastHScroll = null;

                richEdit.BeginUpdate();
                // Page width is the character count times the measured character width, converted
                // by PointsToDocumentsF.
                richEdit.Document.Sections[0].Page.Width = DevExpress.Office.Utils.Units.PointsToDocumentsF((float)m_charWidth * maxWidth);
                richEdit.EndUpdate();

                if (hscroll > 0)
                {
                    m_lastHScroll = hscroll;
                }
            }
            m_lastWidth = maxWidth;
        }

        /// <summary>
        /// Sets updates the current token in the editor
        /// </summary>
        private void richEdit_SelectionChanged(object sender, EventArgs e)
        {
            // CurrentToken becomes the first highlighted token whose range holds the caret, or
            // null if none does or there is no highlight service.
            var pos = richEdit.Document.CaretPosition;
            CurrentToken = m_highlightService?.CurrentTokens.FirstOrDefault(a => a.Range.Contains(pos));
        }
        #endregion

        internal IEnumerable<ERPTreeItem> TreeItems
        {
            get => (IEnumerable<ERPTreeItem>)GetValue(TreeItemsProperty);
            set => SetValue(TreeItemsProperty, value);
        }

        public static readonly DependencyProperty TreeItemsProperty =
            DependencyProperty.Register("TreeItems", typeof(IEnumerable<ERPTreeItem>), typeof(JsonEditControl), new PropertyMetadata(null));

        private int GetLineOffsetCaret()
        {
            // Counts the spaces at the start of the caret's line, looking only at text before the
            // caret. For `    "a": |` it returns 4.
            var curPara = richEdit.Document.Paragraphs.Get(richEdit.Document.CaretPosition);
            var text = richEdit.Document.GetText(richEdit.Document.CreateRange(curPara.Range.Start,
                    richEdit.Document.CaretPosition.ToInt() - curPara.Range.Start.ToInt()));
            int count = 0;
            while (count < text.Length && text[count] == ' ')
            {
                count++;
            }
            return count;
        }
        private int GetLineOffsetSelection()
        {
            // Returns the leading spaces of the whole paragraph that holds the selection start, or
            // 0 when nothing is selected.
            if (richEdit.Document.Selection.Length > 0)
            {
                var curPara = richEdit.Document.Paragraphs.Get(richEdit.Document.Selection.Start);
                var text = richEdit.Document.GetText(curPara.Range);
                int count = 0;
                while (count < text.Length && text[count] == ' ')
                {
                    count++;
                }
                return count;
            }
            return 0;
        }
        /// <summary>
        /// Prefixes offset spaces to each line after the first, or to every line when onFirstLine
        /// is set. With offset 2, "a\nb" becomes "a\n  b", or "  a\n  b" with onFirstLine. Text
        /// without '\n' is returned unchanged.
        /// </summary>
        private string AddOffset(string text, int offset, bool onFirstLine = false)
        {
            if (offset > 0 && !string.IsNullOrEmpty(text) && text.Contains('\n'))
            {
                var lines = text.Split('\n');
                var add = new string(' ', offset);
                for (int i = onFirstLine ? 0 : 1; i < lines.Length; i++)
                {
                    lines[i] = add + lines[i];
                }
                text = string.Join("\n", lines);
            }
            return text;
        }

        /// <summary>
        /// Inserts the double-clicked item's InternalName at the caret or in place of the
        /// selection, indented to match the current line.
        /// </summary>
        internal void ScriptSelectionControl_OnDoubleClick(object sender, ERPTreeItem e)
        {
            if (e != null)
            {
                try
                {
                    var value = e.InternalName;
                    var document = richEdit.Document;
                    if (!string.IsNullOrEmpty(value))
                    {
                        // CRLF becomes LF so AddOffset's split on '\n' and the index arithmetic
                        // below see one character per line break.
                        value = value.Replace("\r\n", "\n");
                        if (document.Selection.Length > 0)
                        {
                            document.BeginUpdate();
                            try
                            {
                                var sel = document.Selection;
                                var curPara = richEdit.Document.Paragraphs.Get(richEdit.Document.Selection.Start);
                                var endPara = richEdit.Document.Paragraphs.Get(richEdit.Document.Selection.End);
                                if (value.Contains('\n'))
                                {
                                    var offset = GetLineOffsetSelection();
                                    // The first line is indented too only when the selection
                                    // starts at the paragraph start, because the existing
                                    // indentation is then replaced.
                                    value = AddOffset(value, offset, curPara.Range.Start == sel.Start);
                                }
                                // If the end paragraph starts at or before the selection end, the
                                // selection takes in the previous paragraph mark. A '\n' is added
                                // so the following line stays separate.
                                if (endPara.Range.Start >= richEdit.Document.Selection.End)
                                {
                                    //selection extends to end of last paragraph, add trailing \n
                                    value += '\n';
                                }
                                document.Replace(sel, value);
                            }
                            finally
                            {
                                document.EndUpdate();
                            }
                        }
                        else
                        {
                            var old = document.CaretPosition;
                            if (value.Contains('\n'))
                            {
                                var offset = GetLineOffsetCaret();
                                // Only the following lines are indented, since the first line
                                // continues at the caret.
                                value = AddOffset(value, offset, false);
                            }

                            var change = old.BeginUpdateDocument();
                            try
                            {
                                // position is the document offset where the inserted text starts;
                                // string indices below are added to it.
                                var position = change.InsertText(old, value).Start.ToInt();
                                if (value.Contains("\"$"))
                                {
                                    //set cursor inside text selections
                                    var open = value.LastIndexOf(']');
                                    // Puts the caret at the last line break before the final ']'.
                                    // For "[\n  \"$x\"\n]", ']' is at 9 and the '\n' before it at
                                    // 8, so the caret ends up after "$x".
                                    open = value.Substring(0, open).LastIndexOf('\n');
                                    document.CaretPosition = document.CreatePosition(position + open);
                                }
                                else
                                {
                                    //in array set the cursor to the first value
                                    var first = value.IndexOf(',');
                                    var last = value.LastIndexOf(',');
                                    // With exactly one comma, the caret goes just before it; "[1,
                                    // 2]" puts it after "1".
                                    if (first == last && first >= 0)
                                    {
                                        document.CaretPosition = document.CreatePosition(position + first);
                                    }
                                }
                            }
                            finally
                            {
                                old.EndUpdateDocument(change);
                            }
                        }
                        // Focus returns to the editor so typing continues at the new caret.
                        richEdit.Focus();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while inserting is logged and not rethrown, so a bad snippet
                    // leaves the editor usable.
                    Logging.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Wraps the DevExpress keyboard service. Each override either handles the key itself or
        /// passes it to the wrapped service through base.
        /// </summary>
        public class CustomKeyboardHandlerServiceWrapper : DevExpress.Services.KeyboardHandlerServiceWrapper {
            private DevExpress.Xpf.RichEdit.RichEditControl control;
            public CustomKeyboardHandlerServiceWrapper(DevExpress.Services.IKeyboardHandlerService service,DevExpress.Xpf.RichEdit.RichEditControl control) : base(service) {
                this.control = control;
            }
            public override void OnKeyPress(PortableKeyPressEventArgs e) {
                // Before a closing bracket is inserted, a line holding only spaces up to the caret
                // loses up to 2 of them. Six spaces become four, and base then types the bracket
                // one level out.
                if (e.KeyChar == '}' || e.KeyChar==']') {
                    var paragraph = control.Document.Paragraphs.Get(control.Document.CaretPosition);
                    var text = control.Document.GetText(control.Document.CreateRange(paragraph.Range.Start, control.Document.CaretPosition.ToInt()- paragraph.Range.Start.ToInt()));
                    var spaceCount = 0;
                    while (spaceCount < text.Length && text[spaceCount] == ' ') {
                        spaceCount++;
                    }
                    if (spaceCount == text.Length && spaceCount > 0) {
                        control.Document.Replace(control.Document.CreateRange(paragraph.Range.Start, Math.Min(spaceCount,2)), string.Empty);
                    }
                }
                base.OnKeyPress(e);
            }

            public override void OnKeyDown(PortableKeyEventArgs e) {
                if (e.KeyCode == DevExpress.Portable.Input.PortableKeys.Tab) {
                    if (e.Modifiers == DevExpress.Portable.Input.PortableKeys.None) {
                        var sel = control.Document.Selection;
                        if (sel == null) {
                            // With no selection object, a tab character is inserted at the caret.
                            control.Document.InsertText(control.Document.CaretPosition, "\t");
                            return;
                        }
                        var paragraphs = control.Document.Paragraphs.Get(sel).ToArray();
                        if (paragraphs.Length == 1) {
                            // A selection within one paragraph, which may be empty, is replaced by
                            // a single tab.
                            control.Document.Replace(sel, "\t");
                            return;
                        }
                        // Across several paragraphs, a tab goes at the start of each one inside a
                        // single paragraph update, and the key is marked handled.
                        var token = control.Document.BeginUpdateParagraphs(sel);
                        foreach (var p in paragraphs) {
                            control.Document.InsertText(p.Range.Start, "\t");
                        }
                        control.Document.EndUpdateParagraphs(token);
                        e.Handled = true;
                        return;
                    } else if (e.Modifiers == DevExpress.Portable.Input.PortableKeys.Shift) {
                        var sel = control.Document.Selection;
                        if (sel != null) {
                            var token = control.Document.BeginUpdateParagraphs(sel);
                            var paragraphs = control.Document.Paragraphs.Get(sel).ToArray();
                            foreach (var p in paragraphs) {
                                // Shift+Tab looks at up to the first two characters of each
                                // paragraph and removes the leading spaces among them. "   x"
                                // becomes " x", while a leading tab is left in place.
                                var range = control.Document.CreateRange(p.Range.Start, Math.Min(2, p.Range.Length));
                                if(range.Length>0) {
                                    var text = control.Document.GetText(range);
                                    int count = 0;
                                    while (count < text.Length && text[count] == ' ') {
                                        count++;
                                    }
                                    control.Document.Replace(control.Document.CreateRange(p.Range.Start, count), string.Empty);
                                }
                            }
                            control.Document.EndUpdateParagraphs(token);
                        }
                        e.Handled = true;
                        return;
                    }
                    // Tab with other modifiers returns without calling base, so it gets no default
                    // handling.
                    return;
                } else if (e.KeyCode == DevExpress.Portable.Input.PortableKeys.Enter) {
                    var paragraph = control.Document.Paragraphs.Get(control.Document.CaretPosition);
                    var text = control.Document.GetText(control.Document.CreateRange(paragraph.Range.Start,control.Document.CaretPosition.ToInt()-paragraph.Range.Start.ToInt()));
                    var spaceCount = 0;
                    while (spaceCount < text.Length && text[spaceCount] == ' ') {
                        spaceCount++;
                    }
                    // Indentation carries over from the text before the caret, plus 2 more when
                    // that text opens more braces or brackets than it closes. `  "a": {` gives 4.
                    if (text.Count(a=>a=='{')>text.Count(a=>a=='}')||text.Count(a=>a=='[')>text.Count(a=>a==']')) {
                        spaceCount += 2;
                    }
                    // Enter is fully handled here: a new paragraph is inserted and padded with
                    // spaces, and base is skipped so the default Enter behaviour does not also
                    // run.
                    var newParagraph = control.Document.Paragraphs.Insert(control.Document.CaretPosition);
                    control.Document.InsertText(newParagraph.Range.Start, string.Empty.PadRight(spaceCount));
                    e.Handled = true;
                    return;
                }
                // All other keys go to the wrapped service unchanged.
                base.OnKeyDown(e);
            }
        }
    }
    #region event args
    /// <summary>
    /// Validate handlers receive this object; they reject the text by setting IsValid to false and
    /// may give an ErrorMessage.
    /// </summary>
    public class JsonEditValidationArgs : EventArgs
    {
        #region fields
        private readonly string text;
        private readonly object obj;
        private bool isValid;
        private string errorMessage;
        #endregion

        #region construction

        /// <summary>
        /// Starts as valid with an empty message, so handlers that do nothing accept the text.
        /// </summary>
        public JsonEditValidationArgs(string text, object obj)
        {
            this.text = text;
            this.obj = obj;
            IsValid = true;
            ErrorMessage = string.Empty;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets the text in the edit view
        /// </summary>
        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Gets the deserialized object (if CheckType was set)
        /// </summary>
        public object Object
        {
            // Holds an ExpandoObject when CheckType is null; it is null only when
            // DisableObjectValidation skipped deserialization.
            get { return obj; }
        }

        /// <summary>
        /// Gets or sets if the content of the edit view is valid
        /// </summary>
        public bool IsValid
        {
            get { return isValid; }
            set { isValid = value; }
        }

        /// <summary>
        /// Gets or sets the error message
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }
        #endregion
    }
    #endregion //event args
}
