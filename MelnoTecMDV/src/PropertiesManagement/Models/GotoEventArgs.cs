/*
 * Carries the path to navigate to and whether the dialog should close afterwards; both are fixed
 * at construction.
 */
using TorroNix.SystemItems;

namespace TorroNix.PropertiesManagement.Models
{
    internal class GotoEventArgs : System.EventArgs
    {
        GotoPath m_GotoPath;
        bool m_CloseDialog;

        public GotoEventArgs(GotoPath path, bool closeDialog)
        {
            Data = path;
            CloseDialog = closeDialog;
        }

        public GotoPath Data { get { return m_GotoPath; } private set { m_GotoPath = value; } }
        public bool CloseDialog { get { return m_CloseDialog; } private set { m_CloseDialog = value; } }
    }
}
