/*
 * Geocodes a free-text address by trying each geocoder in a fixed table, in table order, and
 * keeping the results of the first one that yields any. For each supported entry it resets the
 * shared parse state, builds a request URL, downloads the XML reply to a temp file and parses it
 * through the inherited ParseFromString, which feeds the StartElement and EndElement overrides.
 * Those overrides share mInResult, mCurResult, mCurComponent, mGeoCoder and mCopyright to assemble
 * one Result per result element, and keep it only if its coordinates parse. Each service's own
 * precision, quality or type field is mapped onto the MatchType enum, and all temp files are
 * deleted at the end.
 */
using System;
using System.IO;

namespace WelvaZo.Core
{
    /// <summary>
    /// This class is used to perform address finding / geo-coding via online services.  It connects to the service,
    /// parses the results, and stores the parsed list for later use.  Google Maps, Bing Maps, Mapquest and Yahoo
    /// PlaceFinder are known, but currently only the Bing Maps API is enabled for the searches.
    /// </summary>
    public class AddressFinder : XmlDecoder
    {
        public class Result
        {
            /// <summary>
            /// The position object is created up front because the parser writes mPos.Y and mPos.X
            /// by reference when the result closes. The match type stays Unknown unless a precision
            /// attribute or a quality element sets it, and all strings start null.
            /// </summary>
            public Result()
            {
                mPos = new Point2Dd();
                mMatchType = AddressFinder.MatchType.Unknown;
            }

            /// <summary>
            /// Builds a new Point2Dd from the source's X and Y, so the copy and the source never
            /// share one position object. Strings are immutable, so copying their references is
            /// enough.
            /// </summary>
            public Result(Result aOther)
            {
                mPos = new Point2Dd(aOther.mPos.X, aOther.mPos.Y);
                mAddress = aOther.mAddress;
                mCity = aOther.mCity;
                mCountry = aOther.mCountry;
                mZip = aOther.mZip;
                mLatStr = aOther.mLatStr;
                mLonStr = aOther.mLonStr;
                mMatchType = aOther.mMatchType;
                mMatchName = aOther.mMatchName;
                mCopyright = aOther.mCopyright;
                mSideOfStreet = aOther.mSideOfStreet;
            }

            /// <summary>
            /// Prefers the service's own wording, such as the text of a Confidence or
            /// geocodeQuality element. When that is null or empty, it falls back to the localized
            /// name of mMatchType.
            /// </summary>
            public string GetMatchName()
            {
                if (!string.IsNullOrEmpty(mMatchName))
                {
                    return mMatchName;
                }
                else
                {
                    return GetMatchTypeName(mMatchType);
                }
            }

            /// <summary>
            /// Y holds the latitude and X holds the longitude. Both are parsed from mLatStr and
            /// mLonStr only when the enclosing result element closes.
            /// </summary>
            public Point2Dd mPos;
            public string mAddress;
            public string mCity;
            public string mCountry;
            public string mZip;
            /// <summary>
            /// The latitude and longitude are kept as received text until the result closes. If
            /// either fails to parse, the whole result is dropped.
            /// </summary>
            public string mLatStr;
            public string mLonStr;
            public MatchType mMatchType;
            /// <summary>
            /// Raw match wording from the service, kept in its original casing because it is copied
            /// before the text is uppercased for comparison.
            /// </summary>
            public string mMatchName;
            public string mCopyright;
            public string mSideOfStreet;
        }

        public class ResultList : ListEx<Result>
        {
            public ResultList() : base()
            {

            }

            public ResultList(int aCapacity) : base(aCapacity)
            {
                
            }
        }

        /// <summary>
        /// A single Google address component (long name, short name and type)
        /// </summary>
        private class AddressComponent
        {
            public AddressComponent()
            {

            }

            /// <summary>
            /// The long name supplies the street number, route, locality and postal code. The short
            /// name supplies the state and the country.
            /// </summary>
            public string mLongName;
            public string mShortName;
            public string mType;
        }

