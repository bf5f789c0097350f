/*
 * Holds the metadata a server reports about itself (name, title, version, service name, service
 * exception, feature-info URL), the address it was read from and optional login credentials.
 * Subclasses fill these fields through the abstract load methods, from a URL or a file, and can
 * write them back out with SaveToFile. A new instance starts with every string empty and login not
 * needed. The copy constructor duplicates an existing instance field by field.
 */
using System;
using Android.Graphics;
using System.Net.Http;

namespace WelvaZo.Core
{
    public abstract class ServerCapabilities : XmlDecoder
    {
        public enum LoadFromUrlResult
        {
            /// <summary>
            /// Success is an alias of OK, so the two compare equal (value 0).
            /// </summary>
            OK,
            Success = OK,
            FailUnauthorized,
            FailOther
        }

        /// <summary>
        /// 60000 ms is a one-minute limit, available to subclasses for their requests.
        /// </summary>
        protected const int RequestTimeoutMS = 60000;

        protected string mName;
        protected string mTitle;
        protected string mVersion;
        protected string mURL;
        protected string mServiceName;
        protected string mServiceException;
        protected string mGetFeatureInfoURL;

        protected string mUserName;
        protected string mPassword;
        protected bool mLoginNeeded;

        public ServerCapabilities()
        {
            Initialize();
        }

        /// <summary>
        /// Copies every field that Initialize sets, so the copy needs no Initialize call; strings
        /// are immutable, so the shared references are harmless.
        /// </summary>
        public ServerCapabilities(ServerCapabilities aOther)
        {
            mName = aOther.mName;
            mTitle = aOther.mTitle;
            mVersion = aOther.mVersion;
            mURL = aOther.mURL;
            mServiceName = aOther.mServiceName;
            mServiceException = aOther.mServiceException;
            mGetFeatureInfoURL = aOther.mGetFeatureInfoURL;
            mLoginNeeded = aOther.mLoginNeeded;
            mUserName = aOther.mUserName;
            mPassword = aOther.mPassword;
        }

        public string GetName()
        {
          return mName;
        }

        public string GetTitle()
        {
          return mTitle;
        }

        public string GetVersion()
        {
          return mVersion;
        }

        /// <summary>
        /// The getter name differs from its field, but it returns the address stored in mURL.
        /// </summary>
        public string GetGetCapsURL()
        {
          return mURL;
        }

        public string GetServiceName()
        {
          return mServiceName;
        }

        public void SetLoginNeeded(bool aNeeded)
        {
            mLoginNeeded = aNeeded;
        }

        public bool IsLoginNeeded()
        {
            return mLoginNeeded;
        }

        public string GetUserName()
        {
            return mUserName;
        }

        public void SetUserName(string aName)
        {
            mUserName = aName;
        }

        public string GetPassword()
        {
            return mPassword;
        }

        public void SetPassword(string aPassword)
        {
            mPassword = aPassword;
        }

        #region Abstract Methods

        /// <summary>
        /// If the caller omits them, the service name is WMS and the credentials are empty strings.
        /// </summary>
        public abstract LoadFromUrlResult LoadFromURL(String aURL, string aServiceName = "WMS", String aUserName = "", String aPassword = "");

        public abstract bool LoadFromFile(String aFilename, string aURL, string aServiceName = "WMS");

        public abstract bool SaveToFile(string aFilename, string aURL, string aServiceName = "WMS", string aUserName = "", string aPassword = "");

        #endregion


        /// <summary>
        /// The base constructor calls this, so a subclass override runs before the subclass's own
        /// constructor body.
        /// </summary>
        virtual protected void Initialize()
        {
            mName = "";
            mTitle = "";
            mVersion = "";
            mURL = "";
            mServiceName = "";
            mServiceException = "";
            mGetFeatureInfoURL = "";

            mLoginNeeded = false;
            mUserName = "";
            mPassword = "";
        }
    }
}
