/*
 * Persists settings in one XmlConfig instance and exposes them through static accessors guarded by
 * a single lock. Six sections are each kept as a JSON string under its own setting key: server
 * configs, free key/value settings, translation infos, menu view configs, views and pivot view
 * states. Each section is loaded into a dictionary on first access and then stays in memory; four
 * of them are nested by server URI and then item id. Every mutating call changes the in-memory
 * dictionary and then calls _SaveConfig, which re-serializes and writes all six sections together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal static class ConfigHelper
    {
        /// <summary>
        /// Created lazily by the Config property; every other member, including the lazy loaders
        /// and _SaveConfig, reaches the settings through that property rather than this field.
        /// </summary>
        private static MelnoTec.Common.XmlConfig _config;
        /// <summary>
        /// One lock for the whole class. A public method may lock and then read a lazy property
        /// that locks again; this works because C# locks can be re-entered by the thread that
        /// already holds them.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Each cache stays null until its _Internal… property first loads it. No shown code sets
        /// it back to null, so a section is read from the settings at most once per process.
        /// </summary>
        private static Dictionary<string, ServerConfig> _serConfig = null;
        private static Dictionary<string, string> _configuration = null;
        private static Dictionary<string, Dictionary<string, TranslationInfo>> _translationInfo = null;
        private static Dictionary<string, Dictionary<string, MenuViewConfig>> _viewConfig = null;
        private static Dictionary<string, Dictionary<string, ViewWrapper>> _views = null;
        private static Dictionary<string, Dictionary<string, Pivot.PivotViewState>> _pivotViewConfig = null;

        public static MelnoTec.Common.IConfig Config
        {
            get
            {
                lock (_sync)
                {
                    if (ConfigHelper._config == null)
                    {
                        // The path joins the folder from Helper.MelveVo.GetConfigPath() with the
                        // second part given by the w.bcm call.
                        string path = MelnoTec.Common.UtilityFunctions.PathFileCombine(Helper.MelveVo.GetConfigPath(), w.bcm(-643501873));
                        ConfigHelper._config = new MelnoTec.Common.XmlConfig(path, 30);
                        // Reads one setting as a probe right after construction. If that read
                        // throws, the path is logged and the file is deleted, but the XmlConfig
                        // instance created above stays cached and is returned.
                        try
                        {
                            ConfigHelper._config.GetStringSetting(w.bcm(-643501893));
                        }
                        catch (Exception)
                        {
                            MelnoTec.Common.Logging.WriteInfo(w.bcm(-643501907) + path + w.bcm(-643501927), Array.Empty<object>());
                            System.IO.File.Delete(path);
                        }
                    }
                    return ConfigHelper._config;
                }
            }
        }

        /// <summary>
        /// Server configs keyed by server id, as used by GetServerConfig and SaveServerConfig.
        /// </summary>
        private static Dictionary<string, ServerConfig> _InternalServerConfig
        {
            get
            {
                lock (_sync)
                {
                    if (ConfigHelper._serConfig == null)
                    {
                        Dictionary<string, ServerConfig> dictionary = new Dictionary<string, ServerConfig>();
                        // The field is assigned before parsing, so a missing setting or a parse
                        // error leaves an empty dictionary and the load is not retried. A later
                        // _SaveConfig then writes that empty dictionary back under the same key.
                        ConfigHelper._serConfig = dictionary;
                        try
                        {
                            string stringSetting = ConfigHelper.Config.GetStringSetting(w.bcm(-643501961));
                            if (!string.IsNullOrEmpty(stringSetting))
                            {
                                // DeserializeObject returns null for a stored JSON null; the ??
                                // keeps the empty dictionary in that case.
                                ConfigHelper._serConfig = (Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, ServerConfig>>(stringSetting) ?? dictionary);
                            }
                        }
                        catch (Exception ex)
                        {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }
                    return ConfigHelper._serConfig;
                }
            }
        }

        /// <summary>
        /// Returns the cached entry, or a new ServerConfig that is not added to the cache, so
        /// changes to it persist only when passed to SaveServerConfig. A null serverId makes
        /// Dictionary.ContainsKey throw ArgumentNullException.
        /// </summary>
        public static ServerConfig GetServerConfig(string serverId)
        {
            lock (_sync)
            {
                if (ConfigHelper._InternalServerConfig.ContainsKey(serverId))
                {
                    return ConfigHelper._InternalServerConfig[serverId];
                }
                return new ServerConfig();
            }
        }

        /// <summary>
        /// A null cfg removes the server's entry; otherwise the entry is added or replaced.
        /// </summary>
        public static void SaveServerConfig(string serverId, ServerConfig cfg)
        {
            lock (_sync)
            {
                if (cfg == null)
                {
                    ConfigHelper._InternalServerConfig.Remove(serverId);
                }
                else
                {
                    ConfigHelper._InternalServerConfig[serverId] = cfg;
                }
                // Runs even when the removed id was not present, rewriting all sections unchanged.
                ConfigHelper._SaveConfig();
            }
        }

        /// <summary>
        /// Flat string settings whose keys are the composite strings built by the GetConfiguration
        /// and SetConfiguration overloads. They are loaded with the same assign-first pattern as
        /// _InternalServerConfig.
        /// </summary>
        private static Dictionary<string, string> _InternalConfiguration
        {
            get
            {
                lock (_sync)
                {
                    if (ConfigHelper._configuration == null)
                    {
                        Dictionary<string, string> dictionary = new Dictionary<string, string>();
                        ConfigHelper._configuration = dictionary;
                        try
                        {
                            string stringSetting = ConfigHelper.Config.GetStringSetting(w.bcm(-643501981));
                            if (!string.IsNullOrEmpty(stringSetting))
                            {
                                ConfigHelper._configuration = (Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(stringSetting) ?? dictionary);
                            }
                        }
                        catch (Exception ex)
                        {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }
                    return ConfigHelper._configuration;
                }
            }
        }

        /// <summary>
        /// Unknown keys yield null instead of throwing.
        /// </summary>
        private static string _GetConfig(string key)
        {
            lock (_sync)
            {
                if (ConfigHelper._InternalConfiguration.ContainsKey(key))
                {
                    return ConfigHelper._InternalConfiguration[key];
                }
            }
            return null;
        }

        /// <summary>
        /// Each single write re-serializes and saves all six sections, not just this one.
        /// </summary>
        private static void _SetConfig(string key, string value)
        {
            lock (_sync)
            {
                ConfigHelper._InternalConfiguration[key] = value;
                ConfigHelper._SaveConfig();
            }
        }

        /// <summary>
        /// Null or empty becomes an empty string, and each '|' becomes '_', so "grid|width" turns
        /// into "grid_width". Every GetConfiguration and SetConfiguration overload passes the
        /// caller's key through this before building the stored key.
        /// </summary>
        private static string _NormalizeKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            return key.Replace('|', '_');
        }

        /// <summary>
        /// Gibt die entsprechende Konfiguration zurück
        /// </summary>
        /// <param name="key">Schlüssel der Konfiguration</param>
        public static string GetConfiguration(string key)
        {
            key = _NormalizeKey(key);

            return _GetConfig(key);
        }

        /// <summary>
        /// Schreibt einen Eintrag für die Konfiguration
        /// </summary>
        /// <param name="key">Schlüssel der Konfiguration</param>
        /// <param name="value">Wert der Konfiguration</param>
        public static void SetConfiguration(string key, string value)
        {
            key = _NormalizeKey(key);

            _SetConfig(key, value);
        }

        /// <summary>
        /// Gibt die entsprechende Konfiguration zurück
        /// </summary>
        /// <param name="uri">Uri des Servers</param>
        /// <param name="key">Schlüssel der Konfiguration</param>
        public static string GetConfiguration(string uri, string key)
        {
            // Only the key part is normalized; the URI is used as given, with null treated as
            // empty. The stored key is the URI, then the w.bcm(-643501994) value, then the
            // normalized key, so the same key under two URIs gives two separate entries.
            if (uri == null) uri = string.Empty;
            key = uri + w.bcm(-643501994) + _NormalizeKey(key);

            return _GetConfig(key);
        }

        /// <summary>
        /// Schreibt einen Eintrag für die Konfiguration
        /// </summary>
        /// <param name="uri">Uri des Servers</param>
        /// <param name="key">Schlüssel der Konfiguration</param>
        /// <param name="value">Wert der Konfiguration</param>
        public static void SetConfiguration(string uri, string key, string value)
        {
            // Builds the same composite key as GetConfiguration(uri, key), so that overload reads
            // back what is written here.
            if (uri == null) uri = string.Empty;
            key = uri + w.bcm(-643501994) + _NormalizeKey(key);

            _SetConfig(key, value);
        }

        /// <summary>
        /// Searches from most to least specific: first URI plus view, then URI alone, then the
        /// global setting read straight from the XmlConfig under the raw, unnormalized key. A level
        /// is skipped when uri is empty or view has no value, and the next level is tried whenever
        /// the result so far is null or empty. With checkDir set, a stale view-level path to a
        /// missing directory falls through to the URI-level value.
        /// </summary>
        public static string GetConfigurationFallback(string uri, int? view, string key, bool checkDir = false)
        {
            string result = null;
            if (!string.IsNullOrEmpty(uri) && view.HasValue)
            {
                result = _ValidatePath(ConfigHelper.GetConfiguration(uri, view.Value, key), checkDir);
            }
            if (string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(uri))
            {
                result = _ValidatePath(ConfigHelper.GetConfiguration(uri, key), checkDir);
            }
            if (string.IsNullOrEmpty(result))
            {
                result = _ValidatePath(ConfigHelper.Config.GetStringSetting(key), checkDir);
            }
            return result;
        }

        /// <summary>
        /// Only acts when checkDir is set: a non-empty path that is not an existing directory is
        /// logged as a warning and turned into null. In every other case, including null or empty
        /// input, the path is returned unchanged.
        /// </summary>
        private static string _ValidatePath(string path, bool checkDir)
        {
            if (checkDir && !string.IsNullOrEmpty(path) && !System.IO.Directory.Exists(path))
            {
                MelnoTec.Common.Logging.WriteWarn(w.bcm(-643501986) + path + w.bcm(-643502008), Array.Empty<object>());
                return null;
            }
            return path;
        }

        /// <summary>
        /// Gibt die entsprechende Konfiguration zurück
        /// </summary>
        /// <param name="uri">Uri des Servers</param>
        /// <param name="view">ID der View</param>
        /// <param name="key">Schlüssel der Konfiguration</param>
        public static string GetConfiguration(string uri, int view, string key)
        {
            // The key is the URI, the separator value, the view id as text, the separator again
            // and the normalized key. For view 7 and key "a|b", the parts after the URI are the
            // separator, "7", the separator and "a_b".
            if (uri == null) uri = string.Empty;
            key = uri + w.bcm(-643501994) + view.ToString() + w.bcm(-643501994) + _NormalizeKey(key);

            return _GetConfig(key);
        }

        /// <summary>
        /// The getter stops at the first hit, but this setter writes to every level that applies.
        /// It writes URI plus view when both are given and the URI level when uri is not empty. It
        /// always writes the global setting under the raw key. Each of the first two writes
        /// triggers its own _SaveConfig; the global write goes straight to the XmlConfig.
        /// </summary>
        public static void SetConfigurationFallback(string uri, int? view, string key, string value)
        {
            if (!string.IsNullOrEmpty(uri) && view.HasValue)
            {
                ConfigHelper.SetConfiguration(uri, view.Value, key, value);
            }
            if (!string.IsNullOrEmpty(uri))
            {
                ConfigHelper.SetConfiguration(uri, key, value);
            }
            ConfigHelper.Config.SaveStringSetting(key, value);
        }

        /// <summary>
        /// Schreibt einen Eintrag für die Konfiguration
        /// </summary>
        /// <param name="uri">Uri des Servers</param>
        /// <param name="view">ID der View</param>
        /// <param name="key">Schlüssel der Konfiguration</param>
        /// <param name="value">Wert der Konfiguration</param>
        public static void SetConfiguration(string uri, int view, string key, string value)
        {
            if (uri == null) uri = string.Empty;
            key = uri + w.bcm(-643501994) + view.ToString() + w.bcm(-643501994) + _NormalizeKey(key);

            _SetConfig(key, value);
        }

        /// <summary>
        /// Translation infos grouped by server URI and then by TranslationId, loaded with the same
        /// assign-first pattern as the other sections.
        /// </summary>
        private static Dictionary<string, Dictionary<string, TranslationInfo>> _InternalTranslationInfo
        {
            get
            {
                lock (_sync)
                {
                    if (ConfigHelper._translationInfo == null)
                    {
                        Dictionary<string, Dictionary<string, TranslationInfo>> dictionary = new Dictionary<string, Dictionary<string, TranslationInfo>>();
                        ConfigHelper._translationInfo = dictionary;
                        try
                        {
                            string stringSetting = ConfigHelper.Config.GetStringSetting(w.bcm(-643502048));
                            if (!string.IsNullOrEmpty(stringSetting))
                            {
                                ConfigHelper._translationInfo = (Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, TranslationInfo>>>(stringSetting) ?? dictionary);
                            }
                        }
                        catch (Exception ex)
                        {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }
                    return ConfigHelper._translationInfo;
                }
            }
        }

        /// <summary>
        /// Menu view configs grouped by server URI and then by id. After loading, entries with a
        /// null value are removed, so freshly loaded data holds no null configs. The pruned form is
        /// stored only when _SaveConfig next runs.
        /// </summary>
        private static Dictionary<string, Dictionary<string, MenuViewConfig>> _InternalViewConfig
        {
            get
            {
                lock (_sync)
                {
                    if (ConfigHelper._viewConfig == null)
                    {
                        Dictionary<string, Dictionary<string, MenuViewConfig>> dictionary = new Dictionary<string, Dictionary<string, MenuViewConfig>>();
                        ConfigHelper._viewConfig = dictionary;
                        try
                        {
                            string stringSetting = ConfigHelper.Config.GetStringSetting(w.bcm(-643502051));
                            if (!string.IsNullOrEmpty(stringSetting))
                            {
                                ConfigHelper._viewConfig = (Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, MenuViewConfig>>>(stringSetting) ?? dictionary);
                                foreach (Dictionary<string, MenuViewConfig> viewConfigs in ConfigHelper._viewConfig.Values)
                                {
                                    // The keys are copied to an array first, because removing from
                                    // a Dictionary while it is being enumerated throws
                                    // InvalidOperationException.
                                    foreach (string key in (from i in viewConfigs.ToArray<KeyValuePair<string, MenuViewConfig>>()
                                                            where i.Value == null || i.Value == null
                                                            select i.Key).ToArray<string>())
                                    {
                                        viewConfigs.Remove(key);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }
                    return ConfigHelper._viewConfig;
                }
            }
        }

        /// <summary>
        /// Views grouped by server URI and then by view id.
        /// </summary>
        private static Dictionary<string, Dictionary<string, ViewWrapper>> _InternalViews
        {
            get
            {
                lock (_sync)
                {
                    if (ConfigHelper._views == null)
                    {
                        Dictionary<string, Dictionary<string, ViewWrapper>> dictionary = new Dictionary<string, Dictionary<string, ViewWrapper>>();
                        ConfigHelper._views = dictionary;
                        try
                        {
                            string stringSetting = ConfigHelper.Config.GetStringSetting(w.bcm(-643502065));
                            if (!string.IsNullOrEmpty(stringSetting))
                            {
                                ConfigHelper._views = (Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, ViewWrapper>>>(stringSetting) ?? dictionary);
                                foreach (Dictionary<string, ViewWrapper> views in ConfigHelper._views.Values)
                                {
                                    // Same pruning as for view configs, but an entry is also
                                    // dropped when its wrapper's ViewConfig or that ViewConfig's
                                    // Configuration is null.
                                    foreach (string key in (from i in views.ToArray<KeyValuePair<string, ViewWrapper>>()
                                                            where i.Value == null || i.Value.ViewConfig == null || i.Value.ViewConfig.Configuration == null
                                                            select i.Key).ToArray<string>())
                                    {
                                        views.Remove(key);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }
                    return ConfigHelper._views;
                }
            }
        }

        /// <summary>
        /// Gibt die View zurück mit der entsprechenden ID zu eienem Server
        /// </summary>
        /// <param name="serverUri">Uri des Servers</param>
        /// <param name="id">Id der View</param>
        /// <returns>View</returns>
        public static ViewWrapper GetView(string serverUri, string id)
        {
            // Returns null when the server or the id is unknown; an existing but null inner
            // dictionary counts as unknown.
            lock (_sync)
            {
                ViewWrapper view = null;
                if (ConfigHelper._InternalViews.ContainsKey(serverUri))
                {
                    Dictionary<string, ViewWrapper> viewsServer = ConfigHelper._InternalViews[serverUri];
                    if (viewsServer != null && viewsServer.ContainsKey(id))
                    {
                        view = viewsServer[id];
                    }
                }
                return view;
            }
        }

        /// <summary>
        /// Speichert die gegebene View in die Konfiguration
        /// </summary>
        /// <param name="view">The view.</param>
        public static void SaveView(ViewWrapper view)
        {
            // Files the view under view.ServerURI and view.ViewID, creating the server's inner
            // dictionary on first use and replacing any earlier view with the same pair.
            lock (_sync)
            {
                if (!ConfigHelper._InternalViews.ContainsKey(view.ServerURI))
                {
                    ConfigHelper._InternalViews[view.ServerURI] = new Dictionary<string, ViewWrapper>();
                }
                ConfigHelper._InternalViews[view.ServerURI][view.ViewID] = view;
                ConfigHelper._SaveConfig();
            }
        }

        /// <summary>
        /// Saves only when an entry was actually removed. A server whose inner dictionary is then
        /// empty is also removed from memory. Because that happens after _SaveConfig, the stored
        /// data keeps the empty server entry until a later save.
        /// </summary>
        public static void DeleteView(string serverUri, string id)
        {
            lock (_sync)
            {
                if (ConfigHelper._InternalViews.ContainsKey(serverUri))
                {
                    Dictionary<string, ViewWrapper> dictionary = ConfigHelper._InternalViews[serverUri];
                    if (dictionary != null && dictionary.ContainsKey(id))
                    {
                        dictionary.Remove(id);
                        ConfigHelper._SaveConfig();
                    }
                    if (dictionary.Count == 0)
                    {
                        ConfigHelper._InternalViews.Remove(serverUri);
                    }
                }
            }
        }

        /// <summary>
        /// Gibt die gespeicherte Viewkonfiguration zurück
        /// </summary>
        /// <param name="serverUri">Uri des Servers</param>
        /// <param name="id">Id</param>
        /// <returns>Die Viewkonfiguration</returns>
        public static MenuViewConfig GetViewConfig(string serverUri, string id)
        {
            // Same two-level lookup as GetView, returning null when the server or the id is
            // missing.
            lock (_sync)
            {
                MenuViewConfig view = null;
                if (ConfigHelper._InternalViewConfig.ContainsKey(serverUri))
                {
                    Dictionary<string, MenuViewConfig> viewsServer = ConfigHelper._InternalViewConfig[serverUri];
                    if (viewsServer != null && viewsServer.ContainsKey(id))
                    {
                        view = viewsServer[id];
                    }
                }
                return view;
            }
        }

        /// <summary>
        /// Speichert die gegebene Viewkonfiguration in die Konfiguration
        /// </summary>
        /// <param name="serverUri">Uri des Servers</param>
        /// <param name="id">Id</param>
        /// <param name="view">Config</param>
        public static void SaveViewConfig(string serverUri, string id, MenuViewConfig view)
        {
            // Stores view as given, null included. Null values are pruned only when this section
            // is loaded from the settings again.
            lock (_sync)
            {
                if (!ConfigHelper._InternalViewConfig.ContainsKey(serverUri))
                {
                    ConfigHelper._InternalViewConfig[serverUri] = new Dictionary<string, MenuViewConfig>();
                }
                ConfigHelper._InternalViewConfig[serverUri][id] = view;
                ConfigHelper._SaveConfig();
            }
        }

        /// <summary>
        /// Null when either the server or the id is missing.
        /// </summary>
        public static TranslationInfo GetTranslationInfo(string serverUri, string id)
        {
            lock (_sync)
            {
                TranslationInfo result = null;
                if (ConfigHelper._InternalTranslationInfo.ContainsKey(serverUri))
                {
                    Dictionary<string, TranslationInfo> dictionary = ConfigHelper._InternalTranslationInfo[serverUri];
                    if (dictionary != null && dictionary.ContainsKey(id))
                    {
                        result = dictionary[id];
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Keyed by info.TranslationId, so a second info with the same id on the same server
        /// replaces the first.
        /// </summary>
        public static void AddTranslationInfo(string serverUri, TranslationInfo info)
        {
            lock (_sync)
            {
                if (!ConfigHelper._InternalTranslationInfo.ContainsKey(serverUri))
                {
                    ConfigHelper._InternalTranslationInfo[serverUri] = new Dictionary<string, TranslationInfo>();
                }
                ConfigHelper._InternalTranslationInfo[serverUri][info.TranslationId] = info;
                ConfigHelper._SaveConfig();
            }
        }

        /// <summary>
        /// Same removal rules and save order as DeleteView, applied to menu view configs.
        /// </summary>
        public static void DeleteViewConfig(string serverUri, string id)
        {
            lock (_sync)
            {
                if (ConfigHelper._InternalViewConfig.ContainsKey(serverUri))
                {
                    Dictionary<string, MenuViewConfig> dictionary = ConfigHelper._InternalViewConfig[serverUri];
                    if (dictionary != null && dictionary.ContainsKey(id))
                    {
                        dictionary.Remove(id);
                        ConfigHelper._SaveConfig();
                    }
                    if (dictionary.Count == 0)
                    {
                        ConfigHelper._InternalViewConfig.Remove(serverUri);
                    }
                }
            }
        }

        /// <summary>
        /// Serializes every section without indentation and writes it under the same setting key
        /// its lazy loader reads. Reading each section through its _Internal property first loads
        /// any section not yet in memory, so sections this call did not touch are written back with
        /// their stored content, not as empty. An exception is logged and skips the remaining
        /// writes, so later sections keep their previously stored values.
        /// </summary>
        private static void _SaveConfig()
        {
            lock (_sync)
            {
                try
                {
                    string value = Newtonsoft.Json.JsonConvert.SerializeObject(ConfigHelper._InternalViews, Newtonsoft.Json.Formatting.None);
                    ConfigHelper.Config.SaveStringSetting(w.bcm(-643502065), value);
                    value = Newtonsoft.Json.JsonConvert.SerializeObject(ConfigHelper._InternalViewConfig, Newtonsoft.Json.Formatting.None);
                    ConfigHelper.Config.SaveStringSetting(w.bcm(-643502051), value);
                    value = Newtonsoft.Json.JsonConvert.SerializeObject(ConfigHelper._InternalTranslationInfo, Newtonsoft.Json.Formatting.None);
                    ConfigHelper.Config.SaveStringSetting(w.bcm(-643502048), value);
                    value = Newtonsoft.Json.JsonConvert.SerializeObject(ConfigHelper._InternalServerConfig, Newtonsoft.Json.Formatting.None);
                    ConfigHelper.Config.SaveStringSetting(w.bcm(-643501961), value);
                    value = Newtonsoft.Json.JsonConvert.SerializeObject(ConfigHelper._InternalConfiguration, Newtonsoft.Json.Formatting.None);
                    ConfigHelper.Config.SaveStringSetting(w.bcm(-643501981), value);
                    value = Newtonsoft.Json.JsonConvert.SerializeObject(ConfigHelper._InternalPivotViewConfig, Newtonsoft.Json.Formatting.None);
                    ConfigHelper.Config.SaveStringSetting(w.bcm(-643501581), value);
                }
                catch (Exception ex)
                {
                    MelnoTec.Common.Logging.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Empties views, view configs, translation infos and pivot states, then saves; server
        /// configs and the key/value settings are kept. The dictionaries are cleared in place
        /// rather than replaced, so they are not reloaded from the settings afterwards.
        /// </summary>
        public static void ResetConfig()
        {
            lock (_sync)
            {
                ConfigHelper._InternalViews.Clear();
                ConfigHelper._InternalViewConfig.Clear();
                ConfigHelper._InternalTranslationInfo.Clear();
                ConfigHelper._InternalPivotViewConfig.Clear();
                ConfigHelper._SaveConfig();
            }
        }

        /// <summary>
        /// Pivot view states grouped by server URI and then by view id, read from their own setting
        /// key.
        /// </summary>
        private static Dictionary<string, Dictionary<string, Pivot.PivotViewState>> _InternalPivotViewConfig
        {
            get
            {
                lock (_sync)
                {
                    if (ConfigHelper._pivotViewConfig == null)
                    {
                        ConfigHelper._pivotViewConfig = new Dictionary<string, Dictionary<string, Pivot.PivotViewState>>();
                        try
                        {
                            string stringSetting = ConfigHelper.Config.GetStringSetting(w.bcm(-643501581));
                            if (!string.IsNullOrEmpty(stringSetting))
                            {
                                ConfigHelper._pivotViewConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Pivot.PivotViewState>>>(stringSetting);
                                foreach (Dictionary<string, ViewWrapper> dictionary in ConfigHelper._views.Values)
                                {
                                    foreach (string key in (from i in dictionary.ToArray<KeyValuePair<string, ViewWrapper>>()
                                                            where i.Value == null || i.Value.ViewConfig == null || i.Value.ViewConfig.Configuration == null
                                                            select i.Key).ToArray<string>())
                                    {
                                        dictionary.Remove(key);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }
                    return ConfigHelper._pivotViewConfig;
                }
            }
        }

        /// <summary>
        /// Null when either the server or the id is missing.
        /// </summary>
        public static Pivot.PivotViewState GetPivot(string serverUri, string id)
        {
            lock (_sync)
            {
                Pivot.PivotViewState result = null;
                if (ConfigHelper._InternalPivotViewConfig.ContainsKey(serverUri))
                {
                    Dictionary<string, Pivot.PivotViewState> dictionary = ConfigHelper._InternalPivotViewConfig[serverUri];
                    if (dictionary != null && dictionary.ContainsKey(id))
                    {
                        result = dictionary[id];
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Keyed by view.ServerURI and view.ViewID like SaveView, but in the separate pivot
        /// section, so a view and its pivot state can share ids without overwriting each other.
        /// </summary>
        public static void SavePivot(Pivot.PivotViewState view)
        {
            lock (_sync)
            {
                if (!ConfigHelper._InternalPivotViewConfig.ContainsKey(view.ServerURI))
                {
                    ConfigHelper._InternalPivotViewConfig[view.ServerURI] = new Dictionary<string, Pivot.PivotViewState>();
                }
                ConfigHelper._InternalPivotViewConfig[view.ServerURI][view.ViewID] = view;
                ConfigHelper._SaveConfig();
            }
        }

        /// <summary>
        /// Same removal rules and save order as DeleteView, applied to the pivot section.
        /// </summary>
        public static void DeletePivot(string serverUri, string id)
        {
            lock (_sync)
            {
                if (ConfigHelper._InternalPivotViewConfig.ContainsKey(serverUri))
                {
                    Dictionary<string, Pivot.PivotViewState> dictionary = ConfigHelper._InternalPivotViewConfig[serverUri];
                    if (dictionary != null && dictionary.ContainsKey(id))
                    {
                        dictionary.Remove(id);
                        ConfigHelper._SaveConfig();
                    }
                    if (dictionary.Count == 0)
                    {
                        ConfigHelper._InternalPivotViewConfig.Remove(serverUri);
                    }
                }
            }
        }
    }
}
