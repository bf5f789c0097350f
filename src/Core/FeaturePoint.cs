/*
 * Represents a single map point feature in a vector overlay. It stores a position in the parent
 * overlay's native projection, a classification, an optional symbol override, and string-table
 * indices for the label and description. A static, sparse table indexed by numeric classification
 * value supplies each class's draw priority, default symbol and description. That table is built
 * once during static initialization from the entry array, and custom classes can be appended to it
 * at run time. Instance methods resolve the effective classification, with an edited value taking
 * precedence, and derive the symbol and text from the table. They use the parent overlay for
 * projection and string lookups when rendering, hit testing and moving the point to another
 * overlay.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WelvaZo.Core
{
	#region FeaturePoint class declaration

	public class FeaturePoint : Feature
	{
		/// <summary>
		/// Per-classification defaults. mPriority is the byte returned by GetDrawPriority. mSymbol
		/// is used by GetSymbol when a point has no symbol override. mDesc is both the display text
		/// and the key that GetTypeByName matches case-insensitively.
		/// </summary>
		public class PointTypeInfo
		{
			public string mDesc;
			public byte mPriority;
			public PointSymbolType mSymbol;
			public PointTypeInfo(byte aPriority, PointSymbolType aSymbol, string aDesc)
			{
				mPriority = aPriority;
				mSymbol = aSymbol;
				mDesc = aDesc;
			}
		}
		/// <summary>
		/// Sparse list indexed by the numeric value of a point classification. Slots for values
		/// with no registered type hold null, so lookups either check for null or need the class to
		/// be registered.
		/// </summary>
		public class PointTypeInfoList : ListEx<PointTypeInfo>
		{
			public PointTypeInfoList()
			{
			}

			public PointTypeInfoList(int aCapacity)
				: base(aCapacity)
			{
			}
		}
		/// <summary>
		/// Lets a static field initializer run code. Constructing it fills mPointTypeInfoList from
		/// mPointTypeInfoTable, and the null check stops a second construction from rebuilding the
		/// list or re-adding entries.
		/// </summary>
		private class PointTypeInfoListHelper
		{
			public PointTypeInfoListHelper()
			{
				if (mPointTypeInfoList == null)
				{
					// build static list of point types and their default
					// symbols
					mPointTypeInfoList = new PointTypeInfoList();
					// Each entry's classification value becomes its list index. AddTypeToList pads
					// any gap with nulls and asserts the slot is empty, so two entries for the
					// same class would trip the assertion.
					foreach (PointTypeInfoEntry p in mPointTypeInfoTable)
						AddTypeToList((ushort)p.Item1, ref mPointTypeInfoList, p.Item2);
				}
			}
		}

		/// <summary>
		/// Pairs a classification (Item1) with its default info (Item2), as read by the helper's
		/// loop.
		/// </summary>
		private class PointTypeInfoEntry : System.Tuple<FeatureClass.PointFeatureClass,PointTypeInfo>
		{
			public PointTypeInfoEntry(FeatureClass.PointFeatureClass aClass, PointTypeInfo aInfo) 
				: base(aClass, aInfo)
			{ }
		}

		/// <summary>
		/// Source data for the type list. It must stay declared above mTypeInfoListHelper, because
		/// static field initializers run in textual order and the helper reads this array. Placed
		/// below, the array would still be null when the helper iterates it. Two entries share the
		/// description Landmark, which affects GetTypeByName.
		/// </summary>
		private static PointTypeInfoEntry[] mPointTypeInfoTable = new PointTypeInfoEntry[] {
			new PointTypeInfoEntry(FeatureClass.PointFeatureClass.PFC_MIN_POINT, new PointTypeInfo(200, PointSymbolType.Dot, "Unclassified Point Feature")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_MIN_CITY, new PointTypeInfo(250, PointSymbolType.Dot, "City, > 10M")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CITY_1M, new PointTypeInfo(255, PointSymbolType.Dot, "City, 1M - 10M")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CITY_500K, new PointTypeInfo(200, PointSymbolType.Dot, "City, 500K - 1M")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CITY_100K, new PointTypeInfo(180, PointSymbolType.Dot, "City, 100K - 500K")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CITY_50K, new PointTypeInfo(140, PointSymbolType.Dot, "City, 50K - 100K")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CITY_10K, new PointTypeInfo(100, PointSymbolType.Dot, "City, 10K - 50K")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CITY_LT10K, new PointTypeInfo(80, PointSymbolType.Dot, "City, < 10K")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CITY_UNKNOWN, new PointTypeInfo(75, PointSymbolType.Dot, "City, Population Unknown")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_TEXT, new PointTypeInfo(200, PointSymbolType.MinPointSymbol, "Text")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_TREE, new PointTypeInfo(60, PointSymbolType.Park, "Tree")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_MIN_POLITICAL, new PointTypeInfo(250, PointSymbolType.Dot, "Country")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_STATE, new PointTypeInfo(215, PointSymbolType.Dot, "State")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_COUNTY, new PointTypeInfo(180, PointSymbolType.Dot, "County")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_ISLAND, new PointTypeInfo(160, PointSymbolType.Dot, "Island")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LAND_GRANT, new PointTypeInfo(190, PointSymbolType.Dot, "Land Grant")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_MIN_MARINE, new PointTypeInfo(150, PointSymbolType.Marina, "Anchorage")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_BEACON, new PointTypeInfo(150, PointSymbolType.Dot, "Beacon")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_BOTTOM_CONDITIONS, new PointTypeInfo(60, PointSymbolType.Dot, "Bottom Conditions")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_BUOY, new PointTypeInfo(150, PointSymbolType.Dot, "Buoy")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_DANGER, new PointTypeInfo(150, PointSymbolType.Dot, "Danger")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIGHTHOUSE, new PointTypeInfo(150, PointSymbolType.ExtLighthouse, "Lighthouse")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_SPOT_SOUNDING, new PointTypeInfo(60, PointSymbolType.MinPointSymbol, "Spot Sounding")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_MIN_LIDAR, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.DarkGray), "LIDAR, Railroad")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_UNCLASSIFIED, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.Gray), "LIDAR, Unclassified")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_BUILDING, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.Orange), "LIDAR, Building")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_GROUND, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.Brown), "LIDAR, Ground Shot")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_VEGETATION_LOW, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.DarkGreen), "LIDAR, Vegetation (Low)")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_VEGETATION_MEDIUM, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.MediumGreen), "LIDAR, Vegetation (Medium)")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_VEGETATION_HIGH, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.Green), "LIDAR, Vegetation (High)")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_WATER, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.Blue), "LIDAR, Water")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_POWER_LINES, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.Yellow), "LIDAR, Power Lines")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_TOWERS_OR_POLES, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.Yellow), "LIDAR, Towers or Poles")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_MODEL_KEY_POINT, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.Brown), "LIDAR, Model Key Point (Mass Point)")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_BRIDGE, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.DarkGray), "LIDAR, Bridge")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_ROAD, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.DarkGray), "LIDAR, Road")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_LOW_POINT_NOISE, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.Red), "LIDAR, Low/High Point (Noise)")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_OVERLAP, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.Purple), "LIDAR, Overlap")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIDAR_SUBMERGED, new PointTypeInfo(90, IconFactory.BuildCustomShapeSymbol(PointSymbolType.CustomShapeDot, Color.MediumBlue), "LIDAR, Submerged")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_RANGE_RING_CENTER, new PointTypeInfo(255, PointSymbolType.Dot, "Range Ring Center")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_STRIKE_AND_DIP, new PointTypeInfo(150, PointSymbolType.FirstGeologySmall, "Strike and Dip")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_ARCH, new PointTypeInfo(90, PointSymbolType.Arch, "Arch")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_BRIDGE, new PointTypeInfo(90, PointSymbolType.Bridge, "Bridge")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CLIFF, new PointTypeInfo(90, PointSymbolType.Cliff, "Cliff")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_WATERFALL, new PointTypeInfo(90, PointSymbolType.Waterfall, "Waterfall")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_GEYSER, new PointTypeInfo(90, PointSymbolType.Geyser, "Geyser")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_SUMMIT, new PointTypeInfo(90, PointSymbolType.Summit, "Summit")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_WRECK, new PointTypeInfo(90, PointSymbolType.ExtShipwreck, "Wreck")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_MARINA, new PointTypeInfo(80, PointSymbolType.Marina, "Marina")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_WELL, new PointTypeInfo(50, PointSymbolType.Well, "Well")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_TOWER, new PointTypeInfo(70, PointSymbolType.Tower, "Tower")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_ROCK, new PointTypeInfo(50, PointSymbolType.Rock, "Rock")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_BOAT_RAMP, new PointTypeInfo(60, PointSymbolType.ExtBoatRamp, "Boat Ramp")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CAMPGROUND, new PointTypeInfo(70, PointSymbolType.Campground, "Campground")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_PARK, new PointTypeInfo(90, PointSymbolType.Park, "Park")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_PICNIC_AREA, new PointTypeInfo(70, PointSymbolType.ExtPicnicArea, "Picnic Area")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_1ST_AID, new PointTypeInfo(100, PointSymbolType.Hospital, "First Aid")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_MILITARY, new PointTypeInfo(100, PointSymbolType.Dot, "Military Installation")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LANDMARK, new PointTypeInfo(100, PointSymbolType.Dot, "Landmark")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_RESTROOMS, new PointTypeInfo(60, PointSymbolType.ExtRestrooms, "Restrooms")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LODGING, new PointTypeInfo(70, PointSymbolType.Lodging, "Lodging")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_SHOPPING, new PointTypeInfo(70, PointSymbolType.Shopping, "Shopping")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_GOLF_COURSE, new PointTypeInfo(70, PointSymbolType.ExtGolf, "Golf Course")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LIBRARY, new PointTypeInfo(70, PointSymbolType.ExtLibrary, "Library")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_HOSPITAL, new PointTypeInfo(90, PointSymbolType.Hospital, "Hospital")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_SWIMMING_AREA, new PointTypeInfo(70, PointSymbolType.ExtSwimming, "Swimming Area")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_DAM, new PointTypeInfo(85, PointSymbolType.ExtDam, "Dam")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_MINE, new PointTypeInfo(65, PointSymbolType.Mine, "Mine")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_BUILDING, new PointTypeInfo(50, PointSymbolType.School, "Building")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_BANK, new PointTypeInfo(50, PointSymbolType.ExtBank, "Bank")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_AIRPORT, new PointTypeInfo(145, PointSymbolType.MinExtPointSymbol, "Airport")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_SCHOOL, new PointTypeInfo(50, PointSymbolType.School, "School")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CHURCH, new PointTypeInfo(50, PointSymbolType.Church, "Church")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_POST_OFFICE, new PointTypeInfo(50, PointSymbolType.PostOffice, "Post Office")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CEMETERY, new PointTypeInfo(50, PointSymbolType.Cemetery, "Cemetery")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_RESTAURANT, new PointTypeInfo(50, PointSymbolType.ExtRestaurant, "Restaurant")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_WEIGH_STATION, new PointTypeInfo(80, PointSymbolType.ExtWeights, "Weigh Station")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_AMUSEMENT, new PointTypeInfo(70, PointSymbolType.ExtAmusement, "Amusement Center")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_STADIUM, new PointTypeInfo(70, PointSymbolType.ExtStadium, "Stadium")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_SPOT_ELEVATION, new PointTypeInfo(100, PointSymbolType.SpotElevation, "Spot Elevation")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_STREAM_ORIGIN, new PointTypeInfo(40, PointSymbolType.StreamOrigin, "Stream Origin")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_WAYPOINT, new PointTypeInfo(255, PointSymbolType.Dot, "Waypoint")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_ADDRESS_LABEL, new PointTypeInfo(255, PointSymbolType.DotRed, "Address Label")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_PICTURE, new PointTypeInfo(255, PointSymbolType.ExtScenicView, "Picture")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_UNKNOWN, new PointTypeInfo(255, PointSymbolType.Dot, "Unknown Point Feature")),
			// S-57 features
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_SEAWEED, new PointTypeInfo(255, PointSymbolType.Dot, "Weed/Kelp")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CONTROL_POINT, new PointTypeInfo(255, PointSymbolType.Dot, "Control point")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CURRENT, new PointTypeInfo(255, PointSymbolType.Dot, "Current - non - gravitational")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_DISTANCE_MARK, new PointTypeInfo(255, PointSymbolType.Dot, "Distance mark")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_FOG_SIGNAL, new PointTypeInfo(255, PointSymbolType.Dot, "Fog Signal")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_PILE, new PointTypeInfo(255, PointSymbolType.Dot, "Pile")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_RADAR_REFLECTOR, new PointTypeInfo(255, PointSymbolType.Dot, "Radar Reflector")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_RETRO_REFLECTOR, new PointTypeInfo(255, PointSymbolType.Dot, "Retro Reflector")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_SIGNAL_STATION, new PointTypeInfo(255, PointSymbolType.Dot, "Signal Station")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_TOP_MARK, new PointTypeInfo(255, PointSymbolType.Dot, "Top Mark")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_BERTH, new PointTypeInfo(255, PointSymbolType.Dot, "Berth")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_SHORELINECONSTRUCTION, new PointTypeInfo(255, PointSymbolType.Dot, "Shoreline Construction")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CARGO, new PointTypeInfo(255, PointSymbolType.Dot, "Cargo transshipment area")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_CRANE, new PointTypeInfo(255, PointSymbolType.Dot, "Crane")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_FISHINGFACILITY, new PointTypeInfo(255, PointSymbolType.Dot, "Fishing facility")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_WATERTURBULENCE, new PointTypeInfo(255, PointSymbolType.Dot, "Water turbulence")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_FORTIFIEDSTRUCTURE, new PointTypeInfo(255, PointSymbolType.Dot, "Fortified structure")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_GATE, new PointTypeInfo(255, PointSymbolType.Dot, "Gate")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_HULK, new PointTypeInfo(255, PointSymbolType.Dot, "Hulk")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_INCINERATIONAREA, new PointTypeInfo(255, PointSymbolType.Dot, "Incineration area")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_S52_LANDMARK, new PointTypeInfo(255, PointSymbolType.Dot, "Landmark")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_LOCALMAGNETICANOMALY, new PointTypeInfo(255, PointSymbolType.Dot, "Local magnetic anomaly")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_MAGNETICVARIATION, new PointTypeInfo(255, PointSymbolType.Dot, "Magnetic variation")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_MARINEFARM, new PointTypeInfo(255, PointSymbolType.Dot, "Marine farm/culture")),
		    new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_MOORING, new PointTypeInfo(255, PointSymbolType.Dot, "Mooring/warping facility")),
		    new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_OFFSHOREPLATFORM, new PointTypeInfo(255, PointSymbolType.Dot, "Offshore platform")),
		    new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_PILOTBOARDING, new PointTypeInfo(255, PointSymbolType.Dot, "Pilot boarding place")),
		    new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_PRODUCTION, new PointTypeInfo(255, PointSymbolType.Dot, "Production / storage area")),
		    new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_RADIOCALLING, new PointTypeInfo(255, PointSymbolType.Dot, "Radio calling-in point")),
		    new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_SILO, new PointTypeInfo(255, PointSymbolType.Dot, "Silo / tank")),
		    new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_SLOPING, new PointTypeInfo(255, PointSymbolType.Dot, "Sloping ground")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_TIDALSTREAM, new PointTypeInfo(255, PointSymbolType.Dot, "Tidal stream - harmonic prediction")),
			new PointTypeInfoEntry (FeatureClass.PointFeatureClass.PFC_TIDE, new PointTypeInfo(255, PointSymbolType.Dot, "Tide - harmonic prediction")),
		};

		/// <summary>
		/// Never read. Creating it is what builds mPointTypeInfoList during static initialization
		/// of FeaturePoint.
		/// </summary>
		private static PointTypeInfoListHelper mTypeInfoListHelper = new PointTypeInfoListHelper();

		/// <summary>
		/// Fallback returned by GetPointStyle for classifications that are out of range or have no
		/// entry, so GetClassificationName yields an empty string for them.
		/// </summary>
		private static PointTypeInfo mDefaultPointTypeInfo = new PointTypeInfo(255, PointSymbolType.Dot, "");

		/// <summary>
		/// Filled by the helper above. It has no initializer, and an initializer here would run
		/// after the helper and replace the built list.
		/// </summary>
		private static PointTypeInfoList mPointTypeInfoList;

		// point position
		private Point2Dd mPoint;
		// point classification
		private FeatureClass.PointFeatureClass mClassification;
		// point symbol if not using default for classification
		// PST_NOTSPECIFIED if point should use default symbol for classification
		private PointSymbolType mSymbol;
		// string table index for label or -1 if label should be derived from type
		private int mNameIdx;
		// string table index for description or -1 if description should be derived from type
		private int mDescIdx;
		// true if we have an edited classification type
		private bool mUseEditedClassification;
		// point type after editing
		private FeatureClass.PointFeatureClass mEditedClassification;

		// constructor for empty point
		public FeaturePoint(VectorOverlay aParent)
			: base(aParent)
		{
			// Bounds are not computed in this constructor; SetPosition computes them once a
			// position is set.
			mPoint = new Point2Dd();
			mClassification = FeatureClass.PointFeatureClass.PFC_UNKNOWN;
			mSymbol = PointSymbolType.NotSpecified;
			// An index of -1 makes GetOriginalLabel and GetOriginalDescription fall back to the
			// base class.
			mNameIdx = -1;
			mDescIdx = -1;
			mUseEditedClassification = false;
			mEditedClassification = FeatureClass.PointFeatureClass.PFC_UNKNOWN;
		}

		// constructor for shapefile point
		public FeaturePoint(VectorOverlay aParent, Point2Dd aPoint, FeatureClass.PointFeatureClass aType,
			int aNameIdx, int aDescIdx, AttrValueIdxList aAttrValIdxList = null,
			PointSymbolType aSymbol = PointSymbolType.NotSpecified)
			:
			base(aParent, aAttrValIdxList)
		{
			mPoint = aPoint;
			mClassification = aType;
			mSymbol = aSymbol;
			mNameIdx = aNameIdx;
			mDescIdx = aDescIdx;
			mUseEditedClassification = false; ;
			mEditedClassification = FeatureClass.PointFeatureClass.PFC_UNKNOWN;
			// Bounds depend on mPoint and on the parent's projection, so this runs after the
			// position is stored and after base() has attached the parent.
			CalculateBounds();
		}

		// return the point's type
		public FeatureClass.PointFeatureClass GetClassification()
		{
			// After SetClassification has been called, the edited class wins, while the class
			// given at construction stays untouched in mClassification.
			if (mUseEditedClassification)
			{
				return mEditedClassification;
			}
			return mClassification;
		}

		public void SetClassification(FeatureClass.PointFeatureClass aClassification)
		{
			mUseEditedClassification = true;
			mEditedClassification = aClassification;
			// Clearing the override makes GetSymbol look up the new class's default symbol instead
			// of keeping a symbol chosen for the old class.
			mSymbol = PointSymbolType.NotSpecified; // use default symbols
		}

		// return the default name for the feature
		// the default name will be derived from the name field for
		// shapefile features, or otherwise from the classification
		public override string GetOriginalLabel()
		{
			// A negative index means there is no name field. The cast to uint below is only
			// reached for non-negative values.
			if (mNameIdx < 0)
			{
				return base.GetOriginalLabel();
			}
			// The index refers to the current parent's string table, which is why ReassignParent
			// reads the label before changing parent.
			string st = GetParent().GetStringTableValue((uint)mNameIdx);
			// An empty string-table entry also falls back, so a shapefile point with a blank name
			// field shows the base class label.
			if (string.IsNullOrEmpty(st))
			{
				return base.GetOriginalLabel();
			}

			return st;
		}

		// return the default description for the feature
		// the default description will be derived from the desc fields for
		// shapefile features, or otherwise from the classification
		public override string GetOriginalDescription()
		{
			// Same scheme as the label: a negative index or an empty table entry falls back to the
			// base class description.
			if (mDescIdx < 0)
			{
				return base.GetOriginalDescription();
			}
			string st = GetParent().GetStringTableValue((uint)mDescIdx);
			if (string.IsNullOrEmpty(st))
			{
				return base.GetOriginalDescription();
			}

			return st;

		}

		// get the default description for the feature class
		public override string GetDefaultDescription()
		{
			// Indexes the type list directly with the effective classification, so the class must
			// have a registered entry. GetClassificationName goes through GetPointStyle instead
			// and falls back for unregistered classes.
			PointTypeInfo info = mPointTypeInfoList[(int)GetClassification()];
			return info.mDesc;
		}

		// get the point position in the native projection
		public Point2Dd GetPositionNative()
		{
			return mPoint;
		}

		// returns the point position in the global projection
		public Point2Dd GetPositionGlobal()
		{
			// Converts from the parent overlay's native projection into the program-wide global
			// projection.
			Projection viewProj = GetParent().GetNativeProjection();
			Projection globProj = CoordinateTransforms.GlobalProjection;

			Point2Dd pt = mPoint;
			CoordinateTransforms.ProjectPoint(ref pt, viewProj, globProj);
			return pt;
		}

		// set the point position, passed in the point's native projection
		public void SetPosition(Point2Dd aPosNative)
		{
			// CalculateBounds must follow every position change; otherwise the native and global
			// bounds would still describe the old location.
			mPoint = aPosNative;
			CalculateBounds();
		}
	
		// determine if the feature has elevation
		public bool HasElevation()
		{
			// Elevation is kept in the generic ELEVATION attribute rather than a field. It counts
			// only when the attribute text is a valid number according to StringUtils.
			string aVal = GetAttributeValue("ELEVATION");
			return StringUtils.IsValidNumber(aVal);
		}

		public float GetElevation()
		{
			string aVal = GetAttributeValue("ELEVATION");
			float elev = 0.0f;
			// A missing or unparsable value leaves elev at 0, so HasElevation is needed to tell a
			// real 0 from no elevation. TryParse uses the current culture, matching the ToString
			// in SetElevation.
			float.TryParse(aVal, out elev);
			return elev;
		}

		public void SetElevation(float aElev)
		{
			// Stored as text in the current culture's format; for example, 12.5 becomes "12.5" or
			// "12,5" depending on the culture. GetElevation parses it back the same way.
			SetAttribute("ELEVATION", aElev.ToString());
		}

		// determine if point's style is modified from its default
		// style based on its type
		public bool IsStyleModified()
		{
			// Returns false for every point, whatever mSymbol or the edited classification holds.
			return false;
		}

		// get point's symbol type
		public PointSymbolType GetSymbol()
		{
			// NotSpecified means no override, so the symbol comes from the effective
			// classification's table entry; for example, PFC_TREE gives Park. The class must be
			// registered for this lookup.
			if (mSymbol == PointSymbolType.NotSpecified)
			{
				PointTypeInfo info = mPointTypeInfoList[(int)GetClassification()];
				return info.mSymbol;
			}
			return mSymbol;
		}

		// get the type of feature, e.g. line, area, label, point, etc.
		public override FeatureType GetFeatureType()
		{
			return FeatureType.ePoint;
		}
		
		// retrieves the vertices of the feature
		public override bool GetVertices(ref VertexList aVertexList, uint aFlags)
		{
			// if  we have elevation return 3d point
			if (HasElevation())
			{
				// A numeric ELEVATION attribute makes the single vertex three-dimensional. aFlags
				// is not consulted and the result is always true.
				float elev = GetElevation();
				aVertexList.AddPoint(mPoint, elev);
			}
			else
				aVertexList.AddPoint(mPoint);
			return true;
		}

		// determine if the feature is 3d
		public override bool Is3D()
		{
			// A point is 3D exactly when its ELEVATION attribute holds a valid number, matching
			// what GetVertices emits.
			return HasElevation();
		}

		public override void CalculateBounds()
		{
			// A point's bounds are a zero-size rectangle with both corners at the position. The
			// global bounds come from projecting that rectangle.
			mBoundsNative = new Rectangle2Dd(mPoint.X, mPoint.Y,
				mPoint.X, mPoint.Y);
			mBoundsGlobal = ProjectNativeToGlobal(mBoundsNative);
		}

		public override bool IntersectsRect(Rectangle2Dd aRect, bool aDoClipTest = false)
		{
			// Reports an intersection for any rectangle and ignores aDoClipTest. Render makes its
			// own viewport check through ProjectNativeToViewport.
			return true;
		}

		public override bool IsFeatureNearSelection(Point2Di aSelectPt,
			uint aMaxDist, ref uint aDistSquared)
		{
			// project point into viewport coordinates
			Point2Dd native = GetPositionNative();
			Point2Di viewPt = new Point2Di();
			// Distances are measured in viewport pixels, not map units.
			ProjectNativeToViewport(native, ref viewPt);

			// calculate distance between point and specified check point
			int dx = (viewPt.X - aSelectPt.X);
			int dy = (viewPt.Y - aSelectPt.Y);
			// The squared distance avoids a square root. For example, dx 3 and dy 4 give 25, which
			// counts as near when aMaxDist is 5, since 25 <= 25.
			aDistSquared = (uint)((dx * dx) + (dy * dy));

			// A click anywhere on the drawn symbol also counts. The box is centred on the point
			// with half-sizes from integer division, so a 15-pixel-wide symbol spans 7 pixels
			// either side.
			Size2Di size = IconFactory.GetSymbolSize(GetSymbol(), true, false);
			Rectangle2Di bounds = new Rectangle2Di(viewPt.X - size.Width/2,
				viewPt.Y - size.Height/2,
				viewPt.X + size.Width/2,
				viewPt.Y + size.Height/2);

			// A hit is either within the radius or inside the symbol box. aDistSquared is filled
			// in either way.
			return aDistSquared <= (aMaxDist * aMaxDist) ||
				bounds.IsPointInRect(aSelectPt);
		}

		public override string GetClassificationName()
		{
			// Goes through GetPointStyle, so an unregistered or out-of-range class yields the
			// default info's empty description instead of an indexing failure.
			return GetPointStyle(GetClassification()).mDesc;
		}
		public override bool IsUnknownType()
		{
			FeatureClass.PointFeatureClass t = GetClassification();
			// Both the none class and the unknown class count as unknown. A class that only lacks
			// a table entry does not.
			if (t == FeatureClass.PointFeatureClass.PFC_NONE ||
				t == FeatureClass.PointFeatureClass.PFC_UNKNOWN)
			{
				return true;
			}
			return false;
		}

		// render the feature into the Graphics Context
		public override void Render(IGraphicsContext aGC, LabelPlacer aLabelPlacer)
		{
			// Deleted points draw nothing, including no selection box or label.
			if (IsDeleted())
				return;

			// project point into viewport coordinates
			Point2Dd nativePt = GetPositionNative();
			Point2Di viewPt = new Point2Di();
			// A false result means the clip test failed, and the point is skipped entirely.
			if (!ProjectNativeToViewport(nativePt, ref viewPt))
				return; // clip test failed


			// render point image
			PointSymbolType symbol = GetSymbol();
			// With no symbol, no icon is drawn, though the selection box and label can still
			// appear.
			if (symbol != PointSymbolType.NotSpecified)
			{
				DrawSymbol(aGC, viewPt, symbol);
			}

			// if selected, draw selection rect
			if (IsSelected())
			{
				int SYM_SIZE = 5;

				// determine icon size
				Size2Di iconSize;
				// A symbol whose base symbol is NotSpecified has no icon size, so a fixed SYM_SIZE
				// square is used instead.
				if (IconFactory.GetBaseSymbol(symbol) != PointSymbolType.NotSpecified)
					iconSize = IconFactory.GetSymbolSize(symbol, true, false);
				else
					iconSize = new Size2Di(SYM_SIZE, SYM_SIZE);

				aGC.SelectPen(new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 1, Color.Red));
				aGC.SelectBrush(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID,
					Color.Black));
				// The box extends SYM_SIZE pixels beyond the icon on each side. For example, a 16
				// by 16 icon gives offsets of 8 + 5 = 13, a 26-pixel square around the point.
				int xOff = iconSize.Width / 2 + SYM_SIZE;
				int yOff = iconSize.Height / 2 + SYM_SIZE;

				Rectangle2Di r = new Rectangle2Di(viewPt.X - xOff,
					viewPt.Y + yOff, viewPt.X + xOff, viewPt.Y - yOff);
				aGC.Rectangle(r);
			}

			// display label if needed
			if (IsLabelRenderNeeded() && aLabelPlacer != null)
			{
				// The label is handed to the placer only when a placer is supplied and the base
				// class reports that a label is needed.
				aLabelPlacer.LabelPoint(aGC, this, viewPt);
			}
		}
		public override void RenderHighlighted(IGraphicsContext aGC)
		{
			Point2Dd nativePt = GetPositionNative();
			Point2Di viewPt = new Point2Di();
			if (!ProjectNativeToViewport(nativePt, ref viewPt))
				return; // clip test failed

			// Draws a bullseye at the position in place of the normal symbol, without checking
			// deletion or selection.
			IconFactory.DrawSymbol(aGC, viewPt, PointSymbolType.Bullseye);
		}

		public override byte GetDrawPriority()
		{
			// Uses the effective classification, so an edited class also changes the priority.
			return GetDrawPriority(GetClassification());
		}

		public static byte GetDrawPriority(FeatureClass.PointFeatureClass aType)
		{
			// Reads the table directly; for example, PFC_CITY_1M gives 255 and PFC_TREE gives 60.
			// The class must have an entry.
			return mPointTypeInfoList[(int)aType].mPriority;
		}

		public static bool GetTypeByName(string aTypeName, ref FeatureClass.PointFeatureClass aPointType)
		{
			  // Linear scan in ascending class order, comparing descriptions case-insensitively.
			  // The first match wins, so for the shared Landmark description the class with the
			  // lower numeric value is returned.
			  for(int i = 0; i < mPointTypeInfoList.Count; i++)
   				{
				  // Null slots are gaps between registered class values.
				  if (mPointTypeInfoList[i] == null)
					  continue;

     				string aDescr = mPointTypeInfoList[i].mDesc;
     				if (string.Compare(aTypeName, aDescr, StringComparison.OrdinalIgnoreCase) == 0)
     				{
     					aPointType = (FeatureClass.PointFeatureClass)i;
     					return true;
     				}
   				}
  			// With no match, the ref parameter is set to PFC_UNKNOWN rather than left as passed
  			// in.
  			aPointType = FeatureClass.PointFeatureClass.PFC_UNKNOWN;
			return false;
		}

		public static FeatureClass.PointFeatureClass AddPointType(PointTypeInfo aTypeInfo, 
			UIFactory.Font aFont)
		{
   			// A custom type needs a non-empty description, which is also the key GetTypeByName
   			// finds it by.
   			exc.Assert(!string.IsNullOrEmpty(aTypeInfo.mDesc));

   			// Custom classes start at PFC_FIRST_CUSTOM. While the list is not longer than that
   			// value, the new type lands there and AddTypeToList pads any gap with nulls. Once the
   			// list is longer, each new type is appended at index Count.
   			FeatureClass.PointFeatureClass aType = FeatureClass.PointFeatureClass.PFC_FIRST_CUSTOM;
   			if(mPointTypeInfoList.Count > (ushort)aType)
   				aType = (FeatureClass.PointFeatureClass)mPointTypeInfoList.Count;

   			// The class value returned is the list index the info was stored at.
   			AddTypeToList((ushort)aType, ref mPointTypeInfoList, aTypeInfo);
   			
			return aType;
		}

		public override void ReassignParent(VectorOverlay aNewParent)
		{
			 // see if parents are really different
  			if (GetParent() == aNewParent)
   				return;

  			// see if we need to reproject between new and old parent
  			Projection oldProj = GetParent().GetNativeProjection();
  			Projection newProj = aNewParent.GetNativeProjection();
  			// The point is converted only when the projections differ: native to global through
  			// GetPositionGlobal, then global to the new parent's native projection.
  			if (!oldProj.Equals(newProj))
  			{
   				// projections are different, convert point to global
   				// projection then reproject back into the native projection
   				// of the new parent
   				Point2Dd pt = GetPositionGlobal();
   				if (!CoordinateTransforms.ProjectPoint(ref pt, 
					CoordinateTransforms.GlobalProjection, newProj))
   				{
    				// On failure the user is told and the method returns before any parent change,
    				// so the point stays in its old overlay at its old position.
    				Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"), 
						Localization.GetString("core_unable_to_preproject_feature"));
    				return;
   				}

				// The position is now in the new parent's native projection.
				SetPosition(pt);
   			}

			// call base class to handle actual parent reassignment
			GetParent().RemovePoint(this);

			// if we do not have an explicit label use the classification
			// save old label or we will use new parents value, which may
			// not be the same
			string label, desc;
			
			// Label and description are read while the old parent is still attached, because the
			// name and description indices resolve through the parent's string table. They are
			// applied again after base.ReassignParent.
			label = GetLabel();
			desc = GetDescription();
			
			base.ReassignParent(aNewParent);
			SetLabel(label);
			SetDescription(desc);

			// The point joins the new overlay only after the parent change and the label restore.
			aNewParent.AddPoint(this);
		}

		public static PointTypeInfo GetPointStyle(FeatureClass.PointFeatureClass aType)
		{
			// The bounds and null checks make this the lookup that cannot miss. Otherwise it
			// returns mDefaultPointTypeInfo: priority 255, Dot and an empty description.
			if ((ushort)aType < mPointTypeInfoList.Count &&
				mPointTypeInfoList[(int)aType] != null)
			{
				return mPointTypeInfoList[(int)aType];
			}
			return mDefaultPointTypeInfo;
		}

		public static PointSymbolType GetDefaultSymbol(FeatureClass.PointFeatureClass aType)
		{
			// Unlike GetPointStyle, this indexes directly, so the class must be registered.
			return mPointTypeInfoList[(int)aType].mSymbol;
		}

		public static UIFactory.Font GetLabelFont(FeatureClass.PointFeatureClass aType)
		{
			// Every class gets a new default font; aType is not used.
			return new UIFactory.Font();
		}

		public static string GetDefaultDescription(FeatureClass.PointFeatureClass aType)
		{
			// Direct index like GetDefaultSymbol; the class must be registered.
			return mPointTypeInfoList[(int)aType].mDesc;
		}

		public static void GetFeatureTypes(List<FeatureClass.PointFeatureClass> aTypes)
		{
			  // Appends, in ascending numeric order, every class that has a table entry. Existing
			  // contents of aTypes are kept.
			  for(int i = 0; i < mPointTypeInfoList.Count; i++)
				{
					if (mPointTypeInfoList[i] != null)
						aTypes.Add((FeatureClass.PointFeatureClass)i);
				}
		}

		private static void AddTypeToList(ushort aType, ref PointTypeInfoList aTypeInfoList, PointTypeInfo aTypeInfo)
		{
			// Pads with nulls until index aType exists. For example, with Count 3 and aType 5 the
			// loop adds slots 3, 4 and 5, giving Count 6. If the list is already long enough,
			// nothing is added.
			for (int i = aTypeInfoList.Count; i <= aType; i++)
				aTypeInfoList.Add(null);

			// The slot must be empty, so registering the same class twice fails this assertion.
			exc.Assert(aTypeInfoList[aType] == null);

			aTypeInfoList[aType] = aTypeInfo;
			exc.Assert(aTypeInfoList[aType] != null);
		}

		private void DrawSymbol(IGraphicsContext aGC, Point2Di aScreenPoint, PointSymbolType aSymbol)
		{
			// Delegates all drawing to IconFactory.
			IconFactory.DrawSymbol(aGC, aScreenPoint, aSymbol);
		}

	}

	#endregion
}
