namespace WelvaZo.Core
{
    /// <summary>
    /// Licence service reply to validate-enterprise (ProModule.ValidateLicenseAsync).
    /// 0 is left unused so that an unreadable status never reads as Success. 11 and 12 are the
    /// app's own codes for no usable reply (ProModule.InternalAuthorizeStatusException/UnexpectedResponse).
    /// </summary>
    public enum BMGSKEnterpriseValidateStatus
    {
        Success = 1,
        InvalidInvoice = 2,
        MissingParameters = 3,
        BadSignature = 4,
        BadStatus = 5,
        DevTool = 6,
        AppVersionLimit = 7,
        Expired = 8,
        NotAllowed = 9,
        Exception = 11,
        UnexpectedResponse = 12
    }
}
