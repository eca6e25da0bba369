using System.Runtime.Serialization;
using System.ServiceModel;

namespace TorroNix.IPC
{
    /// <summary>
    /// Empty result for a <see cref="WakeUpRequest"/>.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class WakeUpResult : RequestResult
    {
    }
}
