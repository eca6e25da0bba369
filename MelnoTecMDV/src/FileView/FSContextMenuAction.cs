/*
 * Describes one menu or toolbar action and builds DevExpress bar items from it. The rules for
 * enabled, visible, highlight, tooltip and check state are delegates that take a ViewActions
 * value, so they can be evaluated again for each state of the view. The fluent extensions fill in
 * those delegates and the command, each returning the same instance so a whole action can be set
 * up in one chained expression. The Command* variants wrap a typed callback into the common Cmd
 * signature, which takes a sender and a FileSystemViewHelper, and first resolve the current
 * selection from the sender. The Build* methods then turn the finished description into bar items
 * whose clicks call Cmd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TorroNix.SystemItems;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Xpf.Bars;

namespace TorroNix.FileView
{
    /// <summary>
    /// Holds configuration only. Every delegate and the Cmd field stay null until a matching
    /// FSContextMenuActionExt method or a direct assignment sets them.
    /// </summary>
    internal class FSContextMenuAction
    {
        /// <summary>
        /// Both arguments are optional, so an action can be created bare and given its name and
        /// icon later through the properties.
        /// </summary>
        public FSContextMenuAction(string name = null, string iconName = null)
        {
            Name = name;
            IconName = iconName;
        }

        /// <summary>
        /// Gets or sets the func checking if this Action should be enabled.
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <value>
        /// The enabled.
        /// </value>
        public Func<ViewActions, bool> IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the func checking if this Action should be visible.
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <value>
        /// The visible.
        /// </value>
        public Func<ViewActions, bool> IsVisible { get; set; }

        /// <summary>
        /// Gets or sets the func checking if this Action should be highlighted.
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <value>
        /// The do highlight.
        /// </value>
        public Func<ViewActions, bool> DoHighlight { get; set; }

        /// <summary>
        /// Gets or sets the name of the Action.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the Icon of the Action.
        /// </summary>
        /// <value>
        /// The name of the icon.
        /// </value>
        public string IconName { get; set; }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        /// <value>
        /// The image source.
        /// </value>
        public ImageSource Image { get; set; }

        /// <summary>
        /// Gets or sets the key gesture.
        /// </summary>
        /// <value>
        /// The key gesture.
        /// </value>
        public string KeyGesture { get; set; }

        /// <summary>
        /// Gets or sets the func for the tooltip text.
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <value>
        /// The do tool tip.
        /// </value>
        public Func<ViewActions, string> DoToolTip { get; set; }

        /// <summary>
        /// Gets or sets the func for the disabled tooltip text.
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <value>
        /// The do disabled tool tip.
        /// </value>
        public Func<ViewActions, string> DoDisabledToolTip { get; set; }

        /// <summary>
        /// Gets or sets the func for the Check state.
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <value>
        /// The Check state.
        /// </value>
        public Func<ViewActions, bool?> DoCheckState { get; set; }

        /// <summary>
        /// The command.
        /// </summary>
        public Action<object, FileSystemViewHelper> Cmd;
    }

    /// <summary>
    /// Each method changes the instance it is given and returns it for chaining. Each one assigns
    /// rather than combines, so the last call for a member wins: VisibleAnd(...) followed by
    /// Visible(f) leaves only f in place. The Command* overloads all write to the same Cmd field as
    /// well.
    /// </summary>
    internal static class FSContextMenuActionExt
    {
        public static FSContextMenuAction Key(this FSContextMenuAction rv, string keyGesture)
        {
            rv.KeyGesture = keyGesture;
            return rv;
        }

        /// <summary>
        /// Visible only when DefaultActions holds every key. With keys "a" and "b" and
        /// DefaultActions holding only "a", the result is false. With no keys at all, All over an
        /// empty array is true, so the action is always visible.
        /// </summary>
        public static FSContextMenuAction VisibleAnd(this FSContextMenuAction rv, params string[] keys)
        {
            rv.IsVisible = a => keys.All(c => a.DefaultActions.Contains(c));
            return rv;
        }

        /// <summary>
        /// Visible when DefaultActions holds at least one key. With no keys, Any over an empty
        /// array is false, so the action is never visible.
        /// </summary>
        public static FSContextMenuAction VisibleOr(this FSContextMenuAction rv, params string[] keys)
        {
            rv.IsVisible = a => keys.Any(c => a.DefaultActions.Contains(c));
            return rv;
        }

        public static FSContextMenuAction Visible(this FSContextMenuAction rv, Func<ViewActions, bool> func)
        {
            rv.IsVisible = func;
            return rv;
        }

        /// <summary>
        /// Same all-keys test as VisibleAnd, but it sets IsEnabled. For example,
        /// EnabledAnd("a","b") against DefaultActions {"a"} gives false.
        /// </summary>
        public static FSContextMenuAction EnabledAnd(this FSContextMenuAction rv, params string[] keys)
        {
            rv.IsEnabled = a => keys.All(c => a.DefaultActions.Contains(c));
            return rv;
        }

        /// <summary>
        /// Same any-key test as VisibleOr, but it sets IsEnabled. EnabledOr("a","b") against
        /// DefaultActions {"a"} gives true.
        /// </summary>
        public static FSContextMenuAction EnabledOr(this FSContextMenuAction rv, params string[] keys)
        {
            rv.IsEnabled = a => keys.Any(c => a.DefaultActions.Contains(c));
            return rv;
        }

        public static FSContextMenuAction Enabled(this FSContextMenuAction rv, Func<ViewActions, bool> func)
        {
            rv.IsEnabled = func;
            return rv;
        }

        /// <summary>
        /// Highlight is on only when DefaultActions contains every key. An empty key list
        /// highlights always.
        /// </summary>
        public static FSContextMenuAction HighlightAnd(this FSContextMenuAction rv, params string[] keys)
        {
            rv.DoHighlight = a => keys.All(c => a.DefaultActions.Contains(c));
            return rv;
        }

        /// <summary>
        /// Highlight is on when any key is present. An empty key list never highlights.
        /// </summary>
        public static FSContextMenuAction HighlightOr(this FSContextMenuAction rv, params string[] keys)
        {
            rv.DoHighlight = a => keys.Any(c => a.DefaultActions.Contains(c));
            return rv;
        }

        public static FSContextMenuAction Highlight(this FSContextMenuAction rv, Func<ViewActions, bool> func)
        {
            rv.DoHighlight = func;
            return rv;
        }

        /// <summary>
        /// The fixed text is captured in the closure, and the ViewActions argument is ignored.
        /// </summary>
        public static FSContextMenuAction ToolTip(this FSContextMenuAction rv, string text)
        {
            rv.DoToolTip = a => text;
            return rv;
        }

        public static FSContextMenuAction ToolTip(this FSContextMenuAction rv, Func<ViewActions, string> ac)
        {
            rv.DoToolTip = ac;
            return rv;
        }

        public static FSContextMenuAction CheckState(this FSContextMenuAction rv, Func<ViewActions, bool?> ac)
        {
            rv.DoCheckState = ac;
            return rv;
        }

        /// <summary>
        /// Captures a constant text the same way as ToolTip(string). No overload takes a function
        /// for the disabled tooltip.
        /// </summary>
        public static FSContextMenuAction DisabledToolTip(this FSContextMenuAction rv, string text)
        {
            rv.DoDisabledToolTip = a => text;
            return rv;
        }

        /// <summary>
        /// Stores the callback unwrapped: it receives the raw sender and helper, with no selection
        /// lookup first.
        /// </summary>
        public static FSContextMenuAction Command(this FSContextMenuAction rv, Action<object, FileSystemViewHelper> command)
        {
            rv.Cmd = command;
            return rv;
        }

        /// <summary>
        /// Resolves a single item from the sender through FileSystemActions.GetSelectedItem,
        /// passing true as the last flag where CommandItem passes false. If the lookup fails, the
        /// callback is not called.
        /// </summary>
        public static FSContextMenuAction CommandParent(this FSContextMenuAction rv, Action<IFileSystemView, BaseItem, IFSExtension> command)
        {
            rv.Cmd = (a, b) =>
            {
                if (!FileSystemActions.GetSelectedItem(b.FileSystemView, a, out var pi, true))
                    return;

                command(b.FileSystemView, pi, b.FSExtension);
            };
            return rv;
        }

        public static FSContextMenuAction CommandParent(this FSContextMenuAction rv, Action<IFileSystemView, BaseItem> command)
        {
            rv.Cmd = (a, b) =>
            {
                if (!FileSystemActions.GetSelectedItem(b.FileSystemView, a, out var pi, true))
                    return;

                command(b.FileSystemView, pi);
            };
            return rv;
        }

        /// <summary>
        /// Resolves a list of selected items from the sender. The callback runs only if
        /// GetSelectedItems reports success.
        /// </summary>
        public static FSContextMenuAction CommandItems(this FSContextMenuAction rv, Action<IFileSystemView, List<BaseItem>> command)
        {
            rv.Cmd = (a, b) =>
            {
                if (!FileSystemActions.GetSelectedItems(b.FileSystemView, a, out var pi))
                    return;

                command(b.FileSystemView, pi);
            };
            return rv;
        }

        /// <summary>
        /// Unlike the other overloads, this one checks for a null helper first and silently does
        /// nothing in that case. It hands the callback the view's Window instead of the view.
        /// </summary>
        public static FSContextMenuAction CommandItems(this FSContextMenuAction rv, Action<IParentWindow, List<BaseItem>> command)
        {
            rv.Cmd = (a, r) =>
            {
                if (r == null || !FileSystemActions.GetSelectedItems(r.FileSystemView, a, out var pi))
                    return;

                command(r.FileSystemView.Window, pi);
            };
            return rv;
        }

        public static FSContextMenuAction CommandItems(this FSContextMenuAction rv, Action<IFileSystemView, List<BaseItem>, IFSExtension> command)
        {
            rv.Cmd = (a, b) =>
            {
                if (!FileSystemActions.GetSelectedItems(b.FileSystemView, a, out var pi))
                    return;

                command(b.FileSystemView, pi, b.FSExtension);
            };
            return rv;
        }

        /// <summary>
        /// Same selection lookup as the list overloads above. The callback receives the view's
        /// Window together with the helper's FSExtension.
        /// </summary>
        public static FSContextMenuAction CommandItems(this FSContextMenuAction rv, Action<IParentWindow, List<BaseItem>, IFSExtension> command)
        {
            rv.Cmd = (a, b) =>
            {
                if (!FileSystemActions.GetSelectedItems(b.FileSystemView, a, out var pi))
                    return;

                command(b.FileSystemView.Window, pi, b.FSExtension);
            };
            return rv;
        }

        /// <summary>
        /// Asks the view itself for the selection, which yields a parent item and its child items.
        /// The callback is skipped when the lookup fails or when the child list is null or empty,
        /// so it never sees an empty list.
        /// </summary>
        public static FSContextMenuAction CommandChildItems(this FSContextMenuAction rv, Action<IFileSystemView, BaseItem, List<BaseItem>> command)
        {
            rv.Cmd = (a, b) =>
            {
                if (!b.FileSystemView.GetSelectedItem(a, true, out var pi, out var cis))
                    return;

                if (cis == null || cis.Count == 0)
                    return;

                command(b.FileSystemView, pi, cis);
            };
            return rv;
        }

        /// <summary>
        /// Same parent and children lookup and empty-list guard as above, but the callback receives
        /// the view's Window.
        /// </summary>
        public static FSContextMenuAction CommandChildItems(this FSContextMenuAction rv, Action<IParentWindow, BaseItem, List<BaseItem>> command)
        {
            rv.Cmd = (a, b) =>
            {
                if (!b.FileSystemView.GetSelectedItem(a, true, out var pi, out var cis))
                    return;

                if (cis == null || cis.Count == 0)
                    return;

                command(b.FileSystemView.Window, pi, cis);
            };
            return rv;
        }

        /// <summary>
        /// Same guard as the other child overloads, and the helper's FSExtension is passed along as
        /// well.
        /// </summary>
        public static FSContextMenuAction CommandChildItems(this FSContextMenuAction rv, Action<IFileSystemView, BaseItem, List<BaseItem>, IFSExtension> command)
        {
            rv.Cmd = (a, b) =>
            {
                if (!b.FileSystemView.GetSelectedItem(a, true, out var pi, out var cis))
                    return;

                if (cis == null || cis.Count == 0)
                    return;

                command(b.FileSystemView, pi, cis, b.FSExtension);
            };
            return rv;
        }

        /// <summary>
        /// Combines the Window target with the FSExtension argument, using the same parent and
        /// children guard.
        /// </summary>
        public static FSContextMenuAction CommandChildItems(this FSContextMenuAction rv, Action<IParentWindow, BaseItem, List<BaseItem>, IFSExtension> command)
        {
            rv.Cmd = (a, b) =>
            {
                if (!b.FileSystemView.GetSelectedItem(a, true, out var pi, out var cis))
                    return;

                if (cis == null || cis.Count == 0)
                    return;

                command(b.FileSystemView.Window, pi, cis, b.FSExtension);
            };
            return rv;
        }

        /// <summary>
        /// Resolves one item with false as the last flag. Only this CommandItem overload checks for
        /// a null helper before using it.
        /// </summary>
        public static FSContextMenuAction CommandItem(this FSContextMenuAction rv, Action<IFileSystemView, BaseItem> command)
        {
            var action = command;
            rv.Cmd = (a, b) =>
            {
                if (b == null || !FileSystemActions.GetSelectedItem(b.FileSystemView, a, out var item, false))
                    return;

                action(b.FileSystemView, item);
            };

            return rv;
        }

        /// <summary>
        /// Same single-item lookup as the overload above, but the callback receives the view's
        /// Window.
        /// </summary>
        public static FSContextMenuAction CommandItem(this FSContextMenuAction rv, Action<IParentWindow, BaseItem> command)
        {
            var action = command;
            rv.Cmd = (a, b) =>
            {
                if (!FileSystemActions.GetSelectedItem(b.FileSystemView, a, out var item, false))
                    return;

                action(b.FileSystemView.Window, item);
            };

            return rv;
        }

        /// <summary>
        /// Same single-item lookup, and the callback also receives the helper's FSExtension.
        /// </summary>
        public static FSContextMenuAction CommandItem(this FSContextMenuAction rv, Action<IFileSystemView, BaseItem, IFSExtension> command)
        {
            var action = command;
            rv.Cmd = (a, b) =>
            {
                if (!FileSystemActions.GetSelectedItem(b.FileSystemView, a, out var item, false))
                    return;

                action(b.FileSystemView, item, b.FSExtension);
            };

            return rv;
        }

        /// <summary>
        /// Both Tag and DataContext point to the descriptor. The glyph template is assigned only
        /// when there is an icon name or an image. Because the resource is read with "as", a
        /// missing or wrong-typed entry leaves GlyphTemplate null instead of throwing.
        /// </summary>
        public static BarButtonItem BuildButton(this FSContextMenuAction cma, Func<FileSystemViewHelper> getHelper)
        {
            var r = new BarButtonItem
            {
                Content = cma.Name,
                Tag = cma,
                DataContext = cma
            };

            if (cma.IconName != null || cma.Image != null)
                r.GlyphTemplate = FileViewMenuActions.Resources["BarItemGlyphTemplate"] as System.Windows.DataTemplate;

            // Subscribes only if Cmd is already set at build time, so a Cmd assigned after
            // building never gets a handler. Cmd itself, though, is read when the click happens.
            if(cma.Cmd != null)
                r.ItemClick += (a, b) =>
                {
                    // The link's parent is used as the sender when there is one, otherwise the
                    // item itself. getHelper is called on every click, so the command gets
                    // whatever helper is current at that moment.
                    cma.Cmd(b.Link?.Parent ?? a, getHelper());
                };

            // The gesture string, such as "Ctrl+C", is parsed once when the item is built. A
            // string that KeyGestureConverter cannot parse throws here, not when the key is
            // pressed.
            if(!string.IsNullOrEmpty(cma.KeyGesture))
            {
                var c = new KeyGestureConverter();

                r.KeyGesture = (KeyGesture)c.ConvertFromString(cma.KeyGesture);
            }

            return r;
        }

        /// <summary>
        /// Builds a BarCheckItem, returned through its BarButtonItem base type. Unlike BuildButton,
        /// it does not assign a glyph template. Click and key-gesture wiring are the same as in
        /// BuildButton.
        /// </summary>
        public static BarButtonItem BuildCheck(this FSContextMenuAction cma, Func<FileSystemViewHelper> getHelper)
        {
            var s = new BarCheckItem
            {
                Content = cma.Name,
                Tag = cma,
                DataContext = cma
            };

            if(cma.Cmd != null)
                s.ItemClick += (a, b) =>
                {
                    cma.Cmd(b.Link?.Parent ?? a, getHelper());
                };

            if (!string.IsNullOrEmpty(cma.KeyGesture))
            {
                var c = new KeyGestureConverter();

                s.KeyGesture = (KeyGesture)c.ConvertFromString(cma.KeyGesture);
            }

            return s;
        }

        /// <summary>
        /// The submenu gets only content, tag and data context, with no click handler and no key
        /// gesture.
        /// </summary>
        public static BarSubItem BuildMenu(this FSContextMenuAction cma)
        {
            return new BarSubItem
            {
                Content = cma.Name,
                Tag = cma,
                DataContext = cma
            };
        }
    }
}
