/*
 * Bindable toolbar button filled by FSActionToolbarModel. Every property goes through
 * ViewModelBase's GetValue and SetValue, so bindings see each change. InitToolbarItems reads Mode
 * to decide visibility and writes the name, icon, command, enabled state and menu SubItems.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using MelnoTec.Common.WPF.Toolbar;

namespace TorroNix.FileView.Models
{
	internal class FSToolbarAction : DevExpress.Mvvm.ViewModelBase, IToolbarItem
	{
		/// <summary>
		/// Empty, Menu and Standard stay fixed on noMultiButtons buttons; InitToolbarItems
		/// overwrites every other value on each refresh except AlternativeStandard.
		/// </summary>
		public DisplayMode Mode
		{
			get
			{
				return GetValue<DisplayMode>("Mode");
			}
			set
			{
				SetValue(value, "Mode");
			}
		}

		public ImageSource Image
		{
			get
			{
				return GetValue<ImageSource>("Image");
			}
			set
			{
				SetValue(value, "Image");
			}
		}

		public int OrderIndex
		{
			get
			{
				return GetValue<int>("OrderIndex");
			}
			set
			{
				SetValue(value, "OrderIndex");
			}
		}

		public string Name
		{
			get
			{
				return GetValue<string>("Name");
			}
			set
			{
				if (SetValue(value, "Name"))
				{
					// ToolTip falls back to Name, so a name change must also notify ToolTip.
					RaisePropertiesChanged(new[] { "ToolTip" });
				}
			}
		}

		public string IconName
		{
			get
			{
				return GetValue<string>("IconName");
			}
			set
			{
				SetValue(value, "IconName");
			}
		}

		public ICommand Command
		{
			get
			{
				return GetValue<ICommand>("Command");
			}
			set
			{
				SetValue(value, "Command");
			}
		}

		public bool IsSeparator
		{
			get
			{
				return GetValue<bool>("IsSeparator");
			}
			set
			{
				SetValue(value, "IsSeparator");
			}
		}

		public bool IsVisible
		{
			get
			{
				return GetValue<bool>("IsVisible");
			}
			set
			{
				SetValue(value, "IsVisible");
			}
		}

		public bool IsEnabled
		{
			get
			{
				return GetValue<bool>("IsEnabled");
			}
			set
			{
				SetValue(value, "IsEnabled");
			}
		}

		public bool AlignRight
		{
			get
			{
				return GetValue<bool>("AlignRight");
			}
			set
			{
				SetValue(value, "AlignRight");
			}
		}

		public bool IsPermanent
		{
			get
			{
				return GetValue<bool>("IsPermanent");
			}
			set
			{
				SetValue(value, "IsPermanent");
			}
		}

		public bool IsChecked
		{
			get
			{
				return GetValue<bool>("IsChecked");
			}
			set
			{
				SetValue(value, "IsChecked");
			}
		}

		public string ToolTip
		{
			get
			{
				// An unset or empty tooltip shows Name instead.
				var tip = GetValue<string>("ToolTip");
				if (!string.IsNullOrEmpty(tip))
					return tip;

				return Name;
			}
			set
			{
				SetProperty(() => this.ToolTip, value);
			}
		}

		/// <summary>
		/// Kept as an ObservableCollection so SyncSubItems can insert, move and remove entries in
		/// place; the interface sees a plain sequence.
		/// </summary>
		public ObservableCollection<IToolbarItem> SubItems { get; } = new ObservableCollection<IToolbarItem>();
		IEnumerable<IToolbarItem> IToolbarItem.SubItems => SubItems;

		public ObservableCollection<string> AlternativeNames { get; } = new ObservableCollection<string>();
		IEnumerable<string> IToolbarItem.AlternativeNames => AlternativeNames;

		public FSToolbarAction()
		{
			// New buttons start visible, since the bool default would hide them.
			IsVisible = true;
		}
	}
}
