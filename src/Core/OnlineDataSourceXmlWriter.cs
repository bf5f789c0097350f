/*
 * Writes an OnlineDataSourceList to an XML source-list file, building every element by hand as a
 * text line. SaveToXmlFile opens the output and writes the fixed XML declaration and root element.
 * It then checks each source's sub-type against the three include flags set at construction and
 * passes each kept source to WriteSourceToXmlFile. That method writes one <source> block in a
 * fixed order: common fields first, then tile-based or query-based fields chosen by source type,
 * then saved-data fields chosen by sub-type, then the optional trailing elements.
 */
using System;


namespace WelvaZo.Core
{
/// <summary>
/// xml file format for online source list::
///
/// <source_list>
///   <source>
///     <name></name>
///     <alias>  //zero or more
///     <group_list>  //optional, may be empty
///       <group>  //zero or more
///       </group>
///     </group_list>
///     <FileExt></FileExt> // only for non-query types
///     <GetCapsURL></GetCapsURL> // only for query types
///     <BaseURL></BaseURL> // only for non-query types
///     <Limits></Limits>  // optional
///     <MinVersion></MinVersion>  // optional
///     <WatermarkURL></WatermarkURL>  // optional
///     <LogoURL></LogoURL>  // optional
///
///    <LatLonBounds>Left,Bottom,Right,Top</LatLonBounds> // only for non-query types
///    <Level0TileRows></Level0TileRows> // optional, only for non-query types
///    <Level0TileCols></Level0TileCols> // optional, only for non-query types
///    <MinZoomLevel></MinZoomLevel> // optional, only for non-query types
///    <NumZoomLevels></NumZoomLevels> // only for non-query types
///    <TileSize></TileSize> // only for non-query types
///    <NativeProj></NativeProj> // only for non-query types
///    <ServiceName></ServiceName> // only for query types
///
///	  <user_param>
///  		<name></name>
///  		<prompt></prompt>
///  		<default></default>
///  		<regkey></regkey>
///		</user_param>
///
///                                  // the following fields are only for query types
///    <LayerNameStyleList>
///      <LayerNameStyle name="" style="" />    // zero or more
///    </LayerNameStyleList>
///                                  // the following fields are specific to WCS sources
///    <WCSCoverageName></WCSCoverageName>
///    <WCSDescribeCoverageURL></WCSDescribeCoverageURL>
///    <WCSGetCoverageURL></WCSGetCoverageURL>
///
///					              // the following fields are specific to WMS_FEAT/WFS sources
///    <WFSFeatureTypeId></WFSFeatureTypeId>
///    <WFSDescribeFeatureURL></WFSDescribeFeatureURL>
///    <WFSGetFeatureURL></WFSGetFeatureURL>
///
///  </source>
/// </source_list>
///
/// </summary>
internal class OnlineDataSourceXmlWriter
{
	/// <summary>
	/// These three flags decide which sub-types SaveToXmlFile writes. They and the list are set
	/// only in the constructor, so every save from one writer filters the same way.
	/// </summary>
	bool mIncludeBuiltIn;
	bool mIncludeCustom;
	bool mIncludeSaved;
	OnlineDataSourceList mSourceList;

	/// <summary>
	/// Keeps a reference to the list and writes nothing yet. Sources added to or removed from the
	/// list before SaveToXmlFile is called show up in the output.
	/// </summary>
	public OnlineDataSourceXmlWriter( OnlineDataSourceList aSourceList, bool aIncludeBuiltIn, bool aIncludeCustom, bool aIncludeSaved)
	{
		mIncludeBuiltIn = aIncludeBuiltIn;
		mIncludeCustom = aIncludeCustom;
		mIncludeSaved = aIncludeSaved;
		mSourceList = aSourceList;
	}