        /// <summary>
        /// Replaced with a new list by Reset on every attempt, so after FindAddress it holds only
        /// the results of the last geocoder that was tried.
        /// </summary>
        private ResultList mResultList;
        /// <summary>
        /// Names the service whose XML is being parsed. It is set after the download and before
        /// parsing, because it decides whether Location opens a result, which parent Latitude and
        /// Longitude need, and whether a plain type element counts. Between attempts it is
        /// Undefined.
        /// </summary>
        private GeoCoder mGeoCoder;
        // Parsing variables
        private Result mCurResult;
        private bool mInResult;
        private AddressComponent mCurComponent;
        private string mCopyright;

        /// <summary>
        /// Reset runs here so that every field holds a fresh value before any search, and
        /// GetResultList returns an empty list until FindAddress runs.
        /// </summary>
        public AddressFinder()
        {
            Reset();
        }

        /// <summary>
        /// Returns true exactly when the final state of mResultList is non-empty. That is the list
        /// from the attempt that broke out of the loop or, if none did, from the last attempt that
        /// got as far as Reset.
        /// </summary>
        public bool FindAddress(string aAddress)
        {
            // Collects every temp file created, so all of them can be deleted after the loop no
            // matter which attempt succeeded or threw.
            StringList tmpList = new StringList();

            foreach (GeoCoderInfo info in mGeoCoderList)
            {
                // Entries whose supported flag is false are never contacted. In the current table
                // only the Bing entry has the flag set.
                if (!info.mIsSupported)
                {
                    continue;
                }

                // Any exception in an attempt, whether a failed download, a read error or a parse
                // error, is swallowed, and the loop moves on to the next geocoder.
                try
                {
                    // Clears the results and parse state left by the previous service before this
                    // one is tried.
                    Reset();
                    String tmpFile = FileSysUtils.CreateTempFile("xml");
                    // The file is recorded right after it is created, so it is deleted even if the
                    // download fails.
                    tmpList.Add(tmpFile);

                    // A non-success download result is turned into an exception so that the catch
                    // skips to the next geocoder.
                    if (WebUtils.DownloadFile(BuildURL(aAddress, info), tmpFile, 3000, "", "") !=
                        WebUtils.DownloadResult.Success)
                    {
                        throw new Exception("Failed to download file");
                    }

                    // Read in the data
                    String content = "";
                    // Reads the whole reply into one string, which ParseFromString takes as its
                    // input.
                    using (StreamReader sr = new StreamReader(tmpFile))
                    {
                        content = sr.ReadToEnd();
                    }
                        

                    // Must be set before parsing, because StartElement and EndElement branch on
                    // the service.
                    mGeoCoder = info.mGeoCoder;

                    // An attempt counts as a success only if parsing succeeds and at least one
                    // result has usable coordinates. A reply that parses but has no usable result
                    // lets the next geocoder be tried.
                    if (ParseFromString(content) && !mResultList.IsEmpty())
                    {
                        foreach (Result res in mResultList)
                        {
                            res.mCopyright = mCopyright;
                        }

                        // Stops at the first service that returns results, so earlier table
                        // entries take priority.
                        break;
                    } // if 
                }
                catch
                {
                }
            } // foreach

            // Removes the temp files of every attempt, both failed and successful.
            foreach (String file in tmpList)
            {
                FileSysUtils.DeleteFile(file);
            }

            return !mResultList.IsEmpty();
        }

        // Accessors
        public ResultList GetResultList()
        {
            // Returns the live list, not a copy. The next FindAddress replaces the field with a
            // new list, so a reference obtained earlier keeps the old results.
            return mResultList;
        }

