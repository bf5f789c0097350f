using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace WelvaZo.Core
{
    public static partial class EpsgCodeMapper
    {
        public const uint WorldMercator = 3395;
        public const uint WebMercator = 3857;
        public const uint LatLonWGS84 = 4326;

        // defines projection defitions for known EPSG codes and projected SRS from multiple standards
        // when parsing a WKT array from the PRJ database, we rely upon this ordering and take the first entry in the array
        // that is listed as an EPSG code (thus the preference will be EPSG over ESRI/MapInfo/etc.)
        static private String[] mEpsgProjDefs;

        //// maps from an EPGS code to a projection definition
        static private EpsgProjMap mEpsgProjMap = new EpsgProjMap();
        static private Object mEpsgProjMapCS = new Object();

        // stores the most recently-used indexes into the mEpsgCodeList to speed up lookups for popular projections
        static private List<uint> mRecentProjIdxList = new List<uint>();
        // stores list of EPSG projection codes used for generating search list for projection matching
        static private List<CodeStandard> mEpsgCodeList = new List<CodeStandard>();
        static private Object mRecentProjIdxListCS = new Object();

        // have to also load following maps for data IO completeness

        // Geographic CS code (e.g. 4326) to Datum 
        static private GeoCSDatumMapItem[] mGeoCSDatumMap;

        // EPSG linear unit definitions
        static private EpsgLinearUnit[] mEpsgLinearUnits;

        // axis order flipped
        static EpsgCodeAxisFlipped[] mEpsgAxisOrder;

        //////
        /// \brief Return a projection from an EPSG code (assumes codes of type EPSG, not SrOrg or others)
        /// 
        ///  This is used by the exporters when we need a numerical code for the projection, but it may not actually
        ///  match the current WKT because of previous masking.  Should generally not be used anywhere else.
        ///

        static public Projection GetProjFromEpsgCode(UInt32 aEpsgCode)
        {
            Projection retProj = null;

            // mEpsgProjMapCS is also taken inside LoadEpsgProjMap; re-entering it on the same
            // thread is allowed by C# lock.
            lock (mEpsgProjMapCS)
            {
                LoadEpsgProjMap();

                CodeStandard codeStd = new CodeStandard(aEpsgCode, StandardType.Epsg);
                if (mEpsgProjMap.ContainsKey(codeStd))
                {
                    retProj = Projection.GetProjectionFromDef(mEpsgProjMap[codeStd].mProjDef);
                }
            }

            return retProj;
        }

        static public uint GetEpsgCodeFromProj(Projection aProj, StandardType aRequireStandard = StandardType.NumTypes, bool aAllowParentDatumMatch = true)
        {
            // Called outside mRecentProjIdxListCS; the map and code list are read below under that
            // lock only, relying on the load having completed here.
            LoadEpsgProjMap();

            CodeStandard foundCode = new CodeStandard(0, StandardType.NumTypes);

            // Guards the recent-index cache, which this method reorders on every successful match.
            lock (mRecentProjIdxListCS)
            {
                int numMostRecent = mRecentProjIdxList.Count;
                int arraySize = numMostRecent + mEpsgCodeList.Count;
                bool foundParentDatumMatch = false;

                // Walks a virtual array: the first numMostRecent slots are the cached indexes, the
                // rest are every index of mEpsgCodeList in order, so a cached index is checked
                // twice in a full scan. Example: 3 cached and 100 codes gives 103 iterations.
                for (int epsgIndex = 0; epsgIndex < arraySize; ++epsgIndex)
                {
                    // first check the most recently-matched indexes in order by default
                    int codeListIndex = 0;
                    if (epsgIndex < numMostRecent)
                    {
                        codeListIndex = (int)mRecentProjIdxList[epsgIndex];
                    }
                    else
                    {
                        // then go through all other codes at the end of the array
                        codeListIndex = epsgIndex - numMostRecent;
                    }

                    exc.Assert(codeListIndex < mEpsgCodeList.Count);

                    // get the code standard from the index
                    CodeStandard curCode = mEpsgCodeList[codeListIndex];

                    // only check code if standard matches or we can search any type
                    if ((StandardType.NumTypes == aRequireStandard) || (curCode.mStandardType == aRequireStandard))
                    {
                        ProjectionDef projDef = new ProjectionDef();
                        if (mEpsgProjMap.ContainsKey(curCode))
                        {
                            projDef = mEpsgProjMap[curCode].mProjDef;
                        }

                        Datum codeDatum = projDef.mDatum;
                        bool matchParentDatum = false;
                        if (codeDatum != aProj.GetDatum())
                        {
                            // match to parent datum only works in a few cases; the code's datum has to be a parent datum itself
                            //  and the projection's datum has to share that parent
                            if (!aAllowParentDatumMatch ||
                                (DatumConvertor.GetParentDatum(codeDatum, false) != codeDatum) ||
                                (DatumConvertor.GetParentDatum(codeDatum, false) != DatumConvertor.GetParentDatum(aProj.GetDatum(), false)))
                            {
                                continue;
                            }

                            matchParentDatum = true;
                            // projDef is the map's stored definition, not a copy made here, so
                            // this assignment can change the datum held in the map entry as well.
                            projDef.mDatum = aProj.GetDatum();
                            // Only the first parent-datum match is kept; further ones are skipped
                            // so a later exact match is the only thing that can replace it.
                            if (foundParentDatumMatch)
                            {
                                continue; 
                            }
                        }

                        Projection curProj = null;
                        if (mEpsgProjMap.ContainsKey(curCode))
                        {
                            curProj = mEpsgProjMap[curCode].GetProjection();
                        }
                        if (null == curProj)
                        {
                            curProj = Projection.GetProjectionFromDef(projDef);
                        }

                        // Codes of 65536 and above are never returned, per the comment below on
                        // WKT encoding.
                        if ((null != curProj) && (null != curProj.GetExportProjection()) && 
                            curProj.GetExportProjection().Equals(aProj.GetExportProjection()) && (curCode.mCode < 65536))
                        {   // limit codes to 16 bits or else they'll be encoded in PROJECTED SRS format WKT
                            // bump this index to the top of the list so the next search won't require as many checks
                            if (epsgIndex >= mRecentProjIdxList.Count)
                            {
                                // codeListIndex is an index into mEpsgCodeList, not an EPSG code.
                                mRecentProjIdxList.Insert(0, (uint)codeListIndex);

                                // don't allow the cache to get too big or it will counteract the improved performance of new lookups
                                if (mRecentProjIdxList.Count > 16)
                                {
                                    // Drops the oldest entry, keeping the cache at no more than 16
                                    // indexes.
                                    mRecentProjIdxList.RemoveAt(mRecentProjIdxList.Count - 1);
                                }
                            }
                            else if (epsgIndex > 0)
                            {   // swap this index to the top of the list so the next search won't require as many checks
                                // A match found in the cached region moves to the front; epsgIndex
                                // equals its position in mRecentProjIdxList there, so RemoveAt
                                // takes out that same entry before reinserting it.
                                mRecentProjIdxList.RemoveAt(epsgIndex);
                                mRecentProjIdxList.Insert(0, (uint)codeListIndex);
                            }				
                        
                            foundCode = curCode;
                            
                            // A parent-datum match is remembered but the scan continues, so a
                            // later exact-datum match overwrites foundCode; later parent-datum
                            // candidates are skipped by the check above.
                            if (!matchParentDatum)
                            {   // if we matched the parent datum but there was an exact datum match later in the code list, then we want to check all the codes until we find an exact match
                                // otherwise, we stop now
                                break;
                            }
                            foundParentDatumMatch = true;
                        }
                    }
                }
            }

            // Zero when nothing matched, because foundCode starts at code 0.
            return foundCode.mCode;
        }

        ///
        /// \brief Provide Datum from Geographic CS Code
        /// 
        /// \param GCSCode Geographic CS Code
        ///   
        static public Datum GetDatumFromGeographicCSTypeCode(UInt32 aGCSCode)
        {
            // Code 0 always yields UNKNOWN without searching.
            if (aGCSCode != 0)
            {
                for (int i = 0; i < mGeoCSDatumMap.Length; i++)
                {
                    if (aGCSCode == mGeoCSDatumMap[i].mGCSCode)
                    {
                        return mGeoCSDatumMap[i].mDatum;
                    }
                }
            }

            return Datum.UNKNOWN;
        }

        ///
        /// \brief Provide Datum from EPSG Code
        /// 
        /// Since datum codes and geographic CS codes overlap,
        /// \param aEpsgCode EPSG Code
        /// 
        static public Datum GetDatumFromEPSGCode(UInt32 aEpsgCode)
        {
            for (int i = 0; i < mGeoCSDatumMap.Length; i++)
            {
                // A code can match either a datum code or a geographic CS code; the first table
                // entry that matches either wins.
                if (aEpsgCode == mGeoCSDatumMap[i].mDatumCode || aEpsgCode == mGeoCSDatumMap[i].mGCSCode)
                {
                    return mGeoCSDatumMap[i].mDatum;
                }
            }

            return Datum.UNKNOWN;
        }

        ///
        /// \brief Provide angular (usually Radian or Grad) unit
        /// 
        /// See table 4.1.3.2 in OGC Best Practices WKT document
        /// 
        /// \param aCode Angular unit code
        /// 
        ///
        static public Unit GetAngularUnitFromEPSGCode(UInt16 aCode)
        {
            switch (aCode)
            {
                case 9101:
                    return Unit.RADIANS;
                case 9102:
                    return Unit.ARC_DEGREES;
                case 9104:
                    return Unit.ARC_SECONDS;
                case 9105:
                    return Unit.GRADES;
                // Any unrecognised angular code falls back to degrees rather than UNKNOWN.
                default:
                    return Unit.ARC_DEGREES;
            }
        }

        static public Unit GetLinearUnitFromEPSGCode(UInt16 aCode)
        {
            for (int i = 0; i < mEpsgLinearUnits.Length; i++)
            {
                if (mEpsgLinearUnits[i].mCode == aCode)
                {
                    return mEpsgLinearUnits[i].mUnit;
                }
            }

            // Unlike angular units, an unknown linear unit code returns UNKNOWN.
            return Unit.UNKNOWN;
        }

        ///
        /// \brief Determine whether the EPSG code in an SRS string uses a flipped axis order
        /// 
        /// \param aSRS SRS string containing an "EPSG:" code
        /// 
        static public bool HasFlippedAxis(string aSRS)
        {
            // Normalises "EPSG::4326" and the misspelling "EPGSG:" so both reach the "EPSG:"
            // search below.
            aSRS = aSRS.ToUpper();
            aSRS = aSRS.Replace("::", ":");
            aSRS = aSRS.Replace("EPGSG:", "EPSG:");

            uint epsgCode = 0;
            int epsgInd = aSRS.IndexOf("EPSG:");
            if (-1 != epsgInd)
            {
                // The last colon-separated piece is taken as the code, so "EPSG:6.3:4326" yields
                // 4326.
                StringList codeParse = StringUtils.ParseDelimitedString(aSRS.Substring(epsgInd + 5), ':', false, true, false, true);
                if (!codeParse.IsEmpty())
                {
                    epsgCode = StringUtils.GetUInt32(codeParse[codeParse.Count - 1]);
                }
            }
            else
            {
                return false;
            }

            // The first range containing the code decides; a code with no range, including 0 from
            // a failed parse, returns false.
            foreach (EpsgCodeAxisFlipped axisRange in mEpsgAxisOrder)
            {
                if (MathUtils.IsValueInRange<uint>(epsgCode, axisRange.mStartCode, axisRange.mEndCode))
                {
                    return axisRange.mIsAxisFlipped;
                }
            }

            return false;
        }

        // load list of EPSG projection definitions from embedded string array
        static private void LoadEpsgProjMap()
        {
            lock (mEpsgProjMapCS)
            {
                // already loaded?
                if (mEpsgProjMap.Count > 0)
                {
                    return;
                }

                // Entries are added in array order, and AddProjDef keeps the first definition per
                // code and standard, so earlier entries win.
                for (int i = 0; i < mEpsgProjDefs.Length; i++)
                {
                    AddStringToProjMap(mEpsgProjDefs[i]);
                }
            }
        }

        // process a string from the strings prj database to see if it is an EPSG code and save the result
        //  if the prj string isn't an EPSG code, but is known to correspond to an EPSG code (such as an ESRI or MapInfo code), then
        //  add it to the map too
        static private void AddStringToProjMap(string aProjStr)
        {
            // strip out comments
            int commentInd = aProjStr.IndexOf("//");
            if (-1 != commentInd)
            {
                aProjStr = aProjStr.Substring(0, commentInd);
            }

            // trim whitespace
            aProjStr = aProjStr.TrimEnd();

            // nothing left?  skip it, probably a comment-only line
            if (string.IsNullOrEmpty(aProjStr))
            {
                return;
            }

            // look for "," to find the code from the first item in the string
            int commaInd = aProjStr.IndexOf(",");
            if (-1 == commaInd)
            {   // no code found, not valid
                return;
            }

            string codeStr = aProjStr.Substring(0, commaInd);

            // if the code isn't an int, this means it's a standard WKT
            StandardType srsType = StandardType.Epsg;
            // A non-numeric first field is read as "STANDARD:code"; only SR-ORG and EPSG prefixes
            // are kept, anything else is skipped. Example: "Esri:2099" is dropped, "EPSG:2099"
            // becomes Epsg code 2099.
            if (!StringUtils.IsValidInt32(codeStr))
            {
                srsType = StandardType.NumTypes;

                StringList stdParse = StringUtils.ParseDelimitedString(codeStr, ':', false, true, false, true);
                if (stdParse.Count > 1)
                {   // get numeric code from a code like Esri:2099
                    if (StringUtils.IsValidInt32(stdParse[stdParse.Count-1]))
                    {
                        if (String.Compare(stdParse[0], "SR-ORG", true) == 0)
                        {
                            srsType = StandardType.SrOrg;
                        }
                        else if (String.Compare(stdParse[0], "EPSG", true) == 0)
                        {
                            srsType = StandardType.Epsg;
                        }

                        codeStr = stdParse[stdParse.Count - 1];
                    }
                }

                if (StandardType.NumTypes == srsType)   // unrecognized standard type, we can skip this entry
                    return;
            }

            // GetUInt32 result of 0 is taken as a failed parse, so code 0 can never be stored.
            CodeStandard code = new CodeStandard(StringUtils.GetUInt32(codeStr), srsType);

            // if conversion failed, skip the line
            if (code.mCode == 0)
            {
                return;
            }
            
            // parse out with commas (datum names may have "_" in them, so note that _ and space are synonymous for
            // the purpose of this parse)
            StringList parseArray = StringUtils.ParseDelimitedString(aProjStr, ',', true, true, false, true);

            // must have at least code + 3 additional points of information
            if (parseArray.Count < 4)
            {
                return;
            }

            // get projection, overall. We use this for default values, then update below with specific overrides where
            //   provided.  Then the actual projection from the prj database is instantiated at the end for best
            //   performance.
            ProjectionDef projDef = new ProjectionDef(PRJFile.GetProjTypeFromName(parseArray[1]), // projection system type
                                                    PRJFile.GetDatumFromName(parseArray[2]), // datum
                                                    PRJFile.GetUnitFromName(parseArray[3]));  // unit
                                             
            // if any of basic projection constraints are unknown, this is invalid
            if ((ProjSys.UNKNOWN == projDef.mProjSys) ||
                (Datum.UNKNOWN == projDef.mDatum) ||
                (Unit.UNKNOWN == projDef.mUnit))
            {
                return;
            }

            string projName = "";

            // look through additional attributes for details above and beyond the basics
            for (int a = 4; a < parseArray.Count; ++a)
            {
                StringList attr = StringUtils.ParseDelimitedString(parseArray[a], '=', false, true, false, true);
                if (2 == attr.Count)
                {
                    if (String.Compare(attr[0], "PROJCS", true) == 0)
                    {
                        projName = attr[1];

                        // remove final quote if it's there; no need to check first since we know there's at least 2 characters
                        if (projName.Substring(projName.Length - 1) == "\"")
                        {
                            projName = projName.Substring(0, projName.Length - 1);
                        }
                        StringUtils.RemoveQuotes(ref projName);
                    }
                    else if (StringUtils.IsValidNumber(attr[1]))
                    {   // only support valid numeric attribute types
                        // look up the type
                        ProjAttr projAttr = PRJFile.GetProjAttrFromName(attr[0]);
                        // if valid type, store it
                        if ((ProjAttr.NUM_PROJ_ATTR_TYPES != projAttr) && (projDef.mNumAttrs < 16))
                        {
                            projDef.mAttrList[projDef.mNumAttrs].mAttr = projAttr;
                            projDef.mAttrList[projDef.mNumAttrs].mValue = StringUtils.GetFloat(attr[1]);

                            ++projDef.mNumAttrs;
                        }
                    }
                }
            }

            // add to the map
            AddProjDef(code, new KnownProjInfo(projDef, projName));
        }

        // add a projection definition for EPSG if not already in map, returns true if new def was added
        // enforce uniqueness of code just in case, although ultimately the key includes both the code and the standard type, so can't really be enforced
        //  nor is it imperative that it is
        static private bool AddProjDef(CodeStandard aCodeStandard, KnownProjInfo aKnownProjInfo)
        {
            bool retVal = false;

            // Duplicate code and standard pairs keep the first definition and are not added to
            // mEpsgCodeList, keeping the list and map in step.
            if (!mEpsgProjMap.ContainsKey(aCodeStandard)) // hasn't been added yet?
            {
                mEpsgCodeList.Add(aCodeStandard);
                mEpsgProjMap.Add(aCodeStandard, aKnownProjInfo);
                retVal = true;
            }

            return retVal;
        }

    }
}
