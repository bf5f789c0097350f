namespace WelvaZo.Core
{
    /// <summary>
    /// Licence service reply to register-enterprise (ProModule.CreateLicenseAsync).
    /// 0 is left unused so that an unreadable status never reads as Success. 11 and 12 are the
    /// app's own codes for no usable reply (ProModule.InternalAuthorizeStatusException/UnexpectedResponse).
    /// </summary>
    public enum BMGSKEnterpriseAuthorizeStatus
    {
        Success = 1,
        AlreadyRegistered = 2,
        NotAllowed = 3,
        InvalidInvoice = 4,
        MissingParameters = 5,
        BadSignature = 6,
        BadStatus = 7,
        DevTool = 8,
        Expired = 9,
        AppVersionLimit = 10,
        Exception = 11,
        UnexpectedResponse = 12,
        DeviceOverLimit = 13,
        DemoNotEnabled = 14,
        DemoExpired = 15
    }
}