        /// <summary>
        /// Opens a new Result on a Result element from any service, or on a Location element when
        /// parsing Bing. It opens a new component on address_component, empties the element's text,
        /// and reads a precision attribute only on the element that opened a result.
        /// </summary>
        protected override void StartElement(Element aElement)
        {
            string name = aElement.mName;

            // Limits the precision attribute to the element that opened a result. A precision
            // attribute on any other element is ignored.
            bool found_result = false;

            if (String.Compare(name, "Result", true) == 0 || (mGeoCoder == GeoCoder.BingMaps && 
                                                              String.Compare(name, "Location", true) == 0))
            {
                found_result = true;
                mInResult = true;
                // Every result element gets its own object, so results already in the list are
                // never overwritten by later elements.
                mCurResult = new Result();
            }
            else if (String.Compare(name, "address_component", true) == 0)
            {
                mCurComponent = new AddressComponent();
            }

            // The element's text is started empty here. EndElement reads aElement.mText as the
            // element's value.
            aElement.mText = "";

            for (int i = 0; i < aElement.mAttrValList.Count; i++)
            {
                string att_name = aElement.mAttrValList[i].Name;
                string att_val = aElement.mAttrValList[i].Value;

                // The comparison ignores case, so precision="ZIP+4" sets Zip4. A value not in the
                // chain leaves the type at Unknown.
                if (found_result && String.Compare(att_name, "precision", true) == 0)
                {
                    if (String.Compare(att_val, "address", true) == 0)
                    {
                        mCurResult.mMatchType = MatchType.Address;
                    }
                    else if (String.Compare(att_val, "street", true) == 0)
                    {
                        mCurResult.mMatchType = MatchType.Street;
                    }
                    else if (String.Compare(att_val, "street", true) == 0)
                    {
                        mCurResult.mMatchType = MatchType.Street;
                    }
                    else if (String.Compare(att_val, "zip+4", true) == 0)
                    {
                        mCurResult.mMatchType = MatchType.Zip4;
                    }
                    else if (String.Compare(att_val, "zip+2", true) == 0)
                    {
                        mCurResult.mMatchType = MatchType.Zip2;
                    }
                    else if (String.Compare(att_val, "zip", true) == 0)
                    {
                        mCurResult.mMatchType = MatchType.Zip;
                    }
                    else if (String.Compare(att_val, "city", true) == 0)
                    {
                        mCurResult.mMatchType = MatchType.City;
                    }
                    else if (String.Compare(att_val, "state", true) == 0)
                    {
                        mCurResult.mMatchType = MatchType.State;
                    }
                    else if (String.Compare(att_val, "country", true) == 0)
                    {
                        mCurResult.mMatchType = MatchType.Country;
                    }
                }
            }
        }

