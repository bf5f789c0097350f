/*
 * Forwards analytics events and exceptions to Firebase Analytics through the IGoogleAnalytics
 * interface. The Firebase instance is created only the first time Enable(true) runs in a non-debug
 * build. Until then, both report methods do nothing.
 */
using Firebase.Analytics;
using WelvaZo.Core;

namespace WelvaZo.Droid
{


    internal class GoogleAnalyticsAndroid : IGoogleAnalytics
    {
        //There's a problem with enabling and disabling debug loging.  Once it
        //becomes disabled, it could stay that way when you disable debug logging,
        //therefore we will disable it.
        const bool mAllowDebugEnable = false;

        FirebaseAnalytics mFirebaseAnalytics;

        public GoogleAnalyticsAndroid()
        {
            mFirebaseAnalytics = null;
        }

        public void Enable(bool aEnabled)
        {
            // Debug builds force collection off regardless of what the caller asks for.
            if (Map.IsBuildDebug())
            {
                System.Console.WriteLine("Google analyics disabled in debug build.");
                aEnabled = false;
            }

            // The instance is fetched only on the first enable. Later calls reuse it, and
            // disabling keeps it but turns collection off.
            if (aEnabled && mFirebaseAnalytics == null)
            {
                mFirebaseAnalytics = FirebaseAnalytics.GetInstance(MainActivity.Instance);
            }

            // When aEnabled is false and no instance exists yet, nothing is created and nothing is
            // called.
            if (mFirebaseAnalytics != null)
            {
                mFirebaseAnalytics.SetAnalyticsCollectionEnabled(aEnabled);
            }
        }

        public void ReportEvent(string aCategory, string aAction, string aLabel)
        {
            if (mFirebaseAnalytics != null)
            {
                Android.OS.Bundle b = new Android.OS.Bundle();
                // The key names written here are what appear on the logged "gmm_event", so they
                // must stay as they are for reports to match.
                b.PutString("catagory", aCategory);
                b.PutString("action", aAction);
                b.PutString("label", aLabel);
                mFirebaseAnalytics.LogEvent("gmm_event", b);
            }
        }

        public void ReportException(string aDescription)
        {
            if (mFirebaseAnalytics != null)
            {
                Android.OS.Bundle b = new Android.OS.Bundle();
                b.PutString("description", aDescription);
                mFirebaseAnalytics.LogEvent("gmm_exception", b);
            }
        }
    }
}
