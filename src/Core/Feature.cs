using System;
using static WelvaZo.Core.DoublyLinkedList<WelvaZo.Core.FeaturePoint>;

namespace WelvaZo.Core
{
    /// <summary>
    /// This struct holds information for an attribute name/value pair.
    /// </summary>
    public class AttrValue
    {
        /// <summary>
        /// Constructor. Initializes the name and value strings to empty.
        /// </summary>
        public AttrValue()
        {
            mName = "";
            mValue = "";
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aName">Attribute name.</param>
        /// <param name="aValue">Attribute value.</param>
        public AttrValue(string aName, string aValue)
        {
            mName = aName;
            mValue = aValue;
        }

        /// <summary>
        /// Attribute name.
        /// </summary>
        public string Name 
        {
            get
            {
                return mName;
            }

            set
            {
                mName = value;
            }
        }

        /// <summary>
        /// Attribute value.
        /// </summary>
        public string Value
        {
            get
            {
                return mValue;
            }

            set
            {
                mValue = value;
            }
        }

        //
        // Private Data Members
        //
        private string mName;
        private string mValue;
    };

    public class AttrValueIdx : System.Tuple<uint, uint>
    {
        public AttrValueIdx(uint aFirst, uint aSecond) : base(aFirst, aSecond) { }
    };
    public class AttrValueIdxList : ListEx<AttrValueIdx>
    {
        public AttrValueIdxList() { }
        public AttrValueIdxList(int aCapacity) : base(aCapacity) { }

        public void Add(AttrValue aAttrValue, VectorOverlay aParent)
        {
            Add(aAttrValue.Name, aAttrValue.Value, aParent);
        }
        public void Add(string aName, string aValue, VectorOverlay aParent)
        {
            // Each name and value is stored as an index into the parent overlay's string table, so
            // the pair only has meaning relative to that overlay.
            AttrValueIdx newItem = new AttrValueIdx(aParent.AddStringToStringTable(aName), aParent.AddStringToStringTable(aValue));
            Add(newItem);
        }

        public AttrValueList GetAttributeValuePairs(VectorOverlay aParent)
        {
            return aParent.GetAttributeValueList(this);
        }
    };
    public class AttrValueList : ListEx<AttrValue>
    {
        public AttrValueList() { }
        public AttrValueList(int aCapacity) : base(aCapacity) { }

        public AttrValueList(AttrValueList aSrc) : base(aSrc.Count)
        {
            foreach (AttrValue rAttr in aSrc)
                Add(new AttrValue(rAttr.Name, rAttr.Value));
        }

        public void Add(string aName, string aValue, bool aReplaceExisting = false)
        {
            // With replacement on, an existing name is updated in place, ignoring case. Otherwise
            // a duplicate name is appended.
            if (aReplaceExisting)
            {
                SetAttribute(aName, aValue);
                return;
            }
            Add(new AttrValue(aName, aValue));
        }
        public void AddList(AttrValueList aList, bool aReplaceExisting = false)
        {
            foreach (AttrValue attr in aList)
                Add(attr.Name, attr.Value, aReplaceExisting);
        }

        public bool HasAttribute(string aName)
        {
            foreach (AttrValue attr in this)
            {
                if (string.Compare(attr.Name, aName, StringComparison.CurrentCultureIgnoreCase) == 0)
                    return true;
            }
            return false;
        }

        public string GetAttributeValue(string aName)
        {
            foreach (AttrValue attr in this)
            {
                if (string.Compare(attr.Name, aName, StringComparison.CurrentCultureIgnoreCase) == 0)
                    return attr.Value;
            }
            return "";
        }

