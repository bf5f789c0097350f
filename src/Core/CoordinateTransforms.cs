using System;
using System.Linq;

#pragma warning disable 1591

namespace WelvaZo.Core {
	public static class CoordinateTransforms
	{
		public enum AngleType
		{
			Cartographic,
			Cartesian
		}

		public enum BearingSense
		{
			TrueNorth,
			MagNorth,
			GridNorth,
			Default
		}

		public const double DegreesToMeters = 111319.49079327358; // (6378137 * Math.PI) / 180.0;
		public const double DegreesToMetersAuthalic = 111195.05230826487;// (6371007.2 * Math.PI) / 180.0;
		public const double InvalidBearing = -9999.0;

		//Clip codes
		private const byte OutCodeTop = 8;
		private const byte OutCodeBottom = 4;
		private const byte OutCodeRight = 2;
		private const byte OutCodeLeft = 1;
		private const byte OutCodeInside = 0;

		private static Projection mGlobalProjection = null;
		private static bool mGlobalProjectionSetByOverlayLoad = false;

		public static Projection GlobalProjection
		{
			get
			{
				return mGlobalProjection;
			}
			set
			{
				if (value != null)
					mGlobalProjection = value.Clone();
			}
		}

		public static bool GlobalProjectionSetByOverlayLoad
		{
			get
			{
				return mGlobalProjectionSetByOverlayLoad;
			}
			set
			{
				mGlobalProjectionSetByOverlayLoad = value;
			}
		}

		public static void SetDefaultGlobalProjection()
		{
			mGlobalProjection = new GeographicProjection(Datum.WGS_84, Unit.ARC_DEGREES);
		}

		//aFromUnit and aToUnit should be assumed to be either DEGREES, METERS or FEET
		//if aIsXDimension is true then distance could be a difference in Longitude
		//in which case distance needs to be adjusted as a function of latitude to
		//get distance in same units as used for y
		//aIsXDimension has no effect if neither aFromUnit or aToUnit are a length unit
		public static double ConvertDistance(double aDist, Unit aFromUnit, Unit aToUnit, bool aIsXDimension = false, Rectangle2Dd aBoundsOverride = default(Rectangle2Dd), Projection aBoundsProjOverride = null)
		{
			// Returns early when both units are of the same kind; past here exactly one side is
			// angular and the other linear.
			if (ProjectionUtils.ConvertValue(ref aDist, aFromUnit, aToUnit))
				return aDist;

			//At this point we know we either have a length-to-angle conversion or
			//an angle-to-length conversion
			double lCosLat = 1.0;

			if (aIsXDimension)
			{
				//adjust by latitude for this location
				if (!aBoundsOverride.IsEmpty() || Map.CoordinateMapper != null)
				{
					Point2Dd lCenter = new Point2Dd();

					if (!aBoundsOverride.IsEmpty())
						lCenter = aBoundsOverride.Center();
					else
						lCenter = Map.CoordinateMapper.GetWorldBounds().Center();

					Projection lActiveBoundsProj = (aBoundsProjOverride != null) ? aBoundsProjOverride : GlobalProjection;

					if (lActiveBoundsProj != null)
					{
						double lLatDeg = lCenter.Y;
						double lLonDeg = lCenter.X;

						if (lActiveBoundsProj.ProjectPointToLatLon(ref lLonDeg, ref lLatDeg))
						{
							lCosLat = Math.Cos(MathUtils.DegToRad(lLatDeg));

							//Avoid possible divide by zero
							if (lCosLat < 0.0000001)
								lCosLat = 0.0000001;
						}
					}
				}
			}

			if (aFromUnit == Unit.RADIANS || aFromUnit == Unit.ARC_SECONDS || aFromUnit == Unit.ARC_DEGREES || aFromUnit == Unit.GRADES)
			{
				ProjectionUtils.ConvertValue(ref aDist, aFromUnit, Unit.ARC_DEGREES);
				// Angles are routed through degrees, then to meters using the equatorial length of
				// a degree, scaled by cosine latitude only for X.
				aDist *= DegreesToMeters * lCosLat;   //meters per degree
			}
			else
				ProjectionUtils.ConvertValue(ref aDist, aFromUnit, Unit.METERS);

			if (aToUnit == Unit.RADIANS || aToUnit == Unit.ARC_SECONDS || aToUnit == Unit.ARC_DEGREES || aToUnit == Unit.GRADES)
			{
				aDist /= DegreesToMeters * lCosLat;   //meters per degree
				ProjectionUtils.ConvertValue(ref aDist, Unit.ARC_DEGREES, aToUnit);
			}
			else
				ProjectionUtils.ConvertValue(ref aDist, Unit.METERS, aToUnit);

			return aDist;
		}

		public static Rectangle2Dd GetLatLonBoundsInDatum(Rectangle2Dd aInputBounds, Datum aDatum = Datum.DEFAULT, short aMeshWidth = 0, short aMeshHeight = 0, Projection aInputProj = null, bool aUseDenseIfInvalid = true)
		{
			Projection lInputProjection = ((aInputProj == null) ? mGlobalProjection : aInputProj);

			exc.Assert(lInputProjection != null);

			if (Datum.DEFAULT == aDatum)
				aDatum = lInputProjection.GetDatum();

			Projection lDatumProjection = new GeographicProjection(aDatum, Unit.ARC_DEGREES);

			return GetLatLonBounds(aInputBounds, lDatumProjection, aMeshWidth, aMeshHeight, aInputProj, aUseDenseIfInvalid);
		}

		public static Rectangle2Dd GetLatLonBounds(Rectangle2Dd aInputBounds, Projection aDatumProj = null, short aMeshWidth = 0, short aMeshHeight = 0, Projection aInputProj = null, bool aUseDenseIfInvalid = true)
		{
			Projection lInputProjection = ((aInputProj == null) ? mGlobalProjection : aInputProj);

			exc.Assert(lInputProjection != null);

			//If user passed in null for aDatumProj then assume geographic with same datum
			if (aDatumProj == null)
				aDatumProj = lInputProjection;

			GeographicProjection lLatLonProj = new GeographicProjection();

			// Constructor results are never null, so this return is not reached.
			if (lLatLonProj == null)
				return new Rectangle2Dd();

			//Figure out an appropriate mesh size
			if (aMeshWidth <= 0 || aMeshHeight <= 0)
			{
				//Default is 64x64
				aMeshHeight = aMeshWidth = 64;
			}

			//Finer mesh is important for some projections because
			//projecting bounds is just a nasty process that can't be
			//easily solved in a close form solution
			ProjSys[] lFineMeshProjSys = { ProjSys.GEO, ProjSys.UTM, ProjSys.MERCAT, ProjSys.TM };

			for (int i = 0; i < lFineMeshProjSys.Length; ++i)
			{
				if (lInputProjection.GetProjectionSystem() == lFineMeshProjSys[i])
				{
					short lMeshSize = 0;

					//If projecting between the same datums then a mesh of slightly higher
					//resolution than the other direction proves to be highly accurate
					if (lInputProjection.GetDatum() == lLatLonProj.GetDatum())
						lMeshSize = 3;
					else
						lMeshSize = 8;

					if (lMeshSize > 0)
					{
						aMeshWidth = Math.Min(lMeshSize, aMeshWidth);
						aMeshHeight = Math.Min(lMeshSize, aMeshHeight);
					}

					break;
				}
			}

			ProjectionMesh lProjMesh = new ProjectionMesh();

			lProjMesh.SetMeshSize(aMeshWidth, aMeshHeight);
			lProjMesh.SetSourceMeshBounds(aInputBounds);

			lProjMesh.CalculateMesh(lInputProjection, lLatLonProj, aUseDenseIfInvalid);

			double lX1 = 0.0, lY1 = 0.0, lX2 = 0.0, lY2 = 0.0;

			lProjMesh.GetProjectedBoundingRect(ref lX1, ref lY1, ref lX2, ref lY2);

			Rectangle2Dd lTargetBounds = new Rectangle2Dd(lX1, lY1, lX2, lY2);

			lTargetBounds.Normalize();

			return lTargetBounds;
		}

