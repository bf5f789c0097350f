// Stand-in for DotSpatial.Projections.ProjectionInfo (DotSpatial is served by no registry); the work is handed on to ProjNET.
// Holds a ProjNET coordinate system built from an ESRI WKT string or from the proj4 strings the app writes
// (longlat, utm, tmerc, merc, lcc); the DotSpatial parameter properties are read from that system.
using System;
using System.Collections.Generic;
using System.Globalization;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace DotSpatial.Projections
{
    public class ProjectionInfo
    {
        private readonly CoordinateSystem mCoordSys;
        private readonly MathTransform mForward;    // geographic -> projected, null for lat/lon systems
        private readonly MathTransform mInverse;

        private ProjectionInfo(CoordinateSystem aCoordSys)
        {
            mCoordSys = aCoordSys;
            ProjectedCoordinateSystem lProj = aCoordSys as ProjectedCoordinateSystem;
            if (lProj != null)
            {
                mForward = new CoordinateTransformationFactory().CreateFromCoordinateSystems(lProj.GeographicCoordinateSystem, lProj).MathTransform;
                mInverse = mForward.Inverse();
            }
        }

        /// <summary>When false, longitudes coming out of an inverse projection are wrapped into -180..180.</summary>
        public bool Over { get; set; }

        public bool IsLatLon { get { return mCoordSys is GeographicCoordinateSystem; } }

        /// <summary>The geographic system under this one (itself for lat/lon systems).</summary>
        public ProjectionInfo GeographicInfo
        {
            get { return IsLatLon ? this : new ProjectionInfo(((ProjectedCoordinateSystem)mCoordSys).GeographicCoordinateSystem); }
        }

        /// <summary>The angular unit of a lat/lon system, otherwise the linear unit.</summary>
        public Info Unit
        {
            get { return IsLatLon ? (Info)((GeographicCoordinateSystem)mCoordSys).AngularUnit : ((ProjectedCoordinateSystem)mCoordSys).LinearUnit; }
        }

        /// <summary>
        /// These values are read from the ProjNET parameters and are read-only here; in DotSpatial
        /// they are settable properties of the instance.
        /// </summary>
        public double? CentralMeridian { get { return GetParm("central_meridian"); } }
        public double? LongitudeOfCenter { get { return GetParm("longitude_of_center"); } }
        public double? LatitudeOfOrigin { get { return GetParm("latitude_of_origin") ?? GetParm("latitude_of_center"); } }
        public double? StandardParallel1 { get { return GetParm("standard_parallel_1"); } }
        public double? StandardParallel2 { get { return GetParm("standard_parallel_2"); } }
        public double? FalseEasting { get { return GetParm("false_easting"); } }
        public double? FalseNorthing { get { return GetParm("false_northing"); } }
        public double? ScaleFactor { get { return GetParm("scale_factor"); } }

        internal MathTransform Forward { get { return mForward; } }
        internal MathTransform Inverse { get { return mInverse; } }

        private double? GetParm(string aName)
        {
            ProjectedCoordinateSystem lProj = mCoordSys as ProjectedCoordinateSystem;
            ProjectionParameter lParm = lProj == null ? null : lProj.Projection.GetParameter(aName);
            return lParm == null ? (double?)null : lParm.Value;
        }

        public string GetUnitText(double aQuantity)
        {
            return Math.Abs(aQuantity) == 1.0 ? Unit.Name : Unit.Name + "s";
        }

        public static ProjectionInfo FromEsriString(string aEsriString)
        {
            return new ProjectionInfo(new CoordinateSystemFactory().CreateFromWkt(aEsriString));
        }

        public string ToEsriString()
        {
            return mCoordSys.WKT;
        }

        public static ProjectionInfo FromProj4String(string aProj4String)
        {
            Dictionary<string, string> lParms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string lToken in aProj4String.Split(new[] { ' ', '+', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int lIdx = lToken.IndexOf('=');
                lParms[lIdx < 0 ? lToken : lToken.Substring(0, lIdx)] = lIdx < 0 ? "" : lToken.Substring(lIdx + 1);
            }
            Func<string, double, double> lNum = (aKey, aDefault) => lParms.ContainsKey(aKey) ? double.Parse(lParms[aKey], CultureInfo.InvariantCulture) : aDefault;
            string lEllps = lParms.ContainsKey("ellps") ? lParms["ellps"] : lParms.ContainsKey("datum") ? lParms["datum"] : "WGS84";
            string lProjName = lParms.ContainsKey("proj") ? lParms["proj"] : "longlat";
            CoordinateSystemFactory lFactory = new CoordinateSystemFactory();

            // Ellipsoid and datum: +a/+b (or +rf) win over a named ellipsoid; no datum shift is attached.
            Ellipsoid lEllipsoid;
            // Only GRS80/NAD83, clrk66/NAD27 and WGS84 are known by name here, and any other name
            // throws ArgumentException; DotSpatial knows many more named ellipsoids.
            if (lParms.ContainsKey("a"))
            {
                double lA = lNum("a", 0.0);
                lEllipsoid = lParms.ContainsKey("rf") ? lFactory.CreateFlattenedSphere("Custom", lA, lNum("rf", 0.0), LinearUnit.Metre)
                                                      : lFactory.CreateEllipsoid("Custom", lA, lNum("b", lA), LinearUnit.Metre);
            }
            else if (lEllps == "GRS80" || lEllps == "NAD83") lEllipsoid = Ellipsoid.GRS80;
            else if (lEllps == "clrk66" || lEllps == "NAD27") lEllipsoid = Ellipsoid.Clarke1866;
            else if (lEllps == "WGS84") lEllipsoid = Ellipsoid.WGS84;
            else throw new ArgumentException("Unsupported proj4 ellipsoid: " + lEllps);

            GeographicCoordinateSystem lGeo = GeographicCoordinateSystem.WGS84;
            if (lParms.ContainsKey("a") || lEllps != "WGS84")
            {
                HorizontalDatum lDatum = lFactory.CreateHorizontalDatum(lEllps, ProjNet.CoordinateSystems.DatumType.HD_Geocentric, lEllipsoid, null);
                lGeo = lFactory.CreateGeographicCoordinateSystem("GCS_" + lEllps, AngularUnit.Degrees, lDatum, PrimeMeridian.Greenwich,
                    new AxisInfo("Lon", AxisOrientationEnum.East), new AxisInfo("Lat", AxisOrientationEnum.North));
            }
            if (lProjName == "longlat" || lProjName == "latlong")
            {
                return new ProjectionInfo(lGeo);
            }

            // Projection class and parameters in the OGC names ProjNET knows.
            List<ProjectionParameter> lList = new List<ProjectionParameter>();
            string lClass;
            if (lProjName == "utm")
            {
                lClass = "Transverse_Mercator";
                lList.Add(new ProjectionParameter("latitude_of_origin", 0.0));
                lList.Add(new ProjectionParameter("central_meridian", lNum("zone", 0.0) * 6.0 - 183.0));
                lList.Add(new ProjectionParameter("scale_factor", 0.9996));
                lList.Add(new ProjectionParameter("false_easting", 500000.0));
                lList.Add(new ProjectionParameter("false_northing", lParms.ContainsKey("south") ? 10000000.0 : 0.0));
            }
            else
            {
                // Only these three names, utm and longlat/latlong are read, and any other
                // projection throws; DotSpatial's proj4 parser covers many more projections.
                if (lProjName == "tmerc") lClass = "Transverse_Mercator";
                else if (lProjName == "merc") lClass = "Mercator_1SP";
                else if (lProjName == "lcc") lClass = "Lambert_Conformal_Conic_2SP";
                else throw new ArgumentException("Unsupported proj4 projection: " + lProjName);

                if (lProjName == "lcc")
                {
                    lList.Add(new ProjectionParameter("standard_parallel_1", lNum("lat_1", 0.0)));
                    lList.Add(new ProjectionParameter("standard_parallel_2", lNum("lat_2", lNum("lat_1", 0.0))));
                }
                // ProjNET's Mercator takes the latitude of true scale as latitude_of_origin when no scale factor is given.
                bool lTrueScaleLat = lProjName == "merc" && !lParms.ContainsKey("k") && !lParms.ContainsKey("k_0");
                lList.Add(new ProjectionParameter("latitude_of_origin", lTrueScaleLat ? lNum("lat_ts", 0.0) : lNum("lat_0", 0.0)));
                lList.Add(new ProjectionParameter("central_meridian", lNum("lon_0", 0.0)));
                if (!lTrueScaleLat && lProjName != "lcc")
                {
                    lList.Add(new ProjectionParameter("scale_factor", lNum("k", lNum("k_0", 1.0))));
                }
                lList.Add(new ProjectionParameter("false_easting", lNum("x_0", 0.0)));
                lList.Add(new ProjectionParameter("false_northing", lNum("y_0", 0.0)));
            }

            double lToMeter = lNum("to_meter", lParms.ContainsKey("units") && lParms["units"] == "us-ft" ? 1200.0 / 3937.0 :
                                               lParms.ContainsKey("units") && lParms["units"] == "ft" ? 0.3048 : 1.0);
            LinearUnit lUnit = lToMeter == 1.0 ? new LinearUnit(1.0, "Meter", "EPSG", 9001, "m", "", "") : new LinearUnit(lToMeter, "Custom", "", -1, "", "", "");
            IProjection lProjection = lFactory.CreateProjection(lClass, lClass, lList);
            return new ProjectionInfo(lFactory.CreateProjectedCoordinateSystem(lProjName, lGeo, lProjection, lUnit,
                new AxisInfo("East", AxisOrientationEnum.East), new AxisInfo("North", AxisOrientationEnum.North)));
        }

        public string ToProj4String()
        {
            string lStr;
            HorizontalDatum lDatum;
            if (IsLatLon)
            {
                lStr = "+proj=longlat";
                lDatum = ((GeographicCoordinateSystem)mCoordSys).HorizontalDatum;
            }
            else
            {
                ProjectedCoordinateSystem lProj = (ProjectedCoordinateSystem)mCoordSys;
                string lClass = lProj.Projection.ClassName.ToLowerInvariant();
                lStr = "+proj=" + (lClass.Contains("transverse") ? "tmerc" : lClass.Contains("mercator") ? "merc" :
                                   lClass.Contains("lambert_conformal") ? "lcc" : lClass.Replace(' ', '_'));
                lStr += ToProj4Parm(" +lat_0=", LatitudeOfOrigin) + ToProj4Parm(" +lon_0=", CentralMeridian ?? LongitudeOfCenter) +
                        ToProj4Parm(" +lat_1=", StandardParallel1) + ToProj4Parm(" +lat_2=", StandardParallel2) +
                        ToProj4Parm(" +k=", ScaleFactor) + ToProj4Parm(" +x_0=", FalseEasting) + ToProj4Parm(" +y_0=", FalseNorthing);
                lDatum = lProj.GeographicCoordinateSystem.HorizontalDatum;
            }

            // The ellipsoid is written by its axes; only WGS84 is also named, other ones by their own name.
            Ellipsoid lEll = lDatum.Ellipsoid;
            lStr += ToProj4Parm(" +a=", lEll.SemiMajorAxis * lEll.AxisUnit.MetersPerUnit) + ToProj4Parm(" +b=", lEll.SemiMinorAxis * lEll.AxisUnit.MetersPerUnit);
            if (lEll.SemiMajorAxis != lEll.SemiMinorAxis)
            {
                bool lIsWgs84 = lEll.SemiMajorAxis == 6378137.0 && Math.Abs(lEll.InverseFlattening - 298.257223563) < 1e-6;
                lStr += lIsWgs84 ? " +ellps=WGS84 +datum=WGS84" : " +ellps=" + lEll.Name.Replace(' ', '_');
            }
            if (!IsLatLon)
            {
                lStr += ToProj4Parm(" +to_meter=", ((ProjectedCoordinateSystem)mCoordSys).LinearUnit.MetersPerUnit);
            }
            return lStr + " +no_defs";
        }

        private static string ToProj4Parm(string aKey, double? aValue)
        {
            return aValue == null ? "" : aKey + ((double)aValue).ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