        public void SetAttribute(string aName, string aValue)
        {
            // see if the attribute already exists
            foreach (AttrValue attr in this)
            {
                if (string.Compare(attr.Name, aName, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    // The value is updated in place, keeping the attribute's position in the list
                    // and its original name casing.
                    attr.Value = aValue;
                    return;
                    // attribute already exists so we set the value
                }
            }

            // if we didn't find it, just add it
            this.Add(new AttrValue(aName, aValue));
        }

        public bool Remove(string aName)
        {
            // Only the first match is removed, and returning straight away keeps the enumeration
            // from continuing after the list has changed.
            foreach (AttrValue attr in this)
            {
                if (string.Compare(attr.Name, aName, StringComparison.CurrentCultureIgnoreCase) == 0)
                    return Remove(attr);   // found the attribute so just remove it
            }
            return false;
        }

        public string GetNextAudioLink()
        {
            int i = 1;

            // This tries "AUDIO_LNK_1", then "AUDIO_LNK_2" and so on, and returns the first name
            // not present, ignoring case. Gaps are reused, so with _1 and _3 present the result is
            // _2.
            while (true)
            {
                string aud_name = String.Format("{0}_{1}", Feature.AttachedAudioAttrName, i);

                if (!HasAttribute(aud_name))
                    return aud_name;

                ++i;
            }
        }

        public string GetNextFileLink()
        {
            int i = 1;

            // This probes "FILE_LNK_1" upward and returns the first free name. A gap left by a
            // removed link is filled first.
            while (true)
            {
                string file_name = String.Format("{0}_{1}", Feature.FileLinkAttrName, i);

                if (!HasAttribute(file_name))
                    return file_name;

                ++i;
            }
        }

        /// <summary>
        /// Sorts the list alphabetically by attribute name.
        /// </summary>
        public void SortByName()
        {
            // sort list by name
            Sort(delegate(AttrValue x, AttrValue y) { return x.Name.CompareTo(y.Name); });
        }

        public bool GetBooleanAttributeValue(string aAttrName, bool aDefault)
        {
            bool bHasAttr = HasAttribute(aAttrName);

            string attr_val = GetAttributeValue(aAttrName);

            // An empty value falls through so that a present but empty attribute counts as true,
            // while a missing one returns aDefault.
            if (!string.IsNullOrEmpty(attr_val))
                return StringUtils.EvaluateBooleanValue(attr_val, aDefault);
            else if (!bHasAttr)
                return aDefault;

            return true;   // attribute specified but no value assigned, probably just want to use existense to identify boolean attribute
        }
    };

    public class AttrValueListList : ListEx<AttrValueList>
    {
        public AttrValueListList() { }
        public AttrValueListList(int aCapacity) : base(aCapacity) { }
    };
    public class FeatureLayerGroupId : System.Tuple<VectorOverlay, uint>
    {
        public FeatureLayerGroupId(VectorOverlay aOverlay, uint aId) : base(aOverlay, aId) { }
    };

    /// <summary>
    /// Class that represents an object in a vector layer. The object has a format and can have attributes.
    /// </summary>
    public abstract class Feature
    {
        /// <summary>
        /// Feature type.
        /// </summary>
        public enum FeatureType
        {
            ePoint,    // point feature
            eLine,     // line feature
            eArea      // area feature
        };

        public enum PointListFlags : uint
        {
            eGetGlobal = 1,
            eFullProjection = 2,
            eAddIslands = 4,
            eNoIslands = 0,
            eNoTriangles = 0, // no flag adds triangles
            eDispIslandsOnly = 8,
            eNoElevs = 16,
            eConvertElevsToMeters = 32,
            eConvertElevsForExport = 64,
            eNoTimes = 128,
            eCheckClipPoly = 256,
            eModifiedOnly = 512,
            eDiscardDeleted = 1024,
            eNoLookAt = 2048, // look at points are not part of the actual vector geometry and will not show up in some API results like AddVectorFeature
        };

        public const string AttachedAudioAttrName = "AUDIO_LNK";
        public const string AttachedImageAttrName = "IMAGE_LINK";
        public const string FileLinkAttrName = "FILE_LNK";
        public const string NotationAttrName = "NOTATION";
        public const string IndexInLayerAttrName = "INDEX_IN_LAYER"; // attribute name for feature's index within its vector layer

        public const byte MIN_DRAW_PRIORITY = 0;
        public const byte MAX_DRAW_PRIORITY = 255;

        // the minimum bounding rectangle (MBR) of the vector feature in the overlay's native projection
        protected Rectangle2Dd mBoundsNative;
        // the minimum bounding rectangle (MBR) of the vector feature converted to the global projection
        protected Rectangle2Dd mBoundsGlobal;

        private uint mFlags = 0;

        protected enum Flags : uint   // bit flags to track feature state and properties
        {
            eSelected = 0,  // true if feature is currently selected
            eDeleted = 1,  // true if the feature has been deleted (soft-deleted that is)
            eModified = 2,  // true if the feature has been edited in some way since being added or imported
        };

        private VectorOverlay mParent;

        protected static UIFactory.Font mDefaultLabelFont = new UIFactory.Font();
        private AttrValueIdxList mAttrValIdxList;

