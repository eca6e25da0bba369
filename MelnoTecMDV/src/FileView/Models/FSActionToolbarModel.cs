/*
 * Drives the file view's toolbar. The constructor lays out a fixed sequence of button slots per
 * entry type, and UpdateActions fills them from the actions the FileSystemViewHelper allows for
 * the current view. Assigning FileSystemView creates that helper, subscribes to the view's
 * UpdateActions event and triggers a refresh, which runs on the view window's dispatcher after a
 * 100 ms delay. InitToolbarItems decides whether a slot is a plain button, a menu or a button with
 * a menu, and SyncSubItems updates the menu entries in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.WPF.Toolbar;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using TorroNix.SystemItems;

namespace TorroNix.FileView.Models
{
	internal class FSActionToolbarModel : DevExpress.Mvvm.ViewModelBase
	{
		private FileSystemViewHelper m_helper;

		/// <summary>
		/// Each toolbar button, paired with the entry type whose actions feed it; separators are
		/// not listed. With noMultiButtons a type has three entries here, one per display mode,
		/// otherwise one.
		/// </summary>
		private List<Tuple<ToolbarEntryType, FSToolbarAction>> m_actions;

		/// <summary>
		/// actionsOnly leaves out Upwards, Edit, Lock, Delete, DefaultAction, WebPresence and both
		/// separators; noMultiButtons makes every slot three alternative buttons.
		/// </summary>
		public FSActionToolbarModel(bool actionsOnly, bool noMultiButtons = false)
		{
			m_actions = new List<Tuple<ToolbarEntryType, FSToolbarAction>>();
			var tmpList = new List<FSToolbarAction>();
			{
				if (!actionsOnly)
				{
					MakeToolbarEntry(ToolbarEntryType.Upwards, noMultiButtons, tmpList);
					tmpList.Add(new FSToolbarAction() { IsSeparator = true });
				}

				MakeToolbarEntry(ToolbarEntryType.ViewType, noMultiButtons, tmpList);
				MakeToolbarEntry(ToolbarEntryType.New, noMultiButtons, tmpList);
				MakeToolbarEntry(ToolbarEntryType.Versions, noMultiButtons, tmpList);
				MakeToolbarEntry(ToolbarEntryType.Open, noMultiButtons, tmpList);
				MakeToolbarEntry(ToolbarEntryType.Send, noMultiButtons, tmpList);
				MakeToolbarEntry(ToolbarEntryType.Print, noMultiButtons, tmpList);

				if (!actionsOnly)
				{
					tmpList.Add(new FSToolbarAction() { IsSeparator = true });
					MakeToolbarEntry(ToolbarEntryType.Edit, noMultiButtons, tmpList);
					
					// MakeToolbarEntry returns the last button it made, so with noMultiButtons
					// only the Standard-mode Lock button gets the extra name.
					MakeToolbarEntry(ToolbarEntryType.Lock, noMultiButtons, tmpList).AlternativeNames.Add(tr._("Freigeben"));
					MakeToolbarEntry(ToolbarEntryType.Delete, noMultiButtons, tmpList);

					MakeToolbarEntry(ToolbarEntryType.DefaultAction, noMultiButtons, tmpList);

					// The WebPresence slot is created only if a featured web presence exists at
					// construction time.
					if (ToolbarActionHelper.FeaturedWebPresence != null)
					{
						MakeToolbarEntry(ToolbarEntryType.WebPresence, noMultiButtons, tmpList);
					}
				}

				MainActions = tmpList.ToArray();
			}

			// Runs with no FileSystemView yet, so every slot starts disabled with its default text
			// and icon.
			UpdateActions();
		}

		public IFileSystemView FileSystemView
		{
			get
			{
				return GetValue<IFileSystemView>("FileSystemView");
			}
			set
			{
				// Unsubscribing before and resubscribing after leaves exactly one handler
				// attached, even when the same view is assigned again and SetValue returns false.
				if (FileSystemView != null)
				{
					FileSystemView.UpdateActions -= OnUpdateActions;
				}

				if (SetValue(value, "FileSystemView"))
				{
					if (value != null)
					{
						m_helper = new FileSystemViewHelper(value);
					}
					else
					{
						m_helper = null;
					}

					// With a null view this refresh does nothing, because OnUpdateActions reaches
					// the window through the view.
					OnUpdateActions(this, EventArgs.Empty);
				}

				if (FileSystemView != null)
				{
					FileSystemView.UpdateActions += OnUpdateActions;
				}
			}
		}

		public FSToolbarAction[] MainActions { get; private set; }

		private void OnUpdateActions(object sender, EventArgs e)
		{
			// Moves to the view window's dispatcher, then postpones UpdateActions by 100 ms
			// through DelayedExecute on MainActions.
			FileSystemView?.Window.InvokeAsync(() =>
			{
				DevExpress.Data.DelayedExecutionExtension.DelayedExecute(MainActions, 100, UpdateActions);
			});
		}

		public void UpdateActions()
		{
			Dictionary<ToolbarEntryType, List<IToolbarAction>> toolbarEntries = new Dictionary<ToolbarEntryType, List<IToolbarAction>>();
			if (FileSystemView != null)
			{
				// Views that are not a FileSystemViewModel get no flags; NodeWithoutChildren focus
				// adds ForFolderView, and a null SelectedFolder then adds ForFolderViewFreeArea.
				var flags = AllowedActionFlags.None;

				if (FileSystemView is FileSystemViewModel fsv)
				{
					flags |= AllowedActionFlags.ForToolbar;

					if (fsv.FocussedElement == ItemVisibility.NodeWithoutChildren)
					{
						flags |= AllowedActionFlags.ForFolderView;

						if (fsv.SelectedFolder == null)
						{
							flags |= AllowedActionFlags.ForFolderViewFreeArea;
						}
					}
				}

				// m_helper is non-null here because the FileSystemView setter creates it whenever
				// the view is non-null.
				var actions = m_helper.AllowedActions(this, flags);

				var defaultActions = actions.DefaultActions;
				var helperActions = ToolbarActionHelper.GetToolbarActions(defaultActions, m_helper, this, FileSystemView?.Window?.Handle).Values.SelectMany(a => a);

				foreach (var action in helperActions.Concat(actions.AdditionalToolbarActions))
				{
					// An action (the helper's or a plug-in's) whose type has no slot of its own here goes into
					// the default slot; AnyDownload and History are the Versions slot's (below).
					var hasSlot = action.Type == ToolbarEntryType.AnyDownload || action.Type == ToolbarEntryType.History || m_actions.Any(a => a.Item1 == action.Type);
					ToolbarActionHelper.AddOrInsert(toolbarEntries, action, hasSlot ? action.Type : ToolbarEntryType.DefaultAction);
				}
			}

			// The Versions slot shows the first of AnyDownload, Versions or History that has
			// actions, else Versions; with only History entries it shows History.
			var alt = ToolbarEntryType.Versions;
			if (toolbarEntries.ContainsKey(ToolbarEntryType.AnyDownload))
			{
				alt = ToolbarEntryType.AnyDownload;
			}
			else if (toolbarEntries.ContainsKey(ToolbarEntryType.Versions))
			{
				alt = ToolbarEntryType.Versions;
			}
			else if (toolbarEntries.ContainsKey(ToolbarEntryType.History))
			{
				alt = ToolbarEntryType.History;
			}

			foreach (var item in m_actions)
			{
				if (item.Item1 == ToolbarEntryType.Versions)
					InitToolbarItems(item.Item2, toolbarEntries, alt);
				else
					InitToolbarItems(item.Item2, toolbarEntries, item.Item1);
			}

			// Runs after InitToolbarItems and overrides it: DefaultAction and WebPresence buttons
			// are hidden when no action landed in their slot.
			foreach (var action in m_actions.Where(a => a.Item1 == ToolbarEntryType.DefaultAction).Select(a => a.Item2))
			{
				action.IsVisible = toolbarEntries.ContainsKey(ToolbarEntryType.DefaultAction);
			}
			foreach (var action in m_actions.Where(a => a.Item1 == ToolbarEntryType.WebPresence).Select(a => a.Item2))
			{
				action.IsVisible = toolbarEntries.ContainsKey(ToolbarEntryType.WebPresence);
				action.AlignRight = true;
			}
		}

		/// <summary>
		/// hideIfNoAction hides a button whose slot is empty; UpdateActions leaves it false, so
		/// empty slots stay visible but disabled.
		/// </summary>
		public static void InitToolbarItems(FSToolbarAction tba, Dictionary<ToolbarEntryType, List<IToolbarAction>> dict, ToolbarEntryType type, bool hideIfNoAction = false)
		{
			// Slots without default values (Upwards, ViewType, Print, DefaultAction) start with no text and icon.
			ToolbarActionDefaulValues defscheid = ToolbarActionHelper.ToolbarDefaults.TryGetValue(type, out var values) ? values : new ToolbarActionDefaulValues();
			List<IToolbarAction> items = dict.ContainsKey(type) ? dict[type] : new List<IToolbarAction>();

			// Separators are left out of the count but stay in items, so they appear among the
			// menu children.
			var actions = items.Where(a => !a.IsSeparator).ToList();

			IToolbarAction action = null;
			List<IAction> children = null;

			if (actions.Count == 1)
			{
				action = actions.FirstOrDefault();
				if (action.ChildActions != null && action.ChildActions.Count() > 0)
				{
					children = new List<IAction>(action.ChildActions);
				}
			}
			else if (actions.Count > 1)
			{
				// A unique IsDefault action becomes the button's own action unless it has
				// children; with zero or several defaults there is none. All items, separators
				// included, become the menu.
				if (actions.Where(a => a.IsDefault).Count() == 1)
				{
					action = actions.FirstOrDefault(a => a.IsDefault);

					if (action.ChildActions != null && action.ChildActions.Count() > 0)
					{
						action = null;
					}
				}
				children = new List<IAction>(items);
			}

			DisplayMode mode;
			// Example: two actions, one IsDefault with HasAction and no children, give
			// MixedAction, a button running the default plus a menu; two actions with no default
			// give MenuAction.
			if (actions.Count == 0 || action != null && (children == null || children.Count == 0))
			{
				mode = DisplayMode.SingleAction;
			}
			else if (action == null || !action.HasAction)
			{
				mode = DisplayMode.MenuAction;
			}
			else
			{
				mode = DisplayMode.MixedAction;
			}
			
			// Buttons made with noMultiButtons keep their fixed Mode and are shown only when it
			// matches the computed mode; other buttons, except AlternativeStandard, take the
			// computed mode.
			if (tba.Mode == DisplayMode.Empty)
			{
				tba.IsVisible = mode == DisplayMode.SingleAction && (actions.Count != 0 || !hideIfNoAction);
			}
			else if (tba.Mode == DisplayMode.Menu)
			{
				tba.IsVisible = mode == DisplayMode.MenuAction;
			}
			else if (tba.Mode == DisplayMode.Standard)
			{
				tba.IsVisible = mode == DisplayMode.MixedAction;
			}
			else if (tba.Mode != DisplayMode.AlternativeStandard)
			{
				tba.IsVisible = actions.Count == 0 ? !hideIfNoAction : true;
				tba.Mode = mode;
			}

			// An empty slot shows the defaults; its Command and SubItems are left as they were.
			if (actions.Count == 0)
			{
				tba.IsEnabled = false;
				tba.IconName = defscheid.IconName;
				tba.Name = defscheid.Text;
				return;
			}

			if (action != null && (children == null || children.Count == 0))
			{
				tba.IsEnabled = action.IsEnabled;
				// The command captures this action, and every refresh replaces it with a new one.
				tba.Command = new DevExpress.Mvvm.DelegateCommand(() => action.PerformAction());
				tba.Name = action.Name ?? defscheid.Text;
				tba.IconName = action.IconName ?? defscheid.IconName;
				if (action is DelegateToolbarAction dtba)
				{
					tba.Image = dtba.ToolbarIcon;
				}
			}
			else if (action == null || !action.HasAction)
			{
				tba.Name = action?.Name ?? defscheid.Text;
				tba.IconName = action?.IconName ?? defscheid.IconName;

				if (action is DelegateToolbarAction dtba)
				{
					tba.Image = dtba.ToolbarIcon;
				}

				if (children != null)
				{
					tba.IsEnabled = children.Any(a => a.IsEnabled);
					SyncSubItems(tba.SubItems, children);
				}
				else
				{
					tba.IsEnabled = false;
					tba.SubItems.Clear();
				}
			}
			else
			{
				tba.IsEnabled = action.IsEnabled;
				tba.Name = action.Name ?? defscheid.Text;
				tba.IconName = action.IconName ?? defscheid.IconName;
				if (action is DelegateToolbarAction dtba)
				{
					tba.Image = dtba.ToolbarIcon;
				}
				tba.Command = new DevExpress.Mvvm.DelegateCommand(() => action.PerformAction());

				if (children != null)
				{
					SyncSubItems(tba.SubItems, children);
				}
				else
				{
					tba.SubItems.Clear();
				}
			}
		}
		
		/// <summary>
		/// Rebuilds list in place as one APIActionWrapper per action, in order, reusing wrappers
		/// whose SourceAction is the same object. Example: wrappers [A,B,C] and actions [C,A,D]:
		/// moving C gives [C,A,B], inserting D gives [C,A,D,B], trimming gives [C,A,D].
		/// </summary>
		private static void SyncSubItems(System.Collections.ObjectModel.ObservableCollection<IToolbarItem> list, IEnumerable<IAction> actions)
		{
			var sourceList = list.ToList();
			var targetList = new List<Tuple<IAction, IToolbarItem>>();
			foreach (var action in actions)
			{
				var exA = sourceList.FirstOrDefault(a => (a as APIActionWrapper)?.SourceAction == action);
				if (exA != null)
				{
					// Removing the match means each duplicate action needs a wrapper of its own.
					sourceList.Remove(exA);
				}

				targetList.Add(new Tuple<IAction, IToolbarItem>(action, exA));
			}

			// Positions 0 through i are final after step i, so any reused wrapper still sits at
			// index i or later and unmatched items drift to the tail.
			for (int i = 0; i < targetList.Count; i++)
			{
				var existing = targetList[i].Item2;
				var st = targetList[i].Item1;

				if (existing == null)
				{
					list.Insert(i, new APIActionWrapper(st));
				}
				else if (list[i] != existing)
				{
					list.Move(list.IndexOf(existing), i);
				}
			}

			// Drops the leftovers, including any item that is not an APIActionWrapper.
			while (list.Count > targetList.Count)
			{
				list.RemoveAt(targetList.Count);
			}
		}

		public IFSExtension FSExtension
		{
			set
			{
				// Throws NullReferenceException unless a non-null FileSystemView was assigned
				// first, since that setter creates m_helper.
				m_helper.FSExtension = value;
			}
		}

		private FSToolbarAction MakeToolbarEntry(ToolbarEntryType type, bool noMultiButtons, List<FSToolbarAction> list)
		{
			FSToolbarAction action;
			// Three buttons share the type, one per fixed mode; the Standard one is returned.
			if (noMultiButtons)
			{
				action = new FSToolbarAction() { Mode = DisplayMode.Empty };
				m_actions.Add(new Tuple<ToolbarEntryType, FSToolbarAction>(type, action));
				list.Add(action);

				action = new FSToolbarAction() { Mode = DisplayMode.Menu };
				m_actions.Add(new Tuple<ToolbarEntryType, FSToolbarAction>(type, action));
				list.Add(action);

				action = new FSToolbarAction() { Mode = DisplayMode.Standard };
				m_actions.Add(new Tuple<ToolbarEntryType, FSToolbarAction>(type, action));
				list.Add(action);

				return action;
			}
			// InitToolbarItems neither hides nor re-modes an AlternativeStandard button;
			// UpdateActions sets its visibility.
			action = new FSToolbarAction() { Mode = type == ToolbarEntryType.WebPresence ? DisplayMode.AlternativeStandard : DisplayMode.SingleAction };
			m_actions.Add(new Tuple<ToolbarEntryType, FSToolbarAction>(type, action));
			list.Add(action);
			return action;
		}
	}
}
