namespace WelvaZo.Core
{
	/// <summary>
	/// Turns the GeoTIFF keys of a MrSID file into a Projection, or null when the keys are missing,
	/// unknown or name an unsupported system.
	/// </summary>
	public static class GeoTIFFProjectionMapper
	{
		#region Public Interface

		public static Projection GetProjection(string aFilename)
		{
			MrSidMetadataReader pReader = new MrSidMetadataReader(aFilename);

			MrSidMetadataReader.ModelType eModelType = MrSidMetadataReader.ModelType.Invalid;
			// Without the model type there is no way to choose between projected and geographic
			// handling.
			if (!GetModelType(pReader, ref eModelType))
			{
				return null;
			}

			Projection pProj = null;

			bool bIsDatumQuestionable = false;

			switch (eModelType)
			{
				case MrSidMetadataReader.ModelType.Projected:
					pProj = GetPCSProjection(pReader, ref bIsDatumQuestionable);
					break;

				case MrSidMetadataReader.ModelType.Geographic:
					pProj = GetGeographicProjection(pReader, ref bIsDatumQuestionable);
					break;
				default:
				// world coordinate system not supported.
				return null;
			}

			// The non-short-circuit & still evaluates both sides, but with a null pProj the body
			// is skipped, so the order is harmless.
			if (pProj != null & bIsDatumQuestionable)
			{
				pProj.SetIsQuestionable(true);
			}

			// This check runs after the questionable flag is set, so a supported projection keeps
			// that flag when returned.
			if (!Projection.IsSupportedProjection(pProj))
			{
				pProj = null;
			}

			return pProj;
		}

		#endregion //Public Interface

		#region Protected Methods

		/// <summary>
		/// The raw key value is cast straight to the enum; values outside the known members fall to
		/// the default case in GetProjection.
		/// </summary>
		private static bool GetModelType(MrSidMetadataReader aReader, ref MrSidMetadataReader.ModelType aType)
		{
			ushort usData = 0;
			if (aReader.GetValue("GEOTIFF_NUM::1024::GTModelTypeGeoKey", ref usData))
			{
				aType = (MrSidMetadataReader.ModelType)usData;
				return true;
			}

			return false;
		}

		private static bool GetDatum(MrSidMetadataReader aReader, ref Datum aDatum, ref bool aIsDatumQuestionable)
		{
			// Both outputs are reset first, so stale values from the caller never leak through an
			// early return.
			aDatum = Datum.UNKNOWN;
			aIsDatumQuestionable = false;

			// first try the geographic type key that contains a reference
			// to well known datums.

			ushort usData = 0;
			// The geographic type key is tried before the geodetic datum key. When it is present
			// but unmapped, the result is false and the datum key is not consulted.
			if (aReader.GetValue("GEOTIFF_NUM::2048::GeographicTypeGeoKey", ref usData))
			{
				aDatum = EpsgCodeMapper.GetDatumFromGeographicCSTypeCode(usData);
				return (aDatum != Datum.UNKNOWN);
			}

			// if the datum is not contained in the geotiff can not recovery
			// assume that WGS84 is present and let MG_Project find it if
			// it can - the geodetic datum fields of geotiff files are
			// often incorrectly set to unknown/user-defined.
			usData = 0;
			if (aReader.GetValue("GEOTIFF_NUM::2050::GeogGeodeticDatumGeoKey", ref usData))
			{
				aDatum = EpsgCodeMapper.GetDatumFromEPSGCode(usData);
				return (aDatum != Datum.UNKNOWN);
			}

			// The fallback to WGS84 is flagged as questionable, so the caller can mark the
			// projection instead of trusting the guess.
			aIsDatumQuestionable = true;
			aDatum = Datum.WGS_84;
			return(true);
		}

		private static bool GetAngularUnits(MrSidMetadataReader aReader, ref Unit aUnit)
		{
			ushort usData = 0;
			if (aReader.GetValue("GEOTIFF_NUM::2054::GeogAngularUnitsGeoKey", ref usData))
			{
				aUnit = EpsgCodeMapper.GetAngularUnitFromEPSGCode(usData);
				return (aUnit != Unit.UNKNOWN);
			}

			return false;
		}

