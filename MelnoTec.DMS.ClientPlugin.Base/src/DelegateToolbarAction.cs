/*
 * Adds a toolbar entry type, a toolbar icon and a tooltip to the menu action. The constructor
 * passes all delegates unchanged to the menu action.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class DelegateToolbarAction : DelegateMenuAction, IToolbarAction 
    {
        public DelegateToolbarAction(string name, Action execute = null, Func<bool> canExecute = null, Func<bool> isChecked = null) : base(name, execute, canExecute, isChecked)
        {
        }
        public ToolbarEntryType Type { get; set; }
        public ImageSource ToolbarIcon { get; set; }
        public string ToolTip { get; set; }
    }
}
