/*
 * Declares the general client settings as IniConfigValue entries, each built in the constructor
 * with a display text, a key and a default. It also provides two lazily cached language lists used
 * as choices. The collection, language-settings and preview entries pass their own converter,
 * while the other entries pass none.
 */
using MelnoTec.Common;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorroNix.Config
{
  class GeneralConfigGroup : ConfigGroup
  {
    /// <summary>
    /// Filled on the first read of AllClientLanguages and reused afterwards, so later changes to
    /// SupportedLanguages are not seen.
    /// </summary>
    static private string[] m_allLanguages = null;
    static public string[] AllClientLanguages
    {
      get
      {
        if (m_allLanguages == null)
        {
          m_allLanguages = TranslationManager.SupportedLanguages;
        }

        return m_allLanguages;
      }
    }

    static private string[] m_appLanguages = null;
    static public string[] AllApplicationLanguages
    {
      get
      {
        if (m_appLanguages == null)
        {
          // The auto-select entry comes first. Union keeps order and drops duplicates, so a
          // culture name equal to it is not listed twice. Specific and neutral cultures are sorted
          // by DisplayName only once, and that cached order is kept even if the display culture
          // later changes.
          m_appLanguages = new string[] { TranslationManager.AutoSelectLanguage }.Union(
            System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures | System.Globalization.CultureTypes.NeutralCultures)
            .OrderBy(a => a.DisplayName)
            .Select(a => a.Name))
           .ToArray();
        }

        return m_appLanguages;
      }
    }

    public GeneralConfigGroup(IGroupParent parent, string name, IniConfig config) : base(parent, name)
    {
      // Each entry receives this group, a display text, the same config, the "General" string, its
      // own key string and a default.
      ExtendedLogging = new IniConfigValue<bool>(this, TranslationManager._("Extended logging for troubleshooting"), config, "General", "ExtendedLogging", false);
      ShowNotifications = new IniConfigValue<bool>(this, TranslationManager._("Show notifications on errors or timeouts"), config, "General", "ShowNotifications", false);
      NotificationInterval = new IniConfigValue<TimeSpan>(this, TranslationManager._("Notification interval"), config, "General", "NotificationInterval", TimeSpan.FromMinutes(5));
      SoftwareRendering = new IniConfigValue<bool>(this, TranslationManager._("Software display rendering"), config, "General", "SoftwareRendering", false);

      // The default list is DefaultPreferOpen split on ';', giving 12 extensions from .pdf to
      // .msg. PreferOpenValueConverter handles the collection.
      PreferOpen = new IniConfigValue<ObservableCollection<string>>(this, TranslationManager._("Perfer to open in browser or other viewers"), config, "General", "PreferOpen",
        new ObservableCollection<string>((DefaultPreferOpen).Split(';')), new PreferOpenValueConverter());

      LocalLanguage = new IniConfigValue<string>(this, TranslationManager._("Local client language"), config, "General", "LocalLanguage", TranslationManager.AutoSelectLanguage);
      // A new LanguageSettings instance serves as the default, converted by
      // LanguageSettingsValueConverter.
      Languages = new IniConfigValue<LanguageSettings>(this, TranslationManager._("Client language settings"), config, "General", "Languages", new LanguageSettings(), new LanguageSettingsValueConverter());
      
      EnableResultsHighlighting = new IniConfigValue<bool>(this, TranslationManager._("Enable search results highlighting"), config, "General", "EnableResultsHighlighting", true);
      GotoFirstResult = new IniConfigValue<bool>(this, TranslationManager._("Jump to first search result"), config, "General", "GotoFirstResult", true);

      PreviewType = new IniConfigValue<ConfigPreviewType>(this, TranslationManager._("Preview Mode"), config, "General", "PreviewType", ConfigPreviewType.PreferAttached, new PreviewTypeValueConverter());
    }
    /// <summary>
    /// This must stay a ';'-separated list, because the constructor splits it on that character to
    /// build the PreferOpen default.
    /// </summary>
    public const string DefaultPreferOpen = ".pdf;.dot;.dotx;.dotm;.xlt;.xltx;.xltm;.pot;.potx;.potm;.eml;.msg";

    /// <summary>
    /// Eight intervals from one minute to one hour. The five-minute NotificationInterval default is
    /// among them.
    /// </summary>
    public static TimeSpan[] NotificatonTimeSpans = new TimeSpan[] { TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(60) };

    /// <summary>
    /// These setters are private and only the constructor assigns them, so each entry object stays
    /// the same for the life of the group.
    /// </summary>
    public IniConfigValue<bool> ExtendedLogging { get; private set; }
    public IniConfigValue<bool> ShowNotifications { get; private set; }
    public IniConfigValue<TimeSpan> NotificationInterval { get; private set; }
    public IniConfigValue<ConfigPreviewType> PreviewType { get; private set; }
    public IniConfigValue<bool> SoftwareRendering { get; private set; }

    public IniConfigValue<ObservableCollection<string>> PreferOpen { get; private set; }

    public IniConfigValue<string> LocalLanguage { get; private set; }

    public IniConfigValue<LanguageSettings> Languages { get; private set; }
    public IniConfigValue<bool> EnableResultsHighlighting { get; private set; }
    public IniConfigValue<bool> GotoFirstResult { get; private set; }
  }
}
