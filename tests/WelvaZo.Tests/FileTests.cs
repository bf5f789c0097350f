/*
 * Drives the app through scripted AppSession commands to follow a map file through opening, adding
 * layers, importing, choosing the map folder, file info, copy, rename, delete, closing, saving,
 * Save As and the auto-save backup. Each test opens its own AppSession in a using block and places
 * maps with PutMap. It then checks the result through the dump text Run returns, Map.Instance's
 * overlay and feature counts, the main view's modified and read-only flags, and the files in the
 * map folder. In these tests row 0 of the map list is the Getting Started map, so the first placed
 * map lands in row 1.
 */
using System.IO;
using Android.Widget;
using WelvaZo.Core;
using WelvaZo.Droid;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	// Map files: open, import, manage, close, save (GeoPackage import is in GeoPackageTests).
	public class FileTests
	{
		// Main menu "Open map file" (or "Add layers from file" when aMenuRow is 1), then row aRow of the map list.
		private static string OpenFromMenu(AppSession aApp, int aRow, int aMenuRow = 0)
		{
			// Only the text of these steps comes back, so callers that need the title append their
			// own "dump". With aMenuRow 0 the loaded map is replaced, which asks first when the
			// map has changes.
			return aApp.Run("tap MainMenu", "item MainMenuListView " + aMenuRow, "item list_browse " + aRow, "wait 500");
		}

		// A touch on the "⋮" button of row aRow of the map list, where it shows, then row aItem of its popup.
		private static string MoreMenu(AppSession aApp, int aRow, int aItem)
		{
			// The map list must be on screen. GetChildAt counts laid-out rows and returns null
			// past them, so an out-of-range aRow ends in a NullReferenceException on FindViewById.
			ListView lList = (ListView)aApp.Host.FindView("list_browse");
			TouchView(aApp, lList.GetChildAt(aRow).FindViewById(Resource.Id.btn_more), 0.5, 0.5);
			// The tests use popup item 0 for file info, 4 for copy, 5 for rename and 6 for delete;
			// the dump carries the window or question that follows.
			return aApp.Run("item ContextPopup_ListView " + aItem, "dump");
		}

		// A point added where the user taps, kept with the edit dialog's OK.
		private static void AddPoint(AppSession aApp)
		{
			// The assert requires AddUserPointFeature to report success, and OK keeps the point. A
			// 5-feature map then holds 6 and counts as modified.
			Assert.True(Map.Instance.AddUserPointFeature(new Point2Dd(14.095, 46.365)));
			aApp.Run("tap fe_button_ok");
		}

		// Pixels of the picture near aColor.
		private static int CountPixels(string aPng, SkiaSharp.SKColor aColor)
		{
			int lCount = 0;
			// Decode reads the PNG from the path, and the using block frees the bitmap before the
			// count is returned.
			using (SkiaSharp.SKBitmap lImage = SkiaSharp.SKBitmap.Decode(aPng))
			{
				foreach (SkiaSharp.SKColor lPixel in lImage.Pixels)
				{
					// The three channel distances are summed, alpha is ignored and the sum must
					// stay below 60. Against black, (19, 20, 20) scores 59 and counts, while (20,
					// 20, 20) scores 60 and does not.
					lCount += System.Math.Abs(lPixel.Red - aColor.Red) + System.Math.Abs(lPixel.Green - aColor.Green) + System.Math.Abs(lPixel.Blue - aColor.Blue) < 60 ? 1 : 0;
				}
			}
			return lCount;
		}

		/// <summary>
		/// Sums over every overlay index from 0 to GetOverlayCount() - 1. It gives 0 with nothing
		/// loaded and includes appended layers, so two 5-feature maps give 10.
		/// </summary>
		private static int FeatureCount()
		{
			int lCount = 0;
			for (int i = 0; i < Map.Instance.GetOverlayCount(); i++)
			{
				lCount += Map.Instance.GetFeatureCount(i);
			}
			return lCount;
		}

		[Fact]
		public void GettingStartedMapIsExtractedLoadedReadOnlyAndDrawn()
		{
			using (AppSession lApp = new AppSession())
			{
				// The sample is on disk before any tap, so the start button only loads it.
				Assert.True(File.Exists(FileSysUtils.GetStartupFilename()));
				string lOut = lApp.Run("tap LoadDefaultDataButton", "wait 500", "dump");
				Assert.Contains("#main_title \"GettingStarted.gmmp\"", lOut);
				Assert.Equal(5, FeatureCount());
				Assert.True(MainActivity.Instance.MainView.IsReadOnly());

				string lShot = Path.Combine(lApp.DataDir, "shot.png");
				lApp.Run("shot " + lShot);
				// More than 50 near-black pixels in a screenshot show the features were rendered,
				// not only loaded.
				Assert.True(CountPixels(lShot, SkiaSharp.SKColors.Black) > 50, "the sample's features are drawn");

				// Main menu row 3 opens the save choices, and for the read-only sample that entry
				// is disabled.
				lOut = lApp.Run("tap MainMenu", "item MainMenuListView 3", "dump");
				Assert.Contains("\"Save map to file\" disabled", lOut);
			}
		}

		[Fact]
		public void OpenMapFromMapFolderReplacesTheMapAndAsksFirstWhenItHasChanges()
		{
			using (AppSession lApp = new AppSession())
			{
				PutMap("Lake.gmmp");
				string lOut = OpenFromMenu(lApp, 1) + lApp.Run("dump");
				Assert.Contains("#main_title \"Lake.gmmp\"", lOut);
				Assert.Equal(5, FeatureCount());
				Assert.False(MainActivity.Instance.MainView.IsReadOnly());

				AddPoint(lApp);
				Assert.True(MainActivity.Instance.MainView.IsModified());
				// Because the added point set the modified flag, opening row 0 asks before
				// loading.
				lOut = OpenFromMenu(lApp, 0) + lApp.Run("dump");
				Assert.Contains("Load a map and lose unsaved changes?", lOut);
				// Declining with button2 keeps the loaded map and its sixth feature.
				lApp.Run("tap button2", "wait 300");
				Assert.Equal(6, FeatureCount());

				// Confirming with button1 replaces the map, and the count drops back to the
				// sample's 5.
				lOut = OpenFromMenu(lApp, 0) + lApp.Run("tap button1", "wait 500", "dump");
				Assert.Contains("#main_title \"GettingStarted.gmmp\"", lOut);
				Assert.Equal(5, FeatureCount());
			}
		}

		[Fact]
		public void PdfMapEndsInTheAppsOwnMessageWhenThePdfLibraryRefusesItsKey()
		{
			using (AppSession lApp = new AppSession())
			{
				// The file holds only a PDF header and end marker, with no geographic content.
				File.WriteAllText(Path.Combine(FileSysUtils.GetMapDirectory(), "Plan.pdf"), "%PDF-1.4\n%%EOF\n");
				string lOut = OpenFromMenu(lApp, 1) + lApp.Run("dump");
				Assert.Contains("The document has no GeoPDF information.", lOut);
				// After the message is dismissed, no import options window opens and nothing is
				// loaded.
				lOut = lApp.Run("tap button1", "wait 300", "dump");
				Assert.DoesNotContain("window GeoPDFImportOptionsView", lOut);
				Assert.False(Map.Instance.IsDataLoaded());
			}
		}

		[Fact]
		public void AddLayersFromFileShowsTheProGateAndBehindItAppendsTheLayers()
		{
			using (AppSession lApp = new AppSession())
			{
				PutMap("Lake.gmmp");
				string lOther = PutMap("Other.gmmp");
				OpenFromMenu(lApp, 1);
				// Main menu row 1 stops at the Pro Module message and never reaches the map list.
				string lOut = lApp.Run("tap MainMenu", "item MainMenuListView 1", "dump");
				Assert.Contains("Adding layers requires the Pro Module.", lOut);
				Assert.DoesNotContain("MapMenuView", lOut);

				// What the menu runs once the Pro Module check passes.
				MainActivity.Instance.MainView.LoadFile(lOther);
				// With a map already loaded, LoadFile appends. The result is two overlays with 10
				// features, a modified map, and the first file's title.
				lOut = lApp.Run("wait 500", "dump");
				Assert.Equal(2, Map.Instance.GetOverlayCount());
				Assert.Equal(10, FeatureCount());
				Assert.True(MainActivity.Instance.MainView.IsModified());
				Assert.Contains("#main_title \"Lake.gmmp\"", lOut);
			}
		}

		[Fact]
		public void ImportCopiesThePickedFileIntoTheMapFolderUnderAFreeName()
		{
			using (AppSession lApp = new AppSession())
			{
				string lOutside = Path.Combine(lApp.DataDir, "Outside.gmmp");
				// The source copy sits in DataDir, outside the map folder, so only an import can
				// put it into the list.
				File.Copy(FileSysUtils.GetStartupFilename(), lOutside);
				// Main menu row 4 raises a GET_CONTENT request, and the "result" step answers it
				// with lOutside.
				string lOut = lApp.Run("tap MainMenu", "item MainMenuListView 4", "result " + lOutside);
				Assert.Contains("GET_CONTENT", lOut);
				// A second import of the same file finds Outside.gmmp taken, so it is stored as
				// Outside1.gmmp.
				lOut = lApp.Run("tap OpenMapButton", "tap btn_download", "result " + lOutside, "tap OpenMapButton", "dump");
				Assert.Contains("row 1: \"Outside.gmmp\"", lOut);
				Assert.Contains("row 2: \"Outside1.gmmp\"", lOut);
				Assert.Equal(File.ReadAllBytes(lOutside), File.ReadAllBytes(Path.Combine(FileSysUtils.GetMapDirectory(), "Outside1.gmmp")));
			}
		}

		[Fact]
		public void ChoosingTheExternalMapFolderListsItsMapsAndIsKept()
		{
			using (AppSession lApp = new AppSession())
			{
				string lOut = lApp.Run("tap OpenMapButton", "tap btn_change_directory", "dump");
				Assert.Contains("#MapFolderView_InternalAppSpecific checked", lOut);
				// The external path is read from the dialog itself, so the map is placed where the
				// app will look once that choice is made.
				string lExternal = ((TextView)lApp.Host.FindView("MapFolderView_ExternalPath")).Text;
				PutMap("Field.gmmp", lExternal);

				lOut = lApp.Run("tap MapFolderView_ExternalAppSpecific", "tap MapFolderView_OK", "dump");
				Assert.Contains("row 1: \"Field.gmmp\"", lOut);
				Assert.Equal(lExternal, FileSysUtils.GetMapDirectory());
				// The choice is written into WelvaZo.cfg in the internal files folder, which keeps
				// it for later sessions.
				Assert.Contains(lExternal, File.ReadAllText(Path.Combine(lApp.DataDir, "internal", "files", "WelvaZo.cfg")));
			}
		}

		[Fact]
		public void FileInfoShowsTheLayerListAndTheListShowsThePackageThumbnail()
		{
			using (AppSession lApp = new AppSession())
			{
				string lPath = PutMap("Lake.gmmp");
				byte[] lPng = AddThumbnail(lPath);
				byte[] lThumb = null;
				// GetThumbnailData must return exactly the bytes AddThumbnail wrote.
				Assert.True(TelriRiaPackage.GetThumbnailData(lPath, ref lThumb));
				Assert.Equal(lPng, lThumb);

				lApp.Run("tap OpenMapButton");
				string lOut = MoreMenu(lApp, 1, 0);
				Assert.Contains("window opened: PackageInfoView", lOut);
				Assert.Contains("\"Lake.gmmp\"", lOut);
				Assert.Contains("\"5 Features\" \"User created features\"", lOut);
			}
		}

		// A PNG thumbnail appended to the package and named in its header (type, offset, size at byte 16).
		private static byte[] AddThumbnail(string aPath)
		{
			byte[] lPng;
			// An 8 by 8 solid image encoded as PNG gives a small, valid thumbnail whose bytes
			// callers compare.
			using (SkiaSharp.SKBitmap lImage = new SkiaSharp.SKBitmap(8, 8))
			{
				lImage.Erase(SkiaSharp.SKColors.SteelBlue);
				lPng = lImage.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();
			}
			// FileMode.Open needs an existing file, which is changed in place rather than
			// recreated.
			using (FileStream lFile = new FileStream(aPath, FileMode.Open))
			using (BinaryWriter lWriter = new BinaryWriter(lFile))
			{
				// The old length is read before anything is written, so it points at the first PNG
				// byte. For a 4000-byte package, the thumbnail starts at 4000.
				uint lOffset = (uint)lFile.Length;
				lFile.Seek(0, SeekOrigin.End);
				lWriter.Write(lPng);
				// Overwrites the 9 header bytes from 16 to 24: the type byte, then the offset and
				// size as little-endian 32-bit values, as BinaryWriter writes them.
				lFile.Seek(16, SeekOrigin.Begin);
				lWriter.Write((byte)3);
				lWriter.Write(lOffset);
				lWriter.Write((uint)lPng.Length);
			}
			return lPng;
		}

		[Fact]
		public void CopyRenameAndDeleteInTheMapFolder()
		{
			using (AppSession lApp = new AppSession())
			{
				string lDir = FileSysUtils.GetMapDirectory();
				PutMap("Lake.gmmp");
				lApp.Run("tap OpenMapButton");
				// The copy's name prompt starts with the file name without its extension, and the
				// copy keeps the source bytes.
				string lOut = MoreMenu(lApp, 1, 4);
				Assert.Contains("#TextEditValue \"Lake\"", lOut);
				lOut = lApp.Run("text TextEditValue Lake2", "tap OK", "dump");
				Assert.Contains("row 2: \"Lake2.gmmp\"", lOut);
				Assert.Equal(File.ReadAllBytes(Path.Combine(lDir, "Lake.gmmp")), File.ReadAllBytes(Path.Combine(lDir, "Lake2.gmmp")));

				// Row 2 is now Lake2.gmmp, so renaming it must remove that name from disk.
				MoreMenu(lApp, 2, 5);
				lOut = lApp.Run("text TextEditValue Shore", "tap OK", "dump");
				Assert.Contains("row 2: \"Shore.gmmp\"", lOut);
				Assert.False(File.Exists(Path.Combine(lDir, "Lake2.gmmp")));

				// Deleting asks first, and button1 removes both the file and its row.
				lOut = MoreMenu(lApp, 2, 6);
				Assert.Contains("Delete file Shore.gmmp?", lOut);
				lOut = lApp.Run("tap button1", "dump");
				Assert.False(File.Exists(Path.Combine(lDir, "Shore.gmmp")));
				Assert.DoesNotContain("Shore.gmmp", lOut);
			}
		}

		[Fact]
		public void CloseMapAsksFirstWhenItHasChangesThenShowsTheStartScreen()
		{
			using (AppSession lApp = new AppSession())
			{
				PutMap("Lake.gmmp");
				OpenFromMenu(lApp, 1);
				AddPoint(lApp);
				// Main menu row 6 closes the map, asking first when there are unsaved changes.
				string lOut = lApp.Run("tap MainMenu", "item MainMenuListView 6", "dump");
				Assert.Contains("Unload and lose unsaved changes?", lOut);
				lApp.Run("tap button2");
				Assert.True(Map.Instance.IsDataLoaded());

				// Confirming unloads the map and returns to the start screen, whose dump no longer
				// names the file.
				lOut = lApp.Run("tap MainMenu", "item MainMenuListView 6", "tap button1", "wait 300", "dump");
				Assert.False(Map.Instance.IsDataLoaded());
				Assert.Contains("window StartViewOverlay", lOut);
				Assert.DoesNotContain("Lake.gmmp", lOut);
			}
		}

		[Fact]
		public void SaveWritesTheChangesBackToTheMapsOwnFile()
		{
			using (AppSession lApp = new AppSession())
			{
				PutMap("Lake.gmmp");
				OpenFromMenu(lApp, 1);
				AddPoint(lApp);
				string lOut = lApp.Run("tap MainMenu", "item MainMenuListView 3", "dump");
				// For a writable, modified map, "Save map" is row 0 and enabled.
				Assert.Contains("row 0: \"Save map\"", lOut);
				Assert.DoesNotContain("\"Save map\" disabled", lOut);
				lApp.Run("item popup_options_list 0", "tap geopackage_export_options_OK", "wait 1000");
				Assert.False(MainActivity.Instance.MainView.IsModified());

				// Closing needs no question once the changes are saved, and reopening reads 6
				// features back from the file.
				lApp.Run("tap MainMenu", "item MainMenuListView 6");
				OpenFromMenu(lApp, 1);
				Assert.Equal(6, FeatureCount());
			}
		}

		[Fact]
		public void SaveAsGmmpKeepsItsOptionsAndTheSavedFileOpens()
		{
			using (AppSession lApp = new AppSession())
			{
				string lDir = FileSysUtils.GetMapDirectory();
				// The source gets a thumbnail so the saved copy can be checked to carry it over.
				AddThumbnail(PutMap("Lake.gmmp"));
				OpenFromMenu(lApp, 1);
				AddPoint(lApp);
				// GeoPDF is read, not written: Save As offers GMMP and GeoPackage.
				Assert.DoesNotContain("GeoPDF", lApp.Run("tap MainMenu", "item MainMenuListView 3", "item popup_options_list 1", "dump"));
				string lOut = lApp.Run("tap DialogOK", "item geopackage_export_options_listview 3", "item geopackage_export_options_listview 5", "dump");
				Assert.Contains("\"Include view bounds\" checked", lOut);
				Assert.Contains("\"Double precision coordinates\" checked", lOut);
				lOut = lApp.Run("tap geopackage_export_options_OK", "dump");
				Assert.Contains("Enter a file name (.gmmp)", lOut);
				// The prompt starts from the loaded file's name, and the space in the new name is
				// kept on disk.
				Assert.Contains("#TextEditValue \"Lake\"", lOut);
				lApp.Run("text TextEditValue Lake two", "tap OK");
				lOut = WaitFor(lApp, "Load the saved file?");
				Assert.Contains("Load the saved file?", lOut);
				string lSaved = Path.Combine(lDir, "Lake two.gmmp");
				Assert.True(File.Exists(lSaved));
				byte[] lThumb = null;
				Assert.True(TelriRiaPackage.GetThumbnailData(lSaved, ref lThumb));

				// Accepting the offer loads the new file unmodified, with all 6 features.
				lOut = lApp.Run("tap button1", "wait 500", "dump");
				Assert.Contains("#main_title \"Lake two.gmmp\"", lOut);
				Assert.Equal(6, FeatureCount());
				Assert.False(MainActivity.Instance.MainView.IsModified());
				TelriRiaPackage lPackage = new TelriRiaPackage();
				Assert.True(lPackage.Load(lSaved));
				// Non-empty view bounds follow from the checked "Include view bounds" option.
				Assert.False(lPackage.GetViewBounds().IsEmpty());
			}
		}

		[Fact]
		public void AutoSaveKeepsOneBackupOfTheChangesAndClosingDeletesIt()
		{
			using (AppSession lApp = new AppSession())
			{
				string lDir = FileSysUtils.GetMapDirectory();
				PutMap("Lake.gmmp");
				OpenFromMenu(lApp, 1);
				Assert.True(Map.Configuration.EnableAutoSave);
				// UpdateBackupFile is private, so reflection reaches it. If the method is absent,
				// GetMethod returns null and Invoke throws.
				System.Reflection.MethodInfo lBackup = typeof(Map).GetMethod("UpdateBackupFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

				// What the backup thread runs every five minutes: nothing while the map is unchanged.
				lBackup.Invoke(Map.Instance, null);
				Assert.Empty(Directory.GetFiles(lDir, "Backup_*.gmmp"));

				AddPoint(lApp);
				lBackup.Invoke(Map.Instance, null);
				// One changed map yields exactly one backup, which must load as a package, and
				// writing it leaves the modified flag set.
				string[] lBackups = Directory.GetFiles(lDir, "Backup_*.gmmp");
				Assert.Single(lBackups);
				Assert.True(MainActivity.Instance.MainView.IsModified());
				TelriRiaPackage lPackage = new TelriRiaPackage();
				Assert.True(lPackage.Load(lBackups[0]));

				// Closing with the changes discarded also deletes the backup.
				lApp.Run("tap MainMenu", "item MainMenuListView 6", "tap button1", "wait 300");
				Assert.Empty(Directory.GetFiles(lDir, "Backup_*.gmmp"));
			}
		}

		[Fact]
		public void HarmlessMistakesWithFileNamesAndFilesGetTheirOwnMessages()
		{
			using (AppSession lApp = new AppSession())
			{
				string lDir = FileSysUtils.GetMapDirectory();
				// A .gmmp holding plain text is listed but fails to load.
				File.WriteAllText(Path.Combine(lDir, "Bad.gmmp"), "not a map");
				string lOut = OpenFromMenu(lApp, 1) + lApp.Run("dump");
				Assert.Contains("Failed to load the map file.", lOut);
				Assert.False(Map.Instance.IsDataLoaded());
				lApp.Run("tap button1");

				string lLake = PutMap("Lake.gmmp");
				byte[] lBefore = File.ReadAllBytes(lLake);
				// Bad.gmmp holds row 1, so Lake.gmmp is row 2.
				OpenFromMenu(lApp, 2);
				AddPoint(lApp);
				string[] lSaveAs = { "tap MainMenu", "item MainMenuListView 3", "item popup_options_list 1", "tap DialogOK", "tap geopackage_export_options_OK" };
				// An empty name raises no alert and writes nothing, so only Bad.gmmp and Lake.gmmp
				// remain.
				lOut = lApp.Run(lSaveAs) + lApp.Run("text TextEditValue ", "tap OK", "wait 500", "dump");
				Assert.DoesNotContain("window AlertDialog", lOut);
				Assert.Equal(2, Directory.GetFiles(lDir, "*.gmmp").Length);

				// Naming the existing Lake.gmmp asks before overwriting, and declining leaves its
				// bytes unchanged.
				lOut = lApp.Run(lSaveAs) + lApp.Run("text TextEditValue Lake", "tap OK", "dump");
				Assert.Contains("The file already exists. Overwrite it?", lOut);
				lApp.Run("tap button2", "wait 500");
				Assert.Equal(lBefore, File.ReadAllBytes(lLake));

				lApp.Run("tap MainMenu", "item MainMenuListView 0");
				// Row 0, the Getting Started map, refuses a rename, and row 2, the loaded map,
				// refuses deletion.
				lOut = MoreMenu(lApp, 0, 5);
				Assert.Contains("The Getting Started map cannot be renamed.", lOut);
				lApp.Run("tap button1");
				lOut = MoreMenu(lApp, 2, 6);
				Assert.Contains("A loaded map cannot be deleted. Unload it first.", lOut);
				lApp.Run("tap button1");
				// Copying row 1 under the name Lake is refused because Lake.gmmp exists.
				lOut = MoreMenu(lApp, 1, 4) + lApp.Run("text TextEditValue Lake", "tap OK", "dump");
				Assert.Contains("File Lake.gmmp already exists.", lOut);
			}
		}
	}
}
