using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS;
using Newtonsoft.Json;

namespace TorroNix.Config
{
    /// <summary>
    /// Keeps the Office add-in's settings file (office_addin.conf, next to the add-in's old MelveVo.ini):
    /// the add-in reads from it the language, "save as .msg", the actions configured on this machine and
    /// the actions each server pushes (its Outlook/Office action settings).
    /// </summary>
    internal class OutlookAddinSettingsCollector
    {
        private const string OwnPlugIn = "MelveVo";

        private OfficeAddinConfiguration m_config = new OfficeAddinConfiguration();

        /// <summary>%AppData%\&lt;company&gt;\MelveVo - the add-in's settings folder.</summary>
        internal static string GetSettingsPath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), UtilityFunctions.ApplicationCompany ?? "", "MelveVo");

        internal static string GetConfFileName() => Path.Combine(GetSettingsPath(), "office_addin.conf");

        public bool SaveAsMsg => m_config.SaveAsMsg;

        /// <summary>Reads the file; a missing or broken file leaves empty settings.</summary>
        public void LoadConfig()
        {
            OfficeAddinConfiguration cfg = null;
            try
            {
                var file = GetConfFileName();
                if (File.Exists(file))
                    cfg = JsonConvert.DeserializeObject<OfficeAddinConfiguration>(File.ReadAllText(file));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            m_config = cfg ?? new OfficeAddinConfiguration();
        }

        public string GetLocalOutlookActionsConfigString() => JsonConvert.SerializeObject(m_config.LocallyConfiguredOutlookActions ?? new OutlookActionLinkModel[0]);

        public string GetLocalOfficeActionsConfigString() => JsonConvert.SerializeObject(m_config.LocallyConfiguredOfficeActions ?? new OfficeActionLinkModel[0]);

        /// <summary>
        /// Takes this machine's actions as edited (this client's own actions; those of other plug-ins
        /// stay as they are) and writes the file.
        /// </summary>
        public void UpdateLocalActions(OfficeConfiguration actions, bool saveAsMsg)
        {
            m_config.SaveAsMsg = saveAsMsg;
            m_config.LocallyConfiguredOutlookActions = Merge(m_config.LocallyConfiguredOutlookActions, actions?.Outlook, a => a.PlugInName);
            m_config.LocallyConfiguredOfficeActions = Merge(m_config.LocallyConfiguredOfficeActions, actions?.Office, a => a.PlugInName);
            SaveConfig(false);
        }

        private static T[] Merge<T>(T[] stored, string edited, Func<T, string> plugIn)
        {
            var others = (stored ?? new T[0]).Where(a => plugIn(a) != null && plugIn(a) != OwnPlugIn);
            var own = string.IsNullOrEmpty(edited) ? new T[0] : JsonConvert.DeserializeObject<T[]>(edited) ?? new T[0];
            return others.Concat(own).ToArray();
        }

        /// <summary>
        /// Writes the file: the language always; unless languageOnly also the actions each connected
        /// server pushes (a server not connected keeps what it pushed last).
        /// </summary>
        public void SaveConfig(bool languageOnly)
        {
            try
            {
                if (tr.Instance != null)
                    m_config.Language = TranslationManager.CurrentLanguage;
                if (!languageOnly)
                    m_config.PushedActions = CollectPushedActions();
                Directory.CreateDirectory(GetSettingsPath());
                File.WriteAllText(GetConfFileName(), JsonConvert.SerializeObject(m_config, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        private OfficeAddinServerActionsCollection[] CollectPushedActions()
        {
            var result = (m_config.PushedActions ?? new OfficeAddinServerActionsCollection[0]).Where(a => a != null).ToDictionary(a => a.Uri ?? "", a => a);
            foreach (var conn in SystemConnection.Connections.Where(a => a.Connected))
            {
                try
                {
                    var values = conn.GetConfigurationStrings();
                    values.TryGetValue(UsrSettingsKeys.c_Setting_OutlookActions, out string outlook);
                    values.TryGetValue(UsrSettingsKeys.c_Setting_OfficeActions, out string office);
                    var uri = conn.ConnectionUri.ToString();
                    var addons = AddonConfigurations(conn);
                    // The server's page stores its editor models: each becomes the add-in's model with its action link, as the local actions do.
                    var outlookActions = WithAddonLinks(addons, Edited<DMSOutlookActionLinkModel>(outlook).Select(a => { var m = a.GetActionLinkModel(); m.ActionLink = ActionLink.CreateLink(conn, a.GenerateLinkData()); return m; }).ToArray(), "officeLink");
                    var officeActions = WithAddonLinks(addons, Edited<DMSOfficeActionLinkModel>(office).Select(a => { var m = a.GetActionLinkModel(); m.ActionLink = ActionLink.CreateLink(conn, a.GenerateLinkData()); return m; }).ToArray(), "officeLinks");
                    if (outlookActions.Length == 0 && officeActions.Length == 0)
                    {
                        result.Remove(uri);
                        continue;
                    }
                    result[uri] = new OfficeAddinServerActionsCollection
                    {
                        Uri = uri,
                        Name = conn.Name,
                        OutlookActions = outlookActions,
                        OfficeActions = officeActions,
                    };
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            return result.Values.ToArray();
        }

        private static T[] Edited<T>(string json) => string.IsNullOrEmpty(json) ? new T[0] : JsonConvert.DeserializeObject<T[]>(json) ?? new T[0];

        /// <summary>
        /// The configuration of each add-on of the connection, by the plug-in's name (which its GetName()
        /// answers); an add-on still initialising is left out (the connection saves again once all are done).
        /// </summary>
        private static KeyValuePair<string, IDictionary<string, string>>[] AddonConfigurations(SystemConnection conn)
        {
            return conn.Plugins.Select(a => new { a.Name, Configuration = a.Addon.GetConfiguration() })
                .Where(a => a.Configuration.Wait(1000) && a.Configuration.Result != null)
                .Select(a => new KeyValuePair<string, IDictionary<string, string>>(a.Name, a.Configuration.Result)).ToArray();
        }

        /// <summary>Adds the links the add-ons offer in their configuration under the key + the plug-in's name.</summary>
        private static T[] WithAddonLinks<T>(KeyValuePair<string, IDictionary<string, string>>[] addons, T[] links, string key)
        {
            foreach (var addon in addons)
            {
                if (addon.Value.TryGetValue(key + addon.Key, out string json) && !string.IsNullOrEmpty(json))
                    links = links.Concat(JsonConvert.DeserializeObject<T[]>(json) ?? new T[0]).ToArray();
            }
            return links;
        }
    }
}
