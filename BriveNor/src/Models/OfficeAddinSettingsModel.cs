using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS;
using Newtonsoft.Json;

namespace BriveNor.Models
{
    /// <summary>
    /// The add-in's view of office_addin.conf, which the desktop client writes: the action groups
    /// (the locally configured actions as the group with Uri "----", then one group per server that
    /// pushed actions) and whether mails are archived as .msg.
    /// </summary>
    internal class OfficeAddinSettingsModel
    {
        string m_loadedText;

        public OfficeAddinSettingsModel()
        {
            Groups = new List<OfficeAddinServerActionsCollection>();
            Reload();
        }

        public List<OfficeAddinServerActionsCollection> Groups { get; private set; }

        public bool SaveAsMSG { get; private set; }

        /// <summary>
        /// Reads the file again. Returns true when its content changed since the last read (a file
        /// that is missing or unreadable counts as empty).
        /// </summary>
        public bool Reload()
        {
            string text = null;
            try
            {
                var path = TranslationInstance.GetLocalConfFilePath();
                if (File.Exists(path))
                    text = File.ReadAllText(path);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }

            if (text == m_loadedText)
                return false;
            m_loadedText = text;

            OfficeAddinConfiguration cfg = null;
            try
            {
                if (!String.IsNullOrEmpty(text))
                    cfg = JsonConvert.DeserializeObject<OfficeAddinConfiguration>(text);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }

            var groups = new List<OfficeAddinServerActionsCollection>();
            if (cfg != null)
            {
                var local = new OfficeAddinServerActionsCollection
                {
                    Uri = "----",
                    OutlookActions = cfg.LocallyConfiguredOutlookActions,
                    OfficeActions = cfg.LocallyConfiguredOfficeActions,
                };
                groups.Add(local);
                if (cfg.PushedActions != null)
                    groups.AddRange(cfg.PushedActions.Where(g => g != null));
            }
            // Callers index the action arrays directly; a group without actions of a kind has none.
            foreach (var g in groups)
            {
                g.OutlookActions = g.OutlookActions ?? new OutlookActionLinkModel[0];
                g.OfficeActions = g.OfficeActions ?? new OfficeActionLinkModel[0];
            }
            // The local group shows only when it holds an action.
            groups.RemoveAll(g => g.Uri == "----" && g.OutlookActions.Length == 0 && g.OfficeActions.Length == 0);

            Groups = groups;
            SaveAsMSG = cfg?.SaveAsMsg ?? false;
            return true;
        }
    }
}
