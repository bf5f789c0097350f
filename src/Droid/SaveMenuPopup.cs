/*
 * Shows a popup menu with three save actions, and runs each chosen action as a chain of steps.
 * Each step either calls the next one directly or hands it to a dialog as that dialog's completion
 * callback. The steps share mPendingExportInfo: it is reset when a flow starts, and each step
 * fills in one more field. A flow ends in SaveComplete or SaveOnlineImageryComplete, which acts
 * only when passed true, so any cancel, empty input or blocked case ends it without saving. The
 * nested adapter decides at construction which rows are enabled, based on the main view's current
 * state.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid {
	public class SaveMenuPopup : PopupWindow {
		/// <summary>
		/// Tags each row with the action it triggers, so OnOptionClicked dispatches on the row's
		/// tag rather than on its position in the list.
		/// </summary>
		private enum RowContent {
			SaveMap,
			SaveMapAs,
			SaveOnlineImagery
		}

		/// <summary>
		/// Builds the popup from the load/save layout, styles the list, attaches the adapter and
		/// sizes the popup to fit the widest label.
		/// </summary>
		public SaveMenuPopup() : base( MainActivity.Instance ) {
			LayoutInflater inflater = ( LayoutInflater )MainActivity.Instance.GetSystemService( Android.Content.Context.LayoutInflaterService );
			exc.Assert( inflater != null );
			View rootView = inflater.Inflate( Resource.Layout.popup_load_save, null );

			ContentView = rootView;
			Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;

			Focusable = true;
			SetBackgroundDrawable( new Android.Graphics.Drawables.ColorDrawable( AppPalette.PopupBackground ) );
			ListView listView = ContentView.FindViewById<ListView>( Resource.Id.popup_options_list );
			listView.Divider = new Android.Graphics.Drawables.ColorDrawable( AppPalette.PopupListDivider );
			listView.DividerHeight = ( int )AppPalette.ListViewDividerHeight;

			mOptionsAdapter = new OptionsAdapter();
			listView.Adapter = mOptionsAdapter;
			listView.ItemClick += OnOptionClicked;

			// Replaces the WrapContent width set above with the measured label width from the
			// adapter.
			Width = mOptionsAdapter.GetMinimumWidth();

			// One ExportInfo is created per popup and reused; each flow calls Initialize on it
			// before filling in fields.
			mPendingExportInfo = new ExportUtils.ExportInfo();

			Map.UsageTracker.ReportPageView( "SaveMenuPopup" );
		}

		/// <summary>
		/// Rows whose adapter IsEnabled returns false do not raise ItemClick in a ListView, so only
		/// enabled actions reach this switch.
		/// </summary>
		private void OnOptionClicked( object aSender, AdapterView.ItemClickEventArgs aArgs ) {
			switch ( mOptionsAdapter[ aArgs.Position ].mRowContent ) {
				case RowContent.SaveMap:
					OnSaveMap();
					break;

				case RowContent.SaveMapAs:
					OnSaveMapAs();
					break;

				case RowContent.SaveOnlineImagery:
					OnSaveOnlineImagery();
					break;

				default:
					exc.Assert( false );
					break;
			}
		}

		private void OnSaveMap() {
			SaveStart( false );
		}

		private void OnSaveMapAs() {
			SaveStart( true );
		}

		private void OnSaveOnlineImagery() {
			SaveOnlineImageryStart();
		}

		#region Save Map
		/// <summary>
		/// The popup is dismissed first because every later step shows its own dialog or
		/// full-screen view.
		/// </summary>
		private void SaveStart( bool aIsSaveAs ) {
			Dismiss();

			if ( aIsSaveAs )
				mPendingExportInfo.Initialize( ExportUtils.ExportInfo.ExportType.SaveAs );
			else
				mPendingExportInfo.Initialize( ExportUtils.ExportInfo.ExportType.Save );

			SaveGetFormat();
		}

		/// <summary>
		/// Save reuses the current file's format without asking, while Save As asks for a format
		/// only when there is a choice. The current file's format is preselected, and GMMP is
		/// assumed when there is no file. If the current format is not in the list, pickedItem
		/// stays at 0. For example, with formats [GMMP, GPKG] and a current GPKG file, pickedItem
		/// becomes 1.
		/// </summary>
		private void SaveGetFormat() {
			if ( mPendingExportInfo.mExportType == ExportUtils.ExportInfo.ExportType.SaveAs ) {
				//If there's more than one format to choose from, put up a menu
				FormatUtils.FormatList formats = FormatUtils.GetExportFormats();
				if ( formats.Count > 1 ) {
					FormatUtils.Format currentFormat = FormatUtils.Format.GMMP;
					string currentPath = MainActivity.Instance.MainView.GetCurrentFilename();
					if ( !string.IsNullOrEmpty( currentPath ) )
						currentFormat = FormatUtils.GetFormat( currentPath );

					GenericMenuView.ItemDataList items = new GenericMenuView.ItemDataList();
					int pickedItem = 0;
					for ( int f = 0; f < formats.Count; f++ ) {
						// The menu item ID is the format enum value cast to int, so
						// OnSaveGetFormatComplete can cast aItemID straight back to a format.
						items.Add( new GenericMenuView.ItemData( ( int )formats[ f ], FormatUtils.GetDescription( formats[ f ] ), true ) );
						if ( currentFormat == formats[ f ] )
							pickedItem = f;
					}

					// The menu fills the screen width and the height below the status bar; the
					// export options views use the same sizing.
					GenericMenuView menuView = new GenericMenuView( Localization.GetString( "select_file_format" ), items, pickedItem, OnSaveGetFormatComplete ) {
						Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
						Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
					};

					menuView.ShowAtLocation( menuView.ContentView, GravityFlags.NoGravity, 0, 0 );
				}
				else if ( formats.Count == 1 ) {
					// With exactly one format the menu is skipped, and the callback is called as
					// if the user picked it.
					OnSaveGetFormatComplete( GenericMenuView.ReturnCode.OK, ( int )formats[ 0 ] );
				}
				else {
					// An empty format list is not expected; if it happens, the flow ends without
					// saving.
					exc.Assert( false );
					SaveComplete( false );
				}
			}
			else {
				// This path relies on the adapter enabling Save only when a current filename
				// exists and its format supports export.
				FormatUtils.Format currentFormat = FormatUtils.GetFormat( MainActivity.Instance.MainView.GetCurrentFilename() );
				OnSaveGetFormatComplete( GenericMenuView.ReturnCode.OK, ( int )currentFormat );
			}
		}

		void OnSaveGetFormatComplete( GenericMenuView.ReturnCode aCode, int aItemID ) {
			if ( aCode == GenericMenuView.ReturnCode.OK ) {
				mPendingExportInfo.mFormat = ( FormatUtils.Format )aItemID;
				//Check Geopacakge projection check
				if ( mPendingExportInfo.mFormat == FormatUtils.Format.GPKG && CoordinateTransforms.GlobalProjection.IsMeshBasedProjection() ) {
					MessageDialog msgDlg = new MessageDialog( Localization.GetString( "core_title_warning" ), Localization.GetString( "cannot_export_geopackage_in_proj" ), MessageDialog.Type.OK );
					msgDlg.Show();
					SaveComplete( false );
				}
				else {
					SaveGetExportOptions();
				}
			}
			else
				SaveComplete( false );
		}

		/// <summary>
		/// Only GMMP and GPKG have options views. Other formats skip straight to the callback with
		/// null options, and mOptions is then stored as null.
		/// </summary>
		void SaveGetExportOptions() {
			ExportOptionsView exportOptionsView = null;
			switch ( mPendingExportInfo.mFormat ) {
				case FormatUtils.Format.GMMP:
					exportOptionsView = new TelriRiaPackageExportOptionsView( OnSaveGetExportOptionsComplete );
					break;

				case FormatUtils.Format.GPKG:
					exportOptionsView = new GeoPackageExportOptionsView( OnSaveGetExportOptionsComplete );
					break;
			}

			if ( exportOptionsView != null ) {
				exportOptionsView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
				exportOptionsView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
				exportOptionsView.ShowAtLocation( exportOptionsView.ContentView, GravityFlags.NoGravity, 0, 0 );
			}
			else
				OnSaveGetExportOptionsComplete( ExportOptionsView.ReturnCode.OK, null );
		}

		void OnSaveGetExportOptionsComplete( ExportOptionsView.ReturnCode aCode, ExportOptions aOptions ) {
			if ( aCode == ExportOptionsView.ReturnCode.OK ) {
				mPendingExportInfo.mOptions = aOptions;
				SaveCheckLayers();
			}
			else
				SaveComplete( false );
		}

		/// <summary>
		/// GetOverlaysForExport returns the exportable overlays and adds the names of skipped
		/// layers to incompatibleLayerNames. With nothing to export, the warning text depends on
		/// whether anything was skipped. Otherwise, skipped layers trigger a Yes/No prompt, and no
		/// skipped layers proceed as if Yes was chosen.
		/// </summary>
		void SaveCheckLayers() {
			StringList incompatibleLayerNames = new StringList();
			mPendingExportInfo.mOverlays = MainActivity.Instance.MainView.GetOverlaysForExport( mPendingExportInfo.mOptions, incompatibleLayerNames );
			if ( mPendingExportInfo.mOverlays.IsEmpty() ) {
				string msg = incompatibleLayerNames.IsEmpty() ? Localization.GetString( "no_layers_to_save" ) : Localization.GetString( "no_layers_compatible_with_fmt" );
				if ( !incompatibleLayerNames.IsEmpty() ) {
					for ( int i = 0; i < incompatibleLayerNames.Count; i++ ) {
						// At most three names are listed, followed by the "others" text. For
						// example, five skipped layers show names 0, 1 and 2, then "others".
						if ( i == 3 ) {
							msg += "\n\n" + Localization.GetString( "others" );
							break;
						}

						msg += "\n\n" + incompatibleLayerNames[ i ];
					}
				}

				MessageDialog dlg = new MessageDialog( Localization.GetString( "core_title_warning" ), msg, MessageDialog.Type.OK );
				dlg.Show();
				SaveComplete( false );
			}
			else {
				if ( !incompatibleLayerNames.IsEmpty() ) {
					string msg = Localization.GetString( "layers_not_compatible_with_fmt" );
					for ( int i = 0; i < incompatibleLayerNames.Count; i++ ) {
						if ( i == 3 ) {
							msg += "\n\n" + Localization.GetString( "others" );
							break;
						}

						msg += "\n\n" + incompatibleLayerNames[ i ];
					}

					msg += "\n\n" + Localization.GetString( "continue_question" );
					// The callback receives the user's Yes/No; answering No ends the flow without
					// saving.
					MessageDialog dlg = new MessageDialog( Localization.GetString( "core_title_warning" ), msg, MessageDialog.Type.YesNo, false, 0, OnSaveCheckLayersComplete );
					dlg.Show();
				}
				else
					OnSaveCheckLayersComplete( MessageDialog.ReturnCode.Yes, 0 );
			}
		}

		void OnSaveCheckLayersComplete( MessageDialog.ReturnCode aCode, int aInstance ) {
			if ( aCode == MessageDialog.ReturnCode.Yes ) {
				SaveGetFilename();
			}
			else
				SaveComplete( false );
		}

		/// <summary>
		/// The default name comes from the current filename. Save As shows it as editable text,
		/// while Save passes it on unchanged.
		/// </summary>
		void SaveGetFilename() {
			string curPath = MainActivity.Instance.MainView.GetCurrentFilename();
			string defaultName = FileSysUtils.GetFileName( curPath, false );
			if ( mPendingExportInfo.mExportType == ExportUtils.ExportInfo.ExportType.SaveAs ) {
				// The prompt is formatted with the chosen format's extension so the user can see
				// which suffix will be applied.
				string msg = string.Format( Localization.GetString( "fmt_enter_filename" ), FormatUtils.GetExtension( mPendingExportInfo.mFormat ) );
				TextInputDialog textEntryDlg = new TextInputDialog( msg, defaultName, OnSaveGetFilenameComplete );
				textEntryDlg.ShowAutoCentered( MainActivity.Instance.GetLayoutRoot() );
			}
			else
				OnSaveGetFilenameComplete( TextInputDialog.ReturnCode.OK, defaultName );
		}

		/// <summary>
		/// Whatever the user typed, the final path is the map directory, the separator, the bare
		/// name and the selected format's extension. Any typed directory is discarded, and an empty
		/// name cancels.
		/// </summary>
		void OnSaveGetFilenameComplete( TextInputDialog.ReturnCode aCode, string aFilename ) {
			if ( aCode == TextInputDialog.ReturnCode.OK ) {
				if ( !string.IsNullOrEmpty( aFilename ) ) {
					//Strip off any directory
					string fileName = aFilename;
					fileName = FileSysUtils.GetFileName( fileName, true );

					//Strip off any suffix.
					fileName = FormatUtils.StripKnownExtension( fileName );

					//Add the one for the selected format
					fileName += FormatUtils.GetExtension( mPendingExportInfo.mFormat );
					mPendingExportInfo.mFilename = FileSysUtils.GetMapDirectory() + FileSysUtils.GetDirectorySeparator() + fileName;

					SaveConfirmFilename();
				}
				else
					SaveComplete( false );
			}
			else
				SaveComplete( false );
		}

		/// <summary>
		/// Only Save As asks before overwriting an existing file; Save goes straight to completion.
		/// </summary>
		void SaveConfirmFilename() {
			if ( mPendingExportInfo.mExportType == ExportUtils.ExportInfo.ExportType.SaveAs ) {
				if ( FileSysUtils.FileExists( mPendingExportInfo.mFilename ) ) {
					MessageDialog msgDlg = new MessageDialog( Localization.GetString( "file_exists_overwrite" ), "", MessageDialog.Type.YesNo, false, 0, OnSaveConfirmFilenameComplete );
					msgDlg.Show();
				}
				else
					OnSaveConfirmFilenameComplete( MessageDialog.ReturnCode.Yes, 0 );
			}
			else
				OnSaveConfirmFilenameComplete( MessageDialog.ReturnCode.Yes, 0 );
		}

		void OnSaveConfirmFilenameComplete( MessageDialog.ReturnCode aCode, int aInstance ) {
			if ( aCode == MessageDialog.ReturnCode.Yes ) {
				SaveComplete( true );
			}
			else {
				SaveComplete( false );
			}
		}

		/// <summary>
		/// This is the only place the map export is started. A false value just stops the flow, and
		/// mPendingExportInfo keeps its values until the next Initialize.
		/// </summary>
		void SaveComplete( bool aSaveData ) {
			if ( aSaveData ) {
				MainActivity.Instance.Export( mPendingExportInfo.mFilename, mPendingExportInfo.mOptions, mPendingExportInfo.mOverlays );
			}
		}
		#endregion

		#region Save Online Imagery
		/// <summary>
		/// The license check happens before Initialize, so a refused request leaves
		/// mPendingExportInfo untouched.
		/// </summary>
		void SaveOnlineImageryStart() {
			Dismiss();

			if ( !ProModule.IsLicenseValid() ) {
				MessageDialog msgDlg = new MessageDialog( Localization.GetString( "pro_module" ), Localization.GetString( "pm_required_save_online_img" ), MessageDialog.Type.OK );
				msgDlg.Show();
				SaveOnlineImageryComplete( false );
				return;
			}

			mPendingExportInfo.Initialize( ExportUtils.ExportInfo.ExportType.SaveOnlineImagery );
			SaveOnlineImageryGetLayer();
		}

		/// <summary>
		/// The menu item ID is the overlay's index in the list. With one overlay the menu is
		/// skipped, and with none the flow ends after a message.
		/// </summary>
		void SaveOnlineImageryGetLayer() {
			OnlineRasterOverlayList onlineRasterOverlays = MainActivity.Instance.MainView.GetOnlineOverlays( false );
			if ( onlineRasterOverlays.Count > 1 ) {
				GenericMenuView.ItemDataList items = new GenericMenuView.ItemDataList();
				for ( int i = 0; i < onlineRasterOverlays.Count; i++ ) {
					string name = onlineRasterOverlays[ i ].GetDescription();
					// Overlays without a description are shown with a generic label so that no
					// menu row is blank.
					if ( string.IsNullOrEmpty( name ) )
						name = Localization.GetString( "unnamed_layer" );

					items.Add( new GenericMenuView.ItemData( i, name, true ) );
				}

				GenericMenuView menuView = new GenericMenuView( Localization.GetString( "select_layer_to_save" ), items, 0, OnSaveOnlineImageryGetLayerComplete ) {
					Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
					Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
				};

				menuView.ShowAtLocation( menuView.ContentView, GravityFlags.NoGravity, 0, 0 );
			}
			else if ( onlineRasterOverlays.Count == 1 )
				OnSaveOnlineImageryGetLayerComplete( GenericMenuView.ReturnCode.OK, 0 );
			else {
				MessageDialog choiceDlg = new MessageDialog( Localization.GetString( "save_online_layer_data" ), Localization.GetString( "no_online_layers_to_save" ), MessageDialog.Type.OK );
				choiceDlg.Show();
				SaveOnlineImageryComplete( false );
			}
		}

		void OnSaveOnlineImageryGetLayerComplete( GenericMenuView.ReturnCode aCode, int aItemID ) {
			if ( aCode == GenericMenuView.ReturnCode.OK ) {
				OnlineRasterOverlayList onlineRasterOverlays = MainActivity.Instance.MainView.GetOnlineOverlays( false );
				// The list is fetched again and indexed by the chosen position, which assumes its
				// order is unchanged since the menu was built.
				mPendingExportInfo.mOnlineLayer = onlineRasterOverlays[ aItemID ];
				SaveOnlineImageryGetNumLevels();
			}
			else
				SaveOnlineImageryComplete( false );
		}

		/// <summary>
		/// The user chooses between 1 and 4 zoom levels, starting at 1; the same bounds are
		/// inserted into the prompt text.
		/// </summary>
		void SaveOnlineImageryGetNumLevels() {
			int minZoom = 1;
			int maxZoom = 4;

			string str = string.Format ( Localization.GetString( "fmt_num_zoom_levels_to_save" ), minZoom, maxZoom );
			NumericInputDialog dlg = new NumericInputDialog( str, minZoom, minZoom, maxZoom, OnSaveOnlineImageryGetNumLevelsComplete );
			dlg.ShowAutoCentered( MainActivity.Instance.GetLayoutRoot() );
		}

		void OnSaveOnlineImageryGetNumLevelsComplete( NumericInputDialog.ReturnCode aCode, double aValue ) {
			if ( aCode == NumericInputDialog.ReturnCode.OK ) {
				// The cast truncates any fraction, so a value of 2.7 would become 2 levels.
				mPendingExportInfo.mNumOnlineZoomLevels = ( uint )aValue;
				SaveOnlineImageryConfirmNumTiles();
			}
			else
				SaveOnlineImageryComplete( false );
		}

		/// <summary>
		/// The tile count for the chosen levels decides whether to warn. More than 1000 tiles asks
		/// for confirmation, and 1000 or fewer continue as if Yes was chosen.
		/// </summary>
		void SaveOnlineImageryConfirmNumTiles() {
			int numDataTiles = mPendingExportInfo.mOnlineLayer.GetNumSavedDataTiles( mPendingExportInfo.mNumOnlineZoomLevels );
			if ( numDataTiles > 1000 ) {
				//Alert the user if this will take a while
				string msg = string.Format(Localization.GetString("fmt_tile_download_time_continue"), numDataTiles);


				MessageDialog msgDlg = new MessageDialog( msg, "", MessageDialog.Type.YesNo, false, 0, OnSaveOnlineImageryConfirmNumTilesComplete );
				msgDlg.Show();
			}
			else
				OnSaveOnlineImageryConfirmNumTilesComplete( MessageDialog.ReturnCode.Yes, 0 );
		}

		void OnSaveOnlineImageryConfirmNumTilesComplete( MessageDialog.ReturnCode aCode, int aInstance ) {
			if ( aCode == MessageDialog.ReturnCode.Yes )
				SaveOnlineImageryGetSourceName();
			else
				SaveOnlineImageryComplete( false );
		}

		/// <summary>
		/// The source name prompt starts empty; an empty or cancelled answer ends the flow.
		/// </summary>
		void SaveOnlineImageryGetSourceName() {
			TextInputDialog dlg = new TextInputDialog( Localization.GetString( "save_data_source_name" ), "", OnSaveOnlineImageryGetSourceNameComplete );
			dlg.ShowAutoCentered( MainActivity.Instance.GetLayoutRoot() );
		}

		void OnSaveOnlineImageryGetSourceNameComplete( TextInputDialog.ReturnCode aCode, string aName ) {
			if ( aCode == TextInputDialog.ReturnCode.OK ) {
				if ( !string.IsNullOrEmpty( aName ) ) {
					mPendingExportInfo.mSavedSourceName = aName;
					SaveOnlineImageryConfirmSourceName();
				}
				else
					SaveOnlineImageryComplete( false );
			}
			else
				SaveOnlineImageryComplete( false );
		}

		/// <summary>
		/// The saved data goes into a folder named after the source, under the saved online data
		/// directory. If that folder already exists, the user must confirm overwriting it.
		/// </summary>
		void SaveOnlineImageryConfirmSourceName() {
			string sourceDir = FileSysUtils.GetSavedOnlineDataDirectory() + FileSysUtils.GetDirectorySeparator() + mPendingExportInfo.mSavedSourceName;
			if ( FileSysUtils.DirectoryExists( sourceDir ) ) {
				string msg = string.Format( Localization.GetString( "fmt_saved_source_exist_overwrite" ), mPendingExportInfo.mSavedSourceName );
				MessageDialog dlg = new MessageDialog( msg, "", MessageDialog.Type.YesNo, false, 0, OnSaveOnlineImageryConfirmSourceNameComplete );
				dlg.Show();
			}
			else
				OnSaveOnlineImageryConfirmSourceNameComplete( MessageDialog.ReturnCode.Yes, 0 );
		}

		void OnSaveOnlineImageryConfirmSourceNameComplete( MessageDialog.ReturnCode aCode, int aInstance ) {
			if ( aCode == MessageDialog.ReturnCode.Yes )
				SaveOnlineImageryComplete( true );
			else
				SaveOnlineImageryComplete( false );
		}

		/// <summary>
		/// Starts the imagery save with the chosen layer, level count and source name, but only
		/// when the flow was confirmed.
		/// </summary>
		void SaveOnlineImageryComplete( bool aSaveData ) {
			if ( aSaveData ) {
				MainActivity.Instance.MainView.SaveOnlineImagery( mPendingExportInfo.mOnlineLayer, mPendingExportInfo.mNumOnlineZoomLevels, mPendingExportInfo.mSavedSourceName );
			}
		}
		#endregion

		/// <summary>
		/// Holds the three menu rows in a fixed order, and exposes their labels and enabled flags
		/// to the ListView.
		/// </summary>
		class OptionsAdapter : BaseAdapter <ItemData> {
			public OptionsAdapter() {
				mItems = new List<ItemData>();

				bool isDataLoaded = MainActivity.Instance.MainView.IsDataLoaded();
				bool isOnlineLoaded = MainActivity.Instance.MainView.IsOnlineDataLoaded();
				bool isReadOnly = MainActivity.Instance.MainView.IsReadOnly();

				//Check if current document format suppors export
				bool isExportable = false;
				string curPath = MainActivity.Instance.MainView.GetCurrentFilename();
				if ( !string.IsNullOrEmpty( curPath ) )
					isExportable = FormatUtils.SupportsExport( FormatUtils.GetFormat( curPath ) );


				//Items in add order
				bool svEnabled = isDataLoaded && !isReadOnly && !string.IsNullOrEmpty( curPath ) && isExportable;
				mItems.Add( new ItemData( Localization.GetString( "save_map" ), svEnabled, RowContent.SaveMap ) );

				bool svaEnabled = isDataLoaded && !isReadOnly;
				mItems.Add( new ItemData( Localization.GetString( "save_map_as" ), svaEnabled, RowContent.SaveMapAs ) );

				bool sndEnabled = isOnlineLoaded;
				mItems.Add( new ItemData( Localization.GetString( "save_online_imagery" ), sndEnabled, RowContent.SaveOnlineImagery ) );
			}

			/// <summary>
			/// Measures each label, plus four "0" characters of padding, at the same point size the
			/// rows use. It returns the widest tight text bounds in pixels.
			/// </summary>
			public int GetMinimumWidth() {
				int minWidth = 0;

				TextView textView = new TextView( MainActivity.Instance );
				textView.SetTextSize( Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt );

				Rect bounds = new Rect();
				foreach ( var item in mItems ) {
					//Add some extra space to allow for icon on far left
					string test = item.mLabel + "0000";
					textView.Paint.GetTextBounds( test, 0, test.Length, bounds );
					minWidth = Math.Max( bounds.Width(), minWidth );
				}

				return minWidth;
			}

			/// <summary>
			/// Row IDs are simply positions, which holds because the item list never changes after
			/// construction.
			/// </summary>
			public override long GetItemId( int aPosition ) {
				return aPosition;
			}

			public override ItemData this[ int aPosition ] {
				get {
					return mItems[ aPosition ];
				}
			}

			public override int Count {
				get {
					return mItems.Count;
				}
			}

			/// <summary>
			/// The ListView uses this to block clicks on disabled rows, in addition to the grey
			/// text set in GetView.
			/// </summary>
			public override bool IsEnabled( int aPosition ) {
				return mItems[ aPosition ].mEnabled;
			}

			/// <summary>
			/// Recycled rows keep their old text and colour, so label, colour and size are set on
			/// every call, not only when a row is first inflated.
			/// </summary>
			public override View GetView( int aPosition, View aConvertView, ViewGroup aParent ) {
				ItemData item = mItems[ aPosition ];

				View row = aConvertView;

				if ( row == null ) {
					LayoutInflater inflater = ( LayoutInflater )MainActivity.Instance.GetSystemService( Android.Content.Context.LayoutInflaterService );
					exc.Assert( inflater != null );
					row = inflater.Inflate( Resource.Layout.popup_options_row, null );
				}

				TextView textView = row.FindViewById <TextView>( Resource.Id.popup_options_item_label );
				textView.Text = item.mLabel;
				textView.SetTextColor( item.mEnabled ? AppPalette.PopupListEnabledText : AppPalette.PopupListDisabledText );
				textView.SetTextSize( Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt );

				return row;
			}

			private List<ItemData> mItems;
		}

		/// <summary>
		/// Being a struct, each ItemData is copied when read through the indexer, so changing the
		/// copy does not change the stored row.
		/// </summary>
		struct ItemData {
			public ItemData ( string aLabel, bool aEnabled, RowContent aRowContent ) {
				mLabel = aLabel;
				mEnabled = aEnabled;
				mRowContent = aRowContent;
			}

			public string mLabel;
			public bool mEnabled;
			public RowContent mRowContent;
		}

		private OptionsAdapter mOptionsAdapter;

		/// <summary>
		/// Holds the settings gathered by whichever flow is running; both the map flow and the
		/// imagery flow read and write it.
		/// </summary>
		ExportUtils.ExportInfo mPendingExportInfo;
	}
}
