/*
 * Extension methods over IConfig's one-argument string lookup that turn a missing or empty value
 * into a default, a boolean or a split list. Each calls GetStringSetting(key) once and interprets
 * the raw text.
 */
using System;
namespace MelnoTec.Common
{
	public static class IConfigExt
	{
		public static bool HasSetting(this IConfig config, string key)
		{
			return config.GetStringSetting(key) != null;
		}

		public static string GetStringSetting(this IConfig config, string key, string def)
		{
			string text = config.GetStringSetting(key);
			// Only null means unset here, so an empty string is returned as is.
			if (text != null)
			{
				return text;
			}
			return def;
		}

		public static string GetStringSettingNonEmpty(this IConfig config, string key, string def)
		{
			string text = config.GetStringSetting(key);
			if (string.IsNullOrEmpty(text))
			{
				return def;
			}
			return text;
		}
		public static bool GetBoolSetting(this IConfig config, string key)
		{
			return IConfigExt.GetBoolSetting(config, key, false);
		}

		public static bool GetBoolSetting(this IConfig config, string key, bool def)
		{
			string text = config.GetStringSetting(key);
			if (string.IsNullOrEmpty(text))
			{
				return def;
			}
			// Two exact, case-sensitive matches against resolved strings are tried before any
			// lowercasing.
			if (text == StringResolver.GetString(1872753732))
			{
				return true;
			}
			if (text == StringResolver.GetString(1872753909))
			{
				return false;
			}
			text = text.ToLower();
			// Only the first letter decides, e.g. "Yes" gives 'y' and so true, while "off" gives
			// 'o' and falls through to def.
			if (text[0] == 'y' || text[0] == 'j' || text[0] == 't')
			{
				return true;
			}
			if (text[0] == 'n' || text[0] == 'f')
			{
				return false;
			}
			return def;
		}
		public static string[] GetSplitListSetting(this IConfig config, string key, char splitOn)
		{
			string text = config.GetStringSetting(key);
			if (string.IsNullOrEmpty(text))
			{
				return new string[0];
			}
			// Empty pieces are dropped, so "a,,b" split on ',' gives ["a","b"].
			return text.Split(new char[] { splitOn }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
