/*
 * Shows a popup for editing the settings of an online tile source of a given type, then hands the
 * finished OnlineDataSource to a callback the caller supplies. The nested SourceAdapter owns the
 * one OnlineDataSource being edited and shows each setting as a row of the popup's list. Tapping a
 * row opens a menu or input dialog filled from the adapter's current value. That dialog's
 * completion callback writes the new value back through the adapter, which refreshes the list. OK
 * validates the source and, if it passes, delivers it and dismisses; Cancel reports eCancel with a
 * null source and dismisses.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;
#nullable enable

namespace 
  WelvaZo.Droid
{
  /// <summary>
  /// All edits go straight into the adapter's single source object, so the object delivered on OK
  /// is the same instance the rows have been changing.
  /// </summary>
  public class OsmOnlineDataSourceView : PopupWindow
  {
    /// <summary>
    /// Receives eOK with the edited source once OK passes validation, or eCancel with null when
    /// Cancel is pressed.
    /// </summary>
    public delegate void EditComplete(ReturnCode aCode, OnlineDataSource? aSource);
    public enum ReturnCode
    {
      eOK,
      eCancel
    };

    /// <summary>
    /// Inflates the popup layout, colours each part from AppPalette, wires OK, Cancel and row taps,
    /// and attaches a fresh SourceAdapter for aType. aEditComplete may be null, in which case no
    /// result is reported and Cancel just dismisses.
    /// </summary>
    public OsmOnlineDataSourceView(OnlineDataSource.Type aType, EditComplete? aEditComplete) : base(MainActivity.Instance)
    {
      mEditComplete = aEditComplete;
      LayoutInflater? lLayoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService("layout_inflater");
      exc.Assert(lLayoutInflater != null);
      View lContent = lLayoutInflater.Inflate(Resource.Layout.OsmOnlineDataSourceView, null);
      ContentView = lContent;
      Width = ViewGroup.LayoutParams.WrapContent;
      Height = ViewGroup.LayoutParams.WrapContent;
      // A focusable PopupWindow takes input focus itself instead of leaving it with the window
      // underneath, which its buttons and list need.
      Focusable = true;
      SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupBackground));

      RelativeLayout lBg = ContentView.FindViewById<RelativeLayout>(Resource.Id.vBg);
      lBg.SetBackgroundColor(AppPalette.ViewBackground);

      View lTitleBar = ContentView.FindViewById<View>(Resource.Id.vTitleBar);
      lTitleBar.SetBackgroundColor(AppPalette.ToolBarBackground);

      TextView lTitle = ContentView.FindViewById<TextView>(Resource.Id.vTitle);
      lTitle.SetBackgroundColor(AppPalette.ToolBarBackground);
      lTitle.SetTextColor(AppPalette.ToolBarTextColor);
      lTitle.Text = GetTitle(aType);

      Button lOKButton = ContentView.FindViewById<Button>(Resource.Id.vOK);
      lOKButton.SetBackgroundColor(AppPalette.ButtonBackground);
      lOKButton.SetTextColor(AppPalette.ToolBarTextColor);
      lOKButton.Click += OnOK;

      Button lCancelButton = ContentView.FindViewById<Button>(Resource.Id.vCancel);
      lCancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
      lCancelButton.SetTextColor(AppPalette.ToolBarTextColor);
      lCancelButton.Click += OnCancel;

      ListView lListView = ContentView.FindViewById<ListView>(Resource.Id.vListView);
      lListView.Divider = new Android.Graphics.Drawables.ColorDrawable(AppPalette.ViewListDivider);
      lListView.DividerHeight = AppPalette.ListViewDividerHeight;
      // The adapter is kept in mSourceAdapter because every row handler and dialog callback below
      // reads and writes the source through it.
      mSourceAdapter = new SourceAdapter(aType);
      lListView.Adapter = mSourceAdapter;
      // Taps are routed by each row's RowContent rather than by position, so reordering rows in
      // SetItemData does not break dispatch.
      lListView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(OnSettingClicked);

      Map.UsageTracker.ReportPageView("OsmOnlineDataSourceView");
    }

    /// <summary>
    /// Maps the source type to a localized title; any other type hits the assertion and falls back
    /// to an empty title.
    /// </summary>
    private string GetTitle(OnlineDataSource.Type aType)
    {
        switch (aType)
        {
          case OnlineDataSource.Type.OSM:
              return Localization.GetString("osm_source");
          case OnlineDataSource.Type.GoogleMaps:
              return Localization.GetString("google_maps_source");
          default:
            exc.Assert(false);
            return "";
        }
    }

    /// <summary>
    /// Looks up the tapped row and calls the handler for its setting. The LatLonBoundsHeader row
    /// has no case, so tapping the header does nothing.
    /// </summary>
    private void OnSettingClicked(object? aSender, AdapterView.ItemClickEventArgs aArgs)
    {
      int lPosition = aArgs.Position;
      switch (mSourceAdapter![lPosition].mRowContent)
      {
        case RowContent.BaseURL:
          OnBaseURL();
          break;

        case RowContent.ImageType:
          OnImageType();
          break;

        case RowContent.MaxZoomLevel:
          OnMaxZoomLevel();
          break;

        case RowContent.TileSize:
          OnTileSize();
          break;

        case RowContent.Projection:
          OnProjection();
          break;

        case RowContent.LatLonBoundsNorth:
          OnLatLonBoundsNorth();
          break;

        case RowContent.LatLonBoundsSouth:
          OnLatLonBoundsSouth();
          break;

        case RowContent.LatLonBoundsWest:
          OnLatLonBoundsWest();
          break;

        case RowContent.LatLonBoundsEast:
          OnLatLonBoundsEast();
          break;
      }
    }

    /// <summary>
    /// Opens a text dialog holding the current base URL; the result arrives in
    /// OnInputBaseUrlComplete.
    /// </summary>
    private void OnBaseURL()
    {
      string lBaseURL = mSourceAdapter!.GetBaseURL();
      TextInputDialog lDlg = new TextInputDialog(Localization.GetString("enter_url"),
                                                 lBaseURL,
                                                 new TextInputDialog.TextInputComplete(OnInputBaseUrlComplete));
      lDlg.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
    }

    /// <summary>
    /// Only eOK stores the text; any other code leaves the URL as it was. The URL is not checked
    /// here but in IsSourceValid when OK is pressed.
    /// </summary>
    void OnInputBaseUrlComplete(TextInputDialog.ReturnCode aCode, string aURL)
    {
      if (aCode == TextInputDialog.ReturnCode.eOK)
      {
        mSourceAdapter!.SetBaseURL(aURL!);
      }
    }

    /// <summary>
    /// The image-type menu uses these enum values, cast to int, as item IDs, and
    /// OnSelectImageTypeComplete casts them back.
    /// </summary>
    private enum ImageType
    {
      PNG,
      JPG
    };

    private struct ImageTypeInfo
    {
      public ImageTypeInfo(ImageType aFormat, string aFileExt)
      {
        mFormat = aFormat;
        mFileExt = aFileExt;
      }

      public ImageType mFormat;
      public string mFileExt;
    };

    /// <summary>
    /// Pairs each menu entry with the file extension written into the source; the array order is
    /// the order shown in the menu.
    /// </summary>
    static ImageTypeInfo[] mSupportedImageTypes = new ImageTypeInfo[] { 
      new ImageTypeInfo(ImageType.PNG, "png"), 
      new ImageTypeInfo(ImageType.JPG, "jpg") 
    };

    /// <summary>
    /// Builds one menu entry per supported type and preselects the entry whose extension matches
    /// the source's current one, ignoring case, so a stored "PNG" selects the png entry. With no
    /// match the preselection stays -1.
    /// </summary>
    private void OnImageType()
    {
      GenericMenuView.ItemDataList lItemDataList = new GenericMenuView.ItemDataList();
      string lCurImageType = mSourceAdapter!.GetImageType();
      int lCurSelItem = -1;
      foreach (ImageTypeInfo lImageTypeInfo in mSupportedImageTypes)
      {
        lItemDataList.Add(new GenericMenuView.ItemData((int)lImageTypeInfo.mFormat, lImageTypeInfo.mFileExt, true));
        if (string.Compare(lImageTypeInfo.mFileExt, lCurImageType, true) == 0)
          lCurSelItem = lItemDataList.Count - 1;
      }

      // Like every picker here, the menu is sized to the full display width and the height below
      // the status bar, and is placed at the top-left corner.
      GenericMenuView lView = new GenericMenuView(Localization.GetString("select_image_type"),
                                                  lItemDataList,
                                                  lCurSelItem,
                                                  new GenericMenuView.PickComplete(OnSelectImageTypeComplete))
      {
        Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
        Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
      };
      lView.ShowAtLocation(lView.ContentView, GravityFlags.NoGravity, 0, 0);
    }

    /// <summary>
    /// Turns the picked ID back into an ImageType and stores that entry's extension. A cancel, or
    /// an ID that matches no entry, leaves the value unchanged.
    /// </summary>
    void OnSelectImageTypeComplete(GenericMenuView.ReturnCode aCode, int aItemID)
    {
      if (aCode == GenericMenuView.ReturnCode.eOK)
      {
        ImageType lImageType = (ImageType)aItemID;
        foreach (ImageTypeInfo lImageTypeInfo in mSupportedImageTypes)
        {
          if (lImageTypeInfo.mFormat == lImageType)
          {
            mSourceAdapter!.SetImageType(lImageTypeInfo.mFileExt);
            return;
          }
        }
      }
    }

    const int mMinZoomLevel = 3; // Lowest usable zoom level value

    /// <summary>
    /// Offers maximum zoom levels from mMinZoomLevel up to a ceiling that falls by one for each
    /// doubling of the tile size above 256 pixels.
    /// </summary>
    private void OnMaxZoomLevel()
    {
      int lMaxPossZoomLevel = 24;
      uint lTileSize = mSourceAdapter!.GetTileSize();
      // With 256-pixel tiles the loop body never runs and the ceiling stays 24; 512 runs it once
      // (512 > 256), giving 23; 1024 runs it twice (1024, then 512), giving 22.
      for (int lPowerOfTwo = 1; lTileSize/lPowerOfTwo > 256; lPowerOfTwo *= 2)
        --lMaxPossZoomLevel;

      GenericMenuView.ItemDataList lItems = new GenericMenuView.ItemDataList();
      // The ceiling is exclusive, so with 256-pixel tiles the menu lists levels 3 through 23 (21
      // entries), and each entry's ID is the level itself.
      for (int lLevel=mMinZoomLevel; lLevel<lMaxPossZoomLevel; lLevel++)
      {
        string lLabelString = mSourceAdapter!.GetLevelResString(lLevel);
        lItems.Add(new GenericMenuView.ItemData(lLevel, lLabelString));
      }

      // The source stores the highest level plus one, so the stored value minus mMinZoomLevel
      // minus one is that level's menu index: a stored 19 means level 18, index 19-3-1 = 15, and
      // entry 15 is level 3+15 = 18.
      GenericMenuView lView = new GenericMenuView(Localization.GetString("select_max_zoom_level"),
                                          lItems,
                                          mSourceAdapter.GetMaxZoomLevel()-mMinZoomLevel-1,
                                          new GenericMenuView.PickComplete(OnSelectMaxZoomLevelComplete))
      {
        Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
        Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
      };
      lView.ShowAtLocation(lView.ContentView, GravityFlags.NoGravity, 0, 0);
    }

    void OnSelectMaxZoomLevelComplete(GenericMenuView.ReturnCode aCode, int aItemID)
    {
      if (aCode == GenericMenuView.ReturnCode.eOK)
      {
        // Stores the picked level plus one, the form GetMaxZoomLevel and FormatItemValue expect:
        // picking level 18 stores 19.
        mSourceAdapter!.SetMaxZoomLevel(aItemID + 1);
      }
    }

    /// <summary>
    /// Tile sizes offered, in pixels; each size also serves as its menu item ID.
    /// </summary>
    static readonly int[] mSupportedTileSizes = new int[] { 256, 512, 1024 };

    /// <summary>
    /// Labels each size as "512x512" and so on, and preselects the current size, or -1 when the
    /// source holds a size not in the list.
    /// </summary>
    private void OnTileSize()
    {
      GenericMenuView.ItemDataList lItems = new GenericMenuView.ItemDataList();

      int lCurTileSize = (int)mSourceAdapter!.GetTileSize();
      int lCurSelItem = -1;
      foreach (int lTileSize in mSupportedTileSizes)
      {
        string lLabelString = string.Format("{0}x{0}", lTileSize);
        lItems.Add(new GenericMenuView.ItemData(lTileSize, lLabelString));
        if (lTileSize == lCurTileSize)
          lCurSelItem = lItems.Count - 1;
      }

      GenericMenuView lView = new GenericMenuView(Localization.GetString("select_tile_size"),
                                                  lItems,
                                                  lCurSelItem,
                                                  new GenericMenuView.PickComplete(OnSelectTileSizeComplete))
      {
        Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
        Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
      };
      lView.ShowAtLocation(lView.ContentView, GravityFlags.NoGravity, 0, 0);
    }

    void OnSelectTileSizeComplete(GenericMenuView.ReturnCode aCode, int aItemID)
    {
      if (aCode == GenericMenuView.ReturnCode.eOK)
      {
        // The ID is the size itself. A changed size also refreshes the max zoom row, whose label
        // GetLevelResString computes from mSource.mTileSize.
        mSourceAdapter!.SetTileSize((uint)aItemID);
      }
    }

    /// <summary>
    /// Projections offered; each entry's ID is the enum value cast to int, which
    /// OnSelectProjectionComplete casts back.
    /// </summary>
    static OnlineDataSource.Projection[] mSupportedProjections = new OnlineDataSource.Projection[]
    {
      OnlineDataSource.Projection.LatLonWGS84,
      OnlineDataSource.Projection.WebMercator,
      OnlineDataSource.Projection.WorldMercator
    };

    /// <summary>
    /// Labels entries with GetProjectionDescription and preselects the current projection, or -1 if
    /// it is not one of those listed.
    /// </summary>
    private void OnProjection()
    {
      GenericMenuView.ItemDataList lItems = new GenericMenuView.ItemDataList();

      OnlineDataSource.Projection lCurProj = mSourceAdapter!.GetProjection();
      int lCurSelItem = -1;
      foreach (OnlineDataSource.Projection lProj in mSupportedProjections)
      {
        string lLabelString = OnlineDataSource.GetProjectionDescription(lProj);
        lItems.Add(new GenericMenuView.ItemData((int)lProj, lLabelString));
        if (lProj == lCurProj)
          lCurSelItem = lItems.Count - 1;
      }

      GenericMenuView lView = new GenericMenuView(Localization.GetString("select_projection"),
                                                  lItems,
                                                  lCurSelItem,
                                                  new GenericMenuView.PickComplete(OnSelectProjectionComplete))
      {
        Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
        Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
      };
      lView.ShowAtLocation(lView.ContentView, GravityFlags.NoGravity, 0, 0);
    }

    void OnSelectProjectionComplete(GenericMenuView.ReturnCode aCode, int aItemID)
    {
      if (aCode == GenericMenuView.ReturnCode.eOK)
      {
        mSourceAdapter!.SetProjection((OnlineDataSource.Projection)aItemID);
      }
    }

    /// <summary>
    /// Latitude limits, passed to the north and south dialogs both as arguments for the prompt text
    /// and as the allowed input range.
    /// </summary>
    const double mMinLat = -90.0;
    const double mMaxLat = 90.0;

    /// <summary>
    /// Asks for the north edge, starting from the bounds' Top value; the south, west and east
    /// handlers below follow the same pattern with their own edge and range.
    /// </summary>
    private void OnLatLonBoundsNorth()
    {
      NumericInputDialog lDlg = new NumericInputDialog(string.Format(Localization.GetString("fmt_enter_north_bounds"), mMinLat, mMaxLat),
                                                       mSourceAdapter!.GetLatLonBoundsNorth(), mMinLat, mMaxLat,
                                                       new NumericInputDialog.NumericInputComplete(OnInputLatLonBoundsNorthComplete));
      lDlg.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
    }

    void OnInputLatLonBoundsNorthComplete(NumericInputDialog.ReturnCode aCode, double aNorth)
    {
      if (aCode == NumericInputDialog.ReturnCode.eOK)
      {
        // Only eOK stores the value; the edges are not compared with each other until
        // IsSourceValid runs.
        mSourceAdapter!.SetLatLonBoundsNorth(aNorth);
      }
    }

    private void OnLatLonBoundsSouth()
    {
      NumericInputDialog lDlg = new NumericInputDialog(string.Format(Localization.GetString("fmt_enter_south_bounds"), mMinLat, mMaxLat),
                                                       mSourceAdapter!.GetLatLonBoundsSouth(), mMinLat, mMaxLat,
                                                       new NumericInputDialog.NumericInputComplete(OnInputLatLonBoundsSouthComplete));
      lDlg.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
    }

    void OnInputLatLonBoundsSouthComplete(NumericInputDialog.ReturnCode aCode, double aSouth)
    {
      if (aCode == NumericInputDialog.ReturnCode.eOK)
      {
        mSourceAdapter!.SetLatLonBoundsSouth(aSouth);
      }
    }

    /// <summary>
    /// Longitude limits for the west and east dialogs, used the same way as the latitude limits.
    /// </summary>
    const double mMinLon = -180.0;
    const double mMaxLon = 180.0;

    private void OnLatLonBoundsWest()
    {
      NumericInputDialog lDlg = new NumericInputDialog(string.Format(Localization.GetString("fmt_enter_west_bounds"), mMinLon, mMaxLon),
                                                       mSourceAdapter!.GetLatLonBoundsWest(), mMinLon, mMaxLon,
                                                       new NumericInputDialog.NumericInputComplete(OnInputLatLonBoundsWestComplete));
      lDlg.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
    }

    void OnInputLatLonBoundsWestComplete(NumericInputDialog.ReturnCode aCode, double aWest)
    {
      if (aCode == NumericInputDialog.ReturnCode.eOK)
      {
        mSourceAdapter!.SetLatLonBoundsWest(aWest);
      }
    }

    private void OnLatLonBoundsEast()
    {
      NumericInputDialog lDlg = new NumericInputDialog(string.Format(Localization.GetString("fmt_enter_east_bounds"), mMinLon, mMaxLon),
                                                       mSourceAdapter!.GetLatLonBoundsEast(), mMinLon, mMaxLon,
                                                       new NumericInputDialog.NumericInputComplete(OnInputLatLonBoundsEastComplete));
      lDlg.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
    }

    void OnInputLatLonBoundsEastComplete(NumericInputDialog.ReturnCode aCode, double aEast)
    {
      if (aCode == NumericInputDialog.ReturnCode.eOK)
      {
        mSourceAdapter!.SetLatLonBoundsEast(aEast);
      }
    }

    /// <summary>
    /// Validates the adapter's source before anything is reported. On failure IsSourceValid has
    /// already shown a message and the popup stays open so the user can correct the setting. On
    /// success the callback runs before Dismiss and receives the live source instance.
    /// </summary>
    private void OnOK(object? aSender, EventArgs aArgs)
    {
      if (mEditComplete != null)
      {
        OnlineDataSource lSource = mSourceAdapter!.GetSource();
        if (IsSourceValid(lSource))
        {
          mEditComplete(ReturnCode.eOK, lSource);
          Dismiss();
        }
      }
    }

    /// <summary>
    /// Reports the cancel when a callback exists, then dismisses in every case.
    /// </summary>
    private void OnCancel(object? aSender, EventArgs aArgs)
    {
      if (mEditComplete != null)
        mEditComplete(ReturnCode.eCancel, null);

      Dismiss();
    }

    /// <summary>
    /// Runs three checks in order: a base URL is present, TiledOnlineRasterOverlay.IsBaseUrlValid
    /// accepts it, and the bounds are not empty. The first failure shows one OK-only message and
    /// returns false, so the user sees one problem at a time. Zoom level, tile size and projection
    /// are not checked.
    /// </summary>
    private bool IsSourceValid(OnlineDataSource aSource)
    {
      if (string.IsNullOrEmpty(aSource.mBaseURL))
      {
        MessageDialog lMsgDlg = new MessageDialog(Localization.GetString("base_url_not_selected"), Localization.GetString("specify_url"),
                                                  MessageDialog.Type.OK, false, 0, null);
        lMsgDlg.Show();
        return false;
      }

      if (!TiledOnlineRasterOverlay.IsBaseUrlValid(aSource.mBaseURL))
      {
        MessageDialog lMsgDlg = new MessageDialog(Localization.GetString("invalid_base_url"), Localization.GetString("check_url_format"),
                                                  MessageDialog.Type.OK, false, 0, null);
        lMsgDlg.Show();
        return false;
      }

      // The four edges, entered one at a time, are judged together only here through the bounds'
      // IsEmpty.
      if (aSource.mLatLonBounds.IsEmpty())
      {
        MessageDialog lMsgDlg = new MessageDialog(Localization.GetString("invalid_lat_lon_bounding_box"), Localization.GetString("check_n_s_e_w_bounds"),
                                                  MessageDialog.Type.OK, false, 0, null);
        lMsgDlg.Show();
        return false;
      }

      return true;
    }

    /// <summary>
    /// NumTypes is not a row type but the count (2) that ViewTypeCount reports, so any new type
    /// must be added above it.
    /// </summary>
    enum ItemViewType
    {
      Header,
      Property,
      NumTypes
    };

    /// <summary>
    /// Names the setting a row edits; OnSettingClicked and FormatItemValue both switch on it.
    /// </summary>
    enum RowContent
    {
      BaseURL,
      ImageType,
      MaxZoomLevel,
      TileSize,
      Projection,
      LatLonBoundsHeader,
      LatLonBoundsNorth,
      LatLonBoundsSouth,
      LatLonBoundsWest,
      LatLonBoundsEast,
    }

    /// <summary>
    /// One list row: its label, the setting it stands for, and which row layout draws it.
    /// </summary>
    private struct ItemData
    {
      public ItemData(string aLabel, RowContent aRowContent, ItemViewType aViewType)
      {
        mLabel = aLabel;
        mRowContent = aRowContent;
        mViewType = aViewType;
      }

      public string mLabel;
      public RowContent mRowContent;
      public ItemViewType mViewType;
    }

    private class ItemDataList : List<ItemData>
    {
      public ItemDataList() { }

      public ItemDataList(int aCapacity) : base(aCapacity) { }
    };

    /// <summary>
    /// Holds the OnlineDataSource being edited and the fixed list of rows. Each setter writes only
    /// when the value differs and then calls NotifyDataSetChanged, which makes the ListView rebind
    /// its rows so the new value appears; an unchanged value skips the refresh.
    /// </summary>
    private class SourceAdapter : BaseAdapter<ItemData>
    {
      /// <summary>
      /// Only mType is set on the new source here; every other setting starts at whatever
      /// OnlineDataSource's constructor gives it. The rows are built once and never change
      /// afterwards.
      /// </summary>
      public SourceAdapter(OnlineDataSource.Type aType)
      {
        mType = aType;
        mSource = new OnlineDataSource();
        mSource.mType = mType;
        mItems = new ItemDataList();
        SetItemData();
      }

      public string GetBaseURL()
      {
        return mSource.mBaseURL!;
      }

      public void SetBaseURL(string aURL)
      {
        if (mSource.mBaseURL != aURL)
        {
          mSource.mBaseURL = aURL;
          NotifyDataSetChanged();
        }
      }

      public string GetImageType()
      {
        return mSource.mFileExt!;
      }

      public void SetImageType(string aType)
      {
        if (mSource.mFileExt != aType)
        {
          mSource.mFileExt = aType;
          NotifyDataSetChanged();
        }
      }

      public int GetMaxZoomLevel()
      {
        return mSource.mNumZoomLevels;
      }

      public void SetMaxZoomLevel(int aLevel)
      {
        if (mSource.mNumZoomLevels != aLevel)
        {
          mSource.mNumZoomLevels = aLevel;
          NotifyDataSetChanged();
        }
      }

      public uint GetTileSize()
      {
        return mSource.mTileSize;
      }

      public void SetTileSize(uint aSize)
      {
        if (mSource.mTileSize != aSize)
        {
          mSource.mTileSize = aSize;
          NotifyDataSetChanged();
        }
      }

      public OnlineDataSource.Projection GetProjection()
      {
        return mSource.mProjection;
      }

      public void SetProjection(OnlineDataSource.Projection aProj)
      {
        if (mSource.mProjection != aProj)
        {
          mSource.mProjection = aProj;
          NotifyDataSetChanged();
        }
      }

      /// <summary>
      /// The bounds store north as Top, south as Bottom, west as Left and east as Right; the
      /// getters and setters below keep that mapping.
      /// </summary>
      public double GetLatLonBoundsNorth()
      {
        return mSource.mLatLonBounds.Top;
      }

      public void SetLatLonBoundsNorth(double aNorth)
      {
        if (mSource.mLatLonBounds.Top != aNorth)
        {
          mSource.mLatLonBounds.Top = aNorth;
          NotifyDataSetChanged();
        }
      }

      public double GetLatLonBoundsSouth()
      {
        return mSource.mLatLonBounds.Bottom;
      }

      public void SetLatLonBoundsSouth(double aSouth)
      {
        if (mSource.mLatLonBounds.Bottom != aSouth)
        {
          mSource.mLatLonBounds.Bottom = aSouth;
          NotifyDataSetChanged();
        }
      }

      public double GetLatLonBoundsWest()
      {
        return mSource.mLatLonBounds.Left;
      }

      public void SetLatLonBoundsWest(double aWest)
      {
        if (mSource.mLatLonBounds.Left != aWest)
        {
          mSource.mLatLonBounds.Left = aWest;
          NotifyDataSetChanged();
        }
      }

      public double GetLatLonBoundsEast()
      {
        return mSource.mLatLonBounds.Right;
      }

      public void SetLatLonBoundsEast(double aEast)
      {
        if (mSource.mLatLonBounds.Right != aEast)
        {
          mSource.mLatLonBounds.Right = aEast;
          NotifyDataSetChanged();
        }
      }

      /// <summary>
      /// Returns the live instance the setters modify, not a copy.
      /// </summary>
      public OnlineDataSource GetSource()
      {
        return mSource;
      }

      /// <summary>
      /// Labels a zoom level for the max-zoom menu and row. The value from GetGoogleMapsTileRes for
      /// this level and the current tile size gets fewer decimals the larger it is: 152.87 gives
      /// "153", 2.387 gives "2.4", 0.597 gives "0.60" and 0.0746 gives "0.075". Exactly 0.1 takes
      /// the three-decimal branch, since that test is strict.
      /// </summary>
      public string GetLevelResString(int aLevel)
      {
        double lLevelMeterPerPx = OnlineDataSource.GetGoogleMapsTileRes(aLevel, false, mSource.mTileSize);
        string lLevelMeterPerPxStr = "";
        if (lLevelMeterPerPx >= 15.0)
        {
          lLevelMeterPerPxStr = string.Format("{0:0.}", lLevelMeterPerPx);
        }
        else if (lLevelMeterPerPx >= 1.5)
        {
          lLevelMeterPerPxStr = string.Format("{0:0.0}", lLevelMeterPerPx);
        }
        else if (lLevelMeterPerPx > 0.1)
        {
          lLevelMeterPerPxStr = string.Format("{0:0.00}", lLevelMeterPerPx);
        }
        else
        {
          lLevelMeterPerPxStr = string.Format("{0:0.000}", lLevelMeterPerPx);
        }
        // The localized format receives the level number and the formatted value text.
        return string.Format(Localization.GetString("fmt_level_range_meter_per_px"), aLevel, lLevelMeterPerPxStr);
      }

      /// <summary>
      /// Row IDs are simply the row positions.
      /// </summary>
      public override long GetItemId(int aPosition)
      {
        return aPosition;
      }

      public override ItemData this[int aPosition]
      {
        get { return mItems[aPosition]; }
      }

      public override int Count
      {
        get { return mItems.Count; }
      }

      /// <summary>
      /// Reporting two view types means the ListView passes GetView a recycled view only from a row
      /// of the same type, so a header layout is never reused for a property row.
      /// </summary>
      public override int ViewTypeCount
      {
        get
        {
          return (int)ItemViewType.NumTypes;
        }
      }

      public override int GetItemViewType(int aPosition)
      {
        return (int)mItems[aPosition].mViewType;
      }

      /// <summary>
      /// Reuses aConvertView when one is given and otherwise inflates the header or property layout
      /// for the row's type. The texts are then always rebound, because a recycled view still shows
      /// the row it last displayed.
      /// </summary>
      public override View GetView(int aPosition, View? aConvertView, ViewGroup aParent)
      {
        ItemData lItemData = mItems[aPosition];
        View? lView = aConvertView;
        if (lView == null)
        {
          LayoutInflater? lLayoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService("layout_inflater");
          exc.Assert(lLayoutInflater != null);
          switch ((ItemViewType)GetItemViewType(aPosition))
          {
            case ItemViewType.Header:
              lView = lLayoutInflater.Inflate(Resource.Layout.SettingHeaderRow, null);
              break;

            case ItemViewType.Property:
              lView = lLayoutInflater.Inflate(Resource.Layout.SettingPropertyRow, null);
              break;

            default:
              exc.Assert(false);
              break;
          }
        }

        switch ((ItemViewType)GetItemViewType(aPosition))
        {
          case ItemViewType.Header:
            TextView lLabel = lView.FindViewById<TextView>(Resource.Id.vLabel);
            lLabel.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
            lLabel.SetTextColor(AppPalette.ViewListHeaderText);
            lLabel.Text = lItemData.mLabel;
            break;

          case ItemViewType.Property:
            {
              TextView lTextView = lView.FindViewById<TextView>(Resource.Id.vLabel);
              lTextView.SetTextColor(AppPalette.ViewListEnabledText);
              lTextView.Text = lItemData.mLabel;

              lTextView = lView.FindViewById<TextView>(Resource.Id.vValue);
              lTextView.SetTextColor(AppPalette.ViewListEnabledText);
              // The value text is recomputed from the source on every bind, which is how a
              // setter's NotifyDataSetChanged makes new values appear.
              lTextView.Text = FormatItemValue(aPosition);
            }
            break;

          default:
            exc.Assert(false);
            break;
        }

        return lView;
      }

      /// <summary>
      /// Row order here fixes the ListView positions: ten rows, with the header at index 5 grouping
      /// the four edge rows after it.
      /// </summary>
      private void SetItemData()
      {
        mItems.Clear();
        mItems.Add(new ItemData(Localization.GetString("base_data_url"), RowContent.BaseURL, ItemViewType.Property));
        mItems.Add(new ItemData(Localization.GetString("image_file_type"), RowContent.ImageType, ItemViewType.Property));
        mItems.Add(new ItemData(Localization.GetString("max_zoom_level"), RowContent.MaxZoomLevel, ItemViewType.Property));
        mItems.Add(new ItemData(Localization.GetString("tile_size"), RowContent.TileSize, ItemViewType.Property));
        mItems.Add(new ItemData(Localization.GetString("native_projection"), RowContent.Projection, ItemViewType.Property));
        mItems.Add(new ItemData(Localization.GetString("lat_lon_bounding_box"), RowContent.LatLonBoundsHeader, ItemViewType.Header));
        mItems.Add(new ItemData(Localization.GetString("north"), RowContent.LatLonBoundsNorth, ItemViewType.Property));
        mItems.Add(new ItemData(Localization.GetString("south"), RowContent.LatLonBoundsSouth, ItemViewType.Property));
        mItems.Add(new ItemData(Localization.GetString("west"), RowContent.LatLonBoundsWest, ItemViewType.Property));
        mItems.Add(new ItemData(Localization.GetString("east"), RowContent.LatLonBoundsEast, ItemViewType.Property));
      }

      /// <summary>
      /// Builds the value column text for a row from the source; a row with no matching case, such
      /// as the header, gives an empty string.
      /// </summary>
      private string FormatItemValue(int aPosition)
      {
        ItemData lItemData = mItems[aPosition];
        string lValue = "";
        switch (lItemData.mRowContent)
        {
          case RowContent.BaseURL:
            lValue = mSource.mBaseURL!;
            break;

          case RowContent.ImageType:
            lValue = mSource.mFileExt!;
            break;

          case RowContent.MaxZoomLevel:
            // The stored value counts levels, so the highest level is one less: a stored 19 is
            // shown as level 18.
            lValue = GetLevelResString(mSource.mNumZoomLevels - 1);
            break;

          case RowContent.TileSize:
            lValue = string.Format("{0}x{0}", mSource.mTileSize);
            break;

          case RowContent.Projection:
            lValue = OnlineDataSource.GetProjectionDescription(mSource.mProjection); ;
            break;

          case RowContent.LatLonBoundsNorth:
            // Each edge is formatted as a coordinate in arc degrees by
            // StringUtils.FormatCoordinate.
            lValue = StringUtils.FormatCoordinate(mSource.mLatLonBounds.Top, Unit.ARC_DEGREES, true, false);
            break;

          case RowContent.LatLonBoundsSouth:
            lValue = StringUtils.FormatCoordinate(mSource.mLatLonBounds.Bottom, Unit.ARC_DEGREES, true, false);
            break;

          case RowContent.LatLonBoundsWest:
            lValue = StringUtils.FormatCoordinate(mSource.mLatLonBounds.Left, Unit.ARC_DEGREES, true, false);
            break;

          case RowContent.LatLonBoundsEast:
            lValue = StringUtils.FormatCoordinate(mSource.mLatLonBounds.Right, Unit.ARC_DEGREES, true, false);
            break;
        }

        return lValue;
      }

      OnlineDataSource.Type mType;
      /// <summary>
      /// The rows in display order; positions in this list are the positions the ListView uses.
      /// </summary>
      ItemDataList mItems;
      /// <summary>
      /// The single source object every setter edits and GetSource returns.
      /// </summary>
      OnlineDataSource mSource;
    };

    /// <summary>
    /// Optional result callback, invoked from OnOK and OnCancel.
    /// </summary>
    EditComplete? mEditComplete;
    /// <summary>
    /// Assigned in the constructor and never cleared, which is what the null-forgiving uses
    /// throughout rely on.
    /// </summary>
    SourceAdapter? mSourceAdapter;
  }
}
