/*
 * Shows an HTML help text in a WPF window with a rich-edit viewer, first filling font placeholders
 * in the HTML with a font picked once per process. GetFontName resolves that font on first use and
 * caches the name and both sizes in static fields. The two size properties call the same lookup
 * when the name is still null, so they never return values from before resolution. The page width
 * is set in the Loaded handler, once the viewer has an actual width.
 */
using System;
using System.Globalization;
using System.Windows;
using DevExpress.Office;
using DevExpress.XtraRichEdit;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal partial class HtmlHelp : Window
	{
		/// <summary>
		/// A null name marks the font as not yet resolved; until then the size fields hold their
		/// initial values.
		/// </summary>
		private static string _fontName = null;
		private static float _fontSize = 8.25f;
		private static int _fontSizePx = 0;

		public HtmlHelp(string html)
		{
			DataContext = this;
			InitializeComponent();
			Loaded += OnLoaded;

			html = html.Replace("$FONT_NAME$", GetFontName());
			// Invariant culture keeps a decimal point in the HTML, e.g. 8.25 stays "8.25" instead
			// of "8,25".
			html = html.Replace("$FONT_SIZE$", HtmlFontSize.ToString(CultureInfo.InvariantCulture));
			// The large size is two points above the base size, e.g. 9 becomes "11".
			html = html.Replace("$FONT_SIZE_LARGE$", (HtmlFontSize + 2f).ToString(CultureInfo.InvariantCulture));
			htmlViewer.HtmlText = html;
			htmlViewer.Options.HorizontalRuler.Visibility = RichEditRulerVisibility.Hidden;
			htmlViewer.Options.VerticalRuler.Visibility = RichEditRulerVisibility.Hidden;
			htmlViewer.HorizontalScrollBarVisibility = Visibility.Collapsed;
			// From here on, document measures such as the page width below are read as points.
			htmlViewer.Document.Unit = DocumentUnit.Point;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// ActualWidth is only valid after layout, so this cannot run in the constructor; 30
			// units are held back from the viewer width.
			htmlViewer.Document.Sections[0].Page.Width = (float)htmlViewer.ActualWidth - 30f;
		}

		private static string GetFontName()
		{
			if (_fontName == null)
			{
				using (var font = new System.Drawing.Font("$PREFERRED_FONT$", 9f))
				{
					// GDI+ substitutes another family when a named font is not installed, so
					// comparing the resulting Name shows whether the preferred font is present.
					if (font.Name.Equals("$PREFERRED_FONT$", StringComparison.InvariantCultureIgnoreCase))
					{
						_fontName = "$PREFERRED_FONT$";
						_fontSize = 9f;
						_fontSizePx = font.Height;
					}
					else
					{
						_fontName = System.Drawing.SystemFonts.MessageBoxFont.Name;
						_fontSize = System.Drawing.SystemFonts.MessageBoxFont.SizeInPoints;
						_fontSizePx = System.Drawing.SystemFonts.MessageBoxFont.Height;
					}
				}
			}
			return _fontName;
		}

		public static float HtmlFontSize
		{
			get
			{
				if (_fontName == null)
				{
					GetFontName();
				}
				return _fontSize;
			}
		}

		public static int HtmlFontSizePx
		{
			get
			{
				if (_fontName == null)
				{
					GetFontName();
				}
				return _fontSizePx;
			}
		}
	}
}
