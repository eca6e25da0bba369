/*
 * Supplies the HTML renderer with stylesheets and file-type icons. Both stylesheets are rebuilt on
 * every read from the current Helper font settings. Spacing is written in pixels scaled from the
 * font pixel size, so the layout follows the configured font. Icons come from one shared
 * large-size system icon wrapper, which is created on first use.
 */
using System;
using System.Drawing;
using System.Globalization;
using MelnoTec.Common;
using MelnoTec.Common.GUI;

namespace TorroNix
{
	internal static class HtmlBridge
	{
		/// <summary>
		/// Created lazily by TypeImageBig and then kept for every later call.
		/// </summary>
		private static SystemIconWrapper m_sysIconsBig;

		/// <summary>
		/// Scales the HTML font pixel size by a factor, rounds it and appends "px". For example, a
		/// 16 px font with factor 0.3 gives 4.8, which becomes "5px". Math.Round rounds halves to
		/// the even number.
		/// </summary>
		private static string EmPixels(float factor)
		{
			return Math.Round(Helper.HtmlFontSizePx * factor).ToString(CultureInfo.InvariantCulture) + "px";
		}

		public static string StyleSheet
		{
			get
			{
				// Invariant culture keeps the decimal point as "." in the CSS text even on locales
				// that use a comma, so a size of 9.5 is never written as "9,5".
				return "\r\n\t\t\t\tbody\r\n\t\t\t\t{\r\n\t\t\t\t\tfont: normal " + Helper.HtmlFontSize.ToString(CultureInfo.InvariantCulture) + "pt " + Helper.HtmlFont + ";\r\n                    letter-spacing: normal;\r\n                }" + "\r\n\t\t\t\tp { margin: " + EmPixels(0.3f) + " 0;}" + "\r\n\t\t\t\tli { margin-bottom: " + EmPixels(5.3f) + ";}" + "\r\n\t\t\t\tul, ol, dt, dd { margin: " + EmPixels(0.3f) + " 0; padding-left: " + EmPixels(0.6f) + ";}" + "\r\n\t\t\t\td.info dt { text-align: left; }" + "\r\n\t\t\t\tdl.list { overflow:hidden; display: block; position:relative; width:100%; margin-top: " + EmPixels(14.4f) + "; } " + "\r\n\t\t\t\tdl.list div { width: 50%; float:left; } " + "\r\n\t\t\t\tdl.list dt { font-weight: normal; } " + "\r\n\t\t\t\tdl.list dd { font-weight: bold; padding-left: " + EmPixels(0.6f) + "; } " + "\r\n\t\t\t\tdl.detail dl.list { margin-top:" + EmPixels(0.6f) + "; } " + "\r\n\t\t\t\tdl.detail dd { font-size:1.2em; padding-left:2px;} " + "\r\n\t\t\t\tdl.detail dl.list { margin-top:3px; } " + "\r\n\t\t\t\tdl.detail p { font-size:1.2em; font-weight:bold; padding-left:4px;} " + "\r\n\t\t\t\t.sectionheader { margin:0 " + EmPixels(0.6f) + "; display:block; position:absolute; background:#fff; font-size:10pt; font-weight:bold; overflow:hidden;}\r\n\t\t\t\t.sectionheader:before { border-top:1px solid #a0a0a0; content: '';margin: 0 " + EmPixels(0.3f) + " 0 -100%; height:2px;}\r\n\t\t\t";
			}
		}

		public static string StyleSheetDetail
		{
			get
			{
				// Detail stylesheet: links are set two points larger than the body font size. The
				// margins and paddings come from the same EmPixels scaling as StyleSheet.
				return "\r\n\t\t\t\tbody\r\n\t\t\t\t{\r\n\t\t\t\t\tfont: normal " + Helper.HtmlFontSize.ToString(CultureInfo.InvariantCulture) + "pt " + Helper.HtmlFont + "; \r\n                }" + "\r\n\t\t\t\tp { margin: " + EmPixels(0.6f) + " 0; padding: 0; }" + "\r\n\t\t\t\ta { text-decoration:none; font-size:" + (Helper.HtmlFontSize + 2f).ToString(CultureInfo.InvariantCulture) + "pt; color:Black; }" + "\r\n\t\t\t\ta:hover { text-decoration:underline; }" + "\r\n\t\t\t\tdl.detail { margin: " + EmPixels(0.2f) + " 0; padding: " + EmPixels(0.3f) + " 0; }" + "\r\n\t\t\t\tdl.detail dt { margin-top: " + EmPixels(0.8f) + "; font-size:0.90em; color:#505050; }" + "\r\n\t\t\t\tdl.detail dd { margin-left: " + EmPixels(0.3f) + "; font-size:1.2em; font-weight:bold;}" + "\r\n\t\t\t\t.section { margin-top: " + EmPixels(1.5f) + "; } " + "\r\n\t\t\t\t.sectionheader { font-size:1em; clear:both; position:relative; display:block; font-weight:bold; background-color:#fff; padding-right:" + EmPixels(-1.8f) + "; z-Index:3;}" + "\r\n\t\t\t\t.sectionheader:after { border-top:1px solid #a0a0a0; content: '';margin-left: " + EmPixels(0.6f) + ";top: " + EmPixels(0.3f) + "; clear:both; position:absolute; width:100%; height:2px; z-Index:1;}" + "\r\n\t\t\t\ta.face { text-decoration: none; font-weight:normal; line-height: " + EmPixels(0.6f) + "; }" + "\r\n\t\t\t\ta.face span.icon { width:" + EmPixels(10f) + "; display:inline; }" + "\r\n\t\t\t\ta.face span.contact { -xylophone-column-count: 1; -xylophone-column-width: 10em; }";
			}
		}

		/// <summary>
		/// Returns the large system icon for the given type string, or null when the type is null.
		/// The wrapper is created before the null check, so even a null call allocates it.
		/// </summary>
		public static System.Windows.Media.ImageSource TypeImageBig(string type)
		{
			if (m_sysIconsBig == null)
			{
				m_sysIconsBig = new SystemIconWrapper(IconSize.Large);
			}

			if (type == null)
			{
				return null;
			}

			return m_sysIconsBig.getSystemIconForExtension(type);
		}
	}
}