        protected override void EndElement(Element aElement)
        {
            string name = aElement.mName;

            if (mInResult)
            {
                if (String.Compare(name, "address_component", true) == 0)
                {
                    // The street number is prepended and the route is appended, so component order
                    // does not matter. Route "Main St" followed by number "12" gives "12 Main St",
                    // and the reverse order gives the same string.
                    if (String.Compare(mCurComponent.mType, "street_number", true) == 0)
                    {
                        if (string.IsNullOrEmpty(mCurResult.mAddress))
                        {
                            mCurResult.mAddress = mCurComponent.mLongName;
                        }
                        else
                        {
                            mCurResult.mAddress = mCurComponent.mLongName + " " + mCurResult.mAddress;
                        }
                    }
                    else if (String.Compare(mCurComponent.mType, "route", true) == 0)
                    {
                        if (string.IsNullOrEmpty(mCurResult.mAddress))
                        {
                            mCurResult.mAddress = mCurComponent.mLongName;
                        }
                        else
                        {
                            mCurResult.mAddress = mCurResult.mAddress + " " + mCurComponent.mLongName;
                        }                        
                    }
                    else if (String.Compare(mCurComponent.mType, "locality", true) == 0)
                    {
                        mCurResult.mCity = mCurComponent.mLongName;
                    }
                    else if (String.Compare(mCurComponent.mType, "administrative_area_level_1", true) == 0)
                    {
                        // The state's short name is appended only if a city is already set.
                        // Locality "Springfield" followed by level 1 "IL" gives "Springfield, IL".
                        // If the level 1 component comes first, the state is skipped and the
                        // locality alone becomes the city.
                        if (!String.IsNullOrEmpty(mCurResult.mCity))
                        {
                            mCurResult.mCity += ", " + mCurComponent.mShortName;
                        }
                    }
                    else if (String.Compare(mCurComponent.mType, "country", true) == 0)
                    {
                        mCurResult.mCountry = mCurComponent.mShortName;
                    }
                    else if (String.Compare(mCurComponent.mType, "postal_code", true) == 0)
                    {
                        mCurResult.mZip = mCurComponent.mLongName;
                    }
                }
                else if (IsInTag("address_component", false))
                {
                    // The text of a child element is stored on the current component and affects
                    // the result only when the enclosing address_component closes.
                    if (String.Compare(name, "long_name", true) == 0)
                    {
                        mCurComponent.mLongName = aElement.mText;
                    }
                    else if (String.Compare(name, "short_name", true) == 0)
                    {
                        mCurComponent.mShortName = aElement.mText;
                    }
                    else if (String.Compare(name, "type", true) == 0 && string.IsNullOrEmpty(mCurComponent.mType))
                    { // a component can list more than one type; only the first one is used
                        mCurComponent.mType = aElement.mText;
                    }
                }
                else
                {
                    // Bing's Address only wraps AddressLine and the rest: its empty text must not clear the street
                    if ((String.Compare(name, "Address", true) == 0 && !String.IsNullOrWhiteSpace(aElement.mText)) || String.Compare(name, "AddressLine", true) == 0)
                    {
                        // Later matches overwrite earlier ones, so the last non-blank Address text
                        // or AddressLine text to close within the result becomes the street line.
                        mCurResult.mAddress = aElement.mText;
                    }
                    else if (String.Compare(name, "City", true) == 0 || String.Compare(name, "Locality", true) == 0 || String.Compare(name, "adminArea5", true) == 0)
                    {
                        // Setting the city replaces any ", state" suffix added earlier, so the
                        // state survives only if its element closes after the city element.
                        mCurResult.mCity = aElement.mText;
                    }
                    else if (String.Compare(name, "State", true) == 0 || String.Compare(name, "AdminDistrict", true) == 0 || String.Compare(name, "adminArea3", true) == 0)
                    {
                        // City "Seattle" followed by AdminDistrict "WA" gives "Seattle, WA". A
                        // state that arrives while the city is still empty is dropped.
                        if (!String.IsNullOrEmpty(mCurResult.mCity))
                        {
                            mCurResult.mCity += ", " + aElement.mText;
                        }
                    }
                    else if (String.Compare(name, "Country", true) == 0 || String.Compare(name, "CountryRegion", true) == 0 || String.Compare(name, "adminArea1", true) == 0)
                    {
                        mCurResult.mCountry = aElement.mText;
                    }
                    else if (String.Compare(name, "Latitude") == 0 && (mGeoCoder != GeoCoder.BingMaps || String.Compare(GetParentElement(false), "Point", true) == 0))
                    {
                        // For Bing, Latitude and Longitude are taken only when their parent is
                        // Point, and under any other parent they are ignored. For other services,
                        // any parent is accepted.
                        mCurResult.mLatStr = aElement.mText;
                    }
                    else if (String.Compare(name, "Longitude", true) == 0 && (mGeoCoder != GeoCoder.BingMaps || String.Compare(GetParentElement(false), "Point") == 0))
                    {
                        mCurResult.mLonStr = aElement.mText;
                    }
                    else if (String.Compare(name, "lat", true) == 0 && 
                             String.Compare(GetParentElement(false), "latLng", true) == 0)
                    {
                        // lat and lng elements are used only under a latLng or location parent.
                        // Under any other parent they are ignored.
                        mCurResult.mLatStr = aElement.mText;
                    }
                    else if (String.Compare(name, "lng", true) == 0 && 
                             String.Compare(GetParentElement(false), "latLng", true) == 0)
                    {
                        mCurResult.mLonStr = aElement.mText;
                    }
                    else if(String.Compare(name, "lat", true) == 0 && String.Compare(GetParentElement(false), "location", true) == 0)
                    {
                        mCurResult.mLatStr = aElement.mText;                        
                    }
                    else if (String.Compare(name, "lng", true) == 0 && String.Compare(GetParentElement(false), "location", true) == 0)
                    {
                        mCurResult.mLonStr = aElement.mText;
                    }
                    else if (String.Compare(name, "Zip", true) == 0 || String.Compare(name, "postal", true) == 0 || String.Compare(name, "postalCode", true) == 0)
                    {
                        // Any of these three names fills the postal code, and the last one to
                        // close wins.
                        mCurResult.mZip = aElement.mText;
                    }
                    else if (String.Compare(name, "Confidence", true) == 0) // Appears only to apply to Bing maps
                    {                        
                        // Confidence levels:
                        //  High   - the result was found with high confidence
                        //  Medium - the result was found with medium confidence
                        //  Low    - the result was found with low confidence
                        mCurResult.mMatchName = aElement.mText;

                        // mMatchName has already kept the original casing. Uppercasing makes the
                        // comparison ignore case, so High maps to Address, Medium to Zip and Low
                        // to City. Any other value is logged and leaves the type unchanged.
                        aElement.mText = aElement.mText.ToUpper();
                        if (aElement.mText == "HIGH")
                        {
                            mCurResult.mMatchType = MatchType.Address;
                        }
                        else if (aElement.mText == "MEDIUM")
                        {
                            mCurResult.mMatchType = MatchType.Zip;
                        }
                        else if (aElement.mText == "LOW")
                        {
                            mCurResult.mMatchType = MatchType.City;
                        }
                        else
                        {
                            exc.LogMessage(Configuration.LogLevel.Debug, String.Format("Unknown address match type value {0}={1}", name, aElement.mText));
                        }                        
                    }
                    else if (String.Compare(name, "quality", true) == 0) // Appears only to apply to mapquest maps
                    {
                        // If TryParse fails, aQuality is 0, which falls through to the log branch.
                        // Worked values: 90 gives Address, 80 Street, 70 Zip4, 62 Zip2, 50 Zip, 30
                        // City, 15 State and 5 Country. A value of 0 or below, or any unparsable
                        // text, only logs and leaves the type unchanged.
                        int aQuality = 0;

                        Int32.TryParse(aElement.mText, out aQuality);
                        // mapquest uses quality codes from 0-100
                        if (aQuality >= 87) 
                        {
                            mCurResult.mMatchType = MatchType.Address;
                        }
                        else if (aQuality > 75)
                        {
                            mCurResult.mMatchType = MatchType.Street;
                        }
                        else if (aQuality > 64)
                        {
                            mCurResult.mMatchType = MatchType.Zip4;
                        }
                        else if (aQuality > 60)
                        {
                            mCurResult.mMatchType = MatchType.Zip2;
                        }                        
                        else if (aQuality > 40)
                        {
                            mCurResult.mMatchType = MatchType.Zip;
                        }
                        else if (aQuality > 20)
                        {
                            mCurResult.mMatchType = MatchType.City;
                        }
                        else if (aQuality > 10)
                        {
                            mCurResult.mMatchType = MatchType.State;
                        }
                        else if (aQuality > 0)
                        {
                            mCurResult.mMatchType = MatchType.Country;
                        }
                        else
                        {
                            exc.LogMessage(Configuration.LogLevel.Debug, String.Format("Unknown address match type value {0}={1}", name, aElement.mText));
                        }
                    }
                    else if (String.Compare(name, "geocodeQuality", true) == 0)
                    {
                        // POINT and ADDRESS count as exact, and COUNTY is treated like CITY. An
                        // unrecognised value is logged, but it still overwrites mMatchName because
                        // that is copied first.
                        mCurResult.mMatchName = aElement.mText;
                        // The type names like ADDRESS and POINT pertain to what kind of match was found
                        aElement.mText = aElement.mText.ToUpper();
                        if (aElement.mText == "POINT" || aElement.mText == "ADDRESS")
                        {
                            mCurResult.mMatchType = MatchType.Address;
                        }
                        else if (aElement.mText == "INTERSECTION" || aElement.mText == "STREET")
                        {
                            mCurResult.mMatchType = MatchType.Street;
                        }
                        else if (aElement.mText == "COUNTRY")
                        {
                            mCurResult.mMatchType = MatchType.Country;
                        }
                        else if (aElement.mText == "STATE")
                        {
                            mCurResult.mMatchType = MatchType.State;
                        }
                        else if (aElement.mText == "COUNTY")
                        {
                            mCurResult.mMatchType = MatchType.City;                            
                        }
                        else if (aElement.mText == "CITY")
                        {
                            mCurResult.mMatchType = MatchType.City;
                        }
                        else if (aElement.mText == "ZIP")
                        {
                            mCurResult.mMatchType = MatchType.Zip;
                        }
                        else if (aElement.mText == "ZIP_EXTENDED")
                        {
                            mCurResult.mMatchType = MatchType.Zip4;
                        }                        
                        else
                        {
                            exc.LogMessage(Configuration.LogLevel.Debug, String.Format("Unknown address match type value {0}={1}", name, aElement.mText));
                        }
                    }
                    else if (String.Compare(name, "type", true) == 0 && mGeoCoder == GeoCoder.GoogleMaps)
                    {
                        // Only type elements outside an address_component reach this branch,
                        // because component types are handled above. If several such elements
                        // close in one result, each overwrites mMatchName, and the last recognised
                        // one sets the match type.
                        mCurResult.mMatchName = aElement.mText;
                        aElement.mText = aElement.mText.ToUpper();
                        if (aElement.mText == "STREET_ADDRESS" || aElement.mText == "POINT_OF_INTEREST" || aElement.mText == "SUBPREMISE" || aElement.mText == "PREMISE" || aElement.mText == "HOSPITAL" || aElement.mText == "ESTABLISHMENT" || aElement.mText == "DOCTOR" || aElement.mText == "HEALTH")
                        {
                            mCurResult.mMatchType = MatchType.Address;
                        }
                        else if (aElement.mText == "INTERSECTION" || aElement.mText == "ROUTE")
                        {
                            mCurResult.mMatchType = MatchType.Street;
                        }
                        else if (aElement.mText == "COUNTRY")
                        {
                            mCurResult.mMatchType = MatchType.Country;
                        }
                        else if (aElement.mText == "ADMINISTRATIVE_AREA_LEVEL_1")
                        {
                            mCurResult.mMatchType = MatchType.State;
                        }
                        else if (aElement.mText == "ADMINISTRATIVE_AREA_LEVEL_2")
                        {
                            mCurResult.mMatchType = MatchType.City;                            
                        }
                        else if (aElement.mText == "ADMINISTRATIVE_AREA_LEVEL_3" || aElement.mText == "LOCALITY" || aElement.mText == "SUBLOCALITY" || aElement.mText == "NEIGHBORHOOD" || aElement.mText == "POLITICAL")
                        {
                            mCurResult.mMatchType = MatchType.City;
                        }
                        else if (aElement.mText == "POSTAL_CODE")
                        {
                            mCurResult.mMatchType = MatchType.Zip;
                        }
                        else if (aElement.mText == "ZIP_EXTENDED")
                        {
                            mCurResult.mMatchType = MatchType.Zip4;
                        }
                        else
                        {
                            exc.LogMessage(Configuration.LogLevel.Debug, String.Format("Unknown Google address match type value {0}={1}", name, aElement.mText));
                        }
                    }
                    else if (String.Compare(name, "house", true) == 0)
                    {
                        // House number: when street arrives later, it is appended after a space.
                        mCurResult.mAddress = aElement.mText;
                    }
                    else if (String.Compare(name, "street", true) == 0)
                    {
                        // House "12" followed by street "Main St" gives "12 Main St", and street
                        // alone gives "Main St". If street closes before house, the house text
                        // replaces it.
                        if (!String.IsNullOrEmpty(mCurResult.mAddress))
                        {
                            mCurResult.mAddress += " ";
                        }
                        mCurResult.mAddress += aElement.mText;
                    }
                    else if (String.Compare(name, "Result", true) == 0 || (mGeoCoder == GeoCoder.BingMaps && String.Compare(name, "Location", true) == 0))
                    {
                        mInResult = false;
                                                

                        // Latitude is parsed into Y and longitude into X. Because of the &&
                        // operator, longitude is not parsed when latitude fails, and in either
                        // failure case the result is dropped.
                        if (StringUtils.ParseCoordinateString(mCurResult.mLatStr, ref mCurResult.mPos.Y, true, true, false) && 
                            StringUtils.ParseCoordinateString(mCurResult.mLonStr, ref mCurResult.mPos.X, true, false, false))
                        {
                            mResultList.Add(mCurResult);
                        }
                    }
                }
            }
            else if (String.Compare(name, "text", true) == 0 && String.Compare(GetParentElement(false), "copyright", true) == 0)
            {
                mCopyright = aElement.mText;
            }
        }

