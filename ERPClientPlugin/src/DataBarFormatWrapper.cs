/*
 * Converts a DevExpress data bar conditional format to and from a wrapper that holds one
 * conditional value per data bar property. FromDXType reads each dependency property of a
 * DataBarFormat into the matching wrapper property through AssignFrom. ToDXType writes the values
 * back through AssignTo. The eight properties map one to one in both directions, so adding a
 * property means updating both methods.
 */
using DevExpress.Xpf.Core.ConditionalFormatting;

using MelnoTec.ERP.Util;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	public class DataBarFormatWrapper : ConditionalWrapper
	{
		public DataBarFormatWrapper ()
		{ }

		/** Properties **/
		public XamlConditionalValue<System.Windows.Media.Brush>     BorderBrush         { get; set; }
		/// <summary>
		/// Brush values are typed as XamlConditionalValue, while thickness and double values use
		/// the plain ConditionalValue.
		/// </summary>
		public XamlConditionalValue<System.Windows.Media.Brush>     BorderBrushNegative { get; set; }
		public ConditionalValue<System.Windows.Thickness>           BorderThickness     { get; set; }
		public XamlConditionalValue<System.Windows.Media.Brush>     Fill                { get; set; }
		public XamlConditionalValue<System.Windows.Media.Brush>     FillNegative        { get; set; }
		public ConditionalValue<System.Windows.Thickness>           Margin              { get; set; }
		public XamlConditionalValue<System.Windows.Media.Brush>     ZeroLineBrush       { get; set; }
		public ConditionalValue<double>                             ZeroLineThickness   { get; set; }

		/** Methods **/
		public static DataBarFormatWrapper FromDXType (DataBarFormat fmt)
		{
			// A null format yields a null wrapper, not an empty one.
			if (fmt == null)
				return null;

			var dbw = new DataBarFormatWrapper ();
			dbw.BorderBrush.AssignFrom (fmt, DataBarFormat.BorderBrushProperty);
			dbw.BorderBrushNegative.AssignFrom (fmt, DataBarFormat.BorderBrushNegativeProperty);
			dbw.BorderThickness.AssignFrom (fmt, DataBarFormat.BorderThicknessProperty);
			dbw.Fill.AssignFrom (fmt, DataBarFormat.FillProperty);
			dbw.FillNegative.AssignFrom (fmt, DataBarFormat.FillNegativeProperty);
			dbw.Margin.AssignFrom (fmt, DataBarFormat.MarginProperty);
			dbw.ZeroLineBrush.AssignFrom (fmt, DataBarFormat.ZeroLineBrushProperty);
			dbw.ZeroLineThickness.AssignFrom (fmt, DataBarFormat.ZeroLineThicknessProperty);
			return dbw;
		}

		public DataBarFormat ToDXType ()
		{
			// A new DataBarFormat is created on each call, and only the eight listed properties
			// are written onto it.
			var dxFmt = new DataBarFormat ();
			BorderBrush.AssignTo (dxFmt, DataBarFormat.BorderBrushProperty);
			BorderBrushNegative.AssignTo (dxFmt, DataBarFormat.BorderBrushNegativeProperty);
			BorderThickness.AssignTo (dxFmt, DataBarFormat.BorderThicknessProperty);
			Fill.AssignTo (dxFmt, DataBarFormat.FillProperty);
			FillNegative.AssignTo (dxFmt, DataBarFormat.FillNegativeProperty);
			Margin.AssignTo (dxFmt, DataBarFormat.MarginProperty);
			ZeroLineBrush.AssignTo (dxFmt, DataBarFormat.ZeroLineBrushProperty);
			ZeroLineThickness.AssignTo (dxFmt, DataBarFormat.ZeroLineThicknessProperty);
			return dxFmt;
		}
	}
}
