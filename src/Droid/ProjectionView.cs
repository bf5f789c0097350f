/*
 * Provides a popup editor for a map projection's system, zone, datum, planar units and numeric
 * parameters. The nested adapter keeps a working copy of those properties, loaded from a
 * Projection by SaveProjectionProperties, and turns them into a flat list of rows with
 * SetItemData. Each adapter setter follows the same sequence: compare with the current value, run
 * a change handler, rebuild the rows, then notify the ListView. Tapping a row opens a menu or
 * numeric dialog, and that dialog's completion callback feeds the chosen value back through an
 * adapter setter. OK builds a new Projection from the adapter state and hands it to the
 * EditComplete callback. Cancel hands back null.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using WelvaZo.Core;
using MapDatum = WelvaZo.Core.Datum;
using static WelvaZo.Core.ProjectionViewData;
using String = System.String;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    // Implements the editing view for projection parameters
    public class ProjectionView : PopupWindow
    {
        // Holds the content of a single row in the ListView
        private struct ItemData
        {
            /// <summary>
            /// mLabel is the row's main text, and mDetail is the second line that Property rows
            /// show beneath it. Header rows display only mLabel.
            /// </summary>
            public string mLabel;
            public string mDetail;
            /// <summary>
            /// mRowContent decides how OnSettingClicked routes a tap and whether IsEnabled allows
            /// it. mViewType selects which row layout GetView inflates.
            /// </summary>
            public RowContent mRowContent;
            public ItemViewType mViewType;

            public ItemData(string aLabel, string aDetail, RowContent aRowContent, ItemViewType aViewType)
            {
                mLabel = aLabel;
                mDetail = aDetail;
                mRowContent = aRowContent;
                mViewType = aViewType;
            }
        }

        // Holds the rows of the ListView
        private class ItemDataList : List<ItemData>
        {
            public ItemDataList() { }
            public ItemDataList(int aCapacity) : base(aCapacity) { }
        }

        // Holds metadata about projection attributes (like central meridian)
        // including the current value as well as string representations of the
        // value's name and the current value itself.
        private class AttrInfo
        {
            /// <summary>
            /// mValue is the number that BuildProjection later passes to CreateProjection, and
            /// mValueStr is the text shown in the row. SaveAttribute and OnEditAttributeComplete
            /// each set both fields together so that they stay in step.
            /// </summary>
            public ProjAttr mAttr;
            public double mValue;
            public string mNameStr;
            public string mValueStr;

            public AttrInfo(ProjAttr aAttr, double aValue, string aNameStr, string aValueStr)
            {
                mAttr = aAttr;
                mValue = aValue;
                mNameStr = aNameStr;
                mValueStr = aValueStr;
            }
        }

        // Holds a list of AttrInfos associated with a particular map projection.
        private class AttrInfoList : List<AttrInfo>
        {
            public AttrInfoList() { }
            public AttrInfoList(int aCapacity) : base(aCapacity) { }
        }

        // Implements the ListView adapter which supplies the items to
        // display as well as the layout of the views.
        private class ProjectionAdapter : BaseAdapter<ItemData>
        {
            /// <summary>
            /// These fields are the adapter's working copy of the projection.
            /// SaveProjectionProperties replaces all of them at once, and the individual setters
            /// change them one at a time.
            /// </summary>
            private ProjSys mProjSys;
            /// <summary>
            /// A zone of 0 means no zone is set. In that case HandleZoneChange and
            /// SaveProjectionProperties leave the ZONE attribute out when they create a projection.
            /// </summary>
            private int mZone;
            /// <summary>
            /// This list is readonly and is refilled in place, so callers of GetZoneInfoList hold
            /// the live list. It is empty for projections that are not zoned. That makes the Zone
            /// row disabled and causes OnZone to show nothing.
            /// </summary>
            private readonly ZonedProjection.ZoneInfoList mZoneInfoList = new ZonedProjection.ZoneInfoList();
            private MapDatum mDatum;
            private Unit mUnit;
            /// <summary>
            /// Attributes are kept in display order. For UTM and SPCS, the projection's own
            /// attributes come first and the base projection's attributes are appended after them.
            /// GetAttrInfo relies on this order matching the row order.
            /// </summary>
            private readonly AttrInfoList mAttrs = new AttrInfoList();
            private bool mIsMeshBased;
            /// <summary>
            /// SetItemData rebuilds this list from scratch on every change, and the adapter's
            /// indexer and Count read from it.
            /// </summary>
            private readonly ItemDataList mItems;

            public ProjectionAdapter(Projection aProj)
            {
                // The properties must be saved before SetItemData runs, because the rows are built
                // entirely from the fields that SaveProjectionProperties fills.
                SaveProjectionProperties(aProj);
                mItems = new ItemDataList();
                SetItemData();
            }

            public ProjSys GetProjSys()
            {
                return mProjSys;
            }

            public void SetProjSys(ProjSys aProjSys)
            {
                // Choosing the system that is already selected does nothing. This keeps any edited
                // attribute values, because HandleProjSysChange would otherwise reload defaults
                // and discard them.
                if (mProjSys != aProjSys)
                {
                    mProjSys = aProjSys;
                    // mIsMeshBased has to be set before HandleProjSysChange, because that method
                    // branches on it. SaveProjectionProperties may then overwrite it with the
                    // value read from the projection it loads.
                    mIsMeshBased = !IsNativelySupportedProjSys(aProjSys);
                    HandleProjSysChange();
                    SetItemData();
                    NotifyDataSetChanged();
                }
            }

            public bool IsMeshBased()
            {
                return mIsMeshBased;
            }

            public int GetZone()
            {
                return mZone;
            }

            public void SetZone(int aZone)
            {
                // A real zone change rebuilds the projection for the new zone. This replaces the
                // attribute list, so attribute edits made earlier are lost.
                if (mZone != aZone)
                {
                    mZone = aZone;
                    HandleZoneChange();
                    SetItemData();
                    NotifyDataSetChanged();
                }
            }

            public ZonedProjection.ZoneInfoList GetZoneInfoList()
            {
                return mZoneInfoList;
            }

            public MapDatum GetDatum()
            {
                return mDatum;
            }

            public void SetDatum(MapDatum aDatum)
            {
                // HandleDatumChange does nothing, so a new datum only updates mDatum and the Datum
                // row. The zone list and attribute values stay as they were until some other
                // change reloads them.
                if (mDatum != aDatum)
                {
                    mDatum = aDatum;
                    HandleDatumChange();
                    SetItemData();
                    NotifyDataSetChanged();
                }
            }

            public Unit GetUnit()
            {
                return mUnit;
            }

            public void SetUnit(Unit aUnit)
            {
                if (mUnit != aUnit)
                {
                    // HandleUnitChange is empty, so only mUnit and the Units row change here. The
                    // new unit is used later, when BuildProjection creates the projection.
                    mUnit = aUnit;
                    HandleUnitChange();
                    SetItemData();
                    NotifyDataSetChanged();
                }
            }

            public AttrInfoList GetAttrInfoList()
            {
                // This returns the live list rather than a copy. BuildProjection reads it directly
                // to collect the final attribute values.
                return mAttrs;
            }

            public AttrInfo GetAttrInfo(int aPosition)
            {
                // Attribute rows begin immediately after the AttributesHeader row. RowContent's
                // enum order matches the order in which SetItemData adds the four fixed rows and
                // the header, so the header sits at position 4 and startIndex is 5. For example, a
                // tap at position 7 maps to mAttrs[2].
                int startIndex = (int)RowContent.AttributesHeader + 1;
                int index = aPosition - startIndex;
                if (index <= mAttrs.Count)
                {
                    return mAttrs[index];
                }
                return null;
            }

            public void SetAttrInfo(AttrInfo aAttrInfo)
            {
                // Entries are matched by ProjAttr, and only the first match is updated before the
                // method returns. OnEditAttributeComplete passes the same object that GetAttrInfo
                // returned, so the loop finds that entry and copies its own values onto it.
                foreach (AttrInfo attrInfo in mAttrs)
                {
                    if (attrInfo.mAttr == aAttrInfo.mAttr)
                    {
                        attrInfo.mValue = aAttrInfo.mValue;
                        attrInfo.mValueStr = aAttrInfo.mValueStr;
                        HandleAttrChange();
                        SetItemData();
                        NotifyDataSetChanged();
                        return;
                    }
                }
            }

            public override long GetItemId(int aPosition)
            {
                // Row positions double as ids. That is enough here because the whole row list is
                // rebuilt on every change.
                return aPosition;
            }

            public override ItemData this[int aPosition] => mItems[aPosition];
            public override int Count => mItems.Count;
            /// <summary>
            /// NumTypes is the last enum member, so its value of 2 equals the number of row
            /// layouts. Android needs this count so that recycled views are reused only for rows of
            /// the same type.
            /// </summary>
            public override int ViewTypeCount => (int)ItemViewType.NumTypes;

            public override int GetItemViewType(int aPosition)
            {
                return (int)mItems[aPosition].mViewType;
            }

            public override bool IsEnabled(int aPosition)
            {
                // Rows that report disabled here are shown but cannot be tapped in the ListView.
                bool enabled = false;

                ItemData data = mItems[aPosition];

                switch (data.mRowContent)
                {
                    case RowContent.ProjSys:
                        enabled = true;
                        break;

                    case RowContent.Zone:
                        // The Zone row is tappable only when the current projection has zones to
                        // choose from.
                        enabled = !mZoneInfoList.IsEmpty();
                        break;

                    case RowContent.Datum:
                    case RowContent.Units:
                        enabled = false;
                        break;

                    case RowContent.AttributesHeader:
                        enabled = false;
                        break;

                    case RowContent.Attribute:
                        // Numeric parameters can be edited only for standard projections other
                        // than UTM. Mesh-based projections take their parameters from MainView,
                        // and UTM parameters follow from the zone.
                        enabled = !mIsMeshBased && mProjSys != ProjSys.UTM;
                        break;

                    default:
                        exc.Assert(false);
                        break;
                }

                return enabled;
            }

            /// <summary>
            /// Gets the view for a specified row in the ListView
            /// </summary>
            /// <param name="aPosition">The row index. Zero based.</param>
            /// <param name="aConvertView">If not null, this is a previously used and now otherwise unreferenced view which
            /// can be recycled to avoid having to instantiate a new one.</param>
            /// <param name="aParent">The parent ViewGroup.</param>
            /// <returns>The view for a specified row in the ListView</returns>
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ItemData item = mItems[aPosition];
                View view = aConvertView;
                // A new view is inflated only when the ListView offers no view to recycle. Because
                // GetItemViewType is consistent, a recycled view always has the layout that this
                // row needs.
                if (view == null)
                {
                    // create the view
                    LayoutInflater inflater = MainActivity.Instance.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                    exc.Assert(inflater != null);
                    switch ((ItemViewType)GetItemViewType(aPosition))
                    {
                        case ItemViewType.Header:
                            view = inflater.Inflate(Resource.Layout.list_row_projection_header, null);
                            break;

                        case ItemViewType.Property:
                            view = inflater.Inflate(Resource.Layout.list_row_projection_property, null);
                            break;

                        default:
                            exc.Assert(false);
                            break;
                    }
                }

                // fill in the view with our item info
                switch ((ItemViewType)GetItemViewType(aPosition))
                {
                    case ItemViewType.Header:
                        TextView headerLabelText = view.FindViewById<TextView>(Resource.Id.list_row_projection_header_label);
                        headerLabelText.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
                        headerLabelText.SetTextColor(AppPalette.ViewListHeaderText);
                        headerLabelText.Text = item.mLabel;
                        break;

                    case ItemViewType.Property:
                        // label
                        TextView propertyLabelText = view.FindViewById<TextView>(Resource.Id.list_row_projection_header_label);
                        propertyLabelText.SetTextColor(AppPalette.ViewListEnabledText);
                        propertyLabelText.Text = item.mLabel;

                        // detail text, appears beneath label text to give additional information
                        TextView detailText = view.FindViewById<TextView>(Resource.Id.list_row_projection_property_value);
                        detailText.SetTextColor(AppPalette.ViewListEnabledText);
                        detailText.Text = item.mDetail;
                        break;

                    default:
                        exc.Assert(false);
                        break;
                }

                return view;
            }

            private void HandleProjSysChange()
            {
                // The old zone and zone list are cleared before loading, because a zone number
                // from one system means nothing in another.
                mZone = 0;
                mZoneInfoList.Clear();

                if (mIsMeshBased)
                {
                    // A mesh-based system cannot be built from parameters, so the projection is
                    // fetched from MainView and its properties are copied wholesale.
                    MeshBasedProjection meshBasedProj = MainActivity.Instance.MainView.GetAvailableMeshBasedProjection(mProjSys);
                    exc.Assert(meshBasedProj != null);
                    if (meshBasedProj != null)
                    {
                        SaveProjectionProperties(meshBasedProj);
                        return;
                    }
                }
                else
                {
                    // New standard projections start on WGS 84, except SPCS, which starts on
                    // NAD83.
                    MapDatum datum = MapDatum.WGS_84;
                    if (mProjSys == ProjSys.SPCS)
                        datum = MapDatum.NAD83;

                    Unit unit = Unit.ARC_DEGREES;
                    // GEO works in degrees, while every listed planar system works in meters. Any
                    // other system falls through to the default branch.
                    switch (mProjSys)
                    {
                        case ProjSys.GEO:
                            unit = Unit.ARC_DEGREES;
                            break;

                        case ProjSys.UTM:
                        case ProjSys.SPCS:
                        case ProjSys.LAMCC:
                        case ProjSys.MERCAT:
                        case ProjSys.TM:
                            unit = Unit.METERS;
                            break;

                        default:
                            exc.Assert(false);
                            break;
                    }

                    // get the default operating parameters for this projection
                    Projection.ProjAttrValList lAttrVals = new Projection.ProjAttrValList();

                    // in the case of UTM/SPCS, we have to restrict the parameters based on a specific zone.  Set one based on the current map position, if possible.
                    switch (mProjSys)
                    {
                        case ProjSys.UTM:
                            int zone = 0;
                            // UTM takes its starting zone from the current map centre. If no valid
                            // zone is found for that position, no ZONE attribute is added and
                            // CreateProjection chooses its own.
                            if (GetDefaultZoneForPos(mProjSys, datum, ref zone))
                            {
                                Projection.ProjAttrValueType zoneVal = new Projection.ProjAttrValueType(ProjAttr.ZONE, zone);
                                lAttrVals.Add(zoneVal);
                            }
                            break;

                        case ProjSys.SPCS:
                            {
                                ZonedProjection.ZoneInfoList zoneInfoList = new ZonedProjection.ZoneInfoList();
                                ZonedProjection.GetZoneInfoList(mProjSys, datum, zoneInfoList);
                                // SPCS starts on the first zone listed for the datum. If the list
                                // is empty, no zone attribute is passed.
                                if (!zoneInfoList.IsEmpty())
                                {
                                    Projection.ProjAttrValueType zoneVal = new Projection.ProjAttrValueType(ProjAttr.ZONE, zoneInfoList[0].mZone);
                                    lAttrVals.Add(zoneVal);
                                }


                                break;
                            }
                    }

                    // The freshly created projection supplies the default parameters through
                    // SaveProjectionProperties. If creation returns null, the fields keep whatever
                    // they held before; the zone has already been reset to 0 at this point.
                    Projection proj = Projection.CreateProjection(mProjSys, datum, unit, lAttrVals);
                    exc.Assert(proj != null);
                    if (proj != null)
                    {
                        SaveProjectionProperties(proj);
                    }
                }
            }

            private void HandleZoneChange()
            {
                Projection proj;
                // For mesh-based systems the zone cannot be changed through parameters, so the
                // projection from MainView is simply loaded again.
                if (mIsMeshBased)
                {
                    proj = MainActivity.Instance.MainView.GetAvailableMeshBasedProjection(mProjSys);
                }
                else
                {
                    Projection.ProjAttrValList attrVals = new Projection.ProjAttrValList();
                    // A zone of 0 is left out, so CreateProjection receives no ZONE attribute.
                    if (mZone != 0)
                    {
                        attrVals.Add(new Projection.ProjAttrValueType(ProjAttr.ZONE, mZone));
                    }

                    proj = Projection.CreateProjection(mProjSys, mDatum, mUnit, attrVals);
                }

                // If no projection could be made, the previous properties and attribute list are
                // kept, but mZone still holds the newly chosen zone.
                if (proj != null)
                {
                    SaveProjectionProperties(proj);
                }
            }

            private void HandleDatumChange()
            {
                //NOTE: no action currently needed
            }

            private void HandleUnitChange()
            {
                //NOTE: no actions currently needed
            }

            private void HandleAttrChange()
            {
                //NOTE: no actions currently needed
            }

            // UTM/SPCS projections are tied to a specific zone, so when switching to that
            // projection, look up the zone based on the current map position.
            private bool GetDefaultZoneForPos(ProjSys aProjSys, MapDatum aDatum, ref int aZone)
            {
                // An empty zone list means that zones do not apply to this system and datum, so no
                // default zone exists.
                ZonedProjection.ZoneInfoList zoneInfoList = new ZonedProjection.ZoneInfoList();
                ZonedProjection.GetZoneInfoList(mProjSys, mDatum, zoneInfoList);
                if (zoneInfoList.IsEmpty())
                {
                    return false;
                }

                // get the global map position as a lat/lon, so we can determine the correct zone
                double lat = 0;
                double lon = 0;
                bool gotPoint = false;

                // The centre of the world bounds is in the global projection's coordinates. It has
                // to be converted back to latitude and longitude before a zone can be looked up.
                Projection baseProj = CoordinateTransforms.GlobalProjection;
                if (baseProj != null)
                {
                    Point2Dd globalCenterPoint = CoordinateMapper.GetWorldBounds().Center();
                    lat = globalCenterPoint.Y;
                    lon = globalCenterPoint.X;
                    // X and Y are handed over as longitude and latitude and overwritten in place.
                    // gotPoint stays false if there is no global projection or the conversion
                    // fails.
                    gotPoint = baseProj.ProjectPointToLatLon(ref lon, ref lat);
                }

                if (gotPoint)
                {
                    // figure out what the zone would be for a UTM or SPCS projection in this datum and location
                    aZone = ZonedProjection.GetZoneNumber(aProjSys, aDatum, lat, lon);

                    // make sure this is a valid zone for this location
                    if (zoneInfoList.GetZoneIndex(aZone) != -1)
                    {
                        return true;
                    }
                }

                return false;
            }

            private void SaveProjectionProperties(Projection aProj)
            {
                // Every working field is overwritten from aProj, so this method serves both
                // initial loading and reloading after a system or zone change.
                mProjSys = aProj.GetProjectionSystem();
                mDatum = aProj.GetDatum();
                mUnit = aProj.GetUnit();
                mIsMeshBased = aProj.IsMeshBasedProjection();
                // Only zoned projections carry a zone and a zone list. For any other projection
                // the zone is reset to 0 and the list is emptied, which disables the Zone row.
                if (aProj is ZonedProjection)
                {
                    mZone = ((ZonedProjection)aProj).GetZone();
                    ZonedProjection.GetZoneInfoList(mProjSys, mDatum, mZoneInfoList);
                }
                else
                {
                    mZone = 0;
                    mZoneInfoList.Clear();
                }

                // The attribute list is rebuilt from scratch, so any values the user edited are
                // replaced by those read from aProj.
                mAttrs.Clear();
                Projection.ProjAttrList attrList = new Projection.ProjAttrList();
                Projection.GetValidAttributes(mProjSys, attrList, false);

                foreach (ProjAttr attr in attrList)
                {
                    SaveAttribute(aProj, attr);
                }

                // UTM and SPCS expose their underlying projection's parameters as well. A
                // projection for the current zone is created, and the attributes of its base
                // projection are appended after the projection's own attributes.
                if (mProjSys == ProjSys.UTM || mProjSys == ProjSys.SPCS)
                {
                    Projection.ProjAttrValList attrVals = new Projection.ProjAttrValList();
                    if (mZone != 0)
                    {
                        attrVals.Add(new Projection.ProjAttrValueType(ProjAttr.ZONE, mZone));
                    }

                    Projection utmProj = Projection.CreateProjection(mProjSys, mDatum, mUnit, attrVals);
                    if (utmProj != null)
                    {
                        Projection offsetProj = utmProj.GetBaseProjection();
                        if (offsetProj != null)
                        {
                            // A Lambert conformal conic base projection whose two standard
                            // parallels differ has its scale factor fixed at 1.0. That attribute
                            // is therefore hidden below.
                            bool isLambertWithDifferentParallels = false;
                            if (offsetProj.GetProjectionSystem() == ProjSys.LAMCC)
                            {
                                double firstParallel = 0.0;
                                bool gotFirst = offsetProj.GetAttributeValue(ProjAttr.FIRST_STANDARD_PARALLEL, ref firstParallel);
                                double secondParallel = 0.0;
                                bool gotSecond = offsetProj.GetAttributeValue(ProjAttr.SECOND_STANDARD_PARALLEL, ref secondParallel);

                                if (gotFirst && gotSecond && firstParallel != secondParallel)
                                {
                                    isLambertWithDifferentParallels = true;
                                }
                            }

                            Projection.ProjAttrList offsetAttrList = new Projection.ProjAttrList();
                            Projection.GetValidAttributes(offsetProj.GetProjectionSystem(), offsetAttrList, false);
                            foreach (ProjAttr attr in offsetAttrList)
                            {
                                // The rotation angle is never listed for the base projection.
                                if (attr != ProjAttr.ROTATION_ANGLE) // only used for CSN projections
                                {
                                    if (!isLambertWithDifferentParallels || attr != ProjAttr.CENTRAL_MERIDIAN_SCALE_FACTOR)
                                    {
                                        // don't show scale factor for Lambert if the equal lat parallels don't match, it's forced to 1.0 for this case
                                        SaveAttribute(offsetProj, attr);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            private void SaveAttribute(Projection aProj, ProjAttr aAttr)
            {
                Projection.ProjAttrInfoType attrInfo = Projection.GetAttributeInfo(aAttr);

                string attrName = attrInfo.mName;
                // Some rows get a different label. The scale factor uses a localized heading, and
                // for Mercator the origin latitude is labelled as the true-scale latitude.
                if (ProjAttr.CENTRAL_MERIDIAN_SCALE_FACTOR == aAttr)
                {
                    attrName = Localization.GetString("hdr_scale_factor");
                }
                else if (ProjAttr.ORIGIN_LATITUDE == aAttr && ProjSys.MERCAT == mProjSys)
                {
                    attrName = Projection.GetAttributeInfo(ProjAttr.TRUE_SCALE_LATITUDE).mName;
                }

                double lAttrDefVal = attrInfo.mDefVal;
                // The attribute's default value is used whenever the projection does not supply a
                // value for it.
                aProj.GetAttributeValue(aAttr, ref lAttrDefVal);
                // Attributes whose minimum is -180 are shifted by the datum's meridian, and then
                // one wrap is applied into the -180 to 180 range. For example, a value of 200 with
                // a datum meridian of 0 becomes 200 - 360 = -160. GEO projections are left
                // unshifted.
                if (-180.0 == attrInfo.mMinVal && (int)ProjSys.GEO != (int)mProjSys)
                {
                    // For attributes with a range of 360 (ie: central meridian), adjust the returned value to bring it
                    // into the -180 to 180 range for non-geographic projections.
                    lAttrDefVal -= DatumConvertor.GetDatumMeridian(mDatum);
                    if (lAttrDefVal > 180.0)
                    {
                        lAttrDefVal -= 360.0;
                    }
                    else if (lAttrDefVal < -180.0)
                    {
                        lAttrDefVal += 360.0;
                    }
                }

                String lAttrValStr;
                // Angles are formatted with 10 decimals. Meter values show no decimals when they
                // are whole numbers and 4 otherwise, so 1234.56789 becomes "1234.5679". Any other
                // unit falls back to 10 decimals.
                if (Unit.ARC_DEGREES == attrInfo.mUnit)
                {
                    lAttrValStr = string.Format("{0:0.0000000000}", lAttrDefVal);
                }
                else if (Unit.METERS == attrInfo.mUnit)
                {
                    //NOTE: since these are shown in edit boxes where a user could edit the floating point values, we don't want
                    //		them to be rounded too much (4 decimals should be plenty for most purposes, though 3 is rough with 1m resolution)
                    if ((int)(lAttrDefVal) == lAttrDefVal)
                        lAttrValStr = string.Format("{0:0.}", lAttrDefVal);
                    else
                        lAttrValStr = string.Format("{0:0.0000}", lAttrDefVal);
                }
                else
                {
                    lAttrValStr = string.Format("{0:0.0000000000}", lAttrDefVal);
                }

                StringUtils.RemoveTrailingZeroes(ref lAttrValStr, 0);

                // The shifted value is what gets stored. BuildProjection later passes this same
                // value back to CreateProjection.
                mAttrs.Add(new AttrInfo(aAttr, lAttrDefVal, attrName, lAttrValStr));
            }

            private void SetItemData()
            {
                // The rows are rebuilt from scratch, so their order is fixed. The four property
                // rows and the header always come first, followed by one row per attribute in
                // mAttrs order; GetAttrInfo depends on this.
                mItems.Clear();

                // Mesh-based systems have their name wrapped in the localized "fmt_mesh_based"
                // pattern, so the user can see that the parameters come from mesh data.
                string projValStr = mIsMeshBased ? string.Format(Localization.GetString("fmt_mesh_based"), ProjectionUtils.GetProjectionName(mProjSys)) : ProjectionUtils.GetProjectionName(mProjSys);
                mItems.Add(new ItemData(Localization.GetString("projection"), projValStr,
                    RowContent.ProjSys, ItemViewType.Property));

                // The Zone row is always present. GetZoneVal fills it with "N/A" when no zone
                // applies.
                mItems.Add(new ItemData(Localization.GetString("zone"), GetZoneVal(),
                    RowContent.Zone, ItemViewType.Property));

                mItems.Add(new ItemData(Localization.GetString("datum"), ProjectionUtils.DatumToString(mDatum),
                                        RowContent.Datum, ItemViewType.Property));

                mItems.Add(new ItemData(Localization.GetString("planar_units"),
                    GetUnitDisplayName(mUnit), RowContent.Units, ItemViewType.Property));

                mItems.Add(new ItemData(Localization.GetString("hdr_parameters"), "",
                    RowContent.AttributesHeader, ItemViewType.Header));

                foreach (AttrInfo attrInfo in mAttrs)
                {
                    mItems.Add(new ItemData(attrInfo.mNameStr, attrInfo.mValueStr, RowContent.Attribute, ItemViewType.Property));
                }
            }

            private string GetZoneVal()
            {
                // The displayed zone name comes from the list entry whose number matches mZone. If
                // there is no match, or the list is empty, the result is "N/A".
                if (!mZoneInfoList.IsEmpty())
                {
                    foreach (ZonedProjection.ZoneInfo zoneInfo in mZoneInfoList)
                    {
                        if (mZone == zoneInfo.mZone)
                        {
                            return zoneInfo.mName;
                        }
                    }
                }

                return "N/A";
            }
        }

        /// <summary>
        /// On OK, the callback receives the newly built projection. On Cancel, it receives null.
        /// </summary>
        public delegate void EditComplete(ReturnCode aCode, Projection aProj);
        private EditComplete mEditComplete;
        private ProjectionAdapter mProjectionAdapter;
        /// <summary>
        /// This holds the attribute opened in the numeric dialog until the dialog's completion
        /// callback runs, and is set back to null afterwards.
        /// </summary>
        private AttrInfo mPendingEditAttr;

        /// <summary>
        /// Constructor for ProjectionView. Builds the internal controls and ties intto the supplied variables
        /// for retrieiving and updating the projection parameters.
        /// </summary>
        public ProjectionView(Projection aProj, EditComplete aEditComplete)
            : base(MainActivity.Instance)
        {
            mEditComplete = aEditComplete;
            mPendingEditAttr = null;

            LayoutInflater layoutInflater = MainActivity.Instance.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            exc.Assert(layoutInflater != null);
            View layout = layoutInflater.Inflate(Resource.Layout.projection, null);
            // The popup sizes itself to its content and must be focusable so that its buttons and
            // list can take input.
            ContentView = layout;
            Width = ActionBar.LayoutParams.WrapContent;
            Height = ActionBar.LayoutParams.WrapContent;
            Focusable = true;
            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            ContentView.FindViewById<RelativeLayout>(Resource.Id.projection_layout_root).SetBackgroundColor(AppPalette.ViewBackground);

            // view title bar
            {
                View view = ContentView.FindViewById<View>(Resource.Id.projection_views_title_bar);
                view.SetBackgroundColor(AppPalette.ToolBarBackground);

                TextView titleText = ContentView.FindViewById<TextView>(Resource.Id.projection_views_title_text);
                titleText.SetBackgroundColor(AppPalette.ToolBarBackground);
                titleText.SetTextColor(AppPalette.ToolBarTextColor);
                titleText.Text = Localization.GetString("projection");

                Button okButton = ContentView.FindViewById<Button>(Resource.Id.projection_views_ok_button);
                okButton.SetBackgroundColor(AppPalette.ButtonBackground);
                okButton.SetTextColor(AppPalette.ToolBarTextColor);
                okButton.Click += OnOK;

                Button cancelButton = ContentView.FindViewById<Button>(Resource.Id.projection_views_cancel_button);
                cancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
                cancelButton.SetTextColor(AppPalette.ToolBarTextColor);
                cancelButton.Click += OnCancel;
            }

            // list view
            {
                ListView listView = ContentView.FindViewById<ListView>(Resource.Id.projection_views_list_view);
                listView.Divider = new ColorDrawable(AppPalette.ViewListDivider);
                listView.DividerHeight = AppPalette.ListViewDividerHeight;

                // Initialize the data source for our ListView
                mProjectionAdapter = new ProjectionAdapter(aProj);
                listView.Adapter = mProjectionAdapter;
                listView.ItemClick += OnSettingClicked;
            }

            UsageTracker.ReportPageView("ProjectionView");
        }

        // called when a item on our list has been clicked
        private void OnSettingClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            // A tap is routed by the row's content type, which the adapter looks up from the
            // tapped position.
            RowContent rowContent = mProjectionAdapter[aArgs.Position].mRowContent;
            switch (rowContent)
            {
                case RowContent.ProjSys:
                    OnProjSys();
                    break;

                case RowContent.Zone:
                    OnZone();
                    break;

                case RowContent.Datum:
                    OnDatum();
                    break;

                case RowContent.Units:
                    OnUnits();
                    break;

                case RowContent.Attribute:
                    OnAttribute(aArgs.Position);
                    break;
                default:
                    break;
            }
        }

        private void OnProjSys()
        {
            // display the  menu for Projection System selections
            ProjectionSysMenuView projSysMenuView = new ProjectionSysMenuView(
                mProjectionAdapter.GetProjSys(),
                OnProjSysSelectComplete)
            {
                Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
                Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
            };

            projSysMenuView.ShowAtLocation(projSysMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }
        private void OnProjSysSelectComplete(ProjectionSysMenuView.ReturnCode aCode, ProjSys aProjSys)
        {
            // The adapter is changed only when OK is pressed and a different system was picked, so
            // cancelling keeps the current values.
            if (ProjectionSysMenuView.ReturnCode.OK == aCode && mProjectionAdapter.GetProjSys() != aProjSys)
            {
                // assign the new system to our projection data source
                mProjectionAdapter.SetProjSys(aProjSys);
            }
        }

        private void OnZone()
        {
            ZonedProjection.ZoneInfoList zoneInfoList = mProjectionAdapter.GetZoneInfoList();
            // Nothing is shown when there are no zones. IsEnabled also disables the row in that
            // case.
            if (!zoneInfoList.IsEmpty())
            {
                // display the  menu for Zone selections
                GenericMenuView.ItemDataList itemDataList = new GenericMenuView.ItemDataList();
                int selectedZone = mProjectionAdapter.GetZone();
                // If the current zone is not in the list, the first entry is preselected.
                int selectedIndex = 0;
                foreach (ZonedProjection.ZoneInfo zoneInfo in zoneInfoList)
                {
                    // Each menu item's id is the zone number itself, so the completion callback
                    // receives a zone number that can go straight to SetZone.
                    itemDataList.Add(new GenericMenuView.ItemData(zoneInfo.mZone, zoneInfo.mName, true));

                    if (selectedZone == zoneInfo.mZone)
                    {
                        selectedIndex = itemDataList.Count - 1;
                    }
                }

                GenericMenuView zoneMenu = new GenericMenuView(
                    string.Format(Localization.GetString("fmt_proj_zones"), ProjectionUtils.GetProjectionName(mProjectionAdapter.GetProjSys())),
                    itemDataList, selectedIndex, OnZoneSelectComplete)
                {
                    Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
                    Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
                };

                zoneMenu.ShowAtLocation(zoneMenu.ContentView, GravityFlags.NoGravity, 0, 0);
            }
        }

        private void OnZoneSelectComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            // Only OK with a different zone triggers SetZone, which rebuilds the attribute list
            // from a new projection.
            if (GenericMenuView.ReturnCode.OK == aCode)
            {
                int selectedZone = aItemID;
                if (mProjectionAdapter.GetZone() != selectedZone)
                {
                    // assign the new zone to our projection data source
                    mProjectionAdapter.SetZone(selectedZone);
                }
            }
        }

        private void OnDatum()
        {
            // display the  menu for Datum selections
            ProjectionDatumMenuView datumMenuView = new ProjectionDatumMenuView(mProjectionAdapter.GetDatum(), mProjectionAdapter.GetProjSys(),
                 OnProjectionDatumSelectComplete)
            {
                Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
                Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
            };

            datumMenuView.ShowAtLocation(datumMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnProjectionDatumSelectComplete(ProjectionDatumMenuView.ReturnCode aCode, MapDatum aDatum)
        {
            // The datum changes only when OK is pressed and a different datum was chosen. SetDatum
            // itself does not reload any attributes.
            if (ProjectionDatumMenuView.ReturnCode.OK == aCode && mProjectionAdapter.GetDatum() != aDatum)
            {
                // assign the new datum
                mProjectionAdapter.SetDatum(aDatum);
            }
        }

        private void OnUnits()
        {
            // display the  menu for Units selections
            ProjectionUnitsMenuView unitsMenuView = new ProjectionUnitsMenuView(mProjectionAdapter.GetUnit(), mProjectionAdapter.GetProjSys(),
                 OnProjectionUnitsSelectComplete)
            {
                Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
                Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
            };

            unitsMenuView.ShowAtLocation(unitsMenuView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        private void OnProjectionUnitsSelectComplete(ProjectionUnitsMenuView.ReturnCode aCode, WelvaZo.Core.Unit aUnit)
        {
            if (ProjectionUnitsMenuView.ReturnCode.OK == aCode && mProjectionAdapter.GetUnit() != aUnit)
            {
                // assign the new units
                mProjectionAdapter.SetUnit(aUnit);
            }
        }

        private void OnAttribute(int aPosition)
        {
            // GetAttrInfo maps the tapped list position to an attribute entry. A null result means
            // no dialog is opened.
            AttrInfo attrInfo = mProjectionAdapter.GetAttrInfo(aPosition);
            if (attrInfo != null)
            {
                exc.Assert(mPendingEditAttr == null);
                // The entry is remembered here so that the completion callback knows which
                // attribute to update. Only one edit is expected to be open at a time.
                mPendingEditAttr = attrInfo;
                // The dialog accepts the entire double range, so this step does not enforce the
                // attribute's own minimum or maximum.
                NumericInputDialog numDlg = new NumericInputDialog(attrInfo.mNameStr, attrInfo.mValue, double.MinValue, double.MaxValue, OnEditAttributeComplete);
                numDlg.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            }
        }

        private void OnEditAttributeComplete(NumericInputDialog.ReturnCode aCode, double aValue)
        {
            // A cancelled dialog leaves the attribute unchanged.
            if (NumericInputDialog.ReturnCode.OK == aCode && mPendingEditAttr != null)
            {
                mPendingEditAttr.mValue = aValue;
                // The edited text comes from ToString rather than SaveAttribute's fixed-decimal
                // formats, so its precision can differ from the values loaded originally.
                mPendingEditAttr.mValueStr = aValue.ToString();
                StringUtils.RemoveTrailingZeroes(ref mPendingEditAttr.mValueStr, 0);
                mProjectionAdapter.SetAttrInfo(mPendingEditAttr);
            }
            // The pending edit is cleared on both OK and cancel, which keeps the next OnAttribute
            // call ready.
            mPendingEditAttr = null;
        }

        /// <summary>
        /// Event handler for 'OK' button
        /// </summary>
        private void OnOK(object aSender, EventArgs aArgs)
        {
            // When BuildProjection fails it has already shown a message, and the popup stays open
            // so the user can correct the input.
            Projection newProj = BuildProjection();
            if (newProj != null)
            {
                // The callback is optional. The popup is dismissed whether or not one was
                // supplied.
                if (mEditComplete != null)
                    mEditComplete(ReturnCode.OK, newProj);

                Dismiss();
            }
        }

        /// <summary>
        /// Event handler for 'Cancel' button
        /// </summary>
        private void OnCancel(object aSender, EventArgs aArgs)
        {
            // Cancel never builds a projection. It reports Cancel with null and closes the popup.
            if (mEditComplete != null)
                mEditComplete(ReturnCode.Cancel, null);

            Dismiss();
        }

        // The kinds of row layouts shown in the ListView
        private enum ItemViewType
        {
            Header,
            Property,
            /// <summary>
            /// NumTypes marks the count of row layouts and is not itself used as a row type.
            /// </summary>
            NumTypes
        }

        /// <summary>
        /// On entry, return enum indicating button pressed.
        /// </summary>
        public enum ReturnCode
        {
            OK,
            Cancel
        }

        // The content shown in a row of the ListView
        private enum RowContent
        {
            /// <summary>
            /// The declaration order must match the order in which SetItemData adds the fixed rows.
            /// GetAttrInfo computes attribute positions from AttributesHeader's numeric value.
            /// </summary>
            ProjSys,
            Zone,
            Datum,
            Units,
            AttributesHeader,
            Attribute
        }

        /// <summary>
        /// Converts all the UI data into a GM-compatible projection object
        /// </summary>
        private Projection BuildProjection()
        {
            Projection proj = null;
            ProjSys projSys = mProjectionAdapter.GetProjSys();

            // A mesh-based projection is taken from MainView as it is, so attribute values shown
            // in the list are not applied to it.
            if (mProjectionAdapter.IsMeshBased())
            {
                // projection with mesh data
                proj = MainActivity.Instance.MainView.GetAvailableMeshBasedProjection(projSys);
            }
            else
            {
                // standard projection
                MapDatum datum = mProjectionAdapter.GetDatum();
                Unit unit = mProjectionAdapter.GetUnit();
                int zone = mProjectionAdapter.GetZone();

                AttrInfoList attrs = mProjectionAdapter.GetAttrInfoList();
                Projection.ProjAttrValList attrVals = new Projection.ProjAttrValList();
                // Every listed attribute is sent with its current numeric value, including
                // attributes that came from the base projection of a UTM or SPCS projection.
                foreach (AttrInfo attrInfo in attrs)
                {
                    attrVals.Add(new Projection.ProjAttrValueType(attrInfo.mAttr, attrInfo.mValue));
                }

                // UTM and SPCS also receive the zone, which may be 0 if none was set.
                if (projSys == ProjSys.UTM || projSys == ProjSys.SPCS)
                {
                    // add zone value
                    attrVals.Add(new Projection.ProjAttrValueType(ProjAttr.ZONE, zone));
                }

                // A null result here falls through to the generic failure message below.
                proj = Projection.CreateProjection(projSys, datum, unit, attrVals);
                if (proj != null)
                {
                    if (ProjSys.HOM_B == projSys)
                    {
                        exc.Assert(false);
                    }
                    else if (ProjSys.BONNE == projSys)
                    {
                        exc.Assert(false);
                    }
                    else if (ProjSys.LAMCC == projSys && proj != null)
                    {
                        double firstStdParallel = 0.0;
                        bool gotFirstStdParallel = proj.GetAttributeValue(ProjAttr.FIRST_STANDARD_PARALLEL, ref firstStdParallel);
                        double secondStdParallel = 0.0;
                        bool gotSecondStdParallel = proj.GetAttributeValue(ProjAttr.SECOND_STANDARD_PARALLEL, ref secondStdParallel);

                        // When this parallel check fails, a message is shown and null is returned.
                        // OnOK then keeps the popup open without calling the callback.
                        if (gotFirstStdParallel && gotSecondStdParallel && Math.Abs(firstStdParallel + secondStdParallel) < 1e-12)
                        {
                            MessageDialog messageDialog = new MessageDialog("", Localization.GetString("first_second_parallels_same"),
                                MessageDialog.Type.OK, false, 0, null);
                            messageDialog.Show();
                            return null;
                        }
                    }
                }
            }

            // Both the mesh and the standard path end here, so a missing mesh projection and a
            // failed creation show the same message.
            if (proj == null)
            {
                MessageDialog messageDialog = new MessageDialog("", Localization.GetString("could_not_create_proj_params"),
                    MessageDialog.Type.OK, false, 0, null);
                messageDialog.Show();
            }

            return proj;
        }
    }
}
