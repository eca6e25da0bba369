/*
 * Converts a DevExpress color scale conditional format to and from a wrapper. The wrapper holds
 * the maximum, optional middle and minimum colors as ConditionalValue entries, copied through
 * AssignFrom and AssignTo on the matching dependency properties.
 */
using System.Windows.Media;
using DevExpress.Xpf.Core.ConditionalFormatting;

namespace MelnoTec.DMS.ClientPlugin.ERP
	{
	public class ColorScaleFormatWrapper : ConditionalWrapper
		{
		public ConditionalValue<Color> ColorMax { get; set; }
		public ConditionalValue<Color?> ColorMiddle { get; set; }
		public ConditionalValue<Color> ColorMin { get; set; }

		/// <summary>
		/// Returns null for a null format; otherwise each of the three colors is read from the
		/// format's dependency property.
		/// </summary>
		public static ColorScaleFormatWrapper? FromDXType(ColorScaleFormat fmt)
			{

			if (fmt == null) return null;
			var wrapper = new ColorScaleFormatWrapper();

			wrapper.ColorMax.AssignFrom(fmt, ColorScaleFormat.ColorMaxProperty);
			wrapper.ColorMiddle.AssignFrom(fmt, ColorScaleFormat.ColorMiddleProperty);
			wrapper.ColorMin.AssignFrom(fmt, ColorScaleFormat.ColorMinProperty);

			return wrapper;
			}

		/// <summary>
		/// Creates a new format on each call and writes all three colors into it.
		/// </summary>
		public ColorScaleFormat ToDXType()
			{
			var fmt = new ColorScaleFormat();

			this.ColorMax.AssignTo(fmt, ColorScaleFormat.ColorMaxProperty);

			this.ColorMiddle.AssignTo(fmt, ColorScaleFormat.ColorMiddleProperty);

			this.ColorMin.AssignTo(fmt, ColorScaleFormat.ColorMinProperty);
			return fmt;
			}
		}
	}
