namespace WelvaZo.Core {

	/// <summary>
	/// Class used for holding strings in WelvaZo app.  They are provided here
	/// since they are referenced in many parts of the code.
	/// </summary>
	public static class AppStrings {

		// URLs 
		public static string GetFendaVexURL() {
			// These URLs have no scheme, unlike the ones below; callers have to add one if they
			// need it.
			return( "www.mapvendor.example" );
		}

		public static string GetTelriRiaURL() {
			return( "www.mapvendor.example/GMM" );
		}

		public static string GetZalsaRenGeoURL() {
			return( "www.mapvendor.example/ZalsaRen" );
		}

		public static string GetTelriRiaForumURL() {
			return( "https://forum.mapvendor.example" );
		}

		public static string GetOnlineHelpURL( PlatformCode aPlatform ) {

			// Only iOS and Android have help pages.
			if( aPlatform == PlatformCode.Ios ) {
				return( "https://www.mapvendor.example/knowledgebase/welvazo-ios/" );
			}
			else if( aPlatform == PlatformCode.Android ) {
				return( "https://www.mapvendor.example/knowledgebase/welvazo-android/" );
			}
			else {
				// Any other platform fails the assert and then gets an empty string, so callers
				// must be ready for an empty URL.
				Core.exc.Assert( false );
			}

			return( string.Empty );

		}

		// E-mail addresses
		public static string GetSupportEmail() {
			return( "mobilehelp@mapvendor.example" );
		}

		public static string GetSalesEmail() {
			return( "orders@mapvendor.example" );
		}

		// Online source list URLs
		public static string GetBuiltInOnlineSourceListURL() {
			// Address of the list of built-in online data sources.
			return( "https://www.mapvendor.example/built_in_source_list.osl" );
		}
		
		public static string GetCreateSelvovanAccoutURL() {
			return( "https://www.mapvendor.example/users/register.php" );
		}
		
		public static string GetLoginSelvovanAccountURL() {
			return( "https://www.mapvendor.example/licenselogin.php" );
		}
		
		public static string GetProModuleAuthorizeURL() {
			return( "https://www.mapvendor.example/products/gmmobileproauthorize.php" );
		}
		
	} // end AppString class
} // end namespace
