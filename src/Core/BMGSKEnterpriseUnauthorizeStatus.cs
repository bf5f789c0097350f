namespace WelvaZo.Core
{
    /// <summary>
    /// Licence service reply to unregister-enterprise (ProModule.RemoveLicenseAsync).
    /// 0 is left unused so that an unreadable status never reads as Success. 11 and 12 are the
    /// app's own codes for no usable reply (ProModule.InternalAuthorizeStatusException/UnexpectedResponse).
    /// </summary>
    public enum BMGSKEnterpriseUnauthorizeStatus
    {
        Success = 1,
        InvalidInvoice = 2,
        InvoiceNotFound = 3,
        DeviceNotFound = 4,
        DeviceMismatch = 5,
        UserMismatch = 6,
        MissingParameters = 7,
        BadSignature = 8,
        DevTool = 9,
        Exception = 11,
        UnexpectedResponse = 12
    }
}
