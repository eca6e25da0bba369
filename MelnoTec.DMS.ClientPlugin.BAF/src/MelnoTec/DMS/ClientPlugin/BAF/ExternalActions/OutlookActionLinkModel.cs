/*
 * Describes an Outlook action link for a BAF external action. The link has a fixed "Outlook.msg"
 * file name, eight runtime-resolved field mappings and five booleans read from the action's flags.
 * LinkData holds the action's identity as UTF-8 JSON of ActionData and is not part of this model's
 * JSON. PlugInName and ActionLink are not set here and stay null until assigned.
 */
using MelnoTec.BAF.Connection;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.ClientPlugin.BAF.ExternalActions
{
    class OutlookActionLinkModel
    {
        public OutlookActionLinkModel(ExtAction action)
        {
            Name = action.Name;
            FileName = "Outlook.msg";
            // Eight pairs resolved at runtime, the same for every action. The first pair uses the
            // same resolver ids as one Office entry. Duplicate resolved keys would make Add throw.
            FieldData = new Dictionary<string, string>()
            {
                { StringResolver.GetString(-1710205537), StringResolver.GetString(-1710205555) },
                { StringResolver.GetString(-1710206359), StringResolver.GetString(-1710206362) },
                { StringResolver.GetString(-1710206391), StringResolver.GetString(-1710206398) },
                { StringResolver.GetString(-1710206409), StringResolver.GetString(-1710206418) },
                { StringResolver.GetString(-1710206447), StringResolver.GetString(-1710206456) },
                { StringResolver.GetString(-1710205957), StringResolver.GetString(-1710205964) },
                { StringResolver.GetString(-1710205981), StringResolver.GetString(-1710206007) },
                { StringResolver.GetString(-1710206031), StringResolver.GetString(-1710206045) }
            };
            // Each boolean reflects exactly one flag. Example: ApplyMail|SaveAsMsg sets
            // ApplyToMail and SaveAsMsg and leaves the other three false.
            ApplyToMail = action.Flags.HasFlag(ActionFlags.ApplyMail);
            ApplyToAttachment = action.Flags.HasFlag(ActionFlags.ApplyAttachment);
            SaveAsMsg = action.Flags.HasFlag(ActionFlags.SaveAsMsg);
            SaveAttachments = action.Flags.HasFlag(ActionFlags.SaveAttachments);
            MultiFile = action.Flags.HasFlag(ActionFlags.MultiFile);
            ActionData data = new ActionData();
            data.ApplicationId = action.ApplicationId;
            data.ApplicationName = action.ApplicationName;
            data.ActionId = action.ActionId;
            // The serialised ActionData carries only the application id, application name and
            // action id.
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
        [JsonPropertyName("MultiFile")]
        public bool MultiFile { get; set; }
        [JsonPropertyName("ApplyToMail")]
        public bool ApplyToMail { get; set; }
        [JsonPropertyName("SaveAsMsg")]
        public bool SaveAsMsg { get; set; }
        [JsonPropertyName("ApplyToAttachment")]
        public bool ApplyToAttachment { get; set; }
        [JsonPropertyName("SaveAttachments")]
        public bool SaveAttachments { get; set; }
        [JsonIgnore]
        public byte[] LinkData { get; set; }
    }
}