    /// <summary>
    /// Returns false only when the file cannot be opened for writing; otherwise it writes the whole
    /// list and returns true. If the list is empty, or all three include flags are false, the file
    /// still gets the header and the closing &lt;/source_list&gt; tag.
    /// </summary>
    public bool SaveToXmlFile(string aFilename)
    {
        TextFile outFile = new TextFile();
        if ( !outFile.OpenWrite(aFilename, false) )
        {
            return false;
        }

		// Write the header
		outFile.WriteLine( "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" );
    	// The opening root tag is spread over several lines, one attribute per line. The tag is
    	// closed only by the ">" at the end of the schemaLocation line, so new attributes must go
    	// before that line.
    	outFile.WriteLine( "<source_list" );
    	outFile.WriteLine( " version=\"1.0\"" );
    	outFile.WriteLine( " creator=\"TelriRia - http://www.osl-schema.example\"" );
    	outFile.WriteLine( " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" );
    	outFile.WriteLine( " xmlns=\"http://www.osl-schema.example/OSL/1/0\"" );
    	outFile.WriteLine( " xsi:schemaLocation=\"http://www.osl-schema.example/OSL/1/0 http://www.osl-schema.example/OSL/1/0/gmc.xsd\">" );
    	outFile.WriteLine( "" );
	
	    // A source is skipped only when its sub-type is BuiltIn, Custom or Saved and the matching
	    // flag is false. A source with any other sub-type passes all three checks and is always
	    // written.
	    foreach ( OnlineDataSource dds in mSourceList )
	    {
	    	if ( !mIncludeBuiltIn && dds.mSubType == OnlineDataSource.SubType.BuiltIn )
	    		continue;
	    	if ( !mIncludeCustom && dds.mSubType == OnlineDataSource.SubType.Custom )
	    		continue; 
	    	if ( !mIncludeSaved && dds.mSubType == OnlineDataSource.SubType.Saved )
	    		continue;
	    	
	    	WriteSourceToXmlFile(outFile, dds);
	    }
		
        // This must come after the loop so every <source> block sits inside the root element;
        // Close then ends the file.
        outFile.WriteLine("</source_list>");
        outFile.Close();
		
        return true;
    }


