/*
 * When it gains keyboard focus, this text box selects the file name's base, meaning the text
 * before the last dot, or selects all text when there is no dot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TorroNix.FileView.Views
{
    public class FilenameEditTextBox : TextBox
    {
        public FilenameEditTextBox()
        {
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            int dotIndex = Text.LastIndexOf('.');
            // For "report.final.pdf" the last dot is at index 12, so "report.final" is selected
            // and ".pdf" is not; for ".gitignore" the selection is empty.
            if (dotIndex >= 0)
            {
                this.CaretIndex = dotIndex;
                SelectionStart = 0;
                this.SelectionLength = dotIndex;
            }
            else
            {
                this.CaretIndex = Text.Length;
                this.SelectAll();
            }
        }
    }
}
