/*
 * Base for status bar view models, giving them change-notifying visibility and separator flags;
 * IsVisible is virtual so a derived item can compute it.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using System.Windows;
using DevExpress.Xpf.LayoutControl;
using System.Windows.Controls.Primitives;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	public abstract class StatusBarItemBase : ViewModelBase, IStatusBarItem
	{
		protected StatusBarItemBase()
		{
		}

		public virtual bool IsVisible { get { return GetValue<bool>() ; } set { SetValue(value); } }
		public bool ShowSeparator { get { return GetValue<bool>(); } set { SetValue(value); } }
	}
}
