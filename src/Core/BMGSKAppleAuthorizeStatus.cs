namespace WelvaZo.Core
{
    /// <summary>
    /// Licence service reply to validate-apple-inapp (iOS register and validate).
    /// 0 is left unused so that an unreadable status never reads as Success. 11 and 12 are the
    /// app's own codes for no usable reply (ProModule.InternalAuthorizeStatusException/UnexpectedResponse).
    /// </summary>
    public enum BMGSKAppleAuthorizeStatus
    {
        Success = 1,
        NoCode = 2,
        InvalidCode = 3,
        BadSignature = 4,
        BadStatus = 5,
        DeviceOverLimit = 6,
        CodeOverUse = 7,
        NotAllowed = 8,
        Exception = 11,
        UnexpectedResponse = 12
    }
}