		/// <summary>
		/// Tries a direct projected code lookup first, then the non-standard datum path, and
		/// finally builds a projection from the individual parameter keys.
		/// </summary>
		private static Projection GetPCSProjection(MrSidMetadataReader aReader, ref bool aIsDatumQuestionable)
		{
			bool bUseSystemDefault = false;

			// 9001 is the starting value if the key is absent, but eUnit is converted only when
			// the key is read, so it stays UNKNOWN otherwise.
			ushort usData = 9001;
			Unit eUnit = Unit.UNKNOWN;
			if (aReader.GetValue("GEOTIFF_NUM::3076::ProjLinearUnitsGeoKey", ref usData))
			{
				eUnit = EpsgCodeMapper.GetLinearUnitFromEPSGCode(usData);
			}

			// try the easy method first, if the code is included we have the generate one
			// attempt to find it directly or using the projection end method for 
			// the projections.
			usData = 0;
			if (aReader.GetValue("GEOTIFF_NUM::3072::ProjectedCSTypeGeoKey", ref usData))
			{
				// 32767 means user-defined, so it is skipped and the projection is built from its
				// parameters instead.
				if (32767 != usData)
				{
					Projection pProj = EpsgCodeMapper.GetProjFromEpsgCode(usData);
					if (pProj != null)
					{
						// An explicit linear unit in the file overrides the unit the code-based
						// projection carries.
						if (Unit.UNKNOWN != eUnit && eUnit != pProj.GetUnit())
						{
							pProj.SetUnit(eUnit);
						}
						return pProj;
					}
				}
			}

			Datum eDatum = Datum.UNKNOWN;
			if (!GetDatum(aReader, ref eDatum, ref aIsDatumQuestionable))
			{
				// the datum can't be recovered so there is no chance we can do the
				// job properly - abort.
				return null;
			}

			// bUseSystemDefault is always false here, so only an UNKNOWN datum takes this path.
			if (Datum.UNKNOWN == eDatum || bUseSystemDefault)
			{
				// failed to recover the datum abort
				return null;
			}

			// Custom projections need a linear unit, so an absent or unmapped unit key is replaced
			// here; this currently always yields meters.
			if (Unit.UNKNOWN == eUnit)
			{								// no knowledge of coordinate system - get it from user
				eUnit = PromptForLinearUnits();
			}

			usData = 0;
			if (aReader.GetValue("GEOTIFF_NUM::2048::GeographicTypeGeoKey", ref usData))
			{
				// As above, 32767 means user-defined, so the geographic code cannot identify a
				// system and is skipped.
				if (32767 != usData)
				{
					// special case - certain geotiff types (Mac OS X exclusively it seems) have
					// a real world EPSG codes of the geographic coordinate system type (geotiff name
					// like GCSE_WGS84_NAD23). These codes won't be present in the leg_aux.dat table
					// that maps geogrpahic codes to MG_Projection Numbers so the GeoTiffProjectionMapper
					// can't handle these. Especially on Mac OS X some files were found that specify
					// and invliad 22613 for all data - this is remapped to GCSE_WGS84_UTM_ZONE_13S
					// by the Client/MacOSX-1.0/MacMetaDataProjectionConverter in the DecodeProj class.
					// however, other ranges may be required. Handle the range specific to the DecodeProj
					// first to avoid having to map the codes up each time. Then check the Epsg Codes
					// for all other cases.
					// Epsg is used so this one method can handle all file types (other vendors could
					// contain the Epsg codes and if so we want to support them).
					Projection pProj = GetNonStandardDatumProjection(usData, eDatum, eUnit);
					if (null != pProj)
					{
						return pProj;
					}

				}
			}

			ProjSysList pProjSysList = new ProjSysList();

			usData = 0;
			if (!aReader.GetValue("GEOTIFF_NUM::3075::ProjCoordTransGeoKey", ref usData))
			{
				return null;
			}

			// One transform code can map to several ProjSys values (3, 16 and 18 each have two),
			// and all of them are tried later.
			pProjSysList = GetProjectionSystemFromCoordTransCode(usData);
			if (pProjSysList.IsEmpty())
			{
				return null;
			}
			
		
			// these are the parameters to consider for any given projection
			// some of the parameter names are multiply defined because organizations
			// have differing names for same projection parameter - we try to find any of the 
			// names defined above and assume it matches to what we know about it
			
			double dProjStdParallel1 = 0.0;                   /** COORD_DEGREES 3078 Standard Parallel 1						**/
			double dProjStdParallel2 = 0.0;                   /** COORD_DEGREES 3079 Standard Parallel 2						**/
			double dProjNatOriginLong = 0.0;                  /** COORD_DEGREES 3080 Longitude of natural origin				**/
			double dProjNatOriginLat = 0.0;                   /** COORD_DEGREES 3081 Latitude of natural origin				**/
			double dProjFalseEasting = 0.0;                   /** COORD_DISTANCE 3082 False easting							**/
			double dProjFalseNorthing = 0.0;                  /** COORD_DISTANCE 3083 False Northing							**/
			double dProjFalseOriginLong = 0.0;                /** COORD_DEGREES 3084 Longitude of false origin				**/
			double dProjFalseOriginLat = 0.0;                 /** COORD_DEGREES 3085 Latitude of false origin					**/
			double dProjFalseOriginEasting = 0.0;             /** COORD_DISTANCE 3086 Easting at false origin					**/
			double dProjFalseOriginNorthing = 0.0;            /** COORD_DISTANCE 3087 Northing at false origin					**/
			double dProjCenterLong = 0.0;                     /** COORD_DEGREES 3088 Longitude of projection centre			**/
			double dProjCenterLat = 0.0;                      /** COORD_DEGREES 3089 Latitude of projection centre				**/
			double dProjCenterEasting = 0.0;                  /** COORD_DISTANCE 3090 Easting at projection centre				**/
			double dProjCenterNorthing = 0.0;                 /** COORD_DISTANCE 3091 Northing at projection centre			**/
			// Scales default to 1.0 and the grid angle to 90.0, so absent keys leave these
			// neutral; the grid angle is never read from the file.
			double dProjScaleAtNatOrigin = 1.0;               /** COORD_SCALE 3092 Scale at natural origin						**/
			double dProjScaleAtCenter = 1.0;                  /** COORD_SCALE 3093 Scale at projection centre					**/
			double dProjAzimuthAngle = 0.0;                   /** COORD_DEGREES 3094 Azimuth of initial line					**/
			double dProjRectifiedGridAngle = 90.0;            /** COORD_DEGREES Angle from rectified to skew grid			**/
			double dProjStraightVertPoleLong = 0.0;           /** COORD_DEGREES 3095 Longitude of straight vertical pole		**/

			// Single | forces every GetValue call to run, so all present parameters are read. The
			// method returns null only when none of them is present.
			if (!(
					bUseSystemDefault |
					aReader.GetValue("GEOTIFF_NUM::3078::ProjStdParallel1GeoKey", ref dProjStdParallel1) |
					aReader.GetValue("GEOTIFF_NUM::3079::ProjStdParallel2GeoKey", ref dProjStdParallel2) |
					aReader.GetValue("GEOTIFF_NUM::3080::ProjNatOriginLongGeoKey", ref dProjNatOriginLong) |
					aReader.GetValue("GEOTIFF_NUM::3081::ProjNatOriginLatGeoKey", ref dProjNatOriginLat) |
					aReader.GetValue("GEOTIFF_NUM::3082::ProjFalseEastingGeoKey", ref dProjFalseEasting) |
					aReader.GetValue("GEOTIFF_NUM::3083::ProjFalseNorthingGeoKey", ref dProjFalseNorthing) |
					aReader.GetValue("GEOTIFF_NUM::3084::ProjFalseOriginLongGeoKey", ref dProjFalseOriginLong) |
					aReader.GetValue("GEOTIFF_NUM::3085::ProjFalseOriginLatGeoKey", ref dProjFalseOriginLat) |
					aReader.GetValue("GEOTIFF_NUM::3086::ProjFalseOriginEastingGeoKey", ref dProjFalseOriginEasting) |
					aReader.GetValue("GEOTIFF_NUM::3087::ProjFalseOriginNorthingGeoKey", ref dProjFalseOriginNorthing) |
					aReader.GetValue("GEOTIFF_NUM::3088::ProjCenterLongGeoKey", ref dProjCenterLong) |
					aReader.GetValue("GEOTIFF_NUM::3089::ProjCenterLatGeoKey", ref dProjCenterLat) |
					aReader.GetValue("GEOTIFF_NUM::3090::ProjCenterEastingGeoKey", ref dProjCenterEasting) |
					aReader.GetValue("GEOTIFF_NUM::3091::ProjCenterNorthingGeoKey", ref dProjCenterNorthing) |
					aReader.GetValue("GEOTIFF_NUM::3092::ProjScaleAtNatOriginGeoKey", ref dProjScaleAtNatOrigin) |
					aReader.GetValue("GEOTIFF_NUM::3093::ProjScaleAtCenterGeoKey", ref dProjScaleAtCenter) |
					aReader.GetValue("GEOTIFF_NUM::3094::ProjAzimuthAngleGeoKey", ref dProjAzimuthAngle) |
					aReader.GetValue("GEOTIFF_NUM::3095::ProjStraightVertPoleLongGeoKey", ref dProjStraightVertPoleLong)
				))
			{
				return null;
			}

			// The final true makes the first attempt treat false eastings and northings as meters;
			// the loop then retries with the opposite setting.
			return CreateCustomProjection(pProjSysList, eDatum, eUnit,
								dProjStdParallel1,
								dProjStdParallel2,
								dProjNatOriginLong,
								dProjNatOriginLat, 
								dProjFalseEasting,							// false easting
								dProjFalseNorthing,							// false northing
								dProjFalseOriginLong,
								dProjFalseOriginLat ,
								dProjFalseOriginEasting,		// handled differently
								dProjFalseOriginNorthing,		// handled differently
								dProjCenterLong,
								dProjCenterLat,
								dProjCenterEasting,             // false easting
								dProjCenterNorthing,							// false northing
								dProjScaleAtNatOrigin,
								dProjScaleAtCenter,
								dProjAzimuthAngle ,
								dProjRectifiedGridAngle,
								dProjStraightVertPoleLong,
								true);
		}

