/*
 * Adjusts conditional-formatting colors for selected grid cells. Unselected cells are left
 * untouched. For selected cells the event result is always set and marked handled, and a
 * conditional text foreground or background brush whose color differs from the original is swapped
 * for a darker copy. That copy is also more transparent while the grid lacks keyboard focus.
 */
using System.Windows;
using System.Windows.Media;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core.ConditionalFormatting;

namespace TorroNix.Controls
{
	internal class GridControlHighlightHelper
	{
		public static void ProcessCustomAppearanceEventArgs(UIElement grid, CustomAppearanceEventArgs e, bool isSelected)
		{
			if (!isSelected)
				return;

			var newValue = e.ConditionalValue;

			if (e.Property == System.Windows.Controls.TextBlock.ForegroundProperty || e.Property == System.Windows.Controls.TextBlock.BackgroundProperty)
			{
				var originalValue = e.OriginalValue as SolidColorBrush;
				var conditionalValue = e.ConditionalValue as SolidColorBrush;
				if (conditionalValue != null)
				{
					if (originalValue == null || originalValue.Color != conditionalValue.Color)
						newValue = CreateSelectedConditionalBrush(conditionalValue, grid);
				}
			}
			e.Result = newValue;
			e.Handled = true;
		}

		/// <summary>
		/// Scales each RGB channel by 0.75 and truncates, so (200, 100, 41) becomes (150, 75, 30).
		/// Alpha is kept while the grid holds keyboard focus and is halved otherwise, so 255
		/// becomes 127.
		/// </summary>
		private static SolidColorBrush CreateSelectedConditionalBrush(SolidColorBrush source, UIElement parent)
		{
			var srcColor = source.Color;
			var brightnessFactor = 0.75f;
			var newAlpha = srcColor.A;

			if (!parent.IsKeyboardFocusWithin)
				newAlpha = (byte)(srcColor.A / 2);

			int r = (byte)(srcColor.R * brightnessFactor);
			int g = (byte)(srcColor.G * brightnessFactor);
			int b = (byte)(srcColor.B * brightnessFactor);

			return new SolidColorBrush(Color.FromArgb(newAlpha, (byte)r, (byte)g, (byte)b));
		}

	}

}
