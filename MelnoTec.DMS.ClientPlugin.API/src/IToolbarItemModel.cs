/*
 * One toolbar entry: its order, name, icon, command, state flags and tooltip. MenuActions holds
 * nested entries of the same type, so entries can form a tree.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IToolbarItemModel
    {
        int OrderIndex { get; }

        string Name { get; }

        string IconName { get; }

        ICommand Command { get; }

        bool IsSeparator { get; }

        bool IsVisible { get; }

        bool IsEnabled { get; }

        bool AlignRight { get; }

        /// <summary>
        /// Menu Item that cannot be hidden by the user
        /// </summary>
        bool IsPermanent { get; }

        string ToolTip { get; }

        IEnumerable<IToolbarItemModel> MenuActions { get; }
    }
}
