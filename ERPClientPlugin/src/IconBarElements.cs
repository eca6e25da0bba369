/*
 * Four DevExpress bar item subclasses that draw their glyph through the shared icon template. The
 * two with an IconName property store it in a shared dependency property and make themselves their
 * own DataContext, so the template's bindings read that icon name from the item.
 */
using DevExpress.Xpf.Bars;
using MelnoTec.Common.WPF.Toolbar;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class IconBarButtonItem : BarButtonItem
	{
		public IconBarButtonItem()
		{
			GlyphTemplate = BarItemEx.IconTemplate;
			// Bindings inside the glyph template resolve against the item itself, which is where
			// IconName is stored.
			DataContext = this;
		}

		public string IconName
		{
			get { return (string)GetValue(BarItemEx.IconNameProperty); }
			set { SetValue(BarItemEx.IconNameProperty, value); }
		}
	}

	internal class IconBarSubItem : BarSubItem
	{
		public IconBarSubItem()
		{
			GlyphTemplate = BarItemEx.IconTemplate;
			DataContext = this;
		}

		public string IconName
		{
			get { return (string)GetValue(BarItemEx.IconNameProperty); }
			set { SetValue(BarItemEx.IconNameProperty, value); }
		}
	}

	internal class IconTemplateBarButtonItem : BarButtonItem
	{
		public IconTemplateBarButtonItem():base()
		{
			// No DataContext is set here, so template bindings resolve against whatever context
			// the item inherits.
			GlyphTemplate = BarItemEx.IconTemplate;
		}
	}

	internal class IconTemplateBarSubItem : BarSubItem
	{
		public IconTemplateBarSubItem() : base()
		{
			GlyphTemplate = BarItemEx.IconTemplate;
		}
	}
}