        /// <summary>
        /// Called by the constructor and before each geocoder attempt. It gives every parse field a
        /// fresh value, so nothing leaks from one service's reply into the next.
        /// </summary>
        private void Reset()
        {
            mResultList = new ResultList();
            mGeoCoder = GeoCoder.Undefined;
            mCurResult = new Result();
            mInResult = false;
            mCurComponent = new AddressComponent();
            mCopyright = "";
        }

        /// <summary>
        /// Turns the address into the service's query form and fills the template. Delimiter
        /// characters become spaces, spaces become '+', the text goes through ConvertToUTF8, and
        /// for Bing '+' becomes %20. The key and then the address are substituted into mURL.
        /// </summary>
        private static string BuildURL(string aAddress, GeoCoderInfo aGeoCoderInfo)
        {
            // An ampersand char seems to mess up the results, so remove it
            aAddress = aAddress.Replace("=", " ");
            aAddress = aAddress.Replace("?", " ");
            aAddress = aAddress.Replace("&", " ");
            aAddress = aAddress.Replace(":", " ");
            aAddress = aAddress.Replace("\"", " ");
            aAddress = aAddress.Replace("\\", " ");
            aAddress = aAddress.Replace("/", " ");
            aAddress = aAddress.Replace("'", " ");
            // Runs after the other replacements, so the spaces they introduced also become '+'.
            // For example, "A&B Road" becomes "A B Road" and then "A+B+Road".
            aAddress = aAddress.Replace(" ", "+");

            aAddress = StringUtils.ConvertToUTF8(aAddress);
            
            if (aGeoCoderInfo.mGeoCoder == GeoCoder.BingMaps)
            {
                // Every '+' still present after the conversion becomes %20, including any that
                // were in the caller's text. So "1 Main St" ends up as "1%20Main%20St".
                aAddress = aAddress.Replace("+", "%20");
            }
                        
            // The key is substituted before the address, and placeholders missing from the
            // template are left as they are.
            String url = aGeoCoderInfo.mURL.Replace("%app-id%", aGeoCoderInfo.mApiKey);

           
            return url.Replace("%addr%", aAddress);
        }

