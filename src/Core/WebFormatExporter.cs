/*
 * Computes tile sizes and resolutions for web tile export in either the Web Mercator or a
 * latitude/longitude layout. Each level halves the level-0 full bounds along each axis, and
 * GetGoogleMapsTileSizeNative gives a tile's edge in native units. The meters variant converts
 * degrees to meters for the lat/lon layout, and the resolution divides that edge by the tile size
 * in pixels. GetAvailableZoomLevels builds labelled entries for levels 3 to 23 from these and
 * picks a default level.
 */
using System;
using System.Linq;
using System.Text;

namespace WelvaZo.Core
{
    public static class WebFormatExporter
    {
        public enum WebTileProj
        {
            WebMercator,
            LatLonWGS84,
            Default = WebMercator
        }

        public struct ZoomLevelInfo
        {
            public ZoomLevelInfo(int aLevel, double aResMeters, string aName)
            {
                this.mLevel = aLevel;
                this.mResMeters = aResMeters;
                this.mName = aName;
            }

            public int mLevel;
            public double mResMeters;
            public string mName;
        }

        public class ZoomLevelInfoList : ListEx<ZoomLevelInfo>
        {
            public ZoomLevelInfoList()
            {
            }
            public ZoomLevelInfoList(int aCapacity) : base(aCapacity)
            {
            }
        }

        private static Rectangle2Dd mLatLonLevel0Bounds = new Rectangle2Dd(-180.0, -270.0, 180.0, 90.0);

        private static Rectangle2Dd mGoogleMapsLevel0Bounds = new Rectangle2Dd(-GoogleMapsX, -GoogleMapsY, GoogleMapsX, GoogleMapsY);

        /// <summary>
        /// Being const, these are substituted at compile time, so the static field above can use
        /// them even though they are declared after it.
        /// </summary>
        private const double GoogleMapsX = 20037508.342789;
        private const double GoogleMapsY = 20037508.342789;

        /// <summary>
        /// The loop starts at 3 and stops before maxLevel, giving 21 entries for levels 3 to 23,
        /// and it uses tile heights since aIsXDir is false. Resolution halves at each level, so the
        /// first level whose meters per pixel is at or below aLoadedDataResMeters is the coarsest
        /// one at least as fine as the data. If none qualifies, the default becomes level 23.
        /// </summary>
        public static ZoomLevelInfoList GetAvailableZoomLevels(int aTileSize, double aLoadedDataResMeters, ref UInt32 aDefaultLevel, WebTileProj aWebTileProj)

        {
            ZoomLevelInfoList levelNamesAndValues = new ZoomLevelInfoList();
            UInt32 maxLevel = 24;

            // Configured the initial level to be zero. If none of the levels appear to be
            // applicable, we'll set this parameter to the largest level number.

            aDefaultLevel = 0;

            for (int level = 3; level < maxLevel; level++)
            {
                double metersPerPixel = GetGoogleMapsTileResMeters(level, false, false, aTileSize, aWebTileProj);

                String levelLabel = "";

                // Label precision grows as resolution shrinks: whole meters from 15 up, then one
                // decimal (2.39 shows as 2.4), two (0.6 shows as 0.60), and three at 0.1 or below
                // (0.05 shows as 0.050).
                if (metersPerPixel >= 15)
                {
                    levelLabel = String.Format("{0:0.}", metersPerPixel);
                }
                else if (metersPerPixel >= 1.5)
                {
                    levelLabel = String.Format("{0:0.0}", metersPerPixel);
                }
                else if (metersPerPixel > 0.1)
                {
                    levelLabel = String.Format("{0:0.00}", metersPerPixel);
                }
                else
                {
                    levelLabel = String.Format("{0:0.000}", metersPerPixel);
                }
                String levelText = String.Format(Localization.GetString("core_fmt_level_resolution"), level, levelLabel);

                // Find the lowest zoom level that still has the highest resolution.

                if (aDefaultLevel == 0 && metersPerPixel <= aLoadedDataResMeters)
                {
                    aDefaultLevel = (uint)level;
                }

                levelNamesAndValues.Add(new ZoomLevelInfo(level, metersPerPixel, levelText));
            }

            if (aDefaultLevel == 0)
            {
                // Didn't find a level that gave us at least as high a resolution
                // as the loaded data, so just use the max level.

                aDefaultLevel = (uint)levelNamesAndValues.Last().mLevel;
            }

            return levelNamesAndValues;
        }

        // Get the resolution for a Google Maps web format tile (tiles are always square)

        public static double GetGoogleMapsTileResMeters(int aLevel, bool aIsXDir, bool aIsVirtualEarth, int aTileSize, WebTileProj aProj = WebTileProj.WebMercator)
        {
            // Tiles are square, so dividing one edge length by the pixel count gives meters per
            // pixel.
            return GetGoogleMapsTileSizeMeters(aLevel, aIsXDir, aProj) / aTileSize;
        }

        public static double GetGoogleMapsTileSizeMeters(int aLevel, bool aIsXDir, WebTileProj aProj = WebTileProj.WebMercator)
        {
            double meters = GetGoogleMapsTileSizeNative(aLevel, aIsXDir, aProj);

            if (WebTileProj.LatLonWGS84 == aProj)
            {
                // The lat/lon layout measures tiles in degrees, so its size is converted to meters
                // here; the Web Mercator size is used as it stands.
                meters = CoordinateTransforms.ConvertDistance(meters, Unit.DEGREES, Unit.METERS, aIsXDir, new Rectangle2Dd(), null);
            }

            return meters;
        }

        public static double GetGoogleMapsTileSizeNative(int aLevel, bool aIsXDir, WebTileProj aProj = WebTileProj.WebMercator)
        {
            Rectangle2Dd fullBounds = GetGoogleMapsFullBounds(aProj);

            // Shifting a UInt64 1 left by the level gives the tile count per axis; for example,
            // level 3 splits the full width or height into 8 tiles.
            return ((aIsXDir ? fullBounds.Width() : fullBounds.Height()) / ((UInt64)1 << aLevel));
        }

        public static Rectangle2Dd GetGoogleMapsFullBounds(WebTileProj aProj)
        {
            if (aProj == WebTileProj.LatLonWGS84)
            {
                return mLatLonLevel0Bounds;
            }
            else
            {
                return mGoogleMapsLevel0Bounds;
            }
        }
    }
}
