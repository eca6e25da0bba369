/*
 * Decides which language the client shows and installs the matching translation instance behind
 * tr.Instance. Initialize and RefreshLanguage first store the language settings read from a JSON
 * settings string into the configuration, then apply fixed priority rules: a language pushed by
 * the server, then the local setting, then the operating system UI culture. SetLanguage maps the
 * chosen name to a supported culture or the fallback, and either switches the existing instance or
 * creates a TranslationInstance. The debug marker swaps in a DebugTranslationInstance and
 * remembers the previous instance so it can be restored.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using MelnoTec.Common;
using MelnoTec.DMS;
using TorroNix.Config;
using TorroNix.Properties;
using Newtonsoft.Json.Linq;

namespace TorroNix
{
	public class TranslationManager : Singleton<TranslationManager>
	{
		#region Language definitions

		/// <summary>
		/// The empty entry stands for automatic selection and becomes the invariant culture in
		/// SupportedCultures.
		/// </summary>
		public static readonly string[] SupportedLanguages = new[]
		{
			string.Empty, "de", "en"
		};
		public static readonly string DebugLanguage = "--DEBUG--";
		public static readonly string AutoSelectLanguage = string.Empty;

		public static readonly string DefaultLanguage = "de";
		public static readonly string FallbackLanguage = "en";

		private static CultureInfo m_DefaultCulture = new CultureInfo(DefaultLanguage);
		private static CultureInfo m_FallbackCulture = new CultureInfo(FallbackLanguage);

		/// <summary>
		/// Holds the invariant culture plus "de" and "en"; SetLanguage matches requested cultures
		/// against these, including parent relations.
		/// </summary>
		private static CultureInfo[] SupportedCultures = SupportedLanguages.Where(lang => lang.Equals(DebugLanguage) == false).Select(lang => new CultureInfo(lang)).ToArray();

		#endregion

		#region Public Properties

		public static bool LanguageChangedByServer
		{
			get
			{
				// The server counts as having changed the language only if it pushed a concrete
				// name, not auto-select, that differs from the active one.
				var sw = ConfigManager.Instance.General.Languages?.Value?.PushedClientLanguage;
				if (string.IsNullOrWhiteSpace(sw))
				{
					return false;
				}

				return sw != AutoSelectLanguage && sw != CurrentLanguage;
			}
		}

		public static string CurrentLanguage
		{
			get
			{
				// Before any instance exists, the default language is reported; a
				// TranslationInstance that has no culture yet reports null.
				if (tr.Instance == null)
				{
					return DefaultLanguage;
				}

				if (tr.Instance is TranslationInstance asInstance)
				{
					return asInstance.SelectedLanguage;
				}

				if (tr.Instance is DebugTranslationInstance)
				{
					return DebugLanguage;
				}

				return string.Empty;
			}
		}

		public static CultureInfo CurrentCulture
		{
			get
			{
				if (tr.Instance == null)
				{
					return m_DefaultCulture;
				}

				if (tr.Instance is TranslationInstance asInstance)
				{
					return asInstance.CurrentCulture;
				}

				// For any other instance type the calling thread's culture is returned.
				return Thread.CurrentThread.CurrentCulture;
			}
		}


		/// <summary>The text in the current language (a setting's display name).</summary>
		public static string _(string text) => tr._(text);

		public static bool IsDefaultCulture(CultureInfo ci)
		{
			// Only the two-letter code is compared, so "de-CH" and "de" both count as the default
			// culture.
			return ci.TwoLetterISOLanguageName.Equals(DefaultLanguage);
		}

		public static bool IsFallbackCulture(CultureInfo ci)
		{
			return ci.TwoLetterISOLanguageName.Equals(FallbackLanguage);
		}
		#endregion

		/// <summary>
		/// The instance that was active before the debug language was chosen, kept so it can be
		/// restored.
		/// </summary>
		private ITranslation m_LastInstance;

		private bool m_LanguageChangedWarningActive = true;
		public void DisableLanguageChangedWarning()
		{
			m_LanguageChangedWarningActive = false;
		}
		public bool LanguageChangedWarningActive
		{
			get => m_LanguageChangedWarningActive;
		}

		private bool m_LanguageRefreshDisabled = false;
		public void DisableLanguageChange()
		{
			m_LanguageRefreshDisabled = true;
		}

		public void Initialize()
		{
			// The stored default settings are applied before choosing a language, so the choice
			// can see a language pushed by the server.
			SetLanguageListAndRequest(TorroNix.Properties.Settings.Default.LastReceivedDefaultSettings);
			SetLanguageByCommonRules();
		}

		public void RefreshLanguage(string config)
		{
			if (!string.IsNullOrWhiteSpace(config))
			{
				SetLanguageListAndRequest(config);
			}

			// Re-selection happens at most once: the flag is set afterwards, so later calls only
			// update the language list, and DisableLanguageChange blocks it entirely.
			if (!m_LanguageRefreshDisabled)
			{
				SetLanguageByCommonRules();
			}

			m_LanguageRefreshDisabled = true;
		}

		private void SetLanguageListAndRequest(string setting)
		{
			var converter = new LanguageSettingsValueConverter();
			var defaultLanguageSettings = new LanguageSettings();

			// A blank, unparsable or incomplete setting leaves fresh default LanguageSettings,
			// which still overwrite the stored value and are saved.
			if (!string.IsNullOrWhiteSpace(setting))
			{
				try
				{
					// The value sits at the path [general section name][languages entry
					// name]["Value"], and the string found there is parsed by the converter.
					var node = JToken.Parse(setting)?[ConfigManager.Instance.General.Name]?[ConfigManager.Instance.General.Languages.Name];
					if (node?["Value"] != null)
					{
						var read = converter.FromString(node.Value<string>("Value"), null);
						if (read != null)
						{
							defaultLanguageSettings = read;
						}
					}
				}
				catch (Exception ex)
				{
					Logging.WriteException(ex);
				}
			}

			ConfigManager.Instance.General.Languages.Value = defaultLanguageSettings;
			ConfigManager.Instance.Save();
		}

		private void SetLanguageByCommonRules()
		{
			// Priority: pushed language, then local language, then the operating system UI culture
			// whenever a level is blank or set to auto-select.
			var pushedLanguage = ConfigManager.Instance.General.Languages?.Value?.PushedClientLanguage;
			if (string.IsNullOrWhiteSpace(pushedLanguage) || pushedLanguage.Equals(AutoSelectLanguage))
			{
				var localLanguage = ConfigManager.Instance.General.LocalLanguage?.Value;
				if (string.IsNullOrWhiteSpace(localLanguage) || localLanguage.Equals(AutoSelectLanguage))
				{
					localLanguage = CultureInfo.CurrentUICulture.Name;
				}

				SetLanguage(localLanguage);
			}
			else
			{
				SetLanguage(pushedLanguage);
			}
		}

		private void SetLanguage(string sw)
		{
			CultureInfo culture;
			if (string.IsNullOrWhiteSpace(sw))
			{
				// Callers always pass a name; SetLanguageByCommonRules falls back to the UI
				// culture name before calling.
				throw new InvalidOperationException();
			}

			if (sw.Equals(DebugLanguage))
			{
				m_UseDebugTranslationLanguage();

				return;
			}

			culture = new CultureInfo(sw);

			// The invariant culture, e.g. from an empty UI culture name, is shown in the default
			// language.
			if (culture.Equals(CultureInfo.InvariantCulture))
			{
				culture = m_DefaultCulture;
			}
			// A culture is kept if it or its parent matches a supported culture; e.g. "de-AT"
			// matches "de" through its parent, while "fr-FR" falls back to "en".
			if (!SupportedCultures.Any(c => c.Equals(culture) || c.Parent.Equals(culture) || c.Equals(culture.Parent)))
			{
				culture = m_FallbackCulture;
			}

			// An existing non-debug instance is switched in place; otherwise a new instance is
			// installed only if a catalog for the culture could be loaded, and tr.Instance stays
			// as it was when none could.
			if (tr.Instance != null && !(tr.Instance is DebugTranslationInstance))
			{
				tr.Instance.SetCulture(culture);
			}
			else
			{
				var instance = new TranslationInstance();
				instance.LoadCulture(culture);
				if (instance.TranslationsAvailable(culture))
				{
					tr.Instance = instance;
					instance.SetCulture(culture);
				}
			}

			ConfigManager.Instance.SaveLanguage();
		}

		private void m_UseDebugTranslationLanguage()
		{
			if (tr.Instance != null)
			{
				m_LastInstance = tr.Instance;
			}

			tr.Instance = new DebugTranslationInstance();
			// A null culture lets the debug instance pick its own starting culture.
			tr.Instance.SetCulture(null);
		}

		private void m_UseLastTranslationLanguage()
		{
			if (m_LastInstance != null)
			{
				tr.Instance = m_LastInstance;
				// The restored instance is switched to the client language currently stored in the
				// settings.
				tr.Instance.SetCulture(new CultureInfo(Helper.GetLanguageSettings().ClientLanguage));
				return;
			}

			tr.Instance = null;
		}
	}
}