        /// <summary>
        /// Maps a match type to its localized label. Unknown, NumTypes and any value without its
        /// own case fall back to the unknown label.
        /// </summary>
        private static String GetMatchTypeName(MatchType aMatchType)
        {
            switch (aMatchType)
            {
                case MatchType.Address:
                    return Localization.GetString("core_match_address");

                case MatchType.Street:
                    return Localization.GetString("core_match_street");

                case MatchType.Zip4:
                    return Localization.GetString("core_match_zip4");

                case MatchType.Zip2:
                    return Localization.GetString("core_match_zip2");

                case MatchType.Zip:
                    return Localization.GetString("core_match_zip");

                case MatchType.City:
                    return Localization.GetString("core_match_city");

                case MatchType.State:
                    return Localization.GetString("core_match_state");

                case MatchType.Country:
                    return Localization.GetString("core_match_country");

                case MatchType.Mapcode:
                    return Localization.GetString("core_match_mapcode");

                case MatchType.None:
                    return Localization.GetString("core_match_none");

                default:
                    return Localization.GetString("core_match_unknown");
            }
        }

        // Constants
        private static GeoCoderInfo[] mGeoCoderList = new GeoCoderInfo[]
        {            
            new GeoCoderInfo(GeoCoder.GoogleMaps, "", "", false),
            new GeoCoderInfo(GeoCoder.BingMaps,"http://dev.virtualearth.net/REST/v1/Locations?q=%addr%&key=%app-id%&o=xml",
            "YOUR_BING_MAPS_KEY", true),
            new GeoCoderInfo(GeoCoder.Mapquest, "", "", false),//not supported because the api key must currently be obtained separately for postig our app to Google Play as a free app            
            new GeoCoderInfo(GeoCoder.YahooPlaceFinder, "", "", false)            
        };