		private static Projection GetGeographicProjection(MrSidMetadataReader aReader, ref bool aIsDatumQuestionable)
		{
			Datum eDatum = Datum.UNKNOWN;
			if (!GetDatum(aReader, ref eDatum, ref aIsDatumQuestionable))
			{
				// the datum can't be recovered so there is no chance we can do the
				// job properly - abort.
				return null;
			}

			if (Datum.UNKNOWN == eDatum)
			{
				return null;
			}

			Unit eUnit = Unit.UNKNOWN;
// An absent or unmapped angular unit key falls back to DMS seconds instead of failing.
if (!GetAngularUnits(aReader, ref eUnit))
			{
				// default to DMS
				return new GeographicProjection(eDatum, Unit.DMS_SECONDS);
			}

			return new GeographicProjection(eDatum, eUnit);
		}

		// This method can be extended to handle the non-standard cases that
		// some GeoTIFF makers decide to follow while attempting to meet
		// the geotiff requirements. Takes the value stored in GeogTypeGeoKey and
		// maps it to the real world EPS Code and does proper proj definition
		// creation (the EPS code will not match the ones we use but the correct
		// Datum, Unit and Real coordinate system will be indicated
		// Need to handle stupid cases like MAC OS X DecodeProj that defines
		// 22613 for all datum of geotiffs so there is some way to
		// read the geodetic transform.
		private static Projection GetNonStandardDatumProjection(ushort aProjection, Datum aDatum, Unit aUnits)
		{
			// Always returns null at present, so callers continue to the generic parameter-based
			// path.
			return null;
		}

