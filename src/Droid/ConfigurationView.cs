/*
 * Shows the app's settings as a scrolling list inside a popup window and writes each change
 * straight into the shared WelvaZo.Core.Map.Configuration as the user makes it. The nested
 * SettingAdapter builds an ordered list of rows, each tagged with a RowContent and a view type. It
 * reads the live configuration whenever a row is bound, so after writing a value a handler only
 * calls NotifyDataSetChanged. A tap reaches OnSettingClicked, which dispatches on the row's tag to
 * a handler that toggles a flag or opens a picker, menu or numeric dialog. That dialog's
 * completion callback writes the value and pushes it to the main view or activity.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace WelvaZo.Droid
{
    /// <summary>
    /// Popup that owns only the list adapter and the layout root. Every setting value lives in the
    /// core configuration, so each new instance builds its rows from whatever the configuration
    /// holds at that moment. Nested pickers and dialogs are shown as separate popups, and their
    /// callbacks come back to the private handlers below.
    /// </summary>
    public class ConfigurationView : PopupWindow
    {
        // private types ***********************************************************

        private enum ItemViewType
        {
            /// <summary>
            /// These values are used directly as Android view type numbers through GetItemViewType,
            /// from 0 for Header to 4 for Text. NumTypes (5) is returned as ViewTypeCount, so it
            /// must stay last. A new row layout goes before it and needs both an inflate case and a
            /// binding case in GetView.
            /// </summary>
            Header,
            Check,
            CheckDetail,
            Color,
            Text,
            /// <summary>
            /// Counter only, never assigned to a row; GetView's switches send it to the assert
            /// branch.
            /// </summary>
            NumTypes
        }

        /// <summary>
        /// One tag per kind of row. The adapter switches on it to fill a row, and OnSettingClicked
        /// switches on it to handle a tap, so a row's position in the list never identifies the
        /// setting. The header tags and RestoreDefaults have no value lookups, and the headers also
        /// have no tap handler, so tapping a header does nothing.
        /// </summary>
        private enum RowContent
        {
            ProModuleHeader,
            /// <summary>
            /// Only one of ProModulePurchase and ProModuleRegistration is in the list at a time;
            /// LoadDataItems picks one by ProModule.IsRegistered, and the completion handlers
            /// reload the list when that state flips.
            /// </summary>
            ProModulePurchase,
            ProModuleRegistration,
            DisplayHeader,
            BackgroundColor,
            MapOrientation,
            ShowFilename,
            ShowCoordinates,
            ShowCoordinatesInProjUnits,
            CoordinateInfoViewLocation,
            CoordinateFormat,
            MapViewLinearUnits,
            ShowScale,
            ScaleViewLocation,
            ShowCompass,
            CompassViewLocation,
            ShowShortcutBar,
            ShortcutItems,
            GpsLocationSymbol,
            Crosshair,
            ShowFeatureLabels,
            ShaderHeader,
            ShaderName,
            EnableHillShading,
            DisplayShaderWaterLevel,
            ShaderWaterLevel,
            GpsHeader,
            /// <summary>
            /// EnableGpsAsNeeded and AlwaysShowGpsInfo are kept from being on together: turning
            /// either one on through its confirm handler first turns the other one off.
            /// </summary>
            EnableGpsAsNeeded,
            BestGpsAccuracy,
            ShowGpsAccuracy,
            GpsHorzAccThreshold,
            GpsDiffAgeThreshold,
            AlwaysShowGpsInfo,
            ShowDistBearing,
            GpsAutoDistance,
            GpsAutoTime,
            GpsAutoSimultaneousTap,
            DefaultGpsPointType,
            DefaultGpsLineType,
            DefaultGpsAreaType,
            GpsAutoSound,
            GpsAveMinHorzAccuracy,
            GpsAveShowDataPoints,
            GpsPoleHeightMeter,
            DigitizerHeader,
            AddIndexAttribute,
            AddTimestampAttribute,
            AddGpsAttributes,
            AddCoordBoundsAttributes,
            SaveAttachedCameraImages,
            NotationEditorAutoCap,
            NotationEditorAutoCorrect,
            AttachedAudioFormat,
            MiscHeader,
            Projection,
            /// <summary>
            /// Listed only when MainActivity reports scoped storage, so on other devices the rows
            /// after it sit one position higher.
            /// </summary>
            MapFolder,
            KeepAwake,
            ErrorLogLevel,
            EnableDeviceDiscovery,
            EnableAutoSave,
            Permissions,
            TrackUsage,
            /// <summary>
            /// A Text row with no case in GetOptionValue, so its second line is empty; tapping it
            /// asks for confirmation before anything is reset.
            /// </summary>
            RestoreDefaults
        }

        /// <summary>
        /// Describes one row in the settings list: label, optional detail line, setting tag and
        /// layout type. Values are fixed when LoadDataItems runs. The checked state and value text
        /// are not stored here; GetView reads them from configuration on every bind, which is why a
        /// notify is enough after a setting changes.
        /// </summary>
        private struct ItemData
        {
            public string mLabel;

            /// <summary>
            /// Holds text only for CheckDetail rows; every other row passes an empty string, and
            /// Text rows get their second line from GetOptionValue at bind time instead.
            /// </summary>
            public string mDetail;

            public RowContent mRowContent;

            /// <summary>
            /// Decides both which layout GetView inflates and which binding branch fills it, and is
            /// returned as the Android view type.
            /// </summary>
            public ItemViewType mViewType;

            public ItemData(string aLabel, string aDetail, RowContent aRowContent, ItemViewType aViewType)
            {
                mLabel = aLabel;
                mDetail = aDetail;
                mRowContent = aRowContent;
                mViewType = aViewType;
            }
        }

        /// <summary>
        /// Adapter over mItems. The row set is built in the constructor and rebuilt only by
        /// ReloadDataItems. Everything a row shows beyond its label is fetched from configuration
        /// each time the ListView asks for the row. The description helpers are public so the menu
        /// handlers can label their choices with the same text the rows show.
        /// </summary>
        private class SettingAdapter : BaseAdapter<ItemData>
        {
            // constructors ********************************************************

            public SettingAdapter()
            {
                // The list must exist before LoadDataItems runs, since that method clears it and
                // appends every row.
                mItems = new List<ItemData>();

                LoadDataItems();
            }

            // public methods ******************************************************

            public void ReloadDataItems()
            {
                // Rebuilds the rows when the set of rows itself changes, as when the pro module
                // row swaps between purchase and registration. NotifyDataSetChanged then makes the
                // ListView rebind against the new positions. A plain value change needs only the
                // notify step, not a rebuild.
                LoadDataItems();

                NotifyDataSetChanged();
            }

            /// <summary>
            /// Turns an orientation into localized text. OnMapOrientation uses it to label the menu
            /// entries, so the menu and the row show the same wording. Three values are handled;
            /// anything else trips the assert and yields an empty string.
            /// </summary>
            public string GetMapOrientationDescription(WelvaZo.Core.Configuration.Orientation aOrientation)
            {
                switch (aOrientation)
                {
                    case WelvaZo.Core.Configuration.Orientation.Unspecified: return global::WelvaZo.Core.Localization.GetString("rotate_north_up");
                    case WelvaZo.Core.Configuration.Orientation.Landscape: return global::WelvaZo.Core.Localization.GetString("fixed_landscape");
                    case WelvaZo.Core.Configuration.Orientation.Portrait: return global::WelvaZo.Core.Localization.GetString("fixed_portrait");
                }

                WelvaZo.Core.exc.Assert(false);
                return "";
            }

            /// <summary>
            /// Shared by the coordinate info, scale and compass location rows. Six screen positions
            /// are handled; any other value trips the assert and returns an empty string.
            /// </summary>
            public string GetViewLocationDescription(WelvaZo.Core.Configuration.ViewLocation aLocation)
            {
                switch (aLocation)
                {
                    case WelvaZo.Core.Configuration.ViewLocation.TopLeft: return global::WelvaZo.Core.Localization.GetString("top_left");
                    case WelvaZo.Core.Configuration.ViewLocation.TopCenter: return global::WelvaZo.Core.Localization.GetString("top_center");
                    case WelvaZo.Core.Configuration.ViewLocation.TopRight: return global::WelvaZo.Core.Localization.GetString("top_right");
                    case WelvaZo.Core.Configuration.ViewLocation.BottomLeft: return global::WelvaZo.Core.Localization.GetString("bottom_left");
                    case WelvaZo.Core.Configuration.ViewLocation.BottomCenter: return global::WelvaZo.Core.Localization.GetString("bottom_center");
                    case WelvaZo.Core.Configuration.ViewLocation.BottomRight: return global::WelvaZo.Core.Localization.GetString("bottom_right");
                }

                WelvaZo.Core.exc.Assert(false);
                return "";
            }

            /// <summary>
            /// Joins the localized names of the enabled shortcuts in a fixed order: advanced GPS,
            /// zoom, pan. For example, with advanced GPS off and zoom and pan on, the result is the
            /// zoom text, a comma and space, then the pan text.
            /// </summary>
            public string GetShortcutItemsDescription()
            {
                string items = "";

                if (WelvaZo.Core.Map.Configuration.ShowAdvGpsShortcut)
                    items = global::WelvaZo.Core.Localization.GetString("advanced_gps");

                if (WelvaZo.Core.Map.Configuration.ShowZoomShortcut)
                {
                    // The separator is added only when something is already in the string, so a
                    // single enabled shortcut appears without a leading comma.
                    if (!string.IsNullOrEmpty(items))
                        items += ", ";
                    items += global::WelvaZo.Core.Localization.GetString("zoom");
                }

                if (WelvaZo.Core.Map.Configuration.ShowPanShortcut)
                {
                    if (!string.IsNullOrEmpty(items))
                        items += ", ";
                    items += global::WelvaZo.Core.Localization.GetString("pan");
                }

                // With all three shortcuts off the string is still empty here and is replaced by
                // the localized word for none.
                if (string.IsNullOrEmpty(items))
                    items = global::WelvaZo.Core.Localization.GetString("none");

                return items;
            }

            /// <summary>
            /// Returns a literal pattern that shows the shape of each format rather than a
            /// localized name. The high-precision variants differ only in digit count: 8 decimal
            /// places against 5 for the decimal forms, and 4 against 2 decimals on the seconds for
            /// the DMS forms. OnCoordinateFormat uses the same text for its menu entries.
            /// </summary>
            public string GetCoordinateFormatDescription(WelvaZo.Core.Configuration.DegreeFormat aFormat)
            {
                switch (aFormat)
                {
                    case WelvaZo.Core.Configuration.DegreeFormat.DegreeHemishpere:
                        return "d.ddddd h";

                    case WelvaZo.Core.Configuration.DegreeFormat.DMSHemisphere:
                        // The degree symbol comes from StringUtils, so the DMS patterns use the
                        // same character as other coordinate text in the app.
                        return "d" + global::WelvaZo.Core.StringUtils.DegreeSymbol + " mm' ss.ss\"";

                    case WelvaZo.Core.Configuration.DegreeFormat.HighPrecisionDegreeHemishpere:
                        return "d.dddddddd h";

                    case WelvaZo.Core.Configuration.DegreeFormat.HighPrecisionDMSHemisphereHigh:
                        return "d" + global::WelvaZo.Core.StringUtils.DegreeSymbol + " mm' ss.ssss\"";
                }

                WelvaZo.Core.exc.Assert(false);

                return "";
            }

            /// <summary>
            /// Two units are handled and their text is returned as fixed literals; any other value
            /// trips the assert and gives an empty string.
            /// </summary>
            public string GetMapViewLinearUnitsDescription(WelvaZo.Core.Configuration.LinearUnits aUnits)
            {
                switch (aUnits)
                {
                    case WelvaZo.Core.Configuration.LinearUnits.Meters:
                        return "Meters";

                    case WelvaZo.Core.Configuration.LinearUnits.Feet:
                        return "Feet";
                }

                WelvaZo.Core.exc.Assert(false);

                return "";
            }

            /// <summary>
            /// Five levels from Failure to Debug, each mapped to its own localized key; the same
            /// text labels the entries of the error log level menu.
            /// </summary>
            public string GetLogLevelDescription(WelvaZo.Core.Configuration.LogLevel aLevel)
            {
                switch (aLevel)
                {
                    case WelvaZo.Core.Configuration.LogLevel.Failure:
                        return global::WelvaZo.Core.Localization.GetString("log_level_0_failure");

                    case WelvaZo.Core.Configuration.LogLevel.Error:
                        return global::WelvaZo.Core.Localization.GetString("log_level_1_error");

                    case WelvaZo.Core.Configuration.LogLevel.Warning:
                        return global::WelvaZo.Core.Localization.GetString("log_level_2_warning");

                    case WelvaZo.Core.Configuration.LogLevel.Information:
                        return global::WelvaZo.Core.Localization.GetString("log_level_3_information");

                    case WelvaZo.Core.Configuration.LogLevel.Debug:
                        return global::WelvaZo.Core.Localization.GetString("log_level_4_debug");
                }

                WelvaZo.Core.exc.Assert(false);

                return "";
            }

            /// <summary>
            /// Converts the persisted shader name stored in configuration into the display name, by
            /// delegating to RasterOverlay.
            /// </summary>
            public string GetShaderDisplayName(string aShaderPersistName)
            {
                return global::WelvaZo.Core.RasterOverlay.GetShaderDisplayName(aShaderPersistName);
            }
            
            // Overrides of base methods *******************************************

            public override long GetItemId(int aPosition)
            {
                // The position is used as the ID, so a row's ID changes whenever ReloadDataItems
                // adds or removes a row above it.
                return aPosition;
            }

            public override ItemData this[int aPosition]
            {
                get
                {
                    // OnSettingClicked reads rows through this indexer with the ListView position,
                    // which is only valid against the current mItems.
                    return mItems[aPosition];
                }
            }

            public override int Count
            {
                get
                {
                    return mItems.Count;
                }
            }

            public override int ViewTypeCount
            {
                get
                {
                    // Evaluates to 5, one per layout type, so the ListView keeps separate
                    // recycling pools for headers, checks, check-with-detail, color and text rows.
                    return (int) ItemViewType.NumTypes;
                }
            }

            public override int GetItemViewType(int aPosition)
            {
                // Because the ListView recycles by this value, aConvertView in GetView is either
                // null or a view of the same layout, which lets GetView skip checking the layout
                // before binding.
                return (int) mItems[aPosition].mViewType;
            }

            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                // The row data is a struct, so this is a copy; GetView only reads it.
                ItemData lItemData = mItems[aPosition];

                View lView = aConvertView;
                // Inflation happens only when nothing was recycled. The binding switch below runs
                // in both cases, so every widget a row type shows must be set there; otherwise a
                // recycled row would keep the previous row's text or check state.
                if (lView == null)
                {
                    // The inflater comes from the activity instance, since the adapter holds no
                    // context of its own.
                    LayoutInflater lInflator = (LayoutInflater) MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    WelvaZo.Core.exc.Assert(lInflator != null);

                    switch ((ItemViewType)GetItemViewType(aPosition))
                    {
                        case ItemViewType.Header: lView = lInflator.Inflate(global::WelvaZo.Droid.Resource.Layout.ListItemHeader, null); break;
                        case ItemViewType.Check: lView = lInflator.Inflate(global::WelvaZo.Droid.Resource.Layout.ListItemCheck, null); break;
                        case ItemViewType.CheckDetail: lView = lInflator.Inflate(global::WelvaZo.Droid.Resource.Layout.ListItemCheckDetail, null); break;
                        case ItemViewType.Color: lView = lInflator.Inflate(global::WelvaZo.Droid.Resource.Layout.ListItemColor, null); break;
                        case ItemViewType.Text: lView = lInflator.Inflate(global::WelvaZo.Droid.Resource.Layout.ListItemText, null); break;

                        default:
                            WelvaZo.Core.exc.Assert(false);
                            break;
                    }
                }

                // The binding step fills the widgets by view type, reading current values through
                // IsOptionEnabled, GetOptionColor or GetOptionValue as the row type needs.
                switch ((ItemViewType) GetItemViewType(aPosition))
                {
                    case ItemViewType.Header:
                        {
                            TextView lText = lView.FindViewById<TextView>(Resource.Id.text);
                            // Header rows take their colors from the palette on every bind, so a
                            // recycled header always matches the current palette.
                            lText.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
                            lText.SetTextColor(AppPalette.ViewListHeaderText);
                            lText.Text = lItemData.mLabel;
                        }
                        break;

                    case ItemViewType.Check:
                        {
                            CheckedTextView lText = lView.FindViewById<CheckedTextView>(Resource.Id.check_item);
                            lText.SetTextColor(AppPalette.ViewListEnabledText);
                            lText.Text = lItemData.mLabel;
                            // The check mark reflects the live configuration flag, so after a
                            // handler flips a flag and notifies, this bind is what shows the new
                            // state.
                            lText.Checked = IsOptionEnabled(lItemData.mRowContent);
                        }
                        break;

                    case ItemViewType.CheckDetail:
                        {
                            CheckedTextView lText = lView.FindViewById<CheckedTextView>(Resource.Id.check_item);
                            lText.SetTextColor(AppPalette.ViewListEnabledText);
                            lText.Text = lItemData.mLabel;
                            // The same check binding as the Check branch, plus the fixed detail
                            // text below.
                            lText.Checked = IsOptionEnabled(lItemData.mRowContent);

                            TextView lDetail = lView.FindViewById<TextView>(Resource.Id.detail);
                            lDetail.SetTextColor(AppPalette.ViewListEnabledText);
                            lDetail.Text = lItemData.mDetail;
                        }
                        break;

                    case ItemViewType.Color:
                        {
                            TextView lText = lView.FindViewById<TextView>(Resource.Id.text);
                            lText.SetTextColor(AppPalette.ViewListEnabledText);
                            lText.Text = lItemData.mLabel;

                            FrameLayout lFrame = lView.FindViewById<FrameLayout>(Resource.Id.frame);
                            // The frame behind the swatch is set to black. The swatch itself gets
                            // the configured color from its R, G and B parts only, through
                            // Color.Rgb, which always produces an opaque color.
                            lFrame.SetBackgroundColor(Android.Graphics.Color.Black);

                            View lSubView = lView.FindViewById<View>(Resource.Id.color_view);
                            WelvaZo.Core.Color lMapColor = GetOptionColor(lItemData.mRowContent);
                            lSubView.SetBackgroundColor(Android.Graphics.Color.Rgb(lMapColor.R, lMapColor.G, lMapColor.B));
                        }
                        break;

                    case ItemViewType.Text:
                        {
                            TextView lText = lView.FindViewById<TextView>(Resource.Id.text);
                            lText.SetTextColor(AppPalette.ViewListEnabledText);
                            lText.Text = lItemData.mLabel;

                            // The same local variable is reused for the second TextView, which
                            // shows the setting's current value.
                            lText = lView.FindViewById<TextView>(Resource.Id.detail);
                            lText.SetTextColor(AppPalette.ViewListEnabledText);
                            // For example, a horizontal accuracy threshold of 5 appears here as "5
                            // m".
                            lText.Text = GetOptionValue(lItemData.mRowContent);
                        }
                        break;

                    default:
                        WelvaZo.Core.exc.Assert(false);
                        break;
                }

                return lView;
            }

            // Helpers *************************************************************

            private bool IsOptionEnabled(RowContent aRowContent)
            {
                // Reads the current flag for a Check or CheckDetail row. Each tag that
                // LoadDataItems pairs with those view types has a case here. A new checkbox row
                // needs one too; without it the assert fires and the box shows unchecked.
                bool lIsEnabled = false;

                switch (aRowContent)
                {
                    case RowContent.ShowFilename: lIsEnabled = WelvaZo.Core.Map.Configuration.ShowFilename; break;
                    case RowContent.ShowCoordinates: lIsEnabled = WelvaZo.Core.Map.Configuration.ShowCoordinates; break;
                    case RowContent.ShowCoordinatesInProjUnits: lIsEnabled = WelvaZo.Core.Map.Configuration.ShowCoordinatesInProjUnits; break;
                    case RowContent.ShowScale: lIsEnabled = WelvaZo.Core.Map.Configuration.ShowScale; break;
                    case RowContent.ShowCompass: lIsEnabled = WelvaZo.Core.Map.Configuration.ShowCompass; break;
                    case RowContent.ShowShortcutBar: lIsEnabled = WelvaZo.Core.Map.Configuration.ShowShortcutBar; break;
                    case RowContent.ShowFeatureLabels: lIsEnabled = WelvaZo.Core.Map.Configuration.ShowFeatureLabels; break;
                    case RowContent.EnableHillShading: lIsEnabled = WelvaZo.Core.Map.Configuration.EnableHillShading; break;
                    case RowContent.DisplayShaderWaterLevel: lIsEnabled = WelvaZo.Core.Map.Configuration.DisplayShaderWaterLevel; break;
                    case RowContent.EnableGpsAsNeeded: lIsEnabled = WelvaZo.Core.Map.Configuration.EnableGpsAsNeeded; break;
                    case RowContent.BestGpsAccuracy: lIsEnabled = WelvaZo.Core.Map.Configuration.BestGpsAccuracy; break;
                    case RowContent.ShowGpsAccuracy: lIsEnabled = WelvaZo.Core.Map.Configuration.ShowGpsAccuracy; break;
                    case RowContent.AlwaysShowGpsInfo: lIsEnabled = WelvaZo.Core.Map.Configuration.AlwaysShowGpsInfo; break;
                    case RowContent.ShowDistBearing: lIsEnabled = WelvaZo.Core.Map.Configuration.ShowDistBearing; break;
                    case RowContent.GpsAutoSimultaneousTap: lIsEnabled = WelvaZo.Core.Map.Configuration.GpsAutoSimultaneousTap; break;
                    case RowContent.GpsAveShowDataPoints: lIsEnabled = WelvaZo.Core.Map.Configuration.GpsAveShowDataPoints; break;
                    case RowContent.AddIndexAttribute: lIsEnabled = WelvaZo.Core.Map.Configuration.AddIndexAttribute; break;
                    case RowContent.AddTimestampAttribute: lIsEnabled = WelvaZo.Core.Map.Configuration.AddTimestampAttribute; break;
                    case RowContent.AddGpsAttributes: lIsEnabled = WelvaZo.Core.Map.Configuration.AddGpsAttributes; break;
                    case RowContent.AddCoordBoundsAttributes: lIsEnabled = WelvaZo.Core.Map.Configuration.AddCoordBoundsAttributes; break;
                    case RowContent.SaveAttachedCameraImages: lIsEnabled = WelvaZo.Core.Map.Configuration.SaveAttachedCameraImages; break;
                    case RowContent.NotationEditorAutoCap: lIsEnabled = WelvaZo.Core.Map.Configuration.NotationEditorAutoCap; break;
                    case RowContent.NotationEditorAutoCorrect: lIsEnabled = WelvaZo.Core.Map.Configuration.NotationEditorAutoCorrect; break;
                    case RowContent.KeepAwake: lIsEnabled = WelvaZo.Core.Map.Configuration.KeepAwake; break;
                    case RowContent.EnableDeviceDiscovery: lIsEnabled = WelvaZo.Core.Map.Configuration.EnableDeviceDiscovery; break;
                    case RowContent.EnableAutoSave: lIsEnabled = WelvaZo.Core.Map.Configuration.EnableAutoSave; break;
                    case RowContent.TrackUsage: lIsEnabled = WelvaZo.Core.Map.Configuration.TrackUsage; break;

                    default:
                        WelvaZo.Core.exc.Assert(false);
                        break;
                }

                return lIsEnabled;
            }

            /// <summary>
            /// Builds the second line of a Text row from live configuration. Tags without a case,
            /// such as RestoreDefaults, leave string.Empty in place without asserting, unlike the
            /// other lookups in this adapter.
            /// </summary>
            private string GetOptionValue(RowContent aRowContent)
            {
                string lValue = string.Empty;

                switch (aRowContent)
                {
                    // The pro module rows show fixed localized text rather than a stored value.
                    case RowContent.ProModulePurchase: lValue = global::WelvaZo.Core.Localization.GetString("purchase_pm_detail"); break;
                    case RowContent.ProModuleRegistration: lValue = global::WelvaZo.Core.Localization.GetString("registered"); break;

                    // The enum-valued rows go through the public description helpers, so the row
                    // wording matches the labels in the menus that change them.
                    case RowContent.MapOrientation: lValue = GetMapOrientationDescription(WelvaZo.Core.Map.Configuration.MapOrientation); break;
                    case RowContent.CoordinateInfoViewLocation: lValue = GetViewLocationDescription(WelvaZo.Core.Map.Configuration.CoordinateInfoViewLocation); break;
                    case RowContent.CoordinateFormat: lValue = GetCoordinateFormatDescription(WelvaZo.Core.Map.Configuration.LatLonFormat); break;
                    case RowContent.MapViewLinearUnits: lValue = GetMapViewLinearUnitsDescription(WelvaZo.Core.Map.Configuration.MapViewLinearUnits); break;
                    case RowContent.ScaleViewLocation: lValue = GetViewLocationDescription(WelvaZo.Core.Map.Configuration.ScaleViewLocation); break;
                    case RowContent.CompassViewLocation: lValue = GetViewLocationDescription(WelvaZo.Core.Map.Configuration.CompassViewLocation); break;
                    case RowContent.ShortcutItems: lValue = GetShortcutItemsDescription(); break;
                    case RowContent.GpsLocationSymbol: lValue = GpsLocationViewOverlay.GetSymbolDisplayName(WelvaZo.Core.Map.Configuration.GpsLocationSymbolFilename); break;
                    case RowContent.Crosshair: lValue = CrosshairViewOverlay.GetCrosshairDisplayName(WelvaZo.Core.Map.Configuration.CrosshairFilename); break;

                    case RowContent.ShaderName: lValue = GetShaderDisplayName(WelvaZo.Core.Map.Configuration.ShaderName); break;
                    // Numbers use their default ToString under the current culture plus a unit
                    // suffix; for example, a water level of 12.5 shows as "12.5 m", or with a
                    // decimal comma in locales that use one.
                    case RowContent.ShaderWaterLevel: lValue = WelvaZo.Core.Map.Configuration.ShaderWaterLevel.ToString() + " m"; break;

                    case RowContent.GpsHorzAccThreshold: lValue = WelvaZo.Core.Map.Configuration.GpsHorzAccThresholdMeter.ToString() + " m"; break;
                    case RowContent.GpsDiffAgeThreshold: lValue = WelvaZo.Core.Map.Configuration.GpsDiffAgeThresholdSec.ToString() + " sec"; break;
                    case RowContent.GpsAutoDistance: lValue = WelvaZo.Core.Map.Configuration.GpsAutoDistanceMeter.ToString() + " m"; break;
                    // Both the time interval and the differential age threshold are shown in whole
                    // seconds, since their handlers store them as uint.
                    case RowContent.GpsAutoTime: lValue = WelvaZo.Core.Map.Configuration.GpsAutoTimeSec.ToString() + " sec"; break;
                    case RowContent.DefaultGpsPointType: lValue = WelvaZo.Core.FeaturePoint.GetDefaultDescription(WelvaZo.Core.Map.Configuration.DefaultGpsPointType); break;
                    case RowContent.DefaultGpsLineType: lValue = WelvaZo.Core.FeatureLine.GetDefaultDescription(WelvaZo.Core.Map.Configuration.DefaultGpsLineType); break;
                    case RowContent.DefaultGpsAreaType: lValue = WelvaZo.Core.FeatureArea.GetDefaultDescription(WelvaZo.Core.Map.Configuration.DefaultGpsAreaType); break;
                    case RowContent.GpsAutoSound: lValue = WelvaZo.Core.AudioUtils.GetGpsSoundFileDisplayName(WelvaZo.Core.Map.Configuration.GpsAutoSoundFilename); break;
                    case RowContent.GpsAveMinHorzAccuracy: lValue = WelvaZo.Core.Map.Configuration.GpsAveMinHorzAccMeter.ToString()  + " m"; break;
                    // The "0.00" format always gives two decimals, so a pole height of 1.5 shows
                    // as "1.50 m". This matches the two-decimal rounding applied when the value is
                    // saved.
                    case RowContent.GpsPoleHeightMeter: lValue = string.Format("{0:0.00} m", WelvaZo.Core.Map.Configuration.GpsPoleHeightMeter); break;

                    case RowContent.AttachedAudioFormat: lValue = global::WelvaZo.Droid.FeatureEditAttachedAudioView.GetAttachedAudioFormatDesc(WelvaZo.Core.Map.Configuration.AttachedAudioFormat); break;

                    case RowContent.ErrorLogLevel: lValue = GetLogLevelDescription(WelvaZo.Core.Map.Configuration.ErrorLogLevel); break;
                    // A null global projection shows the localized "undefined" text. A mesh-based
                    // projection's short name is wrapped in a localized format string; any other
                    // projection shows its short name as is.
                    case RowContent.Projection:
                        if (WelvaZo.Core.CoordinateTransforms.GlobalProjection != null)
                        {
                            lValue = (WelvaZo.Core.CoordinateTransforms.GlobalProjection.IsMeshBasedProjection()) ? string.Format(global::WelvaZo.Core.Localization.GetString("fmt_mesh_based"), WelvaZo.Core.CoordinateTransforms.GlobalProjection.GetShortName()) : WelvaZo.Core.CoordinateTransforms.GlobalProjection.GetShortName();
                        }
                        else
                        {
                            lValue = global::WelvaZo.Core.Localization.GetString("undefined");
                        }
                        break;
                    // Shows the stored map directory path itself; this row exists only on
                    // scoped-storage devices.
                    case RowContent.MapFolder: lValue = global::WelvaZo.Core.Map.Configuration.AndroidMapDirectory; break;
                    case RowContent.Permissions: lValue = global::WelvaZo.Core.Localization.GetString("update_app_permissions"); break;
                }

                return lValue;
            }

            /// <summary>
            /// Only BackgroundColor has a stored color; any other tag falls back to black, which is
            /// what a Color row would show if a new tag were added without a case.
            /// </summary>
            private WelvaZo.Core.Color GetOptionColor(RowContent aRowContent)
            {
                switch (aRowContent)
                {
                    case RowContent.BackgroundColor: return WelvaZo.Core.Map.Configuration.BackgroundColor;
                }

                return WelvaZo.Core.Color.Black;
            }

            /// <summary>
            /// The order of the Add calls is the display order. The method clears the list first,
            /// so calling it again through ReloadDataItems replaces the rows instead of appending
            /// duplicates.
            /// </summary>
            private void LoadDataItems()
            {
                mItems.Clear();

                mItems.Add(new ItemData(Core.Localization.GetString("hdr_pro_module"), "", RowContent.ProModuleHeader, ItemViewType.Header));
                // The pro module section always has exactly one row after its header, chosen by
                // current registration state.
                if (WelvaZo.Core.ProModule.IsRegistered())
                    mItems.Add(new ItemData(Core.Localization.GetString("pm_registration"), "", RowContent.ProModuleRegistration, ItemViewType.Text));
                else
                    mItems.Add(new ItemData(Core.Localization.GetString("purchase_pm"), "", RowContent.ProModulePurchase, ItemViewType.Text));

                mItems.Add(new ItemData(Core.Localization.GetString("hdr_display"), "", RowContent.DisplayHeader, ItemViewType.Header));
                mItems.Add(new ItemData(Core.Localization.GetString("background_color"), "", RowContent.BackgroundColor, ItemViewType.Color));
                mItems.Add(new ItemData(Core.Localization.GetString("map_orientation"), "", RowContent.MapOrientation, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("show_filename"), "", RowContent.ShowFilename, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("show_coord_info"), "", RowContent.ShowCoordinates, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("show_coord_info_units"), "", RowContent.ShowCoordinatesInProjUnits, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("coord_info_location"), "", RowContent.CoordinateInfoViewLocation, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("coord_format"), "", RowContent.CoordinateFormat, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("linear_units"), "", RowContent.MapViewLinearUnits, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("show_scale"), "", RowContent.ShowScale, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("scale_location"), "", RowContent.ScaleViewLocation, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("show_compass"), "", RowContent.ShowCompass, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("compass_location"), "", RowContent.CompassViewLocation, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("show_shortcut_bar"), "", RowContent.ShowShortcutBar, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("shortcut_items"), "", RowContent.ShortcutItems, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("gps_location_symbol"), "", RowContent.GpsLocationSymbol, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("crosshair_color"), "", RowContent.Crosshair, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("show_feature_labels"), "", RowContent.ShowFeatureLabels, ItemViewType.Check));

                mItems.Add(new ItemData(Core.Localization.GetString("hdr_shader"), "", RowContent.ShaderHeader, ItemViewType.Header));
                mItems.Add(new ItemData(Core.Localization.GetString("shader_name"), "", RowContent.ShaderName, ItemViewType.Text));
                // CheckDetail rows pass a second localized string as mDetail, shown under the
                // check label.
                mItems.Add(new ItemData(Core.Localization.GetString("enable_hill_shading"), Core.Localization.GetString("enable_hill_shading_detail"), RowContent.EnableHillShading, ItemViewType.CheckDetail));
                mItems.Add(new ItemData(Core.Localization.GetString("display_water_level"), Core.Localization.GetString("display_water_level_detail"), RowContent.DisplayShaderWaterLevel, ItemViewType.CheckDetail));
                mItems.Add(new ItemData(Core.Localization.GetString("water_level"), "", RowContent.ShaderWaterLevel, ItemViewType.Text));

                mItems.Add(new ItemData("GPS:", "", RowContent.GpsHeader, ItemViewType.Header));
                mItems.Add(new ItemData(Core.Localization.GetString("enable_gps_as_needed"), Core.Localization.GetString("enable_gps_as_needed_detail"), RowContent.EnableGpsAsNeeded, ItemViewType.CheckDetail));
                mItems.Add(new ItemData(Core.Localization.GetString("best_accuracy"), Core.Localization.GetString("best_accuracy_detail"), RowContent.BestGpsAccuracy, ItemViewType.CheckDetail));
                mItems.Add(new ItemData(Core.Localization.GetString("show_accuracy"), Core.Localization.GetString("show_accuracy_detail"), RowContent.ShowGpsAccuracy, ItemViewType.CheckDetail));
                mItems.Add(new ItemData(Core.Localization.GetString("horz_acc_threshold"), "", RowContent.GpsHorzAccThreshold, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("diff_age_threshold"), "", RowContent.GpsDiffAgeThreshold, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("always_show_gps_info"), Core.Localization.GetString("always_show_gps_info_detail"), RowContent.AlwaysShowGpsInfo, ItemViewType.CheckDetail));
                mItems.Add(new ItemData(Core.Localization.GetString("show_distance_bearing"), Core.Localization.GetString("show_distance_bearing_detail"), RowContent.ShowDistBearing, ItemViewType.CheckDetail));
                mItems.Add(new ItemData(Core.Localization.GetString("record_distance_interval"), "", RowContent.GpsAutoDistance, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("record_time_interval"), "", RowContent.GpsAutoTime, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("simultaneous_gps_tap"), Core.Localization.GetString("simultaneous_gps_tap_desc"), RowContent.GpsAutoSimultaneousTap, ItemViewType.CheckDetail));
                mItems.Add(new ItemData(Core.Localization.GetString("default_point_type"), "", RowContent.DefaultGpsPointType, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("default_line_type"), "", RowContent.DefaultGpsLineType, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("default_area_type"), "", RowContent.DefaultGpsAreaType, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("added_vertex_sound"), "", RowContent.GpsAutoSound, ItemViewType.Text));

                mItems.Add(new ItemData(Core.Localization.GetString("gps_ave_min_horz_acc"), "", RowContent.GpsAveMinHorzAccuracy, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("gps_ave_show_data_pts"), Core.Localization.GetString("gps_ave_show_data_pts_detail"), RowContent.GpsAveShowDataPoints, ItemViewType.CheckDetail));

                mItems.Add(new ItemData(Core.Localization.GetString("pole_height"), "", RowContent.GpsPoleHeightMeter, ItemViewType.Text));

                mItems.Add(new ItemData(Core.Localization.GetString("hdr_digitizer"), "", RowContent.DigitizerHeader, ItemViewType.Header));
                mItems.Add(new ItemData(Core.Localization.GetString("add_index_attr"), "", RowContent.AddIndexAttribute, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("add_timestamp_attr"), "", RowContent.AddTimestampAttribute, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("add_gps_attrs"), "", RowContent.AddGpsAttributes, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("add_coord_bounds_attrs"), "", RowContent.AddCoordBoundsAttributes, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("copy_attached_photos"), "", RowContent.SaveAttachedCameraImages, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("auto_capitalize"), "", RowContent.NotationEditorAutoCap, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("auto_correct"), "", RowContent.NotationEditorAutoCorrect, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("attached_audio_format"), "", RowContent.AttachedAudioFormat, ItemViewType.Text));

                mItems.Add(new ItemData(Core.Localization.GetString("hdr_misc"), "", RowContent.MiscHeader, ItemViewType.Header));

                mItems.Add(new ItemData(Core.Localization.GetString("projection"), "", RowContent.Projection, ItemViewType.Text));
                // The map folder row is added only when the activity reports scoped storage, so
                // its presence depends on the device and everything after it shifts accordingly.
                if (global::WelvaZo.Droid.MainActivity.Instance.IsScopedStorage())
                    mItems.Add(new ItemData(Core.Localization.GetString("map_folder"), "", RowContent.MapFolder, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("keep_app_awake"), "", RowContent.KeepAwake, ItemViewType.Check));
                mItems.Add(new ItemData(Core.Localization.GetString("error_log_detail_level"), "", RowContent.ErrorLogLevel, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("enable_device_discovery"), Core.Localization.GetString("enable_device_discovery_detail"), RowContent.EnableDeviceDiscovery, ItemViewType.CheckDetail));
                mItems.Add(new ItemData(Core.Localization.GetString("enable_autosave"), Core.Localization.GetString("enable_autosave_detail"), RowContent.EnableAutoSave, ItemViewType.CheckDetail));
                mItems.Add(new ItemData(Core.Localization.GetString("permissions"), "", RowContent.Permissions, ItemViewType.Text));
                mItems.Add(new ItemData(Core.Localization.GetString("allow_usage_reporting"), Core.Localization.GetString("allow_usage_reporting_detail"), RowContent.TrackUsage, ItemViewType.CheckDetail));

                // Restore defaults is the last row and has no value text.
                mItems.Add(new ItemData(Core.Localization.GetString("restore_defaults"), "", RowContent.RestoreDefaults, ItemViewType.Text));
            }

            // Private Members *****************************************************

            private List<ItemData> mItems;
        }

        // constructors ************************************************************

        public ConfigurationView() : base(MainActivity.Instance)
        {
            // Paired with SetConfigShowing(false), which runs whenever the popup is dismissed,
            // including by the system back key.
            MainActivity.Instance.MainView.SetConfigShowing(true);

            // Runs before the adapter is created, so the first LoadDataItems call happens after
            // it.
            WelvaZo.Core.Map.UpdateProModuleOptions();

            LayoutInflater lInflator = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            WelvaZo.Core.exc.Assert(lInflator != null);
            // The whole popup layout is inflated with no parent and becomes the popup's content;
            // every FindViewById call below searches inside it.
            View lView = lInflator.Inflate(Resource.Layout.ViewConfiguration, null);
            this.ContentView = lView;

            // Wrap-content sizing lets the popup size itself to its layout. Focusable lets it take
            // input focus from the window beneath.
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            Focusable = true;

            // The popup's own background drawable is set separately from the layout root's color
            // below.
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            mLayoutRoot = ContentView.FindViewById<RelativeLayout>(Resource.Id.layout_root);
            mLayoutRoot.SetBackgroundColor(AppPalette.ViewBackground);

            View lToolBackground = ContentView.FindViewById<View>(Resource.Id.background);
            lToolBackground.SetBackgroundColor(AppPalette.ToolBarBackground);

            ImageButton lButton = ContentView.FindViewById<ImageButton>(Resource.Id.back_button);
            lButton.SetBackgroundColor(AppPalette.ButtonBackground);
            // Both the back button and the title text are wired to OnBack, so tapping either
            // closes the popup.
            lButton.Click += OnBack;

            TextView lTitle = ContentView.FindViewById<TextView>(Resource.Id.title);
            lTitle.SetBackgroundColor(AppPalette.ToolBarBackground);
            lTitle.SetTextColor(AppPalette.ToolBarTextColor);
            lTitle.Text = Core.Localization.GetString("configuration");
            lTitle.Click += OnBack;

            ListView lBody = ContentView.FindViewById<ListView>(Resource.Id.list);
            lBody.Divider = new ColorDrawable(AppPalette.ViewListDivider);
            // The divider color and height come from the palette and are applied to the ListView
            // before the adapter is attached.
            lBody.DividerHeight = AppPalette.ListViewDividerHeight;

            // The adapter is kept in a field because nearly every handler below calls
            // NotifyDataSetChanged or ReloadDataItems on it.
            mSettingAdapter = new SettingAdapter();
            lBody.Adapter = mSettingAdapter;
            lBody.ItemClick += OnSettingClicked;

            // Reports one page view each time the popup is constructed.
            WelvaZo.Core.Map.UsageTracker.ReportPageView("ConfigurationView");
        }

        // Private methods *********************************************************

        private void OnSettingClicked(object aSender, ListView.ItemClickEventArgs aArgs)
        {
            // Looks up the tapped row by its ListView position and dispatches on its tag, so
            // handlers stay correct however LoadDataItems arranges the rows. Header tags have no
            // case and are ignored.
            switch (mSettingAdapter[aArgs.Position].mRowContent)
            {
                case RowContent.ProModulePurchase: OnProModulePurchase(); break;
                case RowContent.ProModuleRegistration: OnProModuleRegistration(); break;
                case RowContent.BackgroundColor: OnBackgroundColor(); break;
                case RowContent.MapOrientation: OnMapOrientation(); break;
                case RowContent.ShowFilename: OnShowFilename(); break;
                case RowContent.ShowCoordinates: OnShowCoordinates(); break;
                case RowContent.ShowCoordinatesInProjUnits: OnShowCoordinatesInProjUnits(); break;
                case RowContent.CoordinateInfoViewLocation: OnCoordinateInfoViewLocation(); break;
                case RowContent.CoordinateFormat: OnCoordinateFormat(); break;
                case RowContent.MapViewLinearUnits: OnMapViewLinearUnits(); break;
                case RowContent.ShowScale: OnShowScale(); break;
                case RowContent.ScaleViewLocation: OnScaleViewLocation(); break;
                case RowContent.ShowCompass: OnShowCompass(); break;
                case RowContent.CompassViewLocation: OnCompassViewLocation(); break;
                case RowContent.ShowShortcutBar: OnShowShortcutBar(); break;
                case RowContent.ShortcutItems: OnShortcutItems(); break;
                case RowContent.GpsLocationSymbol: OnGpsLocationSymbol(); break;
                case RowContent.Crosshair: OnCrosshair(); break;
                case RowContent.ShowFeatureLabels: OnShowFeatureLabels(); break;
                case RowContent.ShaderName: OnShaderName(); break;
                case RowContent.EnableHillShading: OnEnableHillShading(); break;
                case RowContent.DisplayShaderWaterLevel: OnDisplayShaderWaterLevel(); break;
                case RowContent.ShaderWaterLevel: OnShaderWaterLevel(); break;
                case RowContent.EnableGpsAsNeeded: OnEnableGpsAsNeeded(); break;
                case RowContent.BestGpsAccuracy: OnBestGpsAccuracy(); break;
                case RowContent.ShowGpsAccuracy: OnShowGpsAccuracy(); break;
                case RowContent.GpsHorzAccThreshold: OnGpsHorzAccThreshold(); break;
                case RowContent.GpsDiffAgeThreshold: OnGpsDiffAgeThreshold(); break;
                case RowContent.AlwaysShowGpsInfo: OnAlwaysShowGpsInfo(); break;
                case RowContent.ShowDistBearing: OnShowDistBearing(); break;
                case RowContent.GpsAutoDistance: OnGpsAutoDistance(); break;
                case RowContent.GpsAutoTime: OnGpsAutoTime(); break;
                case RowContent.GpsAutoSimultaneousTap: OnGpsAutoSimultaneousTap(); break;
                case RowContent.DefaultGpsPointType: OnDefaultGpsPointType(); break;
                case RowContent.DefaultGpsLineType: OnDefaultGpsLineType(); break;
                case RowContent.DefaultGpsAreaType: OnDefaultGpsAreaType(); break;
                case RowContent.GpsAutoSound: OnGpsAutoSound(); break;
                case RowContent.GpsAveMinHorzAccuracy: OnGpsAveMinHorzAccuracy(); break;
                case RowContent.GpsAveShowDataPoints: OnGpsAveShowDataPoints(); break;
                case RowContent.GpsPoleHeightMeter: OnGpsPoleHeightMeter(); break;
                case RowContent.AddIndexAttribute: OnAddIndexAttribute(); break;
                case RowContent.AddTimestampAttribute: OnAddTimestampAttribute(); break;
                case RowContent.AddGpsAttributes: OnAddGpsAttributes(); break;
                case RowContent.AddCoordBoundsAttributes: OnAddCoordBoundsAttributes(); break;
                case RowContent.SaveAttachedCameraImages: OnSaveAttachedCameraImages(); break;
                case RowContent.NotationEditorAutoCap: OnNotationEditorAutoCap(); break;
                case RowContent.NotationEditorAutoCorrect: OnNotationEditorAutoCorrect(); break;
                case RowContent.AttachedAudioFormat: OnAttachedAudioFormat(); break;
                case RowContent.Projection: OnProjection(); break;
                case RowContent.MapFolder: OnMapFolder(); break;
                case RowContent.KeepAwake: OnKeepAwake(); break;
                case RowContent.ErrorLogLevel: OnErrorLogLevel(); break;
                case RowContent.EnableDeviceDiscovery: OnEnableDeviceDiscovery(); break;
                case RowContent.EnableAutoSave: OnEnableAutoSave(); break;
                case RowContent.Permissions: OnPermissions(); break;
                case RowContent.TrackUsage: OnTrackUsage(); break;
                case RowContent.RestoreDefaults: OnRestoreDefaults(); break;
            }
        }

        /// <summary>
        /// Opens the purchase popup under the status bar. Its height is screen height minus status
        /// bar height, and it is placed at y equal to the status bar height. For example, a 1920 px
        /// screen with a 63 px bar gives a 1857 px popup at y 63.
        /// </summary>
        private void OnProModulePurchase()
        {
            ProModulePurchaseView lPurchaseView = new ProModulePurchaseView(OnProModulePurchaseComplete);

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            lPurchaseView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lPurchaseView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lPurchaseView.ShowAtLocation(lPurchaseView.ContentView, GravityFlags.NoGravity, 0, lStatusHeight);
        }

        /// <summary>
        /// The list is reloaded only if registration now holds, which swaps the purchase row for
        /// the registration row; a cancelled purchase leaves the list untouched.
        /// </summary>
        private void OnProModulePurchaseComplete()
        {
            // When pro module purchase complete, just refresh list to call pro module registration
            if (WelvaZo.Core.ProModule.IsRegistered())
                mSettingAdapter.ReloadDataItems();
        }

        /// <summary>
        /// Opens the account details popup with the same full-width sizing and status-bar offset as
        /// the purchase view.
        /// </summary>
        private void OnProModuleRegistration()
        {
            ProModuleAccountDetailsView lRegistrationView = new ProModuleAccountDetailsView(OnProModuleRegistrationComplete);

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            lRegistrationView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lRegistrationView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lRegistrationView.ShowAtLocation(lRegistrationView.ContentView, GravityFlags.NoGravity, 0, lStatusHeight);
        }

        private void OnProModuleRegistrationComplete()
        {
            // Reloads only when the module is no longer registered, so the registration row is
            // swapped back to the purchase row; otherwise the rows stay as they are.
            if (!WelvaZo.Core.ProModule.IsRegistered())
                mSettingAdapter.ReloadDataItems();
        }

        /// <summary>
        /// The picker starts at the current background color, and its result comes back through
        /// OnBackgroundColorPickComplete.
        /// </summary>
        private void OnBackgroundColor()
        {
            ColorPickerView lPickerView = new ColorPickerView(WelvaZo.Core.Map.Configuration.BackgroundColor, OnBackgroundColorPickComplete);

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            lPickerView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lPickerView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;

            lPickerView.ShowAtLocation(lPickerView.ContentView, GravityFlags.NoGravity, 0, lStatusHeight);
        }

        private void OnBackgroundColorPickComplete(ColorPickerView.ReturnCode aCode, WelvaZo.Core.Color aColor)
        {
            if (aCode == ColorPickerView.ReturnCode.OK)
            {
                // Only RGB is compared, so choosing the same color again writes nothing and causes
                // no redraw.
                if (!WelvaZo.Core.Map.Configuration.BackgroundColor.EqualsRGB(aColor))
                {
                    WelvaZo.Core.Map.Configuration.BackgroundColor = aColor;
                    mSettingAdapter.NotifyDataSetChanged();

                    // A changed background needs a map redraw as well as a list refresh, since the
                    // swatch row and the map both show this color.
                    MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
                }
            }
        }

        private void OnMapOrientation()
        {
            // Each menu entry's ID is the orientation's enum value as an int, so the completion
            // callback can cast the chosen ID straight back to the enum.
            GenericMenuView.ItemDataList lItems = new GenericMenuView.ItemDataList();
            lItems.Add(new GenericMenuView.ItemData((int)WelvaZo.Core.Configuration.Orientation.Unspecified, mSettingAdapter.GetMapOrientationDescription(WelvaZo.Core.Configuration.Orientation.Unspecified), true));
            lItems.Add(new GenericMenuView.ItemData((int)WelvaZo.Core.Configuration.Orientation.Landscape, mSettingAdapter.GetMapOrientationDescription(WelvaZo.Core.Configuration.Orientation.Landscape), true));
            lItems.Add(new GenericMenuView.ItemData((int)WelvaZo.Core.Configuration.Orientation.Portrait, mSettingAdapter.GetMapOrientationDescription(WelvaZo.Core.Configuration.Orientation.Portrait), true));

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            // The current orientation is passed as its int value, the same numbering used for the
            // entry IDs.
            GenericMenuView lMenuView = new GenericMenuView(WelvaZo.Core.Localization.GetString("select_map_orientation"), lItems, (int)WelvaZo.Core.Map.Configuration.MapOrientation, OnMapOrientationComplete);
            lMenuView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lMenuView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            // Unlike the picker views, the menu is shown at y 0 even though its height already
            // leaves out the status bar.
            lMenuView.ShowAtLocation(lMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnMapOrientationComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if (aCode == GenericMenuView.ReturnCode.OK)
            {
                // The chosen ID is cast back to the enum, which relies on the IDs having been set
                // from the enum values when the menu was built.
                WelvaZo.Core.Configuration.Orientation lNewOrientation = (WelvaZo.Core.Configuration.Orientation)aItemID;

                if (lNewOrientation != WelvaZo.Core.Map.Configuration.MapOrientation)
                {
                    WelvaZo.Core.Map.Configuration.MapOrientation = lNewOrientation;

                    // The configuration is written first, then the activity is told to apply the
                    // new orientation, and the row is refreshed last.
                    MainActivity.Instance.SetMapOrientation(lNewOrientation);

                    mSettingAdapter.NotifyDataSetChanged();
                }
            }
        }

        /// <summary>
        /// Toggle handlers follow one pattern: flip the flag, notify so the check mark rebinds,
        /// then tell the main view to refresh whatever depends on that flag.
        /// </summary>
        private void OnShowFilename()
        {
            WelvaZo.Core.Map.Configuration.ShowFilename = !WelvaZo.Core.Map.Configuration.ShowFilename;
            mSettingAdapter.NotifyDataSetChanged();

            MainActivity.Instance.MainView.ShowFilename();
        }

        private void OnShowCoordinates()
        {
            WelvaZo.Core.Map.Configuration.ShowCoordinates = !WelvaZo.Core.Map.Configuration.ShowCoordinates;
            mSettingAdapter.NotifyDataSetChanged();

            MainActivity.Instance.MainView.UpdateLocationDisplay();
        }

        private void OnShowCoordinatesInProjUnits()
        {
            // Without a valid pro module license the flag is left unchanged and an OK-only message
            // is shown instead.
            if (WelvaZo.Core.ProModule.IsLicenseValid())
            {
                WelvaZo.Core.Map.Configuration.ShowCoordinatesInProjUnits = !WelvaZo.Core.Map.Configuration.ShowCoordinatesInProjUnits;
                mSettingAdapter.NotifyDataSetChanged();

                MainActivity.Instance.MainView.UpdateLocationDisplay();
            }
            else
            {
                MessageDialog lDialog = new MessageDialog(Core.Localization.GetString("pro_module"), Core.Localization.GetString("pm_required_coord_info_units"), MessageDialog.Type.OK, false, 0, null);
                lDialog.Show();
            }
        }

        /// <summary>
        /// The location picker opens at the current coordinate info location and returns through
        /// OnCoordinateInfoViewLocationComplete.
        /// </summary>
        private void OnCoordinateInfoViewLocation()
        {
            ViewLocationPickerView lPickerView = new ViewLocationPickerView(WelvaZo.Core.Map.Configuration.CoordinateInfoViewLocation, WelvaZo.Core.Localization.GetString("select_coord_info_location"), OnCoordinateInfoViewLocationComplete);

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            lPickerView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lPickerView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lPickerView.ShowAtLocation(lPickerView.ContentView, GravityFlags.NoGravity, 0, lStatusHeight);
        }

        private void OnCoordinateInfoViewLocationComplete(ViewLocationPickerView.ReturnCode aCode, WelvaZo.Core.Configuration.ViewLocation aLocation)
        {
            // A cancelled pick or the same location changes nothing. Otherwise the configuration
            // is written, then the main view moves the coordinate info, then the row text is
            // refreshed.
            if ((aCode == ViewLocationPickerView.ReturnCode.OK) && (WelvaZo.Core.Map.Configuration.CoordinateInfoViewLocation != aLocation))
            {
                WelvaZo.Core.Map.Configuration.CoordinateInfoViewLocation = aLocation;

                MainActivity.Instance.MainView.SetCoordinateInfoViewLocation(aLocation);

                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnCoordinateFormat()
        {
            GenericMenuView.ItemDataList lItems = new GenericMenuView.ItemDataList();
            // The menu order differs from the enum order: the two decimal forms come first, then
            // the two DMS forms. The entry IDs still carry the enum values.
            lItems.Add(new GenericMenuView.ItemData((int)WelvaZo.Core.Configuration.DegreeFormat.DegreeHemishpere, mSettingAdapter.GetCoordinateFormatDescription(WelvaZo.Core.Configuration.DegreeFormat.DegreeHemishpere), true));
            lItems.Add(new GenericMenuView.ItemData((int)WelvaZo.Core.Configuration.DegreeFormat.HighPrecisionDegreeHemishpere, mSettingAdapter.GetCoordinateFormatDescription(WelvaZo.Core.Configuration.DegreeFormat.HighPrecisionDegreeHemishpere), true));
            lItems.Add(new GenericMenuView.ItemData((int)WelvaZo.Core.Configuration.DegreeFormat.DMSHemisphere, mSettingAdapter.GetCoordinateFormatDescription(WelvaZo.Core.Configuration.DegreeFormat.DMSHemisphere), true));
            lItems.Add(new GenericMenuView.ItemData((int)WelvaZo.Core.Configuration.DegreeFormat.HighPrecisionDMSHemisphereHigh, mSettingAdapter.GetCoordinateFormatDescription(WelvaZo.Core.Configuration.DegreeFormat.HighPrecisionDMSHemisphereHigh), true));

            // Finds the list position of the current format. For example, if LatLonFormat is
            // DMSHemisphere the loop stops at i = 2, the third entry added. If no entry matches,
            // the selection stays at 0.
            int lSelectedItemID = 0;
            for (int i = 0; i < lItems.Count; i++)
            {
                if (lItems[i].mID == (int)WelvaZo.Core.Map.Configuration.LatLonFormat)
                {
                    lSelectedItemID = i;
                    break;
                }
            }

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            // Receives the list position found above, while OnCoordinateFormatComplete treats its
            // aItemID as an enum value.
            GenericMenuView lMenuView = new GenericMenuView(WelvaZo.Core.Localization.GetString("select_coord_format"), lItems, lSelectedItemID, OnCoordinateFormatComplete);
            lMenuView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lMenuView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lMenuView.ShowAtLocation(lMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnCoordinateFormatComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if (aCode == GenericMenuView.ReturnCode.OK)
            {
                WelvaZo.Core.Configuration.DegreeFormat lNewFormat = (WelvaZo.Core.Configuration.DegreeFormat)aItemID;

                if (lNewFormat != WelvaZo.Core.Map.Configuration.LatLonFormat)
                {
                    WelvaZo.Core.Map.Configuration.LatLonFormat = lNewFormat;

                    // A format change only alters how coordinates are written, so the location
                    // display is refreshed but no map redraw is requested.
                    MainActivity.Instance.MainView.UpdateLocationDisplay();

                    mSettingAdapter.NotifyDataSetChanged();
                }
            }
        }

        private void OnMapViewLinearUnits()
        {
            GenericMenuView.ItemDataList lItems = new GenericMenuView.ItemDataList();
            lItems.Add(new GenericMenuView.ItemData((int)WelvaZo.Core.Configuration.LinearUnits.Meters, mSettingAdapter.GetMapViewLinearUnitsDescription(WelvaZo.Core.Configuration.LinearUnits.Meters), true));
            lItems.Add(new GenericMenuView.ItemData((int)WelvaZo.Core.Configuration.LinearUnits.Feet, mSettingAdapter.GetMapViewLinearUnitsDescription(WelvaZo.Core.Configuration.LinearUnits.Feet), true));

            // Same position search as the coordinate format menu; with meters first and feet
            // second, feet as the current unit gives 1.
            int lSelectedItemID = 0;
            for (int i = 0; i < lItems.Count; i++)
            {
                if (lItems[i].mID == (int)WelvaZo.Core.Map.Configuration.MapViewLinearUnits)
                {
                    lSelectedItemID = i;
                    break;
                }
            }

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            GenericMenuView lMenuView = new GenericMenuView(WelvaZo.Core.Localization.GetString("select_units"), lItems, lSelectedItemID, OnMapViewLinearUnitsComplete);
            lMenuView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lMenuView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lMenuView.ShowAtLocation(lMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnMapViewLinearUnitsComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if (aCode == GenericMenuView.ReturnCode.OK)
            {
                WelvaZo.Core.Configuration.LinearUnits lNewUnits = (WelvaZo.Core.Configuration.LinearUnits)aItemID;

                if (lNewUnits != WelvaZo.Core.Map.Configuration.MapViewLinearUnits)
                {
                    WelvaZo.Core.Map.Configuration.MapViewLinearUnits = lNewUnits;

                    // Units affect both the coordinate readout and the scale bar, so both are
                    // refreshed.
                    MainActivity.Instance.MainView.UpdateLocationDisplay();
                    MainActivity.Instance.MainView.UpdateScaleViewOverlay();

                    mSettingAdapter.NotifyDataSetChanged();
                }
            }
        }

        private void OnShowScale()
        {
            WelvaZo.Core.Map.Configuration.ShowScale = !WelvaZo.Core.Map.Configuration.ShowScale;
            mSettingAdapter.NotifyDataSetChanged();

            // The scale overlay is refreshed after the flag flips, so it appears or disappears at
            // once.
            MainActivity.Instance.MainView.UpdateScaleViewOverlay();
        }

        private void OnScaleViewLocation()
        {
            // Same flow as the coordinate info location picker, for the scale bar's position.
            ViewLocationPickerView lPickerView = new ViewLocationPickerView(WelvaZo.Core.Map.Configuration.ScaleViewLocation, WelvaZo.Core.Localization.GetString("select_scale_location"), OnScaleViewLocationComplete);

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            lPickerView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lPickerView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lPickerView.ShowAtLocation(lPickerView.ContentView, GravityFlags.NoGravity, 0, lStatusHeight);
        }

        private void OnScaleViewLocationComplete(ViewLocationPickerView.ReturnCode aCode, WelvaZo.Core.Configuration.ViewLocation aLocation)
        {
            if ((aCode == ViewLocationPickerView.ReturnCode.OK) && (WelvaZo.Core.Map.Configuration.ScaleViewLocation != aLocation))
            {
                WelvaZo.Core.Map.Configuration.ScaleViewLocation = aLocation;

                MainActivity.Instance.MainView.SetScaleViewLocation(aLocation);

                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnShowCompass()
        {
            // Only turning the compass on is blocked when the activity reports no heading sensors;
            // turning it off is always allowed.
            if (!WelvaZo.Core.Map.Configuration.ShowCompass && !MainActivity.Instance.IsHeadingSensorsPresent())
            {
                MessageDialog lDialog = new MessageDialog(Core.Localization.GetString("core_title_info"), Core.Localization.GetString("cannot_show_compass"), MessageDialog.Type.OK, false, 0, null);
                lDialog.Show();
            }
            else
            {
                WelvaZo.Core.Map.Configuration.ShowCompass = !WelvaZo.Core.Map.Configuration.ShowCompass;
                mSettingAdapter.NotifyDataSetChanged();

                MainActivity.Instance.MainView.UpdateLocationDisplay();
            }
        }

        private void OnCompassViewLocation()
        {
            // Same flow as the other location pickers, for the compass position.
            ViewLocationPickerView lPickerView = new ViewLocationPickerView(WelvaZo.Core.Map.Configuration.CompassViewLocation, WelvaZo.Core.Localization.GetString("select_compass_location"), OnCompassViewLocationComplete);

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            lPickerView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lPickerView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lPickerView.ShowAtLocation(lPickerView.ContentView, GravityFlags.NoGravity, 0, lStatusHeight);
        }

        private void OnCompassViewLocationComplete(ViewLocationPickerView.ReturnCode aCode, WelvaZo.Core.Configuration.ViewLocation aLocation)
        {
            if ((aCode == ViewLocationPickerView.ReturnCode.OK) && (WelvaZo.Core.Map.Configuration.CompassViewLocation != aLocation))
            {
                WelvaZo.Core.Map.Configuration.CompassViewLocation = aLocation;

                MainActivity.Instance.MainView.SetCompassViewLocation(aLocation);

                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnShowShortcutBar()
        {
            WelvaZo.Core.Map.Configuration.ShowShortcutBar = !WelvaZo.Core.Map.Configuration.ShowShortcutBar;
            mSettingAdapter.NotifyDataSetChanged();

            // The shortcut bar is refreshed after the flag flips so it shows or hides at once.
            MainActivity.Instance.MainView.UpdateShortcutBar();
        }

        private void OnShortcutItems()
        {
            GenericMultiSelectMenuView.ItemDataList lItems = new GenericMultiSelectMenuView.ItemDataList();

            // Entries get IDs 0, 1 and 2 in the order advanced GPS, zoom, pan, each pre-selected
            // from its current flag.
            GenericMultiSelectMenuView.ItemData lItem = new GenericMultiSelectMenuView.ItemData(0, WelvaZo.Core.Localization.GetString("advanced_gps"), WelvaZo.Core.Map.Configuration.ShowAdvGpsShortcut);
            lItems.Add(lItem);

            lItem = new GenericMultiSelectMenuView.ItemData(1, WelvaZo.Core.Localization.GetString("zoom"), WelvaZo.Core.Map.Configuration.ShowZoomShortcut);
            lItems.Add(lItem);

            lItem = new GenericMultiSelectMenuView.ItemData(2, WelvaZo.Core.Localization.GetString("pan"), WelvaZo.Core.Map.Configuration.ShowPanShortcut);
            lItems.Add(lItem);

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            GenericMultiSelectMenuView lMenuView = new GenericMultiSelectMenuView(WelvaZo.Core.Localization.GetString("select_shortcuts"), lItems, OnShortcutItemsComplete);
            lMenuView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lMenuView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lMenuView.ShowAtLocation(lMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnShortcutItemsComplete(GenericMultiSelectMenuView.ReturnCode aCode, GenericMultiSelectMenuView.ItemDataList aItems)
        {
            if (aCode == GenericMultiSelectMenuView.ReturnCode.OK)
            {
                bool lIsDifferent = false;

                // The returned list is read by position 0, 1 and 2, matching the order the items
                // were added. The refresh below happens only if at least one of the three flags
                // actually changed.
                if (aItems[0].mIsSelected != WelvaZo.Core.Map.Configuration.ShowAdvGpsShortcut)
                {
                    WelvaZo.Core.Map.Configuration.ShowAdvGpsShortcut = aItems[0].mIsSelected;
                    lIsDifferent = true;
                }
                if (aItems[1].mIsSelected != WelvaZo.Core.Map.Configuration.ShowZoomShortcut)
                {
                    WelvaZo.Core.Map.Configuration.ShowZoomShortcut = aItems[1].mIsSelected;
                    lIsDifferent = true;
                }
                if (aItems[2].mIsSelected != WelvaZo.Core.Map.Configuration.ShowPanShortcut)
                {
                    WelvaZo.Core.Map.Configuration.ShowPanShortcut = aItems[2].mIsSelected;
                    lIsDifferent = true;
                }

                if (lIsDifferent)
                {
                    mSettingAdapter.NotifyDataSetChanged();

                    MainActivity.Instance.MainView.UpdateShortcutBar();
                }
            }
        }

        private void OnGpsLocationSymbol()
        {
            // Sized to the full screen height with no status bar offset, unlike most pickers here.
            GpsLocationSymbolMenuView lMenuView = new GpsLocationSymbolMenuView(WelvaZo.Core.Map.Configuration.GpsLocationSymbolFilename, OnGpsLocationSymbolComplete);
            lMenuView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lMenuView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels;
            lMenuView.ShowAtLocation(lMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnGpsLocationSymbolComplete(GpsLocationSymbolMenuView.ReturnCode aCode, string aLocationFilename)
        {
            // The filename is compared as a string, and only a different name is stored and
            // refreshed; no map redraw is requested here.
            if ((aCode == GpsLocationSymbolMenuView.ReturnCode.OK) && (WelvaZo.Core.Map.Configuration.GpsLocationSymbolFilename != aLocationFilename))
            {
                WelvaZo.Core.Map.Configuration.GpsLocationSymbolFilename = aLocationFilename;

                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnCrosshair()
        {
            // Same full-screen sizing as the GPS symbol menu, starting from the current crosshair
            // file.
            CrosshairMenuView lMenuView = new CrosshairMenuView(WelvaZo.Core.Map.Configuration.CrosshairFilename, OnCrosshairSelectComplete);
            lMenuView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lMenuView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels;
            lMenuView.ShowAtLocation(lMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnCrosshairSelectComplete(CrosshairMenuView.ReturnCode aCode, string aFilename)
        {
            if ((aCode == CrosshairMenuView.ReturnCode.OK) && (WelvaZo.Core.Map.Configuration.CrosshairFilename != aFilename))
            {
                WelvaZo.Core.Map.Configuration.CrosshairFilename = aFilename;

                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnShowFeatureLabels()
        {
            WelvaZo.Core.Map.Configuration.ShowFeatureLabels = !WelvaZo.Core.Map.Configuration.ShowFeatureLabels;
            mSettingAdapter.NotifyDataSetChanged();

            // Labels are drawn on the map, so flipping this flag requests the same redraw used
            // after a background color change.
            MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
        }

        private void OnShaderName()
        {
            if (WelvaZo.Core.ProModule.IsLicenseValid())
            {
                GenericMenuView.ItemDataList lItems = new GenericMenuView.ItemDataList();

                WelvaZo.Core.ShaderList lShaderList = WelvaZo.Core.RasterOverlay.GetShaderList();

                string lSelectedShaderPersistName = WelvaZo.Core.Map.Configuration.ShaderName;
                int lSelectedItemID = 0;

                // Each shader's list index is also its menu ID. If several shaders share the
                // stored persist name, the last one wins, and with no match the selection stays at
                // 0.
                for (int i = 0; i < lShaderList.Count; i++)
                {
                    WelvaZo.Core.Shader lShader = lShaderList[i];

                    if (lShader.GetPersistName() == lSelectedShaderPersistName)
                    {
                        lSelectedItemID = i;
                    }

                    lItems.Add(new GenericMenuView.ItemData(i, lShader.GetDisplayName(), true));
                }

                int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

                GenericMenuView lMenuView = new GenericMenuView(WelvaZo.Core.Localization.GetString("select_shader"), lItems, lSelectedItemID, OnShaderComplete);
                lMenuView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
                lMenuView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
                lMenuView.ShowAtLocation(lMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
            }
            else
            {
                MessageDialog lDialog = new MessageDialog(WelvaZo.Core.Localization.GetString("pro_module"), WelvaZo.Core.Localization.GetString("pm_required_shaders"), MessageDialog.Type.OK, false, 0, null);
                lDialog.Show();
            }

        }

        private void OnShaderComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if (aCode == GenericMenuView.ReturnCode.OK)
            {
                WelvaZo.Core.ShaderList lShaderList = WelvaZo.Core.RasterOverlay.GetShaderList();
                // aItemID is used as an index into a freshly fetched shader list, so this relies
                // on that list having the same order as when the menu was built.
                string lNewShaderPersistName = lShaderList[aItemID].GetPersistName();

                if (lNewShaderPersistName != WelvaZo.Core.Map.Configuration.ShaderName)
                {
                    WelvaZo.Core.Map.Configuration.ShaderName = lNewShaderPersistName;
                    // The persist name is both stored in configuration and passed to RasterOverlay
                    // as the shared shader, then the map is redrawn.
                    WelvaZo.Core.RasterOverlay.SetSharedShader(lNewShaderPersistName);

                    mSettingAdapter.NotifyDataSetChanged();

                    MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
                }
            }
        }

        private void OnEnableHillShading()
        {
            WelvaZo.Core.Map.Configuration.EnableHillShading = !WelvaZo.Core.Map.Configuration.EnableHillShading;
            mSettingAdapter.NotifyDataSetChanged();

            // Hill shading changes how rasters are drawn, so the map is redrawn after the flag
            // flips.
            MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
        }

        private void OnDisplayShaderWaterLevel()
        {
            // Showing the water level needs a valid pro module license; without one the flag is
            // left as it was.
            if (WelvaZo.Core.ProModule.IsLicenseValid())
            {
                WelvaZo.Core.Map.Configuration.DisplayShaderWaterLevel = !WelvaZo.Core.Map.Configuration.DisplayShaderWaterLevel;
                mSettingAdapter.NotifyDataSetChanged();

                MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
            }
            else
            {
                MessageDialog lDialog = new MessageDialog(WelvaZo.Core.Localization.GetString("pro_module"), WelvaZo.Core.Localization.GetString("pm_required_water_level"), MessageDialog.Type.OK, false, 0, null);
                lDialog.Show();
            }
        }

        private void OnShaderWaterLevel()
        {
            if (WelvaZo.Core.ProModule.IsLicenseValid())
            {
                // The allowed range is -1000 to 1000; the two limits are also passed as format
                // arguments 0 and 1 to the localized prompt.
                double lMin = -1000.0;
                double lMax = +1000.0;
                new NumericInputDialog(string.Format(WelvaZo.Core.Localization.GetString("enter_water_level"), lMin, lMax), WelvaZo.Core.Map.Configuration.ShaderWaterLevel, lMin, lMax, OnInputShaderWaterLevelComplete).ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            }
            else
            {
                MessageDialog lDialog = new MessageDialog(WelvaZo.Core.Localization.GetString("pro_module"), WelvaZo.Core.Localization.GetString("pm_required_water_level"), MessageDialog.Type.OK, false, 0, null);
                lDialog.Show();
            }
        }

        private void OnInputShaderWaterLevelComplete(NumericInputDialog.ReturnCode aCode, double aValue)
        {
            if (aCode == NumericInputDialog.ReturnCode.OK)
            {
                // The dialog returns a double, which is stored as float, then the row and map are
                // refreshed.
                WelvaZo.Core.Map.Configuration.ShaderWaterLevel = (float)aValue;
                mSettingAdapter.NotifyDataSetChanged();

                MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
            }
        }

        private void OnEnableGpsAsNeeded()
        {
            // Confirmation is asked only when turning GPS-as-needed on while always-show-info is
            // on, since accepting will turn that off. Every other case goes straight to the
            // confirm handler with Yes.
            if (!WelvaZo.Core.Map.Configuration.EnableGpsAsNeeded && WelvaZo.Core.Map.Configuration.AlwaysShowGpsInfo)
            {
                MessageDialog lDialog = new MessageDialog("", Core.Localization.GetString("enable_gps_as_needed_show_info"), MessageDialog.Type.YesNo, false, 0, OnEnableGpsAsNeededConfirm);
                lDialog.Show();
            }
            else
            {
                OnEnableGpsAsNeededConfirm(MessageDialog.ReturnCode.Yes, 0);
            }
        }

        private void OnEnableGpsAsNeededConfirm(MessageDialog.ReturnCode aCode, int aInstance)
        {
            if (aCode == MessageDialog.ReturnCode.Yes)
            {
                // Turning GPS-as-needed on with always-show-info on first runs
                // OnAlwaysShowGpsInfoConfirm(Yes). Its own guard fails because always-show-info is
                // still true, so it simply flips that flag off. This line then flips GPS-as-needed
                // on, leaving the two flags opposite with no recursion.
                if (!WelvaZo.Core.Map.Configuration.EnableGpsAsNeeded && WelvaZo.Core.Map.Configuration.AlwaysShowGpsInfo)
                {
                    OnAlwaysShowGpsInfoConfirm(MessageDialog.ReturnCode.Yes, 0);
                }

                WelvaZo.Core.Map.Configuration.EnableGpsAsNeeded = !WelvaZo.Core.Map.Configuration.EnableGpsAsNeeded;

                // After the flag flips, the activity re-evaluates the location manager for the new
                // setting.
                MainActivity.Instance.UpdateLocationManagerEnable();

                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnShowDistBearing()
        {
            if (WelvaZo.Core.ProModule.IsLicenseValid())
            {
                WelvaZo.Core.Map.Configuration.ShowDistBearing = !WelvaZo.Core.Map.Configuration.ShowDistBearing;
                mSettingAdapter.NotifyDataSetChanged();

                MainActivity.Instance.MainView.UpdateLocationDisplay();
                MainActivity.Instance.MainView.RedrawNeeded(false, false, true);
            }
            else
            {
                MessageDialog lDialog = new MessageDialog(WelvaZo.Core.Localization.GetString("pro_module"), Core.Localization.GetString("pm_required_distance_bearing"), MessageDialog.Type.OK, false, 0, null);
                lDialog.Show();
            }
        }

        private void OnBestGpsAccuracy()
        {
            // Confirmation is asked only when turning best accuracy off; turning it on goes
            // straight to the confirm handler with Yes.
            if (WelvaZo.Core.Map.Configuration.BestGpsAccuracy)
            {
                MessageDialog lDialog = new MessageDialog("", Core.Localization.GetString("reduce_gps_accuracy"), MessageDialog.Type.YesNo, false, 0, OnBestGpsAccuracyConfirm);
                lDialog.Show();
            }
            else
            {
                OnBestGpsAccuracyConfirm(MessageDialog.ReturnCode.Yes, 0);
            }
        }

        private void OnBestGpsAccuracyConfirm(MessageDialog.ReturnCode aCode, int aInstance)
        {
            if (aCode == MessageDialog.ReturnCode.Yes)
            {
                WelvaZo.Core.Map.Configuration.BestGpsAccuracy = !WelvaZo.Core.Map.Configuration.BestGpsAccuracy;
                // The activity is told about the new accuracy setting right after the flag flips.
                MainActivity.Instance.UpdateGpsAccuracy();

                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnShowGpsAccuracy()
        {
            WelvaZo.Core.Map.Configuration.ShowGpsAccuracy = !WelvaZo.Core.Map.Configuration.ShowGpsAccuracy;
            mSettingAdapter.NotifyDataSetChanged();

            MainActivity.Instance.MainView.UpdateLocationDisplay();
        }

        private void OnGpsHorzAccThreshold()
        {
            // The allowed range is 0.01 to 100; the result is stored as float, in meters.
            double lMin = 0.01;
            double lMax = 100.0;

            new NumericInputDialog(string.Format(Core.Localization.GetString("fmt_gps_horz_acc_threshold"), lMin, lMax), WelvaZo.Core.Map.Configuration.GpsHorzAccThresholdMeter, lMin, lMax, OnGpsHorzAccThresholdValueComplete).ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
        }

        private void OnGpsHorzAccThresholdValueComplete(NumericInputDialog.ReturnCode aCode, double aValue)
        {
            if (aCode == NumericInputDialog.ReturnCode.OK)
            {
                WelvaZo.Core.Map.Configuration.GpsHorzAccThresholdMeter = (float)aValue;
                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnGpsDiffAgeThreshold()
        {
            // The allowed range is 1 to 300 seconds, passed to the localized prompt as arguments 0
            // and 1.
            uint lMin = 1;
            uint lMax = 300;

            new NumericInputDialog(string.Format(Core.Localization.GetString("fmt_gps_diff_age_threshold"), lMin, lMax), WelvaZo.Core.Map.Configuration.GpsDiffAgeThresholdSec, lMin, lMax, OnOnGpsDiffAgeThresholdValueComplete).ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
        }

        private void OnOnGpsDiffAgeThresholdValueComplete(NumericInputDialog.ReturnCode aCode, double aValue)
        {
            if (aCode == NumericInputDialog.ReturnCode.OK)
            {
                // The cast to uint drops any fraction, so an entry of 12.9 is stored as 12
                // seconds.
                WelvaZo.Core.Map.Configuration.GpsDiffAgeThresholdSec = (uint)aValue;
                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnAlwaysShowGpsInfo()
        {
            // Mirrors OnEnableGpsAsNeeded: confirmation is asked only when turning
            // always-show-info on while GPS-as-needed is on.
            if (!WelvaZo.Core.Map.Configuration.AlwaysShowGpsInfo && WelvaZo.Core.Map.Configuration.EnableGpsAsNeeded)
            {
                MessageDialog lDialog = new MessageDialog("", Core.Localization.GetString("enable_show_info_gps_as_needed"), MessageDialog.Type.YesNo, false, 0, OnAlwaysShowGpsInfoConfirm);
                lDialog.Show();
            }
            else
            {
                OnAlwaysShowGpsInfoConfirm(MessageDialog.ReturnCode.Yes, 0);
            }
        }

        private void OnAlwaysShowGpsInfoConfirm(MessageDialog.ReturnCode aCode, int aInstance)
        {
            if (aCode == MessageDialog.ReturnCode.Yes)
            {
                // When turning always-show-info on while GPS-as-needed is on,
                // OnEnableGpsAsNeededConfirm(Yes) runs first. Its guard fails because
                // GPS-as-needed is still true, so it only turns that flag off and updates the
                // location manager. This line then turns always-show-info on.
                if (!WelvaZo.Core.Map.Configuration.AlwaysShowGpsInfo && WelvaZo.Core.Map.Configuration.EnableGpsAsNeeded)
                {
                    OnEnableGpsAsNeededConfirm(MessageDialog.ReturnCode.Yes, 0);
                }

                WelvaZo.Core.Map.Configuration.AlwaysShowGpsInfo = !WelvaZo.Core.Map.Configuration.AlwaysShowGpsInfo;

                MainActivity.Instance.MainView.UpdateLocationDisplay();

                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnGpsAutoDistance()
        {
            // Both the distance and time intervals are locked while a GPS track is recording; the
            // user gets an OK-only message and no dialog opens.
            if (MainActivity.Instance.IsGpsTrackRecordingActive())
            {
                MessageDialog lDialog = new MessageDialog("", Core.Localization.GetString("cannot_mod_while_tracking"), MessageDialog.Type.OK, false, 0, null);
                lDialog.Show();
            }
            else
            {
                // The distance interval accepts 1 to 1000; the result is truncated to whole meters
                // when stored.
                uint lMin = 1;
                uint lMax = 1000;

                new NumericInputDialog(string.Format(Core.Localization.GetString("fmt_gps_auto_distance"), lMin, lMax), WelvaZo.Core.Map.Configuration.GpsAutoDistanceMeter, lMin, lMax, OnInputGpsAutoDistanceValueComplete).ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            }
        }

        private void OnInputGpsAutoDistanceValueComplete(NumericInputDialog.ReturnCode aCode, double aValue)
        {
            if (aCode == NumericInputDialog.ReturnCode.OK)
            {
                WelvaZo.Core.Map.Configuration.GpsAutoDistanceMeter = (uint)aValue;
                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnGpsAutoTime()
        {
            if (MainActivity.Instance.IsGpsTrackRecordingActive())
            {
                MessageDialog lDialog = new MessageDialog("", Core.Localization.GetString("cannot_mod_while_tracking"), MessageDialog.Type.OK, false, 0, null);
                lDialog.Show();
            }
            else
            {
                // The time interval accepts 1 to 3600 seconds; the result is truncated to whole
                // seconds when stored.
                uint lMin = 1;
                uint lMax = 3600;

                new NumericInputDialog(string.Format(Core.Localization.GetString("fmt_gps_auto_time"), lMin, lMax), WelvaZo.Core.Map.Configuration.GpsAutoTimeSec, lMin, lMax, OnInputGpsAutoTimeValueComplete).ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            }
        }

        private void OnInputGpsAutoTimeValueComplete(NumericInputDialog.ReturnCode aCode, double aValue)
        {
            if (aCode == NumericInputDialog.ReturnCode.OK)
            {
                WelvaZo.Core.Map.Configuration.GpsAutoTimeSec = (uint)aValue;
                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnGpsAutoSimultaneousTap()
        {
            // Simultaneous tap recording needs a valid pro module license; otherwise the flag is
            // left unchanged and a message is shown.
            if (WelvaZo.Core.ProModule.IsLicenseValid())
            {
                WelvaZo.Core.Map.Configuration.GpsAutoSimultaneousTap = !WelvaZo.Core.Map.Configuration.GpsAutoSimultaneousTap;
                mSettingAdapter.NotifyDataSetChanged();
            }
            else
            {
                MessageDialog lDialog = new MessageDialog(WelvaZo.Core.Localization.GetString("pro_module"), Core.Localization.GetString("pm_required_simultaneous_gps_tap"), MessageDialog.Type.OK, false, 0, null);
                lDialog.Show();
            }
        }

        private void OnDefaultGpsPointType()
        {
            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            // The type picker gets the feature kind, the current default class as a ushort and its
            // label font. The completion callback casts the returned ushort back to the point
            // class enum.
            FeatureEditTypeView lView = new FeatureEditTypeView(WelvaZo.Core.Feature.FeatureType.ePoint,
                (ushort) WelvaZo.Core.Map.Configuration.DefaultGpsPointType,
                WelvaZo.Core.FeaturePoint.GetLabelFont(WelvaZo.Core.Map.Configuration.DefaultGpsPointType),
                OnDefaultGpsPointTypeComplete);
            lView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lView.ShowAtLocation(lView.ContentView, GravityFlags.Center, 0, 0);
        }

        private void OnDefaultGpsPointTypeComplete(FeatureEditTypeView.ReturnCode aCode, ushort aClass)
        {
            if (aCode == FeatureEditTypeView.ReturnCode.OK)
            {
                WelvaZo.Core.FeatureClass.PointFeatureClass lNewPointClass = (WelvaZo.Core.FeatureClass.PointFeatureClass)aClass;

                // Only a different class is stored, then the row text is refreshed; nothing on the
                // map is redrawn.
                if (lNewPointClass != WelvaZo.Core.Map.Configuration.DefaultGpsPointType)
                {
                    WelvaZo.Core.Map.Configuration.DefaultGpsPointType = lNewPointClass;

                    mSettingAdapter.NotifyDataSetChanged();
                }
            }
        }

        private void OnDefaultGpsLineType()
        {
            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            // Same flow as the point type, using the line feature kind and line class enum.
            FeatureEditTypeView lView = new FeatureEditTypeView(WelvaZo.Core.Feature.FeatureType.eLine,
                (ushort) WelvaZo.Core.Map.Configuration.DefaultGpsLineType,
                WelvaZo.Core.FeatureLine.GetLabelFont(WelvaZo.Core.Map.Configuration.DefaultGpsLineType),
                OnDefaultGpsLineTypeComplete);
            lView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lView.ShowAtLocation(lView.ContentView, GravityFlags.Center, 0, 0);
        }

        private void OnDefaultGpsLineTypeComplete(FeatureEditTypeView.ReturnCode aCode, ushort aClass)
        {
            if (aCode == FeatureEditTypeView.ReturnCode.OK)
            {
                WelvaZo.Core.FeatureClass.LineFeatureClass lNewLineClass = (WelvaZo.Core.FeatureClass.LineFeatureClass)aClass;

                if (lNewLineClass != WelvaZo.Core.Map.Configuration.DefaultGpsLineType)
                {
                    WelvaZo.Core.Map.Configuration.DefaultGpsLineType = lNewLineClass;

                    mSettingAdapter.NotifyDataSetChanged();
                }
            }
        }

        private void OnDefaultGpsAreaType()
        {
            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            // Same flow as the point type, using the area feature kind and area class enum.
            FeatureEditTypeView lView = new FeatureEditTypeView(WelvaZo.Core.Feature.FeatureType.eArea,
                (ushort) WelvaZo.Core.Map.Configuration.DefaultGpsAreaType,
                WelvaZo.Core.FeatureArea.GetLabelFont(WelvaZo.Core.Map.Configuration.DefaultGpsAreaType),
                OnDefaultGpsAreaTypeComplete);
            lView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lView.ShowAtLocation(lView.ContentView, GravityFlags.Center, 0, 0);
        }

        private void OnDefaultGpsAreaTypeComplete(FeatureEditTypeView.ReturnCode aCode, ushort aClass)
        {
            if (aCode == FeatureEditTypeView.ReturnCode.OK)
            {
                WelvaZo.Core.FeatureClass.AreaFeatureClass lNewAreaClass = (WelvaZo.Core.FeatureClass.AreaFeatureClass)aClass;

                if (lNewAreaClass != WelvaZo.Core.Map.Configuration.DefaultGpsAreaType)
                {
                    WelvaZo.Core.Map.Configuration.DefaultGpsAreaType = lNewAreaClass;

                    mSettingAdapter.NotifyDataSetChanged();
                }
            }
        }

        private void OnGpsAutoSound()
        {
            // Full-screen sound menu starting from the current sound file; only a different
            // filename is stored.
            GpsSoundMenuView lMenuView = new GpsSoundMenuView(WelvaZo.Core.Map.Configuration.GpsAutoSoundFilename, OnGpsAutoSoundSelectComplete);

            lMenuView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lMenuView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels;
            lMenuView.ShowAtLocation(lMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnGpsAutoSoundSelectComplete(GpsSoundMenuView.ReturnCode aCode, string aFilename)
        {
            if ((aCode == GpsSoundMenuView.ReturnCode.OK) && (WelvaZo.Core.Map.Configuration.GpsAutoSoundFilename != aFilename))
            {
                WelvaZo.Core.Map.Configuration.GpsAutoSoundFilename = aFilename;

                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnGpsAveMinHorzAccuracy()
        {
            // The averaging accuracy accepts 1 to 100 and is stored as whole meters; an entry of
            // 2.5 becomes 2.
            uint lMin = 1;
            uint lMax = 100;

            new NumericInputDialog(string.Format(Core.Localization.GetString("fmt_min_horz_acc"), lMin, lMax), WelvaZo.Core.Map.Configuration.GpsAveMinHorzAccMeter, lMin, lMax, OnGpsAveMinHorzAccuracyComplete).ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
        }

        private void OnGpsAveMinHorzAccuracyComplete(NumericInputDialog.ReturnCode aCode, double aValue)
        {
            if (aCode == NumericInputDialog.ReturnCode.OK)
            {
                WelvaZo.Core.Map.Configuration.GpsAveMinHorzAccMeter = (uint)aValue;
                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnGpsAveShowDataPoints()
        {
            WelvaZo.Core.Map.Configuration.GpsAveShowDataPoints = !WelvaZo.Core.Map.Configuration.GpsAveShowDataPoints;
            mSettingAdapter.NotifyDataSetChanged();

            // The averaging data points are drawn on the map, so this requests a redraw alongside
            // the row refresh.
            MainActivity.Instance.MainView.RedrawNeeded(false, false, true);
        }

        private void OnGpsPoleHeightMeter()
        {
            if (WelvaZo.Core.ProModule.IsLicenseValid())
            {
                double lMin = 0.0;
                double lMax = 1000.0;
                // The current height is rounded to two decimals before it is shown, and the
                // allowed range is 0 to 1000 m.
                new NumericInputDialog(string.Format(Core.Localization.GetString("enter_pole_height"), lMin, lMax), Math.Round(WelvaZo.Core.Map.Configuration.GpsPoleHeightMeter, 2), lMin, lMax, OnGpsPoleHeightMeterComplete).ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            }
            else
            {
                MessageDialog lDialog = new MessageDialog(WelvaZo.Core.Localization.GetString("pro_module"), WelvaZo.Core.Localization.GetString("pm_required_pole_height"), MessageDialog.Type.OK, false, 0, null);
                lDialog.Show();
            }
        }

        private void OnGpsPoleHeightMeterComplete(NumericInputDialog.ReturnCode aCode, double aValue)
        {
            if (aCode == NumericInputDialog.ReturnCode.OK)
            {
                // Math.Round to two decimals before the float cast; for example, 1.2349 is stored
                // as 1.23, the same precision the row displays.
                WelvaZo.Core.Map.Configuration.GpsPoleHeightMeter = (float)Math.Round(aValue, 2);
                mSettingAdapter.NotifyDataSetChanged();

                MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
            }
        }

        private void OnAddIndexAttribute()
        {
            // The attribute and editor toggles only flip the flag and refresh the list; nothing on
            // the main view depends on them right away.
            WelvaZo.Core.Map.Configuration.AddIndexAttribute = !WelvaZo.Core.Map.Configuration.AddIndexAttribute;
            mSettingAdapter.NotifyDataSetChanged();
        }

        private void OnAddTimestampAttribute()
        {
            WelvaZo.Core.Map.Configuration.AddTimestampAttribute = !WelvaZo.Core.Map.Configuration.AddTimestampAttribute;
            mSettingAdapter.NotifyDataSetChanged();
        }

        private void OnAddGpsAttributes()
        {
            WelvaZo.Core.Map.Configuration.AddGpsAttributes = !WelvaZo.Core.Map.Configuration.AddGpsAttributes;
            mSettingAdapter.NotifyDataSetChanged();
        }

        private void OnAddCoordBoundsAttributes()
        {
            WelvaZo.Core.Map.Configuration.AddCoordBoundsAttributes = !WelvaZo.Core.Map.Configuration.AddCoordBoundsAttributes;
            mSettingAdapter.NotifyDataSetChanged();
        }

        private void OnSaveAttachedCameraImages()
        {
            WelvaZo.Core.Map.Configuration.SaveAttachedCameraImages = !WelvaZo.Core.Map.Configuration.SaveAttachedCameraImages;
            mSettingAdapter.NotifyDataSetChanged();
        }

        private void OnNotationEditorAutoCap()
        {
            WelvaZo.Core.Map.Configuration.NotationEditorAutoCap = !WelvaZo.Core.Map.Configuration.NotationEditorAutoCap;
            mSettingAdapter.NotifyDataSetChanged();
        }

        private void OnNotationEditorAutoCorrect()
        {
            WelvaZo.Core.Map.Configuration.NotationEditorAutoCorrect = !WelvaZo.Core.Map.Configuration.NotationEditorAutoCorrect;
            mSettingAdapter.NotifyDataSetChanged();
        }

        private void OnAttachedAudioFormat()
        {
            GenericMenuView.ItemDataList lItems = new GenericMenuView.ItemDataList();
            // Entry IDs are the audio format enum values, and the format text comes from
            // FeatureEditAttachedAudioView, the same source as the row's value.
            lItems.Add(new GenericMenuView.ItemData((int) WelvaZo.Core.Configuration.AudioFormat.LoFiMP4, FeatureEditAttachedAudioView.GetAttachedAudioFormatDesc(WelvaZo.Core.Configuration.AudioFormat.LoFiMP4), true));
            lItems.Add(new GenericMenuView.ItemData((int) WelvaZo.Core.Configuration.AudioFormat.HiFiMP4, FeatureEditAttachedAudioView.GetAttachedAudioFormatDesc(WelvaZo.Core.Configuration.AudioFormat.HiFiMP4), true));
            lItems.Add(new GenericMenuView.ItemData((int) WelvaZo.Core.Configuration.AudioFormat.LoFiWAV, FeatureEditAttachedAudioView.GetAttachedAudioFormatDesc(WelvaZo.Core.Configuration.AudioFormat.LoFiWAV), true));
            lItems.Add(new GenericMenuView.ItemData((int) WelvaZo.Core.Configuration.AudioFormat.HiFiWAV, FeatureEditAttachedAudioView.GetAttachedAudioFormatDesc(WelvaZo.Core.Configuration.AudioFormat.HiFiWAV), true));

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            // The current format is passed as its int value, the same numbering as the entry IDs.
            GenericMenuView lMenuView = new GenericMenuView(WelvaZo.Core.Localization.GetString("select_attached_audio_format"), lItems, (int)WelvaZo.Core.Map.Configuration.AttachedAudioFormat, OnAttachedAudioFormatComplete);
            lMenuView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lMenuView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lMenuView.ShowAtLocation(lMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnAttachedAudioFormatComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if (aCode == GenericMenuView.ReturnCode.OK)
            {
                WelvaZo.Core.Configuration.AudioFormat lNewAudioFormat = (WelvaZo.Core.Configuration.AudioFormat)aItemID;

                if (lNewAudioFormat != WelvaZo.Core.Map.Configuration.AttachedAudioFormat)
                {
                    WelvaZo.Core.Map.Configuration.AttachedAudioFormat = lNewAudioFormat;
                    mSettingAdapter.NotifyDataSetChanged();
                }
            }
        }

        private void OnProjection()
        {
            // Editing the global projection needs a valid pro module license; the editor starts
            // from the current global projection, which may be null.
            if (WelvaZo.Core.ProModule.IsLicenseValid())
            {
                WelvaZo.Droid.ProjectionView lView = new WelvaZo.Droid.ProjectionView(WelvaZo.Core.CoordinateTransforms.GlobalProjection, OnProjectionEditComplete);
                lView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
                lView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels;
                lView.ShowAtLocation(lView.ContentView, GravityFlags.NoGravity, 0, 0);
            }
            else
            {
                MessageDialog lDialog = new MessageDialog(WelvaZo.Core.Localization.GetString("pro_module"), WelvaZo.Core.Localization.GetString("pm_required_global_proj"), MessageDialog.Type.OK, false, 0, null);
                lDialog.Show();
            }
        }

        private void OnProjectionEditComplete(ProjectionView.ReturnCode aCode, WelvaZo.Core.Projection aProj)
        {
            // A null current projection always counts as a change. Otherwise the result is applied
            // only if Equals reports a difference. The projection is handed to the main view, not
            // written to configuration here.
            if ((aCode == ProjectionView.ReturnCode.OK) && ((WelvaZo.Core.CoordinateTransforms.GlobalProjection == null) || !WelvaZo.Core.CoordinateTransforms.GlobalProjection.Equals(aProj)))
            {
                MainActivity.Instance.MainView.SetProjection(aProj);

                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnMapFolder()
        {
            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            // The map folder view reports only whether anything changed, and the row text is read
            // from configuration on rebind.
            MapFolderView lPickerView = new MapFolderView(OnMapFolderSelectComplete);
            lPickerView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lPickerView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lPickerView.ShowAtLocation(lPickerView.ContentView, GravityFlags.Center, 0, 0);
        }

        private void OnMapFolderSelectComplete(bool aIsModified)
        {
            if (aIsModified)
            {
                mSettingAdapter.NotifyDataSetChanged();
            }
        }

        private void OnKeepAwake()
        {
            WelvaZo.Core.Map.Configuration.KeepAwake = !WelvaZo.Core.Map.Configuration.KeepAwake;
            mSettingAdapter.NotifyDataSetChanged();

            // The new flag value is passed to the activity right after the flip, so the screen
            // keep-awake state follows the check mark.
            MainActivity.Instance.SetKeepAwake(WelvaZo.Core.Map.Configuration.KeepAwake);
        }

        private void OnErrorLogLevel()
        {
            // Five entries whose IDs are the log level enum values, labelled by the adapter's log
            // level helper.
            GenericMenuView.ItemDataList lItems = new GenericMenuView.ItemDataList();
            lItems.Add(new GenericMenuView.ItemData((int) WelvaZo.Core.Configuration.LogLevel.Failure, mSettingAdapter.GetLogLevelDescription(WelvaZo.Core.Configuration.LogLevel.Failure), true));
            lItems.Add(new GenericMenuView.ItemData((int) WelvaZo.Core.Configuration.LogLevel.Error, mSettingAdapter.GetLogLevelDescription(WelvaZo.Core.Configuration.LogLevel.Error), true));
            lItems.Add(new GenericMenuView.ItemData((int) WelvaZo.Core.Configuration.LogLevel.Warning, mSettingAdapter.GetLogLevelDescription(WelvaZo.Core.Configuration.LogLevel.Warning), true));
            lItems.Add(new GenericMenuView.ItemData((int) WelvaZo.Core.Configuration.LogLevel.Information, mSettingAdapter.GetLogLevelDescription(WelvaZo.Core.Configuration.LogLevel.Information), true));
            lItems.Add(new GenericMenuView.ItemData((int) WelvaZo.Core.Configuration.LogLevel.Debug, mSettingAdapter.GetLogLevelDescription(WelvaZo.Core.Configuration.LogLevel.Debug), true));

            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            GenericMenuView lMenuView = new GenericMenuView(WelvaZo.Core.Localization.GetString("select_error_log_detail_level"), lItems, (int) WelvaZo.Core.Map.Configuration.ErrorLogLevel, OnErrorLogLevelComplete);
            lMenuView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lMenuView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lMenuView.ShowAtLocation(lMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnErrorLogLevelComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if (aCode == GenericMenuView.ReturnCode.OK)
            {
                WelvaZo.Core.Configuration.LogLevel lNewLogLevel = (WelvaZo.Core.Configuration.LogLevel) aItemID;

                if (lNewLogLevel != WelvaZo.Core.Map.Configuration.ErrorLogLevel)
                {
                    WelvaZo.Core.Map.Configuration.ErrorLogLevel = lNewLogLevel;

                    mSettingAdapter.NotifyDataSetChanged();

                    // Called after the new level is stored, so the logging code sees the updated
                    // configuration.
                    WelvaZo.Core.exc.LogLevelChange();
                }
            }
        }

        private void OnEnableDeviceDiscovery()
        {
            WelvaZo.Core.Map.Configuration.EnableDeviceDiscovery = !WelvaZo.Core.Map.Configuration.EnableDeviceDiscovery;
            // The new flag is passed to the main view's discovery switch before the row is
            // refreshed.
            MainActivity.Instance.MainView.EnableDataManagementDiscovery(WelvaZo.Core.Map.Configuration.EnableDeviceDiscovery);
            mSettingAdapter.NotifyDataSetChanged();
        }

        private void OnEnableAutoSave()
        {
            WelvaZo.Core.Map.Configuration.EnableAutoSave = !WelvaZo.Core.Map.Configuration.EnableAutoSave;
            // The map instance receives the new autosave flag directly after it is flipped.
            WelvaZo.Core.Map.Instance.EnableAutoSave(WelvaZo.Core.Map.Configuration.EnableAutoSave);
            mSettingAdapter.NotifyDataSetChanged();
        }

        private void OnPermissions()
        {
            int lStatusHeight = MainActivity.Instance.GetStatusBarHeight();

            // The permissions view takes no callback, so nothing in this list changes when it
            // closes.
            global::WelvaZo.Droid.PermissionsView lView = new global::WelvaZo.Droid.PermissionsView();
            lView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            lView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - lStatusHeight;
            lView.ShowAtLocation(lView.ContentView, GravityFlags.Center, 0, 0);
        }

        private void OnTrackUsage()
        {
            WelvaZo.Core.Map.Configuration.TrackUsage = !WelvaZo.Core.Map.Configuration.TrackUsage;
            // The usage tracker is enabled or disabled to match the new flag.
            WelvaZo.Core.Map.UsageTracker.Enable(WelvaZo.Core.Map.Configuration.TrackUsage);
            mSettingAdapter.NotifyDataSetChanged();
        }

        private void OnRestoreDefaults()
        {
            // A yes/no prompt; only Yes in OnRestoreDefaultsComplete resets anything.
            MessageDialog lDialog = new MessageDialog("", Core.Localization.GetString("restore_defaults_question"), MessageDialog.Type.YesNo, false, 0, OnRestoreDefaultsComplete);
            lDialog.Show();
        }

        private void OnRestoreDefaultsComplete(MessageDialog.ReturnCode aCode, int aInstance)
        {
            if (aCode == MessageDialog.ReturnCode.Yes)
            {
                // SetDefaults changes only the stored configuration. The calls that follow repeat,
                // in one pass, what the individual handlers do after a change, so the main view,
                // activity, shader, autosave and usage tracker follow the restored values.
                WelvaZo.Core.Map.Configuration.SetDefaults();

                mSettingAdapter.NotifyDataSetChanged();

                MainActivity.Instance.MainView.ShowFilename();
                MainActivity.Instance.MainView.UpdateLocationDisplay();
                MainActivity.Instance.MainView.UpdateScaleViewOverlay();
                MainActivity.Instance.MainView.UpdateShortcutBar();
                MainActivity.Instance.MainView.SetCoordinateInfoViewLocation(WelvaZo.Core.Map.Configuration.CoordinateInfoViewLocation);
                MainActivity.Instance.MainView.SetScaleViewLocation(WelvaZo.Core.Map.Configuration.ScaleViewLocation);
                MainActivity.Instance.MainView.SetCompassViewLocation(WelvaZo.Core.Map.Configuration.CompassViewLocation);
                MainActivity.Instance.SetMapOrientation(WelvaZo.Core.Map.Configuration.MapOrientation);
                WelvaZo.Core.RasterOverlay.SetSharedShader(WelvaZo.Core.Map.Configuration.ShaderName);
                MainActivity.Instance.MainView.EnableDataManagementDiscovery(WelvaZo.Core.Map.Configuration.EnableDeviceDiscovery);
                WelvaZo.Core.Map.Instance.EnableAutoSave(WelvaZo.Core.Map.Configuration.EnableAutoSave);
                WelvaZo.Core.Map.UsageTracker.Enable(WelvaZo.Core.Map.Configuration.TrackUsage);

                // One map redraw at the end covers the background, shader and label changes the
                // reset may have caused.
                MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
            }
        }

        private void OnBack(object aSender, EventArgs aArgs)
        {
            // Closing goes through the overridden Dismiss, so the main view's configuration flag
            // is cleared on this path too.
            Dismiss();
        }

        public override void Dismiss()
        {
            // The flag is cleared before the base class closes the window.
            MainActivity.Instance.MainView.SetConfigShowing(false);
            base.Dismiss();
        }

        // Private members ********************************************************

        private RelativeLayout mLayoutRoot;

        /// <summary>
        /// Created once in the constructor and shared by every handler that refreshes or rebuilds
        /// the list.
        /// </summary>
        private SettingAdapter mSettingAdapter;
    }
}