	/// <summary>
	/// Writes one full &lt;source&gt;...&lt;/source&gt; block. The order of elements is the order
	/// of the steps below, and the MinVersion element depends on a flag set while the group list is
	/// written, so the group step must run before it.
	/// </summary>
	void WriteSourceToXmlFile( TextFile aFile, OnlineDataSource aSource )
	{
		string lineOut = "";
		lineOut = String.Format("<source type=\"{0}\">", OnlineDataSource.GetSourceTypeName(aSource.mType) );
		aFile.WriteLine( lineOut );

		// The name is escaped; the alias loop that follows writes one <alias> per entry and none
		// when the list is empty.
		lineOut = String.Format("  <name>{0}</name>", ExportUtils.FixupXmlString(aSource.mName, true, false) );
		aFile.WriteLine( lineOut );
		
		foreach( string alias in aSource.mAliasList )
		{
			lineOut = String.Format("  <alias>{0}</alias>", ExportUtils.FixupXmlString(alias, true, false) );
			aFile.WriteLine( lineOut );
		}

		// The Status element is written only for a non-empty status, with the minimum and maximum
		// versions as attributes and the status text as content.
		if ( !String.IsNullOrEmpty(aSource.mStatus) )
		{
			lineOut = String.Format("  <Status min_version=\"{0}\" max_version=\"{1}\">{2}</Status>",
				aSource.mStatusMinVersion, aSource.mStatusMaxVersion, aSource.mStatus );
			aFile.WriteLine( lineOut );				
		}

		if ( !String.IsNullOrEmpty(aSource.mBuildType) )
		{
			lineOut = String.Format("  <BuildType>{0}</BuildType>", aSource.mBuildType );
			aFile.WriteLine( lineOut );				
		}
		
		// legacySubSrc records whether any group written to the file still contains "<sub>" after
		// stripping. It later forces a MinVersion element to be written.
		bool legacySubSrc = false;
		// A group_list is written when there are groups or a default sub-group. If there is only a
		// default sub-group, the list is empty apart from its attribute.
		if ( !aSource.mGroupList.IsEmpty() || !String.IsNullOrEmpty(aSource.mDefaultSubGroup ) )
		{
			string skipGroup = "";
			if ( !String.IsNullOrEmpty(aSource.mDefaultSubGroup ) )
			{
				lineOut = String.Format("  <group_list default_sub_group=\"{0}\">",
					ExportUtils.FixupXmlString(aSource.mDefaultSubGroup, false, false) );
				aFile.WriteLine( lineOut );	

				// Example: a default sub-group "Roads" gives skipGroup "<sub>Roads", so the group
				// "Maps<sub>Roads" is written as "Maps". The length test is strict, so a group
				// exactly equal to skipGroup is left whole rather than cut to an empty string.
				skipGroup = "<sub>" + aSource.mDefaultSubGroup;			
			}
			else
			{
				lineOut = "  <group_list>";
				aFile.WriteLine( lineOut );				
			}
		
			foreach ( string group in aSource.mGroupList )
			{
				string groupToWrite = group;
				if ( !String.IsNullOrEmpty(skipGroup) && groupToWrite.Length > skipGroup.Length &&
					groupToWrite.Substring(groupToWrite.Length-skipGroup.Length) == skipGroup )
				{
					// strip skip group off end since it gets added mAutoAppendSourceName
					groupToWrite = groupToWrite.Substring(0, groupToWrite.Length-skipGroup.Length );
				}
				
				lineOut = String.Format("    <group>{0}</group>", ExportUtils.FixupXmlString(groupToWrite, true, false) );
				aFile.WriteLine( lineOut );	
				
				// The test runs on the stripped value. A group whose only "<sub>" was the default
				// sub-group suffix therefore does not set legacySubSrc.
				if ( groupToWrite.IndexOf("<sub>") != -1 )
					legacySubSrc = true;
			}
		
			lineOut = "  </group_list>";
			aFile.WriteLine( lineOut );		
		}

		foreach ( OnlineDataSource.UserParam userParam in aSource.mUserParamList )
		{
			// allow_empty is written as 1 or 0, not as true or false.
			lineOut = String.Format("  <user_param allow_empty=\"{0}\">", userParam.mAllowEmpty ? 1 : 0 );
			aFile.WriteLine( lineOut );				
				
			lineOut = String.Format("    <name>{0}</name>", ExportUtils.FixupXmlString(userParam.mReplaceStr, false, false) );
			aFile.WriteLine( lineOut );				
	
			lineOut = String.Format("    <prompt>{0}</prompt>", ExportUtils.FixupXmlString(userParam.mPrompt, false, false) );
			aFile.WriteLine( lineOut );				
	
			lineOut = String.Format("    <default>{0}</default>", ExportUtils.FixupXmlString(userParam.mDefault, false, false) );
			aFile.WriteLine( lineOut );				

			lineOut = String.Format("    <regkey>{0}</regkey>", ExportUtils.FixupXmlString(userParam.mRegKey, false, false) );
			aFile.WriteLine( lineOut );				

			lineOut = "  </user_param>";
			aFile.WriteLine( lineOut );				
		}		
		
		if ( aSource.mFlagNoTilesForDraw )
		{
			lineOut = "  <NoTilesForDraw>1</NoTilesForDraw>";
			aFile.WriteLine( lineOut );	
		}	

		if ( aSource.mFlagUseOptimalViewProj )
		{
			lineOut = "  <UseOptimalViewProj>1</UseOptimalViewProj>";
			aFile.WriteLine( lineOut );	
		}	

		if ( aSource.mFlagIgnoreLegendLayer )
		{
			lineOut = "  <IgnoreLegend>1</IgnoreLegend>";
			aFile.WriteLine( lineOut );	
		}			

		if ( aSource.mFlagHideUrlFromUser )
		{
			lineOut = "  <HideUrl>1</HideUrl>";
			aFile.WriteLine( lineOut );	
		}			

		// OSM, GoogleMaps and TMS sources get the tile-layout fields, and WMS and WMTS sources get
		// the query fields. Any other type writes neither set but still gets the rest of the
		// block.
		switch ( aSource.mType )
		{
		case OnlineDataSource.Type.OSM:
		case OnlineDataSource.Type.GoogleMaps:
		case OnlineDataSource.Type.TMS:
			{
				lineOut = String.Format("  <FileExt>{0}</FileExt>", aSource.mFileExt );
				aFile.WriteLine( lineOut );
	
				lineOut = String.Format("  <LatLonBounds>{0},{1},{2},{3}</LatLonBounds>",
					StringUtils.FormatCoordinate(aSource.mLatLonBounds.Left, Unit.ARC_DEGREES, true, false, 20),
					StringUtils.FormatCoordinate(aSource.mLatLonBounds.Bottom, Unit.ARC_DEGREES, true, false, 20),
					StringUtils.FormatCoordinate(aSource.mLatLonBounds.Right, Unit.ARC_DEGREES, true, false, 20),
					StringUtils.FormatCoordinate(aSource.mLatLonBounds.Top, Unit.ARC_DEGREES, true, false, 20) );
				aFile.WriteLine( lineOut );
	
				lineOut = String.Format("  <NumZoomLevels>{0}</NumZoomLevels>", aSource.mNumZoomLevels );
				aFile.WriteLine( lineOut );

				// A minimum zoom level of zero is left out of the file rather than written as 0.
				if ( aSource.mMinZoomLevel != 0 )
				{
					lineOut = String.Format("  <MinZoomLevel>{0}</MinZoomLevel>", aSource.mMinZoomLevel );
					aFile.WriteLine( lineOut );
				}
				
				lineOut = String.Format("  <TileSize>{0}</TileSize>", aSource.mTileSize );
				aFile.WriteLine( lineOut );
	
				lineOut = String.Format("  <BaseURL>{0}</BaseURL>", ExportUtils.FixupXmlString(aSource.mBaseURL, true, false) );
				aFile.WriteLine( lineOut );
	
				// The native projection is written as "EPSG:" followed by the code from
				// GetNativeEpsgCode.
				lineOut = String.Format("  <NativeProj>EPSG:{0}</NativeProj>", aSource.GetNativeEpsgCode() );
				aFile.WriteLine( lineOut );

				// Both Level0 elements are written only when both counts are positive; otherwise
				// neither appears.
				if ( aSource.mLevel0TileRows > 0 && aSource.mLevel0TileCols > 0 )
				{
					// NOTE: the mLevel0TileRows and mLevel0TileCols members are swapped from the Export Source XML so
					// match it in raw user source text file
					lineOut = String.Format("  <Level0TileRows>{0}</Level0TileRows>", aSource.mLevel0TileCols ); 
					aFile.WriteLine( lineOut );
					lineOut = String.Format("  <Level0TileCols>{0}</Level0TileCols>", aSource.mLevel0TileRows ); 
					aFile.WriteLine( lineOut );
				}	
			}
			break;

		case OnlineDataSource.Type.WMS:
		case OnlineDataSource.Type.WMTS:
			{
				lineOut = String.Format("  <GetCapsURL>{0}</GetCapsURL>", ExportUtils.FixupXmlString(aSource.mGetCapsURL, true, false) );
				aFile.WriteLine( lineOut );

				lineOut = String.Format("  <ServiceName>{0}</ServiceName>", ExportUtils.FixupXmlString(aSource.mServiceName, true, false) );
				aFile.WriteLine( lineOut );
		
				lineOut = "  <LayerNameStyleList>";
				aFile.WriteLine( lineOut );
				foreach ( OnlineDataSource.LayerNameStyle lns in aSource.mLayerNameStyleList )
				{
					lineOut = String.Format("    <LayerNameStyle name=\"{0}\" style=\"{1}\" />",
						ExportUtils.FixupXmlString(lns.mName, true, false),
						ExportUtils.FixupXmlString(lns.mStyle, true, false) );
					aFile.WriteLine( lineOut );
				}
				lineOut = "  </LayerNameStyleList>";
				aFile.WriteLine( lineOut );
				
				// WCS fields take priority: a source with both a coverage name and a feature type
				// id writes only the WCS elements.
				if ( !String.IsNullOrEmpty( aSource.mWCSCoverageName ) )
				{
					lineOut = String.Format("  <WCSCoverageName>{0}</WCSCoverageName>", ExportUtils.FixupXmlString(aSource.mWCSCoverageName, true, false) );
					aFile.WriteLine( lineOut );

					lineOut = String.Format("  <WCSDescribeCoverageURL>{0}</WCSDescribeCoverageURL>", ExportUtils.FixupXmlString(aSource.mWCSDescribeCoverageURL, true, false) );
					aFile.WriteLine( lineOut );

					lineOut = String.Format("  <WCSGetCoverageURL>{0}</WCSGetCoverageURL>", ExportUtils.FixupXmlString(aSource.mWCSGetCoverageURL, true, false) );
					aFile.WriteLine( lineOut );
				}
				else if ( !String.IsNullOrEmpty( aSource.mWFSFeatureTypeId ) )
				{
					lineOut = String.Format("  <WFSFeatureTypeId>{0}</WFSFeatureTypeId>", ExportUtils.FixupXmlString(aSource.mWFSFeatureTypeId, true, false) );
					aFile.WriteLine( lineOut );

					lineOut = String.Format("  <WFSDescribeFeatureURL>{0}</WFSDescribeFeatureURL>", ExportUtils.FixupXmlString(aSource.mWFSDescribeFeatureURL, true, false) );
					aFile.WriteLine( lineOut );

					lineOut = String.Format("  <WFSGetFeatureURL>{0}</WFSGetFeatureURL>", ExportUtils.FixupXmlString(aSource.mWFSGetFeatureURL, true, false) );
					aFile.WriteLine( lineOut );
				}

				// Written for every WMS or WMTS source without a WCS coverage name, WFS ones
				// included. The invariant culture and two decimals keep the text independent of
				// locale, e.g. 0.5 becomes "0.50" and never "0,50".
				if ( String.IsNullOrEmpty(aSource.mWCSCoverageName) )
				{
					lineOut = String.Format(System.Globalization.CultureInfo.InvariantCulture, "  <MaxZoomMetersPerPixel>{0:0.00}</MaxZoomMetersPerPixel>",
															aSource.mMaxZoomMetersPerPixel);
					aFile.WriteLine( lineOut );
				}
			}
			break;
			
		default:
			exc.Assert(false);
			break;
		}

		// Only Saved sources add elements here: the saved data name and its zoom range. BuiltIn
		// and Custom sources add nothing.
		switch ( aSource.mSubType )
		{
		case OnlineDataSource.SubType.BuiltIn:
		case OnlineDataSource.SubType.Custom:
			break;

		case OnlineDataSource.SubType.Saved:
				lineOut = String.Format("  <SavedDataName>{0}</SavedDataName>", ExportUtils.FixupXmlString(aSource.mSavedDataName, false, false) );
				aFile.WriteLine( lineOut );

				lineOut = String.Format("  <SavedMinZoomLevel>{0}</SavedMinZoomLevel>", aSource.mSavedMinZoomLevel );
				aFile.WriteLine( lineOut );

				lineOut = String.Format("  <SavedNumZoomLevels>{0}</SavedNumZoomLevels>", aSource.mSavedNumZoomLevels );
				aFile.WriteLine( lineOut );
			break;

		default:
			exc.Assert(false);
			break;
		}
		
		// Each sub-source is turned into text by its own BuildString and escaped as a single text
		// value. No wrapper element is written when the list is empty.
		if ( !aSource.mSubSourceList.IsEmpty() )
		{
			lineOut = "  <sub_source_list>";
			aFile.WriteLine( lineOut );
			
			foreach( OnlineDataSource.SubSourceForScales tileSubSource in aSource.mSubSourceList )
			{
				lineOut = String.Format("    <sub_source>{0}</sub_source>", ExportUtils.FixupXmlString(tileSubSource.BuildString(), true, false) );
				aFile.WriteLine( lineOut );
			}

			lineOut = "  </sub_source_list>";
			aFile.WriteLine( lineOut );
		}
			
		// Limits are written only when SaveToString returns a non-empty string.
		string limitStr = aSource.mLimits.SaveToString();
		if ( !String.IsNullOrEmpty(limitStr) )
		{
			lineOut = String.Format("  <Limits>{0}</Limits>", ExportUtils.FixupXmlString(limitStr, true, false) );
			aFile.WriteLine( lineOut );
		}

		if ( !String.IsNullOrEmpty(aSource.mMetadataURL) )
		{
			lineOut = String.Format("  <MetadataURL>{0}</MetadataURL>", ExportUtils.FixupXmlString(aSource.mMetadataURL, true, false) );
			aFile.WriteLine( lineOut );
		}

		if ( !String.IsNullOrEmpty(aSource.mWatermarkURL) )
		{
			lineOut = String.Format("  <WatermarkURL>{0}</WatermarkURL>", ExportUtils.FixupXmlString(aSource.mWatermarkURL, true, false) );
			aFile.WriteLine( lineOut );
		}
		
		if ( !String.IsNullOrEmpty(aSource.mLogoURL) )
		{
			lineOut = String.Format("  <LogoURL>{0}</LogoURL>", ExportUtils.FixupXmlString(aSource.mLogoURL, true, false) );
			aFile.WriteLine( lineOut );
		}

		if ( aSource.mFlagUseExplicitRefreshTime )
		{
			lineOut = String.Format("  <RefreshTimeMinutes>{0}</RefreshTimeMinutes>", aSource.mRefreshTimeMinutes );
			aFile.WriteLine( lineOut );
		}
		
		if( aSource.mDfltColorBandsValid )
		{
			// Writes exactly the first three entries of mDfltColorBands, separated by commas.
			lineOut = String.Format("  <DfltColorBands>{0},{1},{2}</DfltColorBands>", aSource.mDfltColorBands[0], aSource.mDfltColorBands[1], aSource.mDfltColorBands[2]);
			aFile.WriteLine( lineOut );
		}

		
		// When no explicit MinVersion is set but a group containing "<sub>" was written, the fixed
		// value 1519 is written instead. For example, mMinVersion 0 with legacySubSrc true writes
		// <MinVersion>1519</MinVersion>, while mMinVersion 0 with the flag false writes nothing.
		if( aSource.mMinVersion > 0 || legacySubSrc )
		{
			lineOut = String.Format("  <MinVersion>{0}</MinVersion>", aSource.mMinVersion > 0 ? aSource.mMinVersion : 1519 );
			aFile.WriteLine( lineOut );
		}
		
		if( aSource.mMaxVersion > 0 )
		{
			lineOut = String.Format("  <MaxVersion>{0}</MaxVersion>", aSource.mMaxVersion );
			aFile.WriteLine( lineOut );
		}

		// The sizes are joined with commas and no spaces; the empty check on noDataStr keeps a
		// comma from coming first. For example, sizes 100 and 250 become "100,250", and an empty
		// collection writes no element.
		if ( aSource.mNoDataTileSize.Count > 0 )
		{
			string noDataStr = "";
			foreach ( uint noDataSize in aSource.mNoDataTileSize )
			{
				lineOut = String.Format("{0}", noDataSize);
				if ( !String.IsNullOrEmpty(noDataStr) )
					noDataStr += ",";
				noDataStr += lineOut;
			}
			
			lineOut = String.Format("  <NoDataTileSizes>{0}</NoDataTileSizes>", noDataStr);
			aFile.WriteLine( lineOut );
		}

		// Closes the block opened at the top of this method; SaveToXmlFile relies on every block
		// being closed before the next begins.
		lineOut = "</source>";
		aFile.WriteLine( lineOut );		
	}
}
}
