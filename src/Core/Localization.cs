/*
 * Reports the current UI culture and resolves Android string resources by name through the main
 * activity's resources.
 */
using System.Globalization;

namespace WelvaZo.Core
	{
	public static class Localization
		{
		public static string GetLanguage()
			{
			// For an English UI culture this gives "English [en]".
			return $"{CultureInfo.CurrentUICulture.EnglishName} [{CultureInfo.CurrentUICulture.TwoLetterISOLanguageName}]";
			}

		public static string GetString(string aKey)
			{
			int resourceID = global::WelvaZo.Droid.MainActivity.Instance.Resources.GetIdentifier(aKey, "string",
				global::WelvaZo.Droid.MainActivity.Instance.PackageName);

			// GetIdentifier returns 0 when the package has no string resource with that name.
			if (0 != resourceID)
				return global::WelvaZo.Droid.MainActivity.Instance.Resources.GetText(resourceID);

			exc.Assert(false);
			// A missing key yields an empty string.
			return "";
			}
		}
	}
