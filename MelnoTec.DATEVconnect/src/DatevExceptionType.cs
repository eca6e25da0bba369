namespace MelnoTec.DATEVconnect
{
    /// <summary>
    /// Reasons a transfer can fail; UnknownError is -1, so WrongAccountLength is 0 and the later
    /// members count up from there.
    /// </summary>
    public enum DatevExceptionType
    {
        /// <summary>
        /// Inserting a member in the middle shifts every following numeric value.
        /// </summary>
        UnknownError = -1,
        WrongAccountLength,
        NoPayableLedger,
        NoReceivableLedger,
        ClientValidationMultipleClients,
        ClientValidationNoSuitableClient,
        UnexpectedLoginError,
        LoginFailed,
        UnexpectedStatusError,
        UnexpectedJobCreationError,
        RequestedResourceNotFound,
        MaxUploadTimeExceeded,
        WrongLedgerFolderName,
        SumOfFilesToLarge,
        FileToLarge,
        AccountingInformationNull,
        NoFittingFiscalYear,
        LoginCancelled,
        RevokeFailed,
        RevokeCancelled,
        UnexpectedRevokeError,
        RevokeTimedOut,
        UserInfoError,
        UserInfoNullError,
        BookingPeriodHasWrongFormat,
        ServiceUnavailable,
        MissingPermission,

        /// <summary>
        /// The refresh token was used or revoked before; the stored tokens are dropped, so the
        /// next run signs in again.
        /// </summary>
        RefreshTokenAlreadyUsed,

        /// <summary>
        /// Error codes of the DATEV document services that the desktop client turns into texts.
        /// </summary>
        APIK_UNGUELTIG,
        ARCHIV_KOPF_UNGUELTIG,
        ARCHIV_LIMIT,
        ARCHIV_ZUGRIFF,
        CORE_CONTRACT_ORGANIZATION_RESOURCE_UNAVAILABLE,
        DMS_CONTRACT_DOCUMENT_RESOURCE_UNAVAILABLE,
        ETAGE_UNGUELTIG,
        HOST_UNERREICHBAR,
        INTERNER_FEHLER,
        INTERNER_SERVER_FEHLER,
        KONFIGURATION_FEHLERHAFT,
        MSO_QUERSUMME_UNGUELTIG,
        MSO_MOSS_UNGUELTIG,
        MSO_MSAK_UNGUELTIG,
        ORGANIZATION_CARDDATA_SUCHDATEN_NOTFOUND,
        ORGANIZATION_UEBERGABEAKTE_BELEGGUID_DOENLOAD,
        ORGANIZATION_UEBERGABEAKTE_BELEGGUID_NOTFOUND,
        PROXY_AUTHENTIFIZIERUNG_FEHLGESCHLAGEN,
        ZUGRIFF_VERWEIGERT,
        SERVER_UNERREICHBAR,
        SESSION_ABGELAUFEN,
        SESSION_INVALIDIERT,
        TEMP_UNGUELTIG,
        UNGUELTIGE_ANMELDEDATEN,
        VORGANG_ABGELEHNT
    }
}