		//normalized points returned are in Datum units of projection specified
		//assumes X,Y are points in decimal degrees already
		public static bool ProjectPoint(ref double aX, ref double aY, Projection aFromProj, Projection aToProj)
		{
			//Delegate to Projection.ProjectPoint method
			return aFromProj.ProjectPoint(ref aX, ref aY, aToProj);
		}

		//normalized points returned are in Datum units of projection specified
		//assumes X,Y are points in decimal degrees already
		public static bool ProjectPoint(ref Point2Dd aPt, Projection aFromProj, Projection aToProj)
		{
			double lX = aPt.X;
			double lY = aPt.Y;

			if (aFromProj.ProjectPoint(ref lX, ref lY, aToProj))
			{
				aPt.SetXY(lX, lY);
				return true;
			}

			return false;
		}

		//Projects every point of the list in place, stops at the first point that fails
		public static bool ProjectPointList(PolyPoint aPoints, Projection aFromProj, Projection aToProj)
		{
			// Equal projections leave the list untouched and report success.
			if (aFromProj.Equals(aToProj))
				return true;   //nothing to do here

			for (int i = 0; i < aPoints.Count; ++i)
			{
				Point2Dd lPoint = aPoints[i];

				if (ProjectPoint(ref lPoint, aFromProj, aToProj))
					aPoints[i] = lPoint;
				else
					return false;
			}

			return true;
		}
		
		//determine outer bounds of the rectangle, aFromRect in the aToProj
		//coordinate system based on aFromProj
		public static Rectangle2Dd ProjectRectangle(Rectangle2Dd aFromRect, Projection aFromProj, Projection aToProj, short aMeshWidth = 0, short aMeshHeight = 0, bool aUseDenseIfInvalid = true)
		{
			// Equal projections return the input rectangle itself without normalizing.
			if (aFromProj.Equals(aToProj))
				return aFromRect;   //nothing to do here

			//Figure out an effective mesh size if caller didn't specify one
			if (aMeshWidth <= 0 || aMeshHeight <= 0)
			{
				ProjectionMesh.GetProjectionMeshSize(aFromProj, aFromRect, ref aMeshWidth, ref aMeshHeight, aToProj);

				exc.Assert(aMeshWidth > 0);
				exc.Assert(aMeshHeight > 0);
			}

			//normalize a copy of input rect
			Rectangle2Dd lFromRect = new Rectangle2Dd(aFromRect);

			if (Unit.ARC_DEGREES == aFromProj.GetUnit())
			{
				//Prevents issues crossing the Cutoff Meridian
				double lLeft = 0.0;
				double lTop = 0.0;
				double lRight = 0.0;
				double lBottom = 0.0;

				aFromRect.GetPoints(ref lLeft, ref lTop, ref lRight, ref lBottom);
				aToProj.ClampLatLonBox(ref lLeft, ref lTop, ref lRight, ref lBottom);
				lFromRect.SetPoints(lLeft, lTop, lRight, lBottom);
			}

			ProjectionMesh lProjMesh = new ProjectionMesh();

			lProjMesh.SetMeshSize(aMeshWidth, aMeshHeight);
			lProjMesh.SetSourceMeshBounds(lFromRect);

			lProjMesh.CalculateMesh(aFromProj, aToProj, aUseDenseIfInvalid);

			double lUpdLeft = 0.0, lUpdTop = 0.0, lUpdRight = 0.0, lUpdBottom = 0.0;

			lProjMesh.GetProjectedBoundingRect(ref lUpdLeft, ref lUpdTop, ref lUpdRight, ref lUpdBottom);

			Rectangle2Dd lProjRect = new Rectangle2Dd(lUpdLeft, lUpdTop, lUpdRight, lUpdBottom);

			lProjRect.Normalize();

			//Calculate what a distance of 0.1m, 0.1m translates to in projections units before projecting
			//the resulting points across to get back in aToProj units
			double lLonDist01Meters = ConvertDistance(0.1, Unit.METERS, aToProj.GetUnit(), true, lProjRect, aToProj);
			double lLatDist01Meters = ConvertDistance(0.1, Unit.METERS, aToProj.GetUnit(), false, lProjRect, aToProj);
			double lLonDistMax = lLonDist01Meters * 10000000.0;
			double lLatDistMax = lLatDist01Meters * 10000000.0;

			//For angular units we don't know exactly if this hemisphere or area has wrapping relative to the world
			double lPaddingRight = 0.0;
			double lPaddingLeft = 0.0;

			// A zero factor is how angular target units show up; only then is a longitude window
			// of ±180° about the central meridian used for wrapping and cropping.
			if (ProjectionUtils.GetUnitConversionFactor(Unit.METERS, aToProj.GetUnit()) == 0.0)
			{
				//Gets the central meridian
				double lCentralMeridian = 0.0;

				aToProj.GetAttributeValue(ProjAttr.CENTRAL_LONGITUDE, ref lCentralMeridian);

				//Get bounds accepted for input values
				lPaddingRight = 180.0 + lCentralMeridian;
				lPaddingLeft = -180.0 + lCentralMeridian;

				ProjectionUtils.ConvertValue(ref lPaddingRight, Unit.ARC_DEGREES, aToProj.GetUnit());
				ProjectionUtils.ConvertValue(ref lPaddingLeft, Unit.ARC_DEGREES, aToProj.GetUnit());
			}

			//Check if the padding is wide enough to inflate the bounds at east and west edges
			double lLimitedWidth = (lPaddingRight - lPaddingLeft) / 2.0;
			double lLimitedCenter = (lPaddingRight + lPaddingLeft) / 2.0;

			//Cornerpoints for the bounds
			Point2Dd[] lTestPoints =
			{
				new Point2Dd(lUpdLeft, lUpdBottom),
				new Point2Dd(lUpdLeft, lUpdTop),
				new Point2Dd(lUpdRight, lUpdBottom),
				new Point2Dd(lUpdRight, lUpdTop)
			};

			double lMaxLonError = 0.0;
			double lMaxLatError = 0.0;

			//Test projecting points back and forth, if results are tiny in projection units ignore them,
			//otherwise factor them in to a boundary inflation
			for (uint i = 0; i < lTestPoints.Length; ++i)
			{
				double lTestPointX = lTestPoints[i].X;
				double lTestPointY = lTestPoints[i].Y;

				//Projects back and forth to detect imprecision in the calculations
				if (ProjectPoint(ref lTestPointX, ref lTestPointY, aToProj, aFromProj) &&
					ProjectPoint(ref lTestPointX, ref lTestPointY, aFromProj, aToProj))
				{
					double lDeltaX = Math.Abs(lTestPointX - lTestPoints[i].X);
					double lDeltaY = Math.Abs(lTestPointY - lTestPoints[i].Y);

					//Prevents error values from giving a testpoint that have X values outside
					//the normal projected bounds
					if (lDeltaX > lLimitedWidth)
					{
						//Wraps the point if it has ended up in a wrong hemisphere for legal extremes
						lTestPointX += lTestPointX >= lLimitedCenter ? -2 * lLimitedWidth : 2 * lLimitedWidth;
						lDeltaX = Math.Abs(lTestPointX - lTestPoints[i].X);
					}

					//Only errors of at least 0.1 meters that are not unreasonably large are factored in
					if (MathUtils.IsValueInRange(lDeltaX, lLonDist01Meters, lLonDistMax) &&
						MathUtils.IsValueInRange(lDeltaY, lLatDist01Meters, lLatDistMax))
					{
						lMaxLonError = Math.Max(lDeltaX, lMaxLonError);
						lMaxLatError = Math.Max(lDeltaY, lMaxLatError);
					}
				}
			}

			// The rectangle grows by the worst accepted round-trip error on each axis, so points
			// that drift on reprojection still fall inside.
			lProjRect.InflateRect(lMaxLonError, lMaxLatError);

			//Crop off padding
			if (lLimitedWidth > 0.0)
			{
				lProjRect.Left = Math.Max(lProjRect.Left, lPaddingLeft);
				lProjRect.Right = Math.Min(lProjRect.Right, lPaddingRight);
			}

			return lProjRect;
		}

