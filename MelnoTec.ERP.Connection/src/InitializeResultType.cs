namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// Indicates the result state of the Initialize function of the server
    /// </summary>
    public enum InitializeResultType
    {
        /// <summary>
        /// Request succeeeded
        /// </summary>
        Ok,
        /// <summary>
        /// The client session is already initialized
        /// </summary>
        AlreadyInitialized,
        /// <summary>
        /// The client version is not compatible to the server version
        /// </summary>
        InvalidClientVersion,
        /// <summary>
        /// Any kind of internal error
        /// </summary>
        InternalError,
        /// <summary>
        /// The permissions are not sufficient
        /// </summary>
        PermissionDenied,
        /// <summary>
        /// The Management API key is invalid
        /// </summary>
        InvalidAPIKey,
        /// <summary>
        /// The Management API key challenge is invalid
        /// </summary>
        InvalidAPIKeyChallenge
    }
}