		private static Unit PromptForLinearUnits()
		{
			return Unit.METERS;
		}

		/// <summary>
		/// Collects every ProjSys that shares the code, not only the first match, because the table
		/// holds duplicate codes.
		/// </summary>
		private static ProjSysList GetProjectionSystemFromCoordTransCode(ushort aCode)
		{
			// need to do a linear search - since many geotiff code values 
			// appear to be vendor defined (my guess is they might have meant
			// these to be used like "R123" classifications in the old drg standards
			// where users would look them up in the standard and code them directly).
			ProjSysList projSysList = new ProjSysList();

			for (int i = 0; i < mCoordTransProjSysMap.Length; i++)
			{
				if (aCode == mCoordTransProjSysMap[i].mCode)
				{
					projSysList.Add(mCoordTransProjSysMap[i].mProjSys);
				}
			}
			return projSysList;
		}

		/// <summary>
		/// Tries each candidate system in order. A candidate that matches a known alias wins and
		/// stops the loop; otherwise the first non-null candidate is kept.
		/// </summary>
		private static Projection CreateCustomProjection(ProjSysList aProjSysList, Datum aDatum, Unit aUnits,
		double aProjStdParallel1,                   /** COORD_DEGREES 3078 Standard Parallel 1						**/
		double aProjStdParallel2,                   /** COORD_DEGREES 3079 Standard Parallel 2						**/
		double aProjNatOriginLong,                  /** COORD_DEGREES 3080 Longitude of natural origin				**/
		double aProjNatOriginLat,                   /** COORD_DEGREES 3081 Latitude of natural origin				**/
		double aProjFalseEasting,                   /** COORD_DISTANCE 3082 False easting							**/
		double aProjFalseNorthing,                  /** COORD_DISTANCE 3083 False Northing							**/
		double aProjFalseOriginLong,                /** COORD_DEGREES 3084 Longitude of false origin				**/
		double aProjFalseOriginLat,                 /** COORD_DEGREES 3085 Latitude of false origin					**/
		double aProjFalseOriginEasting,             /** COORD_DISTANCE 3086 Easting at false origin					**/
		double aProjFalseOriginNorthing,            /** COORD_DISTANCE 3087 Northing at false origin					**/
		double aProjCenterLong,                     /** COORD_DEGREES 3088 Longitude of projection centre			**/
		double aProjCenterLat,                      /** COORD_DEGREES 3089 Latitude of projection centre				**/
		double aProjCenterEasting,                  /** COORD_DISTANCE 3090 Easting at projection centre				**/
		double aProjCenterNorthing,                 /** COORD_DISTANCE 3091 Northing at projection centre			**/
		double aProjScaleAtNatOrigin,               /** COORD_SCALE 3092 Scale at natural origin						**/
		double aProjScaleAtCenter,                  /** COORD_SCALE 3093 Scale at projection centre					**/
		double aProjAzimuthAngle,                   /** COORD_DEGREES 3094 Azimuth of initial line					**/
		double aProjRectifiedGridAngle,             /** COORD_DEGREES Angle from rectified to skew grid			**/
		double aProjStraightVertPoleLong,           /** COORD_DEGREES 3095 Longitude of straight vertical pole		**/
		bool aDefaultTreatEastingsNorthingsAsMeters)
		{

		Projection pFinalReturn = null;
		bool bAliasProjectionFound = false;
		// The loop stops as soon as an alias is found, so later candidates never replace it.
		for (int i = 0; i < aProjSysList.Count && !bAliasProjectionFound; ++i)
			{
				
				
				// for all these we are assuming the datum is STANDARD - in theory we could present the
				// terribly ugly possibility of creating a user-defined datum based on the GeotiffDatum
				// settings but it would be a lot more work - for now the creator should have set the 
				// datum appropriately.

				Projection pProj = CreateCustomProjection(aProjSysList[i],
				aDatum, aUnits,
				aProjStdParallel1,                   /** COORD_DEGREES 3078 Standard Parallel 1						**/
				aProjStdParallel2,                   /** COORD_DEGREES 3079 Standard Parallel 2						**/
				aProjNatOriginLong,                  /** COORD_DEGREES 3080 Longitude of natural origin				**/
				aProjNatOriginLat,                   /** COORD_DEGREES 3081 Latitude of natural origin				**/
				aProjFalseEasting,                   /** COORD_DISTANCE 3082 False easting							**/
				aProjFalseNorthing,                  /** COORD_DISTANCE 3083 False Northing							**/
				aProjFalseOriginLong,                /** COORD_DEGREES 3084 Longitude of false origin				**/
				aProjFalseOriginLat,                 /** COORD_DEGREES 3085 Latitude of false origin					**/
				aProjFalseOriginEasting,             /** COORD_DISTANCE 3086 Easting at false origin					**/
				aProjFalseOriginNorthing,            /** COORD_DISTANCE 3087 Northing at false origin					**/
				aProjCenterLong,                     /** COORD_DEGREES 3088 Longitude of projection centre			**/
				aProjCenterLat,                      /** COORD_DEGREES 3089 Latitude of projection centre				**/
				aProjCenterEasting,                  /** COORD_DISTANCE 3090 Easting at projection centre				**/
				aProjCenterNorthing,                 /** COORD_DISTANCE 3091 Northing at projection centre			**/
				aProjScaleAtNatOrigin,               /** COORD_SCALE 3092 Scale at natural origin						**/
				aProjScaleAtCenter,                  /** COORD_SCALE 3093 Scale at projection centre					**/
				aProjAzimuthAngle,                   /** COORD_DEGREES 3094 Azimuth of initial line					**/
				aProjRectifiedGridAngle,             /** COORD_DEGREES Angle from rectified to skew grid			**/
				aProjStraightVertPoleLong,           /** COORD_DEGREES 3095 Longitude of straight vertical pole		**/
				aDefaultTreatEastingsNorthingsAsMeters
				);

				// there are a bunch of Projections that look identical except for the units, so we'll attempt
				// to use the name to see if the unit defs make sense even if the numbers don't match and
				// utilize those if they exist. Some data types have units expressed in other units, but that
				// can be figured out during conversion, this only occurs when we guess the units wrongly 
				// since there is no other way to configure the metadata for those units when exporting to
				// that format (eg pseudo mercator has meters and feet that need to distinguished, but no
				// appropriate metadata to say which it is).
				if (pProj != null)
				{
					// An alias match also ends the loop, and the projection may be replaced by
					// reference with the matched known projection.
					bAliasProjectionFound = PRJFile.CheckForAliasProjection(ref pProj, "", "");	
				}

				// With units other than meters and a non-zero false offset, the opposite meters
				// interpretation is tried to see whether it matches a known alias.
				if ((pProj != null) && (!bAliasProjectionFound) && (Unit.METERS != aUnits))
				{
					if ((0.0 != aProjFalseEasting) || (0.0 != aProjFalseOriginEasting) || 
						(0.0 != aProjFalseNorthing) || (0.0 != aProjFalseOriginNorthing))
					{
						Projection pProj2 = CreateCustomProjection(aProjSysList[i],
							aDatum,
							aUnits,
							aProjStdParallel1,                   /** COORD_DEGREES 3078 Standard Parallel 1						**/
							aProjStdParallel2,                   /** COORD_DEGREES 3079 Standard Parallel 2						**/
							aProjNatOriginLong,                  /** COORD_DEGREES 3080 Longitude of natural origin				**/
							aProjNatOriginLat,                   /** COORD_DEGREES 3081 Latitude of natural origin				**/
							aProjFalseEasting,                   /** COORD_DISTANCE 3082 False easting							**/
							aProjFalseNorthing,                  /** COORD_DISTANCE 3083 False Northing							**/
							aProjFalseOriginLong,                /** COORD_DEGREES 3084 Longitude of false origin				**/
							aProjFalseOriginLat,                 /** COORD_DEGREES 3085 Latitude of false origin					**/
							aProjFalseOriginEasting,             /** COORD_DISTANCE 3086 Easting at false origin					**/
							aProjFalseOriginNorthing,            /** COORD_DISTANCE 3087 Northing at false origin					**/
							aProjCenterLong,                     /** COORD_DEGREES 3088 Longitude of projection centre			**/
							aProjCenterLat,                      /** COORD_DEGREES 3089 Latitude of projection centre				**/
							aProjCenterEasting,                  /** COORD_DISTANCE 3090 Easting at projection centre				**/
							aProjCenterNorthing,                 /** COORD_DISTANCE 3091 Northing at projection centre			**/
							aProjScaleAtNatOrigin,               /** COORD_SCALE 3092 Scale at natural origin						**/
							aProjScaleAtCenter,                  /** COORD_SCALE 3093 Scale at projection centre					**/
							aProjAzimuthAngle,                   /** COORD_DEGREES 3094 Azimuth of initial line					**/
							aProjRectifiedGridAngle,             /** COORD_DEGREES Angle from rectified to skew grid			**/
							aProjStraightVertPoleLong,           /** COORD_DEGREES 3095 Longitude of straight vertical pole		**/
							!aDefaultTreatEastingsNorthingsAsMeters);            // note flipped for testing alias

						// If only the flipped interpretation matches an alias, it swaps into pProj
						// and becomes the candidate kept below. The alias flag stays false, so the
						// loop carries on.
						if (pProj2 != null && PRJFile.CheckForAliasProjection(ref pProj2, "", ""))
						{
							// important switcheroo!! pProj is returned
							Projection pFlip = pProj2;
							pProj2 = pProj;
							pProj = pFlip;
						}

						pProj2 = null;

						
						}
				}

				// An alias always replaces the kept result. Otherwise the first non-null candidate
				// is kept; a null earlier result lets a later candidate fill in.
				if (bAliasProjectionFound || null == pFinalReturn)
				{
					pFinalReturn = pProj;
				}
				else
				{
					pProj = null;
				}

			}
			return pFinalReturn;
		}