		//Calculates the bearing in radians from aFromPoint to aToPoint, both given in aProj
		//(or in the global projection if aProj is null)
		public static double CalculateBearing(Point2Dd aFromPoint, Point2Dd aToPoint, Projection aProj = null,
			BearingSense aBearingSense = BearingSense.Default)
		{
			// Default is treated as true north.
			if (aBearingSense == BearingSense.Default)
				aBearingSense = BearingSense.TrueNorth;

			Projection lProj = aProj;

			if (lProj == null)
			{
				lProj = GlobalProjection;

				if (lProj == null)
					return 0.0;
			}

			double lDeltaX = aToPoint.X - aFromPoint.X;
			double lDeltaY = aToPoint.Y - aFromPoint.Y;

			//Calculate angle in raw coordinate system - north is zero, angle increases with
			//CW rotation
			double lAngle = Math.Atan2(lDeltaX, lDeltaY) % MathUtils.kTwoPi;

			//Atan2 returns a result in -Pi,Pi
			if (lAngle < 0.0)
				lAngle += MathUtils.kTwoPi;

			// Grid north needs no geodesy, so the raw grid angle is returned.
			if (aBearingSense == BearingSense.GridNorth)
				return lAngle;

			// These locals get X into the "Lat" names and Y into the "Lon" names; after projection
			// to geographic they hold longitude and latitude in degrees respectively, and every
			// use below keeps that pairing.
			double lFromLatRad = aFromPoint.X;
			double lFromLonRad = aFromPoint.Y;
			double lToLatRad = aToPoint.X;
			double lToLonRad = aToPoint.Y;

			GeographicProjection lGeoProj = new GeographicProjection(lProj.GetDatum(), Unit.ARC_DEGREES);

			if (!ProjectPoint(ref lFromLatRad, ref lFromLonRad, lProj, lGeoProj) ||
				!ProjectPoint(ref lToLatRad, ref lToLonRad, lProj, lGeoProj))
			{
				// If either point cannot be projected to geographic, the grid angle is returned
				// instead.
				return lAngle;
			}

			// Stays InvalidBearing unless the great circle call writes a bearing back, which is
			// what selects the spherical fallback below.
			double lFromGreatCircleAngle = InvalidBearing;

			//The great circle calculation also provides the bearing between the points
			ProjectionUtils.CalculateGreatCircleDistance(lFromLonRad, lFromLatRad,
				lToLonRad, lToLatRad, lGeoProj.GetDatum(), false, ref lFromGreatCircleAngle);

			if (lFromGreatCircleAngle != InvalidBearing)
				lAngle = lFromGreatCircleAngle;
			else
			{
				//Fall back to the spherical course formula
				double lFromLonRadWRad = MathUtils.DegToRad(lFromLatRad);
				double lFromLatRadRad = MathUtils.DegToRad(lFromLonRad);
				double lToLonRadRad = MathUtils.DegToRad(lToLatRad);
				double lToLatRadRad = MathUtils.DegToRad(lToLonRad);

				double lAtan2Y = Math.Sin(lFromLonRadWRad - lToLonRadRad) * Math.Cos(lToLatRadRad);
				lDeltaY = Math.Cos(lFromLatRadRad) * Math.Sin(lToLatRadRad) -
				          Math.Sin(lFromLatRadRad) * Math.Cos(lToLatRadRad) * Math.Cos(lFromLonRadWRad - lToLonRadRad);
				lAngle = Math.Atan2(lAtan2Y, lDeltaY) % MathUtils.kTwoPi;
			}

			if (lAngle < 0.0)
				lAngle += MathUtils.kTwoPi;

			//must be measuring angles counterclockwise from north now
			lAngle = (MathUtils.kTwoPi - lAngle) % MathUtils.kTwoPi;

			//At this point the angle is correct for true north
			if (aBearingSense == BearingSense.MagNorth)
			{
				//Calculate magnetic variation based on location of the destination point
				Point2Dd lVarLatLon = new Point2Dd();
				lVarLatLon.Y = MathUtils.DegToRad(lToLonRad);
				lVarLatLon.X = MathUtils.DegToRad(lToLatRad);

				double lSignedVariation = MagneticVariation.GetMagneticVariation(lVarLatLon);

				lAngle -= lSignedVariation;

				if (lAngle < 0.0)
					lAngle += MathUtils.kTwoPi;
				else if (lAngle >= MathUtils.kTwoPi)
					lAngle -= MathUtils.kTwoPi;
			}

			return lAngle;
		}

