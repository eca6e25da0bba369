/*
 * Extends the delegate action with menu data: a default flag, an icon, an icon name and an
 * optional delegate that reports the check state.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class DelegateMenuAction : DelegateAction, IMenuAction
    {
        public DelegateMenuAction(string name, Action execute = null, Func<bool> canExecute = null, Func<bool> isChecked = null) : base(name, execute, canExecute)
        {
            IsCheckedFunc = isChecked;
        }

        public bool IsDefault { get; set; }
        public ImageSource Icon { get; set; }

        public string IconName { get; set; }
        public Func<bool> IsCheckedFunc { get; set; }

        public bool SupportsCheck { get { return IsCheckedFunc != null; } }

        /// <summary>
        /// Calls IsCheckedFunc directly, so read it only when SupportsCheck is true.
        /// </summary>
        public bool IsChecked { get { return IsCheckedFunc(); } }
    }
}
