/*
 * Keeps one NGettext catalog per culture and answers lookups from the catalog of the active
 * culture. SetCulture chooses a culture, falling back to the default language or to the parent
 * culture. It loads the catalog through LoadCulture and CreateCatalog into the shared dictionary,
 * switches the calling thread's cultures and raises LanguageChanged. The Translate methods read
 * the active catalog under the same lock, so they work only after one SetCulture call has
 * succeeded. Cultures of the default language get a pass-through catalog that returns the source
 * text instead of reading a compiled resource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MelnoTec.Common;
using MelnoTec.DMS;


namespace TorroNix
{
	internal class TranslationInstance : ITranslation
	{
		/// <summary>
		/// Guards the active catalog and culture, so a lookup never sees a half-finished culture
		/// switch.
		/// </summary>
		private readonly object m_LockObject = new object();
		/// <summary>
		/// Cache of loaded catalogs, created lazily by LoadCulture; only cultures whose catalog
		/// could be built are added.
		/// </summary>
		private Dictionary<CultureInfo, NGettext.ICatalog> m_TranslationDic;
		/// <summary>
		/// Null until the first successful SetCulture; every Translate overload throws while it is
		/// null.
		/// </summary>
		private NGettext.ICatalog m_CurrentCatalog;

		private CultureInfo m_CurrentCulture;
		internal CultureInfo CurrentCulture
		{
			get => m_CurrentCulture;
		}

		private void SetCurrentCulture(CultureInfo value)
		{
			m_CurrentCulture = value;
		}

		internal string SelectedLanguage
		{
			// Null before any culture was set, otherwise the culture name such as "de-AT".
			get => CurrentCulture?.Name;
		}

		private EventHandler m_EvLanguageChanged;
		public event EventHandler LanguageChanged
		{
			add
			{
				// Lock-free subscribe: the combined delegate is stored only if the field still
				// holds the value read, otherwise the loop retries with the value another thread
				// wrote.
				EventHandler handler = m_EvLanguageChanged, assumed;
				do
				{
					assumed = handler;
					EventHandler combined = (EventHandler) Delegate.Combine(assumed, value);
					handler = Interlocked.CompareExchange(ref m_EvLanguageChanged, combined, assumed);
				} while (handler != assumed);
			}
			remove
			{
				EventHandler handler = m_EvLanguageChanged, assumed;
				do
				{
					assumed = handler;
					EventHandler remaining = (EventHandler) Delegate.Remove(assumed, value);
					handler = Interlocked.CompareExchange(ref m_EvLanguageChanged, remaining, assumed);
				} while (handler != assumed);
			}
		}

		public void SetCulture(CultureInfo cultureInfo)
		{
			lock (m_LockObject)
			{
				// A null argument keeps an already active culture; only on the very first call
				// does it select the default language.
				var _culture = cultureInfo;
				if (_culture == null)
				{
					if (CurrentCulture != null)
					{
						return;
					}

					_culture = new CultureInfo(TranslationManager.DefaultLanguage);
				}

				if (_culture.Equals(CurrentCulture))
				{
					return;
				}

				cultureInfo = _culture;
	
				var res = LoadCulture(cultureInfo);
				// If a specific culture has no catalog, its parent is tried, e.g. "de-AT" fails,
				// "de" loads, and "de" becomes the active culture.
				if (!res && CultureInfo.GetCultures(CultureTypes.SpecificCultures).Contains(cultureInfo) && LoadCulture(cultureInfo.Parent))
				{
					cultureInfo = cultureInfo.Parent;
					res = true;
				}

				if (res)
				{
					SetCurrentCulture(cultureInfo);
					// The dictionary lookup cannot fail here, because LoadCulture returned true
					// only after adding or finding this key.
					m_CurrentCatalog = m_TranslationDic[CurrentCulture];
					// Only the calling thread's cultures are switched; other threads keep their
					// own.
					Thread.CurrentThread.CurrentCulture = cultureInfo;
					Thread.CurrentThread.CurrentUICulture = cultureInfo;

					// Handlers run while the lock is held; lookups on the same thread still work
					// because the lock is reentrant, while other threads wait.
					m_EvLanguageChanged?.Invoke(this, null);
				}
				else
				{
					Logging.WriteError("Could not set language " + cultureInfo.EnglishName);
				}
			}
		}

		public string Translate(string text)
		{
			lock (m_LockObject)
			{
				if (m_CurrentCatalog == null)
				{
					throw new InvalidOperationException();
				}

				return m_CurrentCatalog.GetString(text);
			}
		}

		public string Translate(string context, string text)
		{
			lock (m_LockObject)
			{
				if (m_CurrentCatalog == null)
				{
					throw new InvalidOperationException();
				}

				return m_CurrentCatalog.GetParticularString(context, text);
			}
		}

		public string TranslatePluralString(string text, string pluralText, long n)
		{
			lock (m_LockObject)
			{
				if (m_CurrentCatalog == null)
				{
					throw new InvalidOperationException();
				}

				return m_CurrentCatalog.GetPluralString(text, pluralText, n);
			}
		}

		public string TranslatePluralString(string context, string text, string pluralText, long n)
		{
			lock (m_LockObject)
			{
				if (m_CurrentCatalog == null)
				{
					throw new InvalidOperationException();
				}

				return m_CurrentCatalog.GetParticularPluralString(context, text, pluralText, n);
			}
		}

		internal bool TranslationsAvailable(CultureInfo lang = null)
		{
			// False when nothing has been loaded yet; a null language then asks whether any
			// catalog exists.
			if (m_TranslationDic == null || !m_TranslationDic.Any())
			{
				return false;
			}

			if (lang == null)
			{
				return true;
			}

			return m_TranslationDic.ContainsKey(lang);
		}

		internal bool LoadCulture(CultureInfo cultureInfo)
		{
			if (cultureInfo == null)
			{
				return false;
			}

			if (m_TranslationDic == null)
			{
				m_TranslationDic = new Dictionary<CultureInfo, NGettext.ICatalog>();
			}

			// An already cached culture counts as loaded, so repeated calls do not rebuild the
			// catalog.
			if (m_TranslationDic.ContainsKey(cultureInfo))
			{
				return true;
			}

			var newCatalog = CreateCatalog(cultureInfo);
			if (newCatalog != null)
			{
				m_TranslationDic.Add(cultureInfo, newCatalog);
			}
			else
			{
				// A failed culture is not cached, so each later call tries again and logs this
				// warning again.
				Logging.WriteWarn("Could not find translation for language " + cultureInfo.EnglishName);
			}

			return newCatalog != null;
		}

		private NGettext.ICatalog CreateCatalog(CultureInfo cultureInfo)
		{
			// Any culture sharing the default two-letter language, e.g. "de-CH", uses the
			// pass-through catalog without reading a resource.
			if (TranslationManager.IsDefaultCulture(cultureInfo))
			{
				return new DefaultCatalog();
			}

			if (string.IsNullOrWhiteSpace(GetResourcePath(cultureInfo)))
			{
				// Translation is not available
				return null;
			}

			// The resource is looked up by the full culture name, and the catalog is built from
			// the stream before the using block disposes it.
			using (Stream mo = Helper.GetResourceFileAsStream("mo", cultureInfo.Name))
			{
				if (mo == null || mo.Length == 0)
				{
					return null;
				}

				return new NGettext.Catalog(mo, cultureInfo);
			}
		}

		private string GetResourcePath(CultureInfo info)
		{
			if (info == null) return null;

			var culture = info.TwoLetterISOLanguageName;
			// Only the two-letter language is used, so "de-AT" and "de" both yield
			// "locale/de/DMSManager.po".
			return $"locale/{culture}/DMSManager.po";
		}

		private sealed class DefaultCatalog : NGettext.ICatalog
		{
			public string GetParticularPluralString(string area, string singular, string plural, long count)
				=> GetPluralString(singular, plural, count);
			public string GetParticularPluralString(string area, string singular, string plural, long count, params object[] args)
				=> GetPluralString(singular, plural, count, args);
			public string GetParticularString(string area, string orig)
				=> GetString(orig);
			public string GetParticularString(string area, string orig, params object[] args)
				=> GetString(orig, args);
			public string GetPluralString(string orig, string plural, long count)
				=> (count > 1) ? plural : orig;
			/// <summary>
			/// With arguments, the chosen form is used as a string.Format pattern, e.g. "{0} files"
			/// with count 3 and args {3} gives "3 files".
			/// </summary>
			public string GetPluralString(string orig, string plural, long count, params object[] args)
				=> string.Format(((count > 1) ? plural : orig), args);
			public string GetString(string orig)
				=> orig;
			public string GetString(string orig, params object[] args)
				=> string.Format(orig, args);
		}
	}
}
