namespace WelvaZo.Core
{
    /// <summary>
    /// Licence service reply to unregister-apple (iOS).
    /// 0 is left unused so that an unreadable status never reads as Success. 11 and 12 are the
    /// app's own codes for no usable reply (ProModule.InternalAuthorizeStatusException/UnexpectedResponse).
    /// </summary>
    public enum BMGSKAppleUnauthorizeStatus
    {
        Success = 1,
        CodeNotFound = 2,
        DeviceNotFound = 3,
        DeviceMismatch = 4,
        MissingParameters = 5,
        DevTool = 6,
        Exception = 11,
        UnexpectedResponse = 12
    }
}
