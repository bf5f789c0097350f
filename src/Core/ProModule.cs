/*
 * Manages a per-device Pro Module license that lives in an encrypted, signed local file and is
 * confirmed against a remote authorize service. The query methods (IsLicenseValid, IsRegistered,
 * GetLicenseInfo) load the file into a shared cache when it has been reset, then copy values out
 * of it under one lock. The async void operations each load or receive a LicenseInfo and call one
 * of the ...WithSELVOVAN helpers, which POST JSON and return a response object. They map that
 * response's numeric status onto a LicenseStatus or an error message, then rewrite or delete the
 * file, refresh or reset the cache, and finally invoke the LicenseUpdateComplete callback. Demo
 * registration codes are handled locally with no request.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace WelvaZo.Core
{
    /// <summary>
    /// All state is static and shared by the whole process: one LicenseInfoCache and one lock
    /// object, both declared at the end of the class.
    /// </summary>
    public static class ProModule
    {
        /// <summary>
        /// Sixty seconds, assigned to HttpWebRequest.Timeout in each of the five request helpers.
        /// </summary>
        private const int AuthorizeTimeoutMS = 60000;

        /// <summary>
        /// These are written into a SelvovanAuthorizeResponse.status as strings when no usable reply
        /// arrives. The callers' switches handle them in their Exception and UnexpectedResponse
        /// cases, so the two values must keep matching those cases.
        /// </summary>
        private const int InternalAuthorizeStatusException = 11;
        /// <summary>
        /// The helpers use 12 when the reply deserializes to null. They use 11 when any exception
        /// is thrown while building, sending, receiving or parsing the request.
        /// </summary>
        private const int InternalAuthorizeStatusUnexpectedResponse = 12;

        // Public Definitions

        public delegate void LicenseUpdateComplete(bool aIsSuccess, string aErrorMsg);

        /// <summary>
        /// Undefined is also what StringToLicenseType returns for unknown text, so ReadLicenseFile
        /// rejects any file whose Type field maps to it.
        /// </summary>
        public enum LicenseType     { Undefined, Individual, Enterprise }
        /// <summary>
        /// NoLicenseFile and InvalidLicenseFile are set by ReadLicenseFile when a read fails.
        /// ValidateLicenseAsync deletes the license file when the status it computes is Undefined
        /// or InvalidLicenseFile.
        /// </summary>
        public enum LicenseStatus   { Undefined, NoLicenseFile, InvalidLicenseFile, InvalidReceipt,
                                      Active, Expired, Revoked }

        /// <summary>
        /// Mutable record of one license; its eight fields are the license file's contents minus
        /// the signature. Values move between instances with Set, so the cache's own instance is
        /// never handed to callers.
        /// </summary>
        public class LicenseInfo
        {
            public ProModule.LicenseType mType;
            public ProModule.LicenseStatus mStatus;

            /// <summary>
            /// DateTime.MinValue means no expiration is known. StringToExpiration also returns
            /// MinValue for a malformed value, which ReadLicenseFile treats as an invalid file.
            /// </summary>
            public DateTime mExpirationUTC;
            /// <summary>
            /// Platform and device ID default to the running device in Reset. ReadLicenseFile
            /// accepts a file only when both match those same calls, so a file copied from another
            /// device does not load.
            /// </summary>
            public string mPlatform;
            public string mDeviceID;
            public string mUserName;
            public string mUserID;
            public string mRegistrationCode;

            /// <summary>
            /// A new instance is not blank: Reset fills platform and device ID from the running
            /// device and sets the remaining strings to empty rather than null.
            /// </summary>
            public LicenseInfo()
              { Reset(); }


            /// <summary>
            /// Copies all eight fields. The string fields share references, which cannot cause
            /// aliasing problems because strings are immutable. aOther must not be null.
            /// </summary>
            public void Set(ProModule.LicenseInfo aOther)
            {
                this.mType = aOther.mType;
                this.mStatus = aOther.mStatus;

                this.mExpirationUTC = aOther.mExpirationUTC;
                this.mPlatform = aOther.mPlatform;
                this.mDeviceID = aOther.mDeviceID;
                this.mUserName = aOther.mUserName;
                this.mUserID = aOther.mUserID;
                this.mRegistrationCode = aOther.mRegistrationCode;
            }


            /// <summary>
            /// Restores the no-license defaults. LicenseInfoCache.Refresh calls this before every
            /// file read, so a failed read leaves these defaults plus whatever status
            /// ReadLicenseFile set.
            /// </summary>
            public void Reset()
            {
                this.mType = ProModule.LicenseType.Undefined;
                this.mStatus = ProModule.LicenseStatus.Undefined;

                this.mExpirationUTC = DateTime.MinValue;
                this.mPlatform = Map.GetAppOS();
                this.mDeviceID = Map.GetDeviceID();
                this.mUserName = "";
                this.mUserID = "";
                this.mRegistrationCode = "";
            }


            /// <summary>
            /// Compares the same eight fields Set copies, strings by value. DateTime inequality
            /// looks at ticks only, so two times that differ only in Kind count as equal. Throws if
            /// aOther is null. This is an overload, not an override of object.Equals.
            /// ValidateLicenseAsync uses it to skip rewriting the file when validation changed
            /// nothing.
            /// </summary>
            public bool Equals(ProModule.LicenseInfo aOther)
            {
                if (this.mType != aOther.mType) return false;
                if (this.mStatus != aOther.mStatus) return false;

                if (this.mExpirationUTC != aOther.mExpirationUTC) return false;
                if (this.mPlatform != aOther.mPlatform) return false;
                if (this.mDeviceID != aOther.mDeviceID) return false;
                if (this.mUserName != aOther.mUserName) return false;
                if (this.mUserID != aOther.mUserID) return false;
                if (this.mRegistrationCode != aOther.mRegistrationCode) return false;

                return true;
            }
        }

        public static string GetAppleProductID()
        {
            return "GMM_PRO_MODULE";
        }


        /// <summary>
        /// True only when the cached status is Active. GetInfo's result just says the cache is
        /// loaded, and Refresh marks it loaded even after a failed read, so the status test is what
        /// rejects a missing or corrupt file. The stored expiration is not compared here. A file
        /// still marked Active counts as valid until ValidateLicenseAsync rewrites its status.
        /// </summary>
        public static bool IsLicenseValid()
        {
            lock (mLock)
            {
                // Lazy load. The cache starts unloaded and becomes unloaded after any Reset.
                // Refreshing inside mLock means no writer can replace or delete the file while it
                // is being read.
                if (mLicenseInfoCache.IsValid() == false)
                  mLicenseInfoCache.Refresh();

                LicenseInfo licInfo = new LicenseInfo();

                if (mLicenseInfoCache.GetInfo(ref licInfo)  &&
                    (licInfo.mStatus == LicenseStatus.Active))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Treats any non-empty cached user ID as registered, whatever the status. For example, a
        /// file with Status=Expired and UserID=abc still gives true. A missing or unreadable file
        /// leaves the ID empty from Reset, giving false.
        /// </summary>
        public static bool IsRegistered()
        {
            lock (mLock)
            {
                if (mLicenseInfoCache.IsValid() == false)
                  mLicenseInfoCache.Refresh();

                LicenseInfo licInfo = new LicenseInfo();

                if (mLicenseInfoCache.GetInfo(ref licInfo) &&
                    (string.IsNullOrEmpty(licInfo.mUserID) == false))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Copies the cached info into the caller's object, so aInfo must already exist; the ref
        /// parameter is never reassigned. It also returns true when no file exists, so callers must
        /// inspect aInfo.mStatus, as RemoveLicenseAsync and ValidateLicenseAsync do for
        /// NoLicenseFile.
        /// </summary>
        public static bool GetLicenseInfo(ref ProModule.LicenseInfo aInfo)
        {
            lock (mLock)
            {
                if (mLicenseInfoCache.IsValid() == false)
                  mLicenseInfoCache.Refresh();

                if (mLicenseInfoCache.GetInfo(ref aInfo))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Registers a license from caller-supplied info and, when the registration is accepted,
        /// writes it as the license file. The demo code is checked first and takes precedence over
        /// type. iOS Individual licenses are confirmed with ValidateAppleIndividualWithSELVOVAN and
        /// Enterprise licenses with RegisterEnterpriseWithSELVOVAN. aInfo is modified in place
        /// (status and expiration) and the rest of its fields are written exactly as given. Being
        /// async void it cannot be awaited, so aComplete is the only completion signal.
        /// </summary>
        public static async void CreateLicenseAsync(ProModule.LicenseInfo aInfo,
                                              ProModule.LicenseUpdateComplete aComplete)
        {
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter - Type: " + aInfo.mType +
                                                         ", Status: " + aInfo.mStatus +
                                                         ", DeviceID: " + aInfo.mDeviceID +
                                                         ", Reg: " + aInfo.mRegistrationCode +
                                                         ", Exp" + aInfo.mExpirationUTC +
                                                         ", UserName: " + aInfo.mUserName +
                                                         ", UserID: " + aInfo.mUserID );

            bool isRegistered = false;
            string errorMsg = "";

            // First check for and handle the demo registration code
            if (IsDemoRegistrationCode(aInfo.mRegistrationCode))
            {
                // RegisterDemo sets Active and the demo expiration on aInfo when the demo period
                // has not passed. The file is then written below like any other license.
                isRegistered = RegisterDemo(aInfo, ref errorMsg);
            }

            // Individual iOS
            else if ((aInfo.mType == LicenseType.Individual) && (aInfo.mPlatform == "iOS"))
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "iOS Individual");

                // The helper never hands back null, because failures are substituted with an
                // internal status. Status arrives as a string and is converted with
                // StringUtils.GetInt32 so the switch can compare it with enum values cast to int.
                ProModule.SelvovanAuthorizeResponse validateResponse = await ValidateAppleIndividualWithSELVOVAN(aInfo);
                int validateStatus = StringUtils.GetInt32(validateResponse.status);

                // The expiration is copied before the status is examined, so aInfo keeps a server
                // date even when registration fails. The file, however, is written only when
                // isRegistered is set.
                if (string.IsNullOrEmpty(validateResponse.expirationDate) == false)
                    aInfo.mExpirationUTC = SelvovanAuthorizeStringToExpiration(validateResponse.expirationDate);

                switch (validateStatus)
                {
                    // Only Success registers an individual license. Every other listed status
                    // leaves isRegistered false and passes the server's errorMessage on to the
                    // callback.
                    case ((int)BMGSKAppleAuthorizeStatus.Success):
                        isRegistered = true;
                        aInfo.mStatus = LicenseStatus.Active;
                        break;
                    case (int)BMGSKAppleAuthorizeStatus.Exception:
                    case (int)BMGSKAppleAuthorizeStatus.UnexpectedResponse:
                        errorMsg = validateResponse.errorMessage;
                        break;
                    case (int)BMGSKAppleAuthorizeStatus.NoCode:
                    case (int)BMGSKAppleAuthorizeStatus.InvalidCode:
                    case (int)BMGSKAppleAuthorizeStatus.BadSignature:
                    case (int)BMGSKAppleAuthorizeStatus.BadStatus:
                    case (int)BMGSKAppleAuthorizeStatus.DeviceOverLimit:
                    case (int)BMGSKAppleAuthorizeStatus.CodeOverUse:
                    case (int)BMGSKAppleAuthorizeStatus.NotAllowed:
                        errorMsg = validateResponse.errorMessage;
                        break;
                    // An unrecognised code trips exc.Assert and is then handled as a failure
                    // carrying the server's message.
                    default:
                        exc.Assert(false);
                        errorMsg = validateResponse.errorMessage;
                        break;
                }

                exc.LogMessage(Configuration.LogLevel.Debug, "ValidateAppleIndividualWithSELVOVAN returned status: " + validateStatus);
            }
            
            // Enterprise
            else if (aInfo.mType == LicenseType.Enterprise)
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "Enterprise");

                // The enterprise path sends the registration code as the invoice identifier,
                // together with device and version details.
                ProModule.SelvovanAuthorizeResponse registerResponse = await RegisterEnterpriseWithSELVOVAN(aInfo);
                int registerStatus = StringUtils.GetInt32(registerResponse.status);

                if (string.IsNullOrEmpty(registerResponse.expirationDate) == false)
                    aInfo.mExpirationUTC = SelvovanAuthorizeStringToExpiration(registerResponse.expirationDate);

                switch (registerStatus)
                {
                    // AlreadyRegistered counts as success, just like Success: the license is
                    // written as Active.
                    case ((int)BMGSKEnterpriseAuthorizeStatus.Success):
                    case ((int)BMGSKEnterpriseAuthorizeStatus.AlreadyRegistered):
                        isRegistered = true;
                        aInfo.mStatus = ProModule.LicenseStatus.Active;
                        break;
                    // NotAllowed is also treated as registered, but with status Revoked. The file
                    // is written and aComplete reports success, yet IsLicenseValid then returns
                    // false because the status is not Active.
                    case ((int)BMGSKEnterpriseAuthorizeStatus.NotAllowed):
                        isRegistered = true;
                        aInfo.mStatus = ProModule.LicenseStatus.Revoked;
                        break;
                    case (int)BMGSKEnterpriseAuthorizeStatus.Exception:
                    case (int)BMGSKEnterpriseAuthorizeStatus.UnexpectedResponse:
                        errorMsg = registerResponse.errorMessage;
                        break;
                    case (int)BMGSKEnterpriseAuthorizeStatus.InvalidInvoice:
                    case (int)BMGSKEnterpriseAuthorizeStatus.MissingParameters:
                    case (int)BMGSKEnterpriseAuthorizeStatus.BadSignature:
                    case (int)BMGSKEnterpriseAuthorizeStatus.BadStatus:
                    case (int)BMGSKEnterpriseAuthorizeStatus.DevTool:
                    case (int)BMGSKEnterpriseAuthorizeStatus.Expired:
                    case (int)BMGSKEnterpriseAuthorizeStatus.AppVersionLimit:
                    case (int)BMGSKEnterpriseAuthorizeStatus.DeviceOverLimit:
                    case (int)BMGSKEnterpriseAuthorizeStatus.DemoNotEnabled:
                    case (int)BMGSKEnterpriseAuthorizeStatus.DemoExpired:
                        errorMsg = registerResponse.errorMessage;
                        break;
                    default:
                        exc.Assert(false);
                        errorMsg = registerResponse.errorMessage;
                        break;
                }

                exc.LogMessage(Configuration.LogLevel.Debug, "RegisterEnterpriseWithSELVOVAN returned status: " + registerStatus);
            }

            else
            {
                // Neither the demo code, iOS Individual nor Enterprise. The assertion fires,
                // isRegistered stays false and errorMsg stays empty, so the callback reports
                // failure without a message.
                exc.Assert(false);
            }

            bool isCreateSuccess = false;

            if (isRegistered)
            {
                // Writing the file and updating the cache happen under one lock, so a concurrent
                // query never sees a new file alongside stale cached values.
                lock (mLock)
                {
                    bool isWriteSuccess = WriteLicenseFile(aInfo);

                    if (isWriteSuccess)
                    {
                        exc.LogMessage(Configuration.LogLevel.Debug, "WriteLicenseFile Success");
                        isCreateSuccess = true;
                        // Refresh re-reads what was just written, so the cache holds the
                        // decrypted, signature-checked file rather than aInfo. For example, an
                        // aInfo whose platform differs from Map.GetAppOS() writes successfully but
                        // reloads with status InvalidLicenseFile.
                        mLicenseInfoCache.Refresh();
                    }
                    else
                    {
                        exc.LogMessage(Configuration.LogLevel.Debug, "WriteLicenseFile Fail");
                        // WriteLicenseFile has already tried to delete the file on failure. The
                        // reset forces the next query to read whatever is on disk.
                        mLicenseInfoCache.Reset();
                        errorMsg = Localization.GetString("core_could_not_create_lic_file");
                    }
                }
            }
            
            if (isCreateSuccess)
            {
                // The three warning flags are set back to true only after a successful create. The
                // remove and unregister operations set them regardless of outcome.
                Map.Configuration.WarnProModuleNearExpiration = true;
                Map.Configuration.WarnProModuleExpired = true;
                Map.Configuration.WarnProModuleRevoked = true;
            }

            if (aComplete != null)
                aComplete(isCreateSuccess, errorMsg);
        }


        /// <summary>
        /// Releases the current license and deletes the local file. When no file exists it reports
        /// success without any request. A demo code is released locally; any other license goes
        /// through UnregisterEnterpriseWithSELVOVAN. The file is deleted and the cache reset
        /// whatever the server answered, so the reported success describes only the remote step.
        /// For example, a timeout yields (false, exception message) even though the license is
        /// already gone locally.
        /// </summary>
        public static async void RemoveLicenseAsync(ProModule.LicenseUpdateComplete aComplete)
        {
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter");

            ProModule.LicenseInfo currentInfo = new LicenseInfo();

            if (GetLicenseInfo(ref currentInfo) == false)
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "Failed to get license info");

                if (aComplete != null)
                   aComplete(false, Localization.GetString("core_failed_to_get_lic_info"));

                return;
            }

            // Only NoLicenseFile stops here. A file that failed to read carries status
            // InvalidLicenseFile plus Reset's defaults (empty registration code), so it continues
            // to the remote unregister with an empty invoice.
            if (currentInfo.mStatus == ProModule.LicenseStatus.NoLicenseFile)
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "No license file");

                if (aComplete != null)
                    aComplete(true, "");

                return;
            }

            bool isSuccess = false;
            string errorMsg = "";

            if (IsDemoRegistrationCode(currentInfo.mRegistrationCode))
            {
                isSuccess = UnregisterDemo(currentInfo, ref errorMsg);
            }
            else
            {
                ProModule.SelvovanAuthorizeResponse unregisterResponse = await UnregisterEnterpriseWithSELVOVAN(currentInfo);
                int unregisterStatus = StringUtils.GetInt32(unregisterResponse.status);

                // Only Success sets isSuccess. The default case asserts and leaves errorMsg empty.
                switch (unregisterStatus)
                {
                    case ((int)BMGSKEnterpriseUnauthorizeStatus.Success):
                        isSuccess = true;
                        break;
                    case (int)BMGSKEnterpriseUnauthorizeStatus.Exception:
                    case (int)BMGSKEnterpriseUnauthorizeStatus.UnexpectedResponse:
                        errorMsg = unregisterResponse.errorMessage;
                        break;
                    case (int)BMGSKEnterpriseUnauthorizeStatus.InvalidInvoice:
                    case (int)BMGSKEnterpriseUnauthorizeStatus.InvoiceNotFound:
                    case (int)BMGSKEnterpriseUnauthorizeStatus.DeviceNotFound:
                    case (int)BMGSKEnterpriseUnauthorizeStatus.DeviceMismatch:
                    case (int)BMGSKEnterpriseUnauthorizeStatus.UserMismatch:
                    case (int)BMGSKEnterpriseUnauthorizeStatus.MissingParameters:
                    case (int)BMGSKEnterpriseUnauthorizeStatus.BadSignature:
                    case (int)BMGSKEnterpriseUnauthorizeStatus.DevTool:
                        errorMsg = unregisterResponse.errorMessage;
                        break;
                    default:
                        exc.Assert(false);
                        break;
                }

                exc.LogMessage(Configuration.LogLevel.Debug, "UnregisterEnterpriseWithSELVOVAN returned status: " + unregisterStatus);
            }

            // Delete the license file either way
            lock (mLock)
            {
                // Deleting and resetting under one lock means the next query reloads and finds
                // NoLicenseFile.
                FileSysUtils.DeleteFile(FileSysUtils.GetProModuleLicenseFilename());
                mLicenseInfoCache.Reset();
            }

            // These flags are set back to true whether or not the server accepted the unregister.
            Map.Configuration.WarnProModuleNearExpiration = true;
            Map.Configuration.WarnProModuleExpired = true;
            Map.Configuration.WarnProModuleRevoked = true;

            if (aComplete != null)
                aComplete(isSuccess, errorMsg);
        }

        /// <summary>
        /// Attaches the user name, user ID and registration code from aInfo to the currently cached
        /// license and confirms it with ValidateAppleIndividualWithSELVOVAN. No other field of
        /// aInfo is used. Unlike CreateLicenseAsync, it neither changes the status nor applies the
        /// reply's expiration date, so the rewritten file keeps the cached type, status,
        /// expiration, platform and device ID.
        /// </summary>
        public static async void RegisterAppleIndividualAsync(ProModule.LicenseInfo aInfo,
                                                        ProModule.LicenseUpdateComplete aComplete)
        {
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter - Type: " + aInfo.mType +
                                                         ", Status: " + aInfo.mStatus +
                                                         ", DeviceID: " + aInfo.mDeviceID +
                                                         ", Reg: " + aInfo.mRegistrationCode +
                                                         ", Exp" + aInfo.mExpirationUTC +
                                                         ", UserName: " + aInfo.mUserName +
                                                         ", UserID: " + aInfo.mUserID );

            ProModule.LicenseInfo currentInfo = new LicenseInfo();

            if (GetLicenseInfo(ref currentInfo) == false)
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "Failed to get license info");

                if (aComplete != null)
                   aComplete(false, Localization.GetString("core_failed_to_get_lic_info"));

                return;
            }

            // Only these three fields come from the caller; everything else, including the status
            // written later, comes from the cache.
            currentInfo.mUserName = aInfo.mUserName;
            currentInfo.mUserID = aInfo.mUserID;
            currentInfo.mRegistrationCode = aInfo.mRegistrationCode;

            ProModule.SelvovanAuthorizeResponse registerResponse = await ValidateAppleIndividualWithSELVOVAN(currentInfo);
            int registerStatus = StringUtils.GetInt32(registerResponse.status);

            bool isRegisterSuccess = false;
            string errorMsg = "";

            // Only Success leads to a write. Every other status, recognised or not, returns the
            // server's errorMessage through the callback.
            switch (registerStatus)
            {
                case ((int)BMGSKAppleAuthorizeStatus.Success):
                    isRegisterSuccess = true;
                    break;
                case (int)BMGSKAppleAuthorizeStatus.Exception:
                case (int)BMGSKAppleAuthorizeStatus.UnexpectedResponse:
                    errorMsg = registerResponse.errorMessage;
                    break;
                case (int)BMGSKAppleAuthorizeStatus.NoCode:
                case (int)BMGSKAppleAuthorizeStatus.InvalidCode:
                case (int)BMGSKAppleAuthorizeStatus.BadSignature:
                case (int)BMGSKAppleAuthorizeStatus.BadStatus:
                case (int)BMGSKAppleAuthorizeStatus.DeviceOverLimit:
                case (int)BMGSKAppleAuthorizeStatus.CodeOverUse:
                case (int)BMGSKAppleAuthorizeStatus.NotAllowed:
                    errorMsg = registerResponse.errorMessage;
                    break;
                default:
                    exc.Assert(false);
                    errorMsg = registerResponse.errorMessage;
                    break;
            }

            exc.LogMessage(Configuration.LogLevel.Debug, "ValidateAppleIndividualWithSELVOVAN returned status: " + registerStatus);

            bool isUpdateSuccess = false;

            if (isRegisterSuccess)
            {
                lock (mLock)
                {
                    // currentInfo, the merged copy, is written, not aInfo. The refresh that
                    // follows reloads it through ReadLicenseFile.
                    bool isWriteSuccess = WriteLicenseFile(currentInfo);

                    if (isWriteSuccess)
                    {
                        exc.LogMessage(Configuration.LogLevel.Debug, "WriteLicenseFile Success");
                        isUpdateSuccess = true;
                        mLicenseInfoCache.Refresh();
                    }
                    else
                    {
                        exc.LogMessage(Configuration.LogLevel.Debug, "WriteLicenseFile Fail");
                        mLicenseInfoCache.Reset();
                        errorMsg = Localization.GetString("core_could_not_update_lic_file");
                    }
                }
            }

            if (aComplete != null)
                aComplete(isUpdateSuccess, errorMsg);
        }


        /// <summary>
        /// Asks the server to release this device's individual license, sending only the device ID.
        /// It then deletes the local file, resets the cache and sets the warning flags back to true
        /// whatever the reply. There is no NoLicenseFile check here, so the request is sent even
        /// when no file exists.
        /// </summary>
        public static async void UnregisterAppleIndividualAsync(ProModule.LicenseUpdateComplete aComplete)
        {
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter");

            ProModule.LicenseInfo currentInfo = new LicenseInfo();

            if (GetLicenseInfo(ref currentInfo) == false)
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "Failed to get license info");

                if (aComplete != null)
                   aComplete(false, Localization.GetString("core_failed_to_get_lic_info"));

                return;
            }

            // When no file was read, currentInfo's device ID still comes from Reset's call to
            // Map.GetDeviceID(), so the request names the running device.
            ProModule.SelvovanAuthorizeResponse unregisterResponse = await UnregisterAppleIndividualWithSELVOVAN(currentInfo);
            int unregisterStatus = StringUtils.GetInt32(unregisterResponse.status);

            bool isUnregisterSuccess = false;
            string errorMsg = "";

            switch (unregisterStatus)
            {
                case ((int)BMGSKAppleUnauthorizeStatus.Success):
                    isUnregisterSuccess = true;
                    break;
                case (int)BMGSKAppleUnauthorizeStatus.Exception:
                case (int)BMGSKAppleUnauthorizeStatus.UnexpectedResponse:
                    errorMsg = unregisterResponse.errorMessage;
                    break;
                case (int)BMGSKAppleUnauthorizeStatus.CodeNotFound:
                case (int)BMGSKAppleUnauthorizeStatus.DeviceNotFound:
                case (int)BMGSKAppleUnauthorizeStatus.DeviceMismatch:
                case (int)BMGSKAppleUnauthorizeStatus.MissingParameters:
                case (int)BMGSKAppleUnauthorizeStatus.DevTool:
                    errorMsg = unregisterResponse.errorMessage;
                    break;
                default:
                    exc.Assert(false);
                    errorMsg = unregisterResponse.errorMessage;
                    break;
            }

            exc.LogMessage(Configuration.LogLevel.Debug, "UnregisterAppleIndividualWithSELVOVAN returned status: " + unregisterStatus);

            // Delete the license file regardless of status
            lock (mLock)
            {
                FileSysUtils.DeleteFile(FileSysUtils.GetProModuleLicenseFilename());
                mLicenseInfoCache.Reset();
            }

            Map.Configuration.WarnProModuleNearExpiration = true;
            Map.Configuration.WarnProModuleExpired = true;
            Map.Configuration.WarnProModuleRevoked = true;

            if (aComplete != null)
                aComplete(isUnregisterSuccess, errorMsg);
        }


        /// <summary>
        /// Re-checks the current license, computing a new status and expiration into a copy, then
        /// deletes, rewrites or leaves the file. Each return path calls aComplete with (true, ""),
        /// so callers see the result only through later license queries. When no file exists
        /// nothing is done. After the check, a status of Undefined or InvalidLicenseFile deletes
        /// the file, any other change to the eight fields rewrites it, and no change leaves the
        /// disk and cache alone.
        /// </summary>
        public static async void ValidateLicenseAsync(ProModule.LicenseUpdateComplete aComplete)
        {
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter");

            ProModule.LicenseInfo currentInfo = new LicenseInfo();

            if (GetLicenseInfo(ref currentInfo) == false)
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "Failed to get license info");

                if (aComplete != null)
                   aComplete(/*isSuccess*/true, "");

                return;
            }

            if (currentInfo.mStatus == ProModule.LicenseStatus.NoLicenseFile)
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "No license file");

                if (aComplete != null)
                    aComplete(true, "");

                return;
            }

            ProModule.LicenseInfo validatedInfo = new LicenseInfo();
            // validatedInfo begins as an exact copy, so the final Equals against currentInfo
            // detects precisely what validation changed.
            validatedInfo.Set(currentInfo);

            // Check the demo registration code just for convenience (Demo licenses will only be
            // local, we won't do anything in the SELVOVAN service on the demo license)
            if (IsDemoRegistrationCode(currentInfo.mRegistrationCode))
            {
                // Demo licenses never reach the server; ValidateDemo only reapplies the fixed
                // expiration and may mark the license Expired.
                ValidateDemo(validatedInfo);
            }

            // Individual iOS
            else if ((currentInfo.mType == LicenseType.Individual) && (currentInfo.mPlatform == "iOS"))
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "iOS Individual");

                // currentInfo is sent and validatedInfo receives the results, keeping the original
                // available for comparison.
                ProModule.SelvovanAuthorizeResponse validateResponse = await ValidateAppleIndividualWithSELVOVAN(currentInfo);
                int validateStatus = StringUtils.GetInt32(validateResponse.status);

                if (string.IsNullOrEmpty(validateResponse.expirationDate) == false)
                    validatedInfo.mExpirationUTC = SelvovanAuthorizeStringToExpiration(validateResponse.expirationDate);

                switch (validateStatus)
                {
                    case ((int)BMGSKAppleAuthorizeStatus.Success):
                        validatedInfo.mStatus = ProModule.LicenseStatus.Active;
                        break;
                    // A transport failure or an unreadable reply leaves the status as it was, so
                    // an unreachable server does not change an individual license.
                    case (int)BMGSKAppleAuthorizeStatus.Exception:
                    case (int)BMGSKAppleAuthorizeStatus.UnexpectedResponse:
                        break;
                    // These rejections set Undefined, which the cleanup below turns into deletion
                    // of the license file.
                    case (int)BMGSKAppleAuthorizeStatus.NoCode:
                    case (int)BMGSKAppleAuthorizeStatus.InvalidCode:
                    case (int)BMGSKAppleAuthorizeStatus.BadSignature:
                    case (int)BMGSKAppleAuthorizeStatus.BadStatus:
                    case (int)BMGSKAppleAuthorizeStatus.DeviceOverLimit:
                        validatedInfo.mStatus = ProModule.LicenseStatus.Undefined;
                        break;
                    // CodeOverUse keeps the file but marks it Expired. The file is rewritten, and
                    // IsLicenseValid starts returning false.
                    case (int)BMGSKAppleAuthorizeStatus.CodeOverUse:
                        validatedInfo.mStatus = LicenseStatus.Expired;
                        break;
                    case (int)BMGSKAppleAuthorizeStatus.NotAllowed:
                        validatedInfo.mStatus = ProModule.LicenseStatus.Revoked;
                        break;
                    default:
                        exc.Assert(false);
                        break;
                }

                exc.LogMessage(Configuration.LogLevel.Debug, "ValidateAppleIndividualWithSELVOVAN returned status: " + validateStatus);
            }
            
            // Enterprise
            else if (currentInfo.mType == LicenseType.Enterprise)
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "Enterprise");

                ProModule.SelvovanAuthorizeResponse validateResponse = await ValidateEnterpriseWithSELVOVAN(currentInfo);
                int validateStatus = StringUtils.GetInt32(validateResponse.status);

                if (string.IsNullOrEmpty(validateResponse.expirationDate) == false)
                    validatedInfo.mExpirationUTC = SelvovanAuthorizeStringToExpiration(validateResponse.expirationDate);

                switch (validateStatus)
                {
                    case ((int)BMGSKEnterpriseValidateStatus.Success):
                        validatedInfo.mStatus = ProModule.LicenseStatus.Active;
                        break;
                    // Any of these enterprise rejections sets Undefined, so the license file is
                    // deleted below.
                    case (int)BMGSKEnterpriseValidateStatus.InvalidInvoice:
                    case (int)BMGSKEnterpriseValidateStatus.MissingParameters:
                    case (int)BMGSKEnterpriseValidateStatus.BadSignature:
                    case (int)BMGSKEnterpriseValidateStatus.BadStatus:
                    case (int)BMGSKEnterpriseValidateStatus.DevTool:
                    case (int)BMGSKEnterpriseValidateStatus.AppVersionLimit:
                        validatedInfo.mStatus = ProModule.LicenseStatus.Undefined;
                        break;
                    case (int)BMGSKEnterpriseValidateStatus.Expired:
                        validatedInfo.mStatus = ProModule.LicenseStatus.Expired;
                        break;
                    case (int)BMGSKEnterpriseValidateStatus.NotAllowed:
                        validatedInfo.mStatus = ProModule.LicenseStatus.Revoked;
                        break;
                    // When the server cannot be reached, an Active enterprise license is
                    // downgraded to Expired once the current clock reading passes its stored
                    // expiration; any other status is left as is. For example, Active with an
                    // expiration one minute in the past becomes Expired and the file is rewritten.
                    case (int)BMGSKEnterpriseValidateStatus.Exception:
                    case (int)BMGSKEnterpriseValidateStatus.UnexpectedResponse:
                        if ((currentInfo.mStatus == ProModule.LicenseStatus.Active)  &&
                            (DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc) > currentInfo.mExpirationUTC))
                            validatedInfo.mStatus = ProModule.LicenseStatus.Expired;
                        break;
                    default:
                        exc.Assert(false);
                        break;
                }

                exc.LogMessage(Configuration.LogLevel.Debug, "ValidateEnterpriseWithSELVOVAN returned status: " + validateStatus);
            }
            else
            {
                // A license that matched no branch keeps its copied status. For example, a corrupt
                // file reads back as type Undefined with status InvalidLicenseFile, lands here,
                // and is deleted by the cleanup below.
                exc.Assert(false);
            }

            // If status is not valid, remove the license file
            if ((validatedInfo.mStatus == ProModule.LicenseStatus.Undefined) ||
                (validatedInfo.mStatus == ProModule.LicenseStatus.InvalidLicenseFile))
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "Removing license file");

                lock (mLock)
                {
                    FileSysUtils.DeleteFile(FileSysUtils.GetProModuleLicenseFilename());
                    mLicenseInfoCache.Reset();
                }

                exc.LogMessage(Configuration.LogLevel.Error, "Removed Pro Module license on validate");
            }
            else if (currentInfo.Equals(validatedInfo) == false)
            {
                lock (mLock)
                {
                    bool isWriteSuccess = WriteLicenseFile(validatedInfo);

                    if (isWriteSuccess)
                    {
                        exc.LogMessage(Configuration.LogLevel.Debug, "WriteLicenseFile Success");
                        mLicenseInfoCache.Refresh();
                    }
                    else
                    {
                        exc.LogMessage(Configuration.LogLevel.Debug, "WriteLicenseFile Fail");
                        // A failed rewrite resets the cache. WriteLicenseFile has already tried to
                        // delete the file, so the next query sees whatever remains on disk.
                        mLicenseInfoCache.Reset();
                    }
                }
            }

            if (aComplete != null)
                aComplete(/*isSuccess*/true, "");
        }


        /// <summary>
        /// Display pattern for the shape ValidateRegistrationCodeFormat accepts: six characters, a
        /// hyphen, then eight characters.
        /// </summary>
        public static string GetRegistrationCodeFormat()
        {
            return "xxxxxx-xxxxxxxx";
        }


        /// <summary>
        /// Checks shape only, never whether the code exists. The code must split on '-' into
        /// exactly two parts. The first part must be six characters that StringUtils.IsValidInt32
        /// accepts and the second eight characters that StringUtils.IsAlphaNumeric accepts. For
        /// example, "123456-ABCD1234" passes, while "123456-ABCD123" fails the length check.
        /// </summary>
        public static bool ValidateRegistrationCodeFormat(string aRegistrationCode)
        {
            StringList regList = StringUtils.ParseDelimitedString(aRegistrationCode, '-', false, true, false, true);

            if (regList.Count != 2)
                return false;

            if (regList[0].Length != 6)
                return false;

            if (StringUtils.IsValidInt32((string)regList[0]) == false)
                return false;

            if (regList[1].Length != 8)
                return false;

            if (StringUtils.IsAlphaNumeric((string)regList[1]) == false)
                return false;

            return true;
        }


        /// <summary>
        /// Loads the license file into aInfo, checking every field. Each failure is raised as an
        /// exception that the catch turns into a false return; aInfo then keeps the status set
        /// before the failure and its other fields are untouched. The decrypted first line holds
        /// nine comma-separated key=value fields in fixed order: Type, Status, Expiration,
        /// Platform, DeviceID, UserName, UserID, Registration, Sign. aInfo is assigned only after
        /// every check, including the signature, has passed.
        /// </summary>
        private static bool ReadLicenseFile(ref ProModule.LicenseInfo aInfo)
        {
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter");

            bool retVal = false;

            TextFile licFile = new TextFile();

            try
            {
                // Set first, so any later failure reports InvalidLicenseFile. Only the
                // missing-file case overrides it with NoLicenseFile.
                aInfo.mStatus = ProModule.LicenseStatus.InvalidLicenseFile;

                string licFilename = FileSysUtils.GetProModuleLicenseFilename();

                if (FileSysUtils.FileExists(licFilename) == false)
                {
                    aInfo.mStatus = LicenseStatus.NoLicenseFile;
                    throw new Exception("No license file");
                }

                if (licFile.OpenRead(licFilename) == false)
                    throw new Exception("Unable to open license file");

                // Only the first line is read; anything after it is ignored.
                string encryptedLine = licFile.ReadLine();

                if (string.IsNullOrEmpty(encryptedLine))
                    throw new Exception("License file is empty");

                string contentString = EncryptionUtils.DecryptString(encryptedLine);

                StringList contentList = StringUtils.ParseDelimitedString(contentString, ',', false, true, false, true);

                // More than nine fields is accepted; only the first nine positions are checked,
                // each by its key prefix.
                int fieldI = 0;

                // There should always be nine fields, the first field is the license type
                if (contentList.Count < 9)
                    throw new Exception("Invalid number of fields in license file");

                // First field should always be license type
                fieldI = 0;

                // Each field must begin with its key at position 0. The value is everything after
                // the first '=', so a value may itself contain '='.
                if (contentList[fieldI].IndexOf("Type=") != 0)
                    throw new Exception("Invalid license type key");

                // StringToLicenseType matches case-insensitively and returns Undefined for unknown
                // text, which is rejected next.
                ProModule.LicenseType licType = StringToLicenseType(contentList[fieldI].Substring(contentList[fieldI].IndexOf('=')+1));

                if (licType == LicenseType.Undefined)
                    throw new Exception("Invalid license type");

                // Second field should always be status
                fieldI = 1;

                if (contentList[fieldI].IndexOf("Status=") != 0)
                    throw new Exception("Invalid status key");

                ProModule.LicenseStatus licStatus = StringToLicenseStatus(contentList[fieldI].Substring(contentList[fieldI].IndexOf('=')+1));

                if (licStatus == LicenseStatus.Undefined)
                    throw new Exception("Invalid status");

                // Third field should always be expiration
                fieldI = 2;

                if (contentList[fieldI].IndexOf("Expiration=") != 0)
                    throw new Exception("Invalid expiration key");

                // A malformed expiration yields MinValue and is rejected. Out-of-range parts throw
                // inside StringToExpiration, and the catch treats that as an invalid file.
                DateTime licExpirationUTC = StringToExpiration(contentList[fieldI].Substring(contentList[fieldI].IndexOf('=')+1));

                if (licExpirationUTC == DateTime.MinValue)
                    throw new Exception("Invalid expiration");

                // Fourth field should always be platform
                fieldI = 3;

                if (contentList[fieldI].IndexOf("Platform=") != 0)
                    throw new Exception("Invalid platform key");

                string licPlatform = contentList[fieldI].Substring(contentList[fieldI].IndexOf('=')+1);

                // The comparison is case-sensitive, so the platform text must match Map.GetAppOS()
                // exactly.
                if (string.Compare(licPlatform, Map.GetAppOS()) != 0)
                    throw new Exception("Invalid platform");

                // Fifth field should always be device ID
                fieldI = 4;

                if (contentList[fieldI].IndexOf("DeviceID=") != 0)
                    throw new Exception("Invalid device ID key");

                string licDeviceID = contentList[fieldI].Substring(contentList[fieldI].IndexOf('=')+1);

                if (string.Compare(licDeviceID, Map.GetDeviceID()) != 0)
                    throw new Exception("Invalid device ID");

                // Sixth field should always be user name
                fieldI = 5;

                if (contentList[fieldI].IndexOf("UserName=") != 0)
                    throw new Exception("Invalid User Name key");

                // User name, user ID and registration code are taken as-is and may be empty.
                string licUserName = contentList[fieldI].Substring(contentList[fieldI].IndexOf('=')+1);

                // Seventh is user ID
                fieldI = 6;

                if (contentList[fieldI].IndexOf("UserID=") != 0)
                    throw new Exception("Invalid User ID key");

                string licUserID = contentList[fieldI].Substring(contentList[fieldI].IndexOf('=')+1);

                // Eighth is registration code
                fieldI = 7;

                if (contentList[fieldI].IndexOf("Registration=") != 0)
                    throw new Exception("Invalid registration code key");

                string licRegCode = contentList[fieldI].Substring(contentList[fieldI].IndexOf('=')+1);

                // Ninth field should always be signature
                fieldI = 8;

                if (contentList[fieldI].IndexOf("Sign=") != 0)
                    throw new Exception("Invalid signature key");

                string licenseSignature = contentList[fieldI].Substring(contentList[fieldI].IndexOf('=')+1);

                // The signed text is everything before the first ", Sign=", which is the
                // licContent string WriteLicenseFile hashed. Because the salt contains the device
                // ID, a file signed on another device fails here as well.
                if (ValidateSignature((contentString.Substring(0, contentString.IndexOf(", Sign="))), licenseSignature) == false)
                    throw new Exception("Invalid signature");

                aInfo.mType = licType;
                aInfo.mStatus = licStatus;

                aInfo.mExpirationUTC = licExpirationUTC;
                aInfo.mPlatform = licPlatform;
                aInfo.mDeviceID = licDeviceID;
                aInfo.mUserName = licUserName;
                aInfo.mUserID = licUserID;
                aInfo.mRegistrationCode = licRegCode;

                retVal = true;
            }
            catch (Exception eX)
            {
                exc.LogMessage(Configuration.LogLevel.Debug, "Exception - " + eX.Message);
            }

            // Closed after the try, so the file is released on both the success and failure paths.
            if (licFile.IsOpen())
                licFile.Close();

            return retVal;
        }

        /// <summary>
        /// Serialises aInfo in the key order ReadLicenseFile expects, appends a salted hash of that
        /// text as the Sign field, encrypts the whole line and writes it as the file's single line.
        /// Any change to the format here must be matched in ReadLicenseFile, or every later read
        /// fails and the cache reports InvalidLicenseFile. The callers shown hold mLock around this
        /// call and refresh or reset the cache afterwards.
        /// </summary>
        private static bool WriteLicenseFile(ProModule.LicenseInfo aInfo)
        {
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter");

            bool retVal = false;

            string licContent = "Type=" + LicenseTypeToString(aInfo.mType) +
                               ", Status=" + LicenseStatusToString(aInfo.mStatus) +

                               ", Expiration=" + ExpirationToString(aInfo.mExpirationUTC) +
                               ", Platform=" + aInfo.mPlatform +
                               ", DeviceID=" + aInfo.mDeviceID +
                               ", UserName=" + aInfo.mUserName +
                               ", UserID=" + aInfo.mUserID +
                               ", Registration=" + aInfo.mRegistrationCode;

            // ", Sign=" is the exact separator ReadLicenseFile searches for to recover the signed
            // prefix.
            string licContentSigned = licContent + ", Sign=" + GetSignature(licContent);

            string licEncrypted = EncryptionUtils.EncryptString(licContentSigned);

            TextFile licFile = new TextFile();

            try
            {
                if (licFile.OpenWrite(FileSysUtils.GetProModuleLicenseFilename(), false))
                {
                    licFile.WriteLine(licEncrypted);
                    retVal = true;
                }
            }
            catch (Exception eX)
            {
                exc.ReportException(eX);
            }

            if (licFile.IsOpen())
                licFile.Close();

            // Whether opening or writing failed, the file is deleted, including any earlier valid
            // license, so the next read reports NoLicenseFile instead of loading a partial line.
            if (retVal == false)
            {
                // Delete the file if we failed to write a valid file
                exc.LogMessage(Configuration.LogLevel.Debug, "Deleteing license file");

                FileSysUtils.DeleteFile(FileSysUtils.GetProModuleLicenseFilename());
            }

            return retVal;
        }

        /// <summary>
        /// Pairs an enum value with the exact text stored in the license file. The table below
        /// provides the mapping in both directions.
        /// </summary>
        private class LicenseTypeInfo
        {
            public ProModule.LicenseType mType;
            public string mDesc;

            public LicenseTypeInfo(ProModule.LicenseType aType, string aDesc)
            { mType = aType;  mDesc = aDesc; }
        }

        private class LicenseStatusInfo
        {
            public ProModule.LicenseStatus mStatus;
            public string mDesc;

            public LicenseStatusInfo(ProModule.LicenseStatus aStatus, string aDesc)
            { mStatus = aStatus;  mDesc = aDesc; }
        }

        /// <summary>
        /// The descriptions are part of the file format. Renaming one makes existing files parse
        /// that field as Undefined, and ReadLicenseFile rejects them.
        /// </summary>
        private static readonly ProModule.LicenseTypeInfo[] mLicenseTypeInfoTable = { new LicenseTypeInfo(LicenseType.Undefined, "Undefined"),
                                                                                new LicenseTypeInfo(LicenseType.Individual, "Individual"),
                                                                                new LicenseTypeInfo(LicenseType.Enterprise, "Enterprise") };

        /// <summary>
        /// Every LicenseStatus value appears once, so writing never misses. Reading "Undefined"
        /// gives Undefined, which ReadLicenseFile rejects, so a file written with status Undefined
        /// cannot be loaded back.
        /// </summary>
        private static readonly ProModule.LicenseStatusInfo[] mLicenseStatusInfoTable = { new LicenseStatusInfo(LicenseStatus.Undefined, "Undefined"),
                                                                                    new LicenseStatusInfo(LicenseStatus.NoLicenseFile, "NoLicenseFile"),
                                                                                    new LicenseStatusInfo(LicenseStatus.InvalidLicenseFile, "InvalidLicenseFile"),
                                                                                    new LicenseStatusInfo(LicenseStatus.InvalidReceipt, "InvalidReceipt"),
                                                                                    new LicenseStatusInfo(LicenseStatus.Active, "Active"),
                                                                                    new LicenseStatusInfo(LicenseStatus.Expired, "Expired"),
                                                                                    new LicenseStatusInfo(LicenseStatus.Revoked, "Revoked") };


        /// <summary>
        /// Scans the table linearly. For an enum value outside the table, such as a cast integer,
        /// it asserts and falls back to the first entry's text.
        /// </summary>
        private static string LicenseTypeToString(ProModule.LicenseType aType)
        {
            foreach (LicenseTypeInfo typeInfo in mLicenseTypeInfoTable)
            {
                if (typeInfo.mType == aType)
                    return typeInfo.mDesc;
            }

            exc.Assert(false);
            return mLicenseTypeInfoTable[0].mDesc;
        }

        /// <summary>
        /// Case-insensitive match, so "enterprise" reads as Enterprise. Unknown text returns
        /// Undefined, which the caller treats as an error.
        /// </summary>
        private static ProModule.LicenseType StringToLicenseType(string aDesc)
        {
            foreach (LicenseTypeInfo typeInfo in mLicenseTypeInfoTable)
            {
                if (string.Compare(typeInfo.mDesc, aDesc, true) == 0)
                    return typeInfo.mType;
            }

            return LicenseType.Undefined;
        }

        /// <summary>
        /// Same lookup and fallback as LicenseTypeToString, over the status table.
        /// </summary>
        private static string LicenseStatusToString(ProModule.LicenseStatus aStatus)
        {
            foreach (LicenseStatusInfo statusInfo in mLicenseStatusInfoTable)
            {
                if (statusInfo.mStatus == aStatus)
                    return statusInfo.mDesc;
            }

            exc.Assert(false);
            return mLicenseStatusInfoTable[0].mDesc;
        }

        /// <summary>
        /// Case-insensitive, returning Undefined for unknown text, the same value ReadLicenseFile
        /// rejects.
        /// </summary>
        private static ProModule.LicenseStatus StringToLicenseStatus(string aDesc)
        {
            foreach (LicenseStatusInfo statusInfo in mLicenseStatusInfoTable)
            {
                if (string.Compare(statusInfo.mDesc, aDesc, true) == 0)
                    return statusInfo.mStatus;
            }

            return LicenseStatus.Undefined;
        }

        /// <summary>
        /// Joins year, month, day, hour and minute with underscores. The year is padded to four
        /// digits and the rest to two, so minute 7 is written as 07. Seconds, milliseconds and Kind
        /// are dropped.
        /// </summary>
        private static string ExpirationToString(DateTime aExpiration)
        {
            return ((aExpiration.Year.ToString("0000")) + "_" +
                    (aExpiration.Month.ToString("00")) + "_" +
                    (aExpiration.Day.ToString("00")) + "_" +
                    (aExpiration.Hour.ToString("00")) + "_" +
                    (aExpiration.Minute.ToString("00")));
        }

        /// <summary>
        /// Inverse of ExpirationToString. It expects exactly five underscore-separated integers and
        /// returns MinValue otherwise. Parts are bounded only to the Int32 range, so a value such
        /// as month 13 makes the DateTime constructor throw an ArgumentOutOfRangeException rather
        /// than return MinValue. The result has Kind Unspecified.
        /// </summary>
        private static DateTime StringToExpiration(string aExpriation)
        {
            bool isValid = false;
            ValListInt64 yymmddMMvals = StringUtils.ParseDelimitedStringToInt64Values(aExpriation, '_', ref isValid,
                                                                                    Int32.MinValue, Int32.MaxValue, false);

            if (isValid && (yymmddMMvals.Count == 5))
            {
                int year = (int)yymmddMMvals[0];
                int month = (int)yymmddMMvals[1];
                int day = (int)yymmddMMvals[2];
                int hour = (int)yymmddMMvals[3];
                int minute = (int)yymmddMMvals[4];
                int sec = 0;

                return (new DateTime(year, month, day, hour, minute, sec));
            }

            return (DateTime.MinValue);
        }

        /// <summary>
        /// Parses the server's expiration text with DateTime.TryParse under the current culture.
        /// Unparseable text leaves DateTime.MinValue. If that is written, it is stored as year 1,
        /// month 1, day 1 at 00:00, reads back as MinValue again, and the next ReadLicenseFile
        /// rejects it.
        /// </summary>
        private static DateTime SelvovanAuthorizeStringToExpiration(string aExpriation)
        {
            DateTime retVal = DateTime.MinValue;

            if (DateTime.TryParse(aExpriation, out retVal) == true)
            {
                // Clear seconds out
                retVal = retVal.AddSeconds(-retVal.Second);
            }

            return retVal;
        }


        /// <summary>
        /// Salted hash of the unsigned license text. The salt contains Map.GetDeviceID(), so
        /// identical content signs differently on a device with another ID.
        /// </summary>
        private static string GetSignature(string aString)
        {
            string salt = GetSalt();

            return EncryptionUtils.GetHash(aString, salt);
        }

        /// <summary>
        /// Recomputes the hash with the current salt and compares it with string.Equals, which is
        /// ordinal and case-sensitive.
        /// </summary>
        private static bool ValidateSignature(string aString, string aSign)
        {
            string salt = GetSalt();

            return (EncryptionUtils.GetHash(aString, salt).Equals(aSign));
        }

        /// <summary>
        /// Rebuilt on every call from the device ID between two fixed strings. Changing either
        /// fixed part invalidates every existing license file.
        /// </summary>
        private static string GetSalt()
        {
            return ("SALT_PREFIX_PLACEHOLDER" + Map.GetDeviceID() + "SALT_SUFFIX_PLACEHOLDER");
        }


        // Demo License Routines

        private const string DemoRegCode = "247364-GMM2DEMO";
        /// <summary>
        /// Parsed with DateTime.Parse each time it is used. RegisterDemo and ValidateDemo compare
        /// the current clock reading against it.
        /// </summary>
        private const string DemoExpiration = "2022-07-22T00:00:00.0000000Z";
        /// <summary>
        /// Sent as the string "1" or "0" in the sandbox property of individual validate requests.
        /// </summary>
        private const bool UsingAppleSandboxAccount = false;


        /// <summary>
        /// Exact, case-sensitive comparison with the demo code; a null code returns false.
        /// </summary>
        private static bool IsDemoRegistrationCode(string aCode)
        {
            if (aCode == DemoRegCode)
                return true;

            return false;
        }

        /// <summary>
        /// Checks the code again even though the caller already did, rejecting anything else with a
        /// fixed message. Once the demo period is over it fails and leaves aInfo unchanged.
        /// Otherwise aInfo becomes Active with the demo expiration, and its type, platform and user
        /// fields stay as the caller set them.
        /// </summary>
        private static bool RegisterDemo(ProModule.LicenseInfo aInfo, ref string aErrMsg)
        {
            if (aInfo.mRegistrationCode == DemoRegCode)
            {
                DateTime utcNow = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                DateTime demoExp = DateTime.Parse(DemoExpiration);

                if (utcNow > demoExp)
                {
                    aErrMsg = "Demo license has expired";
                    return false;
                }

                aInfo.mStatus = ProModule.LicenseStatus.Active;
                aInfo.mExpirationUTC = demoExp;
                return true;
            }

            aErrMsg = "Invalid registration code";
            return false;
        }


        /// <summary>
        /// There is nothing remote to release, so this only confirms the code.
        /// </summary>
        private static bool UnregisterDemo(ProModule.LicenseInfo aInfo, ref string aErrMsg)
        {
            if (aInfo.mRegistrationCode == DemoRegCode)
                return true;

            aErrMsg = "Invalid registration code";
            return false;
        }


        /// <summary>
        /// Reapplies the demo expiration and marks the license Expired once it has passed. It never
        /// sets the status back to Active, so an expired demo stays expired.
        /// </summary>
        private static void ValidateDemo(ProModule.LicenseInfo aInfo)
        {
            if (aInfo.mRegistrationCode == DemoRegCode)
            {
                aInfo.mExpirationUTC = DateTime.Parse(DemoExpiration);

                if (DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc) > aInfo.mExpirationUTC)
                    aInfo.mStatus = ProModule.LicenseStatus.Expired;
            }
        }


        private static string GetAppleReceiptString()
        {
            return "";
        }


        // Enterprise Routines

        private static async Task<ProModule.SelvovanAuthorizeResponse> RegisterEnterpriseWithSELVOVAN(ProModule.LicenseInfo aInfo)
        {
            // Builds the register-enterprise JSON, using the registration code as invoiceID, POSTs
            // it to the authorize URL and returns the parsed reply. Failures come back as a
            // substituted response rather than an exception, so callers always get an object to
            // switch on.
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter");

            exc.Assert(aInfo.mType == LicenseType.Enterprise);

            ProModule.SelvovanAuthorizeResponse authorizeResponse = null;

            try
            {
                // The body is built with JsonTextWriter so string values are escaped. ToString is
                // called only after both writers are disposed, so the complete object is in the
                // builder.
                StringBuilder authorizeRequestString = new StringBuilder();

                using (StringWriter sw = new StringWriter(authorizeRequestString))
                { 
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("action");
                        writer.WriteValue("register-enterprise");

                        writer.WritePropertyName("invoiceID");
                        writer.WriteValue(aInfo.mRegistrationCode);

                        writer.WritePropertyName("deviceID");
                        writer.WriteValue(aInfo.mDeviceID);

                        writer.WritePropertyName("friendlyDeviceName");
                        writer.WriteValue(Map.GetDeviceName());

                        writer.WritePropertyName("deviceInfo");
                        writer.WriteValue(Map.GetDeviceModel());

                        writer.WritePropertyName("selvovanUID");
                        writer.WriteValue(aInfo.mUserID);

                        writer.WritePropertyName("platform");
                        writer.WriteValue(aInfo.mPlatform);

                        writer.WritePropertyName("gmmVersion");
                        writer.WriteValue(Map.GetAppVersion(false));

                        writer.WriteEndObject();
                    }
                }

                string authorizeRequest = authorizeRequestString.ToString();

                exc.LogMessage(Configuration.LogLevel.Debug, "Requests: " + authorizeRequest);

                // A new request per call with keep-alive turned off, so no connection is reused
                // between license requests.
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.CreateHttp(AppStrings.GetProModuleAuthorizeURL());
                httpRequest.Timeout = AuthorizeTimeoutMS;
                httpRequest.KeepAlive = false;
                var data = Encoding.UTF8.GetBytes(authorizeRequest);

                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json; charset=UTF-8";
                // ContentLength is the UTF-8 byte count rather than the string length, because
                // non-ASCII device names take more bytes than characters.
                httpRequest.ContentLength = data.Length;

                // The body is written synchronously before the response is awaited. A non-success
                // HTTP status makes GetResponseAsync throw a WebException, which the catch reports
                // with the internal exception status.
                using (var stream = httpRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (WebResponse response = await httpRequest.GetResponseAsync())
                {
                    using (Stream httpStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(httpStream))
                        {
                            string responseStr = reader.ReadToEnd();

                            // An empty body is only logged here and is not rejected at this point.
                            if (string.IsNullOrEmpty(responseStr))
                            {
                                exc.LogMessage(Configuration.LogLevel.Debug, "Null reader response");
                            }

                            // JSON properties absent from the reply leave the matching fields
                            // null, including status. Properties this class does not declare are
                            // ignored.
                            authorizeResponse = JsonConvert.DeserializeObject<ProModule.SelvovanAuthorizeResponse>(responseStr);

                            if (authorizeResponse == null)
                            {
                                exc.LogMessage(Configuration.LogLevel.Debug, "Null authorize response");
                                authorizeResponse = new ProModule.SelvovanAuthorizeResponse();
                                authorizeResponse.status = InternalAuthorizeStatusUnexpectedResponse.ToString();
                                authorizeResponse.errorMessage = Localization.GetString("core_unexpected_register_response");
                            }
                        }
                    }
                }
            }
            catch (Exception eX)
            {
                // Covers connection failures, timeouts, non-success HTTP statuses and malformed
                // JSON. The exception message is embedded in the localized errorMessage returned
                // to the caller.
                authorizeResponse = new ProModule.SelvovanAuthorizeResponse();
                authorizeResponse.status = InternalAuthorizeStatusException.ToString();
                authorizeResponse.errorMessage = string.Format(Localization.GetString("core_fmt_register_exception"), eX.Message);

                exc.LogMessage(Configuration.LogLevel.Error, "Register exception: " + eX.ToString() + " ");
            }

            exc.LogMessage(Configuration.LogLevel.Debug, "Returning status: " + authorizeResponse.status +
                                                         ", error: " + authorizeResponse.errorMessage +
                                                         ", deviceID: " + authorizeResponse.deviceID +
                                                         ", exp: " + authorizeResponse.expirationDate +
                                                         ", product: " + authorizeResponse.product + " ");

            return authorizeResponse;
        }


        /// <summary>
        /// Same transport as RegisterEnterpriseWithSELVOVAN, but with action unregister-enterprise
        /// and only invoiceID, deviceID, selvovanUID and platform in the body. Its null-reply
        /// message is a fixed string rather than a localized one.
        /// </summary>
        private static async Task<ProModule.SelvovanAuthorizeResponse> UnregisterEnterpriseWithSELVOVAN(ProModule.LicenseInfo aInfo)
        {
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter");

            exc.Assert(aInfo.mType == LicenseType.Enterprise);

            ProModule.SelvovanAuthorizeResponse authorizeResponse = null;

            try
            {
                StringBuilder authorizeRequestString = new StringBuilder();

                using (StringWriter sw = new StringWriter(authorizeRequestString))
                { 
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("action");
                        writer.WriteValue("unregister-enterprise");

                        writer.WritePropertyName("invoiceID");
                        writer.WriteValue(aInfo.mRegistrationCode);

                        writer.WritePropertyName("deviceID");
                        writer.WriteValue(aInfo.mDeviceID);

                        writer.WritePropertyName("selvovanUID");
                        writer.WriteValue(aInfo.mUserID);

                        writer.WritePropertyName("platform");
                        writer.WriteValue(aInfo.mPlatform);

                        writer.WriteEndObject();
                    }
                }

                string authorizeRequest = authorizeRequestString.ToString();

                exc.LogMessage(Configuration.LogLevel.Debug, "Requests: " + authorizeRequest);

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.CreateHttp(AppStrings.GetProModuleAuthorizeURL());
                httpRequest.Timeout = AuthorizeTimeoutMS;
                httpRequest.KeepAlive = false;
                var data = Encoding.UTF8.GetBytes(authorizeRequest);

                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json; charset=UTF-8";
                httpRequest.ContentLength = data.Length;

                using (var stream = httpRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (WebResponse response = await httpRequest.GetResponseAsync())
                {
                    using (Stream httpStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(httpStream))
                        {
                            string responseStr = reader.ReadToEnd();

                            if (string.IsNullOrEmpty(responseStr))
                            {
                                exc.LogMessage(Configuration.LogLevel.Debug, "Null reader response");
                            }

                            authorizeResponse = JsonConvert.DeserializeObject<ProModule.SelvovanAuthorizeResponse>(responseStr);

                            if (authorizeResponse == null)
                            {
                                exc.LogMessage(Configuration.LogLevel.Debug, "Null authorize response");
                                authorizeResponse = new ProModule.SelvovanAuthorizeResponse();
                                authorizeResponse.status = InternalAuthorizeStatusUnexpectedResponse.ToString();
                                authorizeResponse.errorMessage = "Unexpected unregister response";
                            }
                        }
                    }
                }
            }
            catch (Exception eX)
            {
                authorizeResponse = new ProModule.SelvovanAuthorizeResponse();
                authorizeResponse.status = InternalAuthorizeStatusException.ToString();
                authorizeResponse.errorMessage = string.Format(Localization.GetString("core_fmt_unregister_exception"), eX.Message);

                exc.LogMessage(Configuration.LogLevel.Error, "Unegister exception: " + eX.ToString() + " ");
            }

            exc.LogMessage(Configuration.LogLevel.Debug, "Returning status: " + authorizeResponse.status +
                                                         ", error: " + authorizeResponse.errorMessage +
                                                         ", deviceID: " + authorizeResponse.deviceID +
                                                         ", exp: " + authorizeResponse.expirationDate +
                                                         ", product: " + authorizeResponse.product + " ");

            return authorizeResponse;
        }


        /// <summary>
        /// Sends the same fields as the enterprise register request under action
        /// validate-enterprise. ValidateLicenseAsync takes the stored expiration from this reply's
        /// expirationDate whenever it is non-empty.
        /// </summary>
        private static async Task<ProModule.SelvovanAuthorizeResponse> ValidateEnterpriseWithSELVOVAN(ProModule.LicenseInfo aInfo)
        {
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter");

            exc.Assert(aInfo.mType == LicenseType.Enterprise);

            ProModule.SelvovanAuthorizeResponse authorizeResponse = null;

            try
            {
                StringBuilder authorizeRequestString = new StringBuilder();

                using (StringWriter sw = new StringWriter(authorizeRequestString))
                { 
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("action");
                        writer.WriteValue("validate-enterprise");

                        writer.WritePropertyName("invoiceID");
                        writer.WriteValue(aInfo.mRegistrationCode);

                        writer.WritePropertyName("deviceID");
                        writer.WriteValue(aInfo.mDeviceID);

                        writer.WritePropertyName("friendlyDeviceName");
                        writer.WriteValue(Map.GetDeviceName());

                        writer.WritePropertyName("deviceInfo");
                        writer.WriteValue(Map.GetDeviceModel());

                        writer.WritePropertyName("selvovanUID");
                        writer.WriteValue(aInfo.mUserID);

                        writer.WritePropertyName("platform");
                        writer.WriteValue(aInfo.mPlatform);

                        writer.WritePropertyName("gmmVersion");
                        writer.WriteValue(Map.GetAppVersion(false));

                        writer.WriteEndObject();
                    }
                }

                string authorizeRequest = authorizeRequestString.ToString();

                exc.LogMessage(Configuration.LogLevel.Debug, "Requests: " + authorizeRequest);

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.CreateHttp(AppStrings.GetProModuleAuthorizeURL());
                httpRequest.Timeout = AuthorizeTimeoutMS;
                httpRequest.KeepAlive = false;
                var data = Encoding.UTF8.GetBytes(authorizeRequest);

                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json; charset=UTF-8";
                httpRequest.ContentLength = data.Length;

                using (var stream = httpRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (WebResponse response = await httpRequest.GetResponseAsync())
                {
                    using (Stream httpStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(httpStream))
                        {
                            string responseStr = reader.ReadToEnd();

                            if (string.IsNullOrEmpty(responseStr))
                            {
                                exc.LogMessage(Configuration.LogLevel.Debug, "Null reader response");
                            }

                            authorizeResponse = JsonConvert.DeserializeObject<ProModule.SelvovanAuthorizeResponse>(responseStr);

                            if (authorizeResponse == null)
                            {
                                exc.LogMessage(Configuration.LogLevel.Debug, "Null authorize response");
                                authorizeResponse = new ProModule.SelvovanAuthorizeResponse();
                                authorizeResponse.status = InternalAuthorizeStatusUnexpectedResponse.ToString();
                                authorizeResponse.errorMessage = Localization.GetString("core_unexpected_validate_response");
                            }
                        }
                    }
                }
            }
            catch (Exception eX)
            {
                authorizeResponse = new ProModule.SelvovanAuthorizeResponse();
                authorizeResponse.status = InternalAuthorizeStatusException.ToString();
                authorizeResponse.errorMessage = string.Format(Localization.GetString("core_fmt_validate_exception"), eX.Message);

                exc.LogMessage(Configuration.LogLevel.Error, "Validate exception: " + eX.ToString() + " ");
            }

            exc.LogMessage(Configuration.LogLevel.Debug, "Returning status: " + authorizeResponse.status +
                                                         ", error: " + authorizeResponse.errorMessage +
                                                         ", deviceID: " + authorizeResponse.deviceID +
                                                         ", exp: " + authorizeResponse.expirationDate +
                                                         ", product: " + authorizeResponse.product + " ");

            return authorizeResponse;
        }


        // Apple Individual Routines

        private static async Task<ProModule.SelvovanAuthorizeResponse> UnregisterAppleIndividualWithSELVOVAN(ProModule.LicenseInfo aInfo)
        {
            // Sends only the action and the device ID, so the request identifies the license
            // solely by device.
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter");

            exc.Assert(aInfo.mType == LicenseType.Individual && aInfo.mPlatform == "iOS");

            ProModule.SelvovanAuthorizeResponse authorizeResponse = null;

            try
            {
                StringBuilder authorizeRequestString = new StringBuilder();

                using (StringWriter sw = new StringWriter(authorizeRequestString))
                { 
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("action");
                        writer.WriteValue("unregister-apple");

                        writer.WritePropertyName("deviceID");
                        writer.WriteValue(aInfo.mDeviceID);

                        writer.WriteEndObject();
                    }
                }

                string authorizeRequest = authorizeRequestString.ToString();

                exc.LogMessage(Configuration.LogLevel.Debug, "Requests: " + authorizeRequest);

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.CreateHttp(AppStrings.GetProModuleAuthorizeURL());
                httpRequest.Timeout = AuthorizeTimeoutMS;
                httpRequest.KeepAlive = false;
                var data = Encoding.UTF8.GetBytes(authorizeRequest);

                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json; charset=UTF-8";
                httpRequest.ContentLength = data.Length;

                using (var stream = httpRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (WebResponse response = await httpRequest.GetResponseAsync())
                {
                    using (Stream httpStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(httpStream))
                        {
                            string responseStr = reader.ReadToEnd();

                            if (string.IsNullOrEmpty(responseStr))
                            {
                                exc.LogMessage(Configuration.LogLevel.Debug, "Null reader response");
                            }

                            authorizeResponse = JsonConvert.DeserializeObject<ProModule.SelvovanAuthorizeResponse>(responseStr);

                            if (authorizeResponse == null)
                            {
                                exc.LogMessage(Configuration.LogLevel.Debug, "Null authorize response");
                                authorizeResponse = new ProModule.SelvovanAuthorizeResponse();
                                authorizeResponse.status = InternalAuthorizeStatusUnexpectedResponse.ToString();
                                authorizeResponse.errorMessage = Localization.GetString("core_unexpected_unregister_apple_response");
                            }
                        }
                    }
                }
            }
            catch (Exception eX)
            {
                authorizeResponse = new ProModule.SelvovanAuthorizeResponse();
                authorizeResponse.status = InternalAuthorizeStatusException.ToString();
                authorizeResponse.errorMessage = string.Format(Localization.GetString("core_fmt_unregister_apple_exception"), eX.Message);

                exc.LogMessage(Configuration.LogLevel.Error, "Unregister Apple exception: " + eX.ToString() + " ");
            }

            exc.LogMessage(Configuration.LogLevel.Debug, "Returning status: " + authorizeResponse.status +
                                                         ", error: " + authorizeResponse.errorMessage +
                                                         ", deviceID: " + authorizeResponse.deviceID +
                                                         ", exp: " + authorizeResponse.expirationDate +
                                                         ", product: " + authorizeResponse.product + " ");

            return authorizeResponse;
        }

        /// <summary>
        /// Serves registration (CreateLicenseAsync, RegisterAppleIndividualAsync) as well as
        /// re-checking (ValidateLicenseAsync) of an individual license. The request carries a
        /// receipt, device details, app version, the user ID and the sandbox flag.
        /// </summary>
        private static async Task<ProModule.SelvovanAuthorizeResponse> ValidateAppleIndividualWithSELVOVAN(ProModule.LicenseInfo aInfo)
        {
            exc.LogMessage(Configuration.LogLevel.Debug, "Enter");

            exc.Assert(aInfo.mType == LicenseType.Individual && aInfo.mPlatform == "iOS");

            ProModule.SelvovanAuthorizeResponse authorizeResponse = null;

            try
            {
                StringBuilder authorizeRequestString = new StringBuilder();

                using (StringWriter sw = new StringWriter(authorizeRequestString))
                { 
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName("action");
                        writer.WriteValue("validate-apple-inapp");

                        writer.WritePropertyName("receipt");
                        writer.WriteValue(GetAppleReceiptString());

                        writer.WritePropertyName("deviceID");
                        writer.WriteValue(aInfo.mDeviceID);

                        writer.WritePropertyName("friendlyDeviceName");
                        writer.WriteValue(Map.GetDeviceName());

                        writer.WritePropertyName("deviceInfo");
                        writer.WriteValue(Map.GetDeviceModel());

                        writer.WritePropertyName("gmmVersion");
                        writer.WriteValue(Map.GetAppVersion(false));

                        writer.WritePropertyName("selvovanUID");
                        writer.WriteValue(aInfo.mUserID);

                        writer.WritePropertyName("sandbox");
                        // The flag is written as a string, not a JSON boolean.
                        writer.WriteValue(UsingAppleSandboxAccount ? "1" : "0");

                        writer.WriteEndObject();
                    }
                }

                string authorizeRequest = authorizeRequestString.ToString();

                exc.LogMessage(Configuration.LogLevel.Debug, "Requests: " + authorizeRequest);

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.CreateHttp(AppStrings.GetProModuleAuthorizeURL());
                httpRequest.Timeout = AuthorizeTimeoutMS;
                httpRequest.KeepAlive = false;
                var data = Encoding.UTF8.GetBytes(authorizeRequest);

                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json; charset=UTF-8";
                httpRequest.ContentLength = data.Length;

                using (var stream = httpRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (WebResponse response = await httpRequest.GetResponseAsync())
                {
                    using (Stream httpStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(httpStream))
                        {
                            string responseStr = reader.ReadToEnd();

                            if (string.IsNullOrEmpty(responseStr))
                            {
                                exc.LogMessage(Configuration.LogLevel.Debug, "Null reader response");
                            }

                            authorizeResponse = JsonConvert.DeserializeObject<ProModule.SelvovanAuthorizeResponse>(responseStr);

                            if (authorizeResponse == null)
                            {
                                exc.LogMessage(Configuration.LogLevel.Debug, "Null authorize response");
                                authorizeResponse = new ProModule.SelvovanAuthorizeResponse();
                                authorizeResponse.status = InternalAuthorizeStatusUnexpectedResponse.ToString();
                                authorizeResponse.errorMessage = Localization.GetString("core_unexpected_validate_apple_response");
                            }
                        }
                    }
                }
            }
            catch (Exception eX)
            {
                authorizeResponse = new ProModule.SelvovanAuthorizeResponse();
                authorizeResponse.status = InternalAuthorizeStatusException.ToString();
                authorizeResponse.errorMessage = string.Format(Localization.GetString("core_fmt_validate_apple_exception"), eX.Message);

                exc.LogMessage(Configuration.LogLevel.Error, "Validate Apple exception: " + eX.ToString() + " ");
            }

            exc.LogMessage(Configuration.LogLevel.Debug, "Returning status: " + authorizeResponse.status +
                                                         ", error: " + authorizeResponse.errorMessage +
                                                         ", deviceID: " + authorizeResponse.deviceID +
                                                         ", exp: " + authorizeResponse.expirationDate +
                                                         ", product: " + authorizeResponse.product + " ");

            return authorizeResponse;
        }


        // Internal Classes

        private class LicenseInfoCache
        {
            /// <summary>
            /// The single cached copy of the parsed license file. Every call to it shown in this
            /// class is made while ProModule.mLock is held.
            /// </summary>
            ProModule.LicenseInfo mInfo;
            /// <summary>
            /// Means loaded, not that the license is good. Refresh sets it even when
            /// ReadLicenseFile fails, so a missing or corrupt file stays cached with status
            /// NoLicenseFile or InvalidLicenseFile and is not re-read until the next Reset.
            /// </summary>
            bool mIsValid;

            public LicenseInfoCache()
            {
                mInfo = new ProModule.LicenseInfo();
                Reset();
            }

            public bool IsValid()
            {
                return (mIsValid);
            }

            /// <summary>
            /// Copies the cached fields out even when the cache is unloaded, in which case they are
            /// Reset's defaults and the return value is false.
            /// </summary>
            public bool GetInfo(ref ProModule.LicenseInfo aInfo)
            {
                aInfo.Set(mInfo);
                return mIsValid;
            }

            public bool IsCurrent(ProModule.LicenseInfo aInfo)
            {
                return (mIsValid && mInfo.Equals(aInfo));
            }

            /// <summary>
            /// Resets first so that values from an earlier read never survive a failed one. The
            /// outcome of the read is carried only by mInfo.mStatus.
            /// </summary>
            public void Refresh()
            {
                mInfo.Reset();
                ReadLicenseFile(ref mInfo);
                mIsValid = true;
            }

            /// <summary>
            /// Marks the cache unloaded, so the next IsLicenseValid, IsRegistered or GetLicenseInfo
            /// call re-reads the file.
            /// </summary>
            public void Reset()
            {
                mInfo.Reset();
                mIsValid = false;
            }
        }

        /// <summary>
        /// Shape of the server's JSON reply, filled by Newtonsoft.Json by matching property names
        /// to these fields. Every field is a string, including status, which callers convert to
        /// int. The helpers also construct it directly to carry the internal codes 11 and 12.
        /// </summary>
        private class SelvovanAuthorizeResponse
        {
            public string status;
            public string errorMessage;
            public string deviceID;
            public string expirationDate;
            public string product;
        }

        /// <summary>
        /// Created during static initialization. Its constructor calls Reset, so it starts unloaded
        /// and the first query reads the file.
        /// </summary>
        private static LicenseInfoCache mLicenseInfoCache = new LicenseInfoCache();
        /// <summary>
        /// Guards the cache and every read, write and delete of the license file. It is held only
        /// around synchronous work and never across an await, since C# does not allow await inside
        /// a lock block.
        /// </summary>
        private static object mLock = new object();
    }
}
