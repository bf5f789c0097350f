/*
 * Reads a WMS GetCapabilities XML document, from a URL or a file, into a tree of layers. Each
 * layer carries its styles, formats, coordinate systems, bounding boxes and scale hints, and the
 * document also yields the GetMap and GetFeatureInfo endpoints and the service keywords.
 * LoadFromURL and SaveToFile try a series of GetCapabilities URLs from BuildServerCapsURL until
 * one parses. Parsing drives the StartElement and EndElement callbacks, which share the
 * open-element flags, the style being built, and mLayerList, used as a stack of open Layer
 * elements. After a parse succeeds, CompleteLoad pushes inherited values from each layer down to
 * its children and fills in missing bounding boxes; callers then look up layers by name and filter
 * their projections and image formats.
 */
using System;
using System.Collections.Generic;

namespace WelvaZo.Core
{
    /// <summary>
    /// Holds the parsed capabilities. Initialize must run before any parse, because the lists and
    /// the style object that the callbacks write to are created there.
    /// </summary>
    public class WmsCapabilities : ServerCapabilities
    {
        // constructor
        public WmsCapabilities()
          : base()
        {
            // Each constructor calls Initialize, which sets the defaults for the state the parse
            // callbacks use.
            Initialize();
        }

        // constructor
        public WmsCapabilities(WmtsCapabilities aTiledServerCaps)
          : base(aTiledServerCaps)
        {
            // Initialize runs after the base copy and clears mGetMapURL, so the tile URL has to be
            // assigned after it.
            Initialize();

            // Requests use the tiled server's GetTile URL until a load runs. LoadFromURL and
            // LoadFromFile reset mGetMapURL to the server URL, and a GetMap xlink:href can then
            // replace it.
            mGetMapURL = aTiledServerCaps.GetGetTileURL();
        }

        // constructor
        public WmsCapabilities(string aVersionToPrefer = "")
          : base()
        {
            Initialize();

            // Stored after Initialize, which resets it to empty. BuildServerCapsURL tries this
            // version first.
            mVersionToPrefer = aVersionToPrefer;
        }

        // the return layer list
        public LayerList GetLayerList()
        {
            // Holds only the top-level layers after a load; nested layers are reached through
            // mChildLayers.
            return mLayerList;
        }

        // find layer
        public bool FindLayerByName(string aName, ref Layer aLayer)
        {
            // Searches each top-level layer tree depth first. Names are compared without regard to
            // case, and the first match wins.
            for (int i = 0; i < mLayerList.Count; i++)
            {
                if (FindLayerByName(mLayerList[i], aName, ref aLayer))
                {
                    return true;
                }
            }

            // if didn't find with full name, check if the name provided was a comma delimited list of names
            // if so, assume that the first item in the list is the layer we're looking for
            StringList nameList = StringUtils.ParseDelimitedString(aName, ',', false, true, false, true);
            // A name such as "roads,rivers" splits into two items, so the search repeats with
            // "roads". That single name splits into one item or none, which ends the recursion.
            if (nameList.Count > 1)
            {
                // try again, but with first item in list
                return FindLayerByName(nameList[0], ref aLayer);
            }

            // aLayer is left as passed in when nothing matches.
            return false;
        }

        // get the base url of the WMS client, goverened by the xlink:href attribute of the GetMap XML object
        public string GetGetMapURL()
        {
            // Empty until a load. A load sets it to the server URL, and a GetMap xlink:href found
            // during parsing replaces that.
            return mGetMapURL;
        }

        // return the GetFeatureInfo format list
        public StringList GetGetFeatureInfoFormatList()
        {
            // Filled from Format elements directly under GetFeatureInfo inside Capability, in
            // document order.
            return mGetFeatureInfoFormatList;
        }

        public bool HasKeyWord(String aKeyWord)
        {
            // Keywords are the texts of Keyword elements inside a KeywordList, in document order.
            return (mKeywordList.Contains(aKeyWord));
        }

        // load a server capabilities from a URL
        public override LoadFromUrlResult LoadFromURL(string aURL, string aServiceName = "WMS", string aUserName = "", string aPassword = "")
        {
            mURL = aURL;
            mServiceName = aServiceName;
            // The server URL is the default GetMap endpoint until parsing finds a GetMap
            // xlink:href.
            mGetMapURL = mURL;
            // The credentials are kept on the object, so a later SaveToFile parses with them.
            mUserName = aUserName;
            mPassword = aPassword;

            // Stays FailOther when the candidate list is empty or an exception escapes before any
            // try sets a result.
            LoadFromUrlResult result = LoadFromUrlResult.FailOther;

            try
            {
                // Candidates come in order: the preferred version, no version, 1.3.0, then 1.1.1,
                // with repeats removed.
                StringList tryURLList = BuildServerCapsURL(aURL, mVersionToPrefer, aServiceName);

                foreach (string tryURL in tryURLList)
                {
                    // parse the capabilities, and if we get a valid result, we're done
                    XmlDecoder.ParseFromUrlResult parseResult = ParseFromURL(tryURL, RequestTimeoutMS, mUserName, mPassword);

                    switch (parseResult)
                    {
                        case XmlDecoder.ParseFromUrlResult.OK:
                            {
                                // A parse that succeeds but yields no layers does not count as
                                // loaded. result keeps its value from earlier tries, and the loop
                                // moves on to the next URL.
                                if (CompleteLoad())
                                {
                                    result = LoadFromUrlResult.OK;
                                }

                                break;
                            }
                        case XmlDecoder.ParseFromUrlResult.FailDownloadUnauthorized:
                            {
                                // An unauthorized reply stays the result unless a later URL loads
                                // fully.
                                result = LoadFromUrlResult.FailUnauthorized;
                                break;
                            }
                        default:
                            {
                                result = LoadFromUrlResult.FailOther;
                                break;
                            }
                    }

                    // Only a full load ends the loop early; otherwise every candidate is tried.
                    if (result == LoadFromUrlResult.OK)
                    {
                        break; // capabilities loaded, so we're done
                    }
                }
            }
            catch
            {
            }

            // Any exception during the tries is swallowed, and the outcome reached so far is
            // returned.
            return result;
        }

