// Stand-in for Android.Provider.Settings: system settings; Secure.AndroidId is a stable id of this machine.
using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content;

namespace Android.Provider
{
	public sealed class Settings : Java.Lang.Object
	{
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

		public sealed class Secure : Java.Lang.Object
		{
			public const string AndroidId = "android_id";

			public static string GetString(ContentResolver aResolver, string aName)
			{
				if (aName != AndroidId)
				{
					return null;
				}
				// Every app on this machine gets the same value; since Android 8, each signing key
				// gets its own id.
				byte[] lHash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
				return Convert.ToHexString(lHash, 0, 8).ToLowerInvariant();
			}
		}
	}
}
