/*
 * Context menu entry that copies text from the grid's selected items to the clipboard. For each
 * selected item of type T, the supplied function turns the item and the command parameter, taken
 * as a property name, into a string. The strings are joined with CRLF on a background task while a
 * wait window is shown, and the result is then put on the clipboard.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class CopyContextMenuAction<T> : ContextMenuAction
    {
        private string m_name;
        private string m_iconName;
        private bool m_withField;
        private ERPGridModelBase m_model;
        private Func<T, string, string> m_func;
        private readonly ICommand<object> m_command;

        public CopyContextMenuAction(string name, string iconName, Func<T, string, string> func, ERPGridModelBase model, bool withField)
        {
            m_func = func;
            m_withField = withField;
            m_name = name;
            m_model = model;
            m_iconName = iconName;

            m_command = new DelegateCommand<object>(ExecuteCopy, CanExecuteCopy);
        }

        private bool CanExecuteCopy(object parameter)
        {
            // With withField set, the command needs a non-empty property name as its parameter. In
            // every case, at least one item must be selected.
            if (m_withField && string.IsNullOrEmpty(parameter as string))
            {
                return false;
            }

            return m_model.SelectedItems != null && m_model.SelectedItems.Count > 0;
        }

        private void ExecuteCopy(object parameter)
        {
            CopyToClipboard(parameter as string);
        }

        private void CopyToClipboard(string propName)
        {
            try
            {
                string text = string.Empty;
                // OfType skips selected items that are not T. Two matching items giving "a" and
                // "b" produce the text "a\r\nb".
                var task = Task.Run(() =>
                {
                    List<string> list = new List<string>();
                    foreach (T item in m_model.SelectedItems.OfType<T>())
                    {
                        list.Add(m_func(item, propName));
                    }
                    text = string.Join("\r\n", list);
                });
                WaitWindow.Show(tr._("copy values"), task, m_model.HelperService);
                // The clipboard is set on the calling thread after the wait window returns.
                // Exceptions raised in this method are logged rather than passed on.
                Clipboard.SetText(text);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        public override string Name => m_name;
        public override ICommand<object> Command => m_command;
        public override string IconName => m_iconName;
        public override bool NeedsEntry => true;
    }
}