        // load a server capabilities from a file
        public override bool LoadFromFile(string aFilename, string aURL, string aServiceName = "WMS")
        {
            // The URL still sets the service and GetMap defaults, because the file holds only the
            // document.
            mURL = aURL;
            mServiceName = aServiceName;
            mGetMapURL = mURL;

            // Credentials are cleared, so a later SaveToFile parses without them.
            mUserName = "";
            mPassword = "";

            bool loaded = false;

            try
            {
                // Returns true only when the file parses and holds at least one layer; an
                // exception gives false.
                if (ParseFromFile(aFilename))
                {
                    loaded = CompleteLoad();
                }
            }
            catch
            {
            }

            return loaded;
        }

        // save a server capabilities to a file, returns true if saved
        public override bool SaveToFile(string aFilename, string aURL, string aServiceName = "WMS", string aUserName = "", string aPassword = "")
        {
            bool saved = false;

            try
            {
                // Uses the same candidate list and order as LoadFromURL.
                StringList tryURLList = BuildServerCapsURL(aURL, mVersionToPrefer, aServiceName);

                // iterate in list until we get one that we can parse, then download that one
                string parsedCapsURL = "";
                // Parsing here uses the credentials stored by the last LoadFromURL, not the ones
                // passed in. Those are used only for the download below.
                foreach (string tryURL in tryURLList)
                {
                    // parse the capabilities, and if we get a valid result, we're done
                    XmlDecoder.ParseFromUrlResult parseResult = ParseFromURL(tryURL, RequestTimeoutMS, mUserName, mPassword);
                    if (parseResult == XmlDecoder.ParseFromUrlResult.OK)
                    {
                        // we got one we can parse, so we're done
                        parsedCapsURL = tryURL;
                        break;
                    }
                }

                // Nothing is written unless some candidate parsed. The document at that URL is
                // then fetched a second time, into aFilename.
                if (!String.IsNullOrEmpty(parsedCapsURL))
                {
                    if (WebUtils.DownloadFile(parsedCapsURL, aFilename, 3000, aUserName, aPassword) ==
                      WebUtils.DownloadResult.OK)
                    {
                        // Counts as saved only when the download reports OK.
                        saved = true;
                    }
                }
            }
            catch
            {
            }

            return saved;
        }

        /// <summary>
        /// Builds the GetCapabilities URLs to try, in order and without duplicates. With
        /// aVersionToPrefer "1.3.0" the versions are 1.3.0, none, then 1.1.1, because the second
        /// 1.3.0 is skipped. With an empty preference they are none, 1.3.0, 1.1.1.
        /// </summary>
        public static StringList BuildServerCapsURL(string aURL, string aVersionToPrefer, string aServiceName = "WMTS")
        {
            // build the list of urls
            StringList tryURLList = new StringList();

            StringSet triedURLSet = new StringSet();
            // The preferred version sits at index 0, so it is always tried first, even when it is
            // empty.
            string[] tryVersionList = { aVersionToPrefer, "", "1.3.0", "1.1.1" };
            for (uint i = 0; i < tryVersionList.Length; i++)
            {
                // A later entry equal to the preference was already handled at index 0.
                if (i > 0 && aVersionToPrefer == tryVersionList[i])
                {
                    continue; // we handled this version first already
                }

                AttrValueList urlAttrList = new AttrValueList();
                urlAttrList.Add(new AttrValue("REQUEST", "GetCapabilities"));
                // SERVICE is always WMS, whatever aServiceName holds.
                urlAttrList.Add(new AttrValue("SERVICE", "WMS"));

                // An empty version leaves out the VERSION parameter entirely.
                if (!String.IsNullOrEmpty(tryVersionList[i]))
                {
                    urlAttrList.Add(new AttrValue("VERSION", tryVersionList[i]));
                }
                // ServiceName is added only for a name other than WMS, in any case. With this
                // method's default argument, ServiceName=WMTS is added.
                if (!String.IsNullOrEmpty(aServiceName) && String.Compare(aServiceName, "WMS", true) != 0)
                {
                    urlAttrList.Add(new AttrValue("ServiceName", aServiceName));
                }

                string tryURL = WebUtils.BuildURL(aURL, urlAttrList);

                // URLs that come out identical, such as two version entries that are both empty,
                // are listed once.
                if (triedURLSet.Add(tryURL))
                {
                    tryURLList.Add(tryURL);
                }
            }

            return tryURLList;
        }

