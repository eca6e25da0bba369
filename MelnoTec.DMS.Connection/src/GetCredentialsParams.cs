namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Parameter für <see cref="ILoginHandler.GetCredentials(GetCredentialsParams, ref string, out string, out bool)" />
    /// </summary>
    [System.Flags]
    public enum GetCredentialsParams
    {
        /// <summary>
        /// keine zusätzlichen Informationen
        /// </summary>
        None = 0,

        /// <summary>
        /// Es ist bereits ein Username hinterlegt
        /// </summary>
        WithUsername = 1,

        /// <summary>
        /// Angabe von Nutzer/Passwort wurde erzwungen (Authorisierung oder Reconnect)
        /// </summary>
        CanSaveAccountCredentials = 2,

        /// <summary>
        /// Nutzer-Login sperrt den internen Speicher
        /// </summary>
        DenyPasswordSave = 4,

        /// <summary>
        /// Nutzer kann neu angelegt werden
        /// </summary>
        CreateNewUser =8,

        /// <summary>
        /// Anmeldung nur zur Prüfung der lokalen Berechtigung (PAC)
        /// </summary>
        CheckLocalPermission = 16,

        // names 017 uses
        SAVE_CREDENTIALS = CanSaveAccountCredentials, OBTAIN_FROM_STORE = DenyPasswordSave, RENEW_LOGINTICKET = CreateNewUser,
    }
    
    /// <summary>
    /// Parameter für <see cref="ILoginHandler.GetSecondFactor(GetSecondFactorParams, out string, out bool)" />
    /// </summary>
    [System.Flags]
    public enum GetSecondFactorParams
    {
        /// <summary>
        /// keine zusätzlichen Informationen
        /// </summary>
        None = 0,

        /// <summary>
        /// Scannen und wiederverwenden des Gerätes zulässig
        /// </summary>
        CanTrustDevice = 1
    }
}
