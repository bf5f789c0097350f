/*
 * Reads and writes a single-file package that bundles several map layers with an optional
 * thumbnail, license block, mesh projection and saved view bounds. Export hands each overlay to
 * ExportOverlay and its per-kind helpers, which write it to a temporary file. It then lays out a
 * fixed header, the optional blocks and a table of variable-length layer records, and copies each
 * layer's data into 512-byte-aligned slots after that table. Load walks the table back, copies
 * each layer's data out to a temporary file, builds the matching overlay and applies the record's
 * options through InitLayerOptions. GetThumbnailData, GetLayerInfo and GetLicenseInfo read only
 * the header and table. Every Packed struct's Read and Write must list fields in the same order,
 * because the file carries no field tags.
 */
using System;
using System.Linq;
using System.Text;

namespace WelvaZo.Core
{
    /// <summary>
    /// An instance holds the result of one Load call. Load clears all state first, so the same
    /// object can be reused for another file, and the getters return what the last Load filled in.
    /// </summary>
    public class TelriRiaPackage
    {
        /// <summary>
        /// Bit flags combined with |. Export sets only eDoublePrecision, eEmbedImages and
        /// eEmbedAudio from its options. ExportVectorOverlay translates the bits it recognises into
        /// the overlay exporter's own flag set, and no other bit is read in the code here.
        /// </summary>
        public enum ExportFlags : uint
        {
            eLatLongWGS84 = 0x0001,
            eDoublePrecision = 0x0002,
            eDiscardAttributes = 0x0004,
            eHideProgress = 0x0008,
            eKeepAllStyles = 0x0010,
            eUseNativeProj = 0x0020,
            eCombineVectorLayers = 0x0040,
            eExtraElevPrecision = 0x0080,
            eEmbedImages = 0x0100,
            eNoAreaFeatures = 0x0200,
            eNoLineFeatures = 0x0400,
            eNoPointFeatures = 0x0800,
            eMobileFormat = 0x1000,
            eIncludeThumbnail = 0x2000,
            eUseJP2 = 0x4000,
            eAlwaysUseJP2 = 0x8000,
            eSortLidar = 0x00010000,
            eResampleExternally = 0x00020000,
            eKeepHiddenFeatures = 0x00040000,
            eIgnoreBounds = 0x00080000,
            eIncludeViewBounds = 0x00100000,
            eEmbedImagesAll = 0x00200000,
            eEmbedAudio = 0x00400000,
        }

        /// <summary>
        /// Summary category reported by GetLayerInfo. Both GeoTIFF and JP2 records map to Raster,
        /// grid records to Grid, vector records to Vector, template records to Template and online
        /// records to Online.
        /// </summary>
        public enum PackageLayerType
        {
            Grid,
            Raster,
            Vector,
            Template,
            Online
        }

        /// <summary>
        /// One entry of GetLayerInfo's result. mLayerName comes from the record's description
        /// string. mNumFeatures is filled only for vector and template layers, and mWidth and
        /// mHeight only for JP2 and grid layers, so the other fields stay zero for the remaining
        /// kinds.
        /// </summary>
        public struct PackageLayerInfo
        {
            public string mLayerName;
            public PackageLayerType mLayerType;
            public UInt32 mNumFeatures;
            public int mWidth;
            public int mHeight;
        }

        /// <summary>
        /// Stored as the first four bytes of the license block. GetLicenseInfo casts the raw
        /// number, so an unknown value becomes an unnamed enum value rather than an error.
        /// </summary>
        public enum LicenseType : UInt32
        {
            eLegacy = 0,
            eFlexNodeLocked = 1,
            eFlexNetwork = 2,
            eUsbDongle = 3,
            eSdkDeveloper = 4,
            eSdkDistribution = 5,
        }

        /// <summary>
        /// mInfo holds the license block without its leading four-byte type. The block size is
        /// therefore always 4 + mInfo.Length, which is how Export computes it when carrying a
        /// license over.
        /// </summary>
        public struct LicenseInfo
        {
            public LicenseType mType;
            public byte[] mInfo;
        };

        /// <summary>
        /// Public list type for GetLayerInfo's ref parameter. The caller creates it and
        /// GetLayerInfo only appends to it, so entries from earlier calls remain.
        /// </summary>
        public class PackageLayerInfoList : ListEx<PackageLayerInfo>
        {
            public PackageLayerInfoList()
                : base()
            {
            }

            public PackageLayerInfoList(int aCapacity)
                : base(aCapacity)
            {
            }
        }

        /// <summary>
        /// Written into every exported header. Load and GetLayerInfo accept any version whose
        /// integer division by this gives 1, that is 100 through 199, or exactly
        /// eGolfFormatVersion.
        /// </summary>
        private const UInt16 eFormatVersion = 100;
        private const UInt16 eGolfFormatVersion = 65535;

        /// <summary>
        /// Path passed to the last Load call.
        /// </summary>
        private String mFilename;
        /// <summary>
        /// Every layer record read by Load, including records whose data was truncated or whose
        /// overlay failed to load. Its Count is the total shown in the partial-load message.
        /// </summary>
        private LayerInfoList mLayerInfoList;
        /// <summary>
        /// Overlays that loaded, plus online overlays added unloaded because they need a login.
        /// Load clears it when it fails.
        /// </summary>
        private OverlayList mOverlayList;
        /// <summary>
        /// Shared by every template overlay Load creates, so templates from all template layers end
        /// up in the one map returned by GetFeatureTemplateMap.
        /// </summary>
        private FeatureTemplateMap mFeatureTemplateMap;
        /// <summary>
        /// Union of the lat/long bounds stored in online layer blobs. Load resets it to empty as
        /// soon as any non-online overlay is present.
        /// </summary>
        private Rectangle2Dd mLayerBoundsOverrideGeo;
        /// <summary>
        /// View bounds stored in the header, or an empty rectangle when the package has none.
        /// </summary>
        private Rectangle2Dd mViewBounds;

        /// <summary>
        /// Header flag bits stored as four bytes. Load and GetLayerInfo refuse any file with
        /// eGolfVersionOnly set.
        /// </summary>
        private enum HdrFlgs : UInt32
        {
            eGolfVersionOnly = 0x0001,
            eExportProhibited = 0x0002
        }

        /// <summary>
        /// One-byte thumbnail code in the header. GetThumbnailData returns data only for PNG, and
        /// Export writes only PNG or None.
        /// </summary>
        private enum ThumbnailType : byte
        {
            eThumbnailNone = 0,
            eThumbnailBMP = 1,
            eThumbnailJPG = 2,
            eThumbnailPNG = 3
        }

        /// <summary>
        /// Fixed header at file offset 0. All offsets are absolute file positions and all sizes are
        /// byte counts. A size of zero means the block is absent, and readers test the size rather
        /// than the offset.
        /// </summary>
        private struct PackedHeader
        {
            public UInt16 mSize;
            public UInt16 mFormatVersion;
            public HdrFlgs mFlags;
            public UInt32 mLayerTableOffset;
            public UInt32 mLayerTableSize;
            public ThumbnailType mThumbnailType;
            public UInt32 mThumbnailOffset;
            public UInt32 mThumbnailSize;
            public UInt32 mGmmLicInfoOffset;
            public UInt32 mGmmLicInfoSize;
            public UInt32 mGmmProjInfoOffset;
            public UInt32 mGmmProjInfoSize;
            public UInt32 mGmmViewBoundsOffset;
            public UInt32 mGmmViewBoundsSize;

            /// <summary>
            /// Reads fields in file order and stops at the declared header size, zeroing every
            /// field beyond it. The thresholds are the cumulative field ends: 16 bytes for the base
            /// fields, 25 after the 1+4+4 thumbnail fields, then 33, 41 and 49 after each 8-byte
            /// offset/size pair. A header shorter than 16 bytes fails the assert.
            /// </summary>
            public void Read(MemoryMappedFile aFile, long aOffset, UInt32 aSize)
            {
                exc.Assert(aSize >= 16);

                // Each Read returns the number of bytes it consumed, which moves aOffset to the
                // next field.
                aOffset += aFile.Read(aOffset, ref mSize);
                aOffset += aFile.Read(aOffset, ref mFormatVersion);

                UInt32 lFlags = 0;
                aOffset += aFile.Read(aOffset, ref lFlags);
                mFlags = (HdrFlgs)lFlags;

                aOffset += aFile.Read(aOffset, ref mLayerTableOffset);
                aOffset += aFile.Read(aOffset, ref mLayerTableSize);

                // A 16-byte header has no thumbnail, license, projection or view-bounds fields, so
                // those are zeroed and the later size checks skip their blocks.
                if (aSize > 16)
                {
                    byte lType = 0;
                    aOffset += aFile.Read(aOffset, ref lType);
                    mThumbnailType = (ThumbnailType)lType;
                    aOffset += aFile.Read(aOffset, ref mThumbnailOffset);
                    aOffset += aFile.Read(aOffset, ref mThumbnailSize);
                }
                else
                {
                    mThumbnailType = ThumbnailType.eThumbnailNone;
                    mThumbnailOffset = 0;
                    mThumbnailSize = 0;
                }

                if (aSize > 25)
                {
                    aOffset += aFile.Read(aOffset, ref mGmmLicInfoOffset);
                    aOffset += aFile.Read(aOffset, ref mGmmLicInfoSize);
                }
                else
                {
                    mGmmLicInfoOffset = 0;
                    mGmmLicInfoSize = 0;
                }

                if (aSize > 33)
                {
                    aOffset += aFile.Read(aOffset, ref mGmmProjInfoOffset);
                    aOffset += aFile.Read(aOffset, ref mGmmProjInfoSize);
                }
                else
                {
                    mGmmProjInfoOffset = 0;
                    mGmmProjInfoSize = 0;
                }

                if (aSize > 41)
                {
                    aOffset += aFile.Read(aOffset, ref mGmmViewBoundsOffset);
                    aOffset += aFile.Read(aOffset, ref mGmmViewBoundsSize);
                }
                else
                {
                    mGmmViewBoundsOffset = 0;
                    mGmmViewBoundsSize = 0;
                }
            }

            /// <summary>
            /// Always writes all 49 bytes in the order Read expects, so a header read back takes
            /// every optional branch. The caller must set mSize to SizeOf first, because readers
            /// pass that value back in as aSize.
            /// </summary>
            public void Write(BufferedFile aFile)
            {
                aFile.Write(mSize);
                aFile.Write(mFormatVersion);
                aFile.Write((UInt32)mFlags);
                aFile.Write(mLayerTableOffset);
                aFile.Write(mLayerTableSize);
                aFile.Write((byte)mThumbnailType);
                aFile.Write(mThumbnailOffset);
                aFile.Write(mThumbnailSize);
                aFile.Write(mGmmLicInfoOffset);
                aFile.Write(mGmmLicInfoSize);
                aFile.Write(mGmmProjInfoOffset);
                aFile.Write(mGmmProjInfoSize);
                aFile.Write(mGmmViewBoundsOffset);
                aFile.Write(mGmmViewBoundsSize);
            }

            /// <summary>
            /// 2+2+4+4+4 base bytes, 1+4+4 thumbnail bytes and three more 8-byte pairs after the
            /// license pair: 16 + 9 + 8 + 8 + 8 = 49. Adding a field means changing this value,
            /// Write and the Read thresholds together.
            /// </summary>
            static public UInt32 SizeOf()
            {
                return 49;
            }
        };

        /// <summary>
        /// Stored as a two-byte value in each layer record. The numbers are part of the file
        /// format, so existing values must not be renumbered.
        /// </summary>
        private enum LayerType : ushort
        {
            eLayerTypeGeoTIFF = 0,
            eLayerTypeGMVector = 1,
            eLayerTypeGMGrid = 2,
            eLayerTypeTemplate = 3,
            eLayerTypeJP2 = 4,
            eLayerTypeGmmOnline = 5
        }

        /// <summary>
        /// Fixed part of one layer-table record. Every offset except mDataOffset is relative to the
        /// start of the record, so Load adds the record's position before reading. mDataOffset is
        /// an absolute file position and mDataSize the block length. mSize is the whole record
        /// length, including the strings and blocks after the fixed part, and the table walk uses
        /// it to step to the next record.
        /// </summary>
        private struct PackedLayerInfo
        {
            public UInt16 mSize;
            public LayerType mLayerType;
            public UInt32 mFilenameOffset;
            public UInt32 mDescOffset;
            /// <summary>
            /// 64-bit absolute position of the layer's data block. Export rounds it up to a
            /// multiple of 512.
            /// </summary>
            public UInt64 mDataOffset;
            public UInt64 mDataSize;
            /// <summary>
            /// The four bounds are lat/long values filled from LayerInfo.mGlobalBounds by Export.
            /// </summary>
            public double mWestLon;
            public double mSouthLat;
            public double mEastLon;
            public double mNorthLat;
            public double mPixelSizeMetersX;
            public double mPixelSizeMetersY;
            public UInt32 mProjOffset;
            public UInt32 mCropPolyOffset;
            public UInt32 mMetadataOffset;
            public UInt32 mPaletteOffset;
            public UInt32 mPaletteSize;
            /// <summary>
            /// Stored translucency. Load applies it only to JP2 layers, and only when it is at most
            /// 512.
            /// </summary>
            public UInt32 mTranslucency;
            public UInt32 mGroupNameOffset;
            public UInt32 mElevUnitStrOffset;
            public byte mSamplingMethod;
            public UInt32 mLabelSourceDSOffset;
            public UInt32 mGMMIDOffset;