		//Projects a lat/lon point (in degrees) along a bearing (in degrees) for a distance in meters
		//using Vincenty's direct formula on the ellipsoid of the global projection
		public static bool ProjectLatLonAlongBearingVincenty(ref Point2Dd aLatLon, double aBearingDegrees, double aDistMeters)
		{
			//Input must be a valid lat/lon
			if (!MathUtils.IsValueInRange(aLatLon.X, -180.0, 180.0) ||
				!MathUtils.IsValueInRange(aLatLon.Y, -90.0, 90.0))
			{
				return false;
			}

			//No change
			if (aDistMeters == 0.0)
				return true;

			//Normalize bearing
			aBearingDegrees = NormalizeAngle(aBearingDegrees, false, false);
			exc.Assert(aBearingDegrees >= 0.0);

			//Handle backwards distance
			if (aDistMeters < 0.0)
			{
				aDistMeters = -aDistMeters;
				aBearingDegrees = NormalizeAngle(aBearingDegrees + 180, false, false); //inverse of the bearing
				exc.Assert(aBearingDegrees >= 0.0);
			}

			double lAlpha1 = MathUtils.DegToRad(aBearingDegrees);

			// The ellipsoid follows the global projection's datum, or WGS 84 when there is none.
			DatumConvertor.EllipsoidParameters lEllipsoid = DatumConvertor.GetEllipsoidParameters(
				DatumConvertor.GetDatumEllipsoid((GlobalProjection == null) ? Datum.WGS_84 : GlobalProjection.GetDatum()));

			if (lEllipsoid == null)
				return false;

			double lA = lEllipsoid.mMajorAxis; // major axis in meters
			double lB = lEllipsoid.mMinorAxis; // minor axis in meters
			double lF = lEllipsoid.mFlattening; // flattening
			double lS = aDistMeters; // distance in meters

			double lCosAlpha1 = Math.Cos(lAlpha1);
			double lSinAlpha1 = Math.Sin(lAlpha1);

			//Keep away from the poles
			aLatLon.Y = MathUtils.ClampToRange(aLatLon.Y, -89.99999999, 89.99999999);

			double lTanU1 = (1.0 - lF) * Math.Tan(MathUtils.DegToRad(aLatLon.Y));
			double lCosU1 = 1.0 / Math.Sqrt((1.0 + lTanU1 * lTanU1));
			double lSinU1 = lTanU1 * lCosU1;
			double lSigma1 = Math.Atan2(lTanU1, lCosAlpha1); //ratio of initial distance from equator to axis of travel

			double lSinAlpha = lCosU1 * lSinAlpha1;
			double lCosSqAlpha = 1.0 - lSinAlpha * lSinAlpha;

			// This is the u² term of the direct formula, built from the major and minor axes, and
			// it feeds both series coefficients below.
			double larg = lCosSqAlpha * (lA * lA - lB * lB) / (lB * lB);

			//modifier of radius, used to calculate coordinate change
			double lMod = 1 + (larg / 16384.0) * (4096 + larg * (-768 + larg * (320 - 175 * larg)));

			double lExp = (larg / 1024.0) * (256 + larg * (-128 + larg * (74 - 47 * larg)));

			//initial sigma divided by modifier
			double lSigmaDivMod = lS / (lB * lMod);

			// Starting at 2π guarantees the first loop test sees a large difference so at least
			// one refinement pass runs.
			double lSigma = 2.0 * Math.PI;
			double lSinSigma = 0.0;
			double lCosSigma = 0.0;
			double lCos2SigmaM = 0.0;

			uint lCounter = 0;

			// Iterates until sigma changes by under 1e-12 or 100 passes are used; the counter
			// increments only when the first test passes.
			while ((Math.Abs(lSigmaDivMod - lSigma) > 0.000000000001) && lCounter++ < 100)
			{
				lCos2SigmaM = Math.Cos(2.0 * lSigma1 + lSigmaDivMod);
				lSinSigma = Math.Sin(lSigmaDivMod);
				lCosSigma = Math.Cos(lSigmaDivMod);
				//previous sigma takes last sigma value
				lSigma = lSigmaDivMod;
				lSigmaDivMod = lS / (lB * lMod) +
				               lExp * lSinSigma * (lCos2SigmaM + lExp / 4 *
				                                   (lCosSigma * (-1 + 2 * lCos2SigmaM * lCos2SigmaM) - lExp / 6 * lCos2SigmaM *
				                                   (-3 + 4 * lSinSigma * lSinSigma) *
				                                   (-3 + 4 * lCos2SigmaM * lCos2SigmaM)));
			}

			// After 100 passes a residual up to 1e-6 is still accepted; only a larger one is
			// reported as failure.
			if (lCounter >= 100 && Math.Abs(lSigmaDivMod - lSigma) > 0.000001)
				return false;

			double lNum = lSinU1 * lSinSigma - lCosU1 * lCosSigma * lCosAlpha1;

			double lH1 = Math.Atan2(lSinU1 * lCosSigma + lCosU1 * lSinSigma * lCosAlpha1,
				(1.0 - lF) * Math.Sqrt(lSinAlpha * lSinAlpha + lNum * lNum));

			double lLam = Math.Atan2(lSinSigma * lSinAlpha1, lCosU1 * lCosSigma - lSinU1 * lSinSigma * lCosAlpha1);

			double lC = lF / 16.0 * lCosSqAlpha * (4.0 + lF * (4.0 - 3.0 * lCosSqAlpha));

			double lLamDiff = lLam - (1.0 - lC) * lF * lSinAlpha *
				(lSigmaDivMod + lC * lSinSigma * (lCos2SigmaM + lC * lCosSigma * (-1.0 + 2.0 * lCos2SigmaM * lCos2SigmaM)));

			// IEEERemainder wraps the longitude into -π..π, e.g. a raw 190° comes back as -170°.
			double lH2 = Math.IEEERemainder(MathUtils.DegToRad(aLatLon.X) + lLamDiff,
				MathUtils.kTwoPi);

			// X receives the longitude and Y the latitude, matching the input convention checked
			// at the top.
			aLatLon.SetXY(MathUtils.RadToDeg(lH2), MathUtils.RadToDeg(lH1));
			return true;
		}

		//Calculates the great circle distance between two lat/lon points using the
		//datum of the global projection (WGS84 if there is none)
		public static double CalculateGreatCircleDistance(double aLat1, double aLon1, double aLat2, double aLon2,
			bool aReturnDistInRadians = false, bool aGreatCircleOnly = true)
		{
			// The datum of the global projection is used, falling back to WGS 84; aGreatCircleOnly
			// is accepted but not passed on.
			Projection lProj = GlobalProjection;
			Datum lDatum = Datum.WGS_84;

			if(lProj != null)
				lDatum = lProj.GetDatum();

			double lIgnoredResult = 0.0;

			return ProjectionUtils.CalculateGreatCircleDistance(aLat1, aLon1, aLat2, aLon2,
				lDatum, aReturnDistInRadians, ref lIgnoredResult);
		}

