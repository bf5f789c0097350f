using System;
using System.IO;
using System.Linq;
using WelvaZo.Core;
using Xunit;
using static WelvaZo.Tests.TestMaps;

namespace WelvaZo.Tests
{
	// The feature editor's jobs (layer, type, name, description, vertices, attributes, notation, photo, audio),
	// each checked after the map is saved as a package and opened again.
	public class FeatureEditorTests
	{
		// Opens a GeoPackage of two points (once) and digitizes a point (aTool 0) at the centre, or a line (aTool 1)
		// through three taps, which opens the editor of the new feature.
		private static string Digitize(AppSession aApp, int aTool)
		{
			FeatureTests.StartDigitizer(aApp, aTool);
			if (aTool == 0)
			{
				return aApp.Run("touch 360 640", "wait 400", "dump");
			}
			return aApp.Run("touch 100 300", "wait 400", "touch 300 300", "wait 400", "touch 500 900", "wait 400", "tap feature_complete_button", "dump");
		}

		[Fact]
		public void LayerTypeNameAndDescriptionSurviveSaveAndReopen()
		{
			using (AppSession lApp = new AppSession())
			{
				Digitize(lApp, 0);
				// a new layer "Survey", the type "Bridge", a name and a description
				string lOut = lApp.Run("item list_popup_feature_edit 0", "item layer_list 1", "tap ok_btn", "text TextEditValue Survey", "tap OK",
					"item list_popup_feature_edit 1", "item typeListView 10", "tap buttonOK", "dump");
				// the description follows the type while it is still the type's default text
				Assert.Contains("row 1: \"Bridge\" \"Type\"", lOut);
				Assert.Contains("row 3: \"Bridge\" \"Description\"", lOut);
				lApp.Run("item list_popup_feature_edit 2", "text TextEditValue Old bridge", "tap OK",
					"item list_popup_feature_edit 3", "text TextEditValue Stone arch over the creek", "tap OK", "tap fe_button_ok");
				SaveAndReopen(lApp, "bridges");

				FeaturePoint lPoint = (FeaturePoint)FindFeature("Old bridge");
				Assert.Equal("Survey", lPoint.GetParent().GetDescription());
				Assert.Equal("Bridge", FeaturePoint.GetDefaultDescription(lPoint.GetClassification()));
				Assert.Equal("Stone arch over the creek", lPoint.GetDescription());
				// the editor of the reopened point shows the same
				lOut = lApp.Run("touch 360 640", "wait 400", "touch 360 640", "wait 400", "dump");
				Assert.Contains("row 0: \"Survey\" \"Layer\"", lOut);
				Assert.Contains("row 1: \"Bridge\" \"Type\"", lOut);
			}
		}

		[Fact]
		public void VerticesAddedEditedAndDeletedByNumberSurviveSaveAndReopen()
		{
			using (AppSession lApp = new AppSession())
			{
				Digitize(lApp, 1);
				string lOut = lApp.Run("item list_popup_feature_edit 4", "item vertexListView 0", "tap editButton", "text FEVX 10.001", "text FEVY 50.002", "tap FEVOK",
					"tap addButton", "text FEVX 9.999", "text FEVY 49.999", "tap FEVOK", "item vertexListView 3", "tap deleteButton", "dump", "tap button1", "dump");
				Assert.Contains("Delete the selected vertex?", lOut);
				// no vertex is selected after the delete, so edit and delete wait for one
				Assert.False(lApp.Host.FindView("deleteButton").Enabled);
				Assert.False(lApp.Host.FindView("editButton").Enabled);
				lApp.Run("tap buttonOK", "item list_popup_feature_edit 2", "text TextEditValue Track", "tap OK", "tap fe_button_ok");
				SaveAndReopen(lApp, "tracks");

				PolyPoint lPoints = ((FeatureLine)FindFeature("Track")).GetPointsNative();
				Assert.Equal(3, lPoints.Count);
				Assert.Equal(9.999, lPoints[0].X, 4);
				Assert.Equal(49.999, lPoints[0].Y, 4);
				Assert.Equal(10.001, lPoints[1].X, 4);
				Assert.Equal(50.002, lPoints[1].Y, 4);
			}
		}