        private string mEditedLabel;     // label updated from initial value
        private string mEditedDescription;    // description updated from initial value
        private AttrValueList mEditedAttrList;   // shape attributes updated after initial value
        private UIFactory.Font mEditedLabelFont;      // updated label font information

        protected class VectorSymbolInfo {
            public Point2Di mScreenOffset;
            public double mRotationDeg;
            public double mScale;
            public VectorSymbolInfo() {
                this.mScreenOffset = new Point2Di(0,0);
                this.mRotationDeg = 0.0;
                this.mScale = 1;
            }
            public VectorSymbolInfo(Point2Di aScreenOffset, double aRotationDeg, double aScale) {
                this.mScreenOffset = aScreenOffset;
                this.mRotationDeg = aRotationDeg;
                this.mScale = aScale;
            }
        }
        private VectorSymbolInfo mVectorSymbolInfo = null;

        public void SetVectorSymbolInfo(Point2Di aOffset, double aRotationDeg, double aScale) {
            this.mVectorSymbolInfo = new VectorSymbolInfo(aOffset, aRotationDeg, aScale);
        }
        public abstract FeatureType GetFeatureType();

        /// <summary>
        /// Retrieves feature's vertices. 
        /// </summary>
        /// <param name="aVertexList">List to append feature's vertices to</param>
        /// <param name="aFlags">Flags that control how vertices are retrieved.</param>
        public abstract bool GetVertices(ref VertexList aVertexList, UInt32 aFlags);

        /// <summary>
        /// Checks if a given feature is 3D.
        /// </summary>
        /// <returns>true if 3D or false if 2D</returns>
        public abstract bool Is3D();

        /// <summary>
        /// Calculates the feature's minimum bounding rectangle in native coordinates by examining the position of all the vertices of the feature.
        /// </summary>
        public abstract void CalculateBounds();

        /// <summary>
        /// Checks if feature intersects clip rectangle
        /// </summary>
        /// <param name="aRect">Rectangle in feature's native projection</param>
        /// <param name="aDoClipTest">Perform clip testing. Note that this test is currently only done for points.</param>
        /// <returns>True if the feature intersects rectangle</returns>
        public abstract bool IntersectsRect(Rectangle2Dd aRect, bool aDoClipTest = false);

        /// <summary>
        /// Determines if the given screen coordinates are close to any of the feature's vertices 
        /// </summary>
        /// <param name="aSelectPt">Position in screen coordinates</param>
        /// <param name="aMaxDist">Maximum distance (in pixels) from vertex to be considered a hit</param>
        public abstract bool IsFeatureNearSelection(Point2Di aSelectPt, uint aMaxDist, ref uint aDistSquared);

        /// <summary>
        /// Gets the classification name of a feature instance.
        /// </summary>
        /// <returns>A string holding the classification name.</returns>
        public abstract string GetClassificationName();

        /// <summary>
        /// Checks whether the classification for this feature is unknown.
        /// </summary>
        /// <returns> True if classification is unknown, false otherwise.</returns>
        public abstract bool IsUnknownType();

        public virtual string GetOriginalLabel()
        {
            return "";
        }
        public virtual string GetOriginalDescription()
        {
            return GetDefaultDescription();
        }
        public virtual string GetDefaultDescription()
        {
            return GetClassificationName();
        }

        public virtual void ReassignParent(VectorOverlay aNewParent)   // make this feature belong to a new parent
        {
            if (mParent != aNewParent)
            {
                // Both overlays are flagged modified because the feature leaves one and joins the
                // other.
                mParent.SetModified(true);
                aNewParent.SetModified(true);
                SetModified(true);

                // Attributes must be read as strings while mParent still points at the old
                // overlay, because the stored indexes refer to its string table.
                AttrValueList attrList = GetAttributeValuePairs();   // get current attributes

                // The indexes are cleared before the parent changes so no index from the old table
                // is later resolved against the new one.
                mAttrValIdxList.Clear();    // get rid of all the current attribute values as they are relative to the current parent

                mParent = aNewParent;  // set in the feature that it has a new parent

                // Writing the strings back after the parent switch keeps the attributes readable
                // under the new parent.
                SetAttributeValuePairs(attrList);   // reset attributes using string values
            }
       }

        public VectorOverlay GetParent()
        {
            return mParent;
        }

