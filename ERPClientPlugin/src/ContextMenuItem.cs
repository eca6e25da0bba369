/*
 * Holds a single context menu entry: the command it runs, its label and icon name, and flags for
 * highlighting or for drawing it as a separator. The properties only store and return their fields
 * and raise no change notification, so a binding sees a new value only when it reads the property
 * again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelnoTec.ERP.Connection;
using MelnoTec.Common;
using MelnoTec.ERP.Util;
using DevExpress.Xpf.Grid;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Xpf.Editors;
using System.Xml.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ContextMenuItem : IContextMenuItem
    {
        /// <summary>
        /// May be null, for example on a separator entry, which has nothing to run.
        /// </summary>
        private ICommand m_command;
        private bool m_highlight;
        private bool m_isSeparator;
        private string m_name;
        private string m_icon;

        public ContextMenuItem()
        {
        }

        public ICommand Command { get { return m_command; } set { m_command = value; } }
        public bool Highlight { get { return m_highlight; } set { m_highlight = value; } }
        public bool IsSeparator { get { return m_isSeparator; } set { m_isSeparator = value; } }
        public string Name { get { return m_name; } set { m_name = value; } }
        public string IconName { get { return m_icon; } set { m_icon = value; } }
    }
}