        /// <summary>
        /// Contains information related to specific GeoCoder
        /// </summary>
        private struct GeoCoderInfo
        {
            public GeoCoderInfo(GeoCoder aGeoCoder, string aURL, string aApiKey, bool aIsSupported)
            {
                this.mGeoCoder = aGeoCoder;
                this.mURL = aURL;
                this.mApiKey = aApiKey;
                this.mIsSupported = aIsSupported;
            }

            public GeoCoder mGeoCoder;
            /// <summary>
            /// A URL template containing the placeholders %addr% and %app-id%, which BuildURL fills
            /// in.
            /// </summary>
            public String mURL;
            public string mApiKey;
            /// <summary>
            /// FindAddress skips any entry whose flag is false, without contacting it.
            /// </summary>
            public bool mIsSupported;
        }

        /// <summary>
        /// Undefined is the value Reset sets between attempts, so no service-specific branch
        /// applies until FindAddress sets the real service.
        /// </summary>
        enum GeoCoder
        {
            GoogleMaps,
            BingMaps,
            Mapquest,
            YahooPlaceFinder,
            Undefined,
        }

        /// <summary>
        /// The numeric values are Address 0, Street 1, Unknown 2, Zip4 3, Zip2 4, Zip 5, City 6,
        /// State 7, Country 8, Mapcode 9, None 10 and NumTypes 11. LastValid and LastDecent are
        /// aliases for 8 and 6, so range checks against them follow these numbers.
        /// </summary>
        public enum MatchType { Address, // Exact address
            Street, // Approximate address on a street
            Unknown, // For unrecognized match types
            Zip4, // Zip code with 4-digit extension      
            Zip2, // Zip code with 2-digit extension
            Zip, // Just the zip
            City, // Just the city
            State, // Just State
            Country, // Just Country
            Mapcode,
            None, // Nothing appropriate
            NumTypes,
            LastValid = Country, // The last valid item in the above list
            LastDecent = City // The last type which is considered a decent match by our standards
        };
    }
}
