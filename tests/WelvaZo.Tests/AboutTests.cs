using System.IO;
using Android.Webkit;
using Android.Widget;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;

namespace WelvaZo.Tests
{
	// The information menu and map files handed over by other apps.
	public class AboutTests
	{
		// A file of the app's assets, as packaged with it.
		private static string Asset(string aName)
		{
			return Path.Combine(System.AppContext.BaseDirectory, "Assets", aName);
		}

		// Row aRow of the main menu's "App information" popup.
		private static string Info(AppSession aApp, int aRow)
		{
			return aApp.Run("tap MainMenu", "item MainMenuListView 9", "item PopupList " + aRow, "dump");
		}

		// The address the open web document view was given; the view is then closed.
		private static string WebUrl(AppSession aApp)
		{
			WebView lWeb = (WebView)((FrameLayout)aApp.Host.FindView("web_document_contents")).GetChildAt(0);
			aApp.Run("back");
			return lWeb.Url;
		}

		[Fact]
		public void TheInfoMenuShowsAboutContactsDocumentsWebPagesAndDiagnostics()
		{
			using (AppSession lApp = new AppSession())
			{
				string lOut = Info(lApp, 0);
				Assert.Contains("#lblVersion \"Android v" + Map.GetAppVersion(true) + "\"", lOut);
				Assert.Contains("#lblCopyright \"" + Map.GetAppCopyright() + "\"", lOut);
				Assert.Contains("act=android.intent.action.SEND typ=text/plain android.intent.extra.EMAIL=[" + AppStrings.GetSupportEmail() + "]", lApp.Run("tap lblEmail"));
				Assert.Contains("android.intent.extra.EMAIL=[" + AppStrings.GetSalesEmail() + "]", lApp.Run("tap lblOrders"));
				lApp.Run("tap lblWebsite");
				Assert.Equal("https://" + AppStrings.GetTelriRiaURL(), WebUrl(lApp));
				lApp.Run("back");

				// The documents are the ones in the app's assets.
				Assert.Contains("#web_document_title \"Quick start\"", Info(lApp, 1));
				string lQuickStart = WebUrl(lApp);
				Assert.StartsWith("file:///", lQuickStart);
				Assert.Equal(File.ReadAllText(Asset("Documents/QuickStart.htm")), File.ReadAllText(lQuickStart.Substring(8)));
				Info(lApp, 2);
				Assert.Equal(AppStrings.GetOnlineHelpURL(PlatformCode.Android), WebUrl(lApp));
				Info(lApp, 3);
				Assert.Equal(AppStrings.GetTelriRiaForumURL(), WebUrl(lApp));
				Info(lApp, 5);
				Assert.Equal(File.ReadAllText(Asset("Documents/License.txt")), ((TextView)lApp.Host.FindView("documentText")).Text);
				lApp.Run("tap okayButton");

				// Diagnostics copied to the map folder: a zip named by the time.
				lApp.Run("tap MainMenu", "item MainMenuListView 9", "item PopupList 4", "item options_list 2");
				string[] lZips = Directory.GetFiles(FileSysUtils.GetMapDirectory(), "GmmDiagnostics_*.zip");
				Assert.Single(lZips);
				using (System.IO.Compression.ZipArchive lZip = System.IO.Compression.ZipFile.OpenRead(lZips[0]))
				{
					Assert.NotNull(lZip.GetEntry("Configuration.txt"));
				}
			}
		}

		[Fact]
		public void AMapHandedOverByAnotherAppReplacesTheMapAskingFirstWhenItHasChanges()
		{
			string lDir = Path.Combine(Path.GetTempPath(), "wz-test-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(lDir);
			string lLake = Path.Combine(lDir, "Lake.gmmp");
			string lShore = Path.Combine(lDir, "Shore.gmmp");
			File.Copy(Asset("GMMP/GettingStarted.gmmp"), lLake);
			File.Copy(lLake, lShore);
			using (AppSession lApp = new AppSession(lLake, lDir))
			{
				// Launched with the file.
				string lOut = lApp.Run("wait 500", "dump");
				Assert.Contains("#main_title \"Lake.gmmp\"", lOut);
				int lOverlays = Map.Instance.GetOverlayCount();
				Assert.True(Map.Instance.AddUserPointFeature(new Point2Dd(14.095, 46.365)));
				lApp.Run("tap fe_button_ok");

				// A second file while the map has changes: asked first; it replaces the map, not adds to it.
				lOut = lApp.Run("open " + lShore, "wait 300", "dump");
				Assert.Contains("Load a map and lose unsaved changes?", lOut);
				lApp.Run("tap button2", "wait 300");
				Assert.True(MainActivity.Instance.MainView.IsModified());
				lOut = lApp.Run("open " + lShore, "tap button1", "wait 500", "dump");
				Assert.Contains("#main_title \"Shore.gmmp\"", lOut);
				Assert.Equal(lOverlays, Map.Instance.GetOverlayCount());
				Assert.False(MainActivity.Instance.MainView.IsModified());
			}
		}
	}
}
