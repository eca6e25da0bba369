/*
 * View model for one named mail server entry in a MailSettingsModel list. Changes are tracked by
 * SaveState, which snapshots DisplayName and IsValid, and by CompareState, which checks the
 * current values against that snapshot. Subclasses override the virtual members to add state and
 * to restrict editing or adding. Equality and hashing are based on Name and DisplayName together.
 * A context menu offers copying Name, but only when Name is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;

namespace TorroNix.Config
{
	internal class MailServerSettings : ViewModelBase
	{
		public MailServerSettings(MailSettingsModel parent, string name, bool fromServer = false)
		{
			this.Parent = parent;
			this.Name = name;
			this.FromServer = fromServer;
		}

		public string DisplayName
		{
			get
			{
				return base.GetValue<string>("DisplayName");
			}
			set
			{
				base.SetValue<string>(value, "DisplayName");
			}
		}

		public string Name { get; private set; }

		public bool FromServer { get; }

		protected MailSettingsModel Parent { get; }

		/// <summary>
		/// Compares against the last SaveState snapshot. Before any save, that snapshot holds a
		/// null name and false validity.
		/// </summary>
		public bool HasChanges
		{
			get
			{
				return !this.CompareState();
			}
		}

		public virtual bool IsValid
		{
			get
			{
				return !string.IsNullOrWhiteSpace(this.DisplayName);
			}
		}

		public virtual bool ShowServerDetails
		{
			get
			{
				return true;
			}
		}

		public virtual bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public virtual bool AllowAdd
		{
			get
			{
				return true;
			}
		}

		public virtual bool AllowRemove
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Raises change notifications so bound controls re-read these properties, including ones a
		/// subclass may define.
		/// </summary>
		public virtual void UpdateGuiProperties()
		{
			this.RaisePropertyChanged("PostfixName");
			this.RaisePropertyChanged("IsReadOnly");
			this.RaisePropertyChanged("ShowServerDetails");
			this.RaisePropertyChanged("IsStatic");
		}

		public void SaveCurrentSettings()
		{
			this.SaveState();
		}

		private string m_lastDisplayName;

		private bool m_lastIsValid;

		protected virtual string DefaultDisplayName
		{
			get
			{
				return tr._("New server setting", new object[0]);
			}
		}

		/// <summary>
		/// Picks a default name that no other entry in the parent list uses, ignoring this entry
		/// itself. For example, if "New server setting" is taken, the loop tries "New server
		/// setting (2)", then "(3)", because number starts at 1 and is pre-incremented. With no
		/// parent or no list, the default is returned immediately.
		/// </summary>
		protected string CreateDisplayName()
		{
			string displayName = this.DefaultDisplayName;
			int number = 1;
			for (;;)
			{
				MailSettingsModel parent = this.Parent;
				bool? nameTaken;
				if (parent == null)
				{
					nameTaken = null;
				}
				else
				{
					ObservableCollection<MailServerSettings> mailServers = parent.MailServers;
					nameTaken = ((mailServers != null) ? new bool?(mailServers.Any((MailServerSettings a) => a != this && string.Equals(a.DisplayName, displayName))) : null);
				}
				if (!nameTaken.GetValueOrDefault())
				{
					break;
				}
				displayName = string.Format("{0} ({1})", this.DefaultDisplayName, ++number);
			}
			return displayName;
		}

		protected virtual void SaveState()
		{
			this.m_lastDisplayName = this.DisplayName;
			this.m_lastIsValid = this.IsValid;
		}

		/// <summary>
		/// Subclasses that override SaveState to record extra fields should extend this comparison
		/// to match.
		/// </summary>
		protected virtual bool CompareState()
		{
			return UtilityFunctions.NullEmptyEquals(this.m_lastDisplayName, this.DisplayName) && this.m_lastIsValid == this.IsValid;
		}

		/// <summary>
		/// The hash changes whenever DisplayName changes, so it differs before and after a rename.
		/// </summary>
		public override int GetHashCode()
		{
			return (this.Name + "|" + this.DisplayName).GetHashCode();
		}

		public override bool Equals(object obj)
		{
			MailServerSettings sSettings = obj as MailServerSettings;
			return sSettings != null && UtilityFunctions.NullEmptyEquals(this.Name, sSettings.Name) && UtilityFunctions.NullEmptyEquals(this.DisplayName, sSettings.DisplayName);
		}

		/// <summary>
		/// The menu items are built once and cached. Name is rechecked on every read, and an empty
		/// array is returned while Name is null or empty.
		/// </summary>
		public BarItem[] ContextMenuItems
		{
			get
			{
				if (this.m_contextMenuItems == null)
				{
					List<ConfigContextMenuItem> cmItems = new List<ConfigContextMenuItem>();
					cmItems.Add(new ConfigContextMenuItem
					{
						Name = tr._("Copy Internal Name", new object[0]),
						IconName = "CopyWebLink",
						Command = new DelegateCommand(new Action(this.CopyInternalName), new Func<bool>(this.CanCopyInternalName), null)
					});
					this.m_contextMenuItems = (from a in cmItems
					select ContextMenuItemBuilder.BuildButton(new APIContextMenuItemWrapper(a))).ToArray<BarItem>();
				}
				if (!this.CanCopyInternalName())
				{
					return Array.Empty<BarItem>();
				}
				return this.m_contextMenuItems;
			}
		}

		/// <summary>
		/// Clipboard failures are only logged; the user is not shown an error.
		/// </summary>
		private void CopyInternalName()
		{
			try
			{
				Clipboard.SetText(this.Name);
			}
			catch (Exception exception)
			{
				Logging.WriteException(exception);
			}
		}

		private bool CanCopyInternalName()
		{
			return this.Name != null && this.Name.Length != 0;
		}

		private BarItem[] m_contextMenuItems;
	}
}