        public VertexList GetVertexList(uint aFlags)
        {
            VertexList pointList = new VertexList();
            GetVertices(ref pointList, aFlags);
            return pointList;
        }

        public virtual AttrValueList GetAttributeValuePairs() 
        {
            // Once any edit has been made, the edited list replaces the indexed list entirely. The
            // indexed list is no longer consulted.
            if (mEditedAttrList != null)   // do they exist
                return mEditedAttrList;
            else 
                return mAttrValIdxList.GetAttributeValuePairs(mParent);
        }

        public virtual string GetAttributeValue(string aAttrName)
        {
            AttrValueList attrValList = GetAttributeValuePairs();

            foreach (AttrValue rAttrVal in attrValList)
            {
                // This match is exact and case-sensitive, unlike AttrValueList.GetAttributeValue,
                // which ignores case under the current culture.
                if (rAttrVal.Name == aAttrName)
                    return rAttrVal.Value;
            }

            return ""; // attribute not found
        }

        public bool IsLabelModified()
        {
            return false;
        }

        public string GetLabel() 
        {
	        if (!string.IsNullOrEmpty(mEditedLabel))
		        return mEditedLabel;
	        else
		        return GetOriginalLabel();
        }

        public void SetLabel(string aLabel)
        {
            mEditedLabel = aLabel;
        }

        public string GetDescription()
        {
            if (!string.IsNullOrEmpty(mEditedDescription))
                return mEditedDescription;
            else
                return GetOriginalDescription();
        }
        public void SetDescription(string aDesc)
        {
            mEditedDescription = aDesc;
        }

        public bool IsNew()
        {
            return false;
        }

        public virtual bool IsModified(bool aCheckIslands = true)
        {
            return IsFlagBitSet(Flags.eModified);
        }

        public void SetModified(bool bModified)
        {
            SetFlagBit(Flags.eModified, bModified);
        }

        public bool IsSelected()
        {
            return IsFlagBitSet(Flags.eSelected);
        }

        public void SetSelected(bool aSelect)
        {
            SetFlagBit(Flags.eSelected, aSelect);
        }

        public bool IsDeleted()
        {
            return IsFlagBitSet(Flags.eDeleted);
        }

        public void SetDeleted(bool aDeleted, bool aSetModified)
        {
            // A feature's selection is always cleared here, even when it is being undeleted.
            SetSelected(false);

            SetFlagBit(Flags.eDeleted, aDeleted);

            // A true aSetModified only ever sets the modified flag and never clears it.
            if (aSetModified)
                SetFlagBit(Flags.eModified, true);
        }

        public bool HasBeenMoved()
        {
            return false;
        }

        public bool IsClassificationModified()
        {
            return false;
        }

        public bool IsDefaultDescription()
        {
            string def_desc = GetDefaultDescription();

            string curr_desc = GetDescription();

            return (def_desc == curr_desc);
        }

        public bool IsAttrValListModified()
        {
            return false;
        }

        public void SetAttribute(string aName, string aValue)
        {
            // Removing first means a name that is already present is not left duplicated. The new
            // value is then appended at the end of the list.
            RemoveAttribute(aName);   // delete existing attribute if it exists

            // This re-reads the list after the removal, so it is the edited list whenever
            // RemoveAttribute stored one.
            AttrValueList attrList = GetAttributeValuePairs();

            AttrValue newAttr = new AttrValue(aName, aValue);

            attrList.Add(newAttr); // just add it

            SetAttributeValuePairs(attrList);
            SetModified(true);
        }

        public bool RemoveAttribute(string aName)
        {
            AttrValueList attrList = GetAttributeValuePairs();

            // The match ignores case, so "gmmid" removes "GMMID".
            bool bRemoved = attrList.Remove(aName);

            if (bRemoved)
            {
                SetAttributeValuePairs(attrList);
                SetModified(true);
            }

            return bRemoved;
        }

        public void SetAttributeValuePairs(AttrValueList aAttrs)
        {
            // The list passed in is stored as is, so later changes the caller makes to it also
            // change this feature's attributes.
            if (mEditedAttrList == null)
                mEditedAttrList = new AttrValueList();

            mEditedAttrList = aAttrs;
        }