        /// <summary>
        /// Returns the layer's bounding-box codes that match one of the five EPSG codes below,
        /// compared without case, keeping the layer's order and spelling. It reads mSRSBoxList, so
        /// a code listed in mSRSList without a box is not returned.
        /// </summary>
        public static StringList GetCompatibleProjections(Layer aLayer)
        {
            StringList srsList = new StringList();
            foreach (SRSBox srsBox in aLayer.mSRSBoxList)
            {
                string code = srsBox.mSRS;

                if (String.Compare(code, "EPSG:4326", true) == 0)
                {
                    srsList.Add(code);
                }
                else if (String.Compare(code, "EPSG:3395", true) == 0)
                {
                    srsList.Add(code);
                }
                else if (String.Compare(code, "EPSG:3857", true) == 0)
                {
                    srsList.Add(code);
                }
                else if (String.Compare(code, "EPSG:3785", true) == 0)
                {
                    srsList.Add(code);
                }
                else if (String.Compare(code, "EPSG:900913", true) == 0)
                {
                    srsList.Add(code);
                }
            }

            return srsList;
        }

        /// <summary>
        /// Keeps only image/png, image/jpg and image/jpeg, in any case and in the layer's order.
        /// After CompleteLoad the layer's list also starts with the capability-wide GetMap formats,
        /// so a format may appear more than once.
        /// </summary>
        public static StringList GetCompatibleFormats(Layer aLayer)
        {
            StringList formatList = new StringList();
            foreach (string format in aLayer.mFormatList)
            {
                if (String.Compare(format, "image/png", true) == 0)
                {
                    formatList.Add(format);
                }
                else if (String.Compare(format, "image/jpg", true) == 0 ||
                  String.Compare(format, "image/jpeg", true) == 0)
                {
                    formatList.Add(format);
                }
            }
            return formatList;
        }

        /// <summary>
        /// A min and max of both 0.0 are treated as unset by ApplyAttributesToChildLayers, which
        /// then gives the child its parent's instance.
        /// </summary>
        public class ScaleHint
        {
            public double mMin;
            public double mMax;

            public ScaleHint()
            {
                mMin = 0.0;
                mMax = 0.0;
            }
        }

        /// <summary>
        /// If a Style element ends without a title, its name is used as the title.
        /// </summary>
        public class Style
        {
            public string mName;
            public string mTitle;
            public string mAbstract;

            public Style()
            {
                mName = "";
                mTitle = "";
                mAbstract = "";
            }
        }

        public class StyleList : ListEx<Style>
        {
            public StyleList()
              : base()
            {
            }

            public StyleList(int aCapacity)
              : base(aCapacity)
            {
            }
        }

        /// <summary>
        /// Bounding box of a layer in one coordinate system. mBox is in that system's coordinates,
        /// and mLatLonBox, when set, is the geographic box it can be derived from.
        /// </summary>
        public class SRSBox
        {
            public string mSRS;
            public Rectangle2Dd mBox;
            public Rectangle2Dd mLatLonBox;
            public double mResX;
            public double mResY;
            public bool mDefaultBox; // true if box is from the EX_GeographicBoundingBox tag

            public SRSBox()
            {
                mSRS = "";
                mBox = new Rectangle2Dd();
                mLatLonBox = new Rectangle2Dd();
                mResX = 0.0;
                mResY = 0.0;
                mDefaultBox = false;
            }

            /// <summary>
            /// Returns a box in the SRS's own coordinates. A non-empty mBox is returned as is;
            /// otherwise the lat/lon box is projected from aGeoProj to aSrsProj. Returns false when
            /// neither box is usable or the projection gives a null box.
            /// </summary>
            public bool GetBox(ref Rectangle2Dd aBox, Projection aSrsProj, Projection aGeoProj)
            {
                if (!mBox.IsEmpty())
                {
                    aBox = mBox;
                    return true;
                }

                if (mLatLonBox.IsNull())
                {
                    return false;
                }

                // The projected box is stored in mBox, so later calls skip the projection. Because
                // ApplyAttributesToChildLayers can put the same SRSBox object into a parent and a
                // child, the cached box then serves both.
                mBox = CoordinateTransforms.ProjectRectangle(this.mLatLonBox, aGeoProj, aSrsProj, 8, 8, false);

                if (!mBox.IsNull())
                {
                    aBox = mBox;
                    return true;
                }

                return false;
            }

        }

        public class SRSBoxList : ListEx<SRSBox>
        {
            public SRSBoxList()
              : base()
            {
            }

            public SRSBoxList(int aCapacity)
              : base(aCapacity)
            {
            }

