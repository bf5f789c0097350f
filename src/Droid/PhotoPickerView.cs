/*
 * Shows a popup list of JPEG photos from the DCIM/Camera folders on the primary and, if present,
 * secondary storage volume, lets the user tick one or several, and reports the result through the
 * PickComplete callback. The constructor builds the UI and starts a background task in which
 * PhotoListAdapter reads each file's EXIF timestamp and location, optionally drops photos without
 * a geotag inside the given bounds, sorts the rest newest first and hands the finished list to the
 * UI thread. After loading, the selected-count label is refreshed, and if nothing usable was found
 * a message box appears whose dismissal cancels the picker. Thumbnails are decoded lazily around
 * the rows being drawn and recycled once too many are held. OK and Cancel both invoke the
 * callback, when one is set, before dismissing the popup.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;
using Bitmap = Android.Graphics.Bitmap;

namespace WelvaZo.Droid {

    /// <summary>
    /// Popup window hosting the picker; it is created on MainActivity.Instance and owns one
    /// PhotoListAdapter for its whole lifetime.
    /// </summary>
    class PhotoPickerView : PopupWindow {

        /// <summary>
        /// Outcome passed to PickComplete: OK comes with the selected photos, Cancel with null.
        /// </summary>
        public enum ReturnCode {
            OK,
            Cancel
        }

        /// <summary>
        /// Receives the result; may be null, in which case OK and Cancel only dismiss the popup.
        /// </summary>
        private PickComplete                 mPickComplete;
        /// <summary>
        /// When false, a single row tap selects that photo and immediately completes with OK.
        /// </summary>
        private bool                         mIsMultiSelect;
        /// <summary>
        /// When true, the adapter keeps only photos whose EXIF location lies inside the bounds, and
        /// a second kind of empty-result message can appear.
        /// </summary>
        private bool                         mIsGeotaggedOnly;
        /// <summary>
        /// Shows how many photos are ticked; refreshed by UpdateControls after every selection
        /// change and after loading.
        /// </summary>
        private TextView                     mSelectedCount;
        private PhotoListAdapter             mPhotoListAdapter;

        // ---------------------------------------------------------

        public delegate void PickComplete ( ReturnCode aCode, PicturePointInfoList aPhotos );

        // ---------------------------------------------------------

        public PhotoPickerView ( Rectangle2Dd aLatLonBounds, bool aIsMultiSelect, bool aIsGeotaggedOnly, PickComplete aPickComplete )
                              : base ( MainActivity.Instance )
        {
            mIsMultiSelect    = aIsMultiSelect;
            mIsGeotaggedOnly  = aIsGeotaggedOnly;
            mPickComplete     = aPickComplete;

            // The layout is inflated with no parent, so the popup's own Width and Height set below
            // decide its size.
            LayoutInflater LayoutInflater = (LayoutInflater) MainActivity.Instance.GetSystemService ( Context.LayoutInflaterService );
            exc.Assert ( LayoutInflater != null );

            View View = LayoutInflater.Inflate ( Resource.Layout.PhotoPickerView, null );
            this.ContentView = View;

            this.Width  = ViewGroup.LayoutParams.WrapContent;
            this.Height = ViewGroup.LayoutParams.WrapContent;
            this.Focusable = true;
            this.SetBackgroundDrawable ( new ColorDrawable ( AppPalette.PopupBackground ) );

            ContentView.FindViewById<RelativeLayout> ( Resource.Id.PPHolder    )                    .SetBackgroundColor ( AppPalette.ViewBackground  );

            ContentView.FindViewById<View>       ( Resource.Id.PPHeaderBar     )                    .SetBackgroundColor ( AppPalette.ToolBarBackground );
            ContentView.FindViewById<View>       ( Resource.Id.PPHeaderSpacer  )                    .SetBackgroundColor ( AppPalette.ToolBarBackground );
            TextView    HeaderLabel = ContentView.FindViewById<TextView> ( Resource.Id.PPHeaderLabel );
            HeaderLabel                                                                               .SetBackgroundColor ( AppPalette.ToolBarBackground );
            HeaderLabel.SetTextColor ( AppPalette.PopupHeaderText );
            // Header wording follows the selection mode.
            HeaderLabel.Text = mIsMultiSelect ? Localization.GetString ( "select_photos" ) : Localization.GetString ( "select_photo" );
            
            View                     OKButton         = ContentView.FindViewById<Button>   ( Resource.Id.PPOKButton         );
            OKButton.SetBackgroundColor ( AppPalette.ButtonBackground );
            // In multi-select mode this button is how the pick is finished; in single-select mode
            // a row tap already calls OnOK.
            OKButton.Click += new EventHandler ( OnOK );

            View                     CancelButton     = ContentView.FindViewById<Button>   ( Resource.Id.PPCancelButton     );
            CancelButton.SetBackgroundColor ( AppPalette.ButtonBackground );
            CancelButton.Click += new EventHandler ( OnCancel );

            View                     SelectAllButton = ContentView.FindViewById<Button>   ( Resource.Id.PPSelectAllButton         );
            SelectAllButton                                                                        .SetBackgroundColor ( AppPalette.ButtonBackground );
            // Select all and Clear all change every loaded row, then refresh the count label.
            SelectAllButton.Click += new EventHandler ( OnSelectAll );

            View                     ClearAllButton = ContentView.FindViewById<Button>   ( Resource.Id.PPClearAllButton         );
            ClearAllButton                                                                         .SetBackgroundColor ( AppPalette.ButtonBackground );
            ClearAllButton.Click += new EventHandler ( OnClearAll );

            mSelectedCount = ContentView.FindViewById<TextView>       ( Resource.Id.PPSelectedCount );
            mSelectedCount .SetBackgroundColor ( AppPalette.ToolBarBackground );

            mSelectedCount.SetTextColor ( AppPalette.PopupHeaderText );            
            // Left empty until loading finishes, because the count only means something once the
            // list is populated.
            mSelectedCount.Text = "";

            ListView ListView = ContentView.FindViewById<ListView>   ( Resource.Id.PPListView );
            ListView.Divider       = new ColorDrawable ( AppPalette.ViewListDivider );
            ListView.DividerHeight = AppPalette.ListViewDividerHeight;

            // The adapter starts with no rows; they appear only after LoadPhotos swaps in the
            // finished list.
            mPhotoListAdapter = new PhotoListAdapter ( aLatLonBounds, aIsGeotaggedOnly );
            ListView.Adapter = mPhotoListAdapter; 
            ListView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs> ( OnPhotoClicked );

            // Photo enumeration, EXIF reading and the first thumbnail decodes run off the UI
            // thread so the popup appears at once; everything that touches views is posted back
            // with RunOnUiThread.
            System.Threading.Tasks.Task.Run ( () => {
                LoadPhotos ();
            });

            Map.UsageTracker.ReportPageView ( "PhotoPickerView" );
        }

        // ---------------------------------------------------------

        private void LoadPhotos ()
        {
            // Runs on the background task; the adapter calls OnLoadPhotosComplete on this same
            // thread once scanning ends.
            mPhotoListAdapter.LoadPhotos ( OnLoadPhotosComplete );
        }

        // ---------------------------------------------------------

        private delegate void LoadPhotosComplete();
        /// <summary>
        /// Invoked on the worker thread. The posted action is queued after the adapter's own posted
        /// swap of its item list, so UpdateControls and CheckPhotosFound already see the loaded
        /// rows.
        /// </summary>
        private void OnLoadPhotosComplete ()
        {
            MainActivity.Instance.RunOnUiThread ( () => 
            {
                UpdateControls ();
                CheckPhotosFound ();
            });
        }

        // ---------------------------------------------------------

        private void CheckPhotosFound()
        {
            // Two empty cases: no image files at all, or, in geotagged mode only, none that passed
            // the location filter. Either dialog's completion cancels the picker.
            if ( !mPhotoListAdapter.PhotosFound() )
            {
                MessageDialog Message = new MessageDialog ( "", Localization.GetString ( "no_photos_found" ),
                                                            MessageDialog.Type.OK, false, 0, OnCheckPhotosFoundComplete );
                Message.Show();
            }
            else if ( mIsGeotaggedOnly && !mPhotoListAdapter.UsableGeotaggedPhotosFound() )
            {
                // Reached when files exist but none had a geotag inside the bounds.
                MessageDialog Message = new MessageDialog ( "", Localization.GetString ( "no_geotagged_photos_in_bounds" ),
                                                      MessageDialog.Type.OK, false, 0, OnCheckPhotosFoundComplete );
                Message.Show();
            }
        }

        // ---------------------------------------------------------

        private void OnCheckPhotosFoundComplete ( MessageDialog.ReturnCode aCode, int aInstance )
        {
            // Whatever closes the message, the picker reports Cancel and dismisses itself.
            OnCancel ( null, null );
        }
        
        // ---------------------------------------------------------

        private void OnPhotoClicked ( object aSender, AdapterView.ItemClickEventArgs aArgs )
        {
            // Toggles the tapped row, so tapping a ticked row unticks it.
            mPhotoListAdapter.SelectPhoto ( aArgs.Position );
            UpdateControls ();

            // In single-select mode the first tap completes the pick; the result holds that photo
            // plus any rows already ticked beforehand.
            if ( !mIsMultiSelect )
                OnOK ( null, null );
        }

        // ---------------------------------------------------------

        private void OnOK ( object aSender, EventArgs aArgs )
        {
            // The selected list is built at this moment and is empty if nothing is ticked.
            if ( mPickComplete != null )
                mPickComplete ( ReturnCode.OK, mPhotoListAdapter.GetSelectedPhotos() );

            Dismiss ();
        }

        // ---------------------------------------------------------

        private void OnCancel ( object aSender, EventArgs aArgs )
        {
            // Cancel passes null rather than an empty list.
            if ( mPickComplete != null )
                mPickComplete ( ReturnCode.Cancel, null );

            Dismiss ();
        }
        
        // ---------------------------------------------------------

        private void OnSelectAll ( object aSender, EventArgs aArgs )
        {
            mPhotoListAdapter.SelectAll();
            UpdateControls ();
        }
        
        // ---------------------------------------------------------

        private void OnClearAll ( object aSender, EventArgs aArgs )
        {
            mPhotoListAdapter.ClearAll();
            UpdateControls ();
        }
        
        // ---------------------------------------------------------

        private void UpdateControls()
        {
            // fmt_selected is a format string that takes the count as its first argument.
            mSelectedCount.Text = string.Format ( Localization.GetString ( "fmt_selected" ), mPhotoListAdapter.GetNumSelectedPhotos () );
        }

        // ---------------------------------------------------------

        private class ItemData : IComparable<ItemData>
        {
            /// <summary>
            /// Per-row state: photo metadata, a thumbnail that may be freed and rebuilt later, and
            /// the tick state.
            /// </summary>
            public PicturePointInfo  mPicturePointInfo;
            public Bitmap            mThumbnail;
            public bool              mSelected;

            /// <summary>
            /// Only the filename is known here; timestamp and location are filled in afterwards by
            /// GetPhotoMetadata.
            /// </summary>
            public ItemData ( string aImageFilename, Bitmap aThumbnail )
            {
                mPicturePointInfo = new PicturePointInfo ( aImageFilename );
                mThumbnail        = aThumbnail;
                mSelected         = false;
            }

            /// <summary>
            /// Sort order used by LoadPhotos: photos with an EXIF timestamp come newest first, and
            /// an item without a timestamp compares as greater so it sorts after dated ones.
            /// </summary>
            public int CompareTo ( ItemData aOther )
            {
                DateTime    LocalTS  = DateTime.Now;
                bool        LocalSet = this.mPicturePointInfo.GetTimestamp ( ref LocalTS );
                // When this item lacks a timestamp it compares greater whatever the other item
                // holds.
                if ( !LocalSet )
                    return 1;
   
                DateTime    OtherTS  = DateTime.Now;
                bool        OtherSet = aOther.mPicturePointInfo.GetTimestamp ( ref OtherTS );
                if ( !OtherSet )
                    return -1;

                // Negation reverses chronological order: if this photo was taken later, CompareTo
                // gives a positive number, negated to negative, so this photo is placed earlier.
                return -LocalTS.CompareTo ( OtherTS );
            }
        }

        // ---------------------------------------------------------

        private class ItemDataList : ListEx<ItemData>
        {
            public ItemDataList() : base() 
            {
            }

            public ItemDataList ( int aCapacity ) : base ( aCapacity )
            {
            }
        }

        // ---------------------------------------------------------

        private class PhotoListAdapter : BaseAdapter<ItemData>
        {
            /// <summary>
            /// Applied only in geotagged mode; IsPointInRect is called with longitude first, then
            /// latitude.
            /// </summary>
            private Rectangle2Dd    mLatLonBounds;
            private bool            mIsGeotaggedOnly;
            /// <summary>
            /// Replaced as a whole on the UI thread when loading finishes; until then it is an
            /// empty list.
            /// </summary>
            private ItemDataList    mItems;
            /// <summary>
            /// Counts thumbnails created by GetView's preview window and drops as FreeThumbnails
            /// recycles them; it drives the cleanup threshold.
            /// </summary>
            private int             mNumThumbnails;
            /// <summary>
            /// Set when any JPEG filename was found, before any filtering.
            /// </summary>
            private bool            mPhotosFound;
            /// <summary>
            /// Set only in geotagged mode, when at least one photo lies inside the bounds.
            /// </summary>
            private bool            mUsableGeotaggedPhotosFound;
          
            public PhotoListAdapter ( Rectangle2Dd aLatLonBounds, bool aIsGeotaggedOnly ) : base()
            {
                mLatLonBounds = aLatLonBounds;
                mIsGeotaggedOnly = aIsGeotaggedOnly;
                mNumThumbnails   = 0;

                mPhotosFound                = false;
                mUsableGeotaggedPhotosFound = false;
                mItems = new ItemDataList();
            }

            public bool PhotosFound()
            {
                return mPhotosFound;
            }

            public bool UsableGeotaggedPhotosFound()
            {
                return mUsableGeotaggedPhotosFound;
            }

            /// <summary>
            /// aPosition indexes mItems directly, since the indexer and Count expose mItems in
            /// order; NotifyDataSetChanged redraws the check marks.
            /// </summary>
            public void SelectPhoto ( int aPosition )
            {
                bool        IsSelected = mItems[aPosition].mSelected;
                mItems[aPosition].mSelected = !IsSelected;
                this.NotifyDataSetChanged();
            }

            public void SelectAll ()
            {
                foreach ( ItemData Item in mItems )
                    Item.mSelected = true;

                this.NotifyDataSetChanged();
            }

            public void ClearAll ()
            {
                foreach ( ItemData Item in mItems )
                    Item.mSelected = false;
                
                this.NotifyDataSetChanged();
            }

            /// <summary>
            /// Builds new PicturePointInfo objects holding only the filename and location, so the
            /// caller gets no timestamp and no link to the adapter's rows.
            /// </summary>
            public PicturePointInfoList GetSelectedPhotos ()
            {
                PicturePointInfoList    SelectedPhotos = new PicturePointInfoList();

                foreach ( ItemData Item in mItems )
                {
                    if ( Item.mSelected )
                    {
                        // Photos without a location get whatever GetLocation leaves in these
                        // variables, which start at 0.0.
                        double  Latitude  = 0.0;
                        double  Longitude = 0.0;
                        Item.mPicturePointInfo.GetLocation ( ref Latitude, ref Longitude );

                        PicturePointInfo    SelectedInfo = new PicturePointInfo ( Item.mPicturePointInfo.GetImageFilename() );
                        SelectedInfo.SetLocation ( Latitude, Longitude );
                        SelectedPhotos.Add ( SelectedInfo );
                    }
                }
                
                return SelectedPhotos;
            }

            public int GetNumSelectedPhotos ()
            {
                int     NumSelected = 0;

                foreach ( ItemData Item in mItems )
                {
                    if ( Item.mSelected )
                        ++NumSelected;
                }
                
                return NumSelected;
             }

            // ---------------

            public override long GetItemId ( int aPosition )
            {
                // Ids are plain positions, so they do not identify a photo across the list swap
                // after loading.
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

            public override View GetView ( int aPosition, View aConvertView, ViewGroup aParent )
            {
                // The ListView passes recycled row views in aConvertView; image, text, check state
                // and location are all rewritten below, so nothing from the previous row remains.
                ItemData             Item          = mItems[aPosition];

                View                 View          = aConvertView;
                if ( View == null )
                {
                    LayoutInflater Inflater = (LayoutInflater) MainActivity.Instance.GetSystemService ( Context.LayoutInflaterService );
                    exc.Assert ( Inflater != null );
                    View = Inflater.Inflate ( Resource.Layout.PhotoPickerItem, null );
                }

                // Thumbnails are decoded on demand, on the UI thread, for a window of up to 10
                // rows on each side of the requested row. For position 3 in a list of 50, rows 0
                // through 13 are filled in.
                if ( Item.mThumbnail == null )
                {
                    int    PreviewStart = Math.Max ( aPosition - 10, 0 );
                    int    PreviewEnd   = Math.Min ( aPosition + 10, mItems.Count - 1 );
                    for ( int Index = PreviewStart ; Index <= PreviewEnd ; ++Index )
                    {
                        if ( mItems[Index].mThumbnail == null )
                        {
                            mItems[Index].mThumbnail = CreateThumbnail ( mItems[Index].mPicturePointInfo.GetImageFilename () );
                            ++mNumThumbnails;
                        }
                    }
                }

                ImageView           ItemImage    = View.FindViewById<ImageView>     ( Resource.Id.PPItemImage    );
                ItemImage.SetImageBitmap ( Item.mThumbnail );

                CheckedTextView     ItemSelected = View.FindViewById<CheckedTextView>( Resource.Id.PPItemSelected );
                ItemSelected.SetBackgroundColor ( AppPalette.ViewBackground   );
                ItemSelected.SetTextColor       ( AppPalette.ViewListEnabledText );
                // The checkbox text carries the timestamp, and Checked mirrors the row's
                // selection.
                ItemSelected.Text    = GetItemTimestampString ( Item );
                ItemSelected.Checked = Item.mSelected;

                TextView           ItemLocation    = View.FindViewById<TextView>      ( Resource.Id.PPItemLocation );
                ItemLocation.SetTextColor ( AppPalette.ViewListEnabledText );
                ItemLocation.Text = GetItemLocationString ( Item );

                // Free thumbnails if we've made more than 100
                FreeThumbnails ( aPosition );

                return View;
            }

            // ---------------

            private string GetItemLocationString ( ItemData aItem )
            {
                // Produces latitude then longitude, each formatted by StringUtils, or the
                // localized unknown text when the photo has no location.
                string  Location = Localization.GetString ( "unknown_location" );
                double  Longitude = 0.0;
                double  Latitude  = 0.0;
                if ( aItem.mPicturePointInfo.GetLocation (ref Latitude, ref Longitude) )
                {
                    string  LongText = StringUtils.FormatLongitude (Longitude, false);
                    string  LatText  = StringUtils.FormatLatitude  (Latitude,  false);
                    Location = string.Format ("{0}, {1}", LatText, LongText);
                }
                return Location;
            }
            private string GetItemTimestampString ( ItemData aItem )
            {
                DateTime  Timestamp = DateTime.Now;
                // Uses the current culture's short date and long time patterns; unknown_timestamp
                // remains when the EXIF date was missing or could not be parsed.
                string    TimeString = Localization.GetString ( "unknown_timestamp" );
                if ( aItem.mPicturePointInfo.GetTimestamp ( ref Timestamp ) )
                    TimeString = String.Format ( "{0}, {1}", Timestamp.ToShortDateString(), Timestamp.ToLongTimeString() );
                return TimeString;
            }
            //-------------------

            public void LoadPhotos ( LoadPhotosComplete aLoadPhotosComplete )
            {
                // Get a list of photo filenames
                StringList      PhotoFilenames = GetPhotos();
                // mPhotosFound reflects raw files, so an empty list after geotag filtering is
                // reported by UsableGeotaggedPhotosFound instead.
                if ( !PhotoFilenames.IsEmpty() )
                    mPhotosFound = true;

                // The range is the number of files scanned; skipped photos continue before
                // IncrementProgress, so only kept photos advance the bar.
                var ProgressWindow = Map.Instance.CreateProgressReporter ();
                ProgressWindow.SetTitle ( Localization.GetString ( "searching_photos" ) );
                ProgressWindow.SetRange ( 0, PhotoFilenames.Count );

                // Built in a local list and published in one step, so the ListView never sees a
                // half-filled or unsorted mItems.
                ItemDataList    NewItems = new ItemDataList();
                foreach ( string PhotoFilename in PhotoFilenames )
                {
                    ItemData    NewItem = new ItemData ( PhotoFilename, null );
                    GetPhotoMetadata ( NewItem.mPicturePointInfo ); 

                    // Photos without a geotag, or whose location is outside mLatLonBounds, are
                    // left out entirely.
                    if ( mIsGeotaggedOnly )
                    {
                        // Skip if it's not geotagged, or the geotag is outside our lat/lon bounds.
                        if ( !NewItem.mPicturePointInfo.IsGeotagged() )
                            continue;

                        double  Longitude = 0.0;
                        double  Latitude  = 0.0;
                        NewItem.mPicturePointInfo.GetLocation (ref Latitude, ref Longitude);
                        if ( !mLatLonBounds.IsPointInRect ( Longitude, Latitude ) )
                            continue;

                        // Reaching this line means at least one photo passed both checks.
                        mUsableGeotaggedPhotosFound = true;
                    }

                    // Load first 100
                    if ( NewItems.Count < 100 )
                        NewItem.mThumbnail = CreateThumbnail ( NewItem.mPicturePointInfo.GetImageFilename() );

                    // The first 100 kept photos, in scan order rather than sorted order, already
                    // have thumbnails when added here.
                    NewItems .Add ( NewItem );

                    ProgressWindow.IncrementProgress ( 1 ); 
                        
                    // Cancelling keeps the photos scanned so far; they are still sorted and shown.
                    if ( ProgressWindow.IsCancelRequested() )
                       break;
                }

                // Uses ItemData.CompareTo: newest dated photos first, undated ones after.
                NewItems.Sort (); // Sort by timestamp

                ProgressWindow.Close();

                // mItems is assigned only on the UI thread, where GetView and Count read it, and
                // NotifyDataSetChanged is raised there as well.
                MainActivity.Instance.RunOnUiThread ( () =>
                {
                    mItems = NewItems;
                    this.NotifyDataSetChanged();
                });

                // Called from this background thread after the swap has been posted, not after it
                // has run.
                if ( aLoadPhotosComplete != null )
                    aLoadPhotosComplete();
            }

            // ---------------

            private    StringList GetPhotos ()
            {
                // Internal volume results come before external ones; the order is replaced by the
                // sort in LoadPhotos.
                StringList     Result = new StringList ();

                //
                // Get internal photos, if any
                string         InternalStorage = GetInternalStoragePath();
                if ( !string.IsNullOrEmpty ( InternalStorage ) )
                {
                    // Camera folder under the storage root: a root R gives R/DCIM/Camera, built
                    // with the platform separator.
                    string        InternalTestDir = InternalStorage + $"{Java.IO.File.Separator}DCIM{Java.IO.File.Separator}Camera";
                    StringList    PhotoFilenames  = GetPhotosInDirectory ( InternalTestDir );
                    Result.AddRange ( PhotoFilenames );
                }

                // 
                //  Get external photos, if any
                string         ExternalStorage = GetExternalStoragePath();
                if ( !string.IsNullOrEmpty ( ExternalStorage ) )
                {
                    string        ExternalTestDir = ExternalStorage + $"{Java.IO.File.Separator}DCIM{Java.IO.File.Separator}Camera";
                    StringList    PhotoFilenames  = GetPhotosInDirectory ( ExternalTestDir );
                    Result.AddRange ( PhotoFilenames );
                }
                
                return Result;
            }
        
            // ---------------

            private StringList GetPhotosInDirectory ( string aDirectory )
            {
                // Only files directly inside the folder are listed; a missing folder yields an
                // empty list.
                StringList Result = new StringList();
                if ( FileSysUtils.DirectoryExists ( aDirectory ) )
                {
                    foreach ( string Filename in new List<string> ( System.IO.Directory.EnumerateFiles ( aDirectory ) ) )
                    {
                        if ( IsImageFile ( Filename ) )
                            Result.Add ( Filename );
                    }
                }
                return Result;
            }
        
            // ---------------

            private static bool IsImageFile ( string aFilename )
            {
                // The extension match ignores case, so .JPG and .Jpeg qualify; no other formats
                // are listed.
                string  FileExt = FileSysUtils.GetFileExtension ( aFilename );
                if ( string.Compare ( FileExt, ".jpg",  true ) == 0 || 
                     string.Compare ( FileExt, ".jpeg", true ) == 0)
                    return true;
                return false;
            }
        
            // ---------------

            private void GetPhotoMetadata ( PicturePointInfo aInfo )
            {
                Android.Media.ExifInterface     ExifInterface;
                try
                {
                    // Files ExifInterface cannot open are still listed but get no timestamp or
                    // location.
                    ExifInterface = new Android.Media.ExifInterface ( aInfo.GetImageFilename() );
                } catch { return; }

                string      TimestampStr = ExifInterface.GetAttribute ( "DateTime" );
                if ( !string.IsNullOrEmpty ( TimestampStr ) )
                {
                    try
                    {
                        // EXIF stores DateTime as "yyyy:MM:dd HH:mm:ss" with colons in the date
                        // part; a value in any other shape is ignored.
                        var     Timestamp = DateTime.ParseExact ( TimestampStr, "yyyy:MM:dd HH:mm:ss", null);
                        aInfo.SetTimestamp ( Timestamp );
                    } catch {}
                }

                // GetLatLong fills index 0 with latitude and index 1 with longitude, and returns
                // false when the file has no GPS tags, leaving the location unset.
                float[]     LocationArray = new float[2];
                if ( ExifInterface.GetLatLong ( LocationArray ) )
                {
                    aInfo.SetLocation ( LocationArray[0], LocationArray[1] );
                }
            }

            // ---------------


            private Bitmap CreateThumbnail ( string aPhotoPath )
            {
                // Requests a 128 by 128 thumbnail for the row image.
                return ImageUtils.LoadAndResizeBitmapFast( aPhotoPath, 128, 128, true);
            }

            // ---------------

            private void FreeThumbnails ( int aPosition )
            {
                // Runs after each GetView. Once more than 100 counted thumbnails exist, every
                // thumbnail more than 50 rows before the drawn row, or 50 or more rows after it,
                // is recycled. For position 200 in 300 rows, rows 0 to 149 and 250 to 299 are
                // freed and 150 to 249 kept.
                if ( mNumThumbnails > 100 )
                {
                    System.Console.WriteLine ( "PhotoPickerView - Freeing thumbnails" );

                    int     HalfThumbnailDistance = 50; 
                    int     BeforeThumbnailEnd    = Math.Max ( aPosition - HalfThumbnailDistance, 0 );
                    int     AfterThumbnailEnd     = Math.Min ( aPosition + HalfThumbnailDistance, mItems.Count );

                    for ( int Index = 0 ; Index < BeforeThumbnailEnd ; ++Index )
                    {
                        if ( mItems[ Index ].mThumbnail != null )
                        {
                            // Recycle releases the pixel memory; the field is nulled so GetView
                            // decodes the thumbnail again if the row scrolls back into view.
                            mItems[Index].mThumbnail.Recycle ();
                            mItems[Index].mThumbnail = null;
                            --mNumThumbnails; 
                        }
                    }

                    for ( int Index = AfterThumbnailEnd ; Index < mItems.Count ; ++Index )
                    {
                        if ( mItems[ Index ].mThumbnail != null )
                        {
                            mItems[Index].mThumbnail.Recycle ();
                            mItems[Index].mThumbnail = null;
                            --mNumThumbnails; 
                        }
                    }
                }
            } 

             //-------------------

            private static string GetInternalStoragePath()
            {
                var     Result = string.Empty;
                // The first entry of GetExternalFilesDirs is the app's folder on primary shared
                // storage; cutting at "/Android" leaves that volume's root, so X/Android/data/...
                // becomes X. Without that marker the whole folder path is used.
                var     Files  = MainActivity.Instance.GetExternalFilesDirs ( null );
                
                if ( Files.Length > 0 && Files[0] != null)
                {
                    var  Primary = Files [0];
                    var  FullPath = Primary.AbsolutePath;
                    if ( !string.IsNullOrEmpty ( FullPath ) )
                    {
                        int PathSeparatorIndex = FullPath.IndexOf ( "/Android", 0 );
                        if ( PathSeparatorIndex != -1 )
                            Result = FullPath.Substring ( 0, PathSeparatorIndex );
                        else
                            Result = FullPath;
                    }
                }

                return Result;
            }
        
            //-------------------

            private static string GetExternalStoragePath()
            {
                var     Result = string.Empty;
                // Same derivation as the internal path but from the second entry, which is present
                // only when a secondary volume is available; otherwise the result stays empty and
                // no second folder is scanned.
                var     Files  = MainActivity.Instance.GetExternalFilesDirs ( null );
                
                if ( Files.Length > 1 && Files[1] != null)
                {
                    var  Secondary = Files [1];
                    var  FullPath = Secondary.AbsolutePath;
                    if ( !string.IsNullOrEmpty ( FullPath ) )
                    {
                        int PathSeparatorIndex = FullPath.IndexOf ( "/Android", 0 );
                        if ( PathSeparatorIndex != -1 )
                            Result = FullPath.Substring ( 0, PathSeparatorIndex );
                        else
                            Result = FullPath;
                    }
                }

                return Result;
            }
            //-------------------
        }
    }
}
