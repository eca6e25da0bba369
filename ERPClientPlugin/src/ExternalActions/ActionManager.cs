/*
 * Packs an action id and its data as UTF-8 JSON for link data, and turns such bytes back into an
 * IExtAction. GenerateLinkData serializes an ActionInfo. ResolveExtAction deserializes that JSON
 * and calls the constructor registered for its id in a static table, which maps
 * CreateEntryWithFileAction.ACTION_NAME to that action and holds no other entry.
 */
using MelnoTec.DMS.ClientPlugin.API;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace MelnoTec.DMS.ClientPlugin.ERP.ExternalActions
{
    /// <summary>
    /// With opt-in serialization, only members marked JsonProperty are written or read.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ActionInfo
    {
        [JsonProperty]
        public String ActionId { get; set; }
        [JsonProperty]
        public String ActionData { get; set; }
    }

    /// <summary>
    /// this class contains functions to
    /// * create metadata for an action which will be exported by the connection.dll
    /// * acts as a factory to create an IExtAction instance given the metadata
    /// </summary>
    class ActionManager
    {
        /// <summary>
        /// Maps each action id to a constructor taking the addon and the action data. An id without
        /// an entry makes ResolveExtAction throw "unknown action".
        /// </summary>
        static Dictionary<String, Func<ConnectionAddon, String, IExtAction>> actions = new Dictionary<string, Func<ConnectionAddon, String, IExtAction>>()
        {
            {CreateEntryWithFileAction.ACTION_NAME, (addon, param) => new CreateEntryWithFileAction(addon, param)}
        };

        ConnectionAddon m_addon;

        public ActionManager(ConnectionAddon addon)
        {
            m_addon = addon;
        }

        public IExtAction ResolveExtAction(byte[] data)
        {
            String jsonstr = Encoding.UTF8.GetString(data);

            ActionInfo actionInfo = JsonConvert.DeserializeObject<ActionInfo>(jsonstr);
            // Empty text or the JSON literal null deserializes to null and is rejected here.
            if (actionInfo == null)
                throw new Exception("cannot serialize json ExtAction");

            // A payload without ActionId gives a null key, which makes the dictionary lookup throw
            // ArgumentNullException.
            if (!actions.ContainsKey(actionInfo.ActionId))
                throw new Exception("unknown action with id " + actionInfo.ActionId);
            return actions[actionInfo.ActionId](m_addon, actionInfo.ActionData);
        }

        public byte[] GenerateLinkData(String id, String data)
        {
            ActionInfo actionInfo = new ActionInfo();
            actionInfo.ActionId = id;
            actionInfo.ActionData = data;
            // The output has exactly the form ResolveExtAction expects, so the two methods
            // round-trip.
            String jsonstr = JsonConvert.SerializeObject(actionInfo);
            return Encoding.UTF8.GetBytes(jsonstr);
        }
    }
}
