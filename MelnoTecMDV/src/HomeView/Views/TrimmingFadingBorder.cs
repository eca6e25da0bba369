/*
 * Border that shows its child at its natural width but never reports more width than it is
 * offered. When the child is wider than the space it gets, the border lays a horizontal opacity
 * mask over the child so its right edge fades out, and it sets the read-only IsTrimmed flag.
 * Measure collects the natural width and arrange computes the mask, so the mask always follows the
 * last arranged width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace TorroNix.HomeView.Views;
internal class TrimmingFadingBorder : Border
{
	/// <summary>
	/// Width of the fade in device-independent units, 15 by default. Its metadata flags make any
	/// change trigger a new measure and arrange, which rebuilds the mask.
	/// </summary>
	public static readonly DependencyProperty TrimmingSizeProperty = DependencyProperty.Register("TrimmingSize", typeof(double), typeof(TrimmingFadingBorder), new FrameworkPropertyMetadata(15.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

	/// <summary>
	/// Registered read-only, so only the class can set IsTrimmed, through this key. Styles and
	/// triggers can still read IsTrimmed.
	/// </summary>
	private static readonly DependencyPropertyKey IsTrimmedPropertyKey = DependencyProperty.RegisterReadOnly("IsTrimmed", typeof(bool), typeof(TrimmingFadingBorder), new PropertyMetadata(false));

	public static readonly DependencyProperty IsTrimmedProperty = IsTrimmedPropertyKey.DependencyProperty;

	public double TrimmingSize
	{
		get
		{
			return (double)GetValue(TrimmingSizeProperty);
		}
		set
		{
			SetValue(TrimmingSizeProperty, value);
		}
	}

	public bool IsTrimmed
	{
		get
		{
			return (bool)GetValue(IsTrimmedProperty);
		}
		private set
		{
			SetValue(IsTrimmedPropertyKey, value);
		}
	}

	/// <summary>
	/// Uses the first visual child. With no child the border takes zero size.
	/// </summary>
	protected override Size MeasureOverride(Size avSize)
	{
		UIElement child = ((VisualTreeHelper.GetChildrenCount(this) <= 0) ? null : (VisualTreeHelper.GetChild(this, 0) as UIElement));
		if (child == null)
		{
			return default(Size);
		}
		Size availableSize = avSize;
		// Infinite width lets the child report its full, untrimmed width in DesiredSize.
		// UpdateDisplayWidth later compares that width with the arranged width.
		availableSize.Width = double.PositiveInfinity;
		child.Measure(availableSize);
		Size result = child.DesiredSize;
		Size desiredSize = child.DesiredSize;
		// The height stays as the child wants it, while the width is clamped to the offer. For
		// example, a child 200 wide in 150 of space reports 150.
		result.Width = System.Math.Min(desiredSize.Width, avSize.Width);
		return result;
	}

	/// <summary>
	/// Base Border arranges the child, then the mask is rebuilt for the final width.
	/// </summary>
	protected override Size ArrangeOverride(Size avSize)
	{
		UIElement child = ((VisualTreeHelper.GetChildrenCount(this) <= 0) ? null : (VisualTreeHelper.GetChild(this, 0) as UIElement));
		Size result = base.ArrangeOverride(avSize);
		UpdateDisplayWidth(child as FrameworkElement, result.Width);
		return result;
	}

	/// <summary>
	/// Builds a left-to-right mask that is opaque up to TrimmingSize before the visible edge and
	/// fully transparent from the edge onward.
	/// </summary>
	private void UpdateDisplayWidth(FrameworkElement child, double width)
	{
		if (child == null)
		{
			return;
		}
		LinearGradientBrush linearGradientBrush = null;
		try
		{
			double width2 = child.DesiredSize.Width;
			double width3 = width;
			// A mask is made only when both widths are finite numbers and the natural width is
			// larger. Otherwise the brush stays null, which removes any earlier mask.
			if (!double.IsNaN(width2) && !double.IsNaN(width3) && !double.IsInfinity(width2) && !double.IsInfinity(width3) && width2 > width3)
			{
				linearGradientBrush = new LinearGradientBrush();
				linearGradientBrush.StartPoint = new Point(0.0, 0.5);
				linearGradientBrush.EndPoint = new Point(1.0, 0.5);
				linearGradientBrush.GradientStops.Add(new GradientStop(Colors.Black, 0.0));
				// Gradient offsets are fractions of the child's natural width. For natural width
				// 200, arranged width 150 and TrimmingSize 15, the stops fall at 0, 0.675, 0.75
				// and 1.0, so pixels 135 to 150 fade out.
				linearGradientBrush.GradientStops.Add(new GradientStop(Colors.Black, (width3 - TrimmingSize) / width2));
				linearGradientBrush.GradientStops.Add(new GradientStop(Colors.Transparent, width3 / width2));
				linearGradientBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0));
			}
		}
		finally
		{
			// Runs even if building the brush throws, so the mask and IsTrimmed always agree with
			// each other.
			child.OpacityMask = linearGradientBrush;
			IsTrimmed = linearGradientBrush != null;
		}
	}
}