		private static Projection CreateCustomProjection(ProjSys aProjSys, Datum aDatum, Unit aUnits,
		double aProjStdParallel1,                   /** COORD_DEGREES 3078 Standard Parallel 1						**/
		double aProjStdParallel2,                   /** COORD_DEGREES 3079 Standard Parallel 2						**/
		double aProjNatOriginLong,                  /** COORD_DEGREES 3080 Longitude of natural origin				**/
		double aProjNatOriginLat,                   /** COORD_DEGREES 3081 Latitude of natural origin				**/
		double aProjFalseEasting,                   /** COORD_DISTANCE 3082 False easting							**/
		double aProjFalseNorthing,                  /** COORD_DISTANCE 3083 False Northing							**/
		double aProjFalseOriginLong,                /** COORD_DEGREES 3084 Longitude of false origin				**/
		double aProjFalseOriginLat,                 /** COORD_DEGREES 3085 Latitude of false origin					**/
		double aProjFalseOriginEasting,             /** COORD_DISTANCE 3086 Easting at false origin					**/
		double aProjFalseOriginNorthing,            /** COORD_DISTANCE 3087 Northing at false origin					**/
		double aProjCenterLong,                     /** COORD_DEGREES 3088 Longitude of projection centre			**/
		double aProjCenterLat,                      /** COORD_DEGREES 3089 Latitude of projection centre				**/
		double aProjCenterEasting,                  /** COORD_DISTANCE 3090 Easting at projection centre				**/
		double aProjCenterNorthing,                 /** COORD_DISTANCE 3091 Northing at projection centre			**/
		double aProjScaleAtNatOrigin,               /** COORD_SCALE 3092 Scale at natural origin						**/
		double aProjScaleAtCenter,                  /** COORD_SCALE 3093 Scale at projection centre					**/
		double aProjAzimuthAngle,                   /** COORD_DEGREES 3094 Azimuth of initial line					**/
		double aProjRectifiedGridAngle,             /** COORD_DEGREES Angle from rectified to skew grid			**/
		double aProjStraightVertPoleLong,           /** COORD_DEGREES 3095 Longitude of straight vertical pole		**/
		bool aTreatEastingsNorthingsAsMeters)
		{

			// A Hotine oblique with a non-90 rectified grid angle needs the azimuth/natural-origin
			// variant.
			if ((90.0 != aProjRectifiedGridAngle) && (ProjSys.HOM_B == aProjSys))
			{
				// variant used for more complex skew orthomorphic projections
				aProjSys = ProjSys.HOM_AZI_NAT_ORIG;
			}

			// convert the DMS values to packed DMS
			ConvertDMSToPackedDMS(ref aProjStdParallel1);
			ConvertDMSToPackedDMS(ref aProjStdParallel2);
			ConvertDMSToPackedDMS(ref aProjNatOriginLong);
			ConvertDMSToPackedDMS(ref aProjNatOriginLat);
			ConvertDMSToPackedDMS(ref aProjFalseOriginLong);
			ConvertDMSToPackedDMS(ref aProjFalseOriginLat);
			ConvertDMSToPackedDMS(ref aProjCenterLong);
			ConvertDMSToPackedDMS(ref aProjCenterLat);
			ConvertDMSToPackedDMS(ref aProjStraightVertPoleLong);
			// The angles are packed before use, but false eastings and northings are distances and
			// stay unpacked.
			ConvertDMSToPackedDMS(ref aProjAzimuthAngle);

			// fill in missing supplemental values
			// attempt to use the correct information to determine the proper values.
			if (0.0 == aProjFalseEasting)
			{
				aProjFalseEasting = aProjFalseOriginEasting;
			}
			if (0.0 == aProjFalseNorthing)
			{
				aProjFalseNorthing = aProjFalseOriginNorthing;
			}
			// Hotine obliques store their offsets as projection-centre easting and northing, so
			// these are used last.
			if ((aProjSys == ProjSys.HOM_B) || (aProjSys == ProjSys.HOM_AZI_NAT_ORIG)) // for hotine obliques
			{
				if (0.0 == aProjFalseEasting)
				{
					aProjFalseEasting = aProjCenterEasting;
				}
				if (0.0 == aProjFalseNorthing)
				{
					aProjFalseNorthing = aProjCenterNorthing;
				}
			}

			// correct false easting and northing if required

			if (!aTreatEastingsNorthingsAsMeters)
			{
				ProjectionUtils.ConvertValue(ref aProjFalseEasting, aUnits, Unit.METERS);
				ProjectionUtils.ConvertValue(ref aProjFalseNorthing, aUnits, Unit.METERS);	
			}


			// The origin falls back from natural origin to centre to false origin, again treating
			// zero as absent.
			double dProjLongOrigin = aProjNatOriginLong;
			if(0.0 == dProjLongOrigin)
			{
				dProjLongOrigin = aProjCenterLong;
			}
			if(0.0 == dProjLongOrigin)
			{
				dProjLongOrigin = aProjFalseOriginLong;
			}
			double dProjLatOrigin = aProjNatOriginLat;
			if(0.0 == dProjLatOrigin)
			{
				dProjLatOrigin = aProjCenterLat;
			}
			if(0.0 == dProjLatOrigin)
			{
				dProjLatOrigin = aProjFalseOriginLat;
			}

			// A natural-origin scale of exactly 1.0 is assumed to be the default, so the centre
			// scale is used instead.
			if(1.0 == aProjScaleAtNatOrigin)
			{
				aProjScaleAtNatOrigin = aProjScaleAtCenter;
			}
			Projection pProj = null;

			// Only Mercator is built here. Every other system returns null, which the caller
			// treats as a failed candidate.
			if (aProjSys == ProjSys.MERCAT)
			{
				// The resolved false offsets above are passed.
				MercatorProjection pMerProj = new MercatorProjection(dProjLongOrigin, dProjLatOrigin, 
					aProjFalseEasting, aProjFalseNorthing, aDatum, aUnits);

				if((0.0 != aProjScaleAtNatOrigin) && (null != pMerProj))
				{
						pMerProj.SetCentralMeridianScaleFactor(aProjScaleAtNatOrigin);
				}
				pProj = pMerProj;
			}
			return pProj;
		}


