using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.SME.GUI;
using Newtonsoft.Json;
using TorroNix.Models;

namespace TorroNix.Config
{
    /// <summary>
    /// Edits the add-in actions configured on this machine: the add-in file keeps them as the
    /// add-in's own action models (with their action links), which are turned into and back from
    /// the editable actions here.
    /// </summary>
    class LocalActionsOutlookAddinSettingsModel : OutlookAddinSettingsModelBase
    {
        public LocalActionsOutlookAddinSettingsModel(Func<ISMEHelperService> helperService) : base(helperService)
        {
            SaveAsMsg = new ModelValue<bool>(Singleton<ConfigManager, ConfigManager>.Instance.Office.SaveAsMsg);
            m_ModelValues.Add(SaveAsMsg);
        }

        public override void UpdateActions(string outlookActionsConfigString, string officeActionsConfigString)
        {
            Links.Clear();
            Load<MelnoTec.DMS.OutlookActionLinkModel>(outlookActionsConfigString, a => { var link = new DMSOutlookActionLinkModel(); link.CopyFrom(a); return link; });
            Load<MelnoTec.DMS.OfficeActionLinkModel>(officeActionsConfigString, a => { var link = new DMSOfficeActionLinkModel(); link.CopyFrom(a); return link; });
            SelectFirstAndSaveState();
        }

        /// <summary>A malformed string skips its group; an action that can't be read (unknown connection or action) is logged and left out.</summary>
        private void Load<T>(string configString, Func<T, IDMSActionLinkModel> create)
        {
            if (string.IsNullOrEmpty(configString))
                return;
            try
            {
                foreach (var stored in JsonConvert.DeserializeObject<List<T>>(configString))
                {
                    try
                    {
                        Links.Add(create(stored));
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        public override OfficeConfiguration GetActionsConfigString(bool checkData)
        {
            foreach (var link in Links)
                link.SaveFields();

            if (checkData)
            {
                foreach (var link in Links)
                {
                    try
                    {
                        link.Check();
                    }
                    catch
                    {
                        SelectedLink = link;
                        throw;
                    }
                }
            }

            return new OfficeConfiguration
            {
                Office = JsonConvert.SerializeObject(Links.OfType<DMSOfficeActionLinkModel>().Select(a =>
                {
                    var model = a.GetActionLinkModel();
                    model.ActionLink = a.Connection != null ? ActionLink.CreateLink(a.Connection, a.GenerateLinkData()) : null;
                    return model;
                }).ToArray()),
                Outlook = JsonConvert.SerializeObject(Links.OfType<DMSOutlookActionLinkModel>().Select(a =>
                {
                    var model = a.GetActionLinkModel();
                    model.ActionLink = a.Connection != null ? ActionLink.CreateLink(a.Connection, a.GenerateLinkData()) : null;
                    return model;
                }).ToArray()),
            };
        }

        /// <summary>A new local action starts on the first connected server; its folder is picked from there.</summary>
        protected override SystemConnection Connection => SystemConnection.Connections.FirstOrDefault(a => a.Connected);
    }
}
