/*
 * Keeps an icon lookup with four dictionaries: system icons by primary name and by alternative
 * name, and custom icons likewise. The static constructor builds each private dictionary, exposes
 * it through a read-only public wrapper, and then registers every entry of IconRegistry.Icons as a
 * system icon. Later calls to RegisterCustomIcon fill only the custom maps.
 */
namespace MelnoTec.Common.WPF
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Windows;
	using MelnoTec.SME;


	public static class Icons
	{

		#region Private fields

		private static Dictionary<string, IconInfo> systemIcons;

		/// <summary>
		/// Alternative names are kept apart from primary names, so one string can key different
		/// icons in the two maps.
		/// </summary>
		private static Dictionary<string, IconInfo> systemIconsAlternativeName;

		private static Dictionary<string, IconInfo> customIcons;

		private static Dictionary<string, IconInfo> customIconsAlternativeName;

		public static readonly IconInfo EmptyIcon = new IconInfo(Icon.EmptyIcon) { Path =  string.Empty};
		
		#endregion Private fields

		#region Constructors
		static Icons()
		{
			systemIcons = new Dictionary<string, IconInfo>();
			// ReadOnlyDictionary wraps the dictionary rather than copying it, so icons registered
			// later still show through the public property.
			SystemIcons = new ReadOnlyDictionary<string, IconInfo>(systemIcons);

			customIcons = new Dictionary<string, IconInfo>();
			CustomIcons = new ReadOnlyDictionary<string, IconInfo>(customIcons);

			systemIconsAlternativeName = new Dictionary<string, IconInfo>();
			SystemIconsAlternativeName = new ReadOnlyDictionary<string, IconInfo>(systemIconsAlternativeName);

			customIconsAlternativeName = new Dictionary<string, IconInfo>();
			CustomIconsAlternativeName = new ReadOnlyDictionary<string, IconInfo>(customIconsAlternativeName);

			// Runs once, on first use of Icons, after all four dictionaries exist, because
			// RegisterSystemIcon writes into them.
			foreach (var icon in IconRegistry.Icons)
			{
				RegisterSystemIcon(icon);
			}
		}

		#endregion Constructors
		internal static void RegisterSystemIcon(IconInfo icon)
		{
			// Indexer assignment replaces an earlier icon of the same name instead of throwing, so
			// the last registration wins.
			systemIcons[icon.Name] = icon;

			// With no alternative names, the icon is found only under its primary name.
			if (icon.AlternativeNames != null)
			{
				foreach (var names in icon.AlternativeNames)
				{
					systemIconsAlternativeName[names] = icon;
				}
			}
		}

		/// <summary>
		/// Adds customized icon.
		/// </summary>
		/// <param name="icon">Icon</param>
		public static void RegisterCustomIcon(IconInfo icon)
		{
			// Custom icons go to their own maps, so a custom icon never replaces a system icon of
			// the same name.
			customIcons[icon.Name] = icon;
			if (icon.AlternativeNames != null)
			{
				foreach (var names in icon.AlternativeNames)
				{
					customIconsAlternativeName[names] = icon;
				}
			}
		}

		/// <summary>
		/// Gets IconInfos
		/// </summary>
		public static ReadOnlyDictionary<string, IconInfo> SystemIcons { get; private set; }

		/// <summary>
		/// Gets IconInfos with alternative name
		/// </summary>
		public static ReadOnlyDictionary<string, IconInfo> SystemIconsAlternativeName { get; private set; }

		/// <summary>
		/// Gets customized IconInfos
		/// </summary>
		public static ReadOnlyDictionary<string, IconInfo> CustomIcons { get; private set; }

		/// <summary>
		/// Gets customized IconInfos with alternative name.
		/// </summary>
		public static ReadOnlyDictionary<string, IconInfo> CustomIconsAlternativeName { get; private set; }

		/// <summary>
		/// Names of icons the ERP plug-in (026) shows by name.
		/// </summary>
		public const string Add = "Add", View = "View", Group = "Group", BlackBox = "BlackBox";
	}
}
