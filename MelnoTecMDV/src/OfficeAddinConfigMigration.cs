/*
 * Moves the Outlook add-in settings from an ini file into the JSON configuration file, and only
 * while the ini exists and the JSON file does not. It reads the SaveAsMSG flag and the
 * JSON-encoded action list from the General section. It then splits the actions into locally
 * configured ones and ones grouped per server connection and writes the result as indented JSON.
 * Errors are logged, not thrown.
 */
using TorroNix.Config;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.Connection;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;

namespace TorroNix
{
    static class OfficeAddinConfigMigration
    {
        internal static void DoMigration()
        {
            string iniFilePath = Path.Combine(OutlookAddinSettingsCollector.GetSettingsPath(), "MelveVo.ini");
            string jsonFilePath = OutlookAddinSettingsCollector.GetConfFileName();

            // Writing the JSON file ends the migration for good. A failure before the write leaves
            // no JSON file, so the migration is tried again on the next call.
            if (File.Exists(iniFilePath) && !File.Exists(jsonFilePath))
            {
                try
                {
                    IniConfig ini = new IniConfig(iniFilePath);
                    ini.Load();

                    IniConfig.ConfigSection generalSection = null;
                    if (ini.Sections.HasSection("General"))
                    {
                        generalSection = ini.Sections["General"];
                    }

                    // A missing section or key leaves this false.
                    bool saveAsMsg = false;
                    if (generalSection != null && generalSection.HasValue("SaveAsMSG"))
                    {
                        saveAsMsg = UtilityFunctions.ToBool(generalSection["SaveAsMSG"].Value);
                    }

                    string serializedValue = null;
                    if (generalSection != null && generalSection.HasValue("Actions"))
                    {
                        serializedValue = generalSection["Actions"].Value;
                    }

                    Dictionary<SystemConnection, List<OutlookActionLinkModel>> serverDict = new Dictionary<SystemConnection, List<OutlookActionLinkModel>>();
                    List<OutlookActionLinkModel> localOutlookActions = new List<OutlookActionLinkModel>();

                    if (!string.IsNullOrEmpty(serializedValue))
                    {
                        try
                        {
                            // Each link's action link is split to get its target uri and plugin
                            // name; the plugin name and the shared SaveAsMsg flag are then copied
                            // onto the link.
                            List<OutlookActionLinkModel> list = JsonConvert.DeserializeObject<List<OutlookActionLinkModel>>(serializedValue);

                            foreach (OutlookActionLinkModel link in list)
                            {
                                ActionLink.SplitLink(link.ActionLink, out var uri, out var pluginName, out var bytes);
                                link.PlugInName = pluginName;
                                link.SaveAsMsg = saveAsMsg;

                                // Links for these two plugin names are kept as local actions.
                                // Every other link is grouped under the connection its uri
                                // resolves to, and a link whose uri matches no known connection is
                                // left out.
                                if (pluginName.Equals("FileManager") || pluginName.Equals("SearchAndLink"))
                                {
                                    localOutlookActions.Add(link);
                                }
                                else
                                {
                                    SystemConnection conn = ConnectionManager.ConnectionForUri(uri, out string url);

                                    if (conn != null)
                                    {
                                        if (!serverDict.TryGetValue(conn, out var pushedActions))
                                        {
                                            pushedActions = new List<OutlookActionLinkModel>();
                                            serverDict.Add(conn, pushedActions);
                                        }

                                        pushedActions.Add(link);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in this block keeps the links handled before it, and the
                            // file is still written with whatever was collected.
                            Logging.WriteException(ex);
                        }
                    }

                    OfficeAddinConfiguration cfg = new OfficeAddinConfiguration();
                    cfg.SaveAsMsg = saveAsMsg;
#pragma warning disable CS0618 // Typ oder Element ist veraltet
                    // Language is filled only when tr.Instance is non-null; otherwise it keeps the
                    // value a new OfficeAddinConfiguration starts with.
                    if (tr.Instance != null)
                    {
                        cfg.Language = TranslationManager.CurrentLanguage;
                    }
#pragma warning restore CS0618 // Typ oder Element ist veraltet

                    cfg.LocallyConfiguredOutlookActions = localOutlookActions.ToArray();
                    // One entry per connection, carrying its uri, its name and the links grouped
                    // under it.
                    cfg.PushedActions = serverDict.Select(a => new OfficeAddinServerActionsCollection()
                    {
                        Uri = a.Key.ConnectionUri.ToString(),
                        Name = a.Key.Name,
                        OutlookActions = a.Value.ToArray()
                    }).ToArray();

                    File.WriteAllText(jsonFilePath, JsonConvert.SerializeObject(cfg, Formatting.Indented));
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }
    }
}