		//If aProj is null then mGlobalProjection is used
		//if datum is geographic result is returned in meters (usually!)
		//if aGreatCircleOnly is true then it is a great circle distance between the two points, if false
		//then the calculation can return an ellipsoidal distance (may result in non-straight lines between points
		//in some situations!).
		//aAllowATMCross if false then the distance between two points on opposite sides of the date line will ignore crossing the date line
		//and measure the distance between those two points normally
		//aGridDistOnly if true, then a simple rectangular calc is used to calculate distances.
		public static double CalculateGreatCircleDistance(Point2Dd aFromPoint, Point2Dd aToPoint, Projection aProj = null, bool aAllowATMCross = true, bool aGreatCircleOnly = false, bool aGridDistOnly = false)
		{
			if (aProj == null)
			{
				aProj = GlobalProjection;

				if (aProj == null)
					return 0.0;
			}

			Rectangle2Dd lConvertBounds = new Rectangle2Dd(aFromPoint, aToPoint);
			double lXMetersPerProjUnit = ConvertDistance(1.0, aProj.GetUnit(), Unit.METERS, true, lConvertBounds, aProj);
			double lYMetersPerProjUnit = ConvertDistance(1.0, aProj.GetUnit(), Unit.METERS, false, lConvertBounds, aProj);

			double lDeltaX = aToPoint.X - aFromPoint.X;
			double lDeltaY = aToPoint.Y - aFromPoint.Y;

			//Get points in degrees
			double lX1Rad = 0.0, lX2Rad = 0.0, lY1Rad = 0.0, lY2Rad = 0.0;
			aFromPoint.GetXY(ref lX1Rad, ref lY1Rad);
			aToPoint.GetXY(ref lX2Rad, ref lY2Rad);

			//If this is a grid distance we don't want to project the points
			if (!aGridDistOnly || lXMetersPerProjUnit == 0.0)
			{
				if (aProj.ProjectPointToLatLon(ref lX1Rad, ref lY1Rad) &&
					aProj.ProjectPointToLatLon(ref lX2Rad, ref lY2Rad))
				{
					//Points at the same longitude outside the valid range are moved to longitude 0
					if (lX1Rad == lX2Rad && !MathUtils.IsValueInRange(lX1Rad, -180.0, 180.0))
						lX1Rad = lX2Rad = 0.0;

					if (lY1Rad < -90.0 || lY1Rad > 90.0 || lY2Rad < -90.0 || lY2Rad > 90.0 ||
						lX1Rad < -180.0 || lX1Rad > 180.0 || lX2Rad < -180.0 || lX2Rad > 180.0)
					{
						Point2Dd lComputeSegmentFrom = new Point2Dd(lX1Rad, lY1Rad);
						Point2Dd lComputeSegmentTo = new Point2Dd(lX2Rad, lY2Rad);

						Rectangle2Dd lRect = new Rectangle2Dd(-180.0, -90.0, 180.0, 90.0);

						if (!ClipLine(ref lComputeSegmentFrom, ref lComputeSegmentTo, lRect))
							return 0.0;

						// Out-of-range endpoints are clipped to the world box; the distance of the
						// clipped part is scaled up by the ratio of full to clipped length, e.g. a
						// segment twice as long as its clipped piece gets twice the clipped
						// distance.
						double lSegmentDist = MathUtils.Hypot(lX2Rad - lX1Rad, lY2Rad - lY1Rad);
						double lComputedLen = MathUtils.Hypot(lComputeSegmentTo.X - lComputeSegmentFrom.X, lComputeSegmentTo.Y - lComputeSegmentFrom.Y);

						double lMachDist = 0.0;

						// Without meridian crossing allowed, a span over 180° is measured in two
						// legs through an intersection found by clipping to the western half of
						// the world.
						if (Math.Abs(lComputeSegmentTo.X - lComputeSegmentFrom.X) > 180.0 && !aAllowATMCross)
						{
							//Make sure the points are intersected correctly
							if (lComputeSegmentTo < lComputeSegmentFrom)
							{
								Point2Dd lTmpSegmentPoint = lComputeSegmentTo;
								lComputeSegmentTo = lComputeSegmentFrom;
								lComputeSegmentFrom = lTmpSegmentPoint;
							}

							Point2Dd lIntersectingCutoffSegmentTo = new Point2Dd(lX2Rad, lY2Rad);
							Rectangle2Dd lCutoffMiddleRect = new Rectangle2Dd(-180.0, -90.0, 0.0, 90.0);

							if (!ClipLine(ref lComputeSegmentFrom, ref lIntersectingCutoffSegmentTo, lCutoffMiddleRect))
								return 0.0;

							lMachDist =
								CalculateGreatCircleDistance(lComputeSegmentFrom.Y, lComputeSegmentFrom.X,
									lIntersectingCutoffSegmentTo.Y, lIntersectingCutoffSegmentTo.X, false, aGreatCircleOnly) +
								CalculateGreatCircleDistance(lIntersectingCutoffSegmentTo.Y, lIntersectingCutoffSegmentTo.X,
									lComputeSegmentTo.Y, lComputeSegmentTo.X, false, aGreatCircleOnly);
						}
						else
						{
							lMachDist = CalculateGreatCircleDistance(lComputeSegmentFrom.Y, lComputeSegmentFrom.X,
								lComputeSegmentTo.Y, lComputeSegmentTo.X, false, aGreatCircleOnly);
						}

						return (lMachDist * lSegmentDist) / lComputedLen;
					}
					//If the end of one point crosses the cutoff meridian a forward computation from the cutoff
					//may be needed
					else if (!aAllowATMCross && Math.Abs(lX2Rad - lX1Rad) > 180.0)
					{
						double lCutoffLat = lY1Rad + (lY2Rad - lY1Rad) * (0.0 - lX1Rad) / (lX2Rad - lX1Rad);
						return CalculateGreatCircleDistance(lY1Rad, lX1Rad, lCutoffLat, 0.0, false, aGreatCircleOnly) +
							CalculateGreatCircleDistance(lCutoffLat, 0.0, lY2Rad, lX2Rad, false, aGreatCircleOnly);
					}
					else //Return regular greatcircle distance
					{
						return CalculateGreatCircleDistance(lY1Rad, lX1Rad, lY2Rad, lX2Rad, false, aGreatCircleOnly);
					}
				}
			}

			//If we could not project the points assume they are already
			//in the correct type of coordinates and use A^2 + B^2 = C^2
			//to return approx distance (or exact if a cartesian projection)
			return MathUtils.Hypot(lDeltaX*lXMetersPerProjUnit, lDeltaY*lYMetersPerProjUnit);
		}

		//Returns the distance in meters between two points on the map in rectangular coordinates,
		//adjusting X distance to be comparable with Y distances wrt scaling lon into lat if required.
		//This is a lot faster than a geodetic distance calculation but less accurate
		public static double CalculateFlatEarthDistance(Point2Dd aFromPoint, Point2Dd aToPoint, Projection aProj = null)
		{
			return Math.Sqrt(CalculateFlatEarthDistanceSq(aFromPoint, aToPoint, aProj));
		}

		//As above but returns dist^2
		public static double CalculateFlatEarthDistanceSq(Point2Dd aFromPoint, Point2Dd aToPoint, Projection aProj = null)
		{
			double lRetVal = 0.0;

			Projection lProj = aProj;

			if (lProj == null)
				lProj = GlobalProjection;

			if (lProj == null)
				return lRetVal;

			double lDeltaX = aToPoint.X - aFromPoint.X;
			double lDeltaY = aToPoint.Y - aFromPoint.Y;

			double lUnitFactor = ProjectionUtils.GetUnitConversionFactor(lProj.GetUnit(), Unit.METERS);

			//Angular units need to be adjusted by latitude of points to get them in same units
			if (lUnitFactor == 0.0)
			{
				double lDegToProj = ProjectionUtils.GetUnitConversionFactor(lProj.GetUnit(), Unit.ARC_DEGREES);

				double lCenLat = Math.Cos(MathUtils.DegToRad((aFromPoint.Y + aToPoint.Y) / 2.0 * lDegToProj));
				lDeltaX *= lDegToProj * lCenLat;
				lDeltaY *= lDegToProj;

				lUnitFactor = CoordinateTransforms.DegreesToMeters;
			}

			lRetVal = lDeltaX * lDeltaX + lDeltaY * lDeltaY;
			lRetVal *= lUnitFactor * lUnitFactor; //dist in meters

			return lRetVal;
		}

		// Range: 0-359.999999
		// 0 - must be north (either grid or true)
		// angle increases with clockwise rotation
		// aGlobalPos - position in the global projection
		// aIsMagneticNorth - angle should be measured in terms of rotations away from magnetic north
		public static double GetNorthUpOrientationAtLocation(Point2Dd aGlobalPos, bool aIsMagneticNorth)
		{
			Projection lProj = GlobalProjection;

			if (lProj == null)
				return 0.0;

			//Angular units need to be converted to decimal degrees to use inverse projection
			double lGlobalPosX = aGlobalPos.X;
			double lGlobalPosY = aGlobalPos.Y;

			if (!lProj.ProjectPointToLatLon(ref lGlobalPosX, ref lGlobalPosY))
				return 0.0;

			//We cant go north where there is no north
			if (lGlobalPosY >= 90.0)
				return 0.0;

			//Step a little north without leaving the valid range
			double lCheckY = Math.Min(lGlobalPosY + 0.1, 90.0);

			double lCheckLonDeg = lGlobalPosX;
			double lCheckLatDeg = lCheckY;

			if (!lProj.ProjectPointFromLatLon(ref lCheckLonDeg, ref lCheckLatDeg))
				return 0.0;

			double lXDelta = lCheckLonDeg - aGlobalPos.X;
			// Atan2 here measures counterclockwise from the X axis, hence the cartesian to
			// cartographic conversion next.
			double lAngle = Math.Atan2(lCheckLatDeg - aGlobalPos.Y, lXDelta);

			//Angle returned from atan actually ranges -Pi-Pi, need to get it into 0 - 360 range
			lAngle = ConvertAngle(MathUtils.RadToDeg(lAngle), AngleType.Cartesian, AngleType.Cartographic);

			if (aIsMagneticNorth)
				lAngle += GetMagneticVariationAtLocation(new Point2Dd(lGlobalPosX, lGlobalPosY));

			return NormalizeAngle(lAngle, false, false);
		}