            /// <summary>
            /// Compares codes without case. ApplyAttributesToChildLayers uses it to keep at most
            /// one inherited or default box per code.
            /// </summary>
            public bool ContainsSRS(string aSRS)
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (String.Compare(this[i].mSRS, aSRS, true) == 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// One Layer element. Values a child does not set are filled from its parent by
        /// ApplyAttributesToChildLayers, which also sets mParent; mParent stays null for top-level
        /// layers and before CompleteLoad.
        /// </summary>
        public class Layer
        {
            public string mName;
            public string mTitle;
            public string mAbstract;
            public StyleList mStyleList;
            public StringList mFormatList;
            /// <summary>
            /// Codes from SRS and CRS element text. mSRSBoxList separately holds the BoundingBox
            /// elements and the boxes derived later.
            /// </summary>
            public StringList mSRSList;
            /// <summary>
            /// Set from LatLonBoundingBox attributes or from EX_GeographicBoundingBox child
            /// elements.
            /// </summary>
            public Rectangle2Dd mLatLonBox;
            public SRSBoxList mSRSBoxList;
            public ScaleHint mScaleHint;
            /// <summary>
            /// Filled when a nested Layer element closes and is moved out of mLayerList.
            /// </summary>
            public LayerList mChildLayers;
            public bool mOpaque;
            public string mLegendURL;
            public Layer mParent;

            public Layer()
            {
                mName = "";
                mTitle = "";
                mAbstract = "";

                mStyleList = new StyleList();
                mFormatList = new StringList();
                mSRSList = new StringList();
                mLatLonBox = new Rectangle2Dd();
                mSRSBoxList = new SRSBoxList();
                mScaleHint = new ScaleHint();
                mChildLayers = new LayerList();
                mOpaque = false;
                mLegendURL = "";
                mParent = null;
            }
        }

        public class LayerList : ListEx<Layer>
        {
            public LayerList()
              : base()
            {
            }

            public LayerList(int aCapacity)
              : base(aCapacity)
            {
            }
        }

        /// <summary>
        /// mVersion starts at 1.1.1 and is replaced by the root element's version attribute. Until
        /// that happens, BoundingBox axes are not swapped.
        /// </summary>
        protected override void Initialize()
        {
            mVersion = "1.1.1";

            mCurStyle = new Style();

            mGetMapURL = "";
            mVersionToPrefer = "";
            mKeywordList = new StringList();
            mLayerList = new LayerList();
            mFormatList = new StringList();
            mGetFeatureInfoFormatList = new StringList();

            // The flags start cleared, so element tracking begins outside Capability, GetMap and
            // GetFeatureInfo.
            mInCapability = false;
            mInGetMap = false;
            mInGetFeatureInfo = false;
        }


        /// <summary>
        /// Called as each element opens. It reads values carried in attributes, while EndElement
        /// reads element text.
        /// </summary>
        protected override void StartElement(XmlDecoder.Element aElement)
        {
            if (String.Compare(aElement.mName, "Layer", true) == 0)
            {
                // Each opening Layer is pushed onto mLayerList, and a nested one is moved into its
                // parent when it closes. So while a Layer is open, Last() is the innermost open
                // layer.
                mLayerList.Add(new Layer());
            }
            else if (String.Compare(aElement.mName, "Capability", true) == 0)
            {
                mInCapability = true;
            }
            else if (String.Compare(aElement.mName, "GetMap", true) == 0)
            {
                mInGetMap = true;
            }
            else if (String.Compare(aElement.mName, "GetFeatureInfo", true) == 0)
            {
                mInGetFeatureInfo = true;
            }

            string parentName = GetParentElement(true);
            bool parentIsLayer = (String.Compare(parentName, "Layer", true) == 0);

            // A fresh box is made for every element. It is kept only for a BoundingBox directly
            // inside a Layer, because otherwise its code stays empty and the check below rejects
            // it.
            SRSBox newSRS = new SRSBox();
            bool isSRSTag = (String.Compare(aElement.mName, "BoundingBox", true) == 0);

            // iterate over the attribute/value pairs for the element
            for (int i = 0; i < aElement.mAttrValList.Count; i++)
            {
                string attr = aElement.mAttrValList[i].Name;
                string val = aElement.mAttrValList[i].Value;

                // LatLonBoundingBox attributes write straight into the innermost open layer's
                // geographic box.
                if ((String.Compare(aElement.mName, "LatLonBoundingBox", true) == 0) && parentIsLayer && !this.mLayerList.IsEmpty())
                {
                    if (String.Compare(attr, "minx", true) == 0)
                    {
                        this.mLayerList.Last().mLatLonBox.Left = StringUtils.GetDouble(val);
                    }
                    else if (String.Compare(attr, "maxx", true) == 0)
                    {
                        this.mLayerList.Last().mLatLonBox.Right = StringUtils.GetDouble(val);
                    }
                    else if (String.Compare(attr, "miny", true) == 0)
                    {
                        this.mLayerList.Last().mLatLonBox.Bottom = StringUtils.GetDouble(val);
                    }
                    else if (String.Compare(attr, "maxy", true) == 0)
                    {
                        this.mLayerList.Last().mLatLonBox.Top = StringUtils.GetDouble(val);
                    }
                }
                else if ((String.Compare(aElement.mName, "ScaleHint", true) == 0) && parentIsLayer && !this.mLayerList.IsEmpty())
                {
                    if (String.Compare(attr, "min", true) == 0)
                    {
                        this.mLayerList.Last().mScaleHint.mMin = StringUtils.GetDouble(val);
                    }
                    else if (String.Compare(attr, "max", true) == 0)
                    {
                        this.mLayerList.Last().mScaleHint.mMax = StringUtils.GetDouble(val);
                    }
                }
                else if (isSRSTag && parentIsLayer && !this.mLayerList.IsEmpty())
                {
                    if (String.Compare(attr, "minx", true) == 0)
                    {
                        newSRS.mBox.Left = StringUtils.GetDouble(val);
                    }
                    else if (String.Compare(attr, "maxx", true) == 0)
                    {
                        newSRS.mBox.Right = StringUtils.GetDouble(val);
                    }
                    else if (String.Compare(attr, "miny", true) == 0)
                    {
                        newSRS.mBox.Bottom = StringUtils.GetDouble(val);
                    }
                    else if (String.Compare(attr, "maxy", true) == 0)
                    {
                        newSRS.mBox.Top = StringUtils.GetDouble(val);
                    }
                    else if (String.Compare(attr, "resx", true) == 0)
                    {
                        newSRS.mResX = StringUtils.GetDouble(val);
                    }
                    else if (String.Compare(attr, "resy", true) == 0)
                    {
                        newSRS.mResY = StringUtils.GetDouble(val);
                    }
                    else if (String.Compare(attr, "SRS", true) == 0)
                    {
                        // An SRS attribute always sets the code, even over an earlier CRS. A CRS
                        // attribute fills it only while it is still empty.
                        newSRS.mSRS = val;
                    }
                    else if ((String.Compare(attr, "CRS", true) == 0) && String.IsNullOrEmpty(newSRS.mSRS))
                    {
                        newSRS.mSRS = val;
                    }
                }
                else
                {
                    if (String.Compare(attr, "xlink:href", true) == 0)
                    {
                        // fix problem with Corpscon server URLs
                        val = val.Replace(":///", "://");

                        // Only hrefs not under a Post element are taken for GetMap and
                        // GetFeatureInfo, and a later match overwrites an earlier one.
                        if (this.mInGetMap && (String.Compare(parentName, "Post", true) != 0))
                        {
                            this.mGetMapURL = val;
                        }
                        else if (this.mInGetFeatureInfo && (String.Compare(parentName, "Post", true) != 0))
                        {
                            this.mGetFeatureInfoURL = val;
                        }
                        else if ((String.Compare(aElement.mName, "OnlineResource", true) == 0) &&
                          (String.Compare(parentName, "LegendURL", true) == 0) && !this.mLayerList.IsEmpty())
                        {
                            // An OnlineResource inside LegendURL gives the legend of the innermost
                            // open layer.
                            this.mLayerList.Last().mLegendURL = val;
                        }
                    }
                    else if ((((String.Compare(aElement.mName, "WMT_MS_Capabilities", true) == 0) ||
                      (String.Compare(aElement.mName, "WMS_Capabilities", true) == 0))) &&
                      (String.Compare(attr, "version", true) == 0))
                    {
                        // The root element opens before any layer, so the version is known by the
                        // time BoundingBox elements are read.
                        mVersion = val;
                    }
                    else if ((String.Compare(attr, "opaque", true) == 0) && parentIsLayer && !this.mLayerList.IsEmpty())
                    {
                        // opaque is read as an integer, and any non-zero value means opaque.
                        this.mLayerList.Last().mOpaque = (StringUtils.GetInt32(val) != 0);
                    }
                }
            }

            // A box is kept only with a non-null extent, a code, and an open layer to attach it
            // to.
            if (isSRSTag && !newSRS.mBox.IsNull() && !String.IsNullOrEmpty(newSRS.mSRS) && !this.mLayerList.IsEmpty())
            {

                // IndexOf("1.3") == 0 means the version string starts with 1.3. Only codes that
                // EpsgCodeMapper reports as flipped are swapped.
                if ((mVersion.IndexOf("1.3") == 0) && EpsgCodeMapper.HasFlippedAxis(newSRS.mSRS))
                {
                    // for version 1.3.0, X,Y switches for certain EPSG codes, so we need to flip for our EPSG codes

                    Rectangle2Dd aDummyRect = new Rectangle2Dd(
        newSRS.mBox.Bottom,
        newSRS.mBox.Left,
        newSRS.mBox.Top,
        newSRS.mBox.Right);

                    newSRS.mBox = aDummyRect;
                }

                // Attaches the box to the innermost open layer.
                this.mLayerList.Last().mSRSBoxList.Add(newSRS);
            }
        }

        /// <summary>
        /// Called as each element closes, once its text is known. The element name, its parent and
        /// the open-element flags decide where the text goes.
        /// </summary>
        protected override void EndElement(XmlDecoder.Element aElement)
        {
            string parentName = "";

            bool parentIsLayer = false;
            bool parentIsService = false;
            bool parentIsStyle = false;

            // With an empty element stack, the parent names stay empty, so none of the
            // parent-dependent branches below match.
            if (GetElementStackDepth() > 0)
            {
                parentName = GetParentElement(false);
                parentIsLayer = (String.Compare(parentName, "Layer", true) == 0);
                parentIsService = (String.Compare(parentName, "Service", true) == 0);
                parentIsStyle = (String.Compare(parentName, "Style", true) == 0);
            }

            // try and find some unique tags
            if (String.Compare(aElement.mName, "Capability", true) == 0)
            {
                mInCapability = false;
            }
            else if (String.Compare(aElement.mName, "GetMap", true) == 0)
            {
                mInGetMap = false;
            }
            else if (String.Compare(aElement.mName, "GetFeatureInfo", true) == 0)
            {
                mInGetFeatureInfo = false;
            }
            else if (mInCapability && (String.Compare(aElement.mName, "Format", true) == 0) &&
              (String.Compare(parentName, "GetMap", true) == 0))
            {
                // Capability-wide GetMap formats, which CompleteLoad later puts in front of every
                // layer's own list.
                mFormatList.Add(aElement.mText);
            }
            else if ((String.Compare(parentName, "Format", true) == 0) &&
              (String.Compare(GetGrandParentElement(true), "Map", true) == 0) &&
              mInCapability && String.IsNullOrEmpty(aElement.mText))
            {
                // Handles a Format element that holds empty child elements under Map: each child's
                // name is taken as a format, so <PNG/> adds "PNG".
                mFormatList.Add(aElement.mName);
            }
            else if (mInCapability && (String.Compare(aElement.mName, "Format", true) == 0) &&
              (String.Compare(parentName, "GetFeatureInfo", true) == 0))
            {
                mGetFeatureInfoFormatList.Add(aElement.mText);
            }
            else if (String.Compare(aElement.mName, "Layer", true) == 0)
            {
                // Example: Layer A holding Layer B gives [A], then [A, B]. When B closes, its
                // parent is Layer, so B moves into A's children, leaving [A]. A top-level Layer
                // closes with Capability as its parent and stays in the list.
                if (parentIsLayer && (mLayerList.Count > 1))
                {
                    // layer is a group, so move into child list of last layer

                    Layer childLayer = mLayerList[mLayerList.Count - 1];
                    mLayerList.RemoveAt(mLayerList.Count - 1);

                    // add it to child group
                    mLayerList.Last().mChildLayers.Add(childLayer);
                }
            }
            else if (String.Compare(aElement.mName, "Style", true) == 0)
            {
                // apply last style
                if (!String.IsNullOrEmpty(mCurStyle.mName))
                {
                    // Only named styles are kept, and a missing title takes the name.
                    if (String.IsNullOrEmpty(mCurStyle.mTitle))
                    {
                        mCurStyle.mTitle = mCurStyle.mName;
                    }

                    mLayerList.Last().mStyleList.Add(mCurStyle);
                }

                // reset the current style
                mCurStyle = new Style();
            }
            else if (String.Compare(aElement.mName, "Name", true) == 0)
            {
                // Name text is routed by its parent: to the innermost layer, the style being
                // built, or the service itself.
                if (parentIsLayer)
                {
                    mLayerList.Last().mName = aElement.mText;
                }
                else if (parentIsStyle)
                {
                    mCurStyle.mName = aElement.mText;
                }
                else if (parentIsService)
                {
                    mName = aElement.mText;
                }
            }
            else if (String.Compare(aElement.mName, "Title", true) == 0)
            {
                if (parentIsLayer)
                {
                    mLayerList.Last().mTitle = aElement.mText;
                }
                else if (parentIsStyle)
                {
                    mCurStyle.mTitle = aElement.mText;
                }
                else if (parentIsService)
                {
                    mTitle = aElement.mText;
                }
            }
            else if (String.Compare(aElement.mName, "Abstract", true) == 0)
            {
                if (parentIsLayer)
                {
                    mLayerList.Last().mAbstract = aElement.mText;
                }
                else if (parentIsStyle)
                {
                    mCurStyle.mAbstract = aElement.mText;
                }
            }
            else if ((String.Compare(aElement.mName, "SRS", true) == 0) ||
              (String.Compare(aElement.mName, "CRS", true) == 0))
            {
                // multiple SRS's can be delimited by spaces
                StringList srsList = StringUtils.ParseDelimitedString(aElement.mText, ' ', false, true, false, true);

                // Codes are split on spaces, so <SRS>EPSG:4326 EPSG:3857</SRS> adds two entries.
                // Codes outside a Layer are dropped.
                for (int i = 0; i < srsList.Count; i++)
                {
                    if (parentIsLayer)
                    {
                        mLayerList.Last().mSRSList.Add(srsList[i]);
                    }
                }
            }
            else if ((String.Compare(aElement.mName, "Format", true) == 0) && parentIsLayer)
            {
                mLayerList.Last().mFormatList.Add(aElement.mText);
            }
            else if ((String.Compare(aElement.mName, "ServiceException", true) == 0) &&
              (String.Compare(parentName, "ServiceExceptionReport", true) == 0))
            {
                // Only the first ServiceException text in a report is kept.
                if (String.IsNullOrEmpty(mServiceException))
                {
                    mServiceException = aElement.mText;
                }
            }
            else if ((String.Compare(aElement.mName, "Keyword", true) == 0) &&
              (String.Compare(parentName, "KeywordList", true) == 0))
            {
                mKeywordList.Add(aElement.mText);
            }
            else if ((String.Compare(aElement.mName, "westBoundLongitude", true) == 0) &&
              (String.Compare(parentName, "EX_GeographicBoundingBox", true) == 0) &&
              !mLayerList.IsEmpty() && IsInTag("Layer", false))
            {
                // EX_GeographicBoundingBox children set the innermost open layer's geographic box,
                // the same fields that LatLonBoundingBox attributes write.
                mLayerList.Last().mLatLonBox.Left = StringUtils.GetDouble(aElement.mText);
            }
            else if ((String.Compare(aElement.mName, "eastBoundLongitude", true) == 0) &&
              (String.Compare(parentName, "EX_GeographicBoundingBox", true) == 0) &&
              !mLayerList.IsEmpty() && IsInTag("Layer", false))
            {
                mLayerList.Last().mLatLonBox.Right = StringUtils.GetDouble(aElement.mText);
            }
            else if ((String.Compare(aElement.mName, "southBoundLatitude", true) == 0) &&
              (String.Compare(parentName, "EX_GeographicBoundingBox", true) == 0) &&
              !mLayerList.IsEmpty() && IsInTag("Layer", false))
            {
                mLayerList.Last().mLatLonBox.Bottom = StringUtils.GetDouble(aElement.mText);
            }
            else if ((String.Compare(aElement.mName, "northBoundLatitude", true) == 0) &&
              (String.Compare(parentName, "EX_GeographicBoundingBox", true) == 0) &&
              !mLayerList.IsEmpty() && IsInTag("Layer", false))
            {
                mLayerList.Last().mLatLonBox.Top = StringUtils.GetDouble(aElement.mText);
            }
        }

        /// <summary>
        /// Succeeds only with at least one top-level layer, then runs inheritance over each
        /// top-level tree.
        /// </summary>
        private bool CompleteLoad()
        {
            // make sure we have at least one layer
            bool complete = false;
            if (!mLayerList.IsEmpty())
            {
                for (int i = 0; i < mLayerList.Count; i++)
                {
                    ApplyAttributesToChildLayers(mLayerList[i]);
                }

                complete = true;
            }

            return complete;
        }

        /// <summary>
        /// Walks a layer tree from the top down. It copies the parent's values into each child
        /// before recursing, so values reach grandchildren through their parents. It then makes
        /// sure the layer has an EPSG:4326 box and, if that is its only box, adds boxes for its
        /// other codes.
        /// </summary>
        private void ApplyAttributesToChildLayers(Layer aLayer)
        {
            // add any new format stuff
            aLayer.mFormatList.InsertRange(0, mFormatList);

            // The capability-wide formats were just put in front of this layer's own formats. This
            // happens once for every layer in the tree, because the method recurses into each
            // child.
            for (int i = 0; i < aLayer.mChildLayers.Count; i++)
            {
                Layer childLayer = aLayer.mChildLayers[i];
                // The only place mParent is set.
                childLayer.mParent = aLayer;

                // apply missing styles
                {
                    // Parent styles whose names the child lacks are appended; names are compared
                    // with case, and the child's own style of the same name wins. The same Style
                    // object ends up shared by parent and child.
                    for (int j = 0; j < aLayer.mStyleList.Count; j++)
                    {
                        Style style = aLayer.mStyleList[j];
                        {
                            int k;
                            for (k = 0; k < childLayer.mStyleList.Count; k++)
                            {
                                if (style.mName == childLayer.mStyleList[k].mName)
                                {
                                    break;
                                }
                            }

                            if (k == childLayer.mStyleList.Count)
                            {
                                childLayer.mStyleList.Add(style);
                            }
                        }
                    }
                }

                // apply missing SRS's
                {
                    // Parent codes the child lacks are appended in the parent's order, compared
                    // with case.
                    for (int j = 0; j < aLayer.mSRSList.Count; j++)
                    {
                        int k;
                        for (k = 0; k < childLayer.mSRSList.Count; k++)
                        {
                            if (childLayer.mSRSList[k] == aLayer.mSRSList[j])
                            {
                                break;
                            }
                        }

                        if (k == childLayer.mSRSList.Count)
                        {
                            childLayer.mSRSList.Add(aLayer.mSRSList[j]);
                        }
                    }
                }

                // if not valid lat/lon box, apply from parent layer if valid
                if (childLayer.mLatLonBox.IsNull())
                {
                    // Inherited only when the child has no geographic box of its own.
                    childLayer.mLatLonBox = aLayer.mLatLonBox;
                }

                // apply missing SRS boxes
                for (int j = 0; j < aLayer.mSRSBoxList.Count; j++)
                {
                    SRSBox srsBox = aLayer.mSRSBoxList[j];

                    // The parent's EPSG:4326 box is not copied when the child has its own lat/lon
                    // box, so the default box built from the child's box is used instead. Each
                    // layer adds its default box only after its children are processed, so no
                    // child inherits a default box made for an ancestor.
                    if ((String.Compare(srsBox.mSRS, "EPSG:4326", true) == 0) && !(childLayer.mLatLonBox.IsEmpty()))
                    {
                        // skip adding lat/lon box if we've already got one for this layer
                    }
                    else if (!childLayer.mSRSBoxList.ContainsSRS(srsBox.mSRS))
                    {
                        // The same SRSBox object is shared, so a box cached later by GetBox serves
                        // both layers.
                        childLayer.mSRSBoxList.Add(srsBox);
                    }
                }

                // if min and max scale are invalid, copy from parent
                if ((0.0 == childLayer.mScaleHint.mMin) && (0.0 == childLayer.mScaleHint.mMax))
                {
                    // The child then shares the parent's ScaleHint object, not a copy.
                    childLayer.mScaleHint = aLayer.mScaleHint;
                }

                // now process child layers of this layer
                ApplyAttributesToChildLayers(childLayer);
            }

            // make sure we have lat/lon box
            if (!aLayer.mSRSBoxList.ContainsSRS("EPSG:4326"))
            {
                // The default geographic box is built from mLatLonBox and marked with mDefaultBox.
                SRSBox latLonSRS = new SRSBox();
                latLonSRS.mBox = aLayer.mLatLonBox;
                latLonSRS.mSRS = "EPSG:4326";
                latLonSRS.mDefaultBox = true;
                aLayer.mSRSBoxList.Add(latLonSRS);
            }

            // When the geographic box is the layer's only box, boxes are derived from it for the
            // layer's other codes.
            if (1 == aLayer.mSRSBoxList.Count)
            {
                if (aLayer.mSRSBoxList.First().mDefaultBox ||
                  (String.Compare(aLayer.mSRSBoxList.First().mSRS, "EPSG:4326", true) == 0))
                {
                    Projection geoProj = PRJFile.GetProjectionFromSRS(aLayer.mSRSBoxList.First().mSRS, false, true);
                    Rectangle2Dd geoRect = aLayer.mSRSBoxList.First().mBox;

                    bool firstProj = true;
                    for (int i = 0; i < aLayer.mSRSList.Count; i++)
                    {
                        string tryCode = aLayer.mSRSList[i];

                        // Codes that already have a box, including EPSG:4326 itself, are skipped.
                        if (aLayer.mSRSBoxList.ContainsSRS(tryCode))
                        {
                            continue;
                        }

                        Projection tryProj = PRJFile.GetProjectionFromSRS(tryCode, false, false);

                        // A code with no projection gets no box.
                        if (tryProj != null)
                        {
                            Rectangle2Dd aDummyRect = new Rectangle2Dd();
                            // Only the first code whose projection gives a non-empty box gets a
                            // computed box, and it goes to index 0. Later codes get an empty mBox
                            // with mLatLonBox set, which SRSBox.GetBox projects on first use.
                            // Example: for codes EPSG:4326, EPSG:3857, EPSG:32633, with both
                            // projections known, 3857 is projected and put first and 32633 is
                            // appended with an empty box.
                            if (firstProj)
                            {
                                aDummyRect = CoordinateTransforms.ProjectRectangle(geoRect, geoProj, tryProj, 8, 8, false);
                            }

                            SRSBox newSRSBox = new SRSBox();
                            newSRSBox.mBox = aDummyRect;
                            newSRSBox.mLatLonBox = geoRect;
                            newSRSBox.mSRS = tryCode;

                            // If the projection comes out empty, that box is appended and
                            // firstProj stays true, so the next known code is projected instead.
                            if (firstProj && !aDummyRect.IsEmpty())
                            {
                                aLayer.mSRSBoxList.Insert(0, newSRSBox);
                                firstProj = false; // only project once
                            }
                            else
                            {
                                aLayer.mSRSBoxList.Add(newSRSBox);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the layer itself before its children, depth first and without regard to case. The
        /// first match stops the search.
        /// </summary>
        private bool FindLayerByName(Layer aParentLayer, string aName, ref Layer aLayer)
        {
            // found match
            if (String.Compare(aParentLayer.mName, aName, true) == 0)
            {
                aLayer = aParentLayer;
                return true;
            }

            for (int i = 0; i < aParentLayer.mChildLayers.Count; i++)
            {
                if (FindLayerByName(aParentLayer.mChildLayers[i], aName, ref aLayer))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The Style being built between a Style element's start and end. Its Name, Title and
        /// Abstract are set as those child elements close, before the Style element itself closes.
        /// </summary>
        private Style mCurStyle;
        private string mGetMapURL;
        private string mVersionToPrefer;
        private StringList mKeywordList;
        /// <summary>
        /// During parsing, this holds the open layers with the innermost last, plus the finished
        /// top-level layers. After parsing, it holds only the top-level layers.
        /// </summary>
        private LayerList mLayerList;
        /// <summary>
        /// GetMap formats from Capability, added to every layer by CompleteLoad.
        /// </summary>
        private StringList mFormatList;
        private StringList mGetFeatureInfoFormatList;

        /// <summary>
        /// Each flag is true between the start and end of the element it names, and guards which
        /// href or Format text is taken.
        /// </summary>
        private bool mInCapability;
        private bool mInGetMap;
        private bool mInGetFeatureInfo;
    }
}