		/// <summary>
		/// Packs decimal degrees as DDDMMMSSS.SS, degrees times 1e6 plus minutes times 1e3 plus
		/// seconds. For example, -12.5 becomes -12030000.0 (12 degrees, 30 minutes, 0 seconds, sign
		/// restored).
		/// </summary>
		private static void ConvertDMSToPackedDMS(ref double aDMS)
		{
			double dSign = 1.0;
			// The sign is removed before truncation, so degrees and minutes split the same way for
			// negative input.
			if (aDMS < 0.0)
			{
				aDMS = -aDMS;
				dSign = -1.0;
			}

			// extract degrees
			short sDec = (short)(aDMS);
			aDMS -= sDec;
			aDMS *= 60.0;
			
			// extract minutes
			short sMin = (short)(aDMS);
			aDMS -= sMin;
			aDMS *= 60.0;
			
			// remaining precision in seconds - convert to new scale
			aDMS = sDec * (double)1000000 + sMin * (double)1000 + aDMS;
			aDMS *= dSign;
		}

		#endregion //Protected Methods

		#region Inner Types
		private class ProjSysList : ListEx<ProjSys>
		{
			public ProjSysList() : base() { }
			public ProjSysList(int aCapacity) : base(aCapacity) { }
		}

		private struct CoordTransProjSysMapItem
		{
			public ushort mCode;
			public ProjSys mProjSys;

