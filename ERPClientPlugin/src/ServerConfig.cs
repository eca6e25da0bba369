/*
 * JSON settings object; opt-in serialisation limits reading and writing to ShowRoot, which stays
 * false when absent.
 */
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ServerConfig
    {
        private bool showRoot;

        [JsonProperty]
        public bool ShowRoot
        {
            get { return showRoot; }
            set { showRoot = value; }
        }
    }
}
