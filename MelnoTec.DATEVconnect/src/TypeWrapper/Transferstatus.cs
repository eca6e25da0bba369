namespace MelnoTec.DATEVconnect.TypeWrapper
{
    /// <summary>
    /// Values match the server's numeric status codes, so they must not be renumbered.
    /// </summary>
    public enum Transferstatus
    {
        Unknown = -1,
        NotFinalized = 0,
        InProgress = 1,
        Successfully = 2,
        NotProcessed = 3,
        PartlyProcessed = 4,
        CancelledSuccessfully = 5,
        CouldNotCancel = 6,

        /// <summary>
        /// The desktop client's name for a job that was only partly processed.
        /// </summary>
        PartiallyCancelled = PartlyProcessed,
    }
}