		/// <summary>
		/// Takes a point in degrees and returns variation in degrees; the struct parameter is
		/// converted in place on a local copy.
		/// </summary>
		public static double GetMagneticVariationAtLocation(Point2Dd aLatLonPos)
		{
			//Input is in decimal degrees, result is returned in degrees
			aLatLonPos.X = MathUtils.DegToRad(aLatLonPos.X);
			aLatLonPos.Y = MathUtils.DegToRad(aLatLonPos.Y);
			return MathUtils.RadToDeg(MagneticVariation.GetMagneticVariation(aLatLonPos));
		}

		//Implementation of the Cohen-Sutherland clip algorithm

		//return true if some portion of the line is visible, false otherwise. If true the value of
		//aPt1 and aPt2 will be updated with the clipped endpoints.  This version works in screen
		//coordinates where Y increases downwards (top < bottom)
		public static bool ClipLine(ref Point2Di aPt1, ref Point2Di aPt2, Rectangle2Di aRect)
		{
			//Optimization, ensure only one edge of clip function required with little extra calcuations
			bool lSwitchedPoints = false;
			// Ordering the points first means the caller's order can be restored on every
			// successful return path.
			if (aPt2 < aPt1)
			{
				Point2Di lPointTemp = aPt1;
				aPt1 = aPt2;
				aPt2 = lPointTemp;

				lSwitchedPoints = true;
			}

			byte lP1Outcode = ComputeOutcode(aPt1, aRect);
			byte lP2Outcode = ComputeOutcode(aPt2, aRect);

			//If both points are on an outer side of the same edge then the line
			//exists outside of the visible range
			int lInsideNoneZero = lP1Outcode & lP2Outcode;
			if (lInsideNoneZero != 0)
				return false;

			int lOrOutcodes = lP1Outcode | lP2Outcode;
			if (lOrOutcodes == 0)
			{
				//Switches points back if these points were swapped above
				if (lSwitchedPoints)
				{
					Point2Di lPointTemp = aPt1;
					aPt1 = aPt2;
					aPt2 = lPointTemp;
				}

				return true;
			}

			//Trying to cope with equal divide 0 as well as parallel issue
			int lUnacceptedCounter = 2;
			Point2Di lOutsidePoint = new Point2Di();

			if (lP1Outcode == 0)
			{
				lOutsidePoint = aPt1;
				--lUnacceptedCounter;
			}
			else if (lP2Outcode == 0)
			{
				lOutsidePoint = aPt2;
				--lUnacceptedCounter;
			}

			//Parallel horizontal clipping
			if (aPt1.Y == aPt2.Y)
			{
				//We already know the y-coordinates lies within the vertical range otherwise
				//we could not be performing this calculation, so only X needs limiting
				int limitedLeftX = Math.Max(aRect.Left, aPt1.X);
				int limitedRightX = Math.Min(aRect.Right, aPt2.X);

				aPt1.X = limitedLeftX;
				aPt2.X = limitedRightX;

				if (lSwitchedPoints)
				{
					Point2Di lPointTemp = aPt1;
					aPt1 = aPt2;
					aPt2 = lPointTemp;
				}

				return true;
			}
			//Parallel vertical clipping
			else if (aPt1.X == aPt2.X)
			{
				//We already know the x-coordinates lies within the horizontal range otherwise
				//we could not be performing this calculation, so only Y needs limiting
				int limitedTopY = Math.Max(aRect.Top, aPt1.Y);
				int limitedBottomY = Math.Min(aRect.Bottom, aPt2.Y);

				aPt1.Y = limitedTopY;
				aPt2.Y = limitedBottomY;

				if (lSwitchedPoints)
				{
					Point2Di lPointTemp = aPt1;
					aPt1 = aPt2;
					aPt2 = lPointTemp;
				}

				return true;
			}

			int lInitPointX = aPt1.X;
			int lEndPointX = aPt2.X;
			int lInitPointY = aPt1.Y;
			int lEndPointY = aPt2.Y;
			int lFoundX = 0;
			int lFoundY = 0;
			double lDiffX = lEndPointX - lInitPointX;
			double lDiffY = lEndPointY - lInitPointY;

			if ((lOrOutcodes & OutCodeTop) != 0)
			{
				lFoundY = aRect.Top; //This value is written into aPt2 if the clip procedes successfully
				// Intersection with an edge by linear interpolation, truncated to an integer.
				lFoundX = (int)(lInitPointX + (lFoundY - lInitPointY) * lDiffX / lDiffY);

				if (lFoundX >= aRect.Left && lFoundX <= aRect.Right)
				{
					//Defend against crossing point intersecting the line exactly
					//in aPt1 or aPt2
					if (lUnacceptedCounter == 1)
					{
						//If points are not at the same point clip can occur
						if (lFoundX != lOutsidePoint.X || lFoundY != lOutsidePoint.Y)
						{
							aPt1 = lOutsidePoint;
							aPt2.X = lFoundX;
							aPt2.Y = lFoundY;

							if (aPt1 < aPt2)
							{
								if (lSwitchedPoints)
								{
									Point2Di lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}
							else
							{
								if (!lSwitchedPoints)
								{
									Point2Di lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}

							return true;
						}
					}
					else
					{
						lOutsidePoint.X = lFoundX;
						lOutsidePoint.Y = lFoundY;
						lUnacceptedCounter--;
					}
				}
			}

			if ((lOrOutcodes & OutCodeBottom) != 0)
			{
				lFoundY = aRect.Bottom; //This value is written into aPt2 if the clip procedes successfully
				lFoundX = (int)(lInitPointX + (lFoundY - lInitPointY) * lDiffX / lDiffY);

				if (lFoundX >= aRect.Left && lFoundX <= aRect.Right)
				{
					//Defend against crossing point intersecting the line exactly
					//in aPt1 or aPt2
					if (lUnacceptedCounter == 1)
					{
						//If points are not at the same point clip can occur
						if (lFoundX != lOutsidePoint.X || lFoundY != lOutsidePoint.Y)
						{
							aPt1 = lOutsidePoint;
							aPt2.X = lFoundX;
							aPt2.Y = lFoundY;

							if (aPt1 < aPt2)
							{
								if (lSwitchedPoints)
								{
									Point2Di lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}
							else
							{
								if (!lSwitchedPoints)
								{
									Point2Di lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}

							return true;
						}
					}
					else
					{
						lOutsidePoint.X = lFoundX;
						lOutsidePoint.Y = lFoundY;
						lUnacceptedCounter--;
					}
				}
			}

			if ((lOrOutcodes & OutCodeLeft) != 0)
			{
				lFoundX = aRect.Left; //This value is written into aPt2 if the clip procedes successfully
				lFoundY = (int)(lInitPointY + (lFoundX - lInitPointX) * lDiffY / lDiffX);

				if (lFoundY <= aRect.Bottom && lFoundY >= aRect.Top)
				{
					//Defend against crossing point intersecting the line exactly
					//in aPt1 or aPt2
					if (lUnacceptedCounter == 1)
					{
						//If points are not at the same point clip can occur
						if (lFoundX != lOutsidePoint.X || lFoundY != lOutsidePoint.Y)
						{
							aPt1 = lOutsidePoint;
							aPt2.X = lFoundX;
							aPt2.Y = lFoundY;

							if (aPt1 < aPt2)
							{
								if (lSwitchedPoints)
								{
									Point2Di lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}
							else
							{
								if (!lSwitchedPoints)
								{
									Point2Di lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}

							return true;
						}
					}
					else
					{
						lOutsidePoint.X = lFoundX;
						lOutsidePoint.Y = lFoundY;
						lUnacceptedCounter--;
					}
				}
			}

			if ((lOrOutcodes & OutCodeRight) != 0)
			{
				lFoundX = aRect.Right; //This value is written into aPt2 if the clip procedes successfully
				lFoundY = (int)(lInitPointY + (lFoundX - lInitPointX) * lDiffY / lDiffX);

				if (lFoundY <= aRect.Bottom && lFoundY >= aRect.Top)
				{
					//Defend against crossing point intersecting the line exactly
					//in aPt1 or aPt2
					if (lUnacceptedCounter == 1)
					{
						//If points are not at the same point clip can occur
						if (lFoundX != lOutsidePoint.X || lFoundY != lOutsidePoint.Y)
						{
							aPt1 = lOutsidePoint;
							aPt2.X = lFoundX;
							aPt2.Y = lFoundY;

							if (aPt1 < aPt2)
							{
								if (lSwitchedPoints)
								{
									Point2Di lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}
							else
							{
								if (!lSwitchedPoints)
								{
									Point2Di lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}

							return true;
						}
					}
					else
					{
						lOutsidePoint.X = lFoundX;
						lOutsidePoint.Y = lFoundY;
						lUnacceptedCounter--;
					}
				}
			}

			//No part of the line is viewable
			return false;
		}

		//As above but using Point2Dd for doubles
		//Specify aRect with top > bottom in mathematical coordinates
		public static bool ClipLine(ref Point2Dd aPt1, ref Point2Dd aPt2, Rectangle2Dd aRect)
		{
			bool lSwitchedPoints = false;
			if (aPt2 < aPt1)
			{
				Point2Dd lPointTemp = aPt1;
				aPt1 = aPt2;
				aPt2 = lPointTemp;

				lSwitchedPoints = true;
			}

			byte lP1Outcode = ComputeOutcode(aPt1, aRect);
			byte lP2Outcode = ComputeOutcode(aPt2, aRect);

			//If both points are on an outer side of the same edge then the line
			//exists outside of the visible range
			int lInsideNoneZero = lP1Outcode & lP2Outcode;
			if (lInsideNoneZero != 0)
				return false;

			int lOrOutcodes = lP1Outcode | lP2Outcode;
			if (lOrOutcodes == 0)
			{
				//Switches points back if these points were swapped above
				if (lSwitchedPoints)
				{
					Point2Dd lPointTemp = aPt1;
					aPt1 = aPt2;
					aPt2 = lPointTemp;
				}

				return true;
			}

			//Trying to cope with equal divide 0 as well as parallel issue
			int lUnacceptedCounter = 2;
			Point2Dd lOutsidePoint = new Point2Dd();

			if (lP1Outcode == 0)
			{
				lOutsidePoint = aPt1;
				--lUnacceptedCounter;
			}
			else if (lP2Outcode == 0)
			{
				lOutsidePoint = aPt2;
				--lUnacceptedCounter;
			}

			//Parallel horizontal clipping
			if (aPt1.Y == aPt2.Y)
			{
				//We already know the y-coordinates lies within the vertical range otherwise
				//we could not be performing this calculation, so only X needs limiting
				double limitedLeftX = Math.Max(aRect.Left, aPt1.X);
				double limitedRightX = Math.Min(aRect.Right, aPt2.X);

				aPt1.X = limitedLeftX;
				aPt2.X = limitedRightX;

				if (lSwitchedPoints)
				{
					Point2Dd lPointTemp = aPt1;
					aPt1 = aPt2;
					aPt2 = lPointTemp;
				}

				return true;
			}
			//Parallel vertical clipping
			else if (aPt1.X == aPt2.X)
			{
				//We already know the x-coordinates lies within the horizontal range otherwise
				//we could not be performing this calculation, so only Y needs limiting
				double limitedTopY = Math.Max(aRect.Bottom, aPt1.Y);
				double limitedBottomY = Math.Min(aRect.Top, aPt2.Y);

				aPt1.Y = limitedTopY;
				aPt2.Y = limitedBottomY;

				if (lSwitchedPoints)
				{
					Point2Dd lPointTemp = aPt1;
					aPt1 = aPt2;
					aPt2 = lPointTemp;
				}

				return true;
			}

			//all cartographic
			double lInitPointX = aPt1.X;
			double lEndPointX = aPt2.X;
			double lInitPointY = aPt1.Y;
			double lEndPointY = aPt2.Y;
			double lFoundX = 0.0;
			double lFoundY = 0.0;
			double lDiffX = lEndPointX - lInitPointX;
			double lDiffY = lEndPointY - lInitPointY;

			if ((lOrOutcodes & OutCodeTop) != 0)
			{
				lFoundY = aRect.Top; //This value is written into aPt2 if the clip procedes successfully
				lFoundX = lInitPointX + (lFoundY - lInitPointY) * lDiffX / lDiffY;

				if (lFoundX >= aRect.Left && lFoundX <= aRect.Right)
				{
					//Defend against crossing point intersecting the line exactly
					//in aPt1 or aPt2
					if (lUnacceptedCounter == 1)
					{
						//If points are not at the same point clip can occur
						if (lFoundX != lOutsidePoint.X || lFoundY != lOutsidePoint.Y)
						{
							aPt1 = lOutsidePoint;
							aPt2.SetXY(lFoundX, lFoundY);

							if (aPt1 < aPt2)
							{
								if (lSwitchedPoints)
								{
									Point2Dd lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}
							else
							{
								if (!lSwitchedPoints)
								{
									Point2Dd lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}

							return true;
						}
					}
					else
					{
						lOutsidePoint.SetXY(lFoundX, lFoundY);
						lUnacceptedCounter--;
					}
				}
			}

			if ((lOrOutcodes & OutCodeBottom) != 0)
			{
				lFoundY = aRect.Bottom; //This value is written into aPt2 if the clip procedes successfully
				lFoundX = lInitPointX + (lFoundY - lInitPointY) * lDiffX / lDiffY;

				if (lFoundX >= aRect.Left && lFoundX <= aRect.Right)
				{
					//Defend against crossing point intersecting the line exactly
					//in aPt1 or aPt2
					if (lUnacceptedCounter == 1)
					{
						//If points are not at the same point clip can occur
						if (lFoundX != lOutsidePoint.X || lFoundY != lOutsidePoint.Y)
						{
							aPt1 = lOutsidePoint;
							aPt2.SetXY(lFoundX, lFoundY);

							if (aPt1 < aPt2)
							{
								if (lSwitchedPoints)
								{
									Point2Dd lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}
							else
							{
								if (!lSwitchedPoints)
								{
									Point2Dd lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}

							return true;
						}
					}
					else
					{
						lOutsidePoint.SetXY(lFoundX, lFoundY);
						lUnacceptedCounter--;
					}
				}
			}

			if ((lOrOutcodes & OutCodeLeft) != 0)
			{
				lFoundX = aRect.Left; //This value is written into aPt2 if the clip procedes successfully
				lFoundY = lInitPointY + (lFoundX - lInitPointX) * lDiffY / lDiffX;

				if (lFoundY >= aRect.Bottom && lFoundY <= aRect.Top)
				{
					//Defend against crossing point intersecting the line exactly
					//in aPt1 or aPt2
					if (lUnacceptedCounter == 1)
					{
						//If points are not at the same point clip can occur
						if (lFoundX != lOutsidePoint.X || lFoundY != lOutsidePoint.Y)
						{
							aPt1 = lOutsidePoint;
							aPt2.SetXY(lFoundX, lFoundY);

							if (aPt1 < aPt2)
							{
								if (lSwitchedPoints)
								{
									Point2Dd lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}
							else
							{
								if (!lSwitchedPoints)
								{
									Point2Dd lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}

							return true;
						}
					}
					else
					{
						lOutsidePoint.SetXY(lFoundX, lFoundY);
						lUnacceptedCounter--;
					}
				}
			}

			if ((lOrOutcodes & OutCodeRight) != 0)
			{
				lFoundX = aRect.Right; //This value is written into aPt2 if the clip procedes successfully
				lFoundY = lInitPointY + (lFoundX - lInitPointX) * lDiffY / lDiffX;

				if (lFoundY >= aRect.Bottom && lFoundY <= aRect.Top)
				{
					//Defend against crossing point intersecting the line exactly
					//in aPt1 or aPt2
					if (lUnacceptedCounter == 1)
					{
						//If points are not at the same point clip can occur
						if (lFoundX != lOutsidePoint.X || lFoundY != lOutsidePoint.Y)
						{
							aPt1 = lOutsidePoint;
							aPt2.SetXY(lFoundX, lFoundY);

							if (aPt1 < aPt2)
							{
								if (lSwitchedPoints)
								{
									Point2Dd lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}
							else
							{
								if (!lSwitchedPoints)
								{
									Point2Dd lPointTemp = aPt1;
									aPt1 = aPt2;
									aPt2 = lPointTemp;
								}
							}

							return true;
						}
					}
					else
					{
						lOutsidePoint.SetXY(lFoundX, lFoundY);
						lUnacceptedCounter--;
					}
				}
			}

			//No part of the line is viewable
			return false;
		}

		//Update aPt1 and aPt2 to values that are within the bounds of
		//the display, will return false if there is no valid way to do this
		public static bool ClipLineToScreen(ref Point2Di aPt1, ref Point2Di aPt2)
		{
			// Viewport bounds are widened to whole pixels, then right and bottom are pulled in by
			// one because those edges are exclusive.
			Rectangle2Dd lBounds = Map.CoordinateMapper.GetViewportBounds();

			//Integer copy of the viewport bounds
			Rectangle2Di lDownSampledbounds = new Rectangle2Di((int) Math.Floor(lBounds.Left),
				(int) Math.Ceiling(lBounds.Top), (int) Math.Ceiling(lBounds.Right), (int) Math.Floor(lBounds.Bottom));

			//Right and bottom edges are exclusive
			lDownSampledbounds.Right--;
			lDownSampledbounds.Bottom--;

			return ClipLine(ref aPt1, ref aPt2, lDownSampledbounds);
		}

		//Converts a rectangle in map coordinates to a rectangle in viewport coordinates
		public static Rectangle2Di GndRefSysToLP(Rectangle2Dd aRect)
		{
			double lLeftX = 0.0;
			double lLeftY = 0.0;
			double lRightX = 0.0;
			double lRightY = 0.0;

			aRect.GetPoints(ref lLeftX, ref lLeftY, ref lRightX, ref lRightY);

			// Corners are paired as left with bottom and right with top, so the Y values may come
			// out reversed and are swapped if needed.
			GndRefSysToLP(ref lLeftX, ref lRightY);
			GndRefSysToLP(ref lRightX, ref lLeftY);

			//normalize loosely
			if (lLeftY > lRightY)
			{
				double lTempY = lLeftY;
				lLeftY = lRightY;
				lRightY = lTempY;
			}

			Rectangle2Di lReturnRectangle = new Rectangle2Di((int) lLeftX, (int) lLeftY, (int) Math.Ceiling(lRightX),
				(int) Math.Ceiling(lRightY));
			lReturnRectangle.Normalize();

			return lReturnRectangle;
		}

		//In-place conversion of map coordinates to viewport coordinates
		//Out of range points are clamped to the valid range
		public static void GndRefSysToLP(ref double aX, ref double aY)
		{
			Map.CoordinateMapper.MapToViewport(ref aX, ref aY);
			// Clamping to about ±16384 keeps extreme coordinates within a fixed range; 16383.5
			// stops rounding from reaching 16384.
			aX = MathUtils.ClampToRange(aX, -16384.0, 16383.5); // -.5 to keep within firm borders (no aliasing)
			aY = MathUtils.ClampToRange(aY, -16384.0, 16383.5);
		}

		//Converts an angle in degrees between cartesian and cartographic conventions
		public static double ConvertAngle(double aAngle, AngleType aFromType, AngleType aToType)
		{
			if (aFromType == aToType)
				return aAngle;

			//Reverse or unreverse everything
			return NormalizeAngle(90.0 - aAngle);
		}

		//Ensures an angle lies either between 0 and 360 (or 2*Pi), or, if aIsCenterOnZero is set,
		//between -180 and 180 (or -Pi and Pi)
		public static double NormalizeAngle(double aAngle, bool aIsRadians = false, bool aIsCenterOnZero = false)
		{
			double lMaxAngle = aIsRadians ? (MathUtils.kTwoPi) : (double) (360);
			// One subtraction or addition covers the usual case of an angle just outside the
			// range; IEEERemainder handles larger ones.
			if (aAngle >= lMaxAngle)
			{
				aAngle -= lMaxAngle;

				//Almost always  this check fails
				if (aAngle >= lMaxAngle) 
				{
					//https://msdn.microsoft.com/en-us/library/93c0xd9z.aspx
					aAngle = Math.IEEERemainder(aAngle, lMaxAngle);
					if (aAngle < 0.0)
						aAngle += lMaxAngle;

					exc.Assert(aAngle >= 0.0 && aAngle < lMaxAngle);
				}
			}
			else if (aAngle < 0.0)
			{
				aAngle += lMaxAngle;

				//Almost always this check fails
				if (aAngle < 0.0)
				{
					//https://msdn.microsoft.com/en-us/library/93c0xd9z.aspx
					aAngle = Math.IEEERemainder(aAngle, lMaxAngle);
					if (aAngle < 0.0)
						aAngle += lMaxAngle;

					exc.Assert(aAngle >= 0.0 && aAngle < lMaxAngle);
				}
			}

			//Guard against anything still out of range
			if (aAngle < 0.0)
				aAngle = 0.0;
			else if (aAngle >= lMaxAngle)
				aAngle = 0.0;

			//If caller wants angle centered on 0 then perform the shift here
			if (aIsCenterOnZero && aAngle > lMaxAngle / 2.0)
				aAngle -= lMaxAngle;

			return aAngle;
		}

		#region Private Methods

		//Returns OutCode (see beginning of CoordinateTransforms for bit locations
		//of clipping codes) for a point in screen coordinates (Y increases downwards)
		private static byte ComputeOutcode(Point2Di aPt, Rectangle2Di aRect)
		{
			byte lOutCode = OutCodeInside;

			// Top and bottom are mutually exclusive, as are left and right, so each point has at
			// most two bits set.
			if (aPt.Y < aRect.Top)
				lOutCode |= OutCodeTop;
			else if (aPt.Y > aRect.Bottom)
				lOutCode |= OutCodeBottom;

			//pointless to set both bottom and top bit

			if (aPt.X > aRect.Right)
				lOutCode |= OutCodeRight;
			else if (aPt.X < aRect.Left)
				lOutCode |= OutCodeLeft;

			return lOutCode;
		}

		//Returns OutCode for a point in cartographic coordinates (Y increases upwards)
		private static byte ComputeOutcode(Point2Dd aPt, Rectangle2Dd aRect)
		{
			byte lOutCode = OutCodeInside;

			if (aPt.Y > aRect.Top)
				lOutCode |= OutCodeTop;
			else if (aPt.Y < aRect.Bottom)
				lOutCode |= OutCodeBottom;

			if (aPt.X > aRect.Right)
				lOutCode |= OutCodeRight;
			else if (aPt.X < aRect.Left)
				lOutCode |= OutCodeLeft;

			return lOutCode;
		}

		#endregion
	}
}