			public CoordTransProjSysMapItem(ushort aCode, ProjSys aProjSys)
			{
				mCode = aCode;
				mProjSys = aProjSys;
			}
		}
		#endregion //Inner Types

		/// <summary>
		/// The order matters: for duplicate codes the earlier entry is tried first, and it wins
		/// when no alias is found.
		/// </summary>
		private static CoordTransProjSysMapItem[] mCoordTransProjSysMap = new CoordTransProjSysMapItem[]
		{
			new CoordTransProjSysMapItem(1, ProjSys.TM),
			new CoordTransProjSysMapItem(2, ProjSys.ALASKA),
			new CoordTransProjSysMapItem(3, ProjSys.HOM_B),
			new CoordTransProjSysMapItem(3, ProjSys.HOM_AZI_NAT_ORIG),
			new CoordTransProjSysMapItem(7, ProjSys.MERCAT),
			new CoordTransProjSysMapItem(8, ProjSys.LAMCC),
			new CoordTransProjSysMapItem(9, ProjSys.LAMCC),
			new CoordTransProjSysMapItem(10, ProjSys.LAMAZ),
			new CoordTransProjSysMapItem(11, ProjSys.ALBERS),
			new CoordTransProjSysMapItem(12, ProjSys.AZMEQD),
			new CoordTransProjSysMapItem(13, ProjSys.EQUIDC_A),
			new CoordTransProjSysMapItem(14, ProjSys.STEREO),
			new CoordTransProjSysMapItem(15, ProjSys.PS),
			new CoordTransProjSysMapItem(17, ProjSys.EQRECT),
			new CoordTransProjSysMapItem(19, ProjSys.GNOMON),
			new CoordTransProjSysMapItem(20, ProjSys.MILLER),
			new CoordTransProjSysMapItem(21, ProjSys.ORTHO),
			new CoordTransProjSysMapItem(22, ProjSys.POLYC),
			new CoordTransProjSysMapItem(23, ProjSys.ROBIN),
			new CoordTransProjSysMapItem(24, ProjSys.SNSOID),
			new CoordTransProjSysMapItem(25, ProjSys.VGRINT),
			new CoordTransProjSysMapItem(26, ProjSys.NZMG),
			new CoordTransProjSysMapItem(18, ProjSys.CASSINI_SOLDNER),
			new CoordTransProjSysMapItem(18, ProjSys.CASSINI_SOLDNER_ITALIA),
			new CoordTransProjSysMapItem(16, ProjSys.DOUBLE_STEREOGRAPHIC),
			new CoordTransProjSysMapItem(16, ProjSys.OB_STEREO),
			new CoordTransProjSysMapItem(28, ProjSys.LAMBERT_CYL_EQ_AREA),
			new CoordTransProjSysMapItem(27, ProjSys.TM_SOUTH_ORIENTATED)
		};
	}
}
