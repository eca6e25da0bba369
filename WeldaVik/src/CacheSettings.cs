/*
 * Reads cache options from a config object and validates them into a settings object. Load
 * requires a name setting and normalizes the page kind against a fixed list. It rejects the
 * section flag unless the enabled flag is also set. When the section flag is set, it builds a
 * date-range filter from a named subsection. Any failed check logs an error and returns null, so
 * callers must check for null. On success the enabled and section flags are written as evaluation
 * variables under the same keys they were read from.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;

internal sealed class CacheSettings
{
	private string name;
	private string directory;
	private bool readOnly;
	private bool temporary;
	private bool cacheEnabled;
	private bool autoRefresh;
	private bool usesSection;
	private string label;
	private DateRangeFilter pageLimits;
	/// <summary>
	/// Defaults to the first allowed kind; Load replaces it with the normalized value.
	/// </summary>
	private string pageKind = PageKinds[0];
	internal CacheSettings()
	{
	}
	/// <summary>
	/// Allowed page kinds; the first entry also serves as the fallback when the setting is absent.
	/// </summary>
	private static string[] PageKinds = new string[]{StringTable.yf(-1086286542), StringTable.yf(-1086286568), StringTable.yf(-1086286553)};
	public string GetName()
	{
		return name;
	}
	public string GetDirectory()
	{
		return directory;
	}
	public void SetDirectory(string value)
	{
		directory = value;
	}
	public bool IsReadOnly()
	{
		return readOnly;
	}
	public bool IsTemporary()
	{
		return temporary;
	}
	public bool IsCacheEnabled()
	{
		return cacheEnabled;
	}
	public bool IsAutoRefresh()
	{
		return autoRefresh;
	}
	public bool UsesSection()
	{
		return usesSection;
	}
	public string GetPageKind()
	{
		return pageKind;
	}
	public string GetLabel()
	{
		return label;
	}
	public DateRangeFilter GetPageLimits()
	{
		return pageLimits;
	}
	internal static CacheSettings Load(IConfig config, EvaluationVars vars)
	{
		if (!config.HasSetting(StringTable.yf(-1086275728)))
		{
			Logging.WriteError(StringTable.yf(-1086263008));
			return null;
		}
		// An absent setting falls back to the first kind, while a present but blank or unlisted
		// value normalizes to null and fails below.
		string kind = NormalizePageKind(config.GetStringSetting(StringTable.yf(-1086262561), PageKinds[0]));
		if (string.IsNullOrEmpty(kind))
		{
			Logging.WriteError(StringTable.yf(-1086262535));
			return null;
		}
		bool enabled = config.GetBoolSetting(StringTable.yf(-1086262678), false);
		bool withSection = config.GetBoolSetting(StringTable.yf(-1086262659), false);
		// The section flag is only accepted together with the enabled flag.
		if (withSection && !enabled)
		{
			Logging.WriteError(StringTable.yf(-1086262772));
			return null;
		}
		bool refresh = config.GetBoolSetting(StringTable.yf(-1086262292), false);
		DateRangeFilter limits = null;
		if (withSection)
		{
			limits = LoadDateRange(config, StringTable.yf(-1086262277));
			if (limits == null)
			{
				Logging.WriteError(StringTable.yf(-1086262383));
				return null;
			}
		}
		// Written only after every check has passed, so a rejected config leaves the variables
		// unchanged.
		ImportExtensions.SetVariable(vars, StringTable.yf(-1086262678), enabled);
		ImportExtensions.SetVariable(vars, StringTable.yf(-1086262659), withSection);
		return new CacheSettings(){name = config.GetStringSetting(StringTable.yf(-1086275728)), directory = config.GetStringSetting(StringTable.yf(-1086262449), string.Empty), readOnly = config.GetBoolSetting(StringTable.yf(-1086262436), false), temporary = config.GetBoolSetting(StringTable.yf(-1086262409), false), cacheEnabled = enabled, autoRefresh = refresh, usesSection = withSection, pageKind = kind, label = config.GetStringSetting(StringTable.yf(-1086262518), string.Empty), pageLimits = limits};
	}
	private static DateRangeFilter LoadDateRange(IConfig config, string sectionName)
	{
		if (config.HasSection(sectionName))
		{
			IConfig section = config.GetSection(sectionName);
			DateRangeFilter filter = new DateRangeFilter();
			if (section.HasSetting(StringTable.yf(-1086262504)))
			{
				filter.SetDateExpression(section.GetStringSetting(StringTable.yf(-1086262504)));
			}
			// Negative offsets are clamped to zero, e.g. -3 days becomes 0.
			filter.SetDaysOffset(System.Math.Max(section.GetIntSetting(StringTable.yf(-1086262491), 0), 0));
			filter.SetMonthsOffset(System.Math.Max(section.GetIntSetting(StringTable.yf(-1086262482), 0), 0));
			filter.SetYearsOffset(System.Math.Max(section.GetIntSetting(StringTable.yf(-1086262467), 0), 0));
			// A filter with no expression and all offsets at zero counts as empty and yields null,
			// which makes Load fail.
			if (!string.IsNullOrEmpty(filter.GetDateExpression()) || filter.GetDaysOffset() > 0 || filter.GetMonthsOffset() > 0 || filter.GetYearsOffset() > 0)
			{
				return filter;
			}
		}
		return null;
	}
	private static string NormalizePageKind(string value)
	{
		CacheSettings.KeyMatcher matcher = new CacheSettings.KeyMatcher();
		matcher.Value = value;
		if (string.IsNullOrEmpty(matcher.Value))
		{
			return null;
		}
		// Matches compares exactly, so this trimming and lowercasing decide which spellings are
		// accepted.
		matcher.Value = matcher.Value.Trim().ToLower();
		if (System.Linq.Enumerable.Any<string>(PageKinds, new System.Func<string, bool>(matcher.Matches)))
		{
			return matcher.Value;
		}
		return null;
	}
	private sealed class KeyMatcher
	{
		public string Value;
		public KeyMatcher()
		{
		}
		internal bool Matches(string candidate)
		{
			return candidate.Equals(Value);
		}
	}
}
