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
        MissingPermission
    }
}