        public void AddAutoIndexAttribute()
        {
            VectorOverlay parent_layer = GetParent();

            if (parent_layer != null)
            {
                // The index starts at 1, so it is one plus the layer's current count of features
                // of the same type. With 4 points already in the layer, a point gets "5".
                int index_in_layer = 1;

                switch (GetFeatureType())
                {
                    case Feature.FeatureType.ePoint:
                        index_in_layer += parent_layer.GetNumPoints();
                        break;
                    case Feature.FeatureType.eLine:
                        index_in_layer += parent_layer.GetNumLines();
                        break;
                    case Feature.FeatureType.eArea:
                        index_in_layer += parent_layer.GetNumAreas();
                        break;
                    default:
                        exc.Assert(false);
                        break;
                }

                SetAttribute(IndexInLayerAttrName, index_in_layer.ToString());
            }
        }

        public string GetGmmidAttribute()
        {
            return GetAttributeValue("GMMID");
        }

        public void AddGmmidAttribute()
        {
            string gmmid = GetGmmidAttribute();

            // A GMMID is generated only when none exists, so an existing value is never
            // overwritten.
            if (String.IsNullOrEmpty(gmmid))
            {
                gmmid = GmmpDiff.GenerateGMMID();

                SetAttribute("GMMID", gmmid);
            }
        }

        public bool IsFontModified()
        {
            return false;
        }

        public UIFactory.Font GetLabelFont()
        {
            // A copy is returned so callers cannot change the stored or shared default font
            // through the result.
            if (mEditedLabelFont != null)
                return new UIFactory.Font(mEditedLabelFont);

            return new UIFactory.Font(mDefaultLabelFont);
        }

        public void SetLabelFont(UIFactory.Font aLabelFont)
        {
            // The font is copied so later changes to the caller's object do not reach this
            // feature.
            mEditedLabelFont = new UIFactory.Font(aLabelFont);
        }

        public string GetAssociatedImageFilename()
	    {
            return GetAssociatedImageFilename(GetAttributeValuePairs()); 
        }

        public void SetAssociatedImage(string aFilename)
        {
            SetAttribute(AttachedImageAttrName, FileSysUtils.GetFileName(aFilename, true));
        }

