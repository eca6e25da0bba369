/*
 * Represents a toolbar separator: an action that is never enabled and does nothing. It returns
 * empty text or null for its display values.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class SeparatorAction : IToolbarAction
    {

        /// <summary>
        /// Type keeps the default value of ToolbarEntryType.
        /// </summary>
        public SeparatorAction() { }
        public SeparatorAction(ToolbarEntryType type)
        {
            Type = type;
        }

        public ImageSource ToolbarIcon { get { return null; } }

        public ImageSource Icon { get { return null; } }

        public string IconName { get { return null; } }

        public bool IsDefault { get { return false; } }

        public bool IsEnabled { get { return false; } }

        public string Name { get { return ""; } }

        public ToolbarEntryType Type { get; private set; }

        public void PerformAction()
        {
            //Nothing to do here
        }

        /// <summary>
        /// IsSeparator being true is what marks this entry. HasAction, SupportsCheck and IsChecked
        /// are all false.
        /// </summary>
        public bool IsSeparator { get { return true; } }

        /// <summary>
        /// Returns null rather than an empty sequence.
        /// </summary>
        public IEnumerable<IAction> ChildActions { get { return null; } }

        public bool HasAction { get { return false; } }
        public bool SupportsCheck { get { return false; } }
        public bool IsChecked { get { return false; } }

        public string ToolTip { get { return ""; } }
    }
}
