/*
 * Represents a closed polygon map feature that can have hole rings (islands), and keeps a shared
 * static table that maps each area classification to a draw priority, a brush-and-pen style and a
 * description. During static initialization the table is built from mAreaTypeInfoTable into
 * mAreaTypeInfoList, with each entry stored at the index equal to its enum value; AddAreaType can
 * append custom types later. Each instance looks up its style, priority and description through
 * its current classification, which may be an edited value layered over the one it was built with.
 * Hit testing, centroid, label position and vertex export work on the outer ring first and then on
 * each island, in native or global coordinates. Rendering projects every ring to viewport pixels,
 * fills and outlines them together, then lets each island render itself and passes the area to a
 * label placer.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace WelvaZo.Core
{
    public class FeatureArea : FeaturePolyPoint
    {
        /// <summary>
        /// Seed data for the type lookup: each entry pairs a classification with its priority byte,
        /// default style and description. Array order does not decide the lookup index, because
        /// AreaTypeInfoListHelper stores each entry at the slot equal to its enum value. Classes
        /// missing here become null slots, and listing the same class twice would trip the
        /// empty-slot assert in AddTypeToList.
        /// </summary>
        private static AreaTypeInfoEntry[] mAreaTypeInfoTable = 
        {
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_MIN, new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Black)), "Unclassified Area Feature")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_ISLAND, new AreaTypeInfo(200, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Black)), "Island")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_RESERVATION, new AreaTypeInfo(175, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Red), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Reservation")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_SNOW_OR_GLACIER, new AreaTypeInfo(185, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.White), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Snow or Glacier")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_SALT, new AreaTypeInfo(140, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_DIAGCROSS, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Salt")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_SAND, new AreaTypeInfo(140, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_DIAGCROSS, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Sand")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_ROCK, new AreaTypeInfo(140, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Rock), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Rock")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_REEF, new AreaTypeInfo(140, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_DIAGCROSS_45DEG, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Reef")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_MIN_CITY_MA, new AreaTypeInfo(190, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Urban), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Large Metro Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_CITY_SMALL, new AreaTypeInfo(165, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Urban), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Small Metro Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_CITY_UNKNOWN, new AreaTypeInfo(150, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Urban), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Metro Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_COVERAGE, new AreaTypeInfo(150, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Black)), "Coverage/Quad")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_WATERSHED, new AreaTypeInfo(150, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Watershed), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Watershed")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_MIN_PARK, new AreaTypeInfo(190, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Park), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Major National Park")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_NTNL_PARK_OTHR, new AreaTypeInfo(175, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Park), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "National Park")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STATE_PARK_MJR, new AreaTypeInfo(170, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Park), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Major State Park")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STATE_PARK_OTHR, new AreaTypeInfo(155, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Park), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "State Park")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_URBAN_PARK, new AreaTypeInfo(100, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Park), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "City Park")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_GOLF_COURSE, new AreaTypeInfo(100, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Park), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Golf Course")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_WETLAND, new AreaTypeInfo(140, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Wetland), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Wetland")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_TUNDRA, new AreaTypeInfo(140, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Tundra), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Tundra")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_ORCHARD, new AreaTypeInfo(140, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Orange), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Orchard or Plantation")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_CROPLAND, new AreaTypeInfo(140, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Cropland), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Cropland")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_SCATTERED_TREES, new AreaTypeInfo(140, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Green), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Scattered Trees")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_MIN_WATER, new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Ocean")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_MJR, new AreaTypeInfo(240, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Lake, > 500 sq. mi.")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_250MI, new AreaTypeInfo(225, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Lake, 250 - 500 sq. mi.")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_100MI, new AreaTypeInfo(225, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Lake, 100 - 250 sq. mi.")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_50MI, new AreaTypeInfo(210, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Lake, 30 - 100 sq. mi.")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_10MI, new AreaTypeInfo(190, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Lake, 10 - 30 sq. mi.")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_5MI, new AreaTypeInfo(175, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Lake, 5 - 10 sq. mi.")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_1MI, new AreaTypeInfo(150, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Lake, 1 - 5 sq. mi.")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_HALF, new AreaTypeInfo(135, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Lake, 0.5 - 1 sq. mi.")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_LT_HALF, new AreaTypeInfo(120, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Lake, < 0.5 sq. mi.")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_UNK, new AreaTypeInfo(225, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Lake, Unknown Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_FLOW_WATER_MJR, new AreaTypeInfo(215, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Major River")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_FLOW_WATER_RGNL, new AreaTypeInfo(190, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Regional River")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_FLOW_WATER_MNR, new AreaTypeInfo(120, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Water), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Minor River")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_FLOW_WATER_INT, new AreaTypeInfo(135, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_FDIAGONAL_45DEG, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Intermittent Stream/River")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_INT, new AreaTypeInfo(135, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_FDIAGONAL_45DEG, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Intermittent Lake")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STILL_WATER_DRY, new AreaTypeInfo(135, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_FDIAGONAL_45DEG, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Dry Lakebed")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_LAND_GRANT, new AreaTypeInfo(180, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 2, Color.Black)), "Land Grant")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_COUNTY, new AreaTypeInfo(190, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 2, Color.Black)), "County")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_STATE, new AreaTypeInfo(220, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 3, Color.Black)), "State")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_COUNTRY, new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 5, Color.Black)), "Country")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_SURVEY_SECTION, new AreaTypeInfo(190, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 2, Color.Black)), "Survey Section")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_COUNTY_SUBDIVISION, new AreaTypeInfo(175, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 2, Color.DarkGray)), "County Subdivision")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_MISC_STRUCTURE, new AreaTypeInfo(65, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.LightRed), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Misc. Manmade Structure")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_ISOHEIGHT, new AreaTypeInfo(200, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Brown)), "Iso-height Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_RANGE_RING, new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 3, Color.Black)), "Range Ring")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_VIEW_SHED_COVERAGE, new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Black)), "View Shed Coverage Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_ISOBATH, new AreaTypeInfo(200, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.MediumBlue), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Isobath Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_LAND, new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.MarineLand), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Land Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_INTERTIDAL_AREA, new AreaTypeInfo(200, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.Marine_Intertidal), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Intertidal Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_TIN_FACE, new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Black)), "TIN Face Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_ROUGHNESS, new AreaTypeInfo(200, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Black)), "Roughness Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_UNKNOWN, new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Black)), "Unknown Area Type")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_BASE_S52, new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Black)), "Unknown S-52 Area Type")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_BUILDING_ROOF, new AreaTypeInfo(100, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.LightRed), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Building - Roof")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_BUILDING_WALL, new AreaTypeInfo(100, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.LightGray), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Building - Wall")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_BUILDING_GROUND, new AreaTypeInfo(100, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.DarkGray), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Building - Ground")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_BUILDING_FLOOR, new AreaTypeInfo(100, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_SOLID, Color.DarkGray), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Building - Floor")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_AERIAL_COVERAGE, new AreaTypeInfo(200, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HATCHED, Color.Black), new UIFactory.Pen((UIFactory.Pen.PenStyle)(UIFactory.Pen.PenStyle.PS_DOT|UIFactory.Pen.PenStyle.PS_ENDCAP_FLAT|UIFactory.Pen.PenStyle.PS_GEOMETRIC), 5, Color.MediumGreen)), "Aerial Coverage")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_ANCHORAGE, new AreaTypeInfo(160, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Magenta), new UIFactory.Pen((UIFactory.Pen.PenStyle)(UIFactory.Pen.PenStyle.PS_ALTERNATE|UIFactory.Pen.PenStyle.PS_GEOMETRIC), 1, Color.Magenta)), "Anchorage Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_MARINE_INFO_AREA, new AreaTypeInfo(160, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Magenta), new UIFactory.Pen((UIFactory.Pen.PenStyle)(UIFactory.Pen.PenStyle.PS_ALTERNATE|UIFactory.Pen.PenStyle.PS_GEOMETRIC), 1, Color.Red)), "Marine Info Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_MAP_CATALOG_LAYER, new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HATCHED, Color.LightRed), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Blue)), "Map Catalog Layer Bounds")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_MEASUREMENT, new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_VERTICAL, Color.Red), new UIFactory.Pen((UIFactory.Pen.PenStyle.PS_SOLID|UIFactory.Pen.PenStyle.PS_ENDCAP_SQUARE), 5, Color.Yellow)), "Measurement")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_SCRUB, new AreaTypeInfo(140, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HATCHED, Color.BlueGreen), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Scrub Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_WOODS, new AreaTypeInfo(140, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_DIAGONAL, Color.WoodedArea), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 0, Color.Black)), "Wooded Area")),      
          new AreaTypeInfoEntry(FeatureClass.AreaFeatureClass.AFC_MARINE_TRAFFIC_ZONE, new AreaTypeInfo(160, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_DIAGONAL, Color.Magenta), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Black)), "Marine Traffic Zone"))      
        };

        /// <summary>
        /// Created only for the side effect of its constructor, which fills mAreaTypeInfoList. C#
        /// runs static field initializers in textual order, so this runs after mAreaTypeInfoTable
        /// exists; moving it above the table would make the helper iterate a null array.
        /// </summary>
        private static AreaTypeInfoListHelper mTypeInfoListHelper = new AreaTypeInfoListHelper();
        /// <summary>
        /// Has no initializer and must not get one: an initializer here would run after the helper
        /// on the line above and replace the list it just filled. It is indexed by the int value of
        /// an AreaFeatureClass, and gaps in the enum range hold null.
        /// </summary>
        private static AreaTypeInfoList mAreaTypeInfoList;

        public enum ExtrusionMode
        {
            eNotSet,
            eOff,
            eOn,
            eNumTypes
        };

        /// <summary>
        /// Classification as given at construction. SetClassification leaves it unchanged and
        /// records the edit in mEditedClassification, so GetClassification can report either one.
        /// </summary>
        private FeatureClass.AreaFeatureClass mClassification;
        /// <summary>
        /// Per-feature style override. Null means the table style for the current classification is
        /// used, and SetClassification resets it to null.
        /// </summary>
        private AreaStyle mStyle;
        /// <summary>
        /// Index into the parent overlay's string table for the label; mDescIdx is the same for the
        /// description. A negative value means none and makes the getters fall back to the base
        /// class.
        /// </summary>
        private int mNameIdx;
        private int mDescIdx;
        /// <summary>
        /// Centroid in native coordinates, because CalculateCentroid() passes it GetPointsNative().
        /// It is set by the geometry constructor and by CalculateCentroid, and the parameterless
        /// constructor leaves it at its default.
        /// </summary>
        private Point2Dd mCentroid;

        /// <summary>
        /// Hole rings of this area, each a FeatureArea created by AddIsland. IsPointInPoly treats a
        /// point inside any non-deleted island as outside the area.
        /// </summary>
        private IslandList mIslands;
        /// <summary>
        /// Returned by GetAreaTypeInfo for classes without a table slot: priority 255, a hollow
        /// brush and an invisible pen.
        /// </summary>
        private static AreaTypeInfo mDefaultAreaTypeInfo = new AreaTypeInfo(255, new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_INVISIBLE, 1, Color.Black)), "");

        /// <summary>
        /// When true, GetClassification returns mEditedClassification instead of mClassification;
        /// only SetClassification sets it.
        /// </summary>
        private bool mUseEditedClassification;
        private FeatureClass.AreaFeatureClass mEditedClassification;

        /// <summary>
        /// Cached label anchor in global coordinates; mLabelPosGlobalValid records whether
        /// GetLabelPosition has filled it yet.
        /// </summary>
        private Point2Dd mLabelPosGlobal;
        private bool mLabelPosGlobalValid;

        /// <summary>
        /// Builds an empty area of unknown class with no string indices, no style override and no
        /// islands. No bounds or centroid are computed, so mCentroid keeps its default until
        /// CalculateCentroid runs.
        /// </summary>
        public FeatureArea(VectorOverlay aParent)
          : base(aParent)
        {
            this.mClassification = FeatureClass.AreaFeatureClass.AFC_UNKNOWN;
            this.mNameIdx = -1;
            this.mDescIdx = -1;
            this.mStyle = null;
            this.mIslands = new IslandList();
            this.mUseEditedClassification = false;
            this.mEditedClassification = FeatureClass.AreaFeatureClass.AFC_UNKNOWN;
            this.mLabelPosGlobal = new Point2Dd();
            this.mLabelPosGlobalValid = false;
        }

        /// <summary>
        /// Builds an area from a point ring and its class. Vertex elevations are applied only when
        /// the list has exactly one value per point, with units recorded as unknown; a list of any
        /// other length is ignored. Bounds and centroid are computed last, after points and
        /// elevations are in place, and the centroid calculation asserts at least two points.
        /// </summary>
        public FeatureArea(VectorOverlay aParent, PolyPoint aPoints, FeatureClass.AreaFeatureClass aType, int aNameIdx, int aDescIdx, AttrValueIdxList aAttrValIdxList = null, AreaStyle aStyle = null, ElevList aElevList = null)
            : base(aParent, aPoints, aAttrValIdxList)
        {
            this.mClassification = aType;
            this.mNameIdx = aNameIdx;
            this.mDescIdx = aDescIdx;
            this.mStyle = aStyle;
            this.mIslands = new IslandList();
            this.mUseEditedClassification = false;
            this.mEditedClassification = FeatureClass.AreaFeatureClass.AFC_UNKNOWN;
            this.mLabelPosGlobal = new Point2Dd();
            this.mLabelPosGlobalValid = false;

            if (aElevList != null && aElevList.Count == aPoints.Count)
            {
                SetVertexElevations(aElevList, ElevUnits.Unknown);
            }

            CalculateBounds();
            CalculateCentroid();
        }

        public override Feature.FeatureType GetFeatureType()
        {
            return FeatureType.eArea;
        }

        /// <summary>
        /// Returns the edited classification once SetClassification has been called, otherwise the
        /// one given at construction. Every table lookup on an instance goes through here.
        /// </summary>
        public FeatureClass.AreaFeatureClass GetClassification()
        {
            if (mUseEditedClassification)
                return mEditedClassification;
            else
                return mClassification;
        }

        /// <summary>
        /// Records the new class as an edit and leaves mClassification unchanged. Clearing mStyle
        /// makes GetAreaStyle fall back to the table style of the new class, so a custom style set
        /// earlier through SetAreaStyle is dropped.
        /// </summary>
        public void SetClassification(FeatureClass.AreaFeatureClass aClassification)
        {
            mUseEditedClassification = true;
            mEditedClassification = aClassification;

            // reset style to new classification
            mStyle = null;
        }

        /// <summary>
        /// Resolves the label through the parent overlay's string table. A negative index, or a
        /// null or empty table value, falls back to the base class label. The cast to uint happens
        /// only after negative indices are ruled out.
        /// </summary>
        public override string GetOriginalLabel()
        {
            if (mNameIdx < 0)
                return base.GetOriginalLabel();

            string label = GetParent().GetStringTableValue((uint)mNameIdx);
            if (string.IsNullOrEmpty(label))
                return base.GetOriginalLabel();

            return label;
        }

        /// <summary>
        /// Same lookup as GetOriginalLabel, but using mDescIdx.
        /// </summary>
        public override string GetOriginalDescription()
        {
            if (mDescIdx < 0)
                return base.GetOriginalDescription();

            string str = GetParent().GetStringTableValue((uint)mDescIdx);
            if (string.IsNullOrEmpty(str))
                return base.GetOriginalDescription();

            return str;
        }

        /// <summary>
        /// Indexes the type list directly with the current class, so that class needs a non-null
        /// slot. Unlike GetClassificationName, this path has no fallback to mDefaultAreaTypeInfo.
        /// </summary>
        public override string GetDefaultDescription()
        {
            return mAreaTypeInfoList[(int)GetClassification()].mDesc;
        }

        /// <summary>
        /// Fixed answers in this class: neither the style nor the group id is ever reported as
        /// modified.
        /// </summary>
        public bool IsStyleModified()
        {
            return false;
        }

        public bool IsFeatureGroupIdModified()
        {
            return false;
        }

        /// <summary>
        /// Every island counts as displayable here, so the aDisplayableIslandsOnly options
        /// elsewhere in this class filter nothing.
        /// </summary>
        public bool IsIslandDisplayable(int aIdx)
        {
            return true;
        }

        /// <summary>
        /// Returns a fresh id built from null and 0 on each call.
        /// </summary>
        public FeatureLayerGroupId GetFeatureLayerGroupId()
        {
            return new FeatureLayerGroupId(null, 0);
        }

        /// <summary>
        /// A style set through SetAreaStyle takes precedence; otherwise the table style for the
        /// current class is returned by direct index, with the same precondition as
        /// GetDefaultDescription.
        /// </summary>
        public AreaStyle GetAreaStyle()
        {
            if (mStyle != null)
                return mStyle;
            else
                return mAreaTypeInfoList[(int)GetClassification()].mStyle;
        }

        /// <summary>
        /// Passing null restores the table style for the current class.
        /// </summary>
        public void SetAreaStyle(AreaStyle aStyle)
        {
            mStyle = aStyle;
        }

        public Point2Dd GetCentroid()
        {
            return mCentroid;
        }

        /// <summary>
        /// Computes the label anchor once and caches it in global coordinates. With fewer than
        /// three global points it returns false and leaves the cache unset, so a later call tries
        /// again. An interior point from PolygonClipper.FindInteriorPoint is preferred, because a
        /// centroid can fall outside a concave ring; if no interior point is found, the centroid of
        /// the global points is used instead.
        /// </summary>
        public bool GetLabelPosition(ref Point2Dd aLabelPos, bool aConvertToGlobal = true)
        {
            if (!mLabelPosGlobalValid)
            {
                PolyPoint globalPts = GetPointsGlobal();
                if (globalPts.Count < 3)
                    return false;

                if (PolygonClipper.FindInteriorPoint(this, ref mLabelPosGlobal, false))
                {
                    mLabelPosGlobalValid = true;
                }
                else
                {
                    mLabelPosGlobal = CalculateCentroid(globalPts);
                    mLabelPosGlobalValid = true;
                }
            }

            aLabelPos = mLabelPosGlobal;
            // The || short-circuits. With aConvertToGlobal true, the cached global point is
            // returned with true. With false, it is projected to native coordinates and the
            // projection's success is returned.
            return (aConvertToGlobal || ProjectGlobalToNative(ref aLabelPos));
        }

        public IslandList GetIslands()
        {
            return mIslands;
        }

        /// <summary>
        /// Adds a hole ring and returns it. If aPts fails IsValidAreaGeometry, it returns null and
        /// changes nothing. Elevations follow the same one-per-point rule as the constructor, and
        /// bounds are computed only when the parent overlay reports that it is loaded.
        /// </summary>
        public FeatureArea AddIsland(PolyPoint aPts, ElevList aVertexElevs = null)
        {
            if (!aPts.IsValidAreaGeometry(aVertexElevs, false))
                return null;

            FeatureArea retVal = new FeatureAreaIsland(GetParent(), this, aPts);

            if (aVertexElevs != null && aVertexElevs.Count == aPts.Count)
            {
                retVal.SetVertexElevations(aVertexElevs, ElevUnits.Unknown);
            }

            if (retVal != null && GetParent().IsLoaded())
                retVal.CalculateBounds();

            mIslands.Add(retVal);

            return retVal;
        }

        /// <summary>
        /// Areas in this class always report eNotSet.
        /// </summary>
        public ExtrusionMode GetExtrusionMode()
        { return ExtrusionMode.eNotSet; }

        public bool IsPointInPoly(Point2Dd aPointGlobal, bool aDisplayableIslandsOnly = false)
        {
            return IsPointInPoly(aPointGlobal.X, aPointGlobal.Y, aDisplayableIslandsOnly);
        }

        /// <summary>
        /// Point-in-polygon test with holes. The point is first rejected if it lies outside the
        /// global bounding box, then projected to native coordinates, then tested against the outer
        /// ring. A point inside the outer ring still counts as outside when it lies in any
        /// non-deleted island; with aDisplayableIslandsOnly, only islands that pass
        /// IsIslandDisplayable are tested. A failed projection counts as outside.
        /// </summary>
        public bool IsPointInPoly(double aGlobalX, double aGlobalY, bool aDisplayableIslandsOnly = false)
        {
            if (!GetBoundsGlobal().IsPointInRect(aGlobalX, aGlobalY))
                return false;

            Point2Dd pt = new Point2Dd(aGlobalX, aGlobalY);
            if (!ProjectGlobalToNative(ref pt))
                return false;

            if (mVertexList.IsPointInPoly(pt))
            {
                for (int ii = 0; ii < mIslands.Count; ii++)
                {
                    FeatureArea island = mIslands[ii];
                    if (island.IsDeleted())
                        continue;

                    if ((!aDisplayableIslandsOnly || IsIslandDisplayable(ii)) &&
                      island.GetPointsNative().IsPointInPoly(pt))
                    {
                        return false;
                    }
                }
            }
            else return false;

            return true;
        }

        /// <summary>
        /// Recomputes mCentroid from the native points; mCentroid changes only through this call
        /// and the geometry constructor.
        /// </summary>
        public void CalculateCentroid()
        {
            mCentroid = CalculateCentroid(GetPointsNative());
        }

        /// <summary>
        /// Exports the outer ring followed by the island rings as VertexLists, each carrying its
        /// elevations. The result is empty when aModifiedOnly is set and nothing is modified, when
        /// aDiscardDeleted is set and the area is deleted, or when the outer ring has fewer than
        /// three points. Islands are filtered one by one with the same flags, and an island with
        /// fewer than three points is dropped, so an island's position in the result need not match
        /// its index in mIslands.
        /// </summary>
        public AreaVertices GetAreaVertices(bool aGlobalCoords, bool aDisplayableIslandsOnly = false, bool aModifiedOnly = false,
          bool aDiscardDeleted = false, bool aIncludeIslands = true)
        {
            AreaVertices retVal = new AreaVertices();
            IslandList islands = GetIslands();

            // IsModified() with its default argument also checks the islands, so a single modified
            // island keeps the whole area in the result.
            if (aModifiedOnly && !IsModified())
                return retVal;		//already empty

            if (aDiscardDeleted && IsDeleted())
                return retVal;		//already empty

            // Reserves room for the outer ring plus every island, before any filtering.
            if (aIncludeIslands)
                retVal.Capacity = (aIncludeIslands ? islands.Count : 0) + 1;

            retVal.Add(new VertexList(aGlobalCoords ? GetPointsGlobal() : GetPointsNative()));
            if (retVal.Last().Count() < 3)
            {
                retVal.Clear();
                return retVal;
            }
            retVal.Last().SetElevList(GetVertexElevations());

            if (aIncludeIslands)
            {
                for (int ii = 0; ii < islands.Count; ii++)
                {
                    if (aDisplayableIslandsOnly && !IsIslandDisplayable(ii))
                        continue;

                    if (aModifiedOnly && !islands[ii].IsModified())
                        continue;

                    if (aDiscardDeleted && islands[ii].IsDeleted())
                        continue;

                    retVal.Add(new VertexList(aGlobalCoords ? islands[ii].GetPointsGlobal() : islands[ii].GetPointsNative()));
                    // Elevations are attached before the size check, so a short island ring is
                    // built and then removed instead of being skipped up front.
                    retVal.Last().SetElevList(islands[ii].GetVertexElevations());
                    if (retVal.Last().Count() < 3)
                        retVal.RemoveAt(retVal.Count - 1);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reverse lookup from a description to a class. It runs a linear, case-insensitive ordinal
        /// comparison over every non-null slot, so the first slot with a matching description wins
        /// and its index becomes the class value. For example, "lake, unknown area" matches the
        /// "Lake, Unknown Area" entry, while "Lake" matches nothing; on no match, aAreaType is set
        /// to AFC_UNKNOWN and false is returned.
        /// </summary>
        public static bool GetTypeByName(string aTypeName, ref FeatureClass.AreaFeatureClass aAreaType)
        {
            for (int ii = 0; ii < mAreaTypeInfoList.Count; ii++)
            {
                if (mAreaTypeInfoList[ii] != null)
                {
                    string desc = mAreaTypeInfoList[ii].mDesc;
                    if (string.Compare(aTypeName, desc, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        aAreaType = (FeatureClass.AreaFeatureClass)(ushort)ii;
                        return true;
                    }
                }
            }
            aAreaType = FeatureClass.AreaFeatureClass.AFC_UNKNOWN;
            return false;
        }

        /// <summary>
        /// Bounds-checked lookup: a class past the end of the list, or one whose slot is null
        /// padding, gets mDefaultAreaTypeInfo.
        /// </summary>
        public static AreaTypeInfo GetAreaTypeInfo(FeatureClass.AreaFeatureClass aType)
        {
            if ((ushort)aType < mAreaTypeInfoList.Count && mAreaTypeInfoList[(int)aType] != null)
                return mAreaTypeInfoList[(int)aType];
            else
                return mDefaultAreaTypeInfo;
        }

        /// <summary>
        /// Same checks as GetAreaTypeInfo, but the fallback is a newly built hollow black brush
        /// with a default pen instead of the shared default entry.
        /// </summary>
        public static AreaStyle GetDefaultAreaStyle(FeatureClass.AreaFeatureClass aType)
        {
            if ((ushort)aType < mAreaTypeInfoList.Count && mAreaTypeInfoList[(int)aType] != null)
                return mAreaTypeInfoList[(int)aType].mStyle;
            else
                return new AreaStyle(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen());
        }

        /// <summary>
        /// Registers a custom type and returns its new class value. The slot is AFC_FIRST_CUSTOM
        /// unless the list already extends past it, in which case the current list length is used,
        /// so custom types are appended one after another. For example, if AFC_FIRST_CUSTOM were
        /// 100 and the list held 70 slots, slots 70 to 99 would be padded with null and the type
        /// stored at 100; the next call would see 101 slots and use 101. The description must not
        /// be empty.
        /// </summary>
        public static FeatureClass.AreaFeatureClass AddAreaType(FeatureArea.AreaTypeInfo aTypeInfo, UIFactory.Font aFont)
        {
            exc.Assert(!string.IsNullOrEmpty(aTypeInfo.mDesc));
            FeatureClass.AreaFeatureClass areaType = FeatureClass.AreaFeatureClass.AFC_FIRST_CUSTOM;
            if (mAreaTypeInfoList.Count > (ushort)areaType)
                areaType = (FeatureClass.AreaFeatureClass)(ushort)mAreaTypeInfoList.Count;

            AddTypeToList((ushort)areaType, ref mAreaTypeInfoList, aTypeInfo);

            return areaType;
        }

        /// <summary>
        /// Area-weighted polygon centroid by the shoelace formula. Each edge adds its cross product
        /// to areaSum, which ends as twice the signed area, and weights the sum of its endpoints by
        /// that cross product; the totals are then divided by 3 * areaSum. The sign of areaSum
        /// cancels out, so clockwise and counter-clockwise rings give the same point. Example,
        /// square (0,0),(2,0),(2,2),(0,2): areaSum 8, both weighted sums 24, centroid (1,1).
        /// </summary>
        public static Point2Dd CalculateCentroid(PolyPoint aPts)
        {
            int numPts = aPts.Count;
            exc.Assert(numPts > 1);

            if (numPts > 1)
            {
                // A closing point equal to the first is dropped, so each distinct vertex is
                // visited once.
                if (aPts[0].Equals(aPts[numPts - 1]))
                {
                    numPts--;
                }
            }

            double centroidX = 0;
            double centroidY = 0;
            double crossXY = 0;
            double areaSum = 0;

            // Starts from the last point, so the first pass pairs the last vertex with vertex 0.
            // That pass covers the closing edge, so the loop stops before ii == numPts.
            double startX = aPts[numPts - 1].X;
            double startY = aPts[numPts - 1].Y;
            double nextX = 0;
            double nextY = 0;

            for (int ii = 0; ii < numPts; ii++)
            {
                if (ii == numPts)
                {
                    aPts[0].GetXY(ref nextX, ref nextY);
                }
                else
                {
                    aPts[ii].GetXY(ref nextX, ref nextY);
                }

                crossXY = (startX * nextY) - (nextX * startY);
                areaSum += crossXY;
                centroidX += (nextX + startX) * crossXY;
                centroidY += (nextY + startY) * crossXY;

                startX = nextX;
                startY = nextY;
            }

            // Bounding box of all input points, used as the fallback answer.
            Rectangle2Dd clientBounds = aPts.CalculateBoundingRect();

            // Zero area, as with collinear points or a single distinct point, gives the box
            // centre. For a simple ring the centroid lies inside the box; any result outside it,
            // as a self-crossing ring can produce, is also replaced by the box centre.
            if (0 != areaSum)
            {
                centroidX /= (3 * areaSum);
                centroidY /= (3 * areaSum);

                if (!clientBounds.IsPointInRect(centroidX, centroidY))
                {
                    return clientBounds.Center();
                }
            }
            else
            {
                return clientBounds.Center();
            }

            return new Point2Dd(centroidX, centroidY);
        }

        /// <summary>
        /// Returns the shared list itself, so types added later through AddAreaType are visible
        /// through the returned reference.
        /// </summary>
        public static AreaTypeInfoList GetTypeInfoList()
        {
            return mAreaTypeInfoList;
        }

        /// <summary>
        /// A plain area has no parent area: reaching this version trips the assert, then returns
        /// the area itself.
        /// </summary>
        public virtual FeatureArea GetParentArea()
        {
            exc.Assert(false);
            return this;
        }

        public virtual bool IsIsland()
        { return false; }

        /// <summary>
        /// Priority byte from the table, for example 255 for Ocean and 100 for City Park. This is a
        /// direct index, so the current class needs a table slot.
        /// </summary>
        public override byte GetDrawPriority()
        {
            return mAreaTypeInfoList[(int)GetClassification()].mPriority;
        }

        /// <summary>
        /// Returns the outer ring's vertex list and always succeeds; aFlags is not read and islands
        /// are not included.
        /// </summary>
        public override bool GetVertices(ref VertexList aVertexList, uint aFlags)
        {
            aVertexList = mVertexList;
            return true;
        }

        /// <summary>
        /// Reports an intersection for every rectangle without testing any bounds.
        /// </summary>
        public override bool IntersectsRect(Rectangle2Dd aRect, bool aDoClipTest = false)
        {
            return true;
        }

        public override bool IsClosed()
        {
            return true;
        }

        /// <summary>
        /// Selection hit test in viewport pixels. When the area has vertices, the click is mapped
        /// to world coordinates and must fall inside the area with holes excluded. Any such hit
        /// returns true, with aDistSquared set to the squared pixel distance from the click to the
        /// centroid; aMaxDist is not applied on this path. With no vertices, only the centroid is
        /// tested: a centroid 3 px right and 4 px up from the click gives 25, which passes when
        /// aMaxDist is 5 or more.
        /// </summary>
        public override bool IsFeatureNearSelection(Point2Di aSelectPt, uint aMaxDist, ref uint aDistSquared)
        {
            if (mVertexList.Count() > 0)
            {
                Point2Dd worldPt = new Point2Dd(aSelectPt.X, aSelectPt.Y);
                Map.CoordinateMapper.MapToWorld(ref worldPt);

                if (!IsPointInPoly(worldPt, true))
                    return false;

                Point2Di centroidPt = new Point2Di();
                if (!ProjectNativeToViewport(mCentroid, ref centroidPt))
                    aDistSquared = uint.MaxValue;

                int xDist = centroidPt.X - aSelectPt.X;
                int yDist = centroidPt.Y - aSelectPt.Y;
                aDistSquared = (uint)(xDist * xDist + yDist * yDist);

                return true;
            }
            else
            {
                //Centroid search
                Point2Dd clientCentroid = new Point2Dd(mCentroid);
                Point2Di centroid_pt = new Point2Di();
                if (!ProjectNativeToViewport(clientCentroid, ref centroid_pt))
                    return false;

                int xDist = centroid_pt.X - aSelectPt.X;
                int yDist = centroid_pt.Y - aSelectPt.Y;
                aDistSquared = (uint)(xDist * xDist + yDist * yDist);

                return (aDistSquared <= aMaxDist * aMaxDist);
            }
        }

        /// <summary>
        /// Uses the bounds-checked lookup, so an unregistered class gets the description of
        /// mDefaultAreaTypeInfo.
        /// </summary>
        public override string GetClassificationName()
        {
            return FeatureArea.GetAreaTypeInfo(GetClassification()).mDesc;
        }

        /// <summary>
        /// True for class value zero or AFC_UNKNOWN, judged on the edited class when one is set.
        /// </summary>
        public override bool IsUnknownType()
        {
            FeatureClass.AreaFeatureClass type = GetClassification();
            if ((ushort)type == 0 || type == FeatureClass.AreaFeatureClass.AFC_UNKNOWN)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Draws the area unless it is deleted. The outer ring and each island ring are projected
        /// to viewport pixels and collected into one list, skipping rings that project to nothing;
        /// if no ring remains, nothing is drawn. A selected area is drawn highlighted with vertex
        /// handles and the method returns early, so its islands and label are not drawn. Otherwise
        /// the rings are filled and outlined with the area style, each displayable island then
        /// renders itself, and the label placer is called when a label is needed and a placer was
        /// given.
        /// </summary>
        public override void Render(IGraphicsContext aGC, LabelPlacer aLabelPlacer)
        {
            if (IsDeleted())
                return;

            PointListList2Di viewportPointLists = new PointListList2Di();

            // convert all points to viewport coords
            PolyPoint natPolyPoints = GetPointsNative();
            PointList2Di viewportPolyList = new PointList2Di(natPolyPoints.Count);
            ProjectNativeToViewport(natPolyPoints, viewportPolyList);
            if (!viewportPolyList.IsEmpty())
            {
                viewportPointLists.Add(viewportPolyList);
            }

            // iterate over islands
            for (int ii = 0; ii < mIslands.Count; ii++)
            {
                PolyPoint islNatPolyPoints = mIslands[ii].GetPointsNative();
                PointList2Di islViewportPolyList = new PointList2Di(islNatPolyPoints.Count);
                ProjectNativeToViewport(islNatPolyPoints, islViewportPolyList);
                if (!islViewportPolyList.IsEmpty())
                {
                    viewportPointLists.Add(islViewportPolyList);
                }
            }

            if (viewportPointLists.IsEmpty())
                return;

            if (IsSelected())
            {
                RenderHighlighted(aGC, viewportPointLists);
                return;
            }

            RenderNormal(aGC, viewportPointLists);

            // render islands
            for (int ii = 0; ii < mIslands.Count; ii++)
            {
                if (IsIslandDisplayable(ii))
                {
                    mIslands[ii].Render(aGC, aLabelPlacer);
                }
            }

            if (IsLabelRenderNeeded() && aLabelPlacer != null)
            {
                aLabelPlacer.LabelArea(aGC, this);
            }
        }

        /// <summary>
        /// Public highlight drawing that builds the ring list the same way Render does. It uses a
        /// black hatched fill and a black solid outline of width 1, but unlike the protected
        /// overload it draws no vertex handles.
        /// </summary>
        public override void RenderHighlighted(IGraphicsContext aGC)
        {
            PointListList2Di viewportPointLists = new PointListList2Di();

            // convert all points to viewport coords
            PolyPoint natPolyPoints = GetPointsNative();
            PointList2Di viewportPolyList = new PointList2Di(natPolyPoints.Count);
            ProjectNativeToViewport(natPolyPoints, viewportPolyList);
            if (!viewportPolyList.IsEmpty())
            {
                viewportPointLists.Add(viewportPolyList);
            }

            // iterate over islands
            for (int ii = 0; ii < mIslands.Count; ii++)
            {
                PolyPoint islNatPolyPoints = mIslands[ii].GetPointsNative();
                PointList2Di islViewportPolyList = new PointList2Di(islNatPolyPoints.Count);
                ProjectNativeToViewport(islNatPolyPoints, islViewportPolyList);
                if (!islViewportPolyList.IsEmpty())
                {
                    viewportPointLists.Add(islViewportPolyList);
                }
            }

            if (viewportPointLists.IsEmpty())
                return;

            Color color = Color.Black;

            aGC.SelectPen(new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 1, Color.Black));
            aGC.SelectBrush(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HATCHED, color));
            aGC.PolyPolygon(viewportPointLists);
            aGC.PolyPolyLine(viewportPointLists, true);
        }

        /// <summary>
        /// Moves the area to another overlay; nothing happens when it already belongs to
        /// aNewParent. If the two overlays use different native projections, the points are first
        /// re-projected from global coordinates into the destination projection. If that fails, an
        /// error dialog is shown and the area stays in its old overlay unchanged. Only after that
        /// is the area removed from the old overlay, reparented and added to the new one.
        /// </summary>
        public override void ReassignParent(VectorOverlay aNewParent)
        {
            if (GetParent() != aNewParent)
            {
                Projection thisProj = GetParent().GetNativeProjection();
                Projection destProj = aNewParent.GetNativeProjection();

                if (!thisProj.Equals(destProj))
                {
                    PolyPoint planePoints = GetPointsGlobal();
                    if (!CoordinateTransforms.ProjectPointList(planePoints, CoordinateTransforms.GlobalProjection, destProj))
                    {
                        Map.Instance.ShowMessageDlg(Localization.GetString("core_title_error"), Localization.GetString("core_unable_to_preproject_feature"));
                        return;
                    }

                    SetPoints(planePoints);
                }

                GetParent().RemoveArea(this);

                // GetOriginalLabel and GetOriginalDescription read the parent's string table
                // through mNameIdx and mDescIdx. The texts are therefore captured while the old
                // parent is still attached and written back after base.ReassignParent.
                string label = GetLabel();
                string desc = GetDescription();
                base.ReassignParent(aNewParent);

                SetLabel(label);
                SetDescription(desc);

                aNewParent.AddArea(this);
            }
        }

        /// <summary>
        /// True when the base class reports a change or, when aCheckIslands is set, any island
        /// reports one; the first modified island ends the scan.
        /// </summary>
        public override bool IsModified(bool aCheckIslands = true)
        {
            if (base.IsModified())
            {
                return true;
            }

            if (aCheckIslands)
            {
                for (int ii = 0; ii < mIslands.Count; ii++)
                {
                    if (mIslands[ii].IsModified())
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a new default font, whatever the type.
        /// </summary>
        public static UIFactory.Font GetLabelFont(FeatureClass.AreaFeatureClass aType)
        {
            return new UIFactory.Font();
        }

        /// <summary>
        /// Static counterpart of the instance GetDefaultDescription. It indexes the list directly,
        /// so aType needs a non-null slot.
        /// </summary>
        public static string GetDefaultDescription(FeatureClass.AreaFeatureClass aType)
        {
            return mAreaTypeInfoList[(int)aType].mDesc;
        }

        /// <summary>
        /// Appends every registered class, in ascending value order, to the caller's list without
        /// clearing the list first; null padding slots are skipped.
        /// </summary>
        public static void GetFeatureTypes(List<FeatureClass.AreaFeatureClass> aTypes)
        {
            for (int ii = 0; ii < mAreaTypeInfoList.Count; ii++)
            {
                if (mAreaTypeInfoList[ii] != null)
                    aTypes.Add((FeatureClass.AreaFeatureClass)(ushort)ii);
            }
        }

        /// <summary>
        /// Grows the list with null slots up to and including index aType, then stores the info
        /// there. For example, a 3-slot list with aType 5 gains slots 3, 4 and 5 before slot 5 is
        /// filled; if aType is already below the length, no padding is added. The first assert
        /// rejects registering the same slot twice, and the second catches a null aTypeInfo.
        /// </summary>
        private static void AddTypeToList(ushort aType, ref AreaTypeInfoList aTypeInfoList, AreaTypeInfo aTypeInfo)
        {
            for (int ii = aTypeInfoList.Count; ii <= aType; ii++)
                aTypeInfoList.Add(null);

            exc.Assert(aTypeInfoList[aType] == null);
            aTypeInfoList[aType] = aTypeInfo;
            exc.Assert(aTypeInfoList[aType] != null);
        }

        /// <summary>
        /// Selects the style's brush and pen into the context. It fills only when the brush is not
        /// hollow and outlines the closed rings only when the pen style is not NULL, so a hollow
        /// brush with a NULL pen draws nothing.
        /// </summary>
        protected void RenderNormal(IGraphicsContext aGC, PointListList2Di aViewportPointLists)
        {
            AreaStyle style = GetAreaStyle();

            aGC.SelectBrush(style.Item1);
            aGC.SelectPen(style.Item2);

            if (style.Item1.Style() != UIFactory.Brush.BrushStyle.BS_HOLLOW)
                aGC.PolyPolygon(aViewportPointLists);

            if (UIFactory.Pen.PenStyle.NULL != style.Item2.Style())
                aGC.PolyPolyLine(aViewportPointLists, true);
        }

        /// <summary>
        /// Selected look: a black hatched fill and a black solid outline of width 1, then solid
        /// handle icons at each ring's vertices.
        /// </summary>
        protected void RenderHighlighted(IGraphicsContext aGC, PointListList2Di aViewportPointLists)
        {
            Color color = Color.Black;
            aGC.SelectPen(new UIFactory.Pen(UIFactory.Pen.PenStyle.PS_SOLID, 1, Color.Black));
            aGC.SelectBrush(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HATCHED, color));
            aGC.PolyPolygon(aViewportPointLists);
            aGC.PolyPolyLine(aViewportPointLists, true);

            for (int ii = 0; ii < aViewportPointLists.Count; ii++)
            {
                RenderVertices(aGC, aViewportPointLists[ii], (byte)HandleIcons.Solid, false);
            }
        }

        public class IslandList : ListEx<FeatureArea>
        {
            public IslandList()
                : base()
            { }

            public IslandList(int aCapacity)
                : base(aCapacity)
            { }
        }

        /// <summary>
        /// One row of the type table: the draw priority byte, the default style, and the
        /// description that GetTypeByName compares against. The fields are public and can be
        /// changed after registration.
        /// </summary>
        public class AreaTypeInfo
        {
            public AreaTypeInfo(byte aPriority, AreaStyle aStyle, string aDesc)
            {
                mPriority = aPriority;
                mDesc = aDesc;
                mStyle = aStyle;
            }

            public string mDesc;
            public byte mPriority;
            public AreaStyle mStyle;
        }

        public class AreaTypeInfoList : ListEx<AreaTypeInfo>
        {
            public AreaTypeInfoList()
                : base()
            { }

            public AreaTypeInfoList(int aCapacity)
                : base(aCapacity)
            { }
        }

        /// <summary>
        /// Fill brush in Item1 and outline pen in Item2. The parameterless form gives a hollow
        /// black brush with a default pen, the same as the fallback in GetDefaultAreaStyle.
        /// </summary>
        public class AreaStyle : Tuple<UIFactory.Brush, UIFactory.Pen>
        {
            public AreaStyle()
                : base(new UIFactory.Brush(UIFactory.Brush.BrushStyle.BS_HOLLOW, Color.Black), new UIFactory.Pen())
            { }

            /// <summary>
            /// Builds a new brush and pen from the other style's, so the copy does not share those
            /// objects with the original.
            /// </summary>
            public AreaStyle(AreaStyle aOther)
                : base(new UIFactory.Brush(aOther.Item1), new UIFactory.Pen(aOther.Item2))
            { }

            public AreaStyle(UIFactory.Brush aBrush, UIFactory.Pen aPen)
                : base(aBrush, aPen)
            { }

            /// <summary>
            /// Equal when both the brush and the pen compare equal by their own Equals; null gives
            /// false. This is an overload, so it is chosen only when the argument's static type is
            /// AreaStyle; calls made through object use Tuple's Equals.
            /// </summary>
            public bool Equals(AreaStyle aStyle)
            {
                if (aStyle == null)
                    return false;

                if (Item1.Equals(aStyle.Item1) && Item2.Equals(aStyle.Item2))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Its constructor fills mAreaTypeInfoList from mAreaTypeInfoTable, placing each entry at
        /// the slot equal to its enum value.
        /// </summary>
        private class AreaTypeInfoListHelper
        {
            public AreaTypeInfoListHelper()
            {
                mAreaTypeInfoList = new AreaTypeInfoList();

                foreach (AreaTypeInfoEntry entry in mAreaTypeInfoTable)
                    AddTypeToList((ushort)entry.Item1, ref mAreaTypeInfoList, entry.Item2);
            }
        }

        /// <summary>
        /// Pairs a classification in Item1 with its type info in Item2 for the seed table.
        /// </summary>
        private class AreaTypeInfoEntry : Tuple<FeatureClass.AreaFeatureClass, AreaTypeInfo>
        {
            public AreaTypeInfoEntry(FeatureClass.AreaFeatureClass aClass, AreaTypeInfo aInfo)
                : base(aClass, aInfo)
            { }
        }
    }
}