		[Fact]
		public void AttributesAndNotationSurviveSaveAndReopen()
		{
			using (AppSession lApp = new AppSession())
			{
				Digitize(lApp, 0);
				string lOut = lApp.Run("item list_popup_feature_edit 2", "text TextEditValue Spring", "tap OK",
					"tap fe_button_add_attribute", "text name OWNER", "text value forest office", "tap ok_btn",
					"tap fe_button_add_attribute", "text name DEPTH", "text value 4", "tap ok_btn",
					"tap fe_button_add_attribute", "text name TEMP", "text value 9", "tap ok_btn",
					"tap fe_button_notation", "text notaion Clear water\nfenced on the north side", "tap buttonOK", "dump");
				// attributes sorted by name, the notation (its first line) added at the end
				Assert.Contains("row 6: \"4\" \"DEPTH\"", lOut);
				Assert.Contains("row 7: \"forest office\" \"OWNER\"", lOut);
				Assert.Contains("row 9: \"Clear water\" \"NOTATION\"", lOut);
				// the value of OWNER edited (the list is sorted again, NOTATION now in row 7), TEMP deleted
				lApp.Run("item list_popup_feature_edit 7", "text value town office", "tap ok_btn",
					"item list_popup_feature_edit 9", "tap delete_btn", "tap button1", "tap fe_button_ok");
				SaveAndReopen(lApp, "springs");

				Feature lSpring = FindFeature("Spring");
				Assert.Equal("4", lSpring.GetAttributeValue("DEPTH"));
				Assert.Equal("town office", lSpring.GetAttributeValue("OWNER"));
				Assert.False(lSpring.GetAttributeValuePairs().HasAttribute("TEMP"));
				Assert.Equal("Clear water\r\nfenced on the north side", lSpring.GetAttributeValue("NOTATION"));

				// the notation opens in its editor again and can be deleted there
				lOut = lApp.Run("touch 360 640", "wait 400", "touch 360 640", "wait 400", "tap fe_button_notation", "dump", "tap deleteNotation", "tap fe_button_ok");
				Assert.Contains("\"Edit notation\"", lOut);
				Assert.False(lSpring.GetAttributeValuePairs().HasAttribute("NOTATION"));
			}
		}

