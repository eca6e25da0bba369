using ICSharpCode.AvalonEdit;
using Microsoft.Xaml.Behaviors;
using System;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    public sealed class AvalonEditBehaviour : Behavior<TextEditor>
    {
        // a flag to indicate whether we modify the text or the editor modify the binded property
        private bool _changingFromSource;

        // a dependency property to two-way bind the editor's content to a view-model
        public static readonly DependencyProperty EditorTextProperty =
            DependencyProperty.Register(
                "EditorText",
                typeof(string),
                typeof(AvalonEditBehaviour),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnEditorTextChanged)));

        // the callback whick is invoked when EditorText is changed from the view-model
        private static void OnEditorTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Only ever registered on AvalonEditBehaviour, so the cast gives this behaviour.
            var instance = dependencyObject as AvalonEditBehaviour;

            // modifying of Document.Text resets the caret, so we store the current position first
            if (instance.AssociatedObject != null && !instance._changingFromSource)
            {
                var editor = instance.AssociatedObject;
                if (editor.Document != null)
                {
                    int pos = editor.CaretOffset;
                    // A null value from the view-model becomes an empty document.
                    editor.Document.Text = e.NewValue?.ToString() ?? String.Empty;
                    // The caret is clamped to the new length, e.g. offset 50 in text cut to 20
                    // characters becomes 20.
                    editor.CaretOffset = Math.Min(pos, editor.Document.TextLength);
                }
            }
        }

        public string EditorText
        {
            get { return (string)GetValue(EditorTextProperty); }
            set { SetValue(EditorTextProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged += OnTextChanged; // subscribe to the editor's TextChanged
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject != null)
            {
                AssociatedObject.TextChanged -= OnTextChanged; // unsubscribe from the editor's TextChanged
            }
        }

        // modify the view-model
        private void OnTextChanged(object sender, EventArgs e)
        {
            if (sender is TextEditor editor && editor.Document != null)
            {
                // Set before the write and reset in finally, so an exception in a binding cannot
                // leave later view-model updates ignored.
                _changingFromSource = true;
                try
                {
                    EditorText = editor.Document.Text;
                }
                finally
                {
                    _changingFromSource = false;
                }
            }
        }
    }

}
