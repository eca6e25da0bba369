namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	using MelnoTec.Common.WPF.Toolbar;
	using DevExpress.Mvvm;
	using System;
	using System.Collections.Generic;
	using System.Windows.Input;
	using System.Windows.Media;

	/// <summary>
	/// Represents an item within a toolbar, including its display properties, behavior, and visibility state.
	/// </summary>
	/// <remarks>ToolbarItemModel provides properties to control the appearance, interaction, and
	/// organization of toolbar items. It supports configuration of display mode, icons, checked state, command execution,
	/// and hierarchical grouping via sub-items. All properties support data binding for integration
	/// with MVVM frameworks.</remarks>
	internal class ToolbarItemModel
		: ViewModelBase, IToolbarItem
	{
		/// <summary>
		/// Initializes a new instance of the ToolbarItemModel class with visibility enabled and the component enabled by
		/// default.
		/// </summary>
		public ToolbarItemModel()
		{
			// Defaults so a new item shows up clickable with both icon and text.
			IsVisible = true;
			IsEnabled = true;
			Mode = DisplayMode.Both;
		}

		/// <inheritdoc />
		public DisplayMode Mode
		{
			get => GetValue<DisplayMode>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public ImageSource Image
		{
			get => GetValue<ImageSource>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public bool IsChecked
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public int OrderIndex
		{
			get => GetValue<int>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public string Name
		{
			get => GetValue<string>();
			set
			{
				// SetValue returns true only on a real change, which is when the tooltip, falling
				// back to Name, must refresh too.
				if (SetValue(value))
				{
					RaisePropertiesChanged(nameof(ToolTip));
				}
			}
		}

		/// <inheritdoc />
		public string IconName
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public ICommand Command
		{
			get => GetValue<ICommand>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public bool IsSeparator
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public virtual bool IsVisible
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public bool IsEnabled
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public bool AlignRight
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public bool IsPermanent
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public string ToolTip
		{
			get
			{
				// An empty or null tooltip falls back to Name, so bindings see the name when no
				// tooltip is set.
				var toolTip = GetValue<string>();
				if (!String.IsNullOrEmpty(toolTip))
				{
					return toolTip;
				}
				return Name;
			}
			set => SetValue(value);
		}

		/// <inheritdoc />
		public virtual IEnumerable<IToolbarItem> SubItems
		{
			get => GetValue<IEnumerable<IToolbarItem>>();
			set => SetValue(value);
		}

		/// <inheritdoc />
		public virtual IEnumerable<string> AlternativeNames { get => Array.Empty<string>(); }
	}
}
