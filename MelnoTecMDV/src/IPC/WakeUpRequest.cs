using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TorroNix.IPC
{
    /// <summary>
    /// Empty request to wake the MelveVo Manager from sleep mode.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class WakeUpRequest : Request
    {
    }
}