		// A small JPEG of one colour.
		private static byte[] WriteJpeg(string aFile, SkiaSharp.SKColor aColor)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(aFile));
			using (SkiaSharp.SKBitmap lBmp = new SkiaSharp.SKBitmap(40, 30))
			{
				lBmp.Erase(aColor);
				File.WriteAllBytes(aFile, lBmp.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 90).ToArray());
			}
			return File.ReadAllBytes(aFile);
		}

		[Fact]
		public void PhotosFromCameraAndGalleryAreViewedRemovedAndEmbeddedInThePackage()
		{
			using (AppSession lApp = new AppSession())
			{
				byte[] lCameraJpeg = WriteJpeg(Path.Combine(lApp.DataDir, "camera.jpg"), SkiaSharp.SKColors.Red);
				WriteJpeg(Path.Combine(lApp.DataDir, "external", "DCIM", "Camera", "gallery.jpg"), SkiaSharp.SKColors.Blue);
				Digitize(lApp, 0);
				string lOut = lApp.Run("item list_popup_feature_edit 2", "text TextEditValue Hut", "tap OK",
					"tap fe_button_image", "item lvPopupMenu 0", "result " + Path.Combine(lApp.DataDir, "camera.jpg"),
					"tap fe_button_image", "item lvPopupMenu 1", "item PPListView 0", "dump");
				// the gallery photo is copied in beside the camera photo
				Assert.Contains("GMMTemp1.jpg\" \"FILE_LNK_1\"", lOut);
				Assert.Contains("GMMTemp.jpg\" \"IMAGE_LINK\"", lOut);
				// the gallery photo is viewed, then removed
				lOut = lApp.Run("item list_popup_feature_edit 6", "dump", "tap close_btn", "item list_popup_feature_edit 6", "tap delete_btn", "dump");
				Assert.Contains("window opened: FeatureEditImageView", lOut);
				Assert.DoesNotContain("FILE_LNK_1", lOut.Substring(lOut.LastIndexOf("window FeatureEditView")));
				lApp.Run("tap fe_button_ok");
				File.Delete(Path.Combine(lApp.DataDir, "camera.jpg"));
				SaveAndReopen(lApp, "huts");

				// the camera photo came back out of the package
				Feature lHut = FindFeature("Hut");
				Assert.False(lHut.GetAttributeValuePairs().HasAttribute("FILE_LNK_1"));
				string lLink = lHut.GetAttributeValue("IMAGE_LINK");
				Assert.True(Feature.IsLocalImageFilename(lLink));
				Assert.Equal(lCameraJpeg, File.ReadAllBytes(Path.Combine(FileSysUtils.GetTempDirectory(), Path.GetFileName(lLink))));
				lOut = lApp.Run("touch 360 640", "wait 400", "touch 360 640", "wait 400", "item list_popup_feature_edit 7", "dump");
				// (row 6 is the GMMID the package gave the feature)
				Assert.Contains("\"Attached image\"", lOut);
				Assert.DoesNotContain("Image file does not exist", lOut);
			}
		}

		[Fact]
		public void AudioNotationsRecordedAsMp4AndWavArePlayedRemovedAndEmbeddedInThePackage()
		{
			using (AppSession lApp = new AppSession())
			{
				Digitize(lApp, 0);
				// without the microphone permission, record asks for it
				string lAsk = lApp.Run("permission android.permission.RECORD_AUDIO deny", "tap fe_button_audio", "tap transport_record", "dump", "tap button1", "back");
				Assert.Contains("Recording audio needs the record audio permission. Enable it?", lAsk);
				lApp.Run("permission android.permission.RECORD_AUDIO allow");
				// a voice-quality MP4, then a CD-quality WAV chosen with the format button
				string lOut = lApp.Run("item list_popup_feature_edit 2", "text TextEditValue Nest", "tap OK",
					"tap fe_button_audio", "tap transport_record", "wait 1200", "tap transport_stop", "tap ok",
					"tap fe_button_audio", "tap audio_format_button", "item DialogList 3", "tap DialogOK", "tap transport_record", "wait 1200", "tap transport_stop",
					"tap transport_play", "wait 300", "dump", "tap ok", "dump");
				Assert.Contains("\"Format: CD quality (WAV)\"", lOut);
				Assert.Contains("\"Playing (", lOut);
				Assert.Contains("row 6: \"GMMTemp.mp4\" \"AUDIO_LNK_1\"", lOut);
				Assert.Contains("row 7: \"GMMTemp.wav\" \"AUDIO_LNK_2\"", lOut);
				Assert.True(new FileInfo(Path.Combine(FileSysUtils.GetTempDirectory(), "GMMTemp.mp4")).Length > 0);
				// the MP4 is removed
				lApp.Run("item list_popup_feature_edit 6", "tap delete", "tap button1", "tap fe_button_ok");
				SaveAndReopen(lApp, "nests");

				Feature lNest = FindFeature("Nest");
				Assert.False(lNest.GetAttributeValuePairs().HasAttribute("AUDIO_LNK_1"));
				Assert.True(Feature.IsLocalAudioFilename(lNest.GetAttributeValue("AUDIO_LNK_2")));
				byte[] lWav = File.ReadAllBytes(Path.Combine(FileSysUtils.GetTempDirectory(), lNest.GetAttributeValue("AUDIO_LNK_2")));
				Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(lWav, 0, 4));
				Assert.Equal("WAVE", System.Text.Encoding.ASCII.GetString(lWav, 8, 4));
				// the reopened notation plays
				lOut = lApp.Run("touch 360 640", "wait 400", "touch 360 640", "wait 400", "item list_popup_feature_edit 6", "tap transport_play", "wait 300", "dump");
				Assert.Contains("\"Attached audio\"", lOut);
				Assert.Contains("\"Playing (", lOut);
				// closed by the back key while recording, the recording is finished all the same
				lApp.Run("back", "tap fe_button_audio", "tap transport_record", "wait 600", "back");
				lWav = File.ReadAllBytes(new DirectoryInfo(FileSysUtils.GetTempDirectory()).GetFiles("*.wav").OrderBy(aFile => aFile.LastWriteTimeUtc).Last().FullName);
				Assert.True(lWav.Length > 44);
				Assert.Equal(lWav.Length - 44, BitConverter.ToInt32(lWav, 40));
			}
		}

		// A point template layer "Trees" (required HEIGHT, an integer, and STATE, one of "alive,dead") added to the
		// map, written as a package holds it: four offsets and sizes, the layer's data, then the template XML.
		private static void AddTemplateLayer(AppSession aApp)
		{
			string lData = Path.Combine(aApp.DataDir, "trees.tmp"), lXml = Path.Combine(aApp.DataDir, "trees.xml"), lFile = Path.Combine(aApp.DataDir, "trees.lyr");
			VectorOverlayList lOverlays = new VectorOverlayList();
			lOverlays.Add(new UserFeaturesOverlay("Trees", CoordinateTransforms.GlobalProjection));
			FeaturePoint lOak = new FeaturePoint(lOverlays[0]);
			lOak.SetPosition(new Point2Dd(10.03, 50.03));
			lOak.SetLabel("Old oak");
			lOverlays[0].AddFeature(lOak);
			Assert.True(TelriRiaOverlay.Export(lOverlays, lData, new Rectangle2Dd(-180, -90, 180, 90), 0, 0, "Trees"));
			FeatureTemplateMap.Template lTemplate = new FeatureTemplateMap.Template();
			lTemplate.mName = "Trees";
			lTemplate.mType = FeatureTemplateMap.TemplateType.Point;
			lTemplate.mFeatureAttributes.Add(new FeatureTemplateMap.Attribute());
			lTemplate.mFeatureAttributes[0].mName = "HEIGHT";
			lTemplate.mFeatureAttributes[0].mDataType = FeatureTemplateMap.AttributeDataType.Int32;
			lTemplate.mFeatureAttributes.Add(new FeatureTemplateMap.Attribute());
			lTemplate.mFeatureAttributes[1].mName = "STATE";
			lTemplate.mFeatureAttributes[1].mAllowedValues.Add("alive");
			lTemplate.mFeatureAttributes[1].mAllowedValues.Add("dead");
			FeatureTemplateMap.TemplateList lTemplates = new FeatureTemplateMap.TemplateList();
			lTemplates.Add(lTemplate);
			Assert.True(FeatureTemplateMap.SaveTemplatesToXmlFile(lXml, lTemplates));
			byte[] lDataBytes = File.ReadAllBytes(lData), lXmlBytes = File.ReadAllBytes(lXml);
			using (BinaryWriter lWriter = new BinaryWriter(File.Create(lFile)))
			{
				lWriter.Write(32UL);
				lWriter.Write((ulong)lDataBytes.Length);
				lWriter.Write(32UL + (ulong)lDataBytes.Length);
				lWriter.Write((ulong)lXmlBytes.Length);
				lWriter.Write(lDataBytes);
				lWriter.Write(lXmlBytes);
			}
			FeatureTemplateOverlay lLayer = new FeatureTemplateOverlay(lFile, Map.Instance.GetFeatureTemplateMap());
			Assert.True(lLayer.Load());
			lLayer.SetDescription("Trees");
			Map.Instance.AddOverlay(lLayer);
		}

		[Fact]
		public void TemplateLayerAsksForItsRequiredValuesAndRejectsAValueOfTheWrongType()
		{
			using (AppSession lApp = new AppSession())
			{
				Digitize(lApp, 0);
				lApp.Run("tap fe_button_cancel");
				AddTemplateLayer(lApp);
				// the new point goes to the template layer, which adds its attributes
				string lOut = Digitize(lApp, 0);
				Assert.Contains("row 6: \"HEIGHT\"", lOut);
				lOut = lApp.Run("item list_popup_feature_edit 2", "text TextEditValue Young oak", "tap OK", "tap fe_button_ok",
					"text value tall", "tap ok_btn", "dump", "tap button1", "text value 12", "tap ok_btn", "item value_list 1", "tap ok_btn");
				Assert.Contains("Value tall is not a valid Integer.", lOut);
				Assert.Contains("window closed: FeatureEditView", lOut);
				SaveAndReopen(lApp, "trees");

				Feature lTree = FindFeature("Young oak");
				Assert.True(lTree.GetParent().IsFeatureTemplateOverlay());
				Assert.Equal("Trees", lTree.GetParent().GetDescription());
				Assert.Equal("12", lTree.GetAttributeValue("HEIGHT"));
				Assert.Equal("dead", lTree.GetAttributeValue("STATE"));

				// a package added to the map keeps the templates already there
				WelvaZo.Droid.MainActivity.Instance.MainView.LoadFile(PutMap("Other.gmmp"));
				lApp.Run("wait 500");
				Assert.NotNull(Map.Instance.GetFeatureTemplateMap().GetTemplate("Trees"));

				// a style map item keeps its built-in class under a template of a custom class
				FeatureTemplateMap.Template lBoxes = new FeatureTemplateMap.Template();
				lBoxes.mName = "Boxes";
				lBoxes.mType = FeatureTemplateMap.TemplateType.Point;
				lBoxes.mDefaultFeatureClassification = (ushort)FeaturePoint.AddPointType(new FeaturePoint.PointTypeInfo(255, PointSymbolType.Dot, "Nest box"), new UIFactory.Font());
				lBoxes.mFeatureAttributes.Add(new FeatureTemplateMap.Attribute());
				lBoxes.mFeatureAttributes[0].mName = "SITE";
				lBoxes.mFeatureAttributes[0].mStyleMap.Add("tree", (ushort)FeatureClass.PointFeatureClass.PFC_TREE);
				FeatureTemplateMap.TemplateList lTemplates = new FeatureTemplateMap.TemplateList();
				lTemplates.Add(lBoxes);
				string lXml = Path.Combine(lApp.DataDir, "boxes.xml");
				Assert.True(FeatureTemplateMap.SaveTemplatesToXmlFile(lXml, lTemplates));
				lTemplates.Clear();
				Assert.True(FeatureTemplateMap.LoadTemplatesFromXmlFile(lXml, ref lTemplates));
				Assert.Equal(lBoxes.mDefaultFeatureClassification, lTemplates[0].mDefaultFeatureClassification);
				Assert.Equal((ushort)FeatureClass.PointFeatureClass.PFC_TREE, lTemplates[0].mFeatureAttributes[0].mStyleMap["tree"]);
			}
		}

		[Fact]
		public void BadVertexNumbersEmptyLayerNameAndEmptyAttributeNameGiveTheirMessagesAndChangeNothing()
		{
			using (AppSession lApp = new AppSession())
			{
				Digitize(lApp, 0);
				string lOut = lApp.Run("item list_popup_feature_edit 2", "text TextEditValue Post", "tap OK",
					"item list_popup_feature_edit 4", "item vertexListView 0", "tap editButton", "text FEVX 10.0x", "tap FEVOK", "dump", "tap button1",
					"text FEVX 10.005", "text FEVY ", "tap FEVOK", "dump", "tap button1", "tap FEVCancel", "tap buttonOK");
				Assert.Contains("Invalid X coordinate.", lOut);
				Assert.Contains("Invalid Y coordinate.", lOut);
				// the vertex editor stays open after each message
				Assert.DoesNotContain("window closed: FeatureEditVertexView", lOut.Substring(0, lOut.IndexOf("Invalid Y coordinate.")));

				lOut = lApp.Run("item list_popup_feature_edit 0", "item layer_list 1", "tap ok_btn", "text TextEditValue ", "tap OK", "dump", "tap button1", "tap cancel_btn",
					"tap fe_button_add_attribute", "text value 5", "tap ok_btn", "dump", "tap button1", "tap cancel_btn", "dump");
				Assert.Contains("A layer name is required.", lOut);
				Assert.Contains("Enter attribute name", lOut);
				string lLast = lOut.Substring(lOut.LastIndexOf("window FeatureEditView"));
				Assert.Contains("row 0: \"User created features\" \"Layer\"", lLast);
				Assert.DoesNotContain("row 6:", lLast);
				lApp.Run("tap fe_button_ok");
				Point2Dd lPos = ((FeaturePoint)FindFeature("Post")).GetPositionGlobal();
				Assert.NotEqual(10.005, lPos.X, 6);
				// no layer was added beside "wells" and the user features
				Assert.Equal(2, Map.Instance.GetOverlayCount());
			}
		}
	}
}
