namespace MelnoTec.ERP.Connection.ServerREST
{
    using System;

    /// <summary>
    /// Range of server API versions accepted by the client
    /// </summary>
    internal static class ServerConstants
    {
        /// <summary>
        /// The mininum server API version which we accept
        /// </summary>
        public const UInt32 MinServerAPI = 71;
        
        /// <summary>
        /// The maximum server API version which we accept
        /// </summary>
        public const UInt32 MaxServerAPI = 74;
    }
}
