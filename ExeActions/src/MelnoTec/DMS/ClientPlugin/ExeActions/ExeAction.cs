/*
 * Plain data object for one configured executable action: the program path and arguments to run,
 * its display name, and the flags that ConnectionAddon.GetActions reads to place it on the toolbar
 * and in the context menu.
 */
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ExeActions
{
    public class ExeAction
    {
        public ExeAction()
        {
        }

        private string _path;
        public string Path
        {
          get { return _path; }
          set { _path = value; }
        }

      private string _commandlineargs;
      public string CommandLineArguments
      {
          get { return _commandlineargs; }
          set { _commandlineargs = value; }
      }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private bool _isDefault;

        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; }
        }

        private bool _addToContextMenu;

        public bool AddToContextMenu
        {
            get { return _addToContextMenu; }
            set { _addToContextMenu = value; }
        }

        /// <summary>
        /// Null keeps the action off the toolbar; a value becomes the toolbar action's Type.
        /// </summary>
        private ToolbarEntryType? _entryType;

        public ToolbarEntryType? EntryType
        {
            get { return _entryType; }
            set { _entryType = value; }
        }


    }
}
