using System;
namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// Represents a phone call (WebPresence)
    /// </summary>
    public interface IPhoneCall : IDisposable
    {
        /// <summary>
        /// Raised when call data such as State changes; read the properties again in the handler.
        /// </summary>
        event EventHandler Changed;

        /// <summary>
        /// end the call
        /// </summary>
        void HangUp();

        /// <summary>
        /// Current state of the call
        /// </summary>
        CallState State { get; }

        /// <summary>
        /// Location the call is initiated from
        /// </summary>
        CallOrgins Orgins { get; }

        /// <summary>
        /// Id reported from the lookup system of the caller
        /// </summary>
        string CallerId { get; }

        /// <summary>
        /// Id reported from the lookup system of the called
        /// </summary>
        string CalledId { get; }
    }
}
