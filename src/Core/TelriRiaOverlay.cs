/*
 * Reads and writes a packed binary vector-layer format. Load maps the data from mDataOffset,
 * checks section ranges, builds style and type tables, walks the area, line and point record
 * tables into features of this overlay, and copies embedded images and audio to the temp
 * directory, which Unload deletes. Export works in two passes: it gathers clipped features, unique
 * strings, styles and types and computes every section's offset into a static header, then writes
 * each section there and rewrites the header last. Each record opens with a 32-bit word whose low
 * 23 bits are its byte size and whose high bits flag optional fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelvaZo.Core
{
	/// <summary>
	/// Data may begin inside a larger file, so every offset stored in the header is relative to
	/// mDataOffset. That is why the memory-mapped file is opened at mDataOffset and why range
	/// checks compare against mDataSize rather than the file length.
	/// </summary>
	public class TelriRiaOverlay : VectorOverlay
	{
		#region Constructor
		public TelriRiaOverlay(string aFilename) : base(aFilename)
		{
			// A null or empty name fails the assertion before any member is set up, so GetFilename
			// below always has something to size.
			exc.Assert(!String.IsNullOrEmpty(aFilename));
			mDataOffset = 0;
			// The whole file is the data range until SetDataOffset narrows it. CheckDataRange and
			// the embedded-file loaders bound every header offset by this value.
			mDataSize = FileSysUtils.GetFileSize(GetFilename());
			// The cache from label ids in the file to string-table indices starts empty and fills
			// as GetLabelIndex decodes labels.
			mLabelIdToStrIdxMap = new Dictionary<UInt32, UInt32>();
			// Both sets start empty and collect the bare names of files extracted to the temp
			// directory, so Unload deletes only what this overlay created.
			mEmbeddedImages = new FilenameSet();
			mEmbeddedAudioFiles = new FilenameSet();
		}

		#endregion Constructor

		#region Public method

		/// <summary>
		/// Takes effect only for a later Load or ParseNumFeatures, since both open the mapping at
		/// mDataOffset and check ranges against mDataSize. Offsets inside the data stay relative;
		/// only file extraction adds mDataOffset back to reach an absolute position.
		/// </summary>
		public void SetDataOffset(UInt64 aDataOffset, UInt64 aDataSize)
		{
			mDataOffset = aDataOffset;
			mDataSize = aDataSize;
		}

		#region Load and unload

		/// <summary>
		/// Returns false when the file cannot be opened or any step throws. The order of reads
		/// matters: style tables come before type tables because custom line and area types take
		/// their style by index from them, and all tables come before the record tables whose
		/// records hold indices into them.
		/// </summary>
		public override bool Load()
		{
			Boolean lSuccess = false;
			MemoryMappedFile lFile = new MemoryMappedFile();
			// Opening at mDataOffset makes position 0 of the mapping the start of the header, so
			// every offset read below is used as stored.
			if(lFile.OpenReadOnlyFile(GetFilename(), (Int64)mDataOffset))
			{
				IProgressReporter lProgressReporter = Map.Instance.CreateProgressReporter();
				try
				{
					// Unpack header
					PackedHeader lHeader = new PackedHeader();
					// ReadHeader throws if any section lies outside the data, which skips straight
					// to the catch and leaves lSuccess false.
					ReadHeader(lFile, ref lHeader);

					// ReadHeader sets this flag when a stored projection string could not be
					// parsed, and loading stops rather than placing features in an unknown
					// projection.
					if(IsFailLoadProjection())
					{
						throw new Exception("Failed to create projection.");
					}

					lProgressReporter.SetTitle(String.Format(Localization.GetString("core_fmt_loading_layer"), mDesc));
					// Progress is measured in bytes of data; each feature loader reports the
					// current offset of its table walk.
					lProgressReporter.SetRange(0, (Int64)mDataSize);
					// A zero code page field means absent, which is also what a header shorter
					// than 350 bytes leaves in mCodePage. The layer's own code page wins, and the
					// writer's system code page is only a fallback when no code page is set, -1
					// meaning unset.
					if(lHeader.mCodePage != 0)
					{
						SetCodePage(lHeader.mCodePage);
					}
					if(lHeader.mSystemCodePage != 0 && GetCodePage() == -1)
					{
						SetCodePage(lHeader.mSystemCodePage);
					}
					// An unsupported code page only warns; labels are still decoded, with
					// GetLabelIndex falling back to Encoding.Default when the code page cannot be
					// obtained.
					if(!IsCodePageSupported())
					{
						String lMsg = String.Format(Localization.GetString("core_fmt_code_page_not_supported"), GetDescription(), GetCodePage());
						Map.Instance.ShowMessageDlg(Localization.GetString("core_title_warning"), lMsg);
					}

					// Unpack tables
					Boolean lModelPlacementMode = (lHeader.mFlags & HdrFlgs.HDR_FLAGS_MODEL_PLACEMENT_MODE) != 0;
					// The mask HDR_FLAGS_MODEL_PLACEMENT_MODE has value 8, which is bit 3, the bit
					// Export sets for single precision; lModelPlacementMode is passed to the
					// feature loaders as their single-precision argument, choosing 4-byte or
					// 8-byte coordinates.
					AreaStyleTable lAreaStyleTable = new AreaStyleTable();
					ReadAreaStyleTable(lFile, lHeader, ref lAreaStyleTable);
					PenStyleTable lPenStyleTable = new PenStyleTable();
					ReadPenStyleTable(lFile, lHeader, ref lPenStyleTable);
					TypeTable lAreaTypeTable = new TypeTable();
					// Area types need the area style table and line types the pen style table,
					// because a type name not already known is registered with the style found at
					// the index stored in its record.
					ReadAreaTypeTable(lFile, lHeader, lAreaStyleTable, ref lAreaTypeTable);
					TypeTable lLineTypeTable = new TypeTable();
					ReadLineTypeTable(lFile, lHeader, lPenStyleTable, ref lLineTypeTable);
					TypeTable lPointTypeTable = new TypeTable();
					ReadPointTypeTable(lFile, lHeader, ref lPointTypeTable);

					// Cancellation is turned into an exception so the single catch below reports
					// it and Load returns false.
					if(lProgressReporter.IsCancelRequested()) throw new Exception("Cancel");

					lProgressReporter.SetProgress(0);

					// Unpack/load features
					LoadAreaFeatures(lFile, lHeader, lAreaStyleTable, lAreaTypeTable, lModelPlacementMode, lProgressReporter);
					// Areas, lines and points are read from separate tables; each loader walks its
					// table from its offset up to offset plus size and stops at the first record
					// that fails to unpack, keeping what it already added.
					LoadLineFeatures(lFile, lHeader, lPenStyleTable, lLineTypeTable, lModelPlacementMode, lProgressReporter);
					LoadPointFeatures(lFile, lHeader, lPointTypeTable, lModelPlacementMode, lProgressReporter);

					LoadRasterElevationData(lFile, lHeader);

					// Embedded images and audio are written out as temp files under their bare
					// names, and the names are remembered for Unload.
					LoadEmbeddedImages(lFile, lHeader);
					LoadLidarPointFeatures(lFile, lHeader);
					LoadTextures(lFile, lHeader);
					LoadMeshFeatures(lFile, lHeader);
					LoadEmbeddedAudio(lFile, lHeader);

					// Only when every step above succeeded does CompleteLoad run, and its result
					// becomes the result of Load.
					lSuccess = CompleteLoad();
				}
				catch(Exception e)
				{
					// Any failure, including a cancel or a range error, is reported here and not
					// rethrown, so callers see only the false result.
					exc.ReportException(e);
				}

				// Both the mapping and the progress reporter are closed on success and on failure
				// alike.
				lFile.Close();
				lProgressReporter.Close();
			}

			return lSuccess;
        }

        //*******************************************************************
        public override void Unload()
        {
            // Remove temporary files
            foreach(String lFilename in mEmbeddedImages)
            {
                // Each name is a bare file name placed under the temp directory, the same path
                // LoadEmbeddedImages extracted it to. The sets are not cleared here.
                FileSysUtils.DeleteFile(FileSysUtils.GetTempDirectory() + FileSysUtils.GetDirectorySeparator() + lFilename);
            }
            // Audio files are removed the same way as images, from the temp directory under their
            // bare names.
            foreach(String lFilename in mEmbeddedAudioFiles)
            {
                FileSysUtils.DeleteFile(FileSysUtils.GetTempDirectory() + FileSysUtils.GetDirectorySeparator() + lFilename);
            }
        }

        //*******************************************************************
        public virtual Boolean ParseNumFeatures(ref UInt32 aNumPoints, ref UInt32 aNumLines, ref UInt32 aNumAreas)
        {
            // Counts records by walking their size words without unpacking them, so deleted
            // records and island records are counted too. Returns false if reading throws, in
            // which case the ref values may hold counts from the parts that finished.
            Boolean lSuccess = false;
            MemoryMappedFile lFile = new MemoryMappedFile();

            // The mapping starts at mDataOffset like Load, so the same relative header offsets
            // apply.
            if(lFile.OpenReadOnlyFile(GetFilename(), (Int64)mDataOffset))
            {
                try
                {
                    // Unpack header
                    PackedHeader lHeader = new PackedHeader();
                    ReadHeader(lFile, ref lHeader);

                    // Each count walks its own table independently; ParseNumPoints, ParseNumLines
                    // and ParseNumAreas throw on a zero record size, which ends up in the catch.
                    aNumPoints = ParseNumPoints(lFile, lHeader);
                    aNumLines = ParseNumLines(lFile, lHeader);
                    aNumAreas = ParseNumAreas(lFile, lHeader);
                    lSuccess = true;
                }
                catch(Exception e)
                {
                    exc.ReportException(e);
                }

                lFile.Close();
            }

            return lSuccess;
        }
        #endregion Load and unload

        #region Export

        /// <summary>
        /// Writes all features of aOverlays into one file clipped to aExportBounds and returns
        /// whether it succeeded. Description, projection and altitude mode come from the first
        /// overlay, aDescOverride replaces the description when non-empty, and aSimpThresh is not
        /// read here. Failure to open the file, any exception including a cancel, and an export
        /// with no records of any kind all give false.
        /// </summary>
        public static Boolean Export(VectorOverlayList aOverlays, String aFilename, Rectangle2Dd aExportBounds, Double aSimpThresh, ExportFlags aExportFlags, String aDescOverride)
		{
			exc.LogMessage(Configuration.LogLevel.Debug, "ENTER");
			// lSuccess stays true through the body unless an exception reaches the catch or the
			// empty-file check at the end clears it.
			Boolean lSuccess = true;
			BufferedFile lFile = new BufferedFile();
			IProgressReporter lProgressReporter = Map.Instance.CreateProgressReporter();
			try
			{
				// The flag is false here, so vertex lists are taken with lPointFlags and the
				// writers receive true as their global-coordinate argument.
				Boolean lUseElevInLineVertices = false;
				Boolean lIsCompatExportFlagSet = (aExportFlags & ExportFlags.eModifiedOnly) != 0;		// The exe used flags 1 for modified only, so use that to keep the behavior of replacing all changed features only
				// In single precision each coordinate is stored as a 4-byte float instead of an
				// 8-byte double, halving vertex bytes; the header bit tells readers which width to
				// expect.
				Boolean lUseSinglePrecisionCoords = (aExportFlags & ExportFlags.eSinglePrecision) != 0;
				// Hidden here means IsDeleted; such features stay in the output, carrying the
				// deleted flag, unless eDiscardHidden is set.
				Boolean lKeepHiddenFeatures = (aExportFlags & ExportFlags.eDiscardHidden) == 0;
				// When attributes are discarded, no attribute strings enter the label table and
				// GetFeatureRecordSize never reserves an attribute block.
				Boolean lDiscardAttributes = (aExportFlags & ExportFlags.eDiscardAttributes) != 0;
				// The first overlay is indexed below, so an empty list fails here rather than deep
				// in the method.
				exc.Assert(aOverlays.Count > 0);
				// Stored in a static field because the static size helpers read it to test
				// eKeepAllStyles; each Export call overwrites it.
				mExportFlags = aExportFlags;

				// We should base some initialized fields - i.e. description, projection, etc. - on the first overlay
				VectorOverlay lFirstOverlay = aOverlays[0];

				// Initialize header
				// First check to see if we're just exporting feature templates
				Boolean lIsJustFeatureTemplates = true;
				// A templates-only export may legitimately have no records, and this result
				// exempts it from the empty-file check at the end.
				foreach(VectorOverlay lCurOverlay in aOverlays)
				{
					if(!lCurOverlay.IsFeatureTemplateOverlay())
					{
						lIsJustFeatureTemplates = false;
						break;
					}
				}

				exc.LogMessage(Configuration.LogLevel.Debug, "Create header");
				PackedHeader lHeader = new PackedHeader();
				// Also stored statically because every size and write helper tests its
				// index-present flag, so it must be set before the first size computation.
				mExportHeader = lHeader;
				// The header is always written at its full 409 bytes, so readers get every
				// optional field.
				lHeader.mSize = (UInt16)PackedHeader.SizeOf();
				lHeader.mFormatVersion = eFormatVersion;

				UInt32 lHeaderFlags = 0;
				// HdrFlgs values are bit positions, so each is shifted into a mask; single
				// precision is position 3, giving 0x8. In modified-only mode the index-present bit
				// makes every record carry a feature index.
				if(lIsCompatExportFlagSet)
					lHeaderFlags |= 1u << (Int32)HdrFlgs.HDR_FLAGS_INDEX_PRESENT;
				if(lUseSinglePrecisionCoords)
					lHeaderFlags |= 1u << (Int32)HdrFlgs.HDR_FLAGS_SINGLE_PRECISION;
				// Position 4 gives 0x10; it is set on every export, and the area write loop always
				// emits islands as records of their own.
				lHeaderFlags |= 1u << (Int32)HdrFlgs.HDR_FLAGS_NEW_ISLANDS_FIXED;               // Islands are always saved

				lHeader.mFlags = (HdrFlgs)lHeaderFlags;
				// Readers fall back to this code page when mCodePage is zero; a zero value is
				// treated as absent on load.
				lHeader.mSystemCodePage = Encoding.Default.CodePage;
				lHeader.mCodePage = lFirstOverlay.GetCodePage();
				// Overlays with no code page (-1) are ignored. The first real code page is
				// adopted, and a second different one switches the header to UTF-8 and stops.
				// Example: -1, then 1252, then 1251 gives 1252 and then 65001.
				foreach(VectorOverlay lCurOverlay in aOverlays) 
					{Int32 lOverlayCodePage = lCurOverlay.GetCodePage();
					if(lOverlayCodePage != -1 && lOverlayCodePage != lHeader.mCodePage)
					{
						if(lHeader.mCodePage == -1) lHeader.mCodePage = lOverlayCodePage;
						else {lHeader.mCodePage = Encoding.UTF8.CodePage; break;}
					}}

				// Description
				String lDescription = lFirstOverlay.GetDescription();
				// An empty override leaves the first overlay's description in place.
				if(!String.IsNullOrEmpty(aDescOverride)) lDescription = aDescOverride;
				// The description follows the header directly, and its size is one byte more than
				// its character count. Example: "Roads" takes 6 bytes at offset 409, so the
				// projection starts at 415.
				lHeader.mDescOffset = lHeader.mSize;
				lHeader.mDescSize = (UInt32)(lDescription.Length + 1);
				lProgressReporter.SetTitle(String.Format(Localization.GetString("core_fmt_exporting_layer"), lDescription));

				// Store altitude mode in header flags
				lHeaderFlags |= (UInt32)lFirstOverlay.GetAltitudeMode() << (Int32)HdrFlgs.HDR_FLAGS_ALTITUDE_MODE;
				// Altitude mode fills the three bits from position 5, which ReadHeader recovers
				// with a shift and mask 7; mFlags is reassigned so it includes those bits.
				lHeader.mFlags = (HdrFlgs)lHeaderFlags;
				
				// Projection
				Projection lNativeProj = aOverlays[0].GetNativeProjection();
				StringList lProjStrings = new StringList();
				// The projection follows the description even when it is empty, so later offsets
				// stay a plain running sum.
				lHeader.mProjOffset = lHeader.mDescOffset + lHeader.mDescSize;
				// Modified-only exports carry no projection; mProjSize stays 0, so ReadHeader
				// skips it and the loader keeps its own projection.
				if(!lIsCompatExportFlagSet)
				{
					String lErrMsg = "";
					// The projection is saved as PRJ text with elevation units of meters, one
					// string per entry in the list.
					lProjStrings = PRJFile.SaveProjectionToPRJStringList(lNativeProj, ref lErrMsg, ElevUnits.Meters);
					for(Int32 x = 0; x < lProjStrings.Count; x++)
					{
						lProjStrings[x] += "\n";        // PRJFile parser doesn't leave a trailing '\n', but some programs expect one
						// Sizes count characters after the newline is added; for example
						// "GEOGCS[...]" plus "\n" adds its length plus one.
						lHeader.mProjSize += (UInt32)lProjStrings[x].Length;
					}
					// The terminator byte is reserved only when some projection text exists, so an
					// empty projection keeps a zero size.
					if(lHeader.mProjSize != 0)
						lHeader.mProjSize += 1;            // Compute terminating '\0'
				}
				
				exc.LogMessage(Configuration.LogLevel.Debug, "Create feature list");
				// Clip features
				AreaList lAreaList = new AreaList();
				LineList lLineList = new LineList();
				PointList lPointList = new PointList();
				// Features from all overlays are pooled, so one set of tables and one label table
				// serve them all.
				foreach(VectorOverlay lOverlay in aOverlays)
				{
					lAreaList.AddRange(lOverlay.GetAreas(true));
					lLineList.AddRange(lOverlay.GetLines(true));
					lPointList.AddRange(lOverlay.GetPoints(true));
				}

				// The clipped lists are pre-sized to the unclipped counts, the most they can hold.
				AreaList lClippedAreaList = new AreaList(lAreaList.Count);
				LineList lClippedLineList = new LineList(lLineList.Count);
				PointList lClippedPointList = new PointList(lPointList.Count);

				// Remove area features 
				if((aExportFlags & ExportFlags.eNoAreaFeatures) != 0)
					lAreaList.Clear();

				// A feature is kept when it touches aExportBounds and is not deleted, or when
				// hidden features are kept. The eNoAreaFeatures flag empties the list first, so
				// nothing passes.
				foreach(FeatureArea lCurArea in lAreaList)
				{
					if(lCurArea.IntersectsRect(aExportBounds, false))
					{
						if(lKeepHiddenFeatures || !lCurArea.IsDeleted())
						{
							lClippedAreaList.Add(lCurArea);
						}
					}
				}
				// From here on only the clipped list is used for areas; the same filter follows
				// for lines and points.
				lAreaList = lClippedAreaList;

				// Remove line features 
				if((aExportFlags & ExportFlags.eNoLineFeatures) != 0)
					lLineList.Clear();

				foreach(FeatureLine lCurLine in lLineList)
				{
					if(lCurLine.IntersectsRect(aExportBounds, false))
					{
						if(lKeepHiddenFeatures || !lCurLine.IsDeleted())
						{
							lClippedLineList.Add(lCurLine);
						}
					}
				}
				lLineList = lClippedLineList;

				// Remove point features 
				if((aExportFlags & ExportFlags.eNoPointFeatures) != 0)
					lPointList.Clear();

				foreach(FeaturePoint lCurPoint in lPointList)
				{
					if(lCurPoint.IntersectsRect(aExportBounds, false))
					{
						if(lKeepHiddenFeatures || !lCurPoint.IsDeleted())
						{
							lClippedPointList.Add(lCurPoint);
						}
					}
				}
				lPointList = lClippedPointList;
				
				// Cancellation is polled between phases and thrown as an exception so the single
				// catch reports it and returns false.
				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				// The combined list drives string collection only; the size and write passes walk
				// the per-kind lists.
				FeatureList lFeatures = new FeatureList();
				lFeatures.AddRange(lAreaList);
				lFeatures.AddRange(lLineList);
				lFeatures.AddRange(lPointList);

				exc.LogMessage(Configuration.LogLevel.Debug, "Create list of clipped lines");
				// Order 1) Fill out polygon arrays for each area, and build raw point lists for each line
				LinePointsList lClippedLines = new LinePointsList();
				// Each line's vertex list is captured once and reused by both the size pass and
				// the write pass, so they agree on point counts.
				foreach(FeatureLine lCurLine in lLineList)
				{
					LinePoints lCurLinepoints;
					lCurLinepoints.mLine = lCurLine;
					lCurLinepoints.mPoints = lCurLine.GetVertexList(0);
					lClippedLines.Add(lCurLinepoints);
				}

				// Build vertex lists of areas and their islands
				exc.LogMessage(Configuration.LogLevel.Debug, "Create list of clipped areas");
				// Index 0 of each entry is the outer ring and each later index one island; that
				// index becomes the polygon number in records, where any value above 0 marks an
				// island.
				AreaPointsList lClippedAreas = new AreaPointsList();
				foreach(FeatureArea lCurArea in lAreaList)
				{
					AreaPoints lCurAreaPoints = new AreaPoints();
					lCurAreaPoints.mArea = lCurArea;
					lCurAreaPoints.mPoints.Add(lCurArea.GetVertexList(0));
					foreach(FeatureArea lCurIsland in lCurArea.GetIslands())
					{
						lCurAreaPoints.mPoints.Add(lCurIsland.GetVertexList(0));
					}
					lClippedAreas.Add(lCurAreaPoints);
				}

				// Collect unique strings
				exc.LogMessage(Configuration.LogLevel.Debug, "Create label table");
				// Every string later written through WriteLabel or looked up in mLabelTable must
				// be added to lStrings in this phase or the passes below, because those lookups
				// use the dictionary indexer and a missing key throws. The conditions here cover
				// each case in which the record helpers write the string.
				StringSet lStrings = new StringSet();
				StringSet lImageFilenames = new StringSet();
				StringSet lAudioFilenames = new StringSet();
				// lImageFilenames and lAudioFilenames gather full temp-directory paths; the sets
				// drop duplicates, so a file used by many features is embedded once.
				foreach(Feature lFeature in lFeatures)
				{
					String lLabel = lFeature.GetLabel();
					// In modified-only mode only changed or new labels are stored; a null label is
					// stored as the empty string so it still has an id.
					if(!lIsCompatExportFlagSet || lFeature.IsLabelModified() || lFeature.IsNew())
					{
						// Handle null string
						if(String.IsNullOrEmpty(lLabel)) lStrings.Add("");
						else lStrings.Add(lLabel);
					}

					// Attribute names and values share the label table with labels, so each
					// attribute costs two label ids in its record.
					if((aExportFlags & ExportFlags.eDiscardAttributes) == 0)
					{
						if(!lIsCompatExportFlagSet || lFeature.IsAttrValListModified() || lFeature.IsNew())
						{
							foreach(AttrValue lCurAttrValue in lFeature.GetAttributeValuePairs())
							{
								lStrings.Add(lCurAttrValue.Name);
								lStrings.Add(lCurAttrValue.Value);
							}
						}
					}

					// Only add the unique font if its not already there.
					if(!lIsCompatExportFlagSet || lFeature.IsFontModified() || lFeature.IsNew())
					{
						// Fonts are stored as their packed string form, which readers turn back
						// into a font with InitFromString.
						lStrings.Add(lFeature.GetLabelFont().PackedValue());
					}

					// Only non-default descriptions get an entry, matching GetFeatureRecordSize,
					// which reserves a description id only in that case.
					if(!lFeature.IsDefaultDescription())
					{
						// Handle null string
						if(String.IsNullOrEmpty(lFeature.GetDescription())) lStrings.Add("");
						else lStrings.Add(lFeature.GetDescription());
					}

					// Image filenames
					if((aExportFlags & ExportFlags.eEmbedImages) != 0)
					{
						foreach(AttrValue lAttrVal in lFeature.GetAttributeValuePairs())
						{
							// Only the file-name part of the attribute value is kept and looked
							// for in the temp directory, where Load extracted embedded images.
							if(Feature.IsLocalImageFilename(lAttrVal.Value))
							{
								String lFilename = FileSysUtils.GetTempDirectory() + FileSysUtils.GetDirectorySeparator() + FileSysUtils.GetFileNameEx(lAttrVal.Value, true);
								lImageFilenames.Add(lFilename);
							}
						}
					}

					// Audio filenames
					if((aExportFlags & ExportFlags.eEmbedAudio) != 0)
					{
						// Audio attributes are handled like images: the bare name is resolved
						// under the temp directory.
						foreach(AttrValue lAttrVal in lFeature.GetAttributeValuePairs())
						{
							if(Feature.IsLocalAudioFilename(lAttrVal.Value))
							{
								String lFilename = FileSysUtils.GetTempDirectory() + FileSysUtils.GetDirectorySeparator() + FileSysUtils.GetFileNameEx(lAttrVal.Value, true);
								lAudioFilenames.Add(lFilename);
							}
						}
					}
				}
				// The output file is opened right after this check, before the point pass below,
				// because GetSymbolName writes custom symbol images into the open file.
				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				// Open output file for writing
				if(!lFile.Open(aFilename))
					throw new Exception("Failed to open file");

				// Create style tables
				AreaStyleSet lAreaStyles = new AreaStyleSet();
				// The sets give each distinct type and style one table entry; their iteration
				// order later fixes each entry's index.
				AreaTypeSet lAreaTypes = new AreaTypeSet();
				LineStyleSet lLineStyles = new LineStyleSet();
				LineTypeSet lLineTypes = new LineTypeSet();
				PointTypeSet lPointTypes = new PointTypeSet();
				// Tracks point-symbol images already written, so each image is embedded once and
				// every later lookup returns the same offset and size.
				ImageOffsetSizeMap lImageOffsetSizeMap = new ImageOffsetSizeMap();

				exc.LogMessage(Configuration.LogLevel.Debug, "Add area strings");
				// For each area that will be written, its type adds the type description, default
				// style and default font when the type field is written, and its own style when
				// the style field may be written.
				foreach(AreaPoints lCurArea in lClippedAreas)
				{
					FeatureArea lFeature = lCurArea.mArea;
					// The outer test selects the same areas the size and write passes use, so
					// nothing written later lacks a table entry.
					if(!lIsCompatExportFlagSet || lFeature.IsModified(true) || lFeature.IsNew())
					{
						if(!lIsCompatExportFlagSet || lFeature.IsClassificationModified() || lFeature.IsNew())
						{
							lAreaTypes.Add(lFeature.GetClassification());
							lStrings.Add(FeatureArea.GetAreaTypeInfo(lFeature.GetClassification()).mDesc);
							lAreaStyles.Add(FeatureArea.GetAreaTypeInfo(lFeature.GetClassification()).mStyle);
							lStrings.Add(FeatureArea.GetLabelFont(lFeature.GetClassification()).PackedValue());
						}

						// eKeepAllStyles forces the style field into every written record, so the
						// feature's style must be in the table even when unchanged.
						if(!lIsCompatExportFlagSet || lFeature.IsStyleModified() || lFeature.IsNew() || (aExportFlags & ExportFlags.eKeepAllStyles) != 0)
						{
							lAreaStyles.Add(lFeature.GetAreaStyle());
						}
					}
				}
				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				exc.LogMessage(Configuration.LogLevel.Debug, "Add line strings");
				// Lines follow the same pattern as areas, with pens in place of area styles.
				foreach(LinePoints lCurLine in lClippedLines)
				{
					FeatureLine lFeature = lCurLine.mLine;
					if(!lIsCompatExportFlagSet || lFeature.IsModified(true) || lFeature.IsNew())
					{
						if(!lIsCompatExportFlagSet || lFeature.IsClassificationModified() || lFeature.IsNew())
						{
							lLineTypes.Add(lFeature.GetClassification());
							lStrings.Add(FeatureLine.GetLineTypeInfo(lFeature.GetClassification()).mDesc);
							lLineStyles.Add(FeatureLine.GetLineTypeInfo(lFeature.GetClassification()).mStyle);
							lStrings.Add(FeatureLine.GetLabelFont(lFeature.GetClassification()).PackedValue());
						}

						if(!lIsCompatExportFlagSet || lFeature.IsStyleModified() || lFeature.IsNew() || (aExportFlags & ExportFlags.eKeepAllStyles) != 0)
						{
							lLineStyles.Add(lFeature.GetPenStyle());
						}
					}
				}
				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				exc.LogMessage(Configuration.LogLevel.Debug, "Add point strings");
				// Points add their symbol names here; GetSymbolName writes a custom symbol's image
				// into the file and records it in lImageOffsetSizeMap.
				foreach(FeaturePoint lFeature in lClippedPointList)
				{
					if(!lIsCompatExportFlagSet || lFeature.IsModified(true) || lFeature.IsNew())
					{
						if(!lIsCompatExportFlagSet || lFeature.IsClassificationModified() || lFeature.IsNew())
						{
							lPointTypes.Add(lFeature.GetClassification());
							lStrings.Add(FeaturePoint.GetPointStyle(lFeature.GetClassification()).mDesc);
							// The class default symbol is embedded too, because the point type
							// table refers to it by label id.
							lStrings.Add(GetSymbolName(FeaturePoint.GetDefaultSymbol(lFeature.GetClassification()), lFile, lHeader, lImageOffsetSizeMap));
							lStrings.Add(FeaturePoint.GetLabelFont(lFeature.GetClassification()).PackedValue());
						}

						// Point records always store the symbol name, so it is added for every written point.
						lStrings.Add(GetSymbolName(lFeature.GetSymbol(), lFile, lHeader, lImageOffsetSizeMap));
					}
				}
				// All point-symbol images are in the file at this point, so mEmbeddedSymbolSize is
				// final before the label table offset is computed.
				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				exc.LogMessage(Configuration.LogLevel.Debug, "Add area style names");
				// Custom area fills carry a name and an image file, both stored as label ids in
				// the area style record.
				foreach(FeatureArea.AreaStyle lCurStyle in lAreaStyles)
				{
					// Fill styles numbered 256 and up are looked up as custom styles; smaller
					// values are stored only as packed style bits.
					if(((UInt16)lCurStyle.Item1.Style()) >= 256)
					{
						UIFactory.Brush.CustomStyleInfo lStyleInfo = UIFactory.Brush.GetCustomStyleInfo(lCurStyle.Item1.Style());
						lStrings.Add(lStyleInfo.mName);
						lStrings.Add(lStyleInfo.mFilename);
					}
				}

				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				// Create label table and reverse mappings
				exc.LogMessage(Configuration.LogLevel.Debug, "Build reverse mapping of strings");
				// Label table ids are byte offsets into the table, not ordinal positions. Each
				// string takes its encoded byte length plus one for the terminating NUL. For example, "" takes
				// offset 0 (1 byte) and "Road" then takes offset 1 (5 bytes), making the table
				// size 6.
				ExportTables lTables = new ExportTables(0);
				// The label table follows the projection and the point-symbol images GetSymbolName
				// wrote after it, whose total is mEmbeddedSymbolSize.
				lHeader.mLabelTableOffset = lHeader.mProjOffset + lHeader.mProjSize + lHeader.mEmbeddedSymbolSize;
				// Offsets count encoded bytes, not characters, so a string with multi-byte
				// characters in the header code page takes more room than its Length.
				foreach(String lStr in lStrings)
				{
					lTables.mLabelTable[lStr] = lHeader.mLabelTableSize;
					lHeader.mLabelTableSize += GetEncodedByteCount(lStr, lHeader.mCodePage) + 1;
				}
				// Copied into lTables because the record helpers derive the id width from it; it
				// is final before any record size is computed. Example: a 300-byte table gives
				// 2-byte ids.
				lTables.mLabelTableSize = lHeader.mLabelTableSize;

				// Create line and area style tables
				exc.LogMessage(Configuration.LogLevel.Debug, "Set header info for area and line styles");
				// Each section starts where the previous one ends: label table, line styles, area
				// styles, area types, line types, point types, then the area, line and point
				// record tables.
				lHeader.mLineStyleTableOffset = lHeader.mLabelTableOffset + lHeader.mLabelTableSize;
				lHeader.mLineStyleTableRecSize = PackedLineStyle.SizeOf();
				// A table's size is its record size times the number of distinct entries; three
				// pens of 20 bytes give 60.
				lHeader.mLineStyleTableSize = lHeader.mLineStyleTableRecSize * (UInt32)lLineStyles.Count;

				lHeader.mAreaStyleTableOffset = lHeader.mLineStyleTableOffset + lHeader.mLineStyleTableSize;
				lHeader.mAreaStyleTableRecSize = PackedAreaStyle.SizeOf();
				lHeader.mAreaStyleTableSize = lHeader.mAreaStyleTableRecSize * (UInt32)lAreaStyles.Count;

				// Create feature type tables
				exc.LogMessage(Configuration.LogLevel.Debug, "Set header info for feature type tables");
				// Type records are 12 bytes each; one record per distinct class in the set.
				lHeader.mAreaTypeTableOffset = lHeader.mAreaStyleTableOffset + lHeader.mAreaStyleTableSize;
				lHeader.mAreaTypeTableRecSize = PackedAreaType.SizeOf();
				lHeader.mAreaTypeTableSize = lHeader.mAreaTypeTableRecSize * (UInt32)lAreaTypes.Count;

				lHeader.mLineTypeTableOffset = lHeader.mAreaTypeTableOffset + lHeader.mAreaTypeTableSize;
				lHeader.mLineTypeTableRecSize = PackedLineType.SizeOf();
				lHeader.mLineTypeTableSize = lHeader.mLineTypeTableRecSize * (UInt32)lLineTypes.Count;

				lHeader.mPointTypeTableOffset = lHeader.mLineTypeTableOffset + lHeader.mLineTypeTableSize;
				lHeader.mPointTypeTableRecSize = PackedPointType.SizeOf();
				lHeader.mPointTypeTableSize = lHeader.mPointTypeTableRecSize * (UInt32)lPointTypes.Count;

				// Get point values 
				Feature.PointListFlags lPointFlags = Feature.PointListFlags.eNoTriangles | Feature.PointListFlags.eNoIslands;

				// Calculate size of area and line tables
				exc.LogMessage(Configuration.LogLevel.Debug, "Calculate size of area table");
				// This pass must compute exactly the bytes the write pass emits. The line and
				// point table offsets derived here are compared with the real write offset later,
				// and a mismatch aborts the export.
				lHeader.mAreaTableOffset = lHeader.mPointTypeTableOffset + lHeader.mPointTypeTableSize;
				foreach(AreaPoints lCurArea in lClippedAreas)
				{
					AreaVertices lCurAreaPoints = lCurArea.mPoints;
					FeatureArea lFeature = lCurArea.mArea;
					// Same selection as the write loop: every area outside modified-only mode,
					// otherwise only changed or new ones.
					if(!lIsCompatExportFlagSet || lFeature.IsModified(true) || lFeature.IsNew())
					{
						// Deleted areas are dropped here only when hidden features are discarded,
						// which the clipping step already did.
						if(!lKeepHiddenFeatures && lFeature.IsDeleted()) continue;

						// First area record
						VertexList lVertices;
                        // The outer ring comes from the list built earlier; a fresh vertex list is
                        // taken only when that list is empty.
                        if(lCurAreaPoints.Count > 0)
                        {
                            lVertices = lCurAreaPoints[0];
                        }
                        else
                        {
                            lVertices = lFeature.GetVertexList((UInt32)(lUseElevInLineVertices ? Feature.PointListFlags.eNoIslands : lPointFlags));
                        }
						
                        // EX_FLAGS_ELEV_LIST_PRESENT is 0, so the flags start empty; the size
                        // helpers OR in bits for the extended fields they count.
                        ExFlags lExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
						// Only the size is kept from this call; the write pass recomputes the same
						// flags from the same inputs.
						SzFlgs lSize = GetAreaRecordSize(lFeature, lVertices, lIsCompatExportFlagSet,
                            lHeader.mLabelTableSize, lUseSinglePrecisionCoords, ref lExFlags, false, lDiscardAttributes);
						// The outer record is counted under the conditions that also make the
						// write loop emit it.
						if(lCurAreaPoints.Count > 0 || !lIsCompatExportFlagSet || lFeature.IsModified(false) || lFeature.IsNew())
							lHeader.mAreaTableSize += BitUtils.GetBits((UInt32)lSize, 0, 23);	//add size and flags

						// Additional polygon records to list points and islands
						if(lCurAreaPoints.Count > 0)
						{
							// Each island record is sized with aForceIsland true, so it carries
							// the island flag and, when indices are present, the 2-byte parent
							// index.
							for(Int32 i = 1; i < lCurAreaPoints.Count; i++)
							{
								lExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
								lSize = GetAreaRecordSize(lFeature, lCurAreaPoints[i], lIsCompatExportFlagSet,
                                    lHeader.mLabelTableSize, lUseSinglePrecisionCoords, ref lExFlags, true, lDiscardAttributes);
								lHeader.mAreaTableSize += BitUtils.GetBits((UInt32)lSize, 0, 23);	//add size and flags
							}
						}
						else
						{
							// Without a stored list the live islands are walked, with the same
							// modified, new and deleted tests the write loop applies to them.
							foreach(FeatureArea lIsland in lFeature.GetIslands())
							{
								if(!lIsCompatExportFlagSet || lIsland.IsModified(true) || lIsland.IsNew() || lFeature.IsNew())  // save full area if new (and thus share same island key)
								{
									if(!lKeepHiddenFeatures && lIsland.IsDeleted()) continue;
									VertexList lIslandVertices = lIsland.GetVertexList((UInt32)(lUseElevInLineVertices ? Feature.PointListFlags.eNoIslands : lPointFlags));
									lExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
									lSize = GetAreaRecordSize(lIsland, lIslandVertices, lIsCompatExportFlagSet,
                                        lHeader.mLabelTableSize, lUseSinglePrecisionCoords, ref lExFlags, true, lDiscardAttributes);
									lHeader.mAreaTableSize += BitUtils.GetBits((UInt32)lSize, 0, 23);	//add size and flags
								}
							}
						}
					}
				}

				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				exc.LogMessage(Configuration.LogLevel.Debug, "Calculate size of line table");
				// Lines start right after the finished area table, so any change in area sizing
				// moves everything after it.
				lHeader.mLineTableOffset = lHeader.mAreaTableOffset + lHeader.mAreaTableSize;
				foreach(LinePoints lLinePoints in lClippedLines)
				{
					FeatureLine lFeature = lLinePoints.mLine;
					if(!lIsCompatExportFlagSet || lFeature.IsModified(true) || lFeature.IsNew())
					{
						ExFlags lExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
						// The vertex list captured at clipping time is passed so the size counts
						// the same points WriteLineRecord will write.
						SzFlgs lSize = GetLineRecordSize(lFeature, lIsCompatExportFlagSet, lHeader.mLabelTableSize,
                            lLinePoints.mPoints, lUseSinglePrecisionCoords, ref lExFlags, lDiscardAttributes);
						lHeader.mLineTableSize += BitUtils.GetBits((UInt32)lSize, 0, 23);	//add size and flags
					}
				}

				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				exc.LogMessage(Configuration.LogLevel.Debug, "Calculate size of point table");
				// Point records follow the lines; each always stores its symbol name, which
				// GetPointRecordSize counts.
				lHeader.mPointTableOffset = lHeader.mLineTableOffset + lHeader.mLineTableSize;
				foreach(FeaturePoint lPoint in lClippedPointList)
				{
					if(!lIsCompatExportFlagSet || lPoint.IsModified(true) || lPoint.IsNew())
					{
						ExFlags lExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
						SzFlgs lSize = GetPointRecordSize(lPoint,
                            lIsCompatExportFlagSet, lHeader.mLabelTableSize, lUseSinglePrecisionCoords, ref lExFlags, lDiscardAttributes);
						lHeader.mPointTableSize += BitUtils.GetBits((UInt32)lSize, 0, 23);	//add size and flags
					}
				}
				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				// Nothing is written at mRasterOffset except area fill images, which
				// WriteImageToFile places from mRasterOffset plus mRasterSize64.
				lHeader.mRasterOffset = lHeader.mPointTableOffset + lHeader.mPointTableSize;

				#region Write Out Data

				// Write header
				exc.LogMessage(Configuration.LogLevel.Debug, "Write header");
				// The header is written now with provisional values and rewritten at the end,
				// after the embedded image and audio tables set their fields.
				Int64 lOffset = 0;
				lFile.Seek(lOffset);
				lHeader.Write(lFile);

				// Write description
				exc.LogMessage(Configuration.LogLevel.Debug, "Write description");
				// Each section is written at its planned offset with an explicit seek, so write
				// order does not have to match file order.
				lOffset = lHeader.mDescOffset;
				lFile.Seek(lOffset);
				lFile.Write(lDescription, true);

				// Write lProjection
				exc.LogMessage(Configuration.LogLevel.Debug, "Write projection strings");
				lOffset = lHeader.mProjOffset;
				// Projection strings are written back to back at a running offset.
				for(Int32 x = 0; x < lProjStrings.Count; x++)
				{
					lFile.Seek(lOffset);
					lFile.Write(lProjStrings[x], false);
					lOffset += lProjStrings[x].Length;
				}

				// Write Label table
				exc.LogMessage(Configuration.LogLevel.Debug, "Write label table");
				// Each string is written at the table offset plus its id, so dictionary order does
				// not matter; the table was sized with one terminator byte per string.
				foreach(KeyValuePair<String, UInt32> lStrOffsetMap in lTables.mLabelTable)
				{
					lOffset = lHeader.mLabelTableOffset + lStrOffsetMap.Value;
					lFile.Seek(lOffset);
					lFile.WriteStringInCodePage(lStrOffsetMap.Key, lHeader.mCodePage);
				}

				// Write Pen style table
				exc.LogMessage(Configuration.LogLevel.Debug, "Write line style table");
				// Pens are written in the set's iteration order, and each pen's position is
				// recorded so record style indices match table positions.
				lOffset = lHeader.mLineStyleTableOffset;
				foreach(UIFactory.Pen lStyle in lLineStyles)
				{
					PackedLineStyle lPackedStyle = new PackedLineStyle();
					// The pen's packed style, extra flags, fixed width and background pen are
					// stored separately; ReadPenStyleTable rebuilds the pen from the same fields.
					lPackedStyle.mPackedStyle = lStyle.PackedValue();
					lPackedStyle.mPackedExtraFlags = lStyle.ExtraFlags();
					lPackedStyle.mFixedWidthMeters = lStyle.FixedWidth(false);
					lPackedStyle.mBgPenColor = lStyle.BgColor();
					lPackedStyle.mBgPenWidth = (UInt32)lStyle.BgWidth();
					lFile.Seek(lOffset);
					lPackedStyle.Write(lFile);
					lOffset += PackedLineStyle.SizeOf();

					// Record the index of this style in our penstyle table
					UInt32 lIdx = (UInt32)lTables.mPenIdxMap.Count;
					// The index must be recorded before line type records are written, since they
					// look pens up in this map.
					lTables.mPenIdxMap[lStyle] = lIdx;
				}

				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				// Write area style table
				exc.LogMessage(Configuration.LogLevel.Debug, "Write area style table");
				ImageOffsetSizeMap lAreaImageOffsetSizeMap = new ImageOffsetSizeMap();	//to remove dependence on point style table which needs label code idx map
				// Area styles follow the same pattern as pens; each index is recorded for the area
				// type table and area records.
				lOffset = lHeader.mAreaStyleTableOffset;
				foreach(FeatureArea.AreaStyle lStyle in lAreaStyles)
				{
					PackedAreaStyle lPackedStyle = new PackedAreaStyle();
					lPackedStyle.mPackedBorderStyle = lStyle.Item2.PackedValue();
					lPackedStyle.mPackedBorderFlags = lStyle.Item2.ExtraFlags();
					lPackedStyle.mPackedFillStyle = lStyle.Item1.PackedValue();
					lPackedStyle.mPackedFillFlags = lStyle.Item1.ExtraFlags();
					lPackedStyle.mBorderFixedWidthMeters = lStyle.Item2.FixedWidth(false);
					lPackedStyle.mBorderBgPenColor = lStyle.Item2.BgColor();
					lPackedStyle.mBorderBgPenWidth = (UInt32)lStyle.Item2.BgWidth();


					// Save custom image
					if(((UInt16)lStyle.Item1.Style()) >= 256)
					{
						// A custom fill stores label ids for its name and file, which were added
						// to lStrings in the area style pass, and the offset and size of its
						// image.
						UIFactory.Brush.CustomStyleInfo lStyleInfo = UIFactory.Brush.GetCustomStyleInfo(lStyle.Item1.Style());
						lPackedStyle.mCustomFillLabelId = lTables.mLabelTable[lStyleInfo.mName];
						lPackedStyle.mCustomFillFileLabelId = lTables.mLabelTable[lStyleInfo.mFilename];
						// Area fill images are written after the point table and tracked in their
						// own map, so repeated styles with the same file share one copy.
						ImageOffsetSize lInfo = WriteImageToFile(lFile, lHeader, lStyleInfo.mFilename, lAreaImageOffsetSizeMap, false);
						lPackedStyle.mCustomImageOffset = (UInt32)lInfo.Item1;
						lPackedStyle.mCustomImageSize = lInfo.Item2;
					}

					// Writing the image moved the file position, so the style record seeks back to
					// its own slot before writing.
					lFile.Seek(lOffset);
					lPackedStyle.Write(lFile);
					lOffset += PackedAreaStyle.SizeOf();

					// Record the index of this style in our areastyle table
					UInt32 lIdx = (UInt32)lTables.mAreaStyleIdxMap.Count;
					lTables.mAreaStyleIdxMap[lStyle] = lIdx;
				}
				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				// Write area type table
				exc.LogMessage(Configuration.LogLevel.Debug, "Write area type table");
				// Type records are written after both style tables so their style indices already
				// exist.
				lOffset = lHeader.mAreaTypeTableOffset;
				foreach(FeatureClass.AreaFeatureClass lType in lAreaTypes)
				{
					PackedAreaType lPackedType = new PackedAreaType();
					// A type record stores label ids for its description and default font and an
					// index into the style table; all three were collected in the area string
					// pass.
					lPackedType.mLabelId = lTables.mLabelTable[FeatureArea.GetAreaTypeInfo(lType).mDesc];
					lPackedType.mAreaStyleIdx = lTables.mAreaStyleIdxMap[FeatureArea.GetAreaTypeInfo(lType).mStyle];
					lPackedType.mFontLabelId = lTables.mLabelTable[FeatureArea.GetLabelFont(lType).PackedValue()];
					lFile.Seek(lOffset);
					lPackedType.Write(lFile);
					lOffset += PackedAreaType.SizeOf();

					// Record the index of this type in our type table
					UInt32 lIdx = (UInt32)lTables.mAreaTypeIdxMap.Count;
					lTables.mAreaTypeIdxMap[lType] = lIdx;
				}
				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				// Write line type table
				exc.LogMessage(Configuration.LogLevel.Debug, "Write line type table");
				lOffset = lHeader.mLineTypeTableOffset;
				foreach(FeatureClass.LineFeatureClass lType in lLineTypes)
				{
					PackedLineType lPackedType = new PackedLineType();
					// Line types refer to the pen table by the index recorded while writing pens.
					lPackedType.mLabelId = lTables.mLabelTable[FeatureLine.GetLineTypeInfo(lType).mDesc];
					lPackedType.mLineStyleIdx = lTables.mPenIdxMap[FeatureLine.GetLineTypeInfo(lType).mStyle];
					lPackedType.mFontLabelId = lTables.mLabelTable[FeatureLine.GetLabelFont(lType).PackedValue()];
					lFile.Seek(lOffset);
					lPackedType.Write(lFile);
					lOffset += PackedLineType.SizeOf();

					// Record the index of this type in our type table
					UInt32 lIdx = (UInt32)lTables.mLineTypeIdxMap.Count;
					lTables.mLineTypeIdxMap[lType] = lIdx;
				}
				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				// Write point type table
				exc.LogMessage(Configuration.LogLevel.Debug, "Write point type table");
				lOffset = lHeader.mPointTypeTableOffset;
				foreach(FeatureClass.PointFeatureClass lType in lPointTypes)
				{
					PackedPointType lPackedType = new PackedPointType();
					// Point types store label ids for the description, symbol name and font
					// instead of a style index.
					lPackedType.mLabelId = lTables.mLabelTable[FeaturePoint.GetPointStyle(lType).mDesc];
					PointSymbolType lSymbol = FeaturePoint.GetPointStyle(lType).mSymbol;
					// The symbol image was written during the point string pass, so GetSymbolName
					// finds it in lImageOffsetSizeMap and returns the same string used as the key.
					lPackedType.mSymbolLabelId = lTables.mLabelTable[GetSymbolName(lSymbol, lFile, lHeader, lImageOffsetSizeMap)];
					lPackedType.mFontLabelId = lTables.mLabelTable[FeaturePoint.GetLabelFont(lType).PackedValue()];
					lFile.Seek(lOffset);
					lPackedType.Write(lFile);
					lOffset += PackedPointType.SizeOf();

					// Record the index of this type in our type table
					UInt32 lIdx = (UInt32)lTables.mPointTypeIdxMap.Count;
					lTables.mPointTypeIdxMap[lType] = lIdx;
				}
				if(lProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");

				// For the record phase progress counts features, not bytes.
				Int64 lTotalProgressSteps = lClippedAreas.Count + lClippedLines.Count + lClippedPointList.Count;
				lProgressReporter.SetRange(0, lTotalProgressSteps);

				// Write area records
				exc.LogMessage(Configuration.LogLevel.Debug, "Write area records");
				// The area records begin at the offset planned in the size pass; lOffset advances
				// through every write helper by ref.
				lOffset = lHeader.mAreaTableOffset;
				for(Int32 lPolyIdx = 0; lPolyIdx < lClippedAreas.Count; lPolyIdx++)
				{
					if(lProgressReporter.IsCancelRequested())
						throw new Exception("Cancel");
					lProgressReporter.IncrementProgress(1);
					FeatureArea lArea = lClippedAreas[lPolyIdx].mArea;
					// lArea is reassigned to each island below, so the outer area is kept for the
					// new-feature test on islands.
					FeatureArea lInitialArea = lArea;
					AreaVertices lAreaPoints = lClippedAreas[lPolyIdx].mPoints;
					// Unchanged features in modified-only mode write nothing, matching the size
					// pass.
					if(!lIsCompatExportFlagSet || lArea.IsModified(true) || lArea.IsNew())
					{
						// Use the invalid index for new features
						UInt32 lFeatureIdx = lArea.IsNew() ? UInt32.MaxValue : (UInt32)lPolyIdx;

						// With a stored list, every ring is written from that list, and index i
						// becomes the polygon number, so i above 0 writes an island record.
						if(lAreaPoints.Count > 0)
						{	// Save all polygons and islands
							for(Int32 i = 0; i < lAreaPoints.Count; i++)
							{
								// Polygon number i gives parent index i - 1 for islands of
								// existing areas; the second island, i = 2, stores 1.
								WriteAreaRecord(lArea, lAreaPoints[i], lFeatureIdx, (UInt32)i, lIsCompatExportFlagSet, ref lOffset, lFile, lTables, !lUseElevInLineVertices, lUseSinglePrecisionCoords, lDiscardAttributes);
							}
						}
						else
						{	// Save full area as well as islands within it
							// Without a stored list the outer area is written as i = 0 and each
							// live island as i = 1 and up.
							FeatureArea.IslandList lIslands = lArea.GetIslands();
							for(Int32 i = 0; i <= lIslands.Count; i++)
							{
                                // Note in TelriRia, PRD handling is different to support multiple PRDs.  Bundled PRDs
                                // for features need to divide up XYs between both the parent feature, as well as the children
                                // island PRDs.  The same Feature Data Record must be exported to the PRD for the parent and
                                // child islands.
								if(i > 0) lArea = lIslands[i - 1];
								// Islands of a new area are always written, so they share the new
								// parent's invalid index.
								if(!lIsCompatExportFlagSet || lArea.IsModified(false) || lArea.IsNew() || lInitialArea.IsNew())  // save full area if new (and thus share same island key)
								{
									if(!lKeepHiddenFeatures && lArea.IsDeleted())
									{
										if(i == 0) break;    // Parent with no children to save, so area was deleted
										else continue;		// Child island was deleted, so don't save just the parent
									}

									WriteAreaRecord(lArea, lArea.GetVertexList((UInt32)(lUseElevInLineVertices ? Feature.PointListFlags.eNoIslands : lPointFlags)),
                                        lFeatureIdx, (UInt32)i, lIsCompatExportFlagSet, ref lOffset, lFile, lTables, !lUseElevInLineVertices, lUseSinglePrecisionCoords, lDiscardAttributes);
								}
							}
						}
					}
				}

				exc.LogMessage(Configuration.LogLevel.Debug, "Write line records");
				// Confirms the area write pass emitted exactly the bytes the size pass planned;
				// any divergence between a size helper and its writer shows up here.
				if(lOffset != (Int64)lHeader.mLineTableOffset)
				{
					throw new Exception(String.Format("Mismatched line table offset: {0} actual, {1} expected",
							lOffset, lHeader.mLineTableOffset));
				}
				// A line's position in lClippedLines is its feature index; WriteLineRecord swaps
				// in NEW_FEATURE_IDX for new lines.
				for(Int32 lLineIdx = 0; lLineIdx < lClippedLines.Count; lLineIdx++)
				{
					if(lProgressReporter.IsCancelRequested())
						throw new Exception("Cancel");
					lProgressReporter.IncrementProgress(1);
					FeatureLine lLine = lClippedLines[lLineIdx].mLine;
					if(!lIsCompatExportFlagSet || lLine.IsModified(true) || lLine.IsNew())
					{
						// The same captured vertex list as in the size pass is written.
						WriteLineRecord(lLine, lClippedLines[lLineIdx].mPoints, (UInt32)lLineIdx,
                            lIsCompatExportFlagSet, ref lOffset, lFile, lTables, lUseSinglePrecisionCoords, lDiscardAttributes);
					}
				}

				exc.LogMessage(Configuration.LogLevel.Debug, "Write point records");
				// Same check for the line table, against the planned start of the point table.
				if(lOffset != (Int64)lHeader.mPointTableOffset)
				{
					throw new Exception(String.Format("Mismatched point table offset: {0} actual, {1} expected",
							lOffset, lHeader.mPointTableOffset));
				}
				for(Int32 lPointIdx = 0; lPointIdx < lClippedPointList.Count; lPointIdx++)
				{
					if(lProgressReporter.IsCancelRequested())
						throw new Exception("Cancel");
					lProgressReporter.IncrementProgress(1);
					FeaturePoint lPoint = lClippedPointList[lPointIdx];
					if(!lIsCompatExportFlagSet || lPoint.IsModified(true) || lPoint.IsNew())
					{
						// Passing lImageOffsetSizeMap lets the symbol name resolve to the images
						// already written, so no new image is written during record output.
						WritePointRecord(lPoint, (UInt32)lPointIdx, lIsCompatExportFlagSet, ref lOffset, lFile, lTables, !lUseElevInLineVertices, lUseSinglePrecisionCoords, lDiscardAttributes, lHeader, lImageOffsetSizeMap);
					}
				}

				// Area fill images were embedded from the raster offset, so later tables start after them.
				foreach(ImageOffsetSize lAreaImage in lAreaImageOffsetSizeMap.Values)
					lOffset += lAreaImage.Item2;

				// Images
				exc.LogMessage(Configuration.LogLevel.Debug, "Write associated images");
				// Embedded images start right after the area fill images, at the offset lOffset
				// now holds.
				if(lSuccess && lImageFilenames.Count > 0)
				{
					WriteAssociatedImagesToFile(lFile, ref lOffset, lHeader, lImageFilenames);
				}
				// Texture and mesh tables are recorded as empty, both starting at the current
				// offset with size zero.
				lHeader.mTextureTableOffset = (UInt64)lOffset;
				lHeader.mTextureTableSize = (UInt64)lOffset - lHeader.mTextureTableOffset;
				lHeader.mMeshTableOffset = (UInt64)lOffset;
				lHeader.mMeshTableSize = (UInt64)lOffset - lHeader.mMeshTableOffset;

				// Audio
				exc.LogMessage(Configuration.LogLevel.Debug, "Write associated audio");
				// Audio starts after the images; WriteAssociatedAudioToFile sets its own header
				// fields and advances lOffset.
				if(lSuccess && lAudioFilenames.Count > 0)
				{
					WriteAssociatedAudioToFile(lFile, ref lOffset, lHeader, lAudioFilenames);
				}

				// Rewrite header if not an empty file
				exc.LogMessage(Configuration.LogLevel.Debug, "Rewrite header");
				// The offsets filled in since the first header write, including the image and
				// audio table fields, reach the file only with this second write.
				if(lSuccess)
				{
					lFile.SeekToBegin();
					lHeader.Write(lFile);
				}

				// Don't export empty file
				exc.LogMessage(Configuration.LogLevel.Debug, "Check for empty file");
				// The file has already been written and is closed below either way; only the
				// result tells the caller nothing but empty tables came out.
				if(lSuccess && !lIsJustFeatureTemplates && (lHeader.mAreaTableSize == 0) && (lHeader.mLineTableSize == 0) && (lHeader.mPointTableSize == 0)
					&& lHeader.mRasterSize64 == 0 && lHeader.mLidarTableSize == 0 && lHeader.mMeshTableSize == 0)
				{
					lSuccess = false;
				}
				exc.LogMessage(Configuration.LogLevel.Debug, "Completed");
				#endregion Write Out Data
			}
			catch(Exception e)
			{
				exc.ReportException(e);
				lSuccess = false;
			}

			// Closing happens on every path, after the catch, so a failed export still releases
			// the file and the progress reporter.
			lFile.Close();
			lProgressReporter.Close();

			exc.LogMessage(Configuration.LogLevel.Debug, "EXIT");
			return lSuccess;
		}

		#endregion
		#endregion Public method

		#region Private method

		#region Unpack TelriRiaOverlay
		/// <summary>
		/// Subtracting instead of adding avoids overflow: with mDataSize 100, offset 90 and size
		/// 20, 20 &gt; 100 - 90 throws, and an offset past the end throws before the subtraction
		/// could wrap.
		/// </summary>
		private void CheckDataRange(UInt64 aOffset, UInt64 aSize)
		{
			if(aOffset > mDataSize || aSize > mDataSize - aOffset)
				throw new Exception("Data range exceeds file size.");
		}

		/// <summary>
		/// Returns the low 23 bits of a record's first word. A zero size would leave the walk loops
		/// at the same offset forever, so it throws instead.
		/// </summary>
		private static UInt32 GetRecordSize(UInt32 aSizeFlags)
		{
			UInt32 lSize = BitUtils.GetBits(aSizeFlags, 0, 23);
			if(lSize == 0)
				throw new Exception("Invalid feature record size.");
			return lSize;
		}

		/// <summary>
		/// The header size is read first from the first two bytes and passed to Read, which reads
		/// later fields only when mSize is large enough to hold them.
		/// </summary>
		private void ReadHeader(MemoryMappedFile aFile, ref PackedHeader aHeader)
		{
			UInt16 lHdrSize = 0;
			aFile.Read(0, ref lHdrSize);
			aHeader.Read(aFile, 0, lHdrSize);

			// All sections must lie within the data
			CheckDataRange(aHeader.mDescOffset, aHeader.mDescSize);
			// Every section the loaders walk is range-checked here; the embedded image and audio
			// tables are checked by their own loaders.
			CheckDataRange(aHeader.mProjOffset, aHeader.mProjSize);
			CheckDataRange(aHeader.mLabelTableOffset, aHeader.mLabelTableSize);
			CheckDataRange(aHeader.mLineStyleTableOffset, aHeader.mLineStyleTableSize);
			CheckDataRange(aHeader.mAreaStyleTableOffset, aHeader.mAreaStyleTableSize);
			CheckDataRange(aHeader.mAreaTypeTableOffset, aHeader.mAreaTypeTableSize);
			CheckDataRange(aHeader.mLineTypeTableOffset, aHeader.mLineTypeTableSize);
			CheckDataRange(aHeader.mPointTypeTableOffset, aHeader.mPointTypeTableSize);
			CheckDataRange(aHeader.mAreaTableOffset, aHeader.mAreaTableSize);
			CheckDataRange(aHeader.mLineTableOffset, aHeader.mLineTableSize);
			CheckDataRange(aHeader.mPointTableOffset, aHeader.mPointTableSize);

			// Get description
			if(aHeader.mDescSize > 0)
			{
				// The buffer has one spare slot, and NULs are stripped after building the string
				// so a terminator does not end up in the description.
				Char[] lName = new Char[aHeader.mDescSize + 1];
				aFile.Read(aHeader.mDescOffset, ref lName, aHeader.mDescSize);
				mDesc = new String(lName);
				mDesc = mDesc.Replace("\0", "");
			}


			// Get altitude mode
			AltitudeMode lAltitudeMode = (AltitudeMode)(Byte)(((Int32)aHeader.mFlags >> (Int32)HdrFlgs.HDR_FLAGS_ALTITUDE_MODE) & 7);
			// The altitude mode is the 3-bit field at position 5 of the header flags, as Export
			// stores it.
			SetAltitudeMode(lAltitudeMode);

			// Get projection
			if(aHeader.mProjSize > 0 && GetNativeProjection() == null)
			{
				// A projection already set on the overlay wins; the stored text is parsed only
				// when none is present.
				Char[] lName = new Char[aHeader.mProjSize + 1];
				aFile.Read(aHeader.mProjOffset, ref lName, aHeader.mProjSize);
				Projection lProj = PRJFile.GetProjectionFromPRJString((new String(lName)).Replace("\0", ""));
				if(lProj != null)
				{
					SetNativeProjection(lProj);
				}
				else
				{
					// A parse failure does not throw here; Load sees the flag and aborts.
					SetFailLoadProjection(true);
				}
			}
		}

		/// <summary>
		/// Record count is table size divided by record size, and record x starts at offset plus x
		/// times record size. Example: size 60 and record size 20 give three pens at +0, +20 and
		/// +40.
		/// </summary>
		private void ReadPenStyleTable(MemoryMappedFile aFile, PackedHeader aHeader, ref PenStyleTable aPenStyleTable)
		{
			exc.Assert(aHeader.mLineStyleTableRecSize != 0);
			UInt32 lNumStyles = aHeader.mLineStyleTableSize / aHeader.mLineStyleTableRecSize;
			for(UInt32 x = 0; x < lNumStyles; x++)
			{
				PackedLineStyle lStyle = new PackedLineStyle();
				UInt32 lSize = aHeader.mLineStyleTableRecSize;
				Int64 lOffset = aHeader.mLineStyleTableOffset + x * aHeader.mLineStyleTableRecSize;
				lStyle.Read(aFile, lOffset, lSize);
				// The pen is rebuilt from its packed style and flags, then given the fixed width
				// and background values stored beside them.
				UIFactory.Pen lUnpackedStyle = new UIFactory.Pen(lStyle.mPackedStyle, lStyle.mPackedExtraFlags);
				lUnpackedStyle.FixedWidth(lStyle.mFixedWidthMeters);
				lUnpackedStyle.BgColor(lStyle.mBgPenColor);
				lUnpackedStyle.BgWidth((Int32)lStyle.mBgPenWidth);
				aPenStyleTable.Add(lUnpackedStyle);
			}
			exc.Assert(aPenStyleTable.Count == (Int64)lNumStyles);
		}

		/// <summary>
		/// Area styles are read in file order, so index n in the list is the index area records and
		/// area types store.
		/// </summary>
		private void ReadAreaStyleTable(MemoryMappedFile aFile, PackedHeader aHeader, ref AreaStyleTable aAreaStyleTable)
		{
			exc.Assert(aHeader.mAreaStyleTableRecSize != 0);
			UInt32 lNumStyles = aHeader.mAreaStyleTableSize / aHeader.mAreaStyleTableRecSize;
			for(UInt32 x = 0; x < lNumStyles; x++)
			{
				PackedAreaStyle lStyle = new PackedAreaStyle();
				UInt32 lSize = aHeader.mAreaStyleTableRecSize;
				Int64 lOffset = aHeader.mAreaStyleTableOffset + x * aHeader.mAreaStyleTableRecSize;
				lStyle.Read(aFile, lOffset, lSize);

				// Unpack individual values into styles
				UIFactory.Brush lFillStyle = new UIFactory.Brush(lStyle.mPackedFillStyle, lStyle.mPackedFillFlags);
				UIFactory.Pen lBorderStyle = new UIFactory.Pen(lStyle.mPackedBorderStyle, lStyle.mPackedBorderFlags);
				lBorderStyle.FixedWidth(lStyle.mBorderFixedWidthMeters);
				// A zero background width leaves the border pen's background untouched.
				if(lStyle.mBorderBgPenWidth > 0)
				{
					lBorderStyle.BgWidth((Int32)lStyle.mBorderBgPenWidth);
					lBorderStyle.BgColor(lStyle.mBorderBgPenColor);
				}
				FeatureArea.AreaStyle lUnpackedStyle = new FeatureArea.AreaStyle(lFillStyle, lBorderStyle);

				aAreaStyleTable.Add(lUnpackedStyle);
			}
		}

		/// <summary>
		/// Each point type is matched to a known class by its description; an unknown name is
		/// registered as a new class with the symbol and font stored in the file.
		/// </summary>
		private void ReadPointTypeTable(MemoryMappedFile aFile, PackedHeader aHeader, ref TypeTable aPointTypeTable)
		{
			exc.Assert(aHeader.mPointTypeTableRecSize != 0);
			UInt32 lNumTypes = aHeader.mPointTypeTableSize / aHeader.mPointTypeTableRecSize;
			for(UInt32 lTypeIdx = 0; lTypeIdx < lNumTypes; lTypeIdx++)
			{
				PackedPointType lPackedType = new PackedPointType();
				UInt32 lSize = aHeader.mPointTypeTableRecSize;
				Int64 lOffset = aHeader.mPointTypeTableOffset + lTypeIdx * aHeader.mPointTypeTableRecSize;
				lPackedType.Read(aFile, lOffset, lSize);

				// Retrieve label from string table
				String lLabelStr = GetStringTableValue(GetLabelIndex(aFile, aHeader, lPackedType.mLabelId));
				// Type descriptions must not be empty, since the name is the only key used to
				// match classes.
				exc.Assert(!String.IsNullOrEmpty(lLabelStr));
				FeatureClass.PointFeatureClass lPointType = FeatureClass.PointFeatureClass.PFC_INVALID;
				if(!FeaturePoint.GetTypeByName(lLabelStr, ref lPointType))
				{
					// Retrieve data from Label indices
					PointSymbolType lSymbol = PointSymbolType.Dot;
					String lSymName = GetStringTableValue(GetLabelIndex(aFile, aHeader, lPackedType.mSymbolLabelId));
					// The symbol string may carry an embedded image, which GetSymbolByName unpacks
					// to the temp directory; on failure lSymbol stays Dot.
					GetSymbolByName(aFile, lSymName, ref lSymbol, false);

					// Font can either be a UInt32, meaning we're looking it up, or 24 bytes meaning it is encoded in the file
					UIFactory.Font lFont = new UIFactory.Font();
					// A record longer than 8 bytes holds the third field, a font label id;
					// otherwise the font keeps its defaults.
					if(aHeader.mPointTypeTableRecSize > 8)
					{
						lFont.InitFromString(GetStringTableValue(GetLabelIndex(aFile, aHeader, lPackedType.mFontLabelId)));
					}
					lPointType = FeaturePoint.AddPointType(new FeaturePoint.PointTypeInfo(255, lSymbol, lLabelStr), lFont);
				}
				// The table maps a file type index to the class value, which may differ between
				// files.
				aPointTypeTable.Add((UInt16)lPointType);
			}
			exc.Assert(aPointTypeTable.Count == (Int64)lNumTypes);
		}

		/// <summary>
		/// Line types follow the point-type pattern, taking an unknown type's pen from the pen
		/// table by the stored index.
		/// </summary>
		private void ReadLineTypeTable(MemoryMappedFile aFile, PackedHeader aHeader, PenStyleTable aPenStyleTable, ref TypeTable aLineTypeTable)
		{
			exc.Assert(aHeader.mLineTypeTableRecSize != 0);
			UInt32 lNumTypes = aHeader.mLineTypeTableSize / aHeader.mLineTypeTableRecSize;
			for(UInt32 lTypeIdx = 0; lTypeIdx < lNumTypes; lTypeIdx++)
			{
				PackedLineType lPackedType = new PackedLineType();
				UInt32 lSize = aHeader.mLineTypeTableRecSize;
				Int64 lOffset = aHeader.mLineTypeTableOffset + lTypeIdx * aHeader.mLineTypeTableRecSize;
				lPackedType.Read(aFile, lOffset, lSize);

				// Retrieve label from string table
				String lLabelStr = GetStringTableValue(GetLabelIndex(aFile, aHeader, lPackedType.mLabelId));
				exc.Assert(!String.IsNullOrEmpty(lLabelStr));
				FeatureClass.LineFeatureClass lLineType = FeatureClass.LineFeatureClass.LFC_INVALID;
				if(!FeatureLine.GetTypeByName(lLabelStr, ref lLineType))
				{
					// Retrieve data from Label indices
					UIFactory.Pen lPen = aPenStyleTable[(Int32)lPackedType.mLineStyleIdx];

					// Font can either be a UInt32, meaning we're looking it up, or 24 bytes meaning it is encoded in the file
					UIFactory.Font lFont = new UIFactory.Font();
					if(aHeader.mLineTypeTableRecSize > 8)
					{
						lFont.InitFromString(GetStringTableValue(GetLabelIndex(aFile, aHeader, lPackedType.mFontLabelId)));
					}
					lLineType = FeatureLine.AddLineType(new FeatureLine.LineTypeInfo(255, lPen, lLabelStr), lFont);
				}
				aLineTypeTable.Add((UInt16)lLineType);
			}

			exc.Assert(aLineTypeTable.Count == (Int64)lNumTypes);
		}

		/// <summary>
		/// Area types follow the same pattern, taking an unknown type's style from the area style
		/// table by the stored index.
		/// </summary>
		private void ReadAreaTypeTable(MemoryMappedFile aFile, PackedHeader aHeader, AreaStyleTable aAreaStyleTable, ref TypeTable aAreaTypeTable)
		{
			exc.Assert(aHeader.mAreaTypeTableRecSize != 0);
			UInt32 lNumTypes = aHeader.mAreaTypeTableSize / aHeader.mAreaTypeTableRecSize;
			for(UInt32 lTypeIdx = 0; lTypeIdx < lNumTypes; lTypeIdx++)
			{
				PackedAreaType lPackedType = new PackedAreaType();
				UInt32 lSize = aHeader.mAreaTypeTableRecSize;
				Int64 lOffset = aHeader.mAreaTypeTableOffset + lTypeIdx * aHeader.mAreaTypeTableRecSize;
				lPackedType.Read(aFile, lOffset, lSize);

				// Retrieve label from string table
				String lLabelStr = GetStringTableValue(GetLabelIndex(aFile, aHeader, lPackedType.mLabelId));
				exc.Assert(!String.IsNullOrEmpty(lLabelStr));
				FeatureClass.AreaFeatureClass lAreaType = FeatureClass.AreaFeatureClass.AFC_INVALID;
				if(!FeatureArea.GetTypeByName(lLabelStr, ref lAreaType))
				{
					// Retrieve data from Label indices
					FeatureArea.AreaStyle lStyle = aAreaStyleTable[(Int32)lPackedType.mAreaStyleIdx];

					// Font can either be a UInt32, meaning we're looking it up, or 24 bytes meaning it is encoded in the file
					UIFactory.Font lFont = new UIFactory.Font();
					if(aHeader.mAreaTypeTableRecSize > 8)
					{
						lFont.InitFromString(GetStringTableValue(GetLabelIndex(aFile, aHeader, lPackedType.mFontLabelId)));
					}
					lAreaType = FeatureArea.AddAreaType(new FeatureArea.AreaTypeInfo(255, lStyle, lLabelStr), lFont);
				}
				aAreaTypeTable.Add((UInt16)lAreaType);
			}
			exc.Assert(aAreaTypeTable.Count == (Int64)lNumTypes);
		}

		/// <summary>
		/// Each record is a 4-byte size word followed by its body at offset plus 4; records are
		/// visited in file order until the table end.
		/// </summary>
		private void LoadPointFeatures(MemoryMappedFile aFile, PackedHeader aHeader, TypeTable aPointTypeTable, Boolean aIsSinglePrecision, IProgressReporter aProgressReporter)
		{
			Boolean lFailed = false;
			Int64 lOffset = aHeader.mPointTableOffset;
			Int64 lEndOffset = lOffset + aHeader.mPointTableSize;
			while(lOffset < lEndOffset && !lFailed)
			{
				// Read in the size/flags dword
				UInt32 lSizeFlags = 0;
				// The size word also holds the field flags, which UnpackPoint reads through
				// mFlagsSize.
				aFile.Read(lOffset, ref lSizeFlags);
				UnPackedPoint lUnPkPoint = new UnPackedPoint();
				lUnPkPoint.mFlagsSize = (SzFlgs)lSizeFlags;

				// Unpack point
				try
				{
					// On failure the loop ends; points added before the bad record stay in the
					// overlay.
					UnpackPoint(aFile, lOffset + 4, ref lUnPkPoint, aHeader, aPointTypeTable, aIsSinglePrecision);
				}
				catch(Exception e)
				{
					lFailed = true;
					exc.ReportException(e);
					break;
				}

				// Skip deleted features
				if(!BitUtils.IsBitSet(lSizeFlags, (UInt32)SzFlgs.SZ_FLAGS_DELETED))
				{
					// Load point into point feature list
					FeaturePoint lPoint;
					// Deleted records are skipped but still advance the offset below.
					lPoint = new FeaturePoint(this, lUnPkPoint.mVertex, lUnPkPoint.mType,
						lUnPkPoint.mLabelIdx, lUnPkPoint.mDescIdx, lUnPkPoint.mAttrValIdxList, lUnPkPoint.mSymbol);
					exc.Assert(lPoint != null);

					// The format mistakenly has a reserved (0) bit for point label fonts
					if(BitUtils.IsBitSet(lSizeFlags, (UInt32)SzFlgs.SZ_FLAGS_FONT_PRESENT))
					{
						lPoint.SetLabelFont(lUnPkPoint.mFont);
					}
					AddPoint(lPoint);
				}
				// Advancing by the stored size skips fields this code does not read, so records
				// with extra trailing data still load.
				lOffset += GetRecordSize(lSizeFlags);

				if(aProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");
				// Progress is the byte offset within the data, matching the range Load set.
				aProgressReporter.SetProgress(lOffset);
			}
		}

		/// <summary>
		/// Walks only size words, so every record counts, deleted or not.
		/// </summary>
		private UInt32 ParseNumPoints(MemoryMappedFile aFile, PackedHeader aHeader)
		{
			UInt32 oNumPoints = 0;
			Int64 lOffset = aHeader.mPointTableOffset;
			Int64 lEndOffset = lOffset + aHeader.mPointTableSize;
			while(lOffset < lEndOffset)
			{
				oNumPoints++;

				// Read in the size/flags dword
				UInt32 lSizeFlags = 0;
				aFile.Read(lOffset, ref lSizeFlags);
				
				lOffset += GetRecordSize(lSizeFlags);
			}
			return oNumPoints;
		}

		/// <summary>
		/// Line records follow the point pattern; a line needs at least two vertices to be added.
		/// </summary>
		private void LoadLineFeatures(MemoryMappedFile aFile, PackedHeader aHeader, PenStyleTable aPenStyleTable, TypeTable aLineTypeTable, Boolean aIsSinglePrecision, IProgressReporter aProgressReporter)
		{
			Boolean lFailed = false;
			Int64 lOffset = aHeader.mLineTableOffset;
			Int64 lEndOffset = lOffset + aHeader.mLineTableSize;
			while(lOffset < lEndOffset && !lFailed)
			{
				UInt32 lSizeFlags = 0;
				aFile.Read(lOffset, ref lSizeFlags);
				UnPackedLine lUnPkLine = new UnPackedLine();
				lUnPkLine.mFlagsSize = (SzFlgs)lSizeFlags;

				// Unpack line
				try
				{
					UnpackLine(aFile, lOffset + 4, ref lUnPkLine, aHeader, aPenStyleTable, aLineTypeTable, aIsSinglePrecision);
				}
				catch(Exception e)
				{
					lFailed = true;
					exc.ReportException(e);
					break;
				}

				// Skip deleted features
				if(lUnPkLine.mVertices.Count >= 2 && !BitUtils.IsBitSet(lSizeFlags, (UInt32)SzFlgs.SZ_FLAGS_DELETED))
				{
					// Elevation, time and look-at lists come from the record's extended fields and
					// stay empty when absent.
					FeatureLine lLine = new FeatureLine(this,
						lUnPkLine.mVertices,
						lUnPkLine.mType,
						lUnPkLine.mLabelIdx,
						lUnPkLine.mDescIdx,
						lUnPkLine.mAttrValIdxList,
						lUnPkLine.mStyle,
						lUnPkLine.mElevList,
						lUnPkLine.mTimeList,
						lUnPkLine.mLookAtList);
					exc.Assert(lLine != null);

					// The format mistakenly has a reserved (0) bit for line label fonts
					if(BitUtils.IsBitSet(lSizeFlags, (UInt32)SzFlgs.SZ_FLAGS_FONT_PRESENT))
					{
						lLine.SetLabelFont(lUnPkLine.mFont);
					}
					AddLine(lLine);
				}
				lOffset += GetRecordSize(lSizeFlags);

				if(aProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");
				aProgressReporter.SetProgress(lOffset);
			}
		}

		private UInt32 ParseNumLines(MemoryMappedFile aFile, PackedHeader aHeader)
		{
			UInt32 oNumLines = 0;
			Int64 lOffset = aHeader.mLineTableOffset;
			Int64 lEndOffset = lOffset + aHeader.mLineTableSize;
			while(lOffset < lEndOffset)
			{
				oNumLines++;
				// Read in the size/flags dword
				UInt32 lSizeFlags = 0;
				aFile.Read(lOffset, ref lSizeFlags);

				lOffset += GetRecordSize(lSizeFlags);
			}
			return oNumLines;
		}

		/// <summary>
		/// Island records are attached to the most recently added area. A deleted non-island record
		/// marks the following islands as belonging to nothing, so they are dropped until the next
		/// area is added.
		/// </summary>
		private void LoadAreaFeatures(MemoryMappedFile aFile, PackedHeader aHeader, AreaStyleTable aAreaStyleTable, TypeTable aAreaTypeTable, Boolean aIsSinglePrecision, IProgressReporter aProgressReporter)
		{
			Boolean lFailed = false;
			// Stays false until a deleted non-island record is seen, and is reset only when a new
			// area is added.
			Boolean lPrevAreaWasBadIsland = false;

			Int64 lOffset = aHeader.mAreaTableOffset;
			Int64 lEndOffset = lOffset + aHeader.mAreaTableSize;
			while(lOffset < lEndOffset && !lFailed)
			{
				UInt32 lSizeFlags = 0;
				aFile.Read(lOffset, ref lSizeFlags);
				UnPackedArea lUnPkPoly = new UnPackedArea();
				lUnPkPoly.mFlagsSize = (SzFlgs)lSizeFlags;

				// Unpack poly
				try
				{
					UnpackArea(aFile, lOffset + 4, ref lUnPkPoly, aHeader, aAreaStyleTable, aAreaTypeTable, aIsSinglePrecision);
				}
				catch(Exception e)
				{
					lFailed = true;
					exc.ReportException(e);
					break;
				}

				// Add an "island" with an InvalidIdx as its FeatureIdx
				if(BitUtils.IsBitSet(lSizeFlags, (UInt32)SzFlgs.SZ_FLAGS_IS_ISLAND))	//consider only convex island bits and island flags
				{
					// Deleted islands must be loaded so that they are within the right offsets to be loaded, but they should not actually be added to an area
					if(!BitUtils.IsBitSet(lSizeFlags, (UInt32)SzFlgs.SZ_FLAGS_DELETED) && !lPrevAreaWasBadIsland && lUnPkPoly.mVertices.Count >= 3)
					{
						// The island joins the last area in the overlay's list, so islands must
						// follow their parent directly in the table.
						AreaList lAreas = GetAreas(true);
						if(lAreas.Count > 0)
							lAreas[lAreas.Count - 1].AddIsland(lUnPkPoly.mVertices, null);
					}
				}
				else if(BitUtils.IsBitSet(lSizeFlags, (UInt32)SzFlgs.SZ_FLAGS_DELETED))
				{	// Skip 'deleted' area records - these are the triangulation
					// Islands that follow this record are loaded for their size but not attached.
					lPrevAreaWasBadIsland = true;
				}
				else if(lUnPkPoly.mVertices.Count >= 3)
				{	// Add an area
					// An area with fewer than three vertices is skipped without resetting the
					// flag, so islands after it attach to the previous area.
					lPrevAreaWasBadIsland = false;
					FeatureArea lArea = new FeatureArea(this,
						lUnPkPoly.mVertices,
						lUnPkPoly.mType,
						lUnPkPoly.mLabelIdx,
						lUnPkPoly.mDescIdx,
						lUnPkPoly.mAttrValIdxList,
						lUnPkPoly.mStyle,
						lUnPkPoly.mElevList);
					exc.Assert(lArea != null);

					// The format mistakenly has a reserved (0) bit for area label fonts
					if(BitUtils.IsBitSet(lSizeFlags, (UInt32)SzFlgs.SZ_FLAGS_FONT_PRESENT))
					{
						lArea.SetLabelFont(lUnPkPoly.mFont);
					}
					AddArea(lArea);
				}
				lOffset += GetRecordSize(lSizeFlags);

				if(aProgressReporter.IsCancelRequested())
					throw new Exception("Cancel");
				aProgressReporter.SetProgress(lOffset);
			}
		}

		/// <summary>
		/// Counts area and island records alike, since both occupy entries in the area table.
		/// </summary>
		private UInt32 ParseNumAreas(MemoryMappedFile aFile, PackedHeader aHeader)
		{
			UInt32 lNumPolygons = 0;
			Int64 lOffset = aHeader.mAreaTableOffset;
			Int64 lEndOffset = lOffset + aHeader.mAreaTableSize;
			while(lOffset < lEndOffset)
			{
				lNumPolygons++;
				// Read in the size/flags dword
				UInt32 lSizeFlags = 0;
				aFile.Read(lOffset, ref lSizeFlags);
				lOffset += GetRecordSize(lSizeFlags);
			}
			return lNumPolygons;
		}

		private void LoadRasterElevationData(MemoryMappedFile aFile, PackedHeader aHeader)
		{
		}

		private void LoadEmbeddedImages(MemoryMappedFile aFile, PackedHeader aHeader)
		{
			// The table range is checked only when it has records, and a record size of zero makes
			// that check pass trivially.
			if(aHeader.mEmbeddedImageTableNumRecs > 0)
			{
				CheckDataRange(aHeader.mEmbeddedImageTableOffset, (UInt64)aHeader.mEmbeddedImageTableNumRecs * aHeader.mEmbeddedImageRecSize);
			}
			for(UInt32 i = 0; i < aHeader.mEmbeddedImageTableNumRecs; i++)
			{
				PackedEmbeddedImage lPackedImageInfo = new PackedEmbeddedImage();
				Int64 lOffset = (Int64)aHeader.mEmbeddedImageTableOffset + i * aHeader.mEmbeddedImageRecSize;
				// Reads at most the known record length, so a larger stored record size only
				// spaces the records further apart.
				UInt32 lRead = Math.Min(PackedEmbeddedImage.SizeOf(), aHeader.mEmbeddedImageRecSize);
				lPackedImageInfo.Read(aFile, lOffset, lRead);
				// Records with no image data or no name, or whose image lies outside the data, are
				// skipped without failing the load.
				if(lPackedImageInfo.mImageSize == 0 || lPackedImageInfo.mFilenameSize == 0) continue;
				if(lPackedImageInfo.mImageOffset > mDataSize || lPackedImageInfo.mImageSize > mDataSize - lPackedImageInfo.mImageOffset) continue;

				System.Text.StringBuilder lStr = new System.Text.StringBuilder();
				lOffset = (Int64)lPackedImageInfo.mFilenameOffset;
				Char lNextChar = '\0';
				// The name is read one byte per character until a NUL or mFilenameSize characters.
				for(UInt32 j = 0; j < lPackedImageInfo.mFilenameSize; j++)
				{
					aFile.Read(lOffset, ref lNextChar);
					lOffset++;
					if(lNextChar == 0) break;
					lStr.Append(lNextChar);
				}
				// Only the bare file name is kept, so the extracted file always lands directly in
				// the temp directory.
				String lFilename = FileSysUtils.GetFileNameEx(lStr.ToString(), true);
				// A name already extracted by this overlay is not extracted again.
				if(mEmbeddedImages.Contains(lFilename)) continue;

				String lDestPath = FileSysUtils.GetTempDirectory() + FileSysUtils.GetDirectorySeparator() + lFilename;

				// Extract file
				lOffset = (Int64)(lPackedImageInfo.mImageOffset + mDataOffset);
				// Image offsets are relative to the data, so mDataOffset is added to reach the
				// absolute position ParseDataToFile reads from.
				if(FileSysUtils.ParseDataToFile(GetFilename(), lOffset, (Int64)lPackedImageInfo.mImageSize, lDestPath))
				{
					// Only successfully extracted names are recorded, so Unload deletes only files
					// that were written.
					mEmbeddedImages.Add(lFilename);
				}
			}
		}

		/// <summary>
		/// Audio records are handled exactly like image records, using the audio table fields.
		/// </summary>
		private void LoadEmbeddedAudio(MemoryMappedFile aFile, PackedHeader aHeader)
		{
			if(aHeader.mEmbeddedAudioTableNumRecs > 0)
			{
				CheckDataRange(aHeader.mEmbeddedAudioTableOffset, (UInt64)aHeader.mEmbeddedAudioTableNumRecs * aHeader.mEmbeddedAudioRecSize);
			}
			for(UInt32 i = 0; i < aHeader.mEmbeddedAudioTableNumRecs; i++)
			{
				PackedEmbeddedAudio lPackedAudioInfo = new PackedEmbeddedAudio();
				Int64 lOffset = (Int64)aHeader.mEmbeddedAudioTableOffset + i * aHeader.mEmbeddedAudioRecSize;
				UInt32 lRead = Math.Min(PackedEmbeddedAudio.SizeOf(), aHeader.mEmbeddedAudioRecSize);
				lPackedAudioInfo.Read(aFile, lOffset, lRead);
				if(lPackedAudioInfo.mAudioSize == 0 || lPackedAudioInfo.mFilenameSize == 0) continue;
				if(lPackedAudioInfo.mAudioOffset > mDataSize || lPackedAudioInfo.mAudioSize > mDataSize - lPackedAudioInfo.mAudioOffset) continue;

				System.Text.StringBuilder lStr = new System.Text.StringBuilder();
				lOffset = (Int64)lPackedAudioInfo.mFilenameOffset;
				Char lNextChar = '\0';
				for(UInt32 j = 0; j < lPackedAudioInfo.mFilenameSize; j++)
				{
					aFile.Read(lOffset, ref lNextChar);
					lOffset++;
					if(lNextChar == 0) break;
					lStr.Append(lNextChar);
				}
				String lFilename = FileSysUtils.GetFileNameEx(lStr.ToString(), true);
				if(mEmbeddedAudioFiles.Contains(lFilename)) continue;

				String lDestPath = FileSysUtils.GetTempDirectory() + FileSysUtils.GetDirectorySeparator() + lFilename;

				// Extract file
				lOffset = (Int64)(lPackedAudioInfo.mAudioOffset + mDataOffset);
				if(FileSysUtils.ParseDataToFile(GetFilename(), lOffset, (Int64)lPackedAudioInfo.mAudioSize, lDestPath))
				{
					mEmbeddedAudioFiles.Add(lFilename);
				}
			}
		}

		private void LoadLidarPointFeatures(MemoryMappedFile aFile, PackedHeader aHeader)
		{
		}

		private void LoadTextures(MemoryMappedFile aFile, PackedHeader aHeader)
		{
		}

		private void LoadMeshFeatures(MemoryMappedFile aFile, PackedHeader aHeader)
		{
		}

		/// <summary>
		/// Fields appear in a fixed order, each only if its flag is set: index, type, symbol name,
		/// label, attributes, position, font, extended flags, description, altitude mode.
		/// </summary>
		private void UnpackPoint(MemoryMappedFile aFile, Int64 aOffset, ref UnPackedPoint aPoint, PackedHeader aHeader,
            TypeTable aTypeTable, Boolean aIsSinglePrecision)
		{
			// aOffset already points past the 4-byte size word, so the record's end is aOffset
			// plus size minus 4.
			exc.Assert(aOffset + BitUtils.GetBits((UInt32)aPoint.mFlagsSize, 0, 23) - 4 <= (Int64)mDataSize);
			// The index field is present in every record when the header flag is set, not per
			// record.
			if(BitUtils.IsBitSet((UInt32)aHeader.mFlags, (UInt32)HdrFlgs.HDR_FLAGS_INDEX_PRESENT))
			{
				UInt32 lIdx = 0;
				aOffset += aFile.Read(aOffset, ref lIdx);
				aPoint.mFeatureIdx = lIdx;
			}

			if(BitUtils.IsBitSet((UInt32)aPoint.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_TYPE_PRESENT))
			{
				// Type indices are 2 bytes and go through aTypeTable, which maps them to class
				// values.
				UInt16 lShortIdx = 0;
				aOffset += aFile.Read(aOffset, ref lShortIdx);
				exc.Assert(lShortIdx < aTypeTable.Count);
				aPoint.mType = (FeatureClass.PointFeatureClass)aTypeTable[(Int32)lShortIdx];
			}

			if(BitUtils.IsBitSet((UInt32)aPoint.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_STYLE_PRESENT))
			{
				// The symbol is stored as a label id of its name string, which may carry embedded
				// image information.
				String lSymName = GetStringTableValue(GetLabelIndex(aFile, aHeader, GetLabelID(aFile, aHeader, ref aOffset)));
				if(!GetSymbolByName(aFile, lSymName, ref aPoint.mSymbol, true))
					aPoint.mSymbol = PointSymbolType.Dot;	//just default to dot on failure
			}

			if(BitUtils.IsBitSet((UInt32)aPoint.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_LABEL_PRESENT))
			{
				UInt32 lLabelID = GetLabelID(aFile, aHeader, ref aOffset);
				aPoint.mLabelIdx = (Int32)GetLabelIndex(aFile, aHeader, lLabelID);
			}

			// If attributable point, read attribs
			if(BitUtils.IsBitSet((UInt32)aPoint.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_ATTR_PRESENT))
			{
				GetAttributeValueIdxList(aFile, aHeader, ref aOffset, aPoint.mAttrValIdxList);
			}

			if(BitUtils.IsBitSet((UInt32)aPoint.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_VERTICES_PRESENT))
			{
				if(aIsSinglePrecision)
				{
					Single lTempX = 0;
					aOffset += aFile.Read(aOffset, ref lTempX);
					Single lTempY = 0;
					aOffset += aFile.Read(aOffset, ref lTempY);
					aPoint.mVertex = new Point2Dd((Double)lTempX, (Double)lTempY);
				}
				else
				{
					Double lTempX = 0;
					aOffset += aFile.Read(aOffset, ref lTempX);
					Double lTempY = 0;
					aOffset += aFile.Read(aOffset, ref lTempY);
					aPoint.mVertex = new Point2Dd(lTempX, lTempY);
				}
			}

			if(BitUtils.IsBitSet((UInt32)aPoint.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_FONT_PRESENT))
			{
				UInt32 lLabelID = GetLabelID(aFile, aHeader, ref aOffset);
				aPoint.mFont.InitFromString(GetStringTableValue(GetLabelIndex(aFile, aHeader, lLabelID)));
			}

			// Starts at 0, since EX_FLAGS_ELEV_LIST_PRESENT is 0, so no extended field is read
			// unless the flags byte is present.
			aPoint.mExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
			if(BitUtils.IsBitSet((UInt32)aPoint.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT))
			{
				Byte lSize = 0;
				aOffset += aFile.Read(aOffset, ref lSize);
				aPoint.mExFlags = (ExFlags)lSize;
			}

			if(BitUtils.IsBitSet((Byte)aPoint.mExFlags, (UInt32)ExFlags.EX_FLAGS_DESC_PRESENT))
			{
				UInt32 lDataID = GetLabelID(aFile, aHeader, ref aOffset);
				aPoint.mDescIdx = (Int32)GetLabelIndex(aFile, aHeader, lDataID);
			}

			if(BitUtils.IsBitSet((Byte)aPoint.mExFlags, (UInt32)ExFlags.EX_FLAGS_ALTITUDE_MODE_PRESENT))
			{
				Byte lInt8 = 0;
				aOffset += aFile.Read(aOffset, ref lInt8);
				aPoint.mAltitudeMode = lInt8;
			}
		}

		/// <summary>
		/// Same field order as points up to the font, with a 2-byte pen index for style and a
		/// counted vertex list, then extended fields in the order elevations, icon, description,
		/// times, look-ats, altitude mode.
		/// </summary>
		private void UnpackLine(MemoryMappedFile aFile, Int64 aOffset, ref UnPackedLine aLine, PackedHeader aHeader,
            PenStyleTable aStyleTable, TypeTable aTypeTable, Boolean aIsSinglePrecision)
		{
			// The record end is checked against the data before any field is read, as for points.
			exc.Assert(aOffset + BitUtils.GetBits((UInt32)aLine.mFlagsSize, 0, 23) - 4 <= (Int64)mDataSize);
			if(BitUtils.IsBitSet((UInt32)aHeader.mFlags, (UInt32)HdrFlgs.HDR_FLAGS_INDEX_PRESENT))
			{
				UInt32 lIdx = 0;
				aOffset += aFile.Read(aOffset, ref lIdx);
				aLine.mFeatureIdx = lIdx;
			}
			if(BitUtils.IsBitSet((UInt32)aLine.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_TYPE_PRESENT))
			{
				UInt16 lShortIdx = 0;
				aOffset += aFile.Read(aOffset, ref lShortIdx);
				exc.Assert(lShortIdx < aTypeTable.Count);
				aLine.mType = (FeatureClass.LineFeatureClass)aTypeTable[(Int32)lShortIdx];
			}
			// Style is a 2-byte index into the pen table read by ReadPenStyleTable.
			if(BitUtils.IsBitSet((UInt32)aLine.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_STYLE_PRESENT))
			{
				UInt16 lShortIdx = 0;
				aOffset += aFile.Read(aOffset, ref lShortIdx);
				exc.Assert(lShortIdx < aStyleTable.Count);
				aLine.mStyle = aStyleTable[(Int32)lShortIdx];
			}
			if(BitUtils.IsBitSet((UInt32)aLine.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_LABEL_PRESENT))
			{
				UInt32 lLabelID = GetLabelID(aFile, aHeader, ref aOffset);
				aLine.mLabelIdx = (Int32)GetLabelIndex(aFile, aHeader, lLabelID);
			}

			// If attributable line, read attribs
			if(BitUtils.IsBitSet((UInt32)aLine.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_ATTR_PRESENT))
			{
				GetAttributeValueIdxList(aFile, aHeader, ref aOffset, aLine.mAttrValIdxList);
			}

			if(BitUtils.IsBitSet((UInt32)aLine.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_VERTICES_PRESENT))
			{
				GetVertexList(aFile, ref aOffset, ref aLine.mVertices, aIsSinglePrecision);
			}

			if(BitUtils.IsBitSet((UInt32)aLine.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_FONT_PRESENT))
			{
				UInt32 lLabelID = GetLabelID(aFile, aHeader, ref aOffset);
				aLine.mFont.InitFromString(GetStringTableValue(GetLabelIndex(aFile, aHeader, lLabelID)));
			}

			// Unpack extended line data
			aLine.mExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
			if(BitUtils.IsBitSet((UInt32)aLine.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT))
			{
				Byte lSize = 0;
				aOffset += aFile.Read(aOffset, ref lSize);
				aLine.mExFlags = (ExFlags)lSize;
			}

			// An elevation list holds one 4-byte float per vertex and is range-checked before
			// reading.
			if(BitUtils.IsBitSet((Byte)aLine.mExFlags, (UInt32)ExFlags.EX_FLAGS_ELEV_LIST_PRESENT))
			{
				UInt32 lElevCount = 0;
				aOffset += aFile.Read(aOffset, ref lElevCount);
				// A count differing from the vertex count fails the assertion unless the record
				// has no vertices.
				exc.Assert(aLine.mVertices.IsEmpty() || (Int64)lElevCount == aLine.mVertices.Count);
				CheckDataRange((UInt64)aOffset, (UInt64)lElevCount * 4);
				Single lElev = 0;
				aLine.mElevList.Capacity = (Int32)lElevCount;
				for(UInt32 i = 0; i < lElevCount; i++)
				{
					aOffset += aFile.Read(aOffset, ref lElev);
					aLine.mElevList.Add(lElev);
				}
			}
			if(BitUtils.IsBitSet((Byte)aLine.mExFlags, (UInt32)ExFlags.EX_FLAGS_ICON_PRESENT))
			{
				Byte lInt8 = 0;
				aOffset += aFile.Read(aOffset, ref lInt8);
				aLine.mIcon = (IconType)lInt8;
			}
			if(BitUtils.IsBitSet((Byte)aLine.mExFlags, (UInt32)ExFlags.EX_FLAGS_DESC_PRESENT))
			{
				UInt32 lDataID = GetLabelID(aFile, aHeader, ref aOffset);
				aLine.mDescIdx = (Int32)GetLabelIndex(aFile, aHeader, lDataID);
			}
			// Time values are 4 bytes each, one per vertex as written by WriteLineRecord.
			if(BitUtils.IsBitSet((Byte)aLine.mExFlags, (UInt32)ExFlags.EX_FLAGS_TIME_LIST_PRESENT))
			{
				UInt32 lTimeCount = 0;
				aOffset += aFile.Read(aOffset, ref lTimeCount);
				UInt32 lTime = 0;
				for(UInt32 i = 0; i < lTimeCount; i++)
				{
					aOffset += aFile.Read(aOffset, ref lTime);
					aLine.mTimeList.Add(lTime);
				}
			}
			// A look-at block is a 4-byte flags word, a count, then per entry heading, pitch and
			// time.
			if(BitUtils.IsBitSet((Byte)aLine.mExFlags, (UInt32)ExFlags.EX_FLAGS_LOOKAT_LIST_PRESENT))
			{
				UInt32 lExtLookAtFlags = 0;
				aOffset += aFile.Read(aOffset, ref lExtLookAtFlags);
				UInt32 lLookAtCount = 0;
				aOffset += aFile.Read(aOffset, ref lLookAtCount);
				for(UInt32 i = 0; i < lLookAtCount; i++)
				{
					LookAt lNext = new LookAt();
					aOffset += aFile.Read(aOffset, ref lNext.mCamHeading);
					aOffset += aFile.Read(aOffset, ref lNext.mCamPitch);
					aOffset += aFile.Read(aOffset, ref lNext.mTime);
					aLine.mLookAtList.Add(lNext);
				}
			}
			if(BitUtils.IsBitSet((Byte)aLine.mExFlags, (UInt32)ExFlags.EX_FLAGS_ALTITUDE_MODE_PRESENT))
			{
				Byte lInt8 = 0;
				aOffset += aFile.Read(aOffset, ref lInt8);
				aLine.mAltitudeMode = lInt8;
			}
		}

		/// <summary>
		/// Like lines, but island records carry a 2-byte parent index after the feature index, and
		/// extended fields run elevations, description, group id, then one byte for altitude and
		/// extrusion modes.
		/// </summary>
		private void UnpackArea(MemoryMappedFile aFile, Int64 aOffset, ref UnPackedArea aArea, PackedHeader aHeader,
            AreaStyleTable aStyleTable, TypeTable aTypeTable, Boolean aIsSinglePrecision)
		{
			exc.Assert(aOffset + BitUtils.GetBits((UInt32)aArea.mFlagsSize, 0, 23) - 4L <= (Int64)mDataSize);
			if(BitUtils.IsBitSet((UInt32)aHeader.mFlags, (UInt32)HdrFlgs.HDR_FLAGS_INDEX_PRESENT))
			{
				UInt32 lIdx = 0;
				aOffset += aFile.Read(aOffset, ref lIdx);
				aArea.mFeatureIdx = lIdx;
				// The parent index is read only when the header has indices and the record is an
				// island.
				if(BitUtils.IsBitSet((UInt32)aArea.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_IS_ISLAND))	// only described islands have a feature idx
				{
					UInt16 lIslandIdx = 0;
					aOffset += aFile.Read(aOffset, ref lIslandIdx);
					aArea.mIslandIdx = lIslandIdx;
				}
			}
			if(BitUtils.IsBitSet((UInt32)aArea.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_TYPE_PRESENT))
			{
				UInt16 lShortIdx = 0;
				aOffset += aFile.Read(aOffset, ref lShortIdx);
				// An out-of-range type index leaves the type as AFC_UNKNOWN instead of failing.
				if((Int64)lShortIdx < aTypeTable.Count)
				{
					aArea.mType = (FeatureClass.AreaFeatureClass)aTypeTable[(Int32)lShortIdx];
				}
			}
			if(BitUtils.IsBitSet((UInt32)aArea.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_STYLE_PRESENT))
			{
				UInt16 lShortIdx = 0;
				aOffset += aFile.Read(aOffset, ref lShortIdx);
				exc.Assert(lShortIdx < aStyleTable.Count);
				aArea.mStyle = aStyleTable[(Int32)lShortIdx];
			}
			if(BitUtils.IsBitSet((UInt32)aArea.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_LABEL_PRESENT))
			{
				UInt32 lLabelID = GetLabelID(aFile, aHeader, ref aOffset);
				aArea.mLabelIdx = (Int32)GetLabelIndex(aFile, aHeader, lLabelID);
			}

			// If attributable area, read attribs
			if(BitUtils.IsBitSet((UInt32)aArea.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_ATTR_PRESENT))
			{
				GetAttributeValueIdxList(aFile, aHeader, ref aOffset, aArea.mAttrValIdxList);
			}

			if(BitUtils.IsBitSet((UInt32)aArea.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_VERTICES_PRESENT))
			{
				GetVertexList(aFile, ref aOffset, ref aArea.mVertices, aIsSinglePrecision);
			}

			if(BitUtils.IsBitSet((UInt32)aArea.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_FONT_PRESENT))
			{
				UInt32 lLabelID = GetLabelID(aFile, aHeader, ref aOffset);
				aArea.mFont.InitFromString(GetStringTableValue(GetLabelIndex(aFile, aHeader, lLabelID)));
			}

			// Unpack extended area data
			aArea.mExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
			if(BitUtils.IsBitSet((UInt32)aArea.mFlagsSize, (UInt32)SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT))
			{
				Byte lSize = 0;
				aOffset += aFile.Read(aOffset, ref lSize);
				aArea.mExFlags = (ExFlags)lSize;
			}
			if(BitUtils.IsBitSet((Byte)aArea.mExFlags, (UInt32)ExFlags.EX_FLAGS_ELEV_LIST_PRESENT))
			{
				UInt32 lElevCount = 0;
				aOffset += aFile.Read(aOffset, ref lElevCount);
				exc.Assert(aArea.mVertices.IsEmpty() || (Int64)lElevCount == aArea.mVertices.Count);
				CheckDataRange((UInt64)aOffset, (UInt64)lElevCount * 4);
				Single lElev = 0;
				aArea.mElevList.Capacity = (Int32)lElevCount;
				for(UInt32 i = 0; i < lElevCount; i++)
				{
					aOffset += aFile.Read(aOffset, ref lElev);
					aArea.mElevList.Add(lElev);
				}
			}
			if(BitUtils.IsBitSet((Byte)aArea.mExFlags, (UInt32)ExFlags.EX_FLAGS_DESC_PRESENT))
			{
				UInt32 lDataID = GetLabelID(aFile, aHeader, ref aOffset);
				aArea.mDescIdx = (Int32)GetLabelIndex(aFile, aHeader, lDataID);
			}
			if(BitUtils.IsBitSet((Byte)aArea.mExFlags, (UInt32)ExFlags.EX_FLAGS_GROUP_ID_PRESENT))
			{
				UInt32 lGroupId = 0;
				aOffset += aFile.Read(aOffset, ref lGroupId);
				aArea.mGroupId = lGroupId;
			}
			// Altitude and extrusion modes share a single byte, read once if either flag is set.
			if(BitUtils.IsBitSet((Byte)aArea.mExFlags, (UInt32)ExFlags.EX_FLAGS_ALTITUDE_MODE_PRESENT) || BitUtils.IsBitSet((Byte)aArea.mExFlags, (UInt32)ExFlags.EX_FLAGS_EXTRUSION_MODE_PRESENT))
			{
				Byte lInt8 = 0;
				aOffset += aFile.Read(aOffset, ref lInt8);
				if(BitUtils.IsBitSet((Byte)aArea.mExFlags, (UInt32)ExFlags.EX_FLAGS_ALTITUDE_MODE_PRESENT))
				{
					// Bits 0 to 2 hold the altitude mode and bits 3 to 4 the extrusion mode; byte
					// 0x0A gives altitude 2 and extrusion 1.
					aArea.mAltitudeMode = (Byte)BitUtils.GetBits((UInt32)lInt8, 0, 3);
				}
				if(BitUtils.IsBitSet((Byte)aArea.mExFlags, (UInt32)ExFlags.EX_FLAGS_EXTRUSION_MODE_PRESENT))
				{
					aArea.mExtrusionMode = (Byte)BitUtils.GetBits((UInt32)lInt8, 3, 2);
				}
			}
		}

		/// <summary>
		/// Copies aSize bytes from the mapping into aDestFilename in 4096-byte chunks; a zero size
		/// or an unopenable destination returns false.
		/// </summary>
		private Boolean UnpackImage(MemoryMappedFile aFile, Int64 aOffset, UInt32 aSize, String aDestFilename)
		{
			if(aSize == 0)
				return false;

			BufferedFile lFile = new BufferedFile();
			if(!lFile.Open(aDestFilename))
				return false;

			Byte[] lCopyBuff = new Byte[4096];
			UInt64 lBytes = aSize;
			while(lBytes > 0)
			{
				UInt32 lToRead = Math.Min((UInt32)lCopyBuff.Length, (UInt32)lBytes);
				aOffset += aFile.Read(aOffset, ref lCopyBuff, lToRead);
				lBytes -= lToRead;
				lFile.Write(lCopyBuff);
			}
			lFile.Close();

			return true;
		}

		/// <summary>
		/// Turns a label id, a byte offset into the label table, into an index in the overlay's
		/// string table, caching the result per id so repeated labels are decoded once.
		/// </summary>
		private UInt32 GetLabelIndex(MemoryMappedFile aFile, PackedHeader aHeader, UInt32 aLabelId)
		{
			if(mLabelIdToStrIdxMap.ContainsKey(aLabelId))
			{
				return mLabelIdToStrIdxMap[aLabelId];
			}

			String lLabel = "";

			// With id 0 and an empty table there is nothing to read and the label becomes the
			// empty string.
			if(aLabelId != 0 || aHeader.mLabelTableSize > 0)
			{
				// An id at or past the table end throws, which the record loaders report as a
				// failed record.
				exc.Assert(aLabelId < aHeader.mLabelTableSize);
				if(aLabelId >= aHeader.mLabelTableSize)
					throw new Exception("Label id out of range.");
				Int64 lOffset = aLabelId + aHeader.mLabelTableOffset;
				Int64 lEndOffset = (Int64)aHeader.mLabelTableOffset + aHeader.mLabelTableSize;
				List<Byte> lTempList = new List<Byte>();
				Byte lNextByte = 0;
				// Bytes are collected until the NUL or the table end, so an unterminated last
				// string stops at the table boundary.
				do
				{
					aFile.Read(lOffset, ref lNextByte);
					lOffset++;
					if(lNextByte != 0)
					{
						lTempList.Add(lNextByte);
					}
				} while(lNextByte != 0 && lOffset < lEndOffset);

				// Labels are decoded with the overlay's code page; -1 or a code page the platform
				// cannot supply falls back to Encoding.Default.
				Int32 lCodePage = GetCodePage();
				Encoding lEncoding = Encoding.Default;
				try
				{
					if(lCodePage != -1)
					{
						lEncoding = Encoding.GetEncoding(lCodePage);
					}
				}
				catch
				{
					lEncoding = Encoding.Default;
				}

				try
				{
					lLabel = lEncoding.GetString(lTempList.ToArray());
				}
				catch
				{
					// A decode failure yields the placeholder "???" rather than stopping the load.
					lLabel = "???";
				}
			}

			// Every decoded label, including the empty one, gets a string-table index, and the
			// cache maps the id to it.
			UInt32 lStrIdxMap = AddStringToStringTable(lLabel);
			mLabelIdToStrIdxMap[aLabelId] = lStrIdxMap;
			return lStrIdxMap;
		}

		/// <summary>
		/// Reads an id whose width depends on the label table size and assembles it low byte first,
		/// matching WriteLabel. Example: width 2 and bytes 0x2C, 0x01 give 0x012C = 300.
		/// </summary>
		private UInt32 GetLabelID(MemoryMappedFile aFile, PackedHeader aHeader, ref Int64 aOffset)
		{
			UInt32 lSize = GetBytesRequired(aHeader.mLabelTableSize);
			Byte[] lTempBytes = new Byte[lSize];

			aFile.Read(aOffset, ref lTempBytes, lSize);

			UInt32 lLabelID = 0;
			if(lSize > 3)
			{
				lLabelID |= lTempBytes[3];
				lLabelID <<= 8;
			}
			if(lSize > 2)
			{
				lLabelID |= lTempBytes[2];
				lLabelID <<= 8;
			}
			if(lSize > 1)
			{
				lLabelID |= lTempBytes[1];
				lLabelID <<= 8;
			}
			lLabelID |= lTempBytes[0];
			// The caller's offset advances by the id width only.
			aOffset += lSize;

			return lLabelID;
		}
		/// <summary>
		/// The symbol string is a name, optionally followed by a newline and "offset|size|filename"
		/// for an embedded image. Known symbols resolve by name; otherwise the image is unpacked to
		/// the temp directory and registered as a custom symbol.
		/// </summary>
		public Boolean GetSymbolByName(MemoryMappedFile aFile, String aSymName, ref PointSymbolType aSymbol, Boolean aTempSymbol)
		{
			// Split the symbol name from the embedded image info
			StringList lSyms = StringUtils.ParseDelimitedString(aSymName, '\n', false, true, false, true);
			if(lSyms.IsEmpty()) return false;

			String lCodeStr = String.Empty;
			// A name already known to IconFactory resolves without touching the embedded image.
			if(IconFactory.GetSymbolByName(lSyms[0], ref aSymbol, ref lCodeStr))
				return true;

			if(lSyms.Count < 2)
				return false;

			// Fewer than three settings means no usable embedded image, and false is returned.
			StringList lSettings = StringUtils.ParseDelimitedString(lSyms[1], '|', true, true, false, true);
			if(lSettings.Count < 3)
				return false;

			// A setting that is not a number throws from Parse, which the caller's catch reports.
			Int64 lOffset = Int64.Parse(lSettings[0]);
			UInt32 lSize = UInt32.Parse(lSettings[1]);
			// The image must lie within the data, checked without overflow in the same way as
			// CheckDataRange.
			if(lOffset < 0 || (UInt64)lOffset > mDataSize || lSize > mDataSize - (UInt64)lOffset)
				return false;
			String lFilename = FileSysUtils.GetFileName(lSettings[2], true);
			String lPath = FileSysUtils.GetTempDirectory() + FileSysUtils.GetDirectorySeparator() + lFilename;
			if(!UnpackImage(aFile, lOffset, lSize, lPath))
				return false;

			// The symbol counts as found only if registering the image succeeds and the name then
			// resolves.
			return IconFactory.AddCustomSymbol(lPath, lSyms[0], false, aTempSymbol) && IconFactory.GetSymbolByName(lSyms[0], ref aSymbol, ref lCodeStr);
		}

		/// <summary>
		/// A 2-byte count is followed by one name id and one value id per attribute, each stored as
		/// a string-table index.
		/// </summary>
		private void GetAttributeValueIdxList(MemoryMappedFile aFile, PackedHeader aHeader, ref Int64 aOffset, 
            AttrValueIdxList aAttrValIdxList)
		{
			UInt16 lNumAttribs = 0;
			aOffset += aFile.Read(aOffset, ref lNumAttribs);
			aAttrValIdxList.Capacity = (Int32)lNumAttribs;
			for(UInt32 i = 0; i < lNumAttribs; i++)
			{
				// The name id is read before the value id, as the argument expressions run left to
				// right.
				AttrValueIdx lAttrVal = new AttrValueIdx(GetLabelIndex(aFile, aHeader,
                    GetLabelID(aFile, aHeader, ref aOffset)), GetLabelIndex(aFile, aHeader,
                    GetLabelID(aFile, aHeader, ref aOffset)));
				aAttrValIdxList.Add(lAttrVal);
			}
		}

		/// <summary>
		/// A 4-byte count precedes the coordinates, 8 bytes per vertex in single precision and 16
		/// otherwise; the range check stops a bad count before any vertex is read.
		/// </summary>
		private void GetVertexList(MemoryMappedFile aFile, ref Int64 aOffset, ref PolyPoint aVtxList, Boolean aSinglePrecision)
		{
			UInt32 lNumVertices = 0;
			aOffset += aFile.Read(aOffset, ref lNumVertices);
			CheckDataRange((UInt64)aOffset, (UInt64)lNumVertices * (aSinglePrecision ? 8u : 16u));
            aVtxList.Capacity = (Int32)Math.Min(lNumVertices, 1000000);	// cap it just in case we try to load a wacky value
			for(UInt32 i = 0; i < lNumVertices; i++)
			{
				if(aSinglePrecision)
				{
					Single lTempX = 0;
					aOffset += aFile.Read(aOffset, ref lTempX);
					Single lTempY = 0;
					aOffset += aFile.Read(aOffset, ref lTempY);
					aVtxList.Add(new Point2Dd((Double)lTempX, (Double)lTempY));
				}
				else
				{
					Double lTempX = 0;
					aOffset += aFile.Read(aOffset, ref lTempX);
					Double lTempY = 0;
					aOffset += aFile.Read(aOffset, ref lTempY);
					aVtxList.Add(new Point2Dd(lTempX, lTempY));
				}
			}
		}
		#endregion Unpack TelriRiaOverlay

		#region Export TelriRiaOverlay
		/// <summary>
		/// Returns the bytes a string takes in the label table; the size pass and the written table
		/// depend on this agreeing with WriteStringInCodePage.
		/// </summary>
		private static UInt32 GetEncodedByteCount(String aStr, Int32 aCodePage)
		{
			// As WriteStringInCodePage writes them: the Encoding.Default bytes when no code page is set.
			if(aCodePage == -1)
				return (UInt32)Encoding.Default.GetByteCount(aStr);
			try
			{
				return (UInt32)Encoding.GetEncoding(aCodePage).GetByteCount(aStr);
			}
			catch
			{
				// A code page the platform cannot supply falls back to the character count.
				return (UInt32)aStr.Length;
			}
		}

		/// <summary>
		/// Gives the byte width of a value below aValueSpaceSize: 255 gives 1, 256 gives 2, 70000
		/// gives 3, and 16777216 or more gives 4.
		/// </summary>
		private static UInt32 GetBytesRequired(UInt32 aValueSpaceSize)
		{
			if(aValueSpaceSize < 0x00000100) return 1;
			if(aValueSpaceSize < 0x00010000) return 2;
			if(aValueSpaceSize < 0x01000000) return 3;
			return 4;
		}

		/// <summary>
		/// Returns the string stored for a symbol. Built-in symbols are a bare name; custom symbols
		/// with an image file get the image written into the output and its offset, size and file
		/// appended.
		/// </summary>
		private static String GetSymbolName(PointSymbolType aSymbol, BufferedFile aFile, PackedHeader aHdr, ImageOffsetSizeMap aImageOffsetSizeMap, Boolean aCustomMustExist = false)
		{
			String lSymStr = IconFactory.GetSymbolName(aSymbol, true);

			PointSymbolType lBaseSym = IconFactory.GetBaseSymbol(aSymbol);
			// Base symbols below 8000, or those with a custom-shape mask bit, are stored by name
			// alone.
			if((UInt64)lBaseSym < 8000 || ((UInt64)lBaseSym & (UInt64)PointSymbolType.CustomShapeMaskEnum) != 0)
			{
				// Builtin symbol
				return lSymStr;
			}

			IconFactory.SymbolInfo lSymInfo = IconFactory.GetSymbolInfo(aSymbol, true);

			// A custom symbol without an image file also falls back to its bare name.
			if(String.IsNullOrEmpty(lSymInfo.mFilename))
			{
				return lSymStr;
			}

			// Custom symbol, save out image and return name to that image
			ImageOffsetSize lOffSz = WriteImageToFile(aFile, aHdr, lSymInfo.mFilename, aImageOffsetSizeMap, true, aCustomMustExist);
			if(lOffSz.Item2 > 0)
			{
				// The appended part has the layout GetSymbolByName parses; an image at 415 of 1200
				// bytes adds "\n415|1200|" and the file name.
				String lExtraInfo = String.Format("\n{0}|{1}|{2}", lOffSz.Item1, lOffSz.Item2, lSymInfo.mFilename);
				lSymStr += lExtraInfo;
			}

			return lSymStr;
		}

		/// <summary>
		/// Computes the size and flags shared by all record kinds: size word, optional index, type,
		/// label, attributes and description. Field sizes accumulate in the low 23 bits while
		/// SetSizeFlag sets the high bits, so the running size has to stay below 2^23 to keep the
		/// flags intact.
		/// </summary>
		private static SzFlgs GetFeatureRecordSize(Feature aFeature, Boolean aModifiedOnly, UInt32 aLabelTableSize, ref ExFlags aExFlags, Boolean aDiscardAttributes)
		{
			SzFlgs lSize = SzFlgs.SZ_FLAGS_FEATURE_SIZE;
			// The 4-byte size word counts toward the record's own size.
			lSize += 4;	// Account for size field

			// The deleted flag is copied from the feature, so a hidden feature is written and
			// later skipped by the loaders.
			if(aFeature.IsDeleted())
			{
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_DELETED);
			}

			// Account for optional index field
			if(BitUtils.IsBitSet((UInt32)mExportHeader.mFlags, (UInt32)HdrFlgs.HDR_FLAGS_INDEX_PRESENT))
			{
				lSize += 4;
			}

			// Type is optional because of PRD sharing
			if(!aModifiedOnly || aFeature.IsClassificationModified() || aFeature.IsNew())
			{
				// Islands never carry a type; they take their parent's.
				FeatureArea lArea = aFeature as FeatureArea;
				if(lArea == null || !lArea.IsIsland())
				{
					lSize += 2;
					SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_TYPE_PRESENT);
				}
			}

			// In modified-only mode a changed label is written even when empty; in full mode only
			// non-empty labels are written.
			if(aModifiedOnly && aFeature.IsLabelModified())
			{
				lSize += GetBytesRequired(aLabelTableSize);
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_LABEL_PRESENT);
			}
			else if(!aModifiedOnly && !String.IsNullOrEmpty(aFeature.GetLabel()))
			{
				lSize += GetBytesRequired(aLabelTableSize);
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_LABEL_PRESENT);
			}

			// Account for variable number of attribs
			if(!aDiscardAttributes)
			{
				// Precedence groups this as (full mode and some attributes) or modified list, so a
				// modified list with no attributes still writes a zero count.
				if(!aModifiedOnly && aFeature.GetAttributeValuePairs().Count > 0 || aFeature.IsAttrValListModified())
				{
					lSize += 2;	// Count of attribs
					// Each attribute needs two ids, name and value, of the current id width.
					lSize += (UInt32)(aFeature.GetAttributeValuePairs().Count * 2 * GetBytesRequired(aLabelTableSize));
					SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_ATTR_PRESENT);
				}
			}
			// Raw value 4 ORed in sets bit 2, the bit tested as EX_FLAGS_DESC_PRESENT by the
			// readers and writers, so one description id follows the flags byte.
			if(!aFeature.IsDefaultDescription())
			{
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT);
				lSize += GetBytesRequired(aLabelTableSize);
				aExFlags |= ExFlags.EX_FLAGS_GROUP_ID_PRESENT;
			}

			return lSize;
		}

		/// <summary>
		/// Adds area-only fields to the shared size: island parent index, style, vertices, font,
		/// elevations, group id and the altitude-extrusion byte, plus one byte for the extended
		/// flags when any extended field exists.
		/// </summary>
		private static SzFlgs GetAreaRecordSize(FeatureArea aArea, VertexList aAreaPts, Boolean aModifiedOnly, UInt32 aLabelTableSize, Boolean aSinglePrecision,
            ref ExFlags aExFlags, Boolean aForceIsland, Boolean aDiscardAttributes)
		{
			if(aArea.IsNew()) aModifiedOnly = false;		// Entire feature is new, not just the parts that were changed
			// A new area is sized as a full record even in modified-only mode.
			SzFlgs lSize = GetFeatureRecordSize(aArea, aModifiedOnly, aLabelTableSize, ref aExFlags, aDiscardAttributes);

			// Account for area's extra fields
			if(aArea.IsIsland() || aForceIsland)
			{
				// Account for optional index field for new island - island's parent index
				if(BitUtils.IsBitSet((UInt32)mExportHeader.mFlags, (UInt32)HdrFlgs.HDR_FLAGS_INDEX_PRESENT))
				{
					// Islands of a header with indices carry a 2-byte parent index after the
					// feature index.
					lSize += 2;
				}

				// Mark as island
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_IS_ISLAND);
			}

			// Style is written when changed, when all styles are kept, or in full mode when it
			// differs from the class default.
			if(aArea.IsStyleModified() || (mExportFlags & ExportFlags.eKeepAllStyles) != 0 ||
				!aModifiedOnly && !aArea.GetAreaStyle().Equals(FeatureArea.GetDefaultAreaStyle(aArea.GetClassification())))
			{
				lSize += 2;
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_STYLE_PRESENT);
			}
			// Account for variable number of vertices
			if(!aModifiedOnly || aArea.HasBeenMoved() || aArea.IsNew())
			{
				// Vertices are a 4-byte count plus two coordinates per point; 10 points in double
				// precision take 4 + 160 bytes.
				lSize += 4;	// Count of vertices
				UInt32 lVertSize = 0;
				if(aSinglePrecision) lVertSize = (UInt32)(aAreaPts.Count() * 2 * 4);
				else lVertSize = (UInt32)(aAreaPts.Count() * 2 * 8);

				// An area whose coordinate bytes reach this limit aborts the whole export through
				// Export's catch.
				if(lVertSize >= 8388352) throw new Exception("Area with too many vertices encountered.");
				lSize += lVertSize;
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_VERTICES_PRESENT);
			}

			// Font is written when changed, or in full mode when it differs from the class default
			// font.
			if(aArea.IsFontModified() || !aModifiedOnly && !aArea.GetLabelFont().Equals(FeatureArea.GetLabelFont(aArea.GetClassification())))
			{
				lSize += GetBytesRequired(aLabelTableSize);
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_FONT_PRESENT);
			}

			if(!aModifiedOnly || aArea.HasBeenMoved() || aArea.IsNew())
			{
				if(aAreaPts.HasElevList())
				{
					SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT);
					lSize += 4;
					// An elevation list is a 4-byte count plus one float per vertex.
					lSize += (UInt32)(4 * aAreaPts.Count());							// One float per point for elev list
					aExFlags |= (ExFlags)(1 << (Int32)ExFlags.EX_FLAGS_ELEV_LIST_PRESENT);
				}
			}

			if(!aModifiedOnly || aArea.IsFeatureGroupIdModified() || aArea.IsNew())
			{
				// In full mode every area writes a 4-byte group id, so every full-mode area record
				// has an extended flags byte.
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT);
				lSize += 4;
				aExFlags |= (ExFlags)(1 << (Int32)ExFlags.EX_FLAGS_GROUP_ID_PRESENT);
			}

			// Account for non-standard altitude mode
			AltitudeMode lAltMode = aArea.GetAltitudeMode(AltitudeMode.Unspecified, false);
			Byte lExtMode = (Byte)aArea.GetExtrusionMode();
			// Either mode being set writes the shared byte, and both flags are set so the reader
			// finds both fields in it.
			if((Byte)lAltMode != 0 || lExtMode != 0)
			{
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT);
				lSize += 1;
				aExFlags |= (ExFlags)(1 << (Int32)ExFlags.EX_FLAGS_ALTITUDE_MODE_PRESENT);
				aExFlags |= (ExFlags)(1 << (Int32)ExFlags.EX_FLAGS_EXTRUSION_MODE_PRESENT);
			}

			// The extended flags byte itself adds one byte.
			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT))
			{
				lSize += 1;
			}

			return lSize;
		}

		/// <summary>
		/// Adds line-only fields: pen index, vertices, font, elevation, time and look-at lists, an
		/// icon byte and altitude mode, each counted only when the writer will emit it.
		/// </summary>
		private static SzFlgs GetLineRecordSize(FeatureLine aLine, Boolean aModifiedOnly, UInt32 aLabelTableSize, VertexList aLinePoints, Boolean aSinglePrecision,
            ref ExFlags aExFlags, Boolean aDiscardAttributes)
		{
			if(aLine.IsNew()) aModifiedOnly = false;		// Entire feature is new, not just the parts that were changed
			SzFlgs lSize = GetFeatureRecordSize(aLine, aModifiedOnly, aLabelTableSize, ref aExFlags, aDiscardAttributes);

			// Same rule as area styles, against the class default pen.
			if(aLine.IsStyleModified() || (mExportFlags & ExportFlags.eKeepAllStyles) != 0 ||
				!aModifiedOnly && !aLine.GetPenStyle().Equals(FeatureLine.GetPenStyle(aLine.GetClassification())))
			{
				lSize += 2;
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_STYLE_PRESENT);
			}

			// Account for variable number of vertices
			if(!aModifiedOnly || aLine.HasBeenMoved() || aLine.IsNew())
			{
				lSize += 4;	// Count of vertices
				if(aSinglePrecision) lSize += (UInt32)(aLinePoints.Count() * 2 * 4);
				else lSize += (UInt32)(aLinePoints.Count() * 2 * 8);
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_VERTICES_PRESENT);
			}

			if(aLine.IsFontModified() || !aModifiedOnly && !aLine.GetLabelFont().Equals(FeatureLine.GetLabelFont(aLine.GetClassification())))
			{
				lSize += GetBytesRequired(aLabelTableSize);
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_FONT_PRESENT);
			}

			// Set extended flags if needed
			if(!aModifiedOnly || aLine.HasBeenMoved() || aLine.IsNew())
			{
				if(aLinePoints.HasElevList())
				{
					SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT);
					lSize += 4;
					lSize += (UInt32)(4 * aLinePoints.Count());							// One float per point for elev list
					aExFlags |= (ExFlags)(1 << (Int32)ExFlags.EX_FLAGS_ELEV_LIST_PRESENT);
				}
			}

			if(!aModifiedOnly || aLine.HasBeenMoved() || aLine.IsNew())
			{
				if(aLinePoints.HasTimeList())
				{
					SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT);
					lSize += 4;
					// A time list is a 4-byte count plus one 4-byte value per vertex.
					lSize += (UInt32)(4 * aLinePoints.Count());							// One value per point for time list
					aExFlags |= (ExFlags)(1 << (Int32)ExFlags.EX_FLAGS_TIME_LIST_PRESENT);
				}
			}

			if(!aModifiedOnly || aLine.HasBeenMoved() || aLine.IsNew())
			{
				if(aLinePoints.HasLookAtList())
				{
					SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT);
					lSize += 4;
					lSize += 4;
					// A look-at block is a flags word and a count, plus LookAt.SizeOf bytes per
					// vertex.
					lSize += (UInt32)(LookAt.SizeOf() * aLinePoints.Count());							// One lookat per point for lookat list
					aExFlags |= (ExFlags)(1 << (Int32)ExFlags.EX_FLAGS_LOOKAT_LIST_PRESENT);
				}
			}

			// In full mode every line gets an icon byte. Raw value 2 ORed in sets bit 1, the bit
			// tested as EX_FLAGS_ICON_PRESENT.
			if(!aModifiedOnly || IconType.None != aLine.GetIcon())
			{
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT);
				lSize += 1;
				aExFlags |= ExFlags.EX_FLAGS_DESC_PRESENT;
			}

			// Account for non-standard altitude mode
			AltitudeMode lAltMode = aLine.GetAltitudeMode(AltitudeMode.Unspecified, false);
			// A non-zero altitude mode adds one byte, written last.
			if((Byte)lAltMode != 0)
			{
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT);
				lSize += 1;
				aExFlags |= (ExFlags)(1 << (Int32)ExFlags.EX_FLAGS_ALTITUDE_MODE_PRESENT);
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT))
			{
				lSize += 1;
			}

			return lSize;
		}

		/// <summary>
		/// Adds point-only fields: the symbol name id, which every point record carries, the
		/// position, font and altitude byte.
		/// </summary>
		private static SzFlgs GetPointRecordSize(FeaturePoint aPoint, Boolean aModifiedOnly, UInt32 aLabelTableSize, Boolean aSinglePrecision, ref ExFlags aExFlags, Boolean aDiscardAttributes)
		{
			if(aPoint.IsNew()) aModifiedOnly = false;		// Entire feature is new, not just the parts that were changed
			SzFlgs lSize = GetFeatureRecordSize(aPoint, aModifiedOnly, aLabelTableSize, ref aExFlags, aDiscardAttributes);

			// Account for point's extra fields, we don't use a symbol texture dictionary so we always write the name of the symbol
			lSize += GetBytesRequired(aLabelTableSize);
			// The style flag is set for every point record, so readers always find a symbol id.
			SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_STYLE_PRESENT);

			// A position is two coordinates, 8 bytes in single precision and 16 otherwise.
			if(!aModifiedOnly || aPoint.HasBeenMoved() || aPoint.IsNew())
			{
				// Account for the point location
				if(aSinglePrecision)
					lSize += 8;
				else
					lSize += 16;

				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_VERTICES_PRESENT);
			}

			// Same font rule as areas and lines, against the point class default.
			if(aPoint.IsFontModified() || !aModifiedOnly && !aPoint.GetLabelFont().Equals(FeaturePoint.GetLabelFont(aPoint.GetClassification())))
			{
				lSize += GetBytesRequired(aLabelTableSize);
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_FONT_PRESENT);
			}

			if((Byte)aPoint.GetAltitudeMode(AltitudeMode.Unspecified, false) != 0)
			{
				SetSizeFlag(ref lSize, SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT);
				lSize += 1;
				aExFlags |= (ExFlags)(1 << (Int32)ExFlags.EX_FLAGS_ALTITUDE_MODE_PRESENT);
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT))
			{
				lSize += 1;
			}

			return lSize;
		}

		/// <summary>
		/// Writes an image file into the output once per distinct file name and returns its offset
		/// and size. Point symbols go after the projection and count toward mEmbeddedSymbolSize;
		/// area fills go after mRasterOffset. Each new image starts after all images already in the
		/// given map.
		/// </summary>
		private static ImageOffsetSize WriteImageToFile(BufferedFile aFile, PackedHeader aHdr, String aImageFilename, ImageOffsetSizeMap aImageOffsetSizeMap, Boolean aIsPointSymbol, Boolean aNoNewWrite = false)
		{
			// Check if already written
			if(aImageOffsetSizeMap.ContainsKey(aImageFilename))
				return aImageOffsetSizeMap[aImageFilename];

			if(aNoNewWrite)	// Could occur if no current feature uses a symbol
				return new ImageOffsetSize(0, 0);

			// Offsets are derived, not tracked, so each region needs its own map; sharing one map
			// between point and area images would misplace both.
			UInt64 lCurWriteOffset = aIsPointSymbol ? aHdr.mProjOffset + aHdr.mProjSize : aHdr.mRasterOffset + aHdr.mRasterSize64;
			UInt32 lSize = 0;
			// With two earlier images of 100 and 50 bytes, the next starts 150 bytes past the
			// region's start.
			foreach(ImageOffsetSize lOffSize in aImageOffsetSizeMap.Values)
			{
				lCurWriteOffset += lOffSize.Item2;
			}

			try
			{
				MemoryMappedFile lFile = new MemoryMappedFile();
				if(!lFile.OpenReadOnlyFile(aImageFilename, 0))
				{
					throw new Exception(String.Format("Could not open image file: {0}", aImageFilename));
				}
				// The whole file is copied; lSizeWrote keeps the total while lSizeR counts down.
				UInt64 lSizeR = FileSysUtils.GetFileSize(aImageFilename);
				UInt64 lSizeWrote = lSizeR;

				Int64 lWritePos = (Int64)lCurWriteOffset;
				Int64 lReadPos = 0;
				Byte[] lByteArray = new Byte[4096];
				while(lSizeR > 0)
				{
					UInt32 lToCopy = Math.Min((UInt32)lByteArray.Length, (UInt32)lSizeR);
					lReadPos += lFile.Read(lReadPos, ref lByteArray, lToCopy);
					lSizeR -= lToCopy;
					aFile.Seek(lWritePos);
					aFile.Write(lByteArray);
					lWritePos += lToCopy;
				}
				lSize = (UInt32)lSizeWrote;
			}
			catch(Exception e)
			{
				// A failed copy records size 0; the caller then treats the image as absent.
				lSize = 0;
				exc.ReportException(e);
			}
			// The entry is recorded even on failure, so a later request for the same file returns
			// the zero size instead of retrying.
			ImageOffsetSize lImageOffSz = new ImageOffsetSize(lCurWriteOffset, lSize);
			aImageOffsetSizeMap[aImageFilename] = lImageOffSz;
			if(aIsPointSymbol)
			{
				// Only point-symbol images shift the label table, so only they add to this total.
				aHdr.mEmbeddedSymbolSize += lImageOffSz.Item2;
			}
			return lImageOffSz;
		}

		/// <summary>
		/// Writes one area or island record at aOffset and advances it by exactly the size
		/// GetAreaRecordSize computes. aPolyNmbr above 0 forces the island form; aFeatureIdx is the
		/// value stored in the index field.
		/// </summary>
		private static UInt32 WriteAreaRecord(FeatureArea aArea, VertexList aAreaPoints, UInt32 aFeatureIdx, UInt32 aPolyNmbr,
            Boolean aModifiedOnly, ref Int64 aOffset, BufferedFile aFile, ExportTables aTables, Boolean aUseGlobalCoords,
            Boolean aSinglePrecision, Boolean aDiscardAttributes)
		{
			ExFlags lExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
			// Recomputing with the same inputs as the size pass keeps the written fields in step
			// with the planned table size.
			SzFlgs lSize = GetAreaRecordSize(aArea, aAreaPoints, aModifiedOnly, aTables.mLabelTableSize, aSinglePrecision, ref lExFlags, aPolyNmbr != 0, aDiscardAttributes);

			// Write the size, which contains some feature data flags
			aFile.Seek(aOffset);
			// The full word goes out with its flag bits, so readers can tell which fields follow.
			aFile.Write((UInt32)lSize);
			aOffset += 4;

			// Write other optional feature data fields
			if(BitUtils.IsBitSet((UInt32)mExportHeader.mFlags, (UInt32)HdrFlgs.HDR_FLAGS_INDEX_PRESENT))
			{
				aFile.Write(aFeatureIdx);
				aOffset += 4;
				if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_IS_ISLAND))
				{
					exc.Assert(aPolyNmbr != 0);
					// New areas store NEW_ISLAND_IDX; existing ones store the polygon number minus
					// one.
					UInt16 lParentFeatureIdx = (aArea.IsNew()) ? NEW_ISLAND_IDX : (UInt16)(aPolyNmbr - 1);	// Only needed for non-triangulated polys
					aFile.Write(lParentFeatureIdx);
					aOffset += 2;
				}
			}
			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_TYPE_PRESENT))
			{
				// The class was added to mAreaTypeIdxMap when the type table was written, so a
				// missing class would throw here.
				UInt16 lShortIdx = (UInt16)aTables.mAreaTypeIdxMap[aArea.GetClassification()];
				aFile.Write(lShortIdx);
				aOffset += 2;
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_STYLE_PRESENT))
			{
				// Style index is the position in the area style table written earlier.
				UInt16 lShortIdx = (UInt16)aTables.mAreaStyleIdxMap[aArea.GetAreaStyle()];
				exc.Assert(lShortIdx < aTables.mAreaStyleIdxMap.Count);
				aFile.Write(lShortIdx);
				aOffset += 2;
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_LABEL_PRESENT))
			{
				WriteLabel(aArea.GetLabel(), ref aOffset, aFile, aTables);
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_ATTR_PRESENT))
			{
				AttrValueList lAttribs = aArea.GetAttributeValuePairs();
				// The count is stored in 2 bytes; it matches the attribute block
				// GetFeatureRecordSize reserved.
				UInt16 lNumAttribs = (UInt16)lAttribs.Count;
				aFile.Write(lNumAttribs);
				aOffset += 2;
				for(Int32 i = 0; i < lNumAttribs; i++)
				{
					WriteLabel(lAttribs[i].Name, ref aOffset, aFile, aTables);
					WriteLabel(lAttribs[i].Value, ref aOffset, aFile, aTables);
				}
			}

			// Write variable number of points
			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_VERTICES_PRESENT))
			{
				// The count precedes the coordinates; single precision narrows each double to a
				// float.
				UInt32 lNumPoints = (UInt32)aAreaPoints.Count();
				aFile.Write(lNumPoints);
				aOffset += 4;
				for(Int32 i = 0; i < lNumPoints; i++)
				{
					if(aSinglePrecision)
					{
						Single lXCoord = (Single)aAreaPoints.GetPoint(i).X;
						Single lYCoord = (Single)aAreaPoints.GetPoint(i).Y;
						aFile.Write(lXCoord);
						aOffset += 4;
						aFile.Write(lYCoord);
						aOffset += 4;
					}
					else
					{
						Double lXCoord = aAreaPoints.GetPoint(i).X;
						Double lYCoord = aAreaPoints.GetPoint(i).Y;
						aFile.Write(lXCoord);
						aOffset += 8;
						aFile.Write(lYCoord);
						aOffset += 8;
					}
				}
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_FONT_PRESENT))
			{
				WriteLabel(aArea.GetLabelFont().PackedValue(), ref aOffset, aFile, aTables);
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT))
			{
				// The extended flags byte computed with the size is written as is, so each field
				// below appears only when its bit was counted.
				aFile.Write((Byte)lExFlags);
				aOffset += 1;
			}

			// One float per vertex, taken from the same vertex list.
			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_ELEV_LIST_PRESENT))
			{
				UInt32 lNumPoints = (UInt32)aAreaPoints.Count();
				aFile.Write(lNumPoints);
				aOffset += 4;
				Single lElev = 0;
				for(Int32 i = 0; i < lNumPoints; i++)
				{
					lElev = aAreaPoints.GetElev(i);
					aFile.Write(lElev);
					aOffset += 4;
				}
			}

			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_DESC_PRESENT))
			{
				WriteLabel(aArea.GetDescription(), ref aOffset, aFile, aTables);
			}


			// In full mode, non-zero group ids are renumbered in first-seen order starting at 1;
			// modified-only mode writes the stored id unchanged.
			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_GROUP_ID_PRESENT))
			{
				FeatureLayerGroupId lId = aArea.GetFeatureLayerGroupId();
				UInt32 lNewId = lId.Item2;
				if(!aModifiedOnly && lId.Item2 != 0)
				{
					// Size export checking incremented our group ids, so we start with 1
					if(!aTables.mAreaGroupIdMap.ContainsKey(lId))
					{
						// The next number is one more than the ids already mapped, so the first
						// distinct group gets 1 and the second 2.
						aTables.mAreaGroupIdMap[lId] = (UInt32)(aTables.mAreaGroupIdMap.Count + 1);
					}
					lNewId = aTables.mAreaGroupIdMap[lId];
				}
				aFile.Write(lNewId);
				aOffset += 4;
			}

			// Altitude goes in bits 0 to 2 and extrusion in bits 3 to 4; altitude 2 and extrusion
			// 1 give 0x0A.
			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_ALTITUDE_MODE_PRESENT) || BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_EXTRUSION_MODE_PRESENT))
			{
				Byte lInt8 = 0;
				if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_ALTITUDE_MODE_PRESENT))
				{
					lInt8 = (Byte)BitUtils.PutBits((UInt32)aArea.GetAltitudeMode(AltitudeMode.Unspecified, false), lInt8, 0, 3);
				}
				if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_EXTRUSION_MODE_PRESENT))
				{
					lInt8 = (Byte)BitUtils.PutBits((Byte)aArea.GetExtrusionMode(), lInt8, 3, 2);
				}
				aFile.Write(lInt8);
				aOffset += 1;
			}

			// Returns the record's byte size without flag bits.
			return BitUtils.GetBits((UInt32)lSize, 0, 23);
		}

		/// <summary>
		/// Writes one line record and advances aOffset, with the field order UnpackLine reads.
		/// </summary>
		private static UInt32 WriteLineRecord(FeatureLine aLine, VertexList aLinePoints, UInt32 aFeatureIdx, Boolean aModifiedOnly,
            ref Int64 aOffset, BufferedFile aFile, ExportTables aTables, Boolean aSinglePrecision, Boolean aDiscardAttributes)
		{
			ExFlags lExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
			SzFlgs lSize = GetLineRecordSize(aLine, aModifiedOnly, aTables.mLabelTableSize, aLinePoints, aSinglePrecision, ref lExFlags, aDiscardAttributes);

			// Write the size, which contains some lFeature data flags
			aFile.Seek(aOffset);
			aFile.Write((UInt32)lSize);
			aOffset += 4;

			// Write other optional lFeature data fields
			if(BitUtils.IsBitSet((UInt32)mExportHeader.mFlags, (UInt32)HdrFlgs.HDR_FLAGS_INDEX_PRESENT))
			{
				// New lines store NEW_FEATURE_IDX instead of their list position.
				UInt32 lFeatureIdxTemp = aLine.IsNew() ? NEW_FEATURE_IDX : aFeatureIdx;
				aFile.Write(lFeatureIdxTemp);
				aOffset += 4;
			}

			// Type is optional because of PRD sharing
			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_TYPE_PRESENT))
			{
				UInt16 lShortIdx = (UInt16)aTables.mLineTypeIdxMap[aLine.GetClassification()];
				aFile.Write(lShortIdx);
				aOffset += 2;
			}

			// Write pen style
			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_STYLE_PRESENT))
			{
				// The pen index is looked up in the map filled while writing the pen table.
				UInt16 lShortIdx = (UInt16)aTables.mPenIdxMap[aLine.GetPenStyle()];
				aFile.Write(lShortIdx);
				aOffset += 2;
			}
			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_LABEL_PRESENT))
			{
				WriteLabel(aLine.GetLabel(), ref aOffset, aFile, aTables);
			}

			// Write attribs
			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_ATTR_PRESENT))
			{
				AttrValueList lAttribs = aLine.GetAttributeValuePairs();
				UInt16 lNumAttribs = (UInt16)lAttribs.Count;
				aFile.Write(lNumAttribs);
				aOffset += 2;
				for(Int32 i = 0; i < lNumAttribs; i++)
				{
					WriteLabel(lAttribs[i].Name, ref aOffset, aFile, aTables);
					WriteLabel(lAttribs[i].Value, ref aOffset, aFile, aTables);
				}
			}

			// Write variable number of points
			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_VERTICES_PRESENT))
			{
				UInt32 lNumPoints = (UInt32)aLinePoints.Count();
				aFile.Write(lNumPoints);
				aOffset += 4;
				for(Int32 i = 0; i < lNumPoints; i++)
				{
					if(aSinglePrecision)
					{
						Single lXCoord = (Single)aLinePoints.GetPoint(i).X;
						Single lYCoord = (Single)aLinePoints.GetPoint(i).Y;
						aFile.Write(lXCoord);
						aOffset += 4;
						aFile.Write(lYCoord);
						aOffset += 4;
					}
					else
					{
						Double lXCoord = aLinePoints.GetPoint(i).X;
						Double lYCoord =aLinePoints.GetPoint(i).Y;
						aFile.Write(lXCoord);
						aOffset += 8;
						aFile.Write(lYCoord);
						aOffset += 8;
					}
				}
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_FONT_PRESENT))
			{
				WriteLabel(aLine.GetLabelFont().PackedValue(), ref aOffset, aFile, aTables);
			}


			// The flags byte precedes all extended fields, which follow in the order their bits
			// are tested.
			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT))
			{
				aFile.Write((Byte)lExFlags);
				aOffset += 1;
			}

			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_ELEV_LIST_PRESENT))
			{
				// Elevation, time and look-at lists all use the vertex count, matching the sizes
				// counted per vertex.
				UInt32 lNumPoints = (UInt32)aLinePoints.Count();
				aFile.Write(lNumPoints);
				aOffset += 4;
				Single lElev = 0;
				for(Int32 i = 0; i < lNumPoints; i++)
				{
					lElev = aLinePoints.GetElev(i);
					aFile.Write(lElev);
					aOffset += 4;
				}
			}

			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_ICON_PRESENT))
			{
				// The icon is written as its byte value.
				Byte lInt8 = (Byte)aLine.GetIcon();
				aFile.Write(lInt8);
				aOffset += 1;
			}

			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_DESC_PRESENT))
			{
				WriteLabel(aLine.GetDescription(), ref aOffset, aFile, aTables);
			}

			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_TIME_LIST_PRESENT))
			{
				UInt32 lNumPoints = (UInt32)aLinePoints.Count();
				aFile.Write(lNumPoints);
				aOffset += 4;
				UInt32 lTime = 0;
				for(Int32 i = 0; i < lNumPoints; i++)
				{
					lTime = aLinePoints.GetTime(i);
					aFile.Write(lTime);
					aOffset += 4;
				}
			}

			// The look-at flags word is always written as zero.
			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_LOOKAT_LIST_PRESENT))
			{
				UInt32 lExtLookAtFlags = 0;
				aFile.Write(lExtLookAtFlags);
				aOffset += 4;
				UInt32 lNumPoints = (UInt32)aLinePoints.Count();
				aFile.Write(lNumPoints);
				aOffset += 4;
				for(Int32 i = 0; i < lNumPoints; i++)
				{
					LookAt lNext = aLinePoints.GetLookAt(i);
					aFile.Write(lNext.mCamHeading);
					aOffset += 4;
					aFile.Write(lNext.mCamPitch);
					aOffset += 4;
					aFile.Write(lNext.mTime);
					aOffset += 4;
				}
			}

			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_ALTITUDE_MODE_PRESENT))
			{
				Byte lInt8 = (Byte)aLine.GetAltitudeMode(AltitudeMode.Unspecified, false);
				aFile.Write(lInt8);
				aOffset += 1;
			}

			return BitUtils.GetBits((UInt32)lSize, 0, 23);
		}

		/// <summary>
		/// Writes one point record and advances aOffset, with the field order UnpackPoint reads.
		/// </summary>
		private static UInt32 WritePointRecord(FeaturePoint aPoint, UInt32 aFeatureIdx, Boolean aModifiedOnly, ref Int64 aOffset, BufferedFile aFile, ExportTables aTables,
            Boolean aUseGlobalCoords, Boolean aSinglePrecision, Boolean aDiscardAttributes, PackedHeader aHdr, ImageOffsetSizeMap aImageOffsetSizeMap)
		{
			ExFlags lExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
			SzFlgs lSize = GetPointRecordSize(aPoint, aModifiedOnly, aTables.mLabelTableSize, aSinglePrecision, ref lExFlags, aDiscardAttributes);
			aFile.Seek(aOffset);
			aFile.Write((UInt32)lSize);
			aOffset += 4;

			if(BitUtils.IsBitSet((UInt32)mExportHeader.mFlags, (UInt32)HdrFlgs.HDR_FLAGS_INDEX_PRESENT))
			{
				// New points store NEW_FEATURE_IDX instead of their list position.
				UInt32 lFeatureIdxTemp = aPoint.IsNew() ? NEW_FEATURE_IDX : aFeatureIdx;
				aFile.Write(lFeatureIdxTemp);
				aOffset += 4;
			}

			// Type is optional because of PRD sharing
			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_TYPE_PRESENT))
			{
				UInt16 lShortIdx = (UInt16)aTables.mPointTypeIdxMap[aPoint.GetClassification()];
				aFile.Write(lShortIdx);
				aOffset += 2;
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_STYLE_PRESENT))
			{
				// The symbol name is always written, and with aCustomMustExist true it only reuses
				// images embedded in the point pass, so its label id matches the string collected
				// there.
				WriteLabel(GetSymbolName(aPoint.GetSymbol(), aFile, aHdr, aImageOffsetSizeMap, true), ref aOffset, aFile, aTables);
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_LABEL_PRESENT))
			{
				WriteLabel(aPoint.GetLabel(), ref aOffset, aFile, aTables);
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_ATTR_PRESENT))
			{
				AttrValueList lAttribs = aPoint.GetAttributeValuePairs();
				UInt16 lNumAttribs = (UInt16)lAttribs.Count;
				aFile.Write(lNumAttribs);
				aOffset += 2;
				for(Int32 i = 0; i < lNumAttribs; i++)
				{
					WriteLabel(lAttribs[i].Name, ref aOffset, aFile, aTables);
					WriteLabel(lAttribs[i].Value, ref aOffset, aFile, aTables);
				}
			}

			// Write placement
			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_VERTICES_PRESENT))
			{
				// The native-projection position is written, not a display position.
				Point2Dd lPoint = aPoint.GetPositionNative();
				if(aSinglePrecision)
				{
					Single lXCoord = (Single)lPoint.X;
					Single lYCoord = (Single)lPoint.Y;
					aFile.Write(lXCoord);
					aOffset += 4;
					aFile.Write(lYCoord);
					aOffset += 4;
				}
				else
				{
					Double lXCoord = lPoint.X;
					Double lYCoord = lPoint.Y;
					aFile.Write(lXCoord);
					aOffset += 8;
					aFile.Write(lYCoord);
					aOffset += 8;
				}
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_FONT_PRESENT))
			{
				WriteLabel(aPoint.GetLabelFont().PackedValue(), ref aOffset, aFile, aTables);
			}

			if(BitUtils.IsBitSet((UInt32)lSize, (UInt32)SzFlgs.SZ_FLAGS_EX_FLAGS_PRESENT))
			{
				aFile.Write((Byte)lExFlags);
				aOffset += 1;
			}

			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_DESC_PRESENT))
			{
				WriteLabel(aPoint.GetDescription(), ref aOffset, aFile, aTables);
			}

			if(BitUtils.IsBitSet((Byte)lExFlags, (UInt32)ExFlags.EX_FLAGS_ALTITUDE_MODE_PRESENT))
			{
				Byte lInt8 = (Byte)aPoint.GetAltitudeMode(AltitudeMode.Unspecified, false);
				aFile.Write(lInt8);
				aOffset += 1;
			}

			return BitUtils.GetBits((UInt32)lSize, 0, 23);
		}

		/// <summary>
		/// Writes a table of image records at aOffset, followed per image by its NUL-ended name and
		/// its data. Example: two images with the table at 10000 put names from 10056; a 6-byte
		/// name there puts its 500-byte image at 10062 and the next name at 10562.
		/// </summary>
		private static void WriteAssociatedImagesToFile(BufferedFile aFile, ref Int64 aOffset, PackedHeader aHdr, StringSet aImageFilenames)
		{
			// The table offset must not have been set by an earlier call, since the header holds
			// one image table.
			exc.Assert(aHdr.mEmbeddedImageTableOffset == 0);
			aHdr.mEmbeddedImageTableOffset = (UInt64)aOffset;
			aHdr.mEmbeddedImageRecSize = PackedEmbeddedImage.SizeOf();
			aHdr.mEmbeddedImageTableNumRecs = (UInt32)aImageFilenames.Count;
			// Names and data start right after the record table.
			UInt64 lCurOffset = aHdr.mEmbeddedImageTableOffset + ((UInt64)aHdr.mEmbeddedImageRecSize * (UInt64)aHdr.mEmbeddedImageTableNumRecs);

			// Write out metadata about images
			List<PackedEmbeddedImage> lImageRecList = new List<PackedEmbeddedImage>();
			// The first loop only plans positions and writes the records; data is copied in the
			// second loop, which walks the set in the same order.
			foreach(String lImgFilename in aImageFilenames)
			{
				UInt64 lImgSize = FileSysUtils.GetFileSize(lImgFilename);
				String lJustFilename = FileSysUtils.GetFileName(lImgFilename, true);

				PackedEmbeddedImage lImageRec = new PackedEmbeddedImage();
				lImageRec.mFilenameOffset = lCurOffset;
				// Name sizes count characters plus one terminator.
				lImageRec.mFilenameSize = (UInt32)(lJustFilename.Length + 1);
				lCurOffset += lImageRec.mFilenameSize;

				lImageRec.mImageOffset = lCurOffset;
				lImageRec.mImageSize = lImgSize;
				lCurOffset += lImgSize;

				aFile.Seek(aOffset);
				lImageRec.Write(aFile);
				aOffset += PackedEmbeddedImage.SizeOf();

				lImageRecList.Add(lImageRec);
			}

			// Write out filenames and images
			Int32 x = 0;
			foreach(String lImgFilename in aImageFilenames)
			{
				exc.Assert(x < lImageRecList.Count);
				PackedEmbeddedImage lImageRec = lImageRecList[x];

				String lJustFilename = FileSysUtils.GetFileName(lImgFilename, true);
				// The second walk must give the same names as the first, or offsets would not
				// match the records already written.
				exc.Assert(lJustFilename.Length + 1 == lImageRec.mFilenameSize);
				// Each name is written at the offset planned for it in the first loop.
				Int64 lOffset = (Int64)lImageRec.mFilenameOffset;
				aFile.Seek(lOffset);
				aFile.Write(lJustFilename, true);
				lOffset += lJustFilename.Length + 1;

				// Write out image data
				try
				{
					MemoryMappedFile lFile = new MemoryMappedFile();
					if(!lFile.OpenReadOnlyFile(lImgFilename, 0))
					{
						throw new Exception(String.Format("Could not open image file: {0}", lImgFilename));
					}
					UInt64 lSizeToRead = FileSysUtils.GetFileSize(lImgFilename);

					Int64 lWritePos = lOffset;
					Int64 lReadPos = 0;
					Byte[] lByteArray = new Byte[4096];
					while(lSizeToRead > 0)
					{
						UInt32 lToCopy = Math.Min((UInt32)lByteArray.Length, (UInt32)lSizeToRead);
						lReadPos += lFile.Read(lReadPos, ref lByteArray, lToCopy);
						lSizeToRead -= lToCopy;
						aFile.Seek(lWritePos);
						aFile.Write(lByteArray);
						lWritePos += lToCopy;
					}
				}
				catch(Exception e)
				{
					// On failure the image's record is rewritten with size zero in its slot in the
					// table, so readers skip it.
					lImageRec.mImageSize = 0;	// Invalidate image record
					lOffset = (Int64)aHdr.mEmbeddedImageTableOffset + x * aHdr.mEmbeddedImageRecSize;
					aFile.Seek(lOffset);
					lImageRec.Write(aFile);
					aOffset += PackedEmbeddedImage.SizeOf();
					exc.ReportException(e);
				}
				// aOffset ends at the planned end of this image's data, or at the data start when
				// the copy failed.
				aOffset = (Int64)(lImageRec.mImageOffset + lImageRec.mImageSize);

				// Increment index
				x++;
			}
		}
		/// <summary>
		/// Writes audio exactly as images: a table of records, then each file's name and data.
		/// </summary>
		private static void WriteAssociatedAudioToFile(BufferedFile aFile, ref Int64 aOffset, PackedHeader aHdr, StringSet aAudioFilenames)
		{
			exc.Assert(aHdr.mEmbeddedAudioTableOffset == 0);
			aHdr.mEmbeddedAudioTableOffset = (UInt64)aOffset;
			aHdr.mEmbeddedAudioRecSize = PackedEmbeddedAudio.SizeOf();
			aHdr.mEmbeddedAudioTableNumRecs = (UInt32)aAudioFilenames.Count;
			UInt64 lCurOffset = aHdr.mEmbeddedAudioTableOffset + ((UInt64)aHdr.mEmbeddedAudioRecSize * (UInt64)aHdr.mEmbeddedAudioTableNumRecs);

			// Write out metadata about audio
			List<PackedEmbeddedAudio> lAudioRecList = new List<PackedEmbeddedAudio>();
			foreach(String lAudioFilename in aAudioFilenames)
			{
				UInt64 lAudioSize = FileSysUtils.GetFileSize(lAudioFilename);
				String lJustFilename = FileSysUtils.GetFileName(lAudioFilename, true);

				PackedEmbeddedAudio lAudioRec = new PackedEmbeddedAudio();
				lAudioRec.mFilenameOffset = lCurOffset;
				lAudioRec.mFilenameSize = (UInt32)(lJustFilename.Length + 1);
				lCurOffset += lAudioRec.mFilenameSize;

				lAudioRec.mAudioOffset = lCurOffset;
				lAudioRec.mAudioSize = lAudioSize;
				lCurOffset += lAudioSize;

				aFile.Seek(aOffset);
				lAudioRec.Write(aFile);
				aOffset += PackedEmbeddedAudio.SizeOf();

				lAudioRecList.Add(lAudioRec);
			}

			// Write out filenames and audio samples
			Int32 x = 0;
			foreach(String lAudioFilename in aAudioFilenames)
			{
				exc.Assert(x < lAudioRecList.Count);
				PackedEmbeddedAudio lAudioRec = lAudioRecList[x];

				String lJustFilename = FileSysUtils.GetFileName(lAudioFilename, true);
				exc.Assert(lJustFilename.Length + 1 == lAudioRec.mFilenameSize);
				Int64 lOffset = (Int64)lAudioRec.mFilenameOffset;
				aFile.Seek(lOffset);
				aFile.Write(lJustFilename, true);
				lOffset += lJustFilename.Length + 1;

				// Write out audio data
				try
				{
					MemoryMappedFile lFile = new MemoryMappedFile();
					if(!lFile.OpenReadOnlyFile(lAudioFilename, 0))
					{
						throw new Exception(String.Format("Could not open audio file: {0}", lAudioFilename));
					}
					UInt64 lSizeToRead = FileSysUtils.GetFileSize(lAudioFilename);

					Int64 lWritePos = lOffset;
					Int64 lReadPos = 0;
					Byte[] lByteArray = new Byte[4096];
					while(lSizeToRead > 0)
					{
						UInt32 lToCopy = Math.Min((UInt32)lByteArray.Length, (UInt32)lSizeToRead);
						lReadPos += lFile.Read(lReadPos, ref lByteArray, lToCopy);
						lSizeToRead -= lToCopy;
						aFile.Seek(lWritePos);
						aFile.Write(lByteArray);
						lWritePos += lToCopy;
					}
				}
				catch(Exception e)
				{
					lAudioRec.mAudioSize = 0;	// Invalidate audio record
					lOffset = (Int64)aHdr.mEmbeddedAudioTableOffset + x * aHdr.mEmbeddedAudioRecSize;
					aFile.Seek(lOffset);
					lAudioRec.Write(aFile);
					aOffset += PackedEmbeddedAudio.SizeOf();
					exc.ReportException(e);
				}
				// Same rule as images: aOffset moves to the end of this file's planned data.
				aOffset = (Int64)(lAudioRec.mAudioOffset + lAudioRec.mAudioSize);

				// Increment index
				x++;
			}
		}

		/// <summary>
		/// Writes the label id of aStr in the current id width, low byte first. Example: id 300
		/// with a 2-byte width writes 0x2C then 0x01.
		/// </summary>
		private static void WriteLabel(String aStr, ref Int64 aOffset, BufferedFile aFile, ExportTables aTables)
		{
			UInt32 lSize = GetBytesRequired(aTables.mLabelTableSize);
			// The string must have been collected before the label table was built; an unknown
			// string throws here.
			UInt32 lStrID = aTables.mLabelTable[aStr];
			aFile.Seek(aOffset);
			for(Int32 i = 0; i < lSize; i++)
			{
				Byte lByte = (Byte)lStrID;
				aFile.Write(lByte);
				lStrID >>= 8;
			}
			aOffset += lSize;
		}

		/// <summary>
		/// aFlag is a bit position, turned into a mask; SZ_FLAGS_TYPE_PRESENT at 24 sets
		/// 0x01000000.
		/// </summary>
		private static void SetSizeFlag(ref SzFlgs aFlags, SzFlgs aFlag)
		{
			aFlags |= (SzFlgs)(1L << (Int32)aFlag);
		}

		#endregion Export TelriRiaOverlay
		#endregion Private method

		#region Private Struct, Class, Enum
		#region class PackedHeader - Size=409
		/// <summary>
		/// The fixed header at offset 0 of the data. Write always emits all 409 bytes; Read accepts
		/// shorter headers by checking mSize before each later field.
		/// </summary>
		class PackedHeader
		{
			#region Constructor
			public PackedHeader()
			{
			}

			#endregion Constructor

			#region Public method
			/// <summary>
			/// Reads fields in their fixed order, each advancing aOffset by the bytes read; aSize
			/// must be at least 346.
			/// </summary>
			public void Read(MemoryMappedFile aFile, Int64 aOffset, UInt32 aSize)
			{
				exc.Assert(aSize >= 346);
				aOffset += aFile.Read(aOffset, ref mSize);
				aOffset += aFile.Read(aOffset, ref mFormatVersion);
				// Enum-typed fields are read through an integer of their stored width and cast
				// back.
				UInt32 lFlags = (UInt32)mFlags; aOffset += aFile.Read(aOffset, ref lFlags); mFlags = (HdrFlgs)lFlags;
				aOffset += aFile.Read(aOffset, ref mDescOffset);
				aOffset += aFile.Read(aOffset, ref mDescSize);
				aOffset += aFile.Read(aOffset, ref mProjOffset);
				aOffset += aFile.Read(aOffset, ref mProjSize);
				aOffset += aFile.Read(aOffset, ref mLabelTableOffset);
				aOffset += aFile.Read(aOffset, ref mLabelTableSize);
				aOffset += aFile.Read(aOffset, ref mLineStyleTableOffset);
				aOffset += aFile.Read(aOffset, ref mLineStyleTableSize);
				aOffset += aFile.Read(aOffset, ref mLineStyleTableRecSize);
				aOffset += aFile.Read(aOffset, ref mAreaStyleTableOffset);
				aOffset += aFile.Read(aOffset, ref mAreaStyleTableSize);
				aOffset += aFile.Read(aOffset, ref mAreaStyleTableRecSize);
				aOffset += aFile.Read(aOffset, ref mAreaTypeTableOffset);
				aOffset += aFile.Read(aOffset, ref mAreaTypeTableSize);
				aOffset += aFile.Read(aOffset, ref mAreaTypeTableRecSize);
				aOffset += aFile.Read(aOffset, ref mLineTypeTableOffset);
				aOffset += aFile.Read(aOffset, ref mLineTypeTableSize);
				aOffset += aFile.Read(aOffset, ref mLineTypeTableRecSize);
				aOffset += aFile.Read(aOffset, ref mPointTypeTableOffset);
				aOffset += aFile.Read(aOffset, ref mPointTypeTableSize);
				aOffset += aFile.Read(aOffset, ref mPointTypeTableRecSize);
				aOffset += aFile.Read(aOffset, ref mAreaTableOffset);
				aOffset += aFile.Read(aOffset, ref mAreaTableSize);
				aOffset += aFile.Read(aOffset, ref mLineTableOffset);
				aOffset += aFile.Read(aOffset, ref mLineTableSize);
				aOffset += aFile.Read(aOffset, ref mPointTableOffset);
				aOffset += aFile.Read(aOffset, ref mPointTableSize);
				aOffset += aFile.Read(aOffset, ref mRasterRowCount);
				aOffset += aFile.Read(aOffset, ref mRasterColCount);
				aOffset += aFile.Read(aOffset, ref mRasterRowWidthBytes);
				aOffset += aFile.Read(aOffset, ref mBitsPerPixel);
				aOffset += aFile.Read(aOffset, ref mRasterLeft);
				aOffset += aFile.Read(aOffset, ref mRasterTop);
				aOffset += aFile.Read(aOffset, ref mRasterRight);
				aOffset += aFile.Read(aOffset, ref mRasterBottom);
				aOffset += aFile.Read(aOffset, ref mPaletteOffset);
				aOffset += aFile.Read(aOffset, ref mPaletteRecSize);
				aOffset += aFile.Read(aOffset, ref mPaletteSize);
				aOffset += aFile.Read(aOffset, ref mRasterOffset);
				aOffset += aFile.Read(aOffset, ref mRasterSize);
				aOffset += aFile.Read(aOffset, ref mElevPrecision);
				Int16 lElevUnits = (Int16)mElevUnits; aOffset += aFile.Read(aOffset, ref lElevUnits); mElevUnits = (Unit)lElevUnits;
				Byte lElevFormat = (Byte)mElevFormat; aOffset += aFile.Read(aOffset, ref lElevFormat); mElevFormat = (ElevFormat)lElevFormat;
				aOffset += aFile.Read(aOffset, ref mElevMissingValue);
				aOffset += aFile.Read(aOffset, ref mElevMinVal);
				aOffset += aFile.Read(aOffset, ref mElevMaxVal);
				aOffset += aFile.Read(aOffset, ref mViewShedParamsOffset);
				aOffset += aFile.Read(aOffset, ref mViewShedParamsSize);
				aOffset += aFile.Read(aOffset, ref mEmbeddedSymbolSize);
				UInt32 lRasterFlags = (UInt32)mRasterTypeFlags; aOffset += aFile.Read(aOffset, ref lRasterFlags); mRasterTypeFlags = (RasterTypeFlags)lRasterFlags;
				aOffset += aFile.Read(aOffset, ref mEmbeddedImageTableOffset);
				aOffset += aFile.Read(aOffset, ref mEmbeddedImageTableNumRecs);
				aOffset += aFile.Read(aOffset, ref mEmbeddedImageRecSize);
				aOffset += aFile.Read(aOffset, ref mLidarTableOffset);
				aOffset += aFile.Read(aOffset, ref mLidarTableSize);
				aOffset += aFile.Read(aOffset, ref mLidarGroupRecSize);
				aOffset += aFile.Read(aOffset, ref mLidarNumGroups);
				aOffset += aFile.Read(aOffset, ref mLidarPointOffset[0]);
				aOffset += aFile.Read(aOffset, ref mLidarPointOffset[1]);
				aOffset += aFile.Read(aOffset, ref mLidarPointOffset[2]);
				aOffset += aFile.Read(aOffset, ref mLidarPointScale[0]);
				aOffset += aFile.Read(aOffset, ref mLidarPointScale[1]);
				aOffset += aFile.Read(aOffset, ref mLidarPointScale[2]);
				aOffset += aFile.Read(aOffset, ref mTextureTableOffset);
				aOffset += aFile.Read(aOffset, ref mTextureTableSize);
				aOffset += aFile.Read(aOffset, ref mMeshTableOffset);
				aOffset += aFile.Read(aOffset, ref mMeshTableSize);
				aOffset += aFile.Read(aOffset, ref mRasterSize64);
				// A shorter header leaves later fields at their defaults; a 384-byte header reads
				// mSystemCodePage but not mModelHeightUnits.
				if(mSize >= 350) { aOffset += aFile.Read(aOffset, ref mCodePage); }
				if(mSize >= 358) { aOffset += aFile.Read(aOffset, ref mExtraMetadataListOffset); }
				if(mSize >= 362) { aOffset += aFile.Read(aOffset, ref mExtraMetadataListSize); }
				if(mSize >= 370) { aOffset += aFile.Read(aOffset, ref mModelTableOffset); }
				if(mSize >= 378) { aOffset += aFile.Read(aOffset, ref mModelTableSize); }
				if(mSize >= 380) { Int16 lDatumCode = (Int16)mDatumCode; aOffset += aFile.Read(aOffset, ref lDatumCode); mDatumCode = (Datum)lDatumCode; }
				if(mSize >= 384) { aOffset += aFile.Read(aOffset, ref mSystemCodePage); }
				if(mSize >= 385) { SByte lModelHeightUnits = (SByte)mModelHeightUnits; aOffset += aFile.Read(aOffset, ref lModelHeightUnits); mModelHeightUnits = (ElevUnits)lModelHeightUnits; }
				if(mSize >= 387) { aOffset += aFile.Read(aOffset, ref mBandCount); }
				if(mSize >= 388) { aOffset += aFile.Read(aOffset, ref mPixelTransFlags); }
				if(mSize >= 389) { aOffset += aFile.Read(aOffset, ref mBandValType); }
				if(mSize >= 393) { aOffset += aFile.Read(aOffset, ref mExportRestrictions); }
				// The three audio fields arrive together and only with a full 409-byte header.
				if(mSize >= 409)
				{
					aOffset += aFile.Read(aOffset, ref mEmbeddedAudioTableOffset);
					aOffset += aFile.Read(aOffset, ref mEmbeddedAudioTableNumRecs);
					aOffset += aFile.Read(aOffset, ref mEmbeddedAudioRecSize);
				}
			}

			/// <summary>
			/// Writes every field in the same order Read consumes them, so the output is always the
			/// full layout.
			/// </summary>
			public void Write(BufferedFile aFile)
			{
				aFile.Write(mSize);
				aFile.Write(mFormatVersion);
				UInt32 lFlags = (UInt32)mFlags; aFile.Write(lFlags);
				aFile.Write(mDescOffset);
				aFile.Write(mDescSize);
				aFile.Write(mProjOffset);
				aFile.Write(mProjSize);
				aFile.Write(mLabelTableOffset);
				aFile.Write(mLabelTableSize);
				aFile.Write(mLineStyleTableOffset);
				aFile.Write(mLineStyleTableSize);
				aFile.Write(mLineStyleTableRecSize);
				aFile.Write(mAreaStyleTableOffset);
				aFile.Write(mAreaStyleTableSize);
				aFile.Write(mAreaStyleTableRecSize);
				aFile.Write(mAreaTypeTableOffset);
				aFile.Write(mAreaTypeTableSize);
				aFile.Write(mAreaTypeTableRecSize);
				aFile.Write(mLineTypeTableOffset);
				aFile.Write(mLineTypeTableSize);
				aFile.Write(mLineTypeTableRecSize);
				aFile.Write(mPointTypeTableOffset);
				aFile.Write(mPointTypeTableSize);
				aFile.Write(mPointTypeTableRecSize);
				aFile.Write(mAreaTableOffset);
				aFile.Write(mAreaTableSize);
				aFile.Write(mLineTableOffset);
				aFile.Write(mLineTableSize);
				aFile.Write(mPointTableOffset);
				aFile.Write(mPointTableSize);
				aFile.Write(mRasterRowCount);
				aFile.Write(mRasterColCount);
				aFile.Write(mRasterRowWidthBytes);
				aFile.Write(mBitsPerPixel);
				aFile.Write(mRasterLeft);
				aFile.Write(mRasterTop);
				aFile.Write(mRasterRight);
				aFile.Write(mRasterBottom);
				aFile.Write(mPaletteOffset);
				aFile.Write(mPaletteRecSize);
				aFile.Write(mPaletteSize);
				aFile.Write(mRasterOffset);
				aFile.Write(mRasterSize);
				aFile.Write(mElevPrecision);
				Int16 lElevUnits = (Int16)mElevUnits; aFile.Write(lElevUnits);
				Byte lElevFormat = (Byte)mElevFormat; aFile.Write(lElevFormat);
				aFile.Write(mElevMissingValue);
				aFile.Write(mElevMinVal);
				aFile.Write(mElevMaxVal);
				aFile.Write(mViewShedParamsOffset);
				aFile.Write(mViewShedParamsSize);
				aFile.Write(mEmbeddedSymbolSize);
				UInt32 lRasterFlags = (UInt32)mRasterTypeFlags; aFile.Write(lRasterFlags);
				aFile.Write(mEmbeddedImageTableOffset);
				aFile.Write(mEmbeddedImageTableNumRecs);
				aFile.Write(mEmbeddedImageRecSize);
				aFile.Write(mLidarTableOffset);
				aFile.Write(mLidarTableSize);
				aFile.Write(mLidarGroupRecSize);
				aFile.Write(mLidarNumGroups);
				aFile.Write(mLidarPointOffset[0]);
				aFile.Write(mLidarPointOffset[1]);
				aFile.Write(mLidarPointOffset[2]);
				aFile.Write(mLidarPointScale[0]);
				aFile.Write(mLidarPointScale[1]);
				aFile.Write(mLidarPointScale[2]);
				aFile.Write(mTextureTableOffset);
				aFile.Write(mTextureTableSize);
				aFile.Write(mMeshTableOffset);
				aFile.Write(mMeshTableSize);
				aFile.Write(mRasterSize64);
				aFile.Write(mCodePage);
				aFile.Write(mExtraMetadataListOffset);
				aFile.Write(mExtraMetadataListSize);
				aFile.Write(mModelTableOffset);
				aFile.Write(mModelTableSize);
				Int16 lDatumCode = (Int16)mDatumCode; aFile.Write(lDatumCode);
				aFile.Write(mSystemCodePage);
				SByte lModelHeightUnits = (SByte)mModelHeightUnits; aFile.Write(lModelHeightUnits);
				aFile.Write(mBandCount);
				aFile.Write(mPixelTransFlags);
				aFile.Write(mBandValType);
				aFile.Write(mExportRestrictions);
				aFile.Write(mEmbeddedAudioTableOffset);
				aFile.Write(mEmbeddedAudioTableNumRecs);
				aFile.Write(mEmbeddedAudioRecSize);
			}

			/// <summary>
			/// Must equal the bytes Write emits; Export stores it in mSize and places the
			/// description right after.
			/// </summary>
			public static UInt32 SizeOf()
			{
				return 409;
			}

			#endregion Public method

			#region Attribute
			/// <summary>
			/// Read uses this to decide which trailing fields exist.
			/// </summary>
			public UInt16 mSize;					// size of this header structure
			public UInt16 mFormatVersion;		// version 1

			/// <summary>
			/// Bits here are positions from HdrFlgs, with the altitude mode in the three bits
			/// starting at position 5.
			/// </summary>
			public HdrFlgs mFlags;

			// Description
			public UInt32 mDescOffset;
			public UInt32 mDescSize;
			// Projection
			public UInt32 mProjOffset;
			public UInt32 mProjSize;
			// Label Table
			public UInt32 mLabelTableOffset;
			public UInt32 mLabelTableSize;
			// Line style table
			public UInt32 mLineStyleTableOffset;
			public UInt32 mLineStyleTableSize;
			public UInt32 mLineStyleTableRecSize;
			// Area style table
			public UInt32 mAreaStyleTableOffset;
			public UInt32 mAreaStyleTableSize;
			public UInt32 mAreaStyleTableRecSize;
			// Area type table
			public UInt32 mAreaTypeTableOffset;
			public UInt32 mAreaTypeTableSize;
			public UInt32 mAreaTypeTableRecSize;
			// Line type table
			public UInt32 mLineTypeTableOffset;
			public UInt32 mLineTypeTableSize;
			public UInt32 mLineTypeTableRecSize;
			// Point type table
			public UInt32 mPointTypeTableOffset;
			public UInt32 mPointTypeTableSize;
			public UInt32 mPointTypeTableRecSize;
			// Area table
			public UInt32 mAreaTableOffset;
			public UInt32 mAreaTableSize;
			// Line table
			public UInt32 mLineTableOffset;
			public UInt32 mLineTableSize;
			// Point table
			public UInt32 mPointTableOffset;
			public UInt32 mPointTableSize;

			// Raster/Elev. Info
			public UInt32 mRasterRowCount;
			public UInt32 mRasterColCount;
			public UInt32 mRasterRowWidthBytes;
			public Byte mBitsPerPixel;
			public Double mRasterLeft;
			public Double mRasterTop;
			public Double mRasterRight;
			public Double mRasterBottom;
			public UInt32 mPaletteOffset;
			public UInt32 mPaletteRecSize;
			public UInt32 mPaletteSize;
			public UInt32 mRasterOffset;
			public UInt32 mRasterSize;    // Size is less than 2 ^ 32 = 4 Gb, as only smaller files could be multi - planed

			public Double mElevPrecision;
			public Unit mElevUnits;    // The units of the elevation data (always meters)
			public ElevFormat mElevFormat;
			public Single mElevMissingValue, mElevMinVal, mElevMaxVal;

			public UInt32 mViewShedParamsOffset;
			public UInt32 mViewShedParamsSize;
			/// <summary>
			/// Bytes of point-symbol images placed between the projection and the label table.
			/// </summary>
			public UInt32 mEmbeddedSymbolSize;

			// v4 format additions
			public RasterTypeFlags mRasterTypeFlags;      // no attributes in v2 or earlier

			// v5 format additions
			public UInt64 mEmbeddedImageTableOffset;
			public UInt32 mEmbeddedImageTableNumRecs;
			public UInt32 mEmbeddedImageRecSize;

			// New LIDAR fields starting with v7...
			public UInt64 mLidarTableOffset;  // Always a multiple of 8
			public UInt64 mLidarTableSize;
			public UInt16 mLidarGroupRecSize;  // Size of lidar group info records
			public UInt32 mLidarNumGroups;    // Also the number of slice records
			public Double[] mLidarPointOffset = new Double[3];// Values subtracted from 3D points before saving
			public Double[] mLidarPointScale = new Double[3];	// Values multiplied to 3D points (after offset adjustment) before saving

			// New Textures and 3D meshes fields starting with v12...
			public UInt64 mTextureTableOffset;
			public UInt64 mTextureTableSize;
			public UInt64 mMeshTableOffset;
			public UInt64 mMeshTableSize;

			// version 13
			public UInt64 mRasterSize64;
			/// <summary>
			/// -1 means no code page; a value of 0 is treated as absent by Load.
			/// </summary>
			public Int32 mCodePage;
			public UInt64 mExtraMetadataListOffset;
			public UInt32 mExtraMetadataListSize;
			public UInt64 mModelTableOffset;
			public UInt64 mModelTableSize;
			public Datum mDatumCode;

			// version 14
			public Int32 mSystemCodePage;
			public ElevUnits mModelHeightUnits;
			public UInt16 mBandCount;
			public Byte mPixelTransFlags;
			public Byte mBandValType;
			public UInt32 mExportRestrictions;

			// New/updated audio fields starting with v15
			public UInt64 mEmbeddedAudioTableOffset;
			public UInt32 mEmbeddedAudioTableNumRecs;
			public UInt32 mEmbeddedAudioRecSize;
			#endregion Attribute
		}
		#endregion class PackedHeader
		#region class PackedLineStyle - Size=20
		/// <summary>
		/// A 20-byte pen style record; Read insists on the exact size.
		/// </summary>
		class PackedLineStyle
		{
			#region Constructor
			public PackedLineStyle()
			{
			}
			#endregion Constructor

			#region Public method
			public void Read(MemoryMappedFile aFile, Int64 aOffset, UInt32 aSize)
			{
				exc.Assert(aSize == SizeOf());
				aOffset += aFile.Read(aOffset, ref mPackedStyle);
				aOffset += aFile.Read(aOffset, ref mPackedExtraFlags);
				aOffset += aFile.Read(aOffset, ref mFixedWidthMeters);
				aOffset += mBgPenColor.Read(aFile, aOffset);
				aOffset += aFile.Read(aOffset, ref mBgPenWidth);
			}

			public void Write(BufferedFile aFile)
			{
				aFile.Write(mPackedStyle);
				aFile.Write(mPackedExtraFlags);
				aFile.Write(mFixedWidthMeters);
				mBgPenColor.Write(aFile);
				aFile.Write(mBgPenWidth);
			}

			public static UInt32 SizeOf()
			{
				return 20;
			}
			#endregion Public method

			#region Attribute
			public UInt32 mPackedStyle;
			public UInt32 mPackedExtraFlags;
			public Single mFixedWidthMeters;
			public Color mBgPenColor;
			public UInt32 mBgPenWidth;
			#endregion Attribute
		}
		#endregion class PackedLineStyle
		#region class PackedAreaStyle - Size=44
		/// <summary>
		/// A 44-byte area style record holding border pen and fill brush; the custom fill fields
		/// are set only for custom fills.
		/// </summary>
		class PackedAreaStyle
		{
			#region Constructor
			public PackedAreaStyle()
			{
			}
			#endregion Constructor

			#region Public method
			public void Read(MemoryMappedFile aFile, Int64 aOffset, UInt32 aSize)
			{
				exc.Assert(aSize == SizeOf());
				aOffset += aFile.Read(aOffset, ref mPackedBorderStyle);
				aOffset += aFile.Read(aOffset, ref mPackedFillStyle);
				aOffset += aFile.Read(aOffset, ref mPackedBorderFlags);
				aOffset += aFile.Read(aOffset, ref mPackedFillFlags);
				aOffset += aFile.Read(aOffset, ref mCustomFillLabelId);
				aOffset += aFile.Read(aOffset, ref mCustomFillFileLabelId);
				aOffset += aFile.Read(aOffset, ref mCustomImageOffset);
				aOffset += aFile.Read(aOffset, ref mCustomImageSize);
				aOffset += aFile.Read(aOffset, ref mBorderFixedWidthMeters);
				aOffset += mBorderBgPenColor.Read(aFile, aOffset);
				aOffset += aFile.Read(aOffset, ref mBorderBgPenWidth);
			}

			public void Write(BufferedFile aFile)
			{
				aFile.Write(mPackedBorderStyle);
				aFile.Write(mPackedFillStyle);
				aFile.Write(mPackedBorderFlags);
				aFile.Write(mPackedFillFlags);
				aFile.Write(mCustomFillLabelId);
				aFile.Write(mCustomFillFileLabelId);
				aFile.Write(mCustomImageOffset);
				aFile.Write(mCustomImageSize);
				aFile.Write(mBorderFixedWidthMeters);
				mBorderBgPenColor.Write(aFile);
				aFile.Write(mBorderBgPenWidth);
			}

			public static UInt32 SizeOf()
			{
				return 44;
			}
			#endregion Public method

			#region Attribute
			public UInt32 mPackedBorderStyle;
			public UInt32 mPackedFillStyle;
			public UInt32 mPackedBorderFlags;
			public UInt32 mPackedFillFlags;

			/// <summary>
			/// Label ids of the custom fill's name and image file, with the embedded image's offset
			/// and size.
			/// </summary>
			public UInt32 mCustomFillLabelId;
			public UInt32 mCustomFillFileLabelId;
			public UInt32 mCustomImageOffset;
			public UInt32 mCustomImageSize;

			public Single mBorderFixedWidthMeters;
			public Color mBorderBgPenColor;
			public UInt32 mBorderBgPenWidth;
			#endregion Attribute
		}
		#endregion class PackedAreaStyle
		#region class PackedPointType - Size=12
		/// <summary>
		/// A 12-byte point type: label ids of description, symbol name and font.
		/// </summary>
		class PackedPointType
		{
			#region Constructor
			public PackedPointType()
			{
			}
			#endregion Constructor

			#region Public method
			public void Read(MemoryMappedFile aFile, Int64 aOffset, UInt32 aSize)
			{
				exc.Assert(aSize == SizeOf());
				aOffset += aFile.Read(aOffset, ref mLabelId);
				aOffset += aFile.Read(aOffset, ref mSymbolLabelId);
				aOffset += aFile.Read(aOffset, ref mFontLabelId);
			}

			public void Write(BufferedFile aFile)
			{
				aFile.Write(mLabelId);
				aFile.Write(mSymbolLabelId);
				aFile.Write(mFontLabelId);
			}

			public static UInt32 SizeOf()
			{
				return 12;
			}
			#endregion Public method

			#region Attribute
			public UInt32 mLabelId;
			public UInt32 mSymbolLabelId;
			public UInt32 mFontLabelId;
			#endregion Attribute
		}
		#endregion class PackedPointType
		#region class PackedLineType - Size=12
		/// <summary>
		/// A 12-byte line type: description label id, index into the pen table and font label id.
		/// </summary>
		class PackedLineType
		{
			#region Constructor
			public PackedLineType()
			{
			}
			#endregion Constructor

			#region Public method
			public void Read(MemoryMappedFile aFile, Int64 aOffset, UInt32 aSize)
			{
				exc.Assert(aSize == SizeOf());
				aOffset += aFile.Read(aOffset, ref mLabelId);
				aOffset += aFile.Read(aOffset, ref mLineStyleIdx);
				aOffset += aFile.Read(aOffset, ref mFontLabelId);
			}

			public void Write(BufferedFile aFile)
			{
				aFile.Write(mLabelId);
				aFile.Write(mLineStyleIdx);
				aFile.Write(mFontLabelId);
			}

			public static UInt32 SizeOf()
			{
				return 12;
			}
			#endregion Public method

			#region Attribute
			public UInt32 mLabelId;
			public UInt32 mLineStyleIdx;
			public UInt32 mFontLabelId;
			#endregion Attribute
		}
		#endregion class PackedLineType
		#region class PackedAreaType - Size=12
		/// <summary>
		/// A 12-byte area type: description label id, index into the area style table and font
		/// label id.
		/// </summary>
		class PackedAreaType
		{
			#region Constructor
			public PackedAreaType()
			{
			}
			#endregion Constructor

			#region Public method
			public void Read(MemoryMappedFile aFile, Int64 aOffset, UInt32 aSize)
			{
				exc.Assert(aSize == SizeOf());
				aOffset += aFile.Read(aOffset, ref mLabelId);
				aOffset += aFile.Read(aOffset, ref mAreaStyleIdx);
				aOffset += aFile.Read(aOffset, ref mFontLabelId);
			}

			public void Write(BufferedFile aFile)
			{
				aFile.Write(mLabelId);
				aFile.Write(mAreaStyleIdx);
				aFile.Write(mFontLabelId);
			}

			public static UInt32 SizeOf()
			{
				return 12;
			}
			#endregion Public method

			#region Attribute
			public UInt32 mLabelId;
			public UInt32 mAreaStyleIdx;
			public UInt32 mFontLabelId;
			#endregion Attribute
		}
		#endregion class PackedAreaType
		#region class PackedEmbeddedImage - Size=28
		/// <summary>
		/// A 28-byte record locating one embedded image and its name, with offsets relative to the
		/// data start.
		/// </summary>
		class PackedEmbeddedImage
		{
			#region Constructor
			public PackedEmbeddedImage()
			{
			}
			#endregion Constructor

			#region Public method
			public void Read(MemoryMappedFile aFile, Int64 aOffset, UInt32 aSize)
			{
				exc.Assert(aSize == SizeOf());
				aOffset += aFile.Read(aOffset, ref mImageOffset);
				aOffset += aFile.Read(aOffset, ref mImageSize);
				aOffset += aFile.Read(aOffset, ref mFilenameOffset);
				aOffset += aFile.Read(aOffset, ref mFilenameSize);
			}

			public void Write(BufferedFile aFile)
			{
				aFile.Write(mImageOffset);
				aFile.Write(mImageSize);
				aFile.Write(mFilenameOffset);
				aFile.Write(mFilenameSize);
			}

			public static UInt32 SizeOf()
			{
				return 28;
			}
			#endregion Public method

			#region Attribute
			public UInt64 mImageOffset;
			public UInt64 mImageSize;
			public UInt64 mFilenameOffset;
			public UInt32 mFilenameSize;
			#endregion Attribute
		}
		#endregion class PackedEmbeddedImage
		#region class PackedEmbeddedAudio - Size=28
		/// <summary>
		/// Same layout as the image record, for audio.
		/// </summary>
		class PackedEmbeddedAudio
		{
			#region Constructor
			public PackedEmbeddedAudio()
			{
			}
			#endregion Constructor

			#region Public method
			public void Read(MemoryMappedFile aFile, Int64 aOffset, UInt32 aSize)
			{
				exc.Assert(aSize == SizeOf());
				aOffset += aFile.Read(aOffset, ref mAudioOffset);
				aOffset += aFile.Read(aOffset, ref mAudioSize);
				aOffset += aFile.Read(aOffset, ref mFilenameOffset);
				aOffset += aFile.Read(aOffset, ref mFilenameSize);
			}

			public void Write(BufferedFile aFile)
			{
				aFile.Write(mAudioOffset);
				aFile.Write(mAudioSize);
				aFile.Write(mFilenameOffset);
				aFile.Write(mFilenameSize);
			}

			public static UInt32 SizeOf()
			{
				return 28;
			}
			#endregion Public method

			#region Attribute
			public UInt64 mAudioOffset;
			public UInt64 mAudioSize;
			public UInt64 mFilenameOffset;
			public UInt32 mFilenameSize;
			#endregion Attribute
		}
		#endregion class PackedEmbeddedAudio
		#region class UnPackedPoint
		/// <summary>
		/// Holds one point record's fields while it is unpacked; defaults stand for fields the
		/// record omits.
		/// </summary>
		class UnPackedPoint
		{
			#region Constructor
			public UnPackedPoint()
			{
				mFlagsSize = SzFlgs.SZ_FLAGS_FEATURE_SIZE;
				// NEW_FEATURE_IDX remains when the header has no index field.
				mFeatureIdx = NEW_FEATURE_IDX;
				mSymbol = PointSymbolType.NotSpecified;
				mType = FeatureClass.PointFeatureClass.PFC_UNKNOWN;
				// -1 means no label or description string index.
				mLabelIdx = -1;
				mDescIdx = -1;
				mAttrValIdxList = new AttrValueIdxList();
				mFont = new UIFactory.Font();
				mExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
				mAltitudeMode = 0;
			}

			#endregion Constructor

			#region Attribute
			public SzFlgs mFlagsSize;
			public UInt32 mFeatureIdx;
			public FeatureClass.PointFeatureClass mType;

			public PointSymbolType mSymbol;

			public Int32 mLabelIdx, mDescIdx;
			public AttrValueIdxList mAttrValIdxList;

			public Point2Dd mVertex;

			public UIFactory.Font mFont;

			public ExFlags mExFlags;
			public Byte mAltitudeMode;
			#endregion Attribute
		}
		#endregion class UnPackedPoint
		#region class UnPackedLine
		/// <summary>
		/// Holds one line record's fields during unpacking; lists start empty so absent fields
		/// leave them so.
		/// </summary>
		class UnPackedLine
		{
			#region Constructor
			public UnPackedLine()
			{
				mFlagsSize = SzFlgs.SZ_FLAGS_FEATURE_SIZE;
				mFeatureIdx = NEW_FEATURE_IDX;
				mType = FeatureClass.LineFeatureClass.LFC_UNKNOWN;
				mStyle = null;
				mLabelIdx = -1;
				mDescIdx = -1;
				mAttrValIdxList = new AttrValueIdxList();
				mFont = new UIFactory.Font();
				mVertices = new PolyPoint();
				mElevList = new ElevList();
				mTimeList = new TimeList();
				mLookAtList = new LookAtList();
				mExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
				mIcon = IconType.None;
				mAltitudeMode = 0;
			}
			#endregion Constructor

			#region Attribute
			public SzFlgs mFlagsSize;
			public UInt32 mFeatureIdx;
			public FeatureClass.LineFeatureClass mType;
			/// <summary>
			/// Stays null when the record has no style index.
			/// </summary>
			public UIFactory.Pen mStyle;

			public Int32 mLabelIdx, mDescIdx;
			public AttrValueIdxList mAttrValIdxList;

			public PolyPoint mVertices;

			public UIFactory.Font mFont;

			public ExFlags mExFlags;
			public ElevList mElevList;
			public TimeList mTimeList;
			public LookAtList mLookAtList;
			public IconType mIcon;
			public Byte mAltitudeMode;
			#endregion Attribute
		}
		#endregion class UnPackedLine
		#region class UnPackedArea
		/// <summary>
		/// Holds one area or island record's fields during unpacking.
		/// </summary>
		class UnPackedArea
		{
			#region Constructor
			public UnPackedArea()
			{
				mFlagsSize = SzFlgs.SZ_FLAGS_FEATURE_SIZE;
				mFeatureIdx = NEW_FEATURE_IDX;
				// NEW_ISLAND_IDX remains unless an island record supplies its parent index.
				mIslandIdx = NEW_ISLAND_IDX;
				mType = FeatureClass.AreaFeatureClass.AFC_UNKNOWN;
				mLabelIdx = -1;
				mDescIdx = -1;
				mAttrValIdxList = new AttrValueIdxList();
				mVertices = new PolyPoint();
				mFont = new UIFactory.Font();
				mGroupId = NEW_FEATURE_IDX;
				mExFlags = ExFlags.EX_FLAGS_ELEV_LIST_PRESENT;
				mElevList = new ElevList();
				mAltitudeMode = 0;
				mExtrusionMode = 0;
			}
			#endregion Constructor

			#region Attribute
			public SzFlgs mFlagsSize;
			public UInt32 mFeatureIdx;
			public UInt16 mIslandIdx;
			public FeatureClass.AreaFeatureClass mType;
			public FeatureArea.AreaStyle mStyle;

			public Int32 mLabelIdx, mDescIdx;
			public UInt32 mGroupId;
			public AttrValueIdxList mAttrValIdxList;

			public PolyPoint mVertices;

			public UIFactory.Font mFont;

			public ExFlags mExFlags;
			public ElevList mElevList;
			public Byte mAltitudeMode, mExtrusionMode;
			#endregion Attribute
		}
		#endregion class UnPackedArea
		#region enum SzFlgs : UInt32, HdrFlgs : UInt32, Feature.PointListFlags : UInt32
		/// <summary>
		/// Values are bit positions within a record's first word; only the size occupies a range,
		/// the low 23 bits.
		/// </summary>
		private enum SzFlgs : UInt32
		{
			/// <summary>
			/// The size takes bits 0 to 22, so a record holds at most 2^23 - 1 bytes.
			/// </summary>
			SZ_FLAGS_FEATURE_SIZE			= 0,  // 23 bits
			SZ_FLAGS_DELETED					= 23,
			SZ_FLAGS_TYPE_PRESENT			= 24,
			SZ_FLAGS_STYLE_PRESENT			= 25,
			SZ_FLAGS_LABEL_PRESENT			= 26,
			SZ_FLAGS_ATTR_PRESENT			= 27,
			SZ_FLAGS_VERTICES_PRESENT		= 28,
			SZ_FLAGS_IS_ISLAND				= 29,
			SZ_FLAGS_FONT_PRESENT			= 30,
			SZ_FLAGS_EX_FLAGS_PRESENT		= 31,

			/// <summary>
			/// The *_BITS members give field widths; this class reads and writes the bits by
			/// position and width directly.
			/// </summary>
			SZ_FLAGS_FEATURE_SIZE_BITS		= 23,
			SZ_FLAGS_DELETED_BITS			= 1,
			SZ_FLAGS_TYPE_PRESENT_BITS		= 1,
			SZ_FLAGS_STYLE_PRESENT_BITS	= 1,
			SZ_FLAGS_LABEL_PRESENT_BITS	= 1,
			SZ_FLAGS_ATTR_PRESENT_BITS		= 1,
			SZ_FLAGS_VERTICES_PRESENT_BITS = 1,
			SZ_FLAGS_IS_ISLAND_BITS		= 1,
			SZ_FLAGS_FONT_PRESENT_BITS		= 1,
			SZ_fLAGS_EX_FLAGS_PRESENT_BITS	= 1
		}

		/// <summary>
		/// Values are bit positions in the header flags word; the altitude mode takes three bits
		/// from position 5.
		/// </summary>
		private enum HdrFlgs : UInt32
		{
			HDR_FLAGS_INDEX_PRESENT					= 0,
			HDR_FLAGS_IS_RASTER_MASK				= 1,
			HDR_FLAGS_IS_ELEV_GRID					= 2,
			HDR_FLAGS_SINGLE_PRECISION				= 3,
			HDR_FLAGS_NEW_ISLANDS_FIXED			= 4,		// This was always set even on v9, but islands/triangulations weren't saved. On v10 we must fix them. Furthermore all islands are now always saved.
			/// <summary>
			/// Bits 5 to 7 hold the altitude mode, so the next field starts at 8.
			/// </summary>
			HDR_FLAGS_ALTITUDE_MODE					= 5,
			HDR_FLAGS_MODEL_PLACEMENT_MODE		= 8,
			HDR_FLAGS_IS_LIDAR_SORTED				= 10,
			HDR_FLAGS_LIDAR_GPS_TIME_ADJ_STD		= 11,			// this flag states whether the lTime field of the XYZ->2 data is slightly shifted
																//  1e9 the lidar lTime range from its coordinates which are stored in the GPSWeek range
			HDR_FLAGS_FEATURES_INCL_TIMESTAMP	= 12,
			HDR_FLAGS_IS_LABEL_LAYER				= 13,

			HDR_FLAGS_INDEX_PRESENT_BITS				= 1,
			HDR_FLAGS_IS_RASTER_MASK_BITS				= 1,
			HDR_FLAGS_IS_ELEV_GRID_BITS				= 1,
			HDR_FLAGS_SINGLE_PRECISION_BITS		= 1,
			HDR_FLAGS_NEW_ISLANDS_FIXED_BITS		= 1,
			HDR_FLAGS_ALTITUDE_MODE_BITS			= 3,
			HDR_FLAGS_MODEL_PLACEMENT_MODE_BITS	= 2,
			HDR_FLAGS_FEATURES_INCL_TIMESTAMP_BITS	= 1,
			HDR_FLAGS_IS_LABEL_LAYER_BITS			= 1,
		}

		/// <summary>
		/// Unlike the position enums, these values are masks.
		/// </summary>
		private enum RasterTypeFlags : UInt32
		{
			Image				= 0x00000001,
			ElevGrid			= 0x00000002,
			Density			= 0x00000004,
			Roughness		= 0x00000008,
			ViewShed			= 0x00000010,
			LandCover		= 0x00000020,
			PowerGrid		= 0x00000040,
			Count				= 0x00000080,
			Intensity		= 0x00000100,
			NDVI				= 0x00000200,
			NDWI				= 0x00000400,
			NoWaterMask		= 0x000000EC
		};

		/// <summary>
		/// Handle extended flags
		/// </summary>
		private enum ExFlags : byte
		{
			/// <summary>
			/// Values are bit positions within the one-byte extended flags; a raw value ORed in
			/// unshifted sets the bit at its own binary value, 4 setting position 2.
			/// </summary>
			EX_FLAGS_ELEV_LIST_PRESENT						= 0,
			EX_FLAGS_ICON_PRESENT							= 1,	// Line Flags
			EX_FLAGS_DESC_PRESENT							= 2,
			EX_FLAGS_TIME_LIST_PRESENT						= 3,	// Line Flags
			EX_FLAGS_GROUP_ID_PRESENT						= 4,    // Area Flags
			EX_FLAGS_ALTITUDE_MODE_PRESENT				= 5,	// Area and Lines Flags
			EX_FLAGS_EXTRUSION_MODE_PRESENT				= 6,
			EX_FLAGS_LOOKAT_LIST_PRESENT					= 7,	// Line Flags

			EX_FLAGS_ELEV_LIST_PRESENT_BITS				= 1,
			EX_FLAGS_ICON_PRESENT_BITS						= 1,
			EX_FLAGS_DESC_PRESENT_BITS						= 1,
			EX_FLAGS_TIME_LIST_PRESENT_BITS				= 1,
			EX_FLAGS_GROUP_ID_PRESENT_BITS				= 1,
			EX_FLAGS_ALTITUDE_MODE_PRESENT_BITS			= 3,
			EX_FLAGS_EXTRUSION_MODE_PRESENT_BITS		= 2,
			EX_FLAGS_LOOKAT_LIST_PRESENT_BITS			= 1,

			/// <summary>
			/// Point extended flags reuse positions from 0 to 4 with other meanings.
			/// </summary>
			EX_POINT_FLAGS_MODEL_PRESENT							= 0,
			EX_POINT_FLAGS_MODEL_PLACEMENT_MODE_PRESENT	= 1,
			EX_POINT_FLAGS_IS_LABEL									= 3,
			EX_POINT_FLAGS_LABEL_FEAT_TYPE						= 4,

			EX_POINT_FLAGS_MODEL_PRESENT_BITS						= 1,
			EX_POINT_FLAGS_MODEL_PLACEMENT_MODE_BITS			= 2,
			EX_POINT_FLAGS_IS_LABEL_BITS							= 1,
			EX_POINT_FLAGS_LABEL_FEAT_TYPE_BITS					= 2,
		}

		/// <summary>
		/// Only the float format is defined, so ELEV_FMT_NUM_FORMATS is 1.
		/// </summary>
		private enum ElevFormat : byte
		{
			ELEV_FMT_FLOAT		= 0,

			ELEV_FMT_NUM_FORMATS,									// Must be last
		}

		/// <summary>
		/// Values are masks tested with &amp; on the flags passed to Export.
		/// </summary>
		public enum ExportFlags : UInt32
		{
			eModifiedOnly = 0x01,
			eDiscardHidden = 0x02,
			eSinglePrecision = 0x04,
			eDiscardAttributes = 0x08,
			eKeepAllStyles = 0x10,
			eEmbedImages = 0x20,
			eSkipRasterLayers = 0x40,
			eNoAreaFeatures = 0x80,
			eNoLineFeatures = 0x100,
			eNoPointFeatures = 0x200,
			eNoMeshFeatures = 0x400,
			eSaveExtraMetadata = 0x800,
			eNoLidarPoints = 0x1000,
			eSpatiallySortLidar = 0x2000,
			eEmbedImagesAll = 0x4000,
			eEmbedAudio = 0x8000,
		}
		#endregion enum SzFlgs : UInt32, HdrFlgs : UInt32, Feature.PointListFlags : UInt32
		#region class PenStyleTable, AreaStyleTable, TypeTable, LinePointsList, AreaPoints, AreaPointsList, PointTypeSet, LineTypeSet, AreaTypeSet, LineStyleSet, AreaStyleSet, ImageOffsetSize, ImageOffsetSizeMap, StringIdMap, ExportTables, FilenameSet
		/// <summary>
		/// A pen's position in this list is the index line records and line types store.
		/// </summary>
		class PenStyleTable : ListEx<UIFactory.Pen>
		{
			public PenStyleTable() : base()
			{
			}

			public PenStyleTable(Int32 aCapacity) : base(aCapacity)
			{
			}
		}

		/// <summary>
		/// An area style's position in this list is the index area records and area types store.
		/// </summary>
		class AreaStyleTable : ListEx<FeatureArea.AreaStyle>
		{
			public AreaStyleTable() : base()
			{
			}

			public AreaStyleTable(Int32 aCapacity) : base(aCapacity)
			{
			}
		}

		/// <summary>
		/// Maps a type index in the file to the class value, stored as a 2-byte number.
		/// </summary>
		class TypeTable : ListEx<UInt16>
		{
			public TypeTable() : base()
			{
			}

			public TypeTable(Int32 aCapacity) : base(aCapacity)
			{
			}
		}

		/// <summary>
		/// Pairs a line with the vertex list captured for it at clipping time.
		/// </summary>
		struct LinePoints
		{
			public FeatureLine mLine;
			public VertexList mPoints;
		}

		class LinePointsList : ListEx<LinePoints>
		{
			public LinePointsList() : base()
			{
			}

			public LinePointsList(Int32 aCapacity) : base(aCapacity)
			{
			}
		}

		/// <summary>
		/// Pairs an area with its rings: outer ring first, then one list per island.
		/// </summary>
		class AreaPoints
		{
			public FeatureArea mArea;
			/// <summary>
			/// Starts empty; Export adds the outer ring and then each island.
			/// </summary>
			public AreaVertices mPoints;

			public AreaPoints()
			{
				mArea = null;
				mPoints = new AreaVertices();
			}
		}

		class AreaPointsList : ListEx<AreaPoints>
		{
			public AreaPointsList() : base()
			{
			}

			public AreaPointsList(Int32 aCapacity) : base(aCapacity)
			{
			}
		}

		/// <summary>
		/// Hash sets give each type or style one table entry; iteration order sets the indices
		/// written.
		/// </summary>
		class PointTypeSet : HashSet<FeatureClass.PointFeatureClass>
		{
			public PointTypeSet() : base()
			{
			}
		}

		class LineTypeSet : HashSet<FeatureClass.LineFeatureClass>
		{
			public LineTypeSet() : base()
			{
			}
		}

		class AreaTypeSet : HashSet<FeatureClass.AreaFeatureClass>
		{
			public AreaTypeSet() : base()
			{
			}
		}

		class LineStyleSet : HashSet<UIFactory.Pen>
		{
			public LineStyleSet() : base()
			{
			}
		}

		class AreaStyleSet : HashSet<FeatureArea.AreaStyle>
		{
			public AreaStyleSet() : base()
			{
			}
		}

		/// <summary>
		/// Item1 is the image's offset in the output and Item2 its byte size, zero when the copy
		/// failed.
		/// </summary>
		class ImageOffsetSize : Tuple<UInt64, UInt32>
		{
			public ImageOffsetSize(UInt64 aOffset, UInt32 aSize) : base(aOffset, aSize)
			{
			}
		}

		/// <summary>
		/// Keyed by image file name, so each distinct file is written once per map.
		/// </summary>
		class ImageOffsetSizeMap : Dictionary<String, ImageOffsetSize>
		{
			public ImageOffsetSizeMap()
			{
			}
		}

		/// <summary>
		/// Maps each string to its byte offset in the label table.
		/// </summary>
		class StringIdMap : Dictionary<String, UInt32>
		{
			public StringIdMap()
			{
			}
		}

		/// <summary>
		/// Everything the record writers need to turn strings, types and styles into ids. The maps
		/// are filled while the tables are written and read when records are written.
		/// </summary>
		struct ExportTables
		{
			// String id may be 1, 2, 3, or 4 bytes at offset varying by feature. EOS included.
			public StringIdMap mLabelTable;
			public UInt32 mLabelTableSize;            // Tells number of bytes required and when rolled over to the next set

			// Index may be 1, 2, or 3 bytes wide 
			public Dictionary<FeatureClass.AreaFeatureClass, UInt32> mAreaTypeIdxMap;
			// Index may be 1, 2, or 3 bytes wide 
			public Dictionary<FeatureClass.LineFeatureClass, UInt32> mLineTypeIdxMap;

			// Index may be 1, 2, or 3 bytes wide 
			public Dictionary<FeatureClass.PointFeatureClass, UInt32> mPointTypeIdxMap;

			// Index may be 1, 2, or 3 bytes width.
			public Dictionary<UIFactory.Pen, UInt32> mPenIdxMap;
			// Index may be 1, 2, or 3 bytes width.
			public Dictionary<FeatureArea.AreaStyle, UInt32> mAreaStyleIdxMap;

			public Dictionary<FeatureLayerGroupId, UInt32> mAreaGroupIdMap;

			/// <summary>
			/// The only caller passes 0; the label table size is set after all strings are placed.
			/// </summary>
			public ExportTables(UInt32 aInitSize)
			{
				mAreaGroupIdMap = new Dictionary<FeatureLayerGroupId, UInt32>();
				mAreaTypeIdxMap = new Dictionary<FeatureClass.AreaFeatureClass, UInt32>();
				mAreaStyleIdxMap = new Dictionary<FeatureArea.AreaStyle, UInt32>();
				mLabelTable = new StringIdMap();
				mLabelTableSize = aInitSize;
				mLineTypeIdxMap = new Dictionary<FeatureClass.LineFeatureClass, UInt32>();
				mPenIdxMap = new Dictionary<UIFactory.Pen, UInt32>();
				mPointTypeIdxMap = new Dictionary<FeatureClass.PointFeatureClass, UInt32>();
			}
		}

		/// <summary>
		/// A set of bare file names, so the same name is extracted and deleted once.
		/// </summary>
		private class FilenameSet : HashSet<String>
		{
			public FilenameSet() : base()
			{
			}
		}
		#endregion class PenStyleTable, AreaStyleTable, TypeTable, LinePointsList, AreaPoints, AreaPointsList, PointTypeSet, LineTypeSet, AreaTypeSet, LineStyleSet, AreaStyleSet, ImageOffsetSize, ImageOffsetSizeMap, StringIdMap, ExportTables, FilenameSet
		#endregion Private Struct, Class, Enum

		#region Private data
		/// <summary>
		/// Stored in every exported header's version field.
		/// </summary>
		private const UInt16 eFormatVersion = 1;
		/// <summary>
		/// All bits set; written as the index of new features and used as the default index of
		/// unpacked records.
		/// </summary>
		private const UInt32 NEW_FEATURE_IDX = 0xffffffff;
		/// <summary>
		/// Written as the parent index of islands of new areas and used as the default in unpacked
		/// areas.
		/// </summary>
		private const UInt16 NEW_ISLAND_IDX = 0xffff;
		#endregion Private data
		#region Field
		/// <summary>
		/// Kept per overlay so a label id shared by many records is decoded and added to the string
		/// table once.
		/// </summary>
		Dictionary<UInt32, UInt32> mLabelIdToStrIdxMap;

		/// <summary>
		/// Start of this overlay's data within the file; header offsets are relative to it.
		/// </summary>
		UInt64 mDataOffset;
		/// <summary>
		/// Length of the data, the bound for every range check while loading.
		/// </summary>
		UInt64 mDataSize;
		/// <summary>
		/// Filled by ReadHeader from the stored description with NULs removed.
		/// </summary>
		String mDesc;

		/// <summary>
		/// Temp files extracted by LoadEmbeddedImages and LoadEmbeddedAudio, deleted by Unload.
		/// </summary>
		FilenameSet mEmbeddedImages;
		FilenameSet mEmbeddedAudioFiles;

		/// <summary>
		/// Static, so they hold the settings of the most recent Export call; the static size and
		/// write helpers read them instead of taking them as parameters.
		/// </summary>
		static private ExportFlags mExportFlags;
		static private PackedHeader mExportHeader;
		#endregion Field
	}
}