        public static string GetAssociatedImageFilename(AttrValueList aAttributes)
        {
            string attach_img = aAttributes.GetAttributeValue(AttachedImageAttrName);

            if (!String.IsNullOrEmpty(attach_img))
            {
                
                string filename = String.Empty;
                // Only a backslash counts as a separator here. A value such as "C:\\pics\\a.jpg"
                // yields "a.jpg". A backslash at position 0 falls through to
                // FileSysUtils.GetFileName instead.
                int lastLocationOfSlashChar = attach_img.LastIndexOf("\\");
                if (lastLocationOfSlashChar > 0)
                {
                    filename = attach_img.Substring(lastLocationOfSlashChar + 1);
                }
                else
                {
                    filename = FileSysUtils.GetFileName(attach_img, true);
                }

                // make sure our local file exists in the temp directory
                string temp_dir = String.Concat(FileSysUtils.GetTempDirectory(), FileSysUtils.GetDirectorySeparator().ToString(), filename);

                if (FileSysUtils.FileExists(temp_dir))
                {
                    string ext = FileSysUtils.GetFileExtension(temp_dir);

                    // A path is returned only if the file exists and has one of these raster
                    // extensions. Otherwise the result is an empty string.
                    if (string.Compare(ext, ".jpg", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                         string.Compare(ext, ".png", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                         string.Compare(ext, ".bmp", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                         string.Compare(ext, ".tif", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                         string.Compare(ext, ".gif", StringComparison.CurrentCultureIgnoreCase) == 0)
                        return temp_dir;
                }
            }

            return "";
        }

        public static void NotationMobileToDesktopFormat(ref string aNotation)
        {
            if (!string.IsNullOrEmpty(aNotation))
                aNotation = aNotation.Replace("\n", "\r\n");
        }

        public static void NotationDesktopToMobileFormat(ref string aNotation)
        {
            if (!string.IsNullOrEmpty(aNotation))
                aNotation = aNotation.Replace("\r\n", "\n");
        }

        public static bool IsLocalImageFilename(string aAttrVal)
        {
            // These are case-sensitive substring checks, so ".JPG" does not match, and neither
            // ".tif" nor ".tif" names in other cases are recognised here.
            if (aAttrVal.IndexOf(".jpg") != -1 || aAttrVal.IndexOf(".png") != -1 || aAttrVal.IndexOf(".bmp") != -1 || aAttrVal.IndexOf(".gif") != -1)
            {
                if (FileSysUtils.FileExists(String.Concat(FileSysUtils.GetTempDirectory(), FileSysUtils.GetDirectorySeparator().ToString(), FileSysUtils.GetFileNameEx(aAttrVal, true))))
                    return true;  // attribute refers to an image file on local device
            }
            return false;
        }

        public static bool IsLocalAudioFilename(string aAttrVal)
        {
            if (aAttrVal.IndexOf(".mp4") != -1 || aAttrVal.IndexOf(".wav") != -1)
            {
                if (FileSysUtils.FileExists(String.Concat(FileSysUtils.GetTempDirectory(), FileSysUtils.GetDirectorySeparator().ToString(), FileSysUtils.GetFileNameEx(aAttrVal, true))))
                    return true;  // attribute refers to an audio file on local device
            }
            return false;
        }

        public AltitudeMode GetAltitudeMode(AltitudeMode aDefault = AltitudeMode.Unspecified, bool aCheckParent = true)
        {
            return AltitudeMode.Unspecified;
        }

        public Rectangle2Dd GetBoundsNative()
        {
            return mBoundsNative;
        }

        public Rectangle2Dd GetBoundsGlobal()
        {
            return mBoundsGlobal;
        }

        public Feature(VectorOverlay aParent)
        {
            mParent = aParent;
            mFlags = 0;
            mAttrValIdxList = new AttrValueIdxList();
            mEditedLabelFont = null;
            mEditedLabel = "";
            mEditedDescription = "";
            mEditedAttrList = null;
            mBoundsNative = new Rectangle2Dd();
            mBoundsGlobal = new Rectangle2Dd();
        }

        public Feature(VectorOverlay aParent, AttrValueIdxList aAttrValIdxList)
        {
            mParent = aParent;
            mFlags = 0;
            // A null list is replaced with an empty one so attribute reads never have to test for
            // null.
            mAttrValIdxList = aAttrValIdxList != null ? aAttrValIdxList : new AttrValueIdxList();
            mEditedLabelFont = null;
            mEditedLabel = "";
            mEditedDescription = "";
            mEditedAttrList = null;
        }

        public bool ProjectNativeToGlobal(ref Point2Dd aPoint)
        {
            return (mParent.ProjectNativeToGlobal(ref aPoint, false));
        }

        public bool ProjectGlobalToNative(ref  Point2Dd aPoint)
        {
            return (mParent.ProjectGlobalToNative(ref aPoint, false));
        }

        // project feature using the details of how the current map is drawn in the viewport
        public bool ProjectNativeToViewport(Point2Dd aPointNative, ref Point2Di aPointViewport)
                {
            Point2Dd pt = aPointNative;

            // The point is first taken from the native projection to the global one and then
            // mapped to the viewport. It is truncated, not rounded, to whole pixels.
            if (ProjectNativeToGlobal(ref pt))
                {
                       Map.CoordinateMapper.MapToViewport(ref pt);  // project into viewport coordinates
                       aPointViewport.X = (int) (pt.X);
                       aPointViewport.Y = (int) (pt.Y);
                       return true;
                   }	

                   return false;
                }

        public bool ProjectNativeToViewport(PolyPoint aPointsNative, PointList2Di aPointsViewport) {
            // When symbol info is set, the points are treated as symbol-local offsets. They are
            // scaled and rotated about the origin and then shifted by the screen offset, with no
            // map projection at all.
            if (this.mVectorSymbolInfo != null) {
                foreach (Point2Dd pt in aPointsNative) {
                    Point2Dd pt_new = new Point2Dd(pt);

                    // Scaling comes before rotation so the rotation acts on the already sized
                    // shape. Translation comes last so the offset itself is neither scaled nor
                    // rotated.
                    if (this.mVectorSymbolInfo.mScale != 1.0) {
                        Transforms.Scale(ref pt_new, this.mVectorSymbolInfo.mScale, this.mVectorSymbolInfo.mScale, new Point2Dd(0,0));
                    }
                    if (this.mVectorSymbolInfo.mRotationDeg != 0.0) {
                        Transforms.Rotate(ref pt_new, MathUtils.DegToRad(this.mVectorSymbolInfo.mRotationDeg), new Point2Dd(0,0));
                    }
                    Transforms.Translate(ref pt_new, new Point2Dd(this.mVectorSymbolInfo.mScreenOffset));

                    // Each transformed point is appended to the output list.
                    aPointsViewport.Add(new Point2Di(pt_new));
                }
                return true;
            }
            else {
                // The points are copied so the global projection does not overwrite the caller's
                // native coordinates.
                PolyPoint pt_new = new PolyPoint(aPointsNative);

                if (mParent.ProjectNativeToGlobal(pt_new, false)) {
                    Map.CoordinateMapper.MapToViewport(pt_new, aPointsViewport);
                    return true;
                }
            }
            
            return false;
        }

        public Rectangle2Dd ProjectNativeToGlobal(Rectangle2Dd aRect)
        {
            Projection native_proj = GetParent().GetNativeProjection();
            Projection new_proj = CoordinateTransforms.GlobalProjection;

            return CoordinateTransforms.ProjectRectangle(aRect, native_proj, new_proj, 0, 0, true);
        }

        public virtual byte GetDrawPriority()
        {
            return MAX_DRAW_PRIORITY;
        }

        public virtual bool IsLabelRenderNeeded()
        {
            return (Map.Configuration.ShowFeatureLabels);
        }

        protected bool IsFlagBitSet(Flags aFlag)
        {
            // Flags are bit positions within a 32-bit word, not masks, so every value must be
            // below 32.
            exc.Assert((uint)aFlag < 32);
            return BitUtils.GetBits(mFlags, (int)aFlag, 1) != (uint)0;
        }

        protected void SetFlagBit(Flags aFlag, bool aSet)
        {
            exc.Assert((uint)aFlag < 32);
            // Only the single bit at the flag's position is written. All other flags are kept as
            // they are.
            mFlags = BitUtils.PutBits((uint)(aSet ? 1 : 0), mFlags, (int)aFlag, 1);
        }

        public abstract void Render(IGraphicsContext aGC, LabelPlacer aLabelPlacer);

        public abstract void RenderHighlighted(IGraphicsContext aGC);
    }

    public class FeatureList : ListEx<Feature>
    {
        public FeatureList() { }
        public FeatureList(int aCapacity) : base(aCapacity) { }
        public FeatureList(PointList aPoints) : base(aPoints.Count)
        {
            foreach (FeaturePoint rPoint in aPoints)
                Add(rPoint);
        }
        public FeatureList(LineList aLines) : base(aLines.Count)
        {
            foreach (FeatureLine rLine in aLines)
                Add(rLine);
        }
        public FeatureList(AreaList aAreas) : base(aAreas.Count)
        {
            foreach (FeatureArea rArea in aAreas)
                Add(rArea);
        }

        /// <summary>
        /// Gets bounding rectangle for entire list of features.
        /// Corner coordinates are in native projection.
        /// </summary>
        /// <returns>Rectangle that bounds all features</returns>
        public Rectangle2Dd CalculateBoundingRect()
        {
            Rectangle2Dd bound_rect = new Rectangle2Dd();

            // The first feature's bounds are used as the starting rectangle rather than an empty
            // one, so an empty default rectangle is not merged into the union. An empty list
            // returns a default Rectangle2Dd.
            bool bFirst = true;

            foreach (Feature point_feature in this)
            {
                if (bFirst)
                {
                    // This takes the feature's own bounds object, and UnionWith then grows it,
                    // which may change the first feature's stored bounds.
                    bound_rect = point_feature.GetBoundsNative();
                    bFirst = false;
                }
                else
                    bound_rect.UnionWith(point_feature.GetBoundsNative());
            }

            return bound_rect;
        }


    };

    public class FeatureCollection
    {
        public FeatureCollection()
        {
            mPointList = new PointList();
            mLineList = new LineList();
            mAreaList = new AreaList();
        }

        public void Clear()
        {
            mPointList.Clear();
            mLineList.Clear();
            mAreaList.Clear();
        }

        public void Append(PointList aPointList, LineList aLineList, AreaList aAreaList) 
        { 
            mPointList.AddRange(aPointList);
            mLineList.AddRange(aLineList);
            mAreaList.AddRange(aAreaList);
        }

        public bool IsEmpty() { return (mPointList.IsEmpty() && mLineList.IsEmpty() && mAreaList.IsEmpty()); }

        public PointList mPointList;
        public LineList mLineList;
        public AreaList mAreaList;

    } ;

    public class FeatureCollectionList : ListEx<FeatureCollection>
    {
        public FeatureCollectionList() { }
        public FeatureCollectionList(int aCapacity) : base(aCapacity) { }

    };
}
