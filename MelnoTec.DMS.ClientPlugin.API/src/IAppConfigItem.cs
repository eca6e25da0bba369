using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// Wraps the UI of a config item for the host, which supplies the toolbar, commands and locking
	/// around the control.
	/// </summary>
	public interface IConfigItemControlWrapper
	{
		/// <summary>
		/// Records which lock this editor holds; AcquireLockCommand and ReleaseLockCommand act on
		/// that lock.
		/// </summary>
		string LockId {
			set;
			get;
		}

		bool IsEditable { set; }
		bool HasChanges { get; }
		bool ShowDefaultToolbarItems { get; }

		ObservableCollection<IToolbarItemModel> AdditionalToolbarItems { get; }
		ObservableCollection<IContextMenuItemModel> ContextMenuItems { get; }

		ICommand SaveCommand { get; }
		ICommand RevertCommand { get; }
		ICommand RevertToDefaultCommand { get; }

		Action AcquireLockCommand { get; }
		Action ReleaseLockCommand { get; }


		/// <summary>
		/// Creates the dialog's UIElement.
		/// This is only used to create the visual representation.
		/// </summary>
		FrameworkElement CreateControl();

		/// <summary>
		/// Pairs with CreateControl, so a wrapper can create and drop its control repeatedly over
		/// its life.
		/// </summary>
		void DisposeControl();

		/// <summary>
		/// Update visible content
		/// </summary>
		void Update();
	}

	/// <summary>
	/// Public interface to plugin components that can be configured in the ieconfig
    /// 
    /// Plugin components can provide an options hierarchy, visible in the ieconfig
    /// dialog, that can be configured.  Configuration values are stored in the main configuration
    /// file of the ieconfig, and can be changed there as well.  Configuration 
    /// values are set by ieconfig when the plugin in instantiated.  When the
    /// configuration for a dialog changes for any reason, and event is fired indicating
    /// the plugin that it can save itself or update itsself.
	/// </summary>
	public interface IConfigItem : INotifyPropertyChanged
	{
		/// <summary>
		/// Update request occured
		/// </summary>
		event EventHandler UpdateItem;

		/// <summary>
		/// Unique id eg. plugins.&lt;plugin&gt;.&lt;item&gt;
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Visible name
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Image resource name for 16x16 icon
		/// </summary>
		string ImageName { get; }

		/// <summary>
		/// Sortorder inside a collection
		/// </summary>
		int SortIndex { get; }

		/// <summary>
		/// List of IConfigItem
		/// </summary>
		ObservableCollection<IConfigItem> ChildItems { get; }

		/// <summary>
		/// The host uses this to build the UI for the item.
		/// </summary>
		IConfigItemControlWrapper ControlWrapper { get; }
	}
}