            /// <summary>
            /// Reads only as many fixed fields as the record holds. The strings begin at
            /// mFilenameOffset, right after the fixed part, so once the bytes read reach that
            /// offset the remaining fields are absent and stay zero. The aSize checks give a second
            /// cut-off: 104 bytes end at mGroupNameOffset, 108 after mElevUnitStrOffset, 109 after
            /// the one-byte mSamplingMethod and 113 after mLabelSourceDSOffset. For example,
            /// mFilenameOffset 108 stops after reading mElevUnitStrOffset.
            /// </summary>
            public void Read(MemoryMappedFile aFile, long aOffset, UInt32 aSize)
            {
                exc.Assert(aSize >= 104);

                // lTemp counts bytes consumed from the record start, which is the unit
                // mFilenameOffset is measured in.
                long lTemp = 0;
                lTemp += aFile.Read(aOffset + lTemp, ref mSize);
                UInt16 lType = 0;
                lTemp += aFile.Read(aOffset + lTemp, ref lType);
                mLayerType = (LayerType)lType;
                lTemp += aFile.Read(aOffset + lTemp, ref mFilenameOffset);
                // If mFilenameOffset is 0 this test is already true after 8 bytes, so every later
                // field keeps its zero value.
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mDescOffset);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mDataOffset);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mDataSize);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mWestLon);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mSouthLat);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mEastLon);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mNorthLat);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mPixelSizeMetersX);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mPixelSizeMetersY);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mProjOffset);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mCropPolyOffset);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mMetadataOffset);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mPaletteOffset);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mPaletteSize);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mTranslucency);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                lTemp += aFile.Read(aOffset + lTemp, ref mGroupNameOffset);
                if (lTemp >= mFilenameOffset)
                {
                    return;
                }
                // From here on, each field also needs the declared size to reach past it, because
                // these four fields follow the 104-byte base layout.
                if (aSize > 104 && lTemp < mFilenameOffset)
                {
                    lTemp += aFile.Read(aOffset + lTemp, ref mElevUnitStrOffset);
                }
                else
                {
                    return;
                }
                if (aSize > 108 && lTemp < mFilenameOffset)
                {
                    lTemp += aFile.Read(aOffset + lTemp, ref mSamplingMethod);
                }
                else
                {
                    return;
                }
                if (aSize > 109 && lTemp < mFilenameOffset)
                {
                    lTemp += aFile.Read(aOffset + lTemp, ref mLabelSourceDSOffset);
                }
                else
                {
                    return;
                }
                if (aSize > 113 && lTemp < mFilenameOffset)
                {
                    lTemp += aFile.Read(aOffset + lTemp, ref mGMMIDOffset);
                }
            }

            /// <summary>
            /// Always writes the full 117-byte fixed part in Read's order. Export sets
            /// mFilenameOffset to SizeOf, so a record read back takes every field.
            /// </summary>
            public void Write(BufferedFile aFile)
            {
                aFile.Write(mSize);
                aFile.Write((ushort)mLayerType);
                aFile.Write(mFilenameOffset);
                aFile.Write(mDescOffset);
                aFile.Write(mDataOffset);
                aFile.Write(mDataSize);
                aFile.Write(mWestLon);
                aFile.Write(mSouthLat);
                aFile.Write(mEastLon);
                aFile.Write(mNorthLat);
                aFile.Write(mPixelSizeMetersX);
                aFile.Write(mPixelSizeMetersY);
                aFile.Write(mProjOffset);
                aFile.Write(mCropPolyOffset);
                aFile.Write(mMetadataOffset);
                aFile.Write(mPaletteOffset);
                aFile.Write(mPaletteSize);
                aFile.Write(mTranslucency);
                aFile.Write(mGroupNameOffset);
                aFile.Write(mElevUnitStrOffset);
                aFile.Write(mSamplingMethod);
                aFile.Write(mLabelSourceDSOffset);
                aFile.Write(mGMMIDOffset);
            }

            /// <summary>
            /// 2+2+4+4+8+8 = 28 bytes, six doubles bring it to 76, seven 4-byte fields to 104, then
            /// 4, 1, 4 and 4 bytes give 117. Load's size thresholds follow the same sums.
            /// </summary>
            static public UInt32 SizeOf()
            {
                return 117;
            }
        };

        /// <summary>
        /// Header at the start of an online layer's data blob. Its offsets are relative to the blob
        /// start. The blob holds this header, then the data-source XML, then the layer name and the
        /// layer style as zero-terminated strings.
        /// </summary>
        private struct PackedOnlineLayerInfo
        {
            public UInt32 mSize;
            public OnlineDataSource.SubType mSubType;
            public Rectangle2Dd mBoundsLatLon;
            public UInt32 mSourceOffset;
            public UInt32 mSourceSize;
            public UInt32 mLayerNameOffset;
            public UInt32 mLayerStyleOffset;

            /// <summary>
            /// Asserts that the declared size covers all 54 bytes, then reads the fields in the
            /// same order Write uses.
            /// </summary>
            public void Read(MemoryMappedFile aFile, long aOffset, UInt32 aSize)
            {
                exc.Assert(aSize >= SizeOf());

                aOffset += aFile.Read(aOffset, ref mSize);

                UInt16 lSubType = 0;
                aOffset += aFile.Read(aOffset, ref lSubType);
                mSubType = (OnlineDataSource.SubType)lSubType;

                // Bounds are stored in Left, Right, Bottom, Top order, unlike the header's view
                // bounds, which go west, south, east, north. Write keeps this same order.
                aOffset += aFile.Read(aOffset, ref mBoundsLatLon.Left);
                aOffset += aFile.Read(aOffset, ref mBoundsLatLon.Right);
                aOffset += aFile.Read(aOffset, ref mBoundsLatLon.Bottom);
                aOffset += aFile.Read(aOffset, ref mBoundsLatLon.Top);

                aOffset += aFile.Read(aOffset, ref mSourceOffset);
                aOffset += aFile.Read(aOffset, ref mSourceSize);

                aOffset += aFile.Read(aOffset, ref mLayerNameOffset);
                aOffset += aFile.Read(aOffset, ref mLayerStyleOffset);
            }

            public void Write(BufferedFile aFile)
            {
                aFile.Write(mSize);

                aFile.Write((UInt16)mSubType);
                
                aFile.Write(mBoundsLatLon.Left);
                aFile.Write(mBoundsLatLon.Right);
                aFile.Write(mBoundsLatLon.Bottom);
                aFile.Write(mBoundsLatLon.Top);

                aFile.Write(mSourceOffset);
                aFile.Write(mSourceSize);
                
                aFile.Write(mLayerNameOffset);
                aFile.Write(mLayerStyleOffset);
            }

            /// <summary>
            /// 4-byte size, 2-byte subtype, four doubles (32 bytes) and four 4-byte offsets or
            /// sizes (16 bytes): 54 bytes.
            /// </summary>
            static public UInt32 SizeOf()
            {
                return 54;
            }
        }

        /// <summary>
        /// One crop-polygon vertex stored as two doubles. A crop block is a 4-byte point count
        /// followed by count times 16 bytes.
        /// </summary>
        private struct PackedPoint2D
        {
            public double mX;
            public double mY;

            /// <summary>
            /// The assert demands exactly 16 bytes, because every caller passes SizeOf for each
            /// point.
            /// </summary>
            public void Read(MemoryMappedFile aFile, long aOffset, UInt32 aSize)
            {
                exc.Assert(aSize == SizeOf());

                aOffset += aFile.Read(aOffset, ref mX);
                aOffset += aFile.Read(aOffset, ref mY);
            }

            public void Write(BufferedFile aFile)
            {
                aFile.Write(mX);
                aFile.Write(mY);
            }

            static public UInt32 SizeOf()
            {
                return 16;
            }
        };

        /// <summary>
        /// In-memory form of one layer, used by both Load and Export. On export the packed fields
        /// are filled in stages: the per-kind exporters set the type, data size and bounds, then
        /// Export computes the offsets and the record size from the strings and buffers held here.
        /// </summary>
        private class LayerInfo
        {
            public LayerInfo()
            {
                mLayerInfo = new PackedLayerInfo();
                mFilename = "";
                mBaseFilename = "";
                mDesc = "";
                mProj = "";
                mGlobalBounds = new Rectangle2Dd();

                mDataBuf = null;
                mDataBufSize = 0;

                mCropPoly = new PolyPoint();

                mMetadataBuf = null;
                mMetadataBufSize = 0;
                mMetadataList = new AttrValueList();

                mPaletteBuf = null;
                mPaletteBufSize = 0;

                // 512 is the default value. Load applies a stored JP2 translucency only when it is
                // at most 512.
                mTranslucency = 512;

                mGroupName = "";
                mCustomElevUnitStr = "";
                mAuxiliaryProjection = null;
                mLabelSourceDS = "";
                mGMMID = "";
            }

            public PackedLayerInfo mLayerInfo;

            /// <summary>
            /// On export this is the temporary file holding the layer's data, which is copied into
            /// the package and then deleted. On load it is the filename string stored in the
            /// record.
            /// </summary>
            public String mFilename;
            /// <summary>
            /// Written as the record's filename string on export. It is the source overlay's file
            /// name without its path.
            /// </summary>
            public String mBaseFilename;
            public String mDesc;
            public String mProj;
            /// <summary>
            /// Written into the record's four bound fields on export. The exporters set it to the
            /// overlay's overlap with the export bounds.
            /// </summary>
            public Rectangle2Dd mGlobalBounds;

            /// <summary>
            /// When non-null, this buffer is written as the layer's data instead of copying
            /// mFilename, and is released right after writing.
            /// </summary>
            public byte[] mDataBuf;
            public UInt32 mDataBufSize;

            public PolyPoint mCropPoly;

            /// <summary>
            /// Pre-encoded metadata block. It is written only when mMetadataBufSize is greater than
            /// zero.
            /// </summary>
            public byte[] mMetadataBuf;
            public UInt32 mMetadataBufSize;

            /// <summary>
            /// Name/value pairs that Load parses from the record's metadata block.
            /// </summary>
            public AttrValueList mMetadataList;

            /// <summary>
            /// Pre-encoded palette block in the layout Load parses: a 4-byte color followed by a
            /// zero-terminated name for each entry.
            /// </summary>
            public byte[] mPaletteBuf;
            public UInt32 mPaletteBufSize;

            public UInt32 mTranslucency;
            public string mGroupName;
            public string mCustomElevUnitStr;
            /// <summary>
            /// Mesh projection from the package header, shared by every layer of one Load.
            /// InitLayerOptions prefers it over mProj for non-online layers.
            /// </summary>
            public MeshBasedProjection mAuxiliaryProjection;

            public string mLabelSourceDS;
            public string mGMMID;
        }

        private class LayerInfoList : ListEx<LayerInfo>
        {
            public LayerInfoList()
                : base()
            {
            }

            public LayerInfoList(int aCapacity)
                : base(aCapacity)
            {
            }
        }

        /// <summary>
        /// Starts with empty lists and empty bounds, so the getters never return null, even before
        /// Load.
        /// </summary>
        public TelriRiaPackage()
        {
            mLayerInfoList = new LayerInfoList();
            mOverlayList = new OverlayList();
            mFeatureTemplateMap = new FeatureTemplateMap();
            mLayerBoundsOverrideGeo = new Rectangle2Dd();
            mViewBounds = new Rectangle2Dd();
        }

        /// <summary>
        /// Loads every layer of the package at aFilename into overlays and returns true when at
        /// least one overlay ends up in the list. Previous state is cleared first. Errors inside
        /// the read are reported through exc.ReportException and become false. A file that cannot
        /// be opened returns false without any message. Each layer's data is copied to its own
        /// temporary file, and the overlay is built from that file.
        /// </summary>
        public bool Load(String aFilename)
        {
            mFilename = aFilename;

            mLayerInfoList.Clear();
            mOverlayList.Clear();
            mFeatureTemplateMap.Clear();

            mLayerBoundsOverrideGeo = new Rectangle2Dd();
            mViewBounds = new Rectangle2Dd();

            bool lSuccess = false;

            // Set when any overlay failed because its projection could not be loaded, so one
            // summary message is shown after the loop instead of one per layer.
            bool lFailLoadProj = false;

            MemoryMappedFile lFile = new MemoryMappedFile();
            if (lFile.OpenReadOnlyFile(mFilename, 0))
            {
                // The progress window is created before reading and closed after the try/catch,
                // whatever the outcome.
                IProgressReporter lProgReporter = Map.Instance.CreateProgressReporter();
                lProgReporter.SetTitle(String.Format(Localization.GetString("core_fmt_loading"),
                    FileSysUtils.GetFileName(aFilename, true)));

                // Declared outside the try so the temporary projection file can be deleted after a
                // failure as well.
                String lProjInfoTmp = "";
                try
                {
                    long lFileSize = lFile.GetLength();
                    UInt16 lSize = 0;
                    // The header's first two bytes hold its own size, which tells
                    // PackedHeader.Read how many fields exist.
                    lFile.Read(0, ref lSize);
                    PackedHeader lHeader = new PackedHeader();
                    lHeader.Read(lFile, 0, lSize);

                    // Integer division accepts 100 through 199. For example, 150/100 = 1 passes,
                    // while 99/100 = 0 and 200/100 = 2 fail unless the value is exactly 65535.
                    if (1 != (lHeader.mFormatVersion / eFormatVersion) &&
                        eGolfFormatVersion != lHeader.mFormatVersion)
                    {
                        throw new Exception("Unknown package format version.");
                    };

                    if ((lHeader.mFlags & HdrFlgs.eGolfVersionOnly) == HdrFlgs.eGolfVersionOnly)
                    {
                        throw new Exception("Data cannot be loaded in this version of TelriRia.\n");
                    }

                    // The view-bounds block is four doubles in west, south, east, north order.
                    // Export writes it only when the view-bounds option is set.
                    if (lHeader.mGmmViewBoundsSize > 0)
                    {
                        double lWest = 0;
                        double lSouth = 0;
                        double lEast = 0;
                        double lNorth = 0;

                        long lBoundsOffset = lHeader.mGmmViewBoundsOffset;
                        lBoundsOffset += lFile.Read(lBoundsOffset, ref lWest);
                        lBoundsOffset += lFile.Read(lBoundsOffset, ref lSouth);
                        lBoundsOffset += lFile.Read(lBoundsOffset, ref lEast);
                        lBoundsOffset += lFile.Read(lBoundsOffset, ref lNorth);

                        mViewBounds = new Rectangle2Dd(lWest, lSouth, lEast, lNorth);
                    }

                    // The projection block is copied to its own temporary file so that
                    // CreateProjectionFromGmmProjInfo can read it with offsets starting at zero.
                    // The file is deleted after the layer loop.
                    if (lHeader.mGmmProjInfoSize > 0)
                    {
                        lProjInfoTmp = FileSysUtils.CreateTempFile("tmp");
                        if (!FileSysUtils.ParseDataToFile(aFilename, lHeader.mGmmProjInfoOffset, lHeader.mGmmProjInfoSize, lProjInfoTmp))
                        {
                            throw new Exception("Failed to parse to geo projection mesh data.");
                        }
                    }

                    // A null projection, including one that failed to parse, leaves every layer to
                    // fall back on its own PRJ string in InitLayerOptions.
                    MeshBasedProjection lProjection = null;
                    if (!String.IsNullOrEmpty(lProjInfoTmp))
                    {
                        lProjection = CreateProjectionFromGmmProjInfo(lProjInfoTmp);
                    }

                    // Progress is measured in bytes of the layer table, matching the
                    // record-relative position reported inside the loop.
                    lProgReporter.SetRange(0, (int)lHeader.mLayerTableSize);

                    // lLayer is the absolute file position of the current record. Each pass
                    // advances it by the record's mSize until it reaches the end of the table.
                    long lLayer = lHeader.mLayerTableOffset;
                    String lImportError = "";
                    while (lLayer < lHeader.mLayerTableOffset + lHeader.mLayerTableSize)
                    {
                        // Cancelling stops reading further records but keeps the ones already
                        // loaded, so the load can still succeed with part of the package.
                        if (lProgReporter.IsCancelRequested())
                        {
                            break;
                        }
                        lProgReporter.SetProgress((int)(lLayer - (long)lHeader.mLayerTableOffset));

                        PackedLayerInfo lLayerHeader = new PackedLayerInfo();
                        UInt16 lLayerSize = 0;
                        // The record's first two bytes are its size, which Read uses to decide
                        // which fixed fields exist.
                        lFile.Read(lLayer, ref lLayerSize);
                        lLayerHeader.Read(lFile, lLayer, lLayerSize);
                        String lFilename = "";
                        // An offset of zero means the string is absent. String offsets are
                        // relative to the record, which is why lLayer is added.
                        if (lLayerHeader.mFilenameOffset > 0)
                        {
                            lFilename = ReadString(lFile, lLayer + lLayerHeader.mFilenameOffset);
                        }

                        String lDesc = "";
                        if (lLayerHeader.mDescOffset > 0)
                        {
                            lDesc = ReadString(lFile, lLayer + lLayerHeader.mDescOffset);
                        }

                        String lProj = "";
                        if (lLayerHeader.mProjOffset > 0)
                        {
                            lProj = ReadString(lFile, lLayer + lLayerHeader.mProjOffset);
                        }

                        PolyPoint lCropPoly = new PolyPoint();
                        // Crop block: a 4-byte point count at the offset, then 16-byte points, so
                        // point i sits at offset + 4 + i*16. For example, point 2 is at offset +
                        // 36.
                        if (lLayerHeader.mCropPolyOffset > 0)
                        {
                            UInt32 lNumPoints = 0;
                            lFile.Read(lLayer + lLayerHeader.mCropPolyOffset, ref lNumPoints);
                            PackedPoint2D lPoint = new PackedPoint2D();
                            UInt32 lPointSize = PackedPoint2D.SizeOf();
                            for (UInt32 lPointIndex = 0; lPointIndex < lNumPoints; lPointIndex++)
                            {
                                lPoint.Read(lFile, lLayer + lLayerHeader.mCropPolyOffset + 4 + (lPointIndex * lPointSize), lPointSize);
                                Point2Dd lGeoPoint = new Point2Dd(lPoint.mX, lPoint.mY);
                                lCropPoly.Add(lGeoPoint);
                            }
                        }

                        AttrValueList lMetadataList = new AttrValueList();
                        // The metadata block is a run of zero-terminated name and value strings,
                        // ended by an empty name. Each string advances the cursor by its length
                        // plus one for the terminator. For example, name Source (6) and value GPS
                        // (3) move it 7 and then 4 bytes. Trimming happens after the cursor has
                        // moved, so it cannot disturb the walk.
                        if (lLayerHeader.mMetadataOffset > 0)
                        {
                            UInt32 lOffset = 0;
                            while (true)
                            {
                                String lName = ReadString(lFile, lLayer + lLayerHeader.mMetadataOffset + lOffset);
                                if (String.IsNullOrEmpty(lName))
                                {
                                    break;
                                }
                                lOffset += (UInt32)(lName.Length + 1);
                                String lValue = ReadString(lFile, lLayer + lLayerHeader.mMetadataOffset + lOffset);
                                lOffset += (UInt32)(lValue.Length + 1);
                                lName = lName.Trim();
                                lValue = lValue.Trim();
                                AttrValue lAttrValue = new AttrValue(lName, lValue);
                                lMetadataList.Add(lAttrValue);
                            }
                        }

                        ColorPalette lPalette = new ColorPalette();
                        // Palette entries are a 4-byte color followed by a zero-terminated name,
                        // read until the block end. An entry is started only when at least 5 bytes
                        // remain, enough for the color and one terminator byte. A name that runs
                        // into the block end is cut off there.
                        if (lLayerHeader.mPaletteOffset > 0 &&
                            lLayerHeader.mPaletteSize > 0)
                        {
                            Color color = new Color((byte)0, (byte)0, (byte)0);
                            long lPaletteOffset = lLayer + lLayerHeader.mPaletteOffset;
                            long lPaletteEndOffset = lPaletteOffset + lLayerHeader.mPaletteSize;
                            while (lPaletteOffset + 4 + 1 <= lPaletteEndOffset)
                            {
                                color.Read(lFile, lPaletteOffset);
                                lPaletteOffset += 4;

                                StringBuilder lName = new StringBuilder();
                                char c = '\0';
                                do
                                {
                                    lFile.Read(lPaletteOffset, ref c);
                                    lPaletteOffset++;
                                    if (c != 0)
                                    {
                                        lName.Append(c);
                                    }
                                }
                                while (c != 0 && lPaletteOffset < lPaletteEndOffset);
                                String lNameStr = lName.ToString();

                                ColorName colorName = new ColorName(color, lNameStr);
                                lPalette.Add(colorName);
                            }
                        }

                        String lGroupName = "";
                        if (lLayerHeader.mGroupNameOffset > 0)
                        {
                            lGroupName = ReadString(lFile, lLayer + lLayerHeader.mGroupNameOffset);
                        }

                        String lCustomElevUnitStr = "";
                        if (lLayerHeader.mElevUnitStrOffset > 0)
                        {
                            lCustomElevUnitStr = ReadString(lFile, lLayer + lLayerHeader.mElevUnitStrOffset);
                        }

                        String lLabelSourceDS = "";
                        if (lLayerHeader.mLabelSourceDSOffset > 0)
                        {
                            lLabelSourceDS = ReadString(lFile, lLayer + lLayerHeader.mLabelSourceDSOffset);
                        }

                        String lGMMID = "";
                        if (lLayerHeader.mGMMIDOffset > 0)
                        {
                            lGMMID = ReadString(lFile, lLayer + lLayerHeader.mGMMIDOffset);
                        }

                        // Every record gets a LayerInfo in mLayerInfoList, even when its data is
                        // truncated or its overlay later fails, so the list's count covers all
                        // records.
                        LayerInfo lOverlayInfo = new LayerInfo();
                        lOverlayInfo.mLayerInfo = lLayerHeader;
                        lOverlayInfo.mDesc = lDesc;
                        lOverlayInfo.mProj = lProj;
                        lOverlayInfo.mFilename = lFilename;
                        lOverlayInfo.mGroupName = lGroupName;
                        lOverlayInfo.mCustomElevUnitStr = lCustomElevUnitStr;
                        lOverlayInfo.mLabelSourceDS = lLabelSourceDS;
                        lOverlayInfo.mMetadataList = lMetadataList;
                        lOverlayInfo.mAuxiliaryProjection = lProjection;
                        lOverlayInfo.mGMMID = lGMMID;

                        mLayerInfoList.Add(lOverlayInfo);

                        // A record whose data would run past the end of the file is not loaded.
                        // Only the first such layer's details are kept, for the message shown
                        // after the loop. The sum is formed in unsigned 64-bit arithmetic before
                        // the cast.
                        if ((long)(lLayerHeader.mDataOffset + lLayerHeader.mDataSize) > lFileSize)
                        {
                            if (String.IsNullOrEmpty(lImportError))
                            {
                                lImportError = String.Format(Localization.GetString("core_fmt_gmmp_file_truncated"),
                                    FileSysUtils.GetFileName(aFilename, true),
                                    lFileSize,
                                    lDesc,
                                    lLayerHeader.mDataSize,
                                    lLayerHeader.mDataOffset);
                            }
                        }
                        else if (LayerType.eLayerTypeGMVector == lLayerHeader.mLayerType)
                        {
                            // Each locally loaded kind first copies its data block to a temporary
                            // file. A failed copy reaches exc.Assert(false), and the code then
                            // continues to build the overlay from that file.
                            String lDataTmp = FileSysUtils.CreateTempFile("tmp");
                            if (!FileSysUtils.ParseDataToFile(aFilename, (long)lLayerHeader.mDataOffset, (long)lLayerHeader.mDataSize, lDataTmp))
                            {
                                exc.Assert(false);
                            }

                            TelriRiaOverlay lOverlay = new TelriRiaOverlay(lDataTmp);
                            // Options are applied before Load, so the group, description, metadata
                            // and projection are in place when the overlay reads its data.
                            InitLayerOptions(lOverlay, lOverlayInfo, lHeader);
                            if (lOverlay.Load())
                            {
                                mOverlayList.Add(lOverlay);
                            }
                            else
                            {
                                // A failed overlay is dropped. Only a projection failure is
                                // remembered, for the summary message.
                                lFailLoadProj |= lOverlay.IsFailLoadProjection();
                            }
                        }
                        else if (LayerType.eLayerTypeTemplate == lLayerHeader.mLayerType)
                        {
                            String lDataTmp = FileSysUtils.CreateTempFile("tmp");
                            if (!FileSysUtils.ParseDataToFile(aFilename, (long)lLayerHeader.mDataOffset, (long)lLayerHeader.mDataSize, lDataTmp))
                            {
                                exc.Assert(false);
                            }

                            // Every template overlay shares mFeatureTemplateMap, so their
                            // templates merge into one map.
                            FeatureTemplateOverlay lOverlay = new FeatureTemplateOverlay(lDataTmp, mFeatureTemplateMap);
                            InitLayerOptions(lOverlay, lOverlayInfo, lHeader);
                            if (lOverlay.Load())
                            {
                                mOverlayList.Add(lOverlay);
                            }
                            else
                            {
                                lFailLoadProj |= lOverlay.IsFailLoadProjection();
                            }
                        }
                        else if (LayerType.eLayerTypeGeoTIFF == lLayerHeader.mLayerType)
                        {
                            // GeoTIFF records are not loaded. The user sees an error dialog for
                            // each one, and the loop moves on to the next record.
                            Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"), 
                                Localization.GetString("core_unexpected_geotiff_layer"));
                        }
                        else if (LayerType.eLayerTypeJP2 == lLayerHeader.mLayerType)
                        {
                            String lDataTmp = FileSysUtils.CreateTempFile("tmp");
                            if (!FileSysUtils.ParseDataToFile(aFilename, (long)lLayerHeader.mDataOffset, (long)lLayerHeader.mDataSize, lDataTmp))
                            {
                                exc.Assert(false);
                            }

                            JP2Overlay lOverlay = new JP2Overlay(lDataTmp);
                            InitLayerOptions(lOverlay, lOverlayInfo, lHeader);
                            // The crop polygon is applied only when it forms a valid area. The
                            // grid branch below uses a simpler test of at least three points.
                            if (lCropPoly.IsValidAreaGeometry(null, false))
                            {
                                lOverlay.SetAutoCropPolygon(lCropPoly);
                            }
                            if (lOverlay.Load())
                            {
                                // Values above 512 are ignored, leaving the overlay's own
                                // translucency in place.
                                if (lLayerHeader.mTranslucency <= 512)
                                {
                                    lOverlay.SetTranslucency(lLayerHeader.mTranslucency);
                                }

                                mOverlayList.Add(lOverlay);
                            }
                            else
                            {
                                lFailLoadProj |= lOverlay.IsFailLoadProjection();
                            }
                        }
                        else if (LayerType.eLayerTypeGMGrid == lLayerHeader.mLayerType)
                        {
                            String lDataTmp = FileSysUtils.CreateTempFile("tmp");
                            if (!FileSysUtils.ParseDataToFile(aFilename, (long)lLayerHeader.mDataOffset, (long)lLayerHeader.mDataSize, lDataTmp))
                            {
                                exc.Assert(false);
                            }

                            TelriRiaGridOverlay lOverlay = new TelriRiaGridOverlay(lDataTmp);
                            InitLayerOptions(lOverlay, lOverlayInfo, lHeader);
                            // The record's custom elevation unit string is handed to the grid
                            // overlay before it loads.
                            lOverlay.SetVerticalUnitString(lOverlayInfo.mCustomElevUnitStr, true);
                            if (lCropPoly.Count >= 3)
                            {
                                lOverlay.SetAutoCropPolygon(lCropPoly);
                            }
                            if (lOverlay.Load())
                            {
                                mOverlayList.Add(lOverlay);
                            }
                            else
                            {
                                lFailLoadProj |= lOverlay.IsFailLoadProjection();
                            }
                        }
                        else if (LayerType.eLayerTypeGmmOnline == lLayerHeader.mLayerType)
                        {
                            // Online blobs are parsed directly from the package rather than
                            // through a temporary file. A null result skips the layer without a
                            // message; this happens for an unreadable blob, an unsupported source
                            // type or unloadable capabilities.
                            OnlineRasterOverlay lOverlay = ImportOnlineOverlay(aFilename,
                                lLayerHeader.mDataOffset,
                                lLayerHeader.mDataSize);
                            if (lOverlay != null)
                            {
                                InitLayerOptions(lOverlay, lOverlayInfo, lHeader);
                                // An overlay that needs a login is added without calling Load, so
                                // it stays in the list for a later login.
                                if (lOverlay.IsLoginNeeded())
                                {
                                    mOverlayList.Add(lOverlay);
                                }
                                else
                                {
                                    if (lOverlay.Load())
                                    {
                                        mOverlayList.Add(lOverlay);
                                    }
                                    else
                                    {
                                        lFailLoadProj |= lOverlay.IsFailLoadProjection();
                                    }
                                }
                            }
                        }
                        // mSize covers the fixed part plus all strings and blocks, so this moves
                        // to the next record.
                        lLayer += lLayerHeader.mSize;
                    }

                    // When a truncated layer was found, the message compares loaded overlays with
                    // total records. If nothing loaded at all, the throw turns the whole load into
                    // a failure.
                    if (!String.IsNullOrEmpty(lImportError))
                    {
                        String lSuccessMsg = String.Format(Localization.GetString("core_fmt_successfully_loaded_layers"),
                            mOverlayList.Count, mLayerInfoList.Count);
                        Map.Instance.ShowMessageDlg(Localization.GetString("core_load_error"), lImportError + lSuccessMsg);

                        if (mOverlayList.IsEmpty())
                        {
                            throw new Exception("Empty overlay list");
                        }
                    }

                    if (lFailLoadProj)
                    {
                        Map.Instance.ShowMessageDlg(Localization.GetString("core_load_error"),
                            Localization.GetString("core_layers_not_loaded_projection"));
                    }

                    // The online bounds override is kept only when every loaded overlay is online.
                    // A single local overlay clears it.
                    if (!mLayerBoundsOverrideGeo.IsEmpty())
                    {
                        foreach (GeographicOverlay lOverlay in mOverlayList)
                        {
                            if (!lOverlay.IsOnlineRasterOverlay())
                            {
                                mLayerBoundsOverrideGeo = new Rectangle2Dd();
                                break;
                            }
                        }
                    }

                    lSuccess = true;

                    // With more than one overlay, any overlay without a group is placed under the
                    // package's file name, so the package's layers stay together.
                    if(mOverlayList.Count > 1)
                    {
                        String lFilename = FileSysUtils.GetFileName(aFilename, true);
                        foreach (GeographicOverlay lOverlay in mOverlayList)
                        {
                            if (String.IsNullOrEmpty(lOverlay.GetGroupName()))
                            {
                                lOverlay.SetGroupName(lFilename);
                            }
                        }
                    }
                }
                catch (Exception lException)
                {
                    exc.ReportException(lException, "");
                }
                // Runs after the try/catch, so the file and progress window are released whether
                // reading succeeded or threw.
                lFile.Close();
                lProgReporter.Close();

                // A load that raised no error but produced no overlay still counts as a failure
                // after this message. This happens, for example, when every record was GeoTIFF or
                // every overlay failed.
                if (lSuccess && mOverlayList.IsEmpty())
                {
                    Map.Instance.ShowMessageDlg(Localization.GetString("core_load_error"),
                        Localization.GetString("core_no_data_could_be_loaded_package"));
                    lSuccess = false;
                }

                // On failure no partial overlays are exposed. mLayerInfoList keeps whatever
                // records were read.
                if (!lSuccess)
                {
                    mOverlayList.Clear();
                }

                if (!String.IsNullOrEmpty(lProjInfoTmp))
                {
                    FileSysUtils.DeleteFile(lProjInfoTmp);
                }
            }

            return lSuccess;
        }

        public OverlayList GetOverlayList()
        {
            return mOverlayList;
        }

        public FeatureTemplateMap GetFeatureTemplateMap()
        {
            return mFeatureTemplateMap;
        }

        /// <summary>
        /// Empty unless every loaded overlay was online and at least one online blob carried
        /// non-empty bounds.
        /// </summary>
        public Rectangle2Dd GetLayerBoundsOverrideGeo()
        {
            return mLayerBoundsOverrideGeo;
        }

        /// <summary>
        /// Empty when the package header has no view-bounds block.
        /// </summary>
        public Rectangle2Dd GetViewBounds()
        {
            return mViewBounds;
        }

        /// <summary>
        /// Reads the header of aFilename and copies its thumbnail into aData. Only a PNG thumbnail
        /// with a nonzero size counts, and success needs the read to return exactly mThumbnailSize
        /// bytes. Export calls this on the current package to carry its thumbnail into the new
        /// file.
        /// </summary>
        public static bool GetThumbnailData(String aFilename, ref byte[] aData)
        {
            bool lSuccess = false;
            MemoryMappedFile lFile = new MemoryMappedFile();
            if (lFile.OpenReadOnlyFile(aFilename, 0))
            {
                try
                {
                    UInt16 lSize = 0;
                    lFile.Read(0, ref lSize);
                    PackedHeader lHeader = new PackedHeader();
                    lHeader.Read(lFile, 0, lSize);
                    if (ThumbnailType.eThumbnailPNG == lHeader.mThumbnailType &&
                        lHeader.mThumbnailSize > 0)
                    {
                        if (lFile.Read(lHeader.mThumbnailOffset, ref aData, lHeader.mThumbnailSize) == lHeader.mThumbnailSize)
                        {
                            lSuccess = true;
                        }
                    }
                    lFile.Close();
                }
                catch (Exception e)
                {
                    exc.ReportException(e, "");
                }
            }
            return lSuccess;
        }

        /// <summary>
        /// Lists the layers of aFilename without keeping any overlays. It repeats Load's header and
        /// version checks and walks the same table. For vector, template, JP2 and grid records it
        /// copies the data to a temporary file only to count features or read dimensions, then
        /// deletes that file. An unknown layer type throws, and the call returns false; entries
        /// already appended to aInfo stay there.
        /// </summary>
        public static bool GetLayerInfo(String aFilename, ref PackageLayerInfoList aInfo)
        {
            bool lSuccess = false;
            MemoryMappedFile lFile = new MemoryMappedFile();
            if (lFile.OpenReadOnlyFile(aFilename, 0))
            {
                try
                {
                    UInt16 lSize = 0;
                    lFile.Read(0, ref lSize);
                    PackedHeader lHeader = new PackedHeader();
                    lHeader.Read(lFile, 0, lSize);

                    if (1 != (lHeader.mFormatVersion / eFormatVersion) &&
                        eGolfFormatVersion != lHeader.mFormatVersion)
                    {
                        throw new Exception("Unknown package format version.");
                    };

                    if ((lHeader.mFlags & HdrFlgs.eGolfVersionOnly) == HdrFlgs.eGolfVersionOnly)
                    {
                        throw new Exception("Data cannot be loaded in this version of TelriRia.\n");
                    }

                    // Same table walk as Load: start at the table offset and step by each record's
                    // mSize.
                    long lLayer = lHeader.mLayerTableOffset;
                    while (lLayer < lHeader.mLayerTableOffset + lHeader.mLayerTableSize)
                    {
                        PackageLayerInfo lOverlayInfo = new PackageLayerInfo();

                        PackedLayerInfo lLayerHeader = new PackedLayerInfo();
                        UInt16 lLayerSize = 0;
                        lFile.Read(lLayer, ref lLayerSize);
                        lLayerHeader.Read(lFile, lLayer, lLayerSize);

                        // Reads the description string character by character until a zero, as
                        // ReadString does. The result becomes the layer name.
                        StringBuilder lName = new StringBuilder();
                        UInt32 j = 0;
                        char c = '\0';
                        do
                        {
                            lFile.Read(lLayer + lLayerHeader.mDescOffset + j, ref c);
                            if (c != 0)
                            {
                                lName.Append(c);
                                j++;
                            }
                        }
                        while (c != 0);
                        lOverlayInfo.mLayerName = lName.ToString();

                        if (LayerType.eLayerTypeGMVector == lLayerHeader.mLayerType)
                        {
                            String lDataTmp = FileSysUtils.CreateTempFile("tmp");
                            if (!FileSysUtils.ParseDataToFile(aFilename, (long)lLayerHeader.mDataOffset, (long)lLayerHeader.mDataSize, lDataTmp))
                            {
                                exc.Assert(false);
                            }

                            TelriRiaOverlay lOverlay = new TelriRiaOverlay(lDataTmp);
                            UInt32 lNumPoints = 0;
                            UInt32 lNumLines = 0;
                            UInt32 lNumAreas = 0;
                            lOverlay.ParseNumFeatures(ref lNumPoints, ref lNumLines, ref lNumAreas);
                            lOverlayInfo.mLayerType = PackageLayerType.Vector;
                            // The feature count is the sum of points, lines and areas.
                            lOverlayInfo.mNumFeatures = lNumPoints + lNumLines + lNumAreas;

                            FileSysUtils.DeleteFile(lDataTmp);
                        }
                        else if (LayerType.eLayerTypeTemplate == lLayerHeader.mLayerType)
                        {
                            // A throwaway template map, so listing a package never adds templates
                            // to any loaded package's shared map.
                            FeatureTemplateMap lFeatureTempMap = new FeatureTemplateMap();
                            String lDataTmp = FileSysUtils.CreateTempFile("tmp");
                            if (!FileSysUtils.ParseDataToFile(aFilename, (long)lLayerHeader.mDataOffset, (long)lLayerHeader.mDataSize, lDataTmp))
                            {
                                exc.Assert(false);
                            }

                            FeatureTemplateOverlay lOverlay = new FeatureTemplateOverlay(lDataTmp, lFeatureTempMap);
                            UInt32 lNumPoints = 0;
                            UInt32 lNumLines = 0;
                            UInt32 lNumAreas = 0;
                            lOverlay.ParseNumFeatures(ref lNumPoints, ref lNumLines, ref lNumAreas);
                            lOverlayInfo.mLayerType = PackageLayerType.Template;
                            lOverlayInfo.mNumFeatures = lNumPoints + lNumLines + lNumAreas;

                            FileSysUtils.DeleteFile(lDataTmp);
                        }
                        else if (LayerType.eLayerTypeGeoTIFF == lLayerHeader.mLayerType)
                        {
                            // GeoTIFF records are reported as Raster without opening their data,
                            // so their width and height stay zero.
                            lOverlayInfo.mLayerType = PackageLayerType.Raster;
                        }
                        else if (LayerType.eLayerTypeJP2 == lLayerHeader.mLayerType)
                        {
                            String lDataTmp = FileSysUtils.CreateTempFile("tmp");
                            if (!FileSysUtils.ParseDataToFile(aFilename, (long)lLayerHeader.mDataOffset, (long)lLayerHeader.mDataSize, lDataTmp))
                            {
                                exc.Assert(false);
                            }

                            JP2Overlay lOverlay = new JP2Overlay(lDataTmp);
                            int lWidth = 0;
                            int lHeight = 0;
                            lOverlay.ParseImageSize(ref lWidth, ref lHeight);
                            lOverlayInfo.mLayerType = PackageLayerType.Raster;
                            lOverlayInfo.mWidth = lWidth;
                            lOverlayInfo.mHeight = lHeight;

                            FileSysUtils.DeleteFile(lDataTmp);
                        }
                        else if (LayerType.eLayerTypeGMGrid == lLayerHeader.mLayerType)
                        {
                            String lDataTmp = FileSysUtils.CreateTempFile("tmp");
                            if (!FileSysUtils.ParseDataToFile(aFilename, (long)lLayerHeader.mDataOffset, (long)lLayerHeader.mDataSize, lDataTmp))
                            {
                                exc.Assert(false);
                            }

                            TelriRiaGridOverlay lOverlay = new TelriRiaGridOverlay(lDataTmp);
                            int lWidth = 0;
                            int lHeight = 0;
                            lOverlay.ParseGridSize(ref lWidth, ref lHeight);
                            lOverlayInfo.mLayerType = PackageLayerType.Grid;
                            lOverlayInfo.mWidth = lWidth;
                            lOverlayInfo.mHeight = lHeight;

                            FileSysUtils.DeleteFile(lDataTmp);
                        }
                        else if (LayerType.eLayerTypeGmmOnline == lLayerHeader.mLayerType)
                        {
                            // Online layers have no pixel dimensions, so width and height are
                            // reported as zero.
                            lOverlayInfo.mLayerType = PackageLayerType.Online;
                            lOverlayInfo.mWidth = 0;
                            lOverlayInfo.mHeight = 0;
                        }
                        else
                        {
                            throw new Exception("Unknown layer type in package file.");
                        }

                        aInfo.Add(lOverlayInfo);
                        lLayer += lLayerHeader.mSize;
                    }

                    lSuccess = true;
                }
                catch (Exception e)
                {
                    exc.ReportException(e, "");
                }
                lFile.Close();
            }

            return lSuccess;
        }

        /// <summary>
        /// Reads the license block of aFilename into aInfo. The file must exist and be recognised
        /// as GMMP format, and the block must be larger than its 4-byte type field. Success needs
        /// the type bytes plus the payload bytes to add up to exactly the block size. For example,
        /// a 20-byte block yields a type and a 16-byte mInfo.
        /// </summary>
        public static bool GetLicenseInfo(string aFilename, ref LicenseInfo aInfo)
        {
            if (!FileSysUtils.FileExists(aFilename))
            {
                return false;
            }

            if (FormatUtils.GetFormat(aFilename) != FormatUtils.Format.GMMP)
            {
                return false;
            }

            bool lSuccess = false;
            MemoryMappedFile lFile = new MemoryMappedFile();
            if (lFile.OpenReadOnlyFile(aFilename, 0))
            {
                try
                {
                    UInt16 lSize = 0;
                    lFile.Read(0, ref lSize);
                    PackedHeader lHeader = new PackedHeader();
                    lHeader.Read(lFile, 0, lSize);

                    if (lHeader.mGmmLicInfoSize > 4)
                    {
                        UInt32 lType = 0;
                        UInt32 lTempSize = lFile.Read(lHeader.mGmmLicInfoOffset, ref lType);

                        aInfo.mType = (LicenseType)lType;

                        // The payload is the block minus the 4-byte type, which is why sizes of 4
                        // or less are rejected above.
                        UInt32 lBufSize = lHeader.mGmmLicInfoSize - 4;
                        aInfo.mInfo = new byte[lBufSize];
                        if ((lTempSize + lFile.Read(lHeader.mGmmLicInfoOffset + 4, ref aInfo.mInfo, lBufSize)) == lHeader.mGmmLicInfoSize)
                        {
                            lSuccess = true;
                        }
                    }

                    lFile.Close();
                }
                catch (Exception e)
                {
                    exc.ReportException(e, "");
                }
            }

            return lSuccess;
        }

        /// <summary>
        /// Writes aOverlayList as a new package at aExportFilename and returns true when at least
        /// one layer was written. aCurrentFilename is the package being saved from; its thumbnail
        /// and license block are copied into the new file. Each overlay is first exported to a
        /// temporary file. The header and layer table are then laid out in memory, and only after
        /// that is the output file opened and written. The layers' temporary files are deleted at
        /// the end, whether or not export succeeded.
        /// </summary>
        public static bool Export(String aExportFilename,
            TelriRiaPackageExportOptions aOptions,
            String aCurrentFilename,
            OverlayList aOverlayList,
            Rectangle2Dd aExportBounds,
            FeatureTemplateMap aFeatureTemplateMap)
        {
            ExportFlags lExportFlags = 0;
            // Passed unchanged to every ExportOverlay call. It stays 0.0 in this method.
            double lSimpThresh = 0.0;

            if (aOptions.Vector.mDoublePrecision)
            {
                lExportFlags |= ExportFlags.eDoublePrecision;
            }
            if (aOptions.Vector.mEmbedImages)
            {
                lExportFlags |= ExportFlags.eEmbedImages;
            }
            if (aOptions.Vector.mEmbedAudio)
            {
                lExportFlags |= ExportFlags.eEmbedAudio;
            }

            bool lSuccess = false;

            exc.Assert(aOverlayList.Count > 0);
            IProgressReporter lProgReporter = Map.Instance.CreateProgressReporter();
            lProgReporter.SetTitle(String.Format(Localization.GetString("core_fmt_exporting"),
                FileSysUtils.GetFileName(aCurrentFilename, true)));

            BufferedFile lFile = new BufferedFile();
            LayerInfoList lLayerInfoList = new LayerInfoList();
            String lProjInfoTmp = "";
            try
            {
                LicenseInfo lLicInfo = new LicenseInfo();
                UInt32 lLicInfoSize = 0;
                // When the current file has a license block it is carried over, sized as 4 type
                // bytes plus the payload.
                if(GetLicenseInfo(aCurrentFilename, ref lLicInfo))
                {
                    lLicInfoSize = (UInt32)(4 + lLicInfo.mInfo.Length);
                }

                byte[] lThumbnailData = new byte[0];
                // A missing or non-PNG thumbnail becomes null, which gives size 0 and type None in
                // the header.
                if (!GetThumbnailData(aCurrentFilename, ref lThumbnailData))
                {
                    lThumbnailData = null;
                }

                UInt32 lThumbnailSize = (UInt32)(lThumbnailData != null ? lThumbnailData.Length : 0);
                ThumbnailType lType = (lThumbnailData != null ? ThumbnailType.eThumbnailPNG : ThumbnailType.eThumbnailNone);

                // Setup Projection
                MeshBasedProjection lProj = null;
                // Only the first overlay's projection is examined. When it is mesh-based it is
                // stored once in the header, and Load hands it to every non-online layer. First
                // needs a non-empty list, as the assert above expects.
                Projection lFirstNativeProj = aOverlayList.First().GetNativeProjection();
                if (lFirstNativeProj.IsMeshBasedProjection())
                {
                    lProj = (MeshBasedProjection)lFirstNativeProj;
                }

                if (lProj != null)
                {
                    lProjInfoTmp = FileSysUtils.CreateTempFile("tmp");
                    if (!SaveGmmProjInfo(lProjInfoTmp, lProj, aExportBounds))
                    {
                        throw new Exception("Failed to save GMM projection info");
                    }
                }

                Rectangle2Dd lBounds = new Rectangle2Dd();
                // lBounds stays empty unless the view-bounds option is set. An empty rectangle
                // later gives a view-bounds size of zero.
                if (aOptions.GeneralGmmp.mIncludeViewBounds)
                {
                    lBounds = Map.CoordinateMapper.GetWorldBounds();
                }

                // Vector overlays get their identifier attributes added before any of them is
                // exported.
                foreach (GeographicOverlay lOverlay in aOverlayList)
                {
                    if (lOverlay.IsVectorOverlay())
                    {
                        ((VectorOverlay)lOverlay).AddGmmidAttributes();
                    }
                }

                // Blocks follow the 49-byte header back to back: thumbnail, license, projection,
                // view bounds, then the layer table. For example, a 1000-byte thumbnail, a 20-byte
                // license, no projection and view bounds put the thumbnail at 49 and the license
                // at 1049. The projection and view-bounds offsets are then both 1069, and the
                // layer table starts at 1101.
                PackedHeader lHeader = new PackedHeader();
                lHeader.mSize = (UInt16)PackedHeader.SizeOf();
                lHeader.mFormatVersion = eFormatVersion;
                lHeader.mThumbnailType = lType;
                lHeader.mThumbnailOffset = lHeader.mSize;
                lHeader.mThumbnailSize = lThumbnailSize;
                lHeader.mGmmLicInfoOffset = lHeader.mThumbnailOffset + lHeader.mThumbnailSize;
                lHeader.mGmmLicInfoSize = lLicInfoSize;
                lHeader.mGmmProjInfoOffset = lHeader.mGmmLicInfoOffset + lHeader.mGmmLicInfoSize;
                lHeader.mGmmProjInfoSize = String.IsNullOrEmpty(lProjInfoTmp) ? 0 : (UInt32)FileSysUtils.GetFileSize(lProjInfoTmp);
                lHeader.mGmmViewBoundsOffset = lHeader.mGmmProjInfoOffset + lHeader.mGmmProjInfoSize;
                // 32 bytes for four doubles, or zero when lBounds stayed empty.
                lHeader.mGmmViewBoundsSize = (UInt32)(lBounds.IsEmpty() ? 0 : 32);
                lHeader.mLayerTableOffset = lHeader.mGmmViewBoundsOffset + lHeader.mGmmViewBoundsSize;

                lProgReporter.SetRange(0, aOverlayList.Count);

                foreach (GeographicOverlay lOverlay in aOverlayList)
                {
                    // Empty overlays are skipped, except template overlays, which are exported
                    // even when empty.
                    if (!lOverlay.IsEmpty() ||
                        lOverlay.IsFeatureTemplateOverlay())
                    {
                        ExportOverlay(lOverlay, aCurrentFilename, lLayerInfoList, aExportBounds, lSimpThresh,
                            lExportFlags, aFeatureTemplateMap);
                    }

                    // Cancelling throws, so the catch reports it and nothing is written. The
                    // output file has not been opened yet at this point.
                    if (lProgReporter.IsCancelRequested())
                    {
                        throw new Exception("Cancel");
                    }

                    lProgReporter.IncrementProgress(1);
                }

                // First pass: compute each record's string and block offsets, relative to the
                // record start, and its total size. The filename goes right after the 117-byte
                // fixed part, and each string takes its length plus one for the terminator. For
                // example, base name a.tif (5) puts the description at 123, and description Roads
                // (5) gives a size of 129 before any optional part.
                foreach (LayerInfo lExportedLayerInfo in lLayerInfoList)
                {
                    lExportedLayerInfo.mLayerInfo.mFilenameOffset = PackedLayerInfo.SizeOf();
                    lExportedLayerInfo.mLayerInfo.mDescOffset = (UInt32)(lExportedLayerInfo.mLayerInfo.mFilenameOffset +
                        lExportedLayerInfo.mBaseFilename.Length + 1);
                    lExportedLayerInfo.mLayerInfo.mSize = (UInt16)(lExportedLayerInfo.mLayerInfo.mDescOffset +
                        lExportedLayerInfo.mDesc.Length + 1);

                    // Optional parts are appended only when present. An absent part keeps offset
                    // zero, which is what both Load and the write pass below test for.
                    if (!String.IsNullOrEmpty(lExportedLayerInfo.mProj))
                    {
                        lExportedLayerInfo.mLayerInfo.mProjOffset = lExportedLayerInfo.mLayerInfo.mSize;
                        lExportedLayerInfo.mLayerInfo.mSize += (UInt16)(lExportedLayerInfo.mProj.Length + 1);
                    }

                    if (lExportedLayerInfo.mCropPoly.Count > 0)
                    {
                        lExportedLayerInfo.mLayerInfo.mCropPolyOffset = lExportedLayerInfo.mLayerInfo.mSize;
                        // A 4-byte count plus 16 bytes per point. For example, a 4-point polygon
                        // takes 68 bytes.
                        lExportedLayerInfo.mLayerInfo.mSize += (UInt16)(4 + (lExportedLayerInfo.mCropPoly.Count * PackedPoint2D.SizeOf()));
                    }

                    if (lExportedLayerInfo.mMetadataBufSize > 0)
                    {
                        lExportedLayerInfo.mLayerInfo.mMetadataOffset = lExportedLayerInfo.mLayerInfo.mSize;
                        lExportedLayerInfo.mLayerInfo.mSize += (UInt16)lExportedLayerInfo.mMetadataBufSize;
                    }

                    if (lExportedLayerInfo.mPaletteBufSize > 0)
                    {
                        lExportedLayerInfo.mLayerInfo.mPaletteOffset = lExportedLayerInfo.mLayerInfo.mSize;
                        lExportedLayerInfo.mLayerInfo.mPaletteSize = lExportedLayerInfo.mPaletteBufSize;
                        lExportedLayerInfo.mLayerInfo.mSize += (UInt16)lExportedLayerInfo.mPaletteBufSize;
                    }

                    if (!String.IsNullOrEmpty(lExportedLayerInfo.mGroupName))
                    {
                        lExportedLayerInfo.mLayerInfo.mGroupNameOffset = lExportedLayerInfo.mLayerInfo.mSize;
                        lExportedLayerInfo.mLayerInfo.mSize += (UInt16)(lExportedLayerInfo.mGroupName.Length + 1);
                    }

                    if (!String.IsNullOrEmpty(lExportedLayerInfo.mCustomElevUnitStr))
                    {
                        lExportedLayerInfo.mLayerInfo.mElevUnitStrOffset = lExportedLayerInfo.mLayerInfo.mSize;
                        lExportedLayerInfo.mLayerInfo.mSize += (UInt16)(lExportedLayerInfo.mCustomElevUnitStr.Length + 1);
                    }

                    if (!String.IsNullOrEmpty(lExportedLayerInfo.mLabelSourceDS))
                    {
                        lExportedLayerInfo.mLayerInfo.mLabelSourceDSOffset = lExportedLayerInfo.mLayerInfo.mSize;
                        lExportedLayerInfo.mLayerInfo.mSize += (UInt16)(lExportedLayerInfo.mLabelSourceDS.Length + 1);
                    }

                    if (!String.IsNullOrEmpty(lExportedLayerInfo.mGMMID))
                    {
                        lExportedLayerInfo.mLayerInfo.mGMMIDOffset = lExportedLayerInfo.mLayerInfo.mSize;
                        lExportedLayerInfo.mLayerInfo.mSize += (UInt16)(lExportedLayerInfo.mGMMID.Length + 1);
                    }

                    // Copies the translucency into the packed record, where Load reads it back for
                    // JP2 layers.
                    lExportedLayerInfo.mLayerInfo.mTranslucency = lExportedLayerInfo.mTranslucency;

                    Rectangle2Dd lGlobalBounds = lExportedLayerInfo.mGlobalBounds;
                    // Fills the record's west, south, east and north fields from the layer's
                    // bounds.
                    lGlobalBounds.GetPoints(
                        ref lExportedLayerInfo.mLayerInfo.mWestLon,
                        ref lExportedLayerInfo.mLayerInfo.mSouthLat,
                        ref lExportedLayerInfo.mLayerInfo.mEastLon,
                        ref lExportedLayerInfo.mLayerInfo.mNorthLat);

                    // The table size is the sum of all record sizes. Data blocks start after the
                    // table.
                    lHeader.mLayerTableSize += lExportedLayerInfo.mLayerInfo.mSize;
                }

                // The output file is opened only after every overlay has been exported and the
                // layout computed. A cancel or failure before this point therefore creates no
                // output file.
                if (!lFile.Open(aExportFilename))
                {
                    throw new Exception("Unable to create archive file " + aExportFilename);
                }

                // At this point the header is final. Data offsets live in the layer records, not
                // the header, and are computed below.
                lHeader.Write(lFile);

                // Each optional block is sought to the offset reserved for it, and only when its
                // size is nonzero.
                if (lHeader.mThumbnailSize > 0)
                {
                    lFile.Seek(lHeader.mThumbnailOffset);
                    lFile.Write(lThumbnailData);
                }

                if(lLicInfoSize > 0)
                {
                    lFile.Seek(lHeader.mGmmLicInfoOffset);
                    lFile.Write((UInt32)(lLicInfo.mType));
                    lFile.Write(lLicInfo.mInfo);
                }

                if (lHeader.mGmmProjInfoSize > 0)
                {
                    lFile.Seek(lHeader.mGmmProjInfoOffset);
                    if (!lFile.AppendFile(lProjInfoTmp, lHeader.mGmmProjInfoSize))
                    {
                        throw new Exception("Failed to save to projection info");
                    }
                }

                if (lHeader.mGmmViewBoundsSize > 0)
                {
                    lFile.Seek(lHeader.mGmmViewBoundsOffset);

                    double lWest = lBounds.Left;
                    double lSouth = lBounds.Bottom;
                    double lEast = lBounds.Right;
                    double lNorth = lBounds.Top;

                    lFile.Write(lWest);
                    lFile.Write(lSouth);
                    lFile.Write(lEast);
                    lFile.Write(lNorth);
                }

                // Second pass: data blocks start after the layer table, each rounded up to a
                // 512-byte boundary. The offset is stored in the record before the record is
                // written, so the table already points at the data. For example, a table ending at
                // 1101 rounds to 1536. A 700-byte layer then ends at 2236, and the next block
                // starts at 2560.
                UInt64 lOverlayHeaderOffset = lHeader.mLayerTableOffset + lHeader.mLayerTableSize;
                // lLayerTableOffset is the absolute position of the record being written. It
                // advances by each record's mSize, as Load's walk does.
                UInt32 lLayerTableOffset = lHeader.mLayerTableOffset;
                foreach (LayerInfo lExportedLayerInfo in lLayerInfoList)
                {
                    lOverlayHeaderOffset = (lOverlayHeaderOffset + 511) >> 9 << 9;
                    lExportedLayerInfo.mLayerInfo.mDataOffset = lOverlayHeaderOffset;

                    lFile.Seek(lLayerTableOffset);
                    lExportedLayerInfo.mLayerInfo.Write(lFile);
                    // Strings are written at the record-relative offsets computed in the first
                    // pass, so their position is set by those offsets, not by the order of these
                    // calls.
                    lFile.Seek(lLayerTableOffset + lExportedLayerInfo.mLayerInfo.mFilenameOffset);
                    lFile.Write(lExportedLayerInfo.mBaseFilename, true);
                    lFile.Seek(lLayerTableOffset + lExportedLayerInfo.mLayerInfo.mDescOffset);
                    lFile.Write(lExportedLayerInfo.mDesc, true);

                    if (lExportedLayerInfo.mLayerInfo.mProjOffset != 0)
                    {
                        lFile.Seek(lLayerTableOffset + lExportedLayerInfo.mLayerInfo.mProjOffset);
                        lFile.Write(lExportedLayerInfo.mProj, true);
                    }

                    if (lExportedLayerInfo.mLayerInfo.mCropPolyOffset != 0)
                    {
                        // The count is written first and then each point in sequence, matching the
                        // offset + 4 + i*16 positions Load reads.
                        UInt32 lNumPoints = (UInt32)lExportedLayerInfo.mCropPoly.Count;
                        UInt32 lOffset = lLayerTableOffset + lExportedLayerInfo.mLayerInfo.mCropPolyOffset;
                        lFile.Seek(lOffset);
                        lFile.Write(lNumPoints);
                        lOffset += 4;
                        PackedPoint2D point = new PackedPoint2D();
                        for (int lPolyPoint = 0; lPolyPoint < lNumPoints; lPolyPoint++)
                        {
                            point.mX = lExportedLayerInfo.mCropPoly[lPolyPoint].X;
                            point.mY = lExportedLayerInfo.mCropPoly[lPolyPoint].Y;
                            point.Write(lFile);
                            lOffset += PackedPoint2D.SizeOf();
                        }
                    }

                    if (lExportedLayerInfo.mLayerInfo.mMetadataOffset != 0)
                    {
                        exc.Assert(lExportedLayerInfo.mMetadataBuf != null);
                        lFile.Seek(lLayerTableOffset + lExportedLayerInfo.mLayerInfo.mMetadataOffset);
                        lFile.Write(lExportedLayerInfo.mMetadataBuf);
                    }

                    if (lExportedLayerInfo.mLayerInfo.mPaletteOffset != 0)
                    {
                        exc.Assert(lExportedLayerInfo.mPaletteBuf != null);
                        lFile.Seek(lLayerTableOffset + lExportedLayerInfo.mLayerInfo.mPaletteOffset);
                        lFile.Write(lExportedLayerInfo.mPaletteBuf);
                    }

                    if (lExportedLayerInfo.mLayerInfo.mGroupNameOffset != 0)
                    {
                        lFile.Seek(lLayerTableOffset + lExportedLayerInfo.mLayerInfo.mGroupNameOffset);
                        lFile.Write(lExportedLayerInfo.mGroupName, true);
                    }

                    if (lExportedLayerInfo.mLayerInfo.mElevUnitStrOffset != 0)
                    {
                        lFile.Seek(lLayerTableOffset + lExportedLayerInfo.mLayerInfo.mElevUnitStrOffset);
                        lFile.Write(lExportedLayerInfo.mCustomElevUnitStr, true);
                    }

                    if (lExportedLayerInfo.mLayerInfo.mLabelSourceDSOffset != 0)
                    {
                        lFile.Seek(lLayerTableOffset + lExportedLayerInfo.mLayerInfo.mLabelSourceDSOffset);
                        lFile.Write(lExportedLayerInfo.mLabelSourceDS, true);
                    }

                    if (lExportedLayerInfo.mLayerInfo.mGMMIDOffset != 0)
                    {
                        lFile.Seek(lLayerTableOffset + lExportedLayerInfo.mLayerInfo.mGMMIDOffset);
                        lFile.Write(lExportedLayerInfo.mGMMID, true);
                    }

                    // Moves past this layer's data, so the next block's rounding starts from the
                    // end of this one.
                    lOverlayHeaderOffset += lExportedLayerInfo.mLayerInfo.mDataSize;
                    lLayerTableOffset += lExportedLayerInfo.mLayerInfo.mSize;
                }

                // Third pass: copy each layer's data to its aligned offset. The in-memory buffer
                // is used when present; otherwise the data comes from the temporary file written
                // by the per-kind exporter.
                foreach (LayerInfo lExportedLayerInfo in lLayerInfoList)
                {
                    lFile.Seek((long)lExportedLayerInfo.mLayerInfo.mDataOffset);
                    if (lExportedLayerInfo.mDataBuf != null)
                    {
                        lFile.Write(lExportedLayerInfo.mDataBuf);
                        lExportedLayerInfo.mDataBuf = null;
                    }
                    else if (!String.IsNullOrEmpty(lExportedLayerInfo.mFilename))
                    {
                        if (!lFile.AppendFile(lExportedLayerInfo.mFilename,
                            (UInt32)lExportedLayerInfo.mLayerInfo.mDataSize))
                        {
                            throw new Exception(String.Format("Unable to open data file '{0}' for copying to " +
                                "archive from layer '{1}' from base filename '{2}'",
                                FileSysUtils.GetFileName(aExportFilename, true),
                                lExportedLayerInfo.mDesc,
                                FileSysUtils.GetFileName(lExportedLayerInfo.mBaseFilename, true)));
                        }
                    }
                }

                // Success also requires that at least one overlay produced a layer record.
                // Overlays outside the export bounds produce none.
                lSuccess = (lLayerInfoList.Count > 0);
            }
            catch (Exception lException)
            {
                exc.ReportException(lException, "");
            }

            // Runs after the try/catch, so the output file and progress window are closed on every
            // path.
            lFile.Close();
            lProgReporter.Close();

            // The temporary projection block is removed on every path.
            if (!String.IsNullOrEmpty(lProjInfoTmp))
            {
                FileSysUtils.DeleteFile(lProjInfoTmp);
            }

            // Delete the temporary files created when saving/embedding the overlays.
            foreach (LayerInfo lExportedLayerInfo in lLayerInfoList)
            {
                if (!String.IsNullOrEmpty(lExportedLayerInfo.mFilename))
                {
                    FileSysUtils.DeleteFile(lExportedLayerInfo.mFilename);
                }
            }

            return lSuccess;
        }

        /// <summary>
        /// Builds a mesh projection from a projection block that has already been copied to its own
        /// file. The block starts with a 26-byte PackedGmmProjInfoHeader whose offsets are relative
        /// to the block start. The two meshes are copied to temporary files for the projection to
        /// load, and the PRJ string is read from its offset. Any failure returns null, and both
        /// mesh temporaries are deleted either way.
        /// </summary>
        private MeshBasedProjection CreateProjectionFromGmmProjInfo(String aFilename)
        {
            MeshBasedProjection lProj = null;

            String lToGeoMeshFile = "";
            String lFromGeoMeshFile = "";

            MemoryMappedFile lFile = new MemoryMappedFile();
            if (lFile.OpenReadOnlyFile(aFilename, 0))
            {
                try
                {
                    UInt16 lSize = 0;
                    lFile.Read(0, ref lSize);
                    PackedGmmProjInfoHeader lHeader = new PackedGmmProjInfoHeader();
                    lHeader.Read(lFile, 0, lSize);

                    lToGeoMeshFile = FileSysUtils.CreateTempFile("tmp");
                    if (!FileSysUtils.ParseDataToFile(aFilename, lHeader.mToGeoMeshOffset,
                        lHeader.mToGeoMeshSize, lToGeoMeshFile))
                    {
                        throw new Exception("Failed to parse To Geo projection mesh from archive.");
                    }

                    lFromGeoMeshFile = FileSysUtils.CreateTempFile("tmp");
                    if (!FileSysUtils.ParseDataToFile(aFilename, lHeader.mFromGeoMeshOffset,
                        lHeader.mFromGeoMeshSize, lFromGeoMeshFile))
                    {
                        throw new Exception("Failed to parse From Geo projection mesh from archive.");
                    }

                    // The PRJ string is read by offset only; mProjSize is not consulted.
                    String lPrjStr = ReadString(lFile, lHeader.mProjOffset);
                    lProj = new MeshBasedProjection();
                    if (!lProj.LoadToGeoMesh(lToGeoMeshFile))
                    {
                        throw new Exception("Failed to load To Geo projection mesh.");
                    }

                    if (!lProj.LoadFromGeoMesh(lFromGeoMeshFile))
                    {
                        throw new Exception("Failed to load From Geo projection mesh.");
                    }

                    lProj.SetPrjStr(lPrjStr);
                }
                catch
                {
                    // The error is swallowed. Load treats null as having no shared projection.
                    lProj = null;
                }
            }

            if (!String.IsNullOrEmpty(lToGeoMeshFile))
            {
                FileSysUtils.DeleteFile(lToGeoMeshFile);
            }

            if (!String.IsNullOrEmpty(lFromGeoMeshFile))
            {
                FileSysUtils.DeleteFile(lFromGeoMeshFile);
            }

            return lProj;
        }

        /// <summary>
        /// Rebuilds an online overlay from its blob at aDataOffset in the package. The blob's own
        /// offsets are relative to its start, as ExportOnlineOverlay wrote them, so the file is
        /// opened at the blob's position and read from zero. As a side effect, non-empty bounds
        /// stored in the blob are merged into mLayerBoundsOverrideGeo. Returns null when no source
        /// could be read or its type or capabilities are not handled below.
        /// </summary>
        private OnlineRasterOverlay ImportOnlineOverlay(String aFilename, UInt64 aDataOffset, UInt64 aDataSize)
        {
            OnlineDataSource lSource = null;
            String lLayerName = "";
            String lLayerStyle = "";

            MemoryMappedFile lFile = new MemoryMappedFile();
            if (lFile.OpenReadOnlyFile(aFilename, (long)aDataOffset))
            {
                // Write the XML file to a temporary file.
                String lSrcTmp = FileSysUtils.CreateTempFile("xml");
                try
                {
                    UInt16 lSize = 0;
                    lFile.Read(0, ref lSize);
                    PackedOnlineLayerInfo lHeader = new PackedOnlineLayerInfo();
                    lHeader.Read(lFile, 0, lSize);

                    BufferedFile lFileOut = new BufferedFile();
                    if (lFileOut.Open(lSrcTmp))
                    {
                        byte[] lSrc = new byte[lHeader.mSourceSize];
                        // The source XML is copied out so OnlineDataSourceList can load it from a
                        // file, using the subtype stored in the header.
                        lFile.Read(lHeader.mSourceOffset, ref lSrc, lHeader.mSourceSize);
                        lFileOut.Write(lSrc);
                        lFileOut.Close();
                    }

                    lLayerName = ReadString(lFile, lHeader.mLayerNameOffset);
                    lLayerStyle = ReadString(lFile, lHeader.mLayerStyleOffset);

                    OnlineDataSourceList lSources = new OnlineDataSourceList();
                    if (lSources.LoadFromXmlFile(lSrcTmp, lHeader.mSubType))
                    {
                        if (!lSources.IsEmpty())
                        {
                            // Only the first source in the XML is used.
                            lSource = lSources[0];
                        }
                    }

                    // The first non-empty bounds are taken as they are; later ones from other
                    // online layers are unioned in.
                    if (!lHeader.mBoundsLatLon.IsEmpty())
                    {
                        if (mLayerBoundsOverrideGeo.IsEmpty())
                        {
                            mLayerBoundsOverrideGeo = lHeader.mBoundsLatLon;
                        }
                        else
                        {
                            mLayerBoundsOverrideGeo.UnionWith(lHeader.mBoundsLatLon);
                        }
                    }
                }
                catch
                {
                }
                // Runs after the catch, so the blob file is closed and the XML temporary removed
                // even when parsing failed.
                lFile.Close();

                FileSysUtils.DeleteFile(lSrcTmp);
            }

            OnlineRasterOverlay lOverlay = null;
            // A null lSource skips the switch. An unlisted source type also falls through, so the
            // result stays null.
            if (lSource != null)
            {
                switch (lSource.mType)
                {
                    case OnlineDataSource.Type.OSM:
                        {
                            lOverlay = new OsmOverlay(lSource);
                        }
                        break;
                    case OnlineDataSource.Type.GoogleMaps:
                        {
                            lOverlay = new GMapOverlay(lSource);
                        }
                        break;
                    case OnlineDataSource.Type.WMS:
                        {
                            WmsCapabilities lCaps = new WmsCapabilities();
                            // Saved sources read their capabilities from the saved data directory.
                            // A path rejected by GetSavedCapabilitiesPath, or a failed load,
                            // leaves the overlay null.
                            if (lSource.mSubType == OnlineDataSource.SubType.Saved)
                            {
                                String lSaveDir = GetSavedCapabilitiesPath(lSource);
                                if (lSaveDir != null &&
                                    lCaps.LoadFromFile(lSaveDir, lSource.mGetCapsURL, lSource.mServiceName))
                                {
                                    lOverlay = new WmsOverlay(lSource, lCaps, lLayerName, lLayerStyle);
                                }
                            }
                            else
                            {
                                // Other sources fetch capabilities from the URL. An unauthorized
                                // reply still creates the overlay, flagged as needing a login, so
                                // Load adds it without loading it. Any other result leaves the
                                // overlay null.
                                switch (lCaps.LoadFromURL(lSource.mGetCapsURL, lSource.mServiceName, "", ""))
                                {
                                    case ServerCapabilities.LoadFromUrlResult.OK:
                                        {
                                            lOverlay = new WmsOverlay(lSource, lCaps, lLayerName, lLayerStyle);
                                        }
                                        break;
                                    case ServerCapabilities.LoadFromUrlResult.FailUnauthorized:
                                        {
                                            lOverlay = new WmsOverlay(lSource, lCaps, lLayerName, lLayerStyle);
                                            lOverlay.SetLoginNeeded(true);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                    case OnlineDataSource.Type.WMTS:
                        {
                            WmtsCapabilities lCaps = new WmtsCapabilities();
                            // Same saved-or-URL choice as the WMS case, with the same handling of
                            // an unauthorized reply.
                            if (lSource.mSubType == OnlineDataSource.SubType.Saved)
                            {
                                String lSaveDir = GetSavedCapabilitiesPath(lSource);
                                if (lSaveDir != null &&
                                    lCaps.LoadFromFile(lSaveDir, lSource.mGetCapsURL, lSource.mServiceName))
                                {
                                    lOverlay = new WmtsOverlay(lSource, lCaps);
                                }
                            }
                            else
                            {
                                switch (lCaps.LoadFromURL(lSource.mGetCapsURL, lSource.mServiceName, "", ""))
                                {
                                    case ServerCapabilities.LoadFromUrlResult.OK:
                                        {
                                            lOverlay = new WmtsOverlay(lSource, lCaps);
                                        }
                                        break;
                                    case ServerCapabilities.LoadFromUrlResult.FailUnauthorized:
                                        {
                                            lOverlay = new WmtsOverlay(lSource, lCaps);
                                            lOverlay.SetLoginNeeded(true);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                }
            }

            return lOverlay;
        }

        /// <summary>
        /// Builds base/savedName/ServerCapabilities.xml under the saved online data directory. The
        /// resolved full path must still start with the resolved base directory plus separator,
        /// compared ordinally. It returns null when a saved name with '..' segments resolves
        /// outside that directory, or when GetFullPath throws.
        /// </summary>
        private static String GetSavedCapabilitiesPath(OnlineDataSource aSource)
        {
            String lBaseDir = FileSysUtils.GetSavedOnlineDataDirectory();
            String lSep = FileSysUtils.GetDirectorySeparator().ToString();
            String lPath = lBaseDir + lSep + aSource.mSavedDataName + lSep + "ServerCapabilities.xml";
            try
            {
                String lFullBase = System.IO.Path.GetFullPath(lBaseDir + lSep);
                String lFullPath = System.IO.Path.GetFullPath(lPath);
                if (!lFullPath.StartsWith(lFullBase, StringComparison.Ordinal))
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return lPath;
        }

        /// <summary>
        /// Reads characters from aOffset up to a zero value and returns them without the
        /// terminator; a zero at aOffset gives an empty string. Each character advances the
        /// position by one, matching the length+1 bytes Export reserves for every string.
        /// </summary>
        private static String ReadString(MemoryMappedFile aFile, long aOffset)
        {
            StringBuilder lName = new StringBuilder();
            UInt32 j = 0;
            char c = '\0';
            do
            {
                aFile.Read(aOffset + j, ref c);
                if (c != 0)
                {
                    lName.Append(c);
                    j++;
                }
            }
            while (c != 0);
            return lName.ToString();
        }

        /// <summary>
        /// Writes aProj into aFilename as a projection block: the 26-byte header, the to-geo mesh,
        /// the from-geo mesh and the zero-terminated PRJ string, back to back. For example, a
        /// 1000-byte to-geo mesh and a 500-byte from-geo mesh are placed at 26 and 1026, and the
        /// PRJ string at 1526. On any failure the output file is deleted and false is returned. The
        /// mesh temporaries are always deleted.
        /// </summary>
        private static bool SaveGmmProjInfo(String aFilename, MeshBasedProjection aProj, Rectangle2Dd aExportBounds)
        {
            bool lSuccess = false;

            String lToGeoMeshFile = FileSysUtils.CreateTempFile("tmp");
            String lFromGeoMeshFile = FileSysUtils.CreateTempFile("tmp");

            try
            {
                if (!aProj.SaveToGeoMesh(lToGeoMeshFile))
                {
                    throw new Exception("Failed to save To Geo projection mesh from projection.");
                }

                if (!aProj.SaveFromGeoMesh(lFromGeoMeshFile))
                {
                    throw new Exception("Failed to save From Geo projection mesh from projection.");
                }

                String lPrjStr = aProj.GetPrjStr();

                // Fill header
                PackedGmmProjInfoHeader lHeader = new PackedGmmProjInfoHeader();
                lHeader.mSize = (UInt16)PackedGmmProjInfoHeader.SizeOf();
                // Offsets in this header count from the start of the block file, which is why Load
                // copies the block out of the package before reading it.
                lHeader.mToGeoMeshOffset = lHeader.mSize;
                lHeader.mToGeoMeshSize = (UInt32)FileSysUtils.GetFileSize(lToGeoMeshFile);
                lHeader.mFromGeoMeshOffset = lHeader.mToGeoMeshOffset + lHeader.mToGeoMeshSize;
                lHeader.mFromGeoMeshSize = (UInt32)FileSysUtils.GetFileSize(lFromGeoMeshFile);
                lHeader.mProjOffset = lHeader.mFromGeoMeshOffset + lHeader.mFromGeoMeshSize;
                lHeader.mProjSize = (UInt32)(lPrjStr.Length + 1);

                // Create file for saving
                BufferedFile lFile = new BufferedFile();
                if(!lFile.Open(aFilename))
                {
                    throw new Exception("Failed to create GMM projection info file");
                }

                // The parts are appended sequentially after the header, so the file order must
                // match the offsets just computed: to-geo mesh, from-geo mesh, then the PRJ
                // string.
                lHeader.Write(lFile);

                if(!lFile.AppendFile(lToGeoMeshFile, lHeader.mToGeoMeshSize))
                {
                    throw new Exception("Failed to save GMM To Geo projection mesh");
                }

                if(!lFile.AppendFile(lFromGeoMeshFile, lHeader.mFromGeoMeshSize))
                {
                    throw new Exception("Failed to save GMM From Geo projection mesh");
                }

                lFile.Write(lPrjStr, true);

                lFile.Close();

                lSuccess = true;
            }
            catch
            {
            }

            FileSysUtils.DeleteFile(lToGeoMeshFile);
            FileSysUtils.DeleteFile(lFromGeoMeshFile);

            if (!lSuccess)
            {
                FileSysUtils.DeleteFile(aFilename);
            }

            return lSuccess;
        }

        /// <summary>
        /// Header of the projection block: a 2-byte size followed by six 4-byte offsets and sizes,
        /// 26 bytes in all. Read demands exactly that size.
        /// </summary>
        private struct PackedGmmProjInfoHeader
        {
            public UInt16 mSize;
            public UInt32 mToGeoMeshOffset;
            public UInt32 mToGeoMeshSize;
            public UInt32 mFromGeoMeshOffset;
            public UInt32 mFromGeoMeshSize;
            public UInt32 mProjOffset;
            public UInt32 mProjSize;

            public void Read(MemoryMappedFile aFile, long aOffset, UInt32 aSize)
            {
                exc.Assert(aSize == SizeOf());

                aOffset += aFile.Read(aOffset, ref mSize);
                aOffset += aFile.Read(aOffset, ref mToGeoMeshOffset);
                aOffset += aFile.Read(aOffset, ref mToGeoMeshSize);
                aOffset += aFile.Read(aOffset, ref mFromGeoMeshOffset);
                aOffset += aFile.Read(aOffset, ref mFromGeoMeshSize);
                aOffset += aFile.Read(aOffset, ref mProjOffset);
                aOffset += aFile.Read(aOffset, ref mProjSize);
            }

            public void Write(BufferedFile aFile)
            {
                aFile.Write(mSize);
                aFile.Write(mToGeoMeshOffset);
                aFile.Write(mToGeoMeshSize);
                aFile.Write(mFromGeoMeshOffset);
                aFile.Write(mFromGeoMeshSize);
                aFile.Write(mProjOffset);
                aFile.Write(mProjSize);
            }

            static public UInt32 SizeOf()
            {
                return 26;
            }
        };

        /// <summary>
        /// Applies a layer record's options to a newly built overlay before it loads. Group and
        /// description are set only on an overlay that is not yet loaded. A projection is chosen
        /// only when the overlay has none of its own: the package's shared mesh projection wins for
        /// non-online layers, otherwise the record's PRJ text is parsed. A null result from either
        /// leaves the overlay's projection unchanged. The record's identifier is always copied
        /// over, even when empty.
        /// </summary>
        private static void InitLayerOptions(
            GeographicOverlay aLayer, 
            LayerInfo aLayerInfo, 
            PackedHeader aHeader)
        {
            if (!aLayer.IsLoaded())
            {
                aLayer.SetGroupName(aLayerInfo.mGroupName);
                aLayer.SetDescription(aLayerInfo.mDesc);
            }

            // Attributes
            if (aLayer.IsVectorOverlay())
            {
                VectorOverlay lVectorOverlay = aLayer as VectorOverlay;
                // Vector overlays receive the filename string stored in the record as their
                // metadata filename, plus any metadata pairs parsed from the record.
                lVectorOverlay.SetMetadataFilename(aLayerInfo.mFilename);

                if (aLayerInfo.mMetadataList.Count > 0)
                {
                    lVectorOverlay.SetExtraMetadataList(aLayerInfo.mMetadataList);
                }
            }

            if (aLayer.GetNativeProjection() == null)
            {
                Projection lOverlayProj = null;
                if (aLayerInfo.mAuxiliaryProjection != null && !aLayer.IsOnlineRasterOverlay())
                {
                    lOverlayProj = aLayerInfo.mAuxiliaryProjection;
                }
                else if (!String.IsNullOrEmpty(aLayerInfo.mProj))
                {
                    lOverlayProj = PRJFile.GetProjectionFromPRJString(aLayerInfo.mProj);
                }

                if (lOverlayProj != null)
                {
                    aLayer.SetNativeProjection(lOverlayProj);
                }
            }

            aLayer.SetGMMID(aLayerInfo.mGMMID);
        }

        /// <summary>
        /// Exports one overlay to a fresh temporary file and, on success, appends a LayerInfo to
        /// aLayerInfoList; Export later copies that file into the package. Online rasters are
        /// tested before plain rasters. An overlay of none of the three kinds adds nothing.
        /// </summary>
        private static void ExportOverlay(GeographicOverlay aOverlay, String aCurrentFilename,
            LayerInfoList aLayerInfoList, Rectangle2Dd aExportBounds, double aSimpThresh, ExportFlags aExportFlags,
            FeatureTemplateMap aFeatureTemplateMap)
        {
            String lFilename = FileSysUtils.CreateTempFile("tmp");
            if (String.IsNullOrEmpty(lFilename))
            {
                // No temporary file could be created, so the overlay is skipped and no record is
                // added.
                return;
            }

            if (aOverlay.IsOnlineRasterOverlay())
            {
                ExportOnlineOverlay(aOverlay as OnlineRasterOverlay, lFilename, aLayerInfoList);
            }
            else if (aOverlay.IsRasterOverlay())
            {
                ExportRasterOverlay(aOverlay as RasterOverlay, lFilename, aCurrentFilename, 
                    aLayerInfoList, aExportBounds);
            }
            else if (aOverlay.IsVectorOverlay())
            {
                ExportVectorOverlay(aOverlay as VectorOverlay, lFilename, aLayerInfoList, aExportBounds, 
                    aSimpThresh, aExportFlags, aFeatureTemplateMap);
            }
        }

        /// <summary>
        /// Writes an online overlay as a self-describing blob: a 54-byte PackedOnlineLayerInfo, the
        /// source saved as XML, then the layer name and style as zero-terminated strings. For
        /// example, 300 bytes of XML place the name at 354, and the name roads puts the style at
        /// 360. The stored bounds are the current map view, not the overlay's extent. A record is
        /// added only when the whole blob was written.
        /// </summary>
        private static void ExportOnlineOverlay(OnlineRasterOverlay aOverlay,
            String aExportFilename, LayerInfoList aLayerInfoList)
        {
            // Get Source from Overlay (to create XML from later)
            OnlineDataSource lSource = aOverlay.GetSource();

            // Get WMS layer name and style if this is a WMS map image
            String lLayerName = "";
            String lLayerStyle = "";
            switch (lSource.mType)
            {
                // WMS and WMTS overlays supply a layer name and style. Other types store two empty
                // strings.
                case OnlineDataSource.Type.WMS:
                case OnlineDataSource.Type.WMTS:
                    {
                        WmsOverlay lWmsOverlay = aOverlay as WmsOverlay;
                        exc.Assert(lWmsOverlay != null);
                        lLayerName = lWmsOverlay.GetLayerName();
                        lLayerStyle = lWmsOverlay.GetLayerStyle();
                    }
                    break;
            }

            // Saving to a XML Document
            bool lSuccess = false;
            String lTempSrcFilename = FileSysUtils.CreateTempFile("xml");
            try
            {
                OnlineDataSourceList lList = new OnlineDataSourceList();
                lList.Add(lSource);
                if(!lList.SaveToXmlFile(lTempSrcFilename, true, true, true))
                {
                    throw new Exception("Exception exporting online source.");
                }

                // The current world view bounds are converted to WGS 84 degrees for storage. On
                // load they feed mLayerBoundsOverrideGeo.
                Rectangle2Dd lGlobalBoundsWorld = Map.CoordinateMapper.GetWorldBounds();
                GeographicProjection lGeographicProj = new GeographicProjection(Datum.WGS_84, Unit.DegreeUnit);
                Rectangle2Dd lGlobalBoundsLatLong = CoordinateTransforms.ProjectRectangle(lGlobalBoundsWorld,
                    CoordinateTransforms.GlobalProjection, lGeographicProj, 4, 4, false);

                PackedOnlineLayerInfo lHeader = new PackedOnlineLayerInfo();
                lHeader.mSize = PackedOnlineLayerInfo.SizeOf();
                lHeader.mSubType = lSource.mSubType;
                lHeader.mBoundsLatLon = lGlobalBoundsLatLong;
                lHeader.mSourceOffset = lHeader.mSize;
                lHeader.mSourceSize = (UInt32)FileSysUtils.GetFileSize(lTempSrcFilename);
                lHeader.mLayerNameOffset = lHeader.mSourceOffset + lHeader.mSourceSize;
                lHeader.mLayerStyleOffset = lHeader.mLayerNameOffset + (UInt32)lLayerName.Length + 1;

                BufferedFile lFile = new BufferedFile();
                if (lFile.Open(aExportFilename))
                {
                    lHeader.Write(lFile);

                    {
                        MemoryMappedFile lFileIn = new MemoryMappedFile();

                        if (lFileIn.OpenReadOnlyFile(lTempSrcFilename, 0))
                        {
                            byte[] lSrc = new byte[lHeader.mSourceSize];
                            lFileIn.Read(0, ref lSrc, lHeader.mSourceSize);
                            lFile.Seek(lHeader.mSourceOffset);
                            lFile.Write(lSrc);
                            lFileIn.Close();
                        }
                    }

                    lFile.Seek(lHeader.mLayerNameOffset);
                    lFile.Write(lLayerName, true);

                    lFile.Seek(lHeader.mLayerStyleOffset);
                    lFile.Write(lLayerStyle, true);
                    lFile.Close();

                    lSuccess = true;
                }
            }
            catch
            {
            }

            FileSysUtils.DeleteFile(lTempSrcFilename);

            if (lSuccess)
            {
                LayerInfo lLayerInfo = new LayerInfo();
                lLayerInfo.mLayerInfo.mLayerType = LayerType.eLayerTypeGmmOnline;
                // The data size is measured from the written blob, so Export copies exactly what
                // was written.
                lLayerInfo.mLayerInfo.mDataSize = FileSysUtils.GetFileSize(aExportFilename);
                lLayerInfo.mDesc = aOverlay.GetDescription();
                lLayerInfo.mGroupName = aOverlay.GetGroupName();
                lLayerInfo.mFilename = aExportFilename;
                lLayerInfo.mBaseFilename = aOverlay.GetFilenameWithoutPath();
                SaveMetadataList(lLayerInfo, aOverlay);

                // An identifier is generated when the overlay has none, so every exported record
                // carries one.
                String lGMMID = aOverlay.GetGMMID();
                if (String.IsNullOrEmpty(lGMMID))
                {
                    lGMMID = GmmpDiff.GenerateGMMID();
                }
                lLayerInfo.mGMMID = lGMMID;

                aLayerInfoList.Add(lLayerInfo);
            }
        }

        /// <summary>
        /// Exports a grid or JP2 raster by copying its source file unchanged, provided the overlay
        /// overlaps the export bounds. Other raster kinds and non-overlapping overlays add nothing.
        /// The copy counts only when its size equals the source file's size.
        /// </summary>
        private static void ExportRasterOverlay(RasterOverlay aOverlay, String aExportFilename,
            String aCurrentFilename, LayerInfoList aLayerInfoList, Rectangle2Dd aExportBounds)
        {
            Rectangle2Dd lOverlayBounds = aOverlay.GetGlobalBoundingRect();
            Rectangle2Dd lCommonBounds = new Rectangle2Dd();
            if (lCommonBounds.IntersectRect(lOverlayBounds, aExportBounds))
            {
                LayerInfo lExportedLayerInfo = new LayerInfo();
                if (aOverlay.IsVertical())
                {
                    lExportedLayerInfo.mLayerInfo.mLayerType = LayerType.eLayerTypeGMGrid;
                }
                else if (aOverlay is JP2Overlay)
                {
                    lExportedLayerInfo.mLayerInfo.mLayerType = LayerType.eLayerTypeJP2;
                }
                else
                {
                    return;
                }

                RasterOverlay.SpatialRes lPixelSize = aOverlay.GetPixelSizeMeters();
                lExportedLayerInfo.mLayerInfo.mPixelSizeMetersX = lPixelSize.ResX;
                lExportedLayerInfo.mLayerInfo.mPixelSizeMetersY = lPixelSize.ResY;

                // Image size falls back to 512 when unknown and is scaled to the part inside the
                // export bounds. For example, 1000 columns with a half-width overlap give
                // ceil(500) = 500. A record is made only when both counts stay positive.
                int lNumCols = aOverlay.GetImageWidth();
                int lNumRows = aOverlay.GetImageHeight();
                if(lNumCols <= 0)
                {
                    lNumCols = 512;
                }

                if(lNumRows <= 0)
                {
                    lNumRows = 512;
                }

                if (!lCommonBounds.Equals(lOverlayBounds))
                {
                    lNumCols = (int)Math.Ceiling(lCommonBounds.Width() * lNumCols / lOverlayBounds.Width());
                    lNumRows = (int)Math.Ceiling(lCommonBounds.Height() * lNumRows / lOverlayBounds.Height());
                }

                if (lNumCols > 0 && lNumRows > 0)
                {
                    bool lSuccess = false;
                    RasterOverlayList lRasterOverlays = new RasterOverlayList();
                    lRasterOverlays.Add(aOverlay);

                    String lOrigFilename = aOverlay.GetFilename();
                    if (!String.IsNullOrEmpty(lOrigFilename))
                    {
                        UInt64 lFileSize = FileSysUtils.GetFileSize(lOrigFilename);
                        if (lFileSize > 0)
                        {
                            // The package stores the raster's original file bytes rather than a
                            // re-encoded image.
                            FileSysUtils.CopyFile(lOrigFilename, aExportFilename);

                            if (lFileSize == FileSysUtils.GetFileSize(aExportFilename))
                            {
                                lSuccess = true;
                            }
                        }
                    }

                    // Non-vertical layers store their projection as PRJ text, with each line
                    // ending in a newline. Grid layers store no PRJ text here.
                    if (lSuccess && !aOverlay.IsVertical())
                    {
                        // Get the PRJ file (store the 
                        // projection definition)
                        Projection lDestProj = aOverlay.GetNativeProjection();

                        String lPrjFilename = "";
                        StringList lTempPrjList = PRJFile.SaveProjectionToPRJStringList(lDestProj, ref lPrjFilename, 
                            ElevUnits.Unknown);

                        for (int i = 0; i < lTempPrjList.Count; i++)
                        {
                            lTempPrjList[i] += "\n";
                            lExportedLayerInfo.mProj += lTempPrjList[i];
                        }
                    }

                    if (lSuccess)
                    {
                        // Crop polygon, bounds, translucency and data size are taken only after
                        // the copy has succeeded. mGlobalBounds is the overlap with the export
                        // bounds, not the full extent.
                        lExportedLayerInfo.mCropPoly = aOverlay.GetCropPolygonAuto();
                        lExportedLayerInfo.mDesc = aOverlay.GetDescription();
                        lExportedLayerInfo.mGlobalBounds = lCommonBounds;
                        lExportedLayerInfo.mGroupName = aOverlay.GetGroupName();
                        lExportedLayerInfo.mFilename = aExportFilename;
                        lExportedLayerInfo.mBaseFilename = aOverlay.GetFilenameWithoutPath();
                        lExportedLayerInfo.mTranslucency = aOverlay.GetTranslucency();

                        lExportedLayerInfo.mLayerInfo.mDataSize = FileSysUtils.GetFileSize(aExportFilename);

                        SaveMetadataList(lExportedLayerInfo, aOverlay);

                        SavePalette(lExportedLayerInfo, aOverlay);

                        String lGMMID = aOverlay.GetGMMID();
                        if (String.IsNullOrEmpty(lGMMID))
                        {
                            lGMMID = GmmpDiff.GenerateGMMID();
                        }
                        lExportedLayerInfo.mGMMID = lGMMID;

                        aLayerInfoList.Add(lExportedLayerInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Exports a vector or template overlay through its own exporter into the temporary file
        /// and records it. Template overlays are exported even when they do not overlap the export
        /// bounds.
        /// </summary>
        private static void ExportVectorOverlay(VectorOverlay aOverlay, String aExportFilename,
            LayerInfoList aLayerInfoList, Rectangle2Dd aExportBounds, double aSimpThresh, ExportFlags aExportFlags,
            FeatureTemplateMap aFeatureTemplateMap)
        {
            Rectangle2Dd lOverlayBounds = aOverlay.GetGlobalBoundingRect();
            Rectangle2Dd lCommonBounds = new Rectangle2Dd();
            if (lCommonBounds.IntersectRect(lOverlayBounds, aExportBounds)
                || aOverlay.IsFeatureTemplateOverlay() /* Don't check templates overlay bounds in case bounds are large */)
            {
                LayerInfo lExportedLayerInfo = new LayerInfo();
                lExportedLayerInfo.mLayerInfo.mLayerType = 
                    aOverlay.IsFeatureTemplateOverlay() ? LayerType.eLayerTypeTemplate : LayerType.eLayerTypeGMVector;

                // Hidden features are always discarded and raster layers always skipped. Single
                // precision is used unless the package flags ask for double precision. The other
                // package flags map one to one onto the overlay exporter's flags.
                TelriRiaOverlay.ExportFlags lOvlExportFlags = 0;
                lOvlExportFlags |= TelriRiaOverlay.ExportFlags.eDiscardHidden;
                lOvlExportFlags |= TelriRiaOverlay.ExportFlags.eSkipRasterLayers;
                if ((aExportFlags & ExportFlags.eDoublePrecision) == 0)
                {
                    lOvlExportFlags |= TelriRiaOverlay.ExportFlags.eSinglePrecision;
                }
                if ((aExportFlags & ExportFlags.eDiscardAttributes) != 0)
                {
                    lOvlExportFlags |= TelriRiaOverlay.ExportFlags.eDiscardAttributes;
                }
                if ((aExportFlags & ExportFlags.eKeepAllStyles) != 0)
                {
                    lOvlExportFlags |= TelriRiaOverlay.ExportFlags.eKeepAllStyles;
                }
                if ((aExportFlags & ExportFlags.eEmbedImages) != 0)
                {
                    lOvlExportFlags |= TelriRiaOverlay.ExportFlags.eEmbedImages;
                }
                if ((aExportFlags & ExportFlags.eEmbedAudio) != 0)
                {
                    lOvlExportFlags |= TelriRiaOverlay.ExportFlags.eEmbedAudio;
                }
                if ((aExportFlags & ExportFlags.eNoAreaFeatures) != 0)
                {
                    lOvlExportFlags |= TelriRiaOverlay.ExportFlags.eNoAreaFeatures;
                }
                if ((aExportFlags & ExportFlags.eNoLineFeatures) != 0)
                {
                    lOvlExportFlags |= TelriRiaOverlay.ExportFlags.eNoLineFeatures;
                }
                if ((aExportFlags & ExportFlags.eNoPointFeatures) != 0)
                {
                    lOvlExportFlags |= TelriRiaOverlay.ExportFlags.eNoPointFeatures;
                }

                bool lSuccess = false;
                // Vector layers go through the list exporter with a one-element list. Templates go
                // through the template exporter together with the shared template map.
                if (LayerType.eLayerTypeGMVector == lExportedLayerInfo.mLayerInfo.mLayerType)
                {
                    VectorOverlayList lOverlays = new VectorOverlayList();
                    lOverlays.Add(aOverlay);
                    lSuccess = TelriRiaOverlay.Export(
                        lOverlays,
                        aExportFilename,
                        aExportBounds, aSimpThresh, lOvlExportFlags,
                        lExportedLayerInfo.mDesc);
                }
                else if (LayerType.eLayerTypeTemplate == lExportedLayerInfo.mLayerInfo.mLayerType)
                {
                    lSuccess = FeatureTemplateOverlay.Export(
                        aOverlay as FeatureTemplateOverlay,
                        aExportFilename,
                        aExportBounds, aSimpThresh, lOvlExportFlags,
                        lExportedLayerInfo.mDesc, aFeatureTemplateMap);
                }

                if (lSuccess)
                {
                    lExportedLayerInfo.mDesc = aOverlay.GetDescription();
                    lExportedLayerInfo.mGlobalBounds = lCommonBounds;
                    lExportedLayerInfo.mGroupName = aOverlay.GetGroupName();
                    lExportedLayerInfo.mFilename = aExportFilename;
                    lExportedLayerInfo.mBaseFilename = aOverlay.GetFilenameWithoutPath();
                    // Vector records carry no PRJ text.
                    lExportedLayerInfo.mProj = "";

                    // The data size is measured from the written file, so the record matches
                    // exactly what Export copies.
                    lExportedLayerInfo.mLayerInfo.mDataSize = FileSysUtils.GetFileSize(aExportFilename);

                    SaveMetadataList(lExportedLayerInfo, aOverlay);

                    String lGMMID = aOverlay.GetGMMID();
                    if (String.IsNullOrEmpty(lGMMID))
                    {
                        lGMMID = GmmpDiff.GenerateGMMID();
                    }
                    lExportedLayerInfo.mGMMID = lGMMID;

                    aLayerInfoList.Add(lExportedLayerInfo);
                }
            }
        }

        private static void SaveMetadataList(LayerInfo aLayerInfo, GeographicOverlay aOverlay) 
        {
        }

        private static void SavePalette(LayerInfo aLayerInfo, RasterOverlay aOverlay)
        {
        }
    }
}
