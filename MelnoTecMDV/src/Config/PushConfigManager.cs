using Newtonsoft.Json.Linq;

namespace TorroNix.Config
{
    /// <summary>
    /// Root of a set of pushed settings: loads them from and writes them to the JSON string of a
    /// configuration part, with the config type under "General.Type".
    /// </summary>
    internal class PushConfigManager
    {
        private const string c_TypeTag = "General.Type";

        public PushConfigManager()
        {
            RootGroup = new PushGroup(null, null);
        }

        public PushGroup RootGroup { get; }

        public GlobalConfigType ConfigType { get; set; }

        /// <summary>An empty or unreadable string gives the defaults.</summary>
        public void Load(string json)
        {
            JObject obj = null;
            try
            {
                if (!string.IsNullOrEmpty(json))
                    obj = JObject.Parse(json);
            }
            catch (System.Exception ex)
            {
                MelnoTec.Common.Logging.WriteException(ex);
            }
            ConfigType = (GlobalConfigType)(obj?.Value<int?>(c_TypeTag) ?? 0);
            RootGroup.Load(obj);
        }

        public string GetJsonString()
        {
            var obj = RootGroup.Save();
            obj[c_TypeTag] = (int)ConfigType;
            return obj.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
