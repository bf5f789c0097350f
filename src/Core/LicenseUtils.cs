using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace WelvaZo.Core
{
    /// <summary>
    /// Account login, the licence block carried by .gmmp packages, and version checks.
    /// </summary>
    public static class LicenseUtils
    {
        /// <summary>
        /// The account page's reply: the user's id on success, otherwise the error text to show.
        /// </summary>
        public class UserInfo
        {
            public string uid;
            public string error;
            public string version;
        }

        private const int LoginTimeoutMS = 30000;

        // Newest version the account server announced at the last login; empty until then.
        private static string mCurrentVersion = "";

        /// <summary>
        /// Posts the user name and password to the account page. True only when it answers with a
        /// user id; on failure aInfo.error says why.
        /// </summary>
        public static bool GetUserInfo(string aUser, string aPassword, ref UserInfo aInfo)
        {
            try
            {
                byte[] lData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { action = "login", user = aUser, password = aPassword }));
                HttpWebRequest lRequest = WebRequest.CreateHttp(AppStrings.GetLoginSelvovanAccountURL());
                lRequest.Timeout = LoginTimeoutMS;
                lRequest.KeepAlive = false;
                lRequest.Method = "POST";
                lRequest.ContentType = "application/json; charset=UTF-8";
                lRequest.ContentLength = lData.Length;
                using (Stream lStream = lRequest.GetRequestStream())
                {
                    lStream.Write(lData, 0, lData.Length);
                }

                using (WebResponse lResponse = lRequest.GetResponse())
                using (StreamReader lReader = new StreamReader(lResponse.GetResponseStream()))
                {
                    UserInfo lReply = JsonConvert.DeserializeObject<UserInfo>(lReader.ReadToEnd());
                    if (lReply == null || string.IsNullOrEmpty(lReply.uid))
                    {
                        aInfo.error = (lReply != null && !string.IsNullOrEmpty(lReply.error)) ? lReply.error : Localization.GetString("check_user_name_and_password");
                        return false;
                    }
                    aInfo = lReply;
                    mCurrentVersion = lReply.version ?? "";
                    return true;
                }
            }
            catch (Exception eX)
            {
                exc.LogMessage(Configuration.LogLevel.Error, "Login exception: " + eX.Message);
                aInfo.error = eX.Message;
                return false;
            }
        }

        /// <summary>
        /// Files other than packages, and packages without a licence block, are valid. A licence block
        /// is bound to its licence holder's key, which this build does not hold, so it is refused.
        /// </summary>
        public static bool IsEmbeddedLicenseValid(string aFilename)
        {
            TelriRiaPackage.LicenseInfo lInfo = new TelriRiaPackage.LicenseInfo();
            return !TelriRiaPackage.GetLicenseInfo(aFilename, ref lInfo);
        }

        public static string GetCurrentVersion()
        {
            return mCurrentVersion;
        }

        /// <summary>
        /// Reads "year.month.day[.patch][ free]", e.g. "2024.5.17.2 free". aTime orders versions:
        /// a later release gives a larger value.
        /// </summary>
        public static bool ParseVersion(string aVersion, ref uint aYear, ref uint aMonth, ref uint aDay, ref uint aPatch, ref bool aIsFree, ref ulong aTime)
        {
            string[] lWords = aVersion.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (lWords.Length == 0 || lWords.Length > 2 || (lWords.Length == 2 && !lWords[1].Equals("free", StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            string[] lParts = lWords[0].Split('.');
            uint lPatch = 0;
            if (lParts.Length < 3 || lParts.Length > 4 ||
                !uint.TryParse(lParts[0], out uint lYear) || !uint.TryParse(lParts[1], out uint lMonth) ||
                !uint.TryParse(lParts[2], out uint lDay) || (lParts.Length == 4 && !uint.TryParse(lParts[3], out lPatch)) ||
                lMonth < 1 || lMonth > 12 || lDay < 1 || lDay > 31 || lPatch > 999)
            {
                return false;
            }

            aYear = lYear;
            aMonth = lMonth;
            aDay = lDay;
            aPatch = lPatch;
            aIsFree = lWords.Length == 2;
            aTime = ((ulong)lYear * 10000 + lMonth * 100 + lDay) * 1000 + lPatch;
            return true;
        }
    }
}
