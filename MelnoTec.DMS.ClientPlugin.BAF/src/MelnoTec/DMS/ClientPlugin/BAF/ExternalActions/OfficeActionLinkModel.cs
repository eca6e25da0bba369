/*
 * Describes an Office action link for a BAF external action. The link is built from the
 * ExtAction's name, a fixed set of field mappings and its target applications. LinkData carries
 * the action's identity as UTF-8 JSON of ActionData and is kept out of this model's own JSON.
 * PlugInName, ActionLink and FileName are not set here and stay null until assigned.
 */
using MelnoTec.BAF.Connection;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.ClientPlugin.BAF.ExternalActions
{
    class OfficeActionLinkModel
    {
        public OfficeActionLinkModel(ExtAction action)
        {
            Name = action.Name;
            // Ten key/value pairs resolved at runtime, the same for every action. The collection
            // initialiser calls Add, so two keys resolving to the same string would throw.
            FieldData = new Dictionary<string, string>()
            {
                { StringResolver.GetString(-1710205477), StringResolver.GetString(-1710205489) },
                { StringResolver.GetString(-1710205515), StringResolver.GetString(-1710205535) },
                { StringResolver.GetString(-1710205537), StringResolver.GetString(-1710205555) },
                { StringResolver.GetString(-1710205571), StringResolver.GetString(-1710205592) },
                { StringResolver.GetString(-1710205607), StringResolver.GetString(-1710205610) },
                { StringResolver.GetString(-1710205639), StringResolver.GetString(-1710205642) },
                { StringResolver.GetString(-1710205671), StringResolver.GetString(-1710205674) },
                { StringResolver.GetString(-1710206215), StringResolver.GetString(-1710206217) },
                { StringResolver.GetString(-1710206233), StringResolver.GetString(-1710206262) },
                { StringResolver.GetString(-1710206285), StringResolver.GetString(-1710206303) }
            };
            CreateCheckout = false;
            // Starting from None, each supported flag is added on its own. Example: Word|Excel
            // becomes OfficeApplication.Word|Excel, and other ActionApplication bits are dropped.
            Application = OfficeApplication.None;
            if (action.Application.HasFlag(ActionApplication.Word))
                Application |= OfficeApplication.Word;
            if (action.Application.HasFlag(ActionApplication.Excel))
                Application |= OfficeApplication.Excel;
            if (action.Application.HasFlag(ActionApplication.PowerPoint))
                Application |= OfficeApplication.PowerPoint;
            ActionData data = new ActionData();
            data.ApplicationId = action.ApplicationId;
            data.ApplicationName = action.ApplicationName;
            data.ActionId = action.ActionId;
            // Only the three identity fields go into the payload; the action's name and flags are
            // not part of it.
            LinkData = System.Text.Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(data));
        }

        [JsonPropertyName("Name")]
        public string Name { get; set; }
        [JsonPropertyName("PlugInName")]
        public string PlugInName { get; set; }
        [JsonPropertyName("ActionLink")]
        public string ActionLink { get; set; }
        [JsonPropertyName("FileName")]
        public string FileName { get; set; }
        [JsonPropertyName("FieldData")]
        public Dictionary<string, string> FieldData { get; set; }
        [JsonPropertyName("CreateCheckout")]
        public bool CreateCheckout { get; set; }
        [JsonPropertyName("Application")]
        public OfficeApplication Application { get; set; }
        /// <summary>
        /// Excluded from JSON, so this byte payload travels separately from the serialised model.
        /// </summary>
        [JsonIgnore]
        public byte[] LinkData { get; set; }
    }
}
