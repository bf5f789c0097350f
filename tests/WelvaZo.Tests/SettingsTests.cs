/*
 * UI-level tests of the settings screen. Each test drives the app through an AppSession with text
 * commands such as "tap", "item list N", "text" and "dump", then checks three things: the static
 * Map.Configuration, the activity's window state, and the text written to WelvaZo.cfg. Restart
 * stands in for a new process on a data folder that an earlier session left behind.
 * Map.Configuration is shared static state, so the appearance test puts it back to defaults in its
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Views;
using WelvaZo.AndroidHost;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	public class SettingsTests
	{
		// The app started again on a data folder an earlier session left, as a new process would: the settings in
		// memory go back to their defaults and are read from WelvaZo.cfg (what the Map constructor does at start).
		internal static string Restart(string aDataDir, params string[] aCommands)
		{
			// Everything the host prints during the commands goes into this writer, and its text
			// is what Restart returns.
			StringWriter lOut = new StringWriter();
			PhoneHost lHost = new PhoneHost(aDataDir, 720, 1280, lOut);
			string lCfg = Path.Combine(aDataDir, "internal", "files", "WelvaZo.cfg");
			// The file's text is set aside and written back after SetDefaults, so Load reads the
			// earlier session's settings rather than whatever SetDefaults leaves in the file.
			string lSaved = File.ReadAllText(lCfg);
			Map.Configuration.SetDefaults();
			File.WriteAllText(lCfg, lSaved);
			Map.Configuration.Load();
			lHost.Launch();
			foreach (string lCommand in aCommands)
			{
				lHost.Execute(lCommand);
			}
			// Quit ends the host before the output is read, so the returned text holds all the
			// commands' output.
			lHost.Quit();
			return lOut.ToString();
		}

		private static string Cfg(AppSession aApp)
		{
			return File.ReadAllText(Path.Combine(aApp.DataDir, "internal", "files", "WelvaZo.cfg"));
		}

		[Fact]
		public void AppearanceAndFormatSettingsApplyAndSurviveARestart()
		{
			// lDir stays null until the copy is made, so the finally block deletes only a folder
			// that exists.
			string lDir = null;
			try
			{
				using (AppSession lApp = new AppSession())
				{
					lApp.Run("tap ConfigurationButton",
						"item list 4", "item DialogList 1", "tap DialogOK",      // fixed landscape
						"item list 9", "item DialogList 2", "tap DialogOK",      // DMS
						"item list 10", "item DialogList 1", "tap DialogOK",     // feet
						"item list 11",                                          // scale off
						"item list 55",                                          // keep awake
						"item list 56", "item DialogList 4", "tap DialogOK",     // log level Debug
						"item list 3");                                          // background colour
					// Red from the square's corner (a tap is taken once no double tap follows), made lighter on the lightness strip.
					TouchView(lApp, lApp.Host.FindView("color_picker_huesaturation"), 0, 0);
					// The pause lets the tap on the square be taken as a single tap before the
					// lightness strip is touched.
					lApp.Run("wait 500");
					TouchView(lApp, lApp.Host.FindView("color_picker_slider_lightness"), 0.75, 0.5);
					lApp.Run("tap color_picker_ok");
					Assert.Equal(ScreenOrientation.Landscape, lApp.Host.Activity.RequestedOrientation);
					Assert.True(lApp.Host.Activity.Window.Attributes.Flags.HasFlag(WindowManagerFlags.KeepScreenOn));
					Assert.Equal(Configuration.LinearUnits.Feet, Map.Configuration.MapViewLinearUnits);
					string lCfg = Cfg(lApp);
					Assert.Contains("MapOrientation,1", lCfg);
					Assert.Contains("ShowScale,False", lCfg);
					Assert.Contains("KeepAwake,True", lCfg);
					Assert.Contains("ErrorLogLevel,4", lCfg);
					// Red picked at full strength and lightened on the strip comes out as
					// 255,127,127 with 255 for alpha.
					Assert.Contains("BackgroundColor,255,127,127,255", lCfg);

					// A copy of the data folder outlives the session, for the restart.
					CopyDir(lApp.DataDir, lDir = lApp.DataDir + "-again");
					// The map is drawn on the picked colour; it is closed again, so that the restart comes to the start screen.
					lApp.Run("tap back_button", "tap LoadDefaultDataButton", "wait 2000");
					// ShotPixel gives ARGB hex, so FFFF7F7F is the opaque 255,127,127 background
					// just saved.
					Assert.Equal("FFFF7F7F", ShotPixel(lApp, 10, 10));
					lApp.Run("tap MainMenu", "item MainMenuListView 6");
				}
				// The dump of the settings list after the restart shows each row's current value
				// next to its title.
				string lOut = Restart(lDir, "tap ConfigurationButton", "dump");
				Assert.Contains("\"Fixed landscape\" \"Map orientation\"", lOut);
				Assert.Contains("\"Feet\" \"Linear units\"", lOut);
				// The row's text ends right at the line break with no "checked" mark, which shows
				// Show scale stayed off.
				Assert.Contains("row 11: \"Show scale\"" + Environment.NewLine, lOut);
				Assert.Contains("\"Debug\" \"Error log detail level\"", lOut);
				Assert.Contains("row 55: \"Keep app awake\" checked", lOut);
			}
			finally
			{
				// This runs even when an assertion fails, so a later test does not start with
				// landscape, feet or Debug still set.
				Map.Configuration.SetDefaults();
				if (lDir != null)
				{
					Directory.Delete(lDir, true);
				}
			}
		}

		private static void CopyDir(string aFrom, string aTo)
		{
			foreach (string lFile in Directory.GetFiles(aFrom, "*", SearchOption.AllDirectories))
			{
				// The target keeps the path below aFrom; for example, aFrom "/d/x" and file
				// "/d/x/internal/files/WelvaZo.cfg" give "/d/x-again/internal/files/WelvaZo.cfg".
				// Only files are copied, so empty folders are not recreated.
				string lTarget = aTo + lFile.Substring(aFrom.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(lTarget));
				File.Copy(lFile, lTarget);
			}
		}

		[Fact]
		public void GpsAndDigitizerValuesKeepToTheirRanges()
		{
			using (AppSession lApp = new AppSession())
			{
				lApp.Run("tap ConfigurationButton", "item list 29", "text edit_value 5", "tap button_ok");
				Assert.Equal(5, Map.Configuration.GpsHorzAccThresholdMeter);
				// Out of range (0.01 to 100 m): the value stays.
				lApp.Run("item list 29", "text edit_value 500", "tap button_ok");
				Assert.Equal(5, Map.Configuration.GpsHorzAccThresholdMeter);
				lApp.Run("back", "back");
				lApp.Run("item list 33", "text edit_value 25", "tap button_ok", "item list 44", "item list 46");
				Assert.Equal(25u, Map.Configuration.GpsAutoDistanceMeter);
				Assert.True(Map.Configuration.AddIndexAttribute);
				Assert.False(Map.Configuration.AddGpsAttributes);
				string lCfg = Cfg(lApp);
				Assert.Contains("GpsAutoDistanceMeter,25", lCfg);
				Assert.Contains("AddIndexAttribute,True", lCfg);
				// With the threshold at 5 m, a GPS tap refuses a 6 m fix and takes a 5 m one.
				string lOut = lApp.Run("tap button1", "tap button_cancel", "tap back_button", "open " + MakePoints(lApp, "gps.gpkg", 8.5, 47.4), "wait 300", "tap toolbox_button", "item ToolboxMenu_List 0",
					"tap feature_create_button", "item select_dialog_listview 0", "item list 1", "gps 47.4 8.5 400 6", "touch 360 640", "wait 400", "dump");
				Assert.Contains("The point was not added: the GPS accuracy is below the threshold.", lOut);
				// A 5 m fix equals the threshold and is taken, so the threshold check lets the
				// equal value through.
				Assert.Contains("window opened: FeatureEditView", lApp.Run("tap button1", "gps 47.4 8.5 400 5", "touch 360 640", "wait 400"));
			}
		}

		[Fact]
		public void ProOnlySettingsShowTheGateMessageAndStayUnchanged()
		{
			using (AppSession lApp = new AppSession())
			{
				lApp.Run("tap ConfigurationButton");
				// Each of these rows is behind the Pro Module check; button1 dismisses its message
				// before the next row is tried.
				foreach (int lRow in new[] { 7, 21, 24, 32, 35, 42, 53 })
				{
					string lOut = lApp.Run("item list " + lRow, "dump");
					Assert.Contains("window opened: AlertDialog", lOut);
					Assert.Contains("Pro Module", lOut);
					lApp.Run("tap button1");
				}
				// None of the gated rows changed its setting, and the projection is still
				// geographic.
				Assert.False(Map.Configuration.ShowCoordinatesInProjUnits);
				Assert.False(Map.Configuration.ShowDistBearing);
				Assert.False(Map.Configuration.GpsAutoSimultaneousTap);
				Assert.Equal(0, Map.Configuration.GpsPoleHeightMeter);
				Assert.Equal(ProjSys.GEOGRAPHIC, CoordinateTransforms.GlobalProjection.GetProjectionSystem());
			}
		}

		[Fact]
		public void TheProjectionChosenBehindTheGateReprojectsTheMapButASavedPackageKeepsItsLayersOwn()
		{
			using (AppSession lApp = new AppSession())
			{
				lApp.Run("open " + PutMap("Lake.gmmp"), "wait 500", "tap MainMenu", "item MainMenuListView 8");
				// The first point's position is copied while the map is still in latitude and
				// longitude, for comparison after reprojection and after reopening.
				Point2Dd lLatLon = new Point2Dd(Map.Instance.GetPoints(false, false)[0].GetPositionGlobal());

				// What the Projection row opens once the Pro Module check passes, with the settings view's own completion.
				ConfigurationView lConfig = Android.Runtime.Host.Windows.OfType<ConfigurationView>().Single();
				// The completion is bound by name to the open ConfigurationView's
				// OnProjectionEditComplete method. CreateDelegate throws at run time if no method
				// of that name and signature exists.
				ProjectionView lView = new ProjectionView(CoordinateTransforms.GlobalProjection,
					(ProjectionView.EditComplete)Delegate.CreateDelegate(typeof(ProjectionView.EditComplete), lConfig, "OnProjectionEditComplete"));
				lView.ShowAtLocation(lView.ContentView, GravityFlags.NoGravity, 0, 0);
				string lOut = lApp.Run("item projection_views_list_view 0", "item projSysList 5", "tap okButton",
					"item projection_views_list_view 1", "item DialogList 91", "tap DialogOK", "dump");
				Assert.Contains("\"Projection\" \"UTM\"", lOut);
				Assert.Contains("\"Zone\" \" 32   6°E -  12°E - North\"", lOut);
				lOut = lApp.Run("tap projection_views_ok_button", "dump");
				Assert.Contains("window closed: ProjectionView", lOut);
				// This takes the dump's line for row 53, from "row 53: " up to the next '\n'.
				string lRow = lOut.Substring(lOut.IndexOf("row 53: ")).Split('\n')[0];
				Assert.Contains("UTM", lRow);
				// TrimEnd drops a trailing carriage return that splitting on '\n' alone can leave.
				Assert.EndsWith("\"Projection\"", lRow.TrimEnd());
				UTMProjection lUtm = Assert.IsType<UTMProjection>(CoordinateTransforms.GlobalProjection);
				Assert.Equal(32, lUtm.GetZone());
				double lX = lLatLon.X, lY = lLatLon.Y;
				// The expected easting and northing come from a separate zone 32 projection of the
				// saved lat/lon, and must match to one decimal place.
				Assert.True(new UTMProjection(32, Datum.WGS_84, Unit.METERS).ProjectPointFromLatLon(ref lX, ref lY));
				Point2Dd lProjected = Map.Instance.GetPoints(false, false)[0].GetPositionGlobal();
				Assert.Equal(lX, lProjected.X, 1);
				Assert.Equal(lY, lProjected.Y, 1);

				// Saved and opened again: the package holds each layer's own projection, not the chosen one.
				lApp.Run("back");
				SaveAndReopen(lApp, "Utm");
				Assert.EndsWith("Utm.gmmp", Map.Instance.GetCurrentFilename());
				// After reopening, the map is back in geographic coordinates, and the point lies
				// at its original lat/lon to six places.
				Assert.Equal(ProjSys.GEOGRAPHIC, CoordinateTransforms.GlobalProjection.GetProjectionSystem());
				Point2Dd lReopened = Map.Instance.GetPoints(false, false)[0].GetPositionGlobal();
				Assert.Equal(lLatLon.X, lReopened.X, 6);
				Assert.Equal(lLatLon.Y, lReopened.Y, 6);
				// The projection chosen in the settings is not written to the settings file.
				Assert.DoesNotContain("UTM", Cfg(lApp));
			}
		}

		[Fact]
		public void RestoreDefaultsPutsEverySettingBack()
		{
			using (AppSession lApp = new AppSession())
			{
				lApp.Run("tap ConfigurationButton", "item list 5", "item list 60", "item list 10", "item DialogList 1", "tap DialogOK",
					"item list 4", "item DialogList 1", "tap DialogOK");
				Assert.Contains("TrackUsage,False", Cfg(lApp));
				// "No" keeps them, "Yes" restores.
				lApp.Run("item list 61", "tap button2");
				Assert.False(Map.Configuration.ShowFilename);
				// button1 is "Yes": every changed row, including TrackUsage and the linear units,
				// returns to its default.
				string lOut = lApp.Run("item list 61", "tap button1", "dump");
				Assert.True(Map.Configuration.ShowFilename);
				Assert.True(Map.Configuration.TrackUsage);
				Assert.Contains("\"Meters\" \"Linear units\"", lOut);
				Assert.Contains("ShowFilename,True", Cfg(lApp));
				Assert.Contains("MapViewLinearUnits,0", Cfg(lApp));
				// the restored orientation is applied at once; the back key closes the settings, which no longer keep the screen on
				Assert.Equal(ScreenOrientation.Unspecified, lApp.Host.Activity.RequestedOrientation);
				lApp.Run("back");
				Assert.False(lApp.Host.Activity.Window.Attributes.Flags.HasFlag(WindowManagerFlags.KeepScreenOn));
			}
		}

		[Fact]
		public void PermissionsViewShowsWhatIsGrantedAndSendsTheUserToTheAppsSystemSettings()
		{
			using (AppSession lApp = new AppSession())
			{
				// Only RECORD_AUDIO is denied, so its button shows red while the location button
				// shows green.
				lApp.Run("permission android.permission.RECORD_AUDIO deny", "tap ConfigurationButton", "item list 59");
				Assert.Equal(Android.Graphics.Color.Red, ((ColorDrawable)lApp.Host.FindView("btnRecordAudio").Background).Color);
				Assert.Equal(Android.Graphics.Color.Green, ((ColorDrawable)lApp.Host.FindView("btnLocation").Background).Color);
				// btnUpdate sends an intent for the app's system details page and closes the
				// permissions view.
				string lOut = lApp.Run("tap btnUpdate");
				Assert.Contains("intent: ", lOut);
				Assert.Contains("APPLICATION_DETAILS_SETTINGS", lOut);
				Assert.Contains("window closed: PermissionsView", lOut);
			}
		}
	}
}
