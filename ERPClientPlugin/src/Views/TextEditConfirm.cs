using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Class TextEditConfirm
    /// </summary>
    /// <seealso cref="DevExpress.Xpf.Editors.TextEdit" />
    // ReSharper disable once InconsistentNaming
    internal class TextEditConfirm : TextEdit
    {
        /// <summary>
        /// The saved value
        /// </summary>
        private object savedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextEditConfirm"/> class.
        /// </summary>
        public TextEditConfirm()
        {
            IsKeyboardFocusWithinChanged += TextEditEx_IsKeyboardFocusWithinChanged;
        }

        /// <summary>
        /// Texts the edit ex is keyboard focus within changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void TextEditEx_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsKeyboardFocusWithin)
            {
                // The value present when focus enters becomes the restore point for Escape.
                savedValue = EditValue;
                // Selecting all is deferred because the focus-triggered mouse or key handling
                // would otherwise reset the selection.
                Dispatcher.BeginInvoke(new System.Action(() => ((TextEdit)sender).SelectAll()));
            }
        }

        /// <inheritdoc />
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape restores the value saved on focus entry and then drops focus; Return only
                // drops focus, keeping the edit.
                EditValue = savedValue;
                Keyboard.ClearFocus();
            }

            if (e.Key == Key.Return)
                Keyboard.ClearFocus();

            base.OnPreviewKeyDown(e);
        }
    }
}
