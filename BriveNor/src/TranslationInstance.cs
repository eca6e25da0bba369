/*
 * Provides a single process-wide gettext translator built on NGettext catalogs, which are loaded
 * from embedded .mo resources and keyed by neutral culture. Initialize creates the instance if
 * needed and loads the supported cultures. It then reads an optional Language from a JSON config
 * file under ApplicationData and selects a culture. The first loaded match wins, in the order
 * configured language, UI culture, "en", then the "de" fallback. Only after that is the instance
 * handed to tr.Instance. The Translate methods throw until SetCulture has chosen a catalog, and
 * SetCulture raises LanguageChanged after each successful switch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using MelnoTec.Common;
using MelnoTec.DMS;
using NGettext;
using Newtonsoft.Json;

namespace BriveNor
{
    internal class TranslationInstance : ITranslation
    {
        static readonly CultureInfo m_defaultCulture = new CultureInfo("en");
        static readonly CultureInfo m_fallbackCulture = new CultureInfo("de");
        static readonly CultureInfo[] m_supportedCultures = new[]
        {
            new CultureInfo("de"),
            new CultureInfo("en")
        };

        /// <summary>
        /// Keys are neutral cultures. The constructor seeds the fallback with an empty Catalog that
        /// has no .mo data, so the fallback is always present as a key.
        /// </summary>
        private Dictionary<CultureInfo, ICatalog> m_translationCats;
        private ICatalog m_currentTranslationCat;
        private CultureInfo m_currentCulture;

        static TranslationInstance m_instance;

        private TranslationInstance()
        {
            m_translationCats = new Dictionary<CultureInfo, ICatalog>();
            m_translationCats.Add(m_fallbackCulture, new Catalog(m_fallbackCulture));
            m_currentTranslationCat = null;
            m_currentCulture = null;
        }

        internal static TranslationInstance Instance
        {
            get
            {
                // The first access runs the whole of Initialize, which includes reading the config
                // file.
                if (m_instance == null)
                    Initialize();
                return m_instance;
            }
        }

        internal static void Initialize()
        {
            if (m_instance == null)
                m_instance = new TranslationInstance();

            // A culture that is already keyed is skipped, and that includes the fallback added by
            // the constructor. Calling Initialize again keeps the existing instance and its
            // catalogs and only picks the culture again.
            foreach (var cul in m_supportedCultures)
                if (!(m_instance.LoadedCultures?.Contains(cul) ?? false))
                    m_instance.LoadCulture(cul);

            var ci = System.Globalization.CultureInfo.CurrentUICulture;

            // A specific culture is reduced to its parent, so "de-AT" becomes "de" and matches the
            // neutral keys.
            if (!ci.IsNeutralCulture)
                ci = ci.Parent;

            string confLanguage = string.Empty;
            try
            {		
				OfficeAddinConfiguration confJSON = new OfficeAddinConfiguration();
				string str = ReadStringSetting();

                // A missing or unreadable file yields null and is skipped. Malformed JSON throws
                // and is logged. In both cases confLanguage stays empty.
                if (!string.IsNullOrEmpty(str))
                {
                    confJSON = JsonConvert.DeserializeObject<OfficeAddinConfiguration>(str);
                    confLanguage = confJSON?.Language ?? string.Empty;
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }

            Logging.WriteInfo("Config Language: " + confLanguage);
            foreach (var lang in m_instance.LoadedCultures)
                Logging.WriteInfo("Loaded: " + lang.Name);

            // The match is on the exact Name of a loaded neutral culture, so "en" matches but
            // "en-US" does not.
            if (!string.IsNullOrEmpty(confLanguage) && (m_instance.LoadedCultures?.Any(lc => (lc.Name == confLanguage)) ?? false))
            {
                m_instance.SetCulture(m_instance.LoadedCultures.First(lc => (lc.Name == confLanguage)));
            }
            else if (m_instance.LoadedCultures?.Contains(ci) ?? false)
            {
                m_instance.SetCulture(ci);
            }
            else if (m_instance.LoadedCultures?.Contains(m_defaultCulture) ?? false)
            {
                m_instance.SetCulture(m_defaultCulture);
            }
            else
            {
                m_instance.SetCulture(m_fallbackCulture);
            }

            // Handed to tr only now that a catalog is chosen: until then Translate throws.
            tr.Instance = m_instance;
        }

        private static string ReadStringSetting()
        {
            string result;

            try
            {
                result = File.ReadAllText(GetLocalConfFilePath());
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                result = null;
            }
            return result;
        }
		
		internal static string GetLocalConfFilePath()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // For example, %AppData%\<ApplicationCompany>\MelveVo\office_addin.conf.
            path = (path + System.IO.Path.DirectorySeparatorChar + UtilityFunctions.ApplicationCompany + System.IO.Path.DirectorySeparatorChar + "MelveVo" + System.IO.Path.DirectorySeparatorChar + "office_addin.conf");
            return path;
        }

        internal CultureInfo CurrentCulture
        {
            get
            {
                // Until the first successful SetCulture this returns the fallback culture, even
                // though Translate still throws at that point.
                return m_currentCulture ?? m_fallbackCulture;
            }
        }

        internal CultureInfo[] LoadedCultures
        {
            get
            {
                return m_translationCats.Keys.ToArray();
            }
        }

        internal bool LoadCulture(CultureInfo ci)
        {
            // Null and the invariant culture count as success but add no catalog, so SetCulture
            // then finds no key for them and keeps the current culture.
            if (ci == null || ci.Equals(CultureInfo.InvariantCulture))
                return true;

            if (!ci.IsNeutralCulture)
                ci = ci.Parent;
            if (m_translationCats.ContainsKey(ci))
                return true;

            try
            {
                // The resource looked up is "translation_<two-letter code>.mo". A missing or
                // zero-length stream still returns true but adds nothing.
                using (Stream stream = GetResource("translation.mo", ci.TwoLetterISOLanguageName))
                    if (stream != null && stream.Length != 0L)
                        m_translationCats.Add(ci, new Catalog(stream, ci));

                return true;
            }
            catch (Exception ex)
            {
                // A stream that cannot be read or parsed as a catalog is logged, and false is
                // returned.
                Logging.WriteError(String.Format("Unable to load translation for culture '{0}': {1}", ci.TwoLetterISOLanguageName, ex.Message), ex);
                return false;
            }
        }

        /// <summary>
        /// Raised after the current catalog and culture have both been updated, with this as sender
        /// and null as args.
        /// </summary>
        public event EventHandler LanguageChanged;

        public void SetCulture(CultureInfo cultureInfo)
        {
            Logging.WriteInfo("SetCulture " + cultureInfo?.Name);

            if (cultureInfo == null)
                cultureInfo = m_fallbackCulture;

            // Catalogs are keyed by neutral cultures, as in LoadCulture: "de-AT" takes the "de" one.
            if (!cultureInfo.IsNeutralCulture)
                cultureInfo = cultureInfo.Parent;

            // If loading fails or finds no catalog (no resource, the invariant culture), the
            // current culture and catalog stay unchanged and LanguageChanged is not raised.
            if (!m_translationCats.ContainsKey(cultureInfo))
                if (!LoadCulture(cultureInfo) || !m_translationCats.ContainsKey(cultureInfo))
                    return;

            m_currentTranslationCat = m_translationCats[cultureInfo];
            m_currentCulture = cultureInfo;
            LanguageChanged?.Invoke(this, null);
        }

        public string Translate(string text)
        {
            if (m_currentTranslationCat == null)
                throw new InvalidOperationException();

            return m_currentTranslationCat.GetString(text);
        }

        public string Translate(string context, string text)
        {
            if (m_currentTranslationCat == null)
                throw new InvalidOperationException();

            return m_currentTranslationCat.GetParticularString(context, text);
        }

        public string TranslatePluralString(string text, string pluralText, long n)
        {
            if (m_currentTranslationCat == null)
                throw new InvalidOperationException();

            // n selects the plural form according to the current catalog's plural rules.
            return m_currentTranslationCat.GetPluralString(text, pluralText, n);
        }

        public string TranslatePluralString(string context, string text, string pluralText, long n)
        {
            if (m_currentTranslationCat == null)
                throw new InvalidOperationException();

            return m_currentTranslationCat.GetParticularPluralString(context, text, pluralText, n);
        }

        private static System.IO.Stream GetResource(string fileName, string language)
        {
            if (String.IsNullOrWhiteSpace(fileName))
                return null;

            fileName = fileName.Trim();

            string resourceFileName = fileName;
            if (!String.IsNullOrWhiteSpace(language))
            {
                // Inserts "_language" before the last extension, so ("translation.mo", "de") gives
                // "translation_de.mo". A name with no dot, or one ending in a dot, gets the suffix
                // appended, so "file." becomes "file._de".
                int idx = fileName.LastIndexOf('.');
                if (idx >= 0 && idx < fileName.Length - 1)
                    resourceFileName = fileName.Substring(0, idx) + "_" + language + fileName.Substring(idx);
                else
                    resourceFileName = fileName + "_" + language;
            }
            resourceFileName = "BriveNor.Resources." + resourceFileName;

            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var fileNames = assembly.GetManifestResourceNames();
            // The name is compared without regard to case against every manifest resource name,
            // and the stream of the first match is returned; if nothing matches, the result is
            // null.
            for (int i = 0; i < fileNames.Length; ++i)
                if (String.Compare(resourceFileName, fileNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                    return assembly.GetManifestResourceStream(fileNames[i]);

            return null;
        }
    }
}
