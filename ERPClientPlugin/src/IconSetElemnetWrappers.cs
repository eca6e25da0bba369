/*
 * Converts DevExpress icon set conditional formats and their elements to and from wrapper objects
 * made of ConditionalValue properties. FromDXType copies each dependency property into the
 * matching wrapper value, and ToDXType writes the values back onto a new DevExpress object. The
 * format wrapper handles its element collection by converting each element through the element
 * wrapper, so one call converts the whole tree in either direction. Icon and IconName hold the
 * same icon under two converter types, one carrying image data and one carrying an icon name.
 */
using DevExpress.Export.Xl;
using DevExpress.Xpf.Core.ConditionalFormatting;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	public class IconSetElementWrapper : ConditionalWrapper
	{
		public IconSetElementWrapper() { }

		/// <summary>
		/// The icon as image data, handled by ImageConverter.
		/// </summary>
		public ConditionalValue<System.Windows.Media.ImageSource, ImageConverter> Icon { get; set; }

		/// <summary>
		/// The same icon as a name from the icon set, handled by ImageNameConverter.
		/// </summary>
		public ConditionalValue<System.Windows.Media.ImageSource, ImageNameConverter> IconName { get; set; }

		public ConditionalValue<double> Threshold { get; set; }

		public ConditionalValue<ThresholdComparisonType> ThresholdComparisonType { get; set; }

		public static IconSetElementWrapper FromDXType(IconSetElement se)
		{
			if (se == null)
				return null;

			IconSetElementWrapper result = new IconSetElementWrapper();

			// Both Icon and IconName read the same IconProperty; only their converter type
			// arguments differ.
			result.Icon.AssignFrom(se, IconSetElement.IconProperty);
			result.IconName.AssignFrom(se, IconSetElement.IconProperty);
			result.Threshold.AssignFrom(se, IconSetElement.ThresholdProperty);
			result.ThresholdComparisonType.AssignFrom(se, IconSetElement.ThresholdComparisonTypeProperty);

			return result;
		}

		public IconSetElement ToDXType()
		{
			IconSetElement result = new IconSetElement();

			// The named icon is written first; if it leaves Icon unset, the stored image data is
			// used instead, so a name takes precedence over image data.
			IconName.AssignTo(result, IconSetElement.IconProperty);
			if (result.Icon == null)
			{
				Icon.AssignTo(result, IconSetElement.IconProperty);
			}
			Threshold.AssignTo(result, IconSetElement.ThresholdProperty);
			ThresholdComparisonType.AssignTo(result, IconSetElement.ThresholdComparisonTypeProperty);

			return result;
		}

	}

	public class IconSetFormatWrapper : ConditionalWrapper
	{
		public IconSetFormatWrapper() { }

		public ConditionalValue<IconSetElementWrapper[]> Elements { get; set; }

		public ConditionalValue<ConditionalFormattingValueType> ElementThresholdType { get; set; }

		public ConditionalValue<XlCondFmtIconSetType?> IconSetType { get; set; }

		public ConditionalValue<VerticalAlignment> IconVerticalAlignment { get; set; }

		public static IconSetFormatWrapper FromDXType(IconSetFormat fmt)
		{
			if (fmt == null)
				return null;

			IconSetFormatWrapper result = new IconSetFormatWrapper();

			// A custom mapping is needed because the property holds an IconSetElementCollection,
			// while the wrapper holds an array of element wrappers.
			result.Elements.AssignFrom(fmt
				, IconSetFormat.ElementsProperty
				, (element) =>
				{
					IconSetElementCollection collection = element as IconSetElementCollection;
					// A value that is not an element collection maps to null instead of an array.
					if (!(element is IconSetElementCollection))
						return null;

					// Each element goes through the element wrapper's FromDXType, so a null
					// element stays null in the array.
					return collection.Select(IconSetElementWrapper.FromDXType).ToArray();
				});
			result.ElementThresholdType.AssignFrom(fmt, IconSetFormat.ElementThresholdTypeProperty);
			result.IconSetType.AssignFrom(fmt, IconSetFormat.IconSetTypeProperty);
			result.IconVerticalAlignment.AssignFrom(fmt, IconSetFormat.IconVerticalAlignmentProperty);

			return result;
		}

		public IconSetFormat ToDXType()
		{
			IconSetFormat result = new IconSetFormat();

			Elements.AssignTo(result
				, IconSetFormat.ElementsProperty
				, (o) =>
				{
					// The inverse mapping: each wrapper in the array becomes a new IconSetElement
					// inside a fresh collection, in array order.
					IconSetElementCollection collection = new IconSetElementCollection();
					foreach (IconSetElementWrapper item in o)
					{
						collection.Add(item.ToDXType());
					}
					return collection;
				});
			ElementThresholdType.AssignTo(result, IconSetFormat.ElementThresholdTypeProperty);
			IconSetType.AssignTo(result, IconSetFormat.IconSetTypeProperty);
			IconVerticalAlignment.AssignTo(result, IconSetFormat.IconVerticalAlignmentProperty);

			return result;
		}
	}
}
