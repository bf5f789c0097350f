/*
 * Shows a draggable popup that lists the map's overlay layers and lets the user reorder, hide,
 * remove and configure each one. The nested adapter holds the rows, the current list level
 * (Layers, LayerOptions or Metadata) and the index of the selected layer. The popup's click
 * handlers read that index from the adapter, call into MainActivity.Instance.MainView, and then
 * either switch the adapter's mode or ask it to redraw its rows. Switching mode rebuilds the rows,
 * scrolls to the top and calls back into the popup to refresh the header texts and the back and
 * home buttons. Auto-save on the map is locked in the constructor and unlocked only in Dismiss, so
 * every popup that is built has to end with Dismiss.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Views;
using Android.Util;


namespace WelvaZo.Droid {
	/// <summary>
	/// Popup window for the layer control center; dragging is allowed only from the stacked header
	/// area reported by DragHitTest.
	/// </summary>
	public class OverlayControlView : DraggablePopupWindow {
		/// <summary>
		/// Signature of the callback that Dismiss runs just before the window itself is dismissed.
		/// </summary>
		public delegate void OverlayControlClosed();

		/// <summary>
		/// Callback given to the constructor; it may be null, and Dismiss checks for that before
		/// calling it.
		/// </summary>
		private OverlayControlClosed mClosed;

		/// <summary>
		/// Root of the inflated layout; its position on screen is the origin of the drag area.
		/// </summary>
		private View mLayout;
		/// <summary>
		/// Title row; its width, together with the two mode header rows below it, sets the size of
		/// the drag area.
		/// </summary>
		private TextView mViewHeader;
		/// <summary>
		/// Shows the name of the current list level and is refreshed by UpdateModeUI.
		/// </summary>
		private TextView mModeHeader;
		/// <summary>
		/// Shows the selected layer's description in LayerOptions and Metadata modes, and is empty
		/// in Layers mode.
		/// </summary>
		private TextView mModeDetailHeader;
		/// <summary>
		/// Owns the list rows, the mode and the selected layer index that every option handler
		/// reads.
		/// </summary>
		private OverlayControlAdapter mLayerListAdapter;
		/// <summary>
		/// Visible only outside Layers mode; each press moves one level back toward the layer list.
		/// </summary>
		private ImageButton mBack;
		/// <summary>
		/// Visible only in Layers mode; it resets the map to its default view.
		/// </summary>
		private ImageButton mHome;

		//=====================================================================
		public OverlayControlView(OverlayControlClosed aClosed) {
			mClosed = aClosed;

			// Paired with UnlockAutoSave in Dismiss, so auto-save stays off for as long as this
			// popup is open.
			Core.Map.Instance.LockAutoSave();

			LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
			Core.exc.Assert(inflater != null);

			// Inflated without a parent; the Width and Height set just below decide the window
			// size.
			mLayout= inflater.Inflate(Resource.Layout.overlay_control, null);
			ContentView = mLayout;

			Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;

			// Makes the popup window focusable so that it takes input while it is shown.
			Focusable = true;
			// Gives the window a transparent background so that only the inflated layout is drawn.
			SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

			View headerLayout = ContentView.FindViewById<View>(Resource.Id.overlayControlHeaderLayout);
			headerLayout.SetBackgroundColor(AppPalette.PopupHeaderBackground);

			mBack = ContentView.FindViewById<ImageButton>(Resource.Id.overlayControlBack);
			mBack.SetBackgroundColor(AppPalette.PopupHeaderBackground);
			mBack.Click += OnBack;
			// A long press shows a tooltip naming the level that the back button leads to, using
			// the adapter's current mode.
			mBack.LongClick += OnBackTooltip;

			mHome = ContentView.FindViewById<ImageButton>(Resource.Id.importChoiceHome);
			mHome.SetBackgroundColor(AppPalette.PopupHeaderBackground);
			mHome.Click += OnHome;
			mHome.LongClick += OnHomeTooltip;

			mViewHeader = ContentView.FindViewById<TextView>(Resource.Id.overlayControlTopView);
			mViewHeader.SetBackgroundColor(AppPalette.PopupHeaderBackground);
			mViewHeader.SetTextColor(AppPalette.PopupHeaderText);
			mViewHeader.Text = Core.Localization.GetString("control_center");

			mModeHeader = ContentView.FindViewById<TextView>(Resource.Id.editObjModeHeader);
			mModeHeader.SetBackgroundColor(AppPalette.PopupHeaderBackground);
			mModeHeader.SetTextColor(AppPalette.PopupHeaderText);
			// Both mode headers start empty; UpdateModeUI at the end of the constructor fills them
			// in once the adapter exists.
			mModeHeader.Text = "";

			mModeDetailHeader = ContentView.FindViewById<TextView>(Resource.Id.editObjModeDetailHeader);
			mModeDetailHeader.SetBackgroundColor(AppPalette.PopupHeaderBackground);
			mModeDetailHeader.SetTextColor(AppPalette.PopupHeaderText);
			mModeDetailHeader.Text = "";

			View footerLayout = ContentView.FindViewById<View>(Resource.Id.importChoiceFooter);
			footerLayout.SetBackgroundColor(AppPalette.ToolBarBackground);

			Button closeButton = ContentView.FindViewById<Button>(Resource.Id.importChoiceCloseButton);
			closeButton.SetBackgroundColor(AppPalette.ButtonBackground);
			closeButton.SetTextColor(AppPalette.ToolBarTextColor);
			closeButton.Click += OnClose;

			ListView listView = ContentView.FindViewById<ListView>(Resource.Id.importChoiceListView);
			listView.Divider = new ColorDrawable(AppPalette.PopupListDivider);
			listView.DividerHeight = AppPalette.ListViewDividerHeight;
			// The adapter starts in Layers mode and loads one row per overlay right away, so the
			// list is filled before it is attached.
			mLayerListAdapter = new OverlayControlAdapter(this, listView);
			listView.Adapter = mLayerListAdapter;
			// Row clicks are dispatched by each row's RowContent, not by its position, because the
			// option rows differ by layer kind.
			listView.ItemClick += OnLayerListItemClicked;

			// Has to run after the adapter is created, because it reads the adapter's mode and
			// selected layer.
			UpdateModeUI();

			Core.Map.UsageTracker.ReportPageView("OverlayControlView");
		}

		//=====================================================================
		public override bool DragHitTest(float aX, float aY) {
			// Takes screen coordinates and builds the drag rectangle from the layout's top-left
			// corner, as wide as the title row and as tall as the three header rows together. For
			// example, a layout at (100, 200) with a 300-wide title and header heights of 40, 30
			// and 20 gives the rectangle from (100, 200) to (400, 290), so a touch at (150, 250)
			// starts a drag.
			int[] locationArr= new int[2];
			mLayout.GetLocationOnScreen(locationArr);
			float left = locationArr[0];
			float top = locationArr[1];
			Core.Rectangle2Dd titleRect = new Core.Rectangle2Dd(left, top, (left+mViewHeader.Width), (top+mViewHeader.Height+mModeHeader.Height+mModeDetailHeader.Height));
			return (titleRect.IsPointInRect(aX, aY));
		}

		//=====================================================================
		public override void Dismiss() {
			// Releases the auto-save lock taken in the constructor before the callback runs, so
			// the callback already sees auto-save unlocked.
			Core.Map.Instance.UnlockAutoSave();

			//	Invoke callback before we call Dismiss() to that callback
			//	is complete before Dismiss() is called. If we call back after
			//	Dismiss() callback might be complete before this popup window
			//	is dismissed.
			if (mClosed != null) {
				mClosed();
			}

			base.Dismiss();
		}

		//=====================================================================
		private void OnClose(object aSender, EventArgs aArgs) {
			// Goes through Dismiss so that the auto-save unlock and the closed callback also run
			// when the close button is used.
			Dismiss();
		}

		//=====================================================================
		void OnLayerListItemClicked(object aSender, AdapterView.ItemClickEventArgs aArgs) {
			// Rows are looked up by list position in the adapter's current item list; MetadataItem
			// has no case here, and the adapter disables every row in Metadata mode anyway.
			ItemData itemData = mLayerListAdapter[aArgs.Position];
			switch (itemData.mRowContent) {
				case RowContent.LayersLayer:
					// For a layer row, the list position is the layer index, because
					// LoadLayersModeItems adds exactly one row per overlay in order.
					OnLayersLayer(aArgs.Position);
					break;

				case RowContent.OptionsZoom:
					OnOptionsZoom();
					break;
				case RowContent.OptionsMoveTop:
					OnOptionsMoveTop();
					break;
				case RowContent.OptionsMoveUp:
					OnOptionsMoveUp();
					break;
				case RowContent.OptionsMoveBottom:
					OnOptionsMoveBottom();
					break;
				case RowContent.OptionsMoveDown:
					OnOptionsMoveDown();
					break;
				case RowContent.OptionsShowHide:
					OnOptionsShowHide();
					break;
				case RowContent.OptionsRemove:
					OnOptionsRemove();
					break;
				case RowContent.OptionsAllowFeatureSelection:
					OnOptionsAllowFeatureSelection();
					break;
				case RowContent.OptionsMetadata:
					OnOptionsMetadata();
					break;
				case RowContent.OptionsDescription:
					OnOptionsDescription();
					break;
				case RowContent.OptionsTranslucency:
					OnOptionsTranslucency();
					break;
				case RowContent.OptionsResamplingMethod:
					OnOptionsResamplingMethod();
					break;
				case RowContent.OptionsAssignIndexAttributes:
					OnOptionsAssignIndexAttributes();
					break;
				case RowContent.OptionsRenumberIndexAttributes:
					OnOptionsRenumberIndexAttributes();
					break;
			}
		}

		//=====================================================================
		private void OnLayersLayer(int aLayerIdx)
		{
			// A tap on the body of a layer row only toggles visibility; the layer's options open
			// through the row's own options button.
			ToggleShowLayer(aLayerIdx);
		}
		
		//=====================================================================
		private void OnOptionsZoom() {
			// Passes the index of the selected layer; this row exists only in LayerOptions mode,
			// where the adapter keeps that index set.
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			MainActivity.Instance.MainView.ZoomToOverlayBounds(layerIdx);
		}

		//=====================================================================
		private void OnOptionsMoveTop() {
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			// This is a swap, not a shift: with layers 0 to 3 and layer 2 selected, the order
			// becomes 2, 1, 0, 3.
			if (layerIdx != 0) {
				SwapOverlays(layerIdx, 0);
			}
			// Returns to the layer list; because the mode was LayerOptions, SetMode reloads the
			// rows, so the new order shows and the selection is cleared to -1.
			mLayerListAdapter.SetMode(Mode.Layers);
		}

		//=====================================================================
		private void OnOptionsMoveUp() {
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			// The top layer is left where it is; otherwise it trades places with the layer above,
			// for example 2 with 1.
			if (layerIdx > 0) {
				SwapOverlays(layerIdx, layerIdx-1);
			}
			mLayerListAdapter.SetMode(Mode.Layers);
		}

		//=====================================================================
		private void OnOptionsMoveBottom() {
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			// With four overlays, lastIdx is 3; if layer 1 is selected, the swap gives the order
			// 0, 3, 2, 1.
			int lastIdx = MainActivity.Instance.MainView.GetOverlayCount()-1;
			if (layerIdx != lastIdx) {
				SwapOverlays(layerIdx, lastIdx);
			}
			mLayerListAdapter.SetMode(Mode.Layers);
		}

		//=====================================================================
		private void OnOptionsMoveDown() {
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			int lastIdx = MainActivity.Instance.MainView.GetOverlayCount()-1;
			// The last layer is left where it is; any other layer trades places with the one below
			// it.
			if (layerIdx < lastIdx) {
				SwapOverlays(layerIdx, layerIdx+1);
			}
			mLayerListAdapter.SetMode(Mode.Layers);
		}

		//=====================================================================
		private void OnOptionsShowHide() {
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			// After the list refreshes, the option row's label flips between show and hide,
			// because GetViewPropertiesLayerOption reads the hidden state live.
			ToggleShowLayer(layerIdx);
		}

		//=====================================================================
		private void OnOptionsRemove() {
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();

			// Only a modified layer asks for confirmation; the layer index goes into the dialog as
			// its instance value and comes back as aInstance in OnOptionsRemoveConfirm.
			if (MainActivity.Instance.MainView.IsOverlayModified(layerIdx)) {
				MessageDialog dialog = new MessageDialog("",
					Core.Localization.GetString("remove_layer_lose_changes"),
					MessageDialog.Type.YesNo, false, layerIdx, OnOptionsRemoveConfirm);
				dialog.Show();
			}
			else {
				// An unmodified layer is removed at once by calling the confirm handler directly
				// with Yes.
				OnOptionsRemoveConfirm(MessageDialog.ReturnCode.Yes, layerIdx);
			}
		}

		//=====================================================================
		private void OnOptionsRemoveConfirm(MessageDialog.ReturnCode aCode, int aInstance) {
			if (aCode == MessageDialog.ReturnCode.Yes) {
				// aInstance is the index captured when removal was asked for, not the adapter's
				// current selection.
				MainActivity.Instance.MainView.UnloadOverlay(aInstance);
				
				// While overlays remain, the view is redrawn and the list goes back to Layers
				// mode, which reloads it without the removed layer.
				if (MainActivity.Instance.MainView.GetOverlayCount() > 0) {
					MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
					mLayerListAdapter.SetMode(Mode.Layers);
				}
				else {
					// When the last overlay is removed, the file is unloaded as well and the popup
					// closes through Dismiss, which also unlocks auto-save.
					MainActivity.Instance.MainView.UnloadFile();
					Dismiss();
				}
			}
		}

		//=====================================================================
		private void OnOptionsAllowFeatureSelection() {
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			// Flips the current setting; the refresh that follows redraws the check row from
			// MainView's new state.
			bool prevSelectable = MainActivity.Instance.MainView.IsOverlayFeatureSelectable(layerIdx);
			MainActivity.Instance.MainView.SetOverlayFeatureSelectable(layerIdx, !prevSelectable);
			mLayerListAdapter.NotifyDataSetChanged();
		}

		//=====================================================================
		private void OnOptionsMetadata() {
			// The selected index is kept, since only a switch to Layers mode clears it, so the
			// metadata rows and the header can read it.
			mLayerListAdapter.SetMode(Mode.Metadata);
		}

		//=====================================================================
		private void OnOptionsDescription() {
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			string desc = MainActivity.Instance.MainView.GetOverlayDescription(layerIdx);
			TextInputDialog dialog = new TextInputDialog(Core.Localization.GetString("layer_description"),
				desc, OnEditDescriptionComplete);
			// The dialog starts with the current description and reports back through
			// OnEditDescriptionComplete.
			dialog.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
		}

		//=====================================================================
		public void OnEditDescriptionComplete(TextInputDialog.ReturnCode aCode, string aDesc) {
			if (aCode == TextInputDialog.ReturnCode.OK) {
				// The index is read when the dialog completes, so it uses whatever layer is still
				// selected in the adapter at that moment.
				int layerIdx = mLayerListAdapter.GetSelLayerIdx();
				MainActivity.Instance.MainView.SetOverlayDescription(layerIdx, aDesc);
				// Refreshes the header detail, which shows the description; the list's description
				// row reads the value live, so a redraw is enough and no reload is needed.
				UpdateModeUI();
				mLayerListAdapter.NotifyDataSetChanged();
			}
		}

		//=====================================================================
		private void OnOptionsTranslucency() {
			double minVal = 0;
			double maxVal = 100;

			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			uint prevTrans = MainActivity.Instance.MainView.GetOverlayTranslucency(layerIdx);

			// get percent translucency. Raw scale is 0-512 and is a multiplication factor
			double percentTrans = 100.0 * prevTrans / 512.0;
			
			// The stored value runs from 0 to 512 and is shown as a percent from 0 to 100; a raw
			// value of 256 opens the dialog at 50.0.
			NumericInputDialog dialog = new NumericInputDialog(
				string.Format(Core.Localization.GetString("enter_percent_transluceny"), minVal, maxVal),
				percentTrans, minVal, maxVal, OnEditTranslucencyComplete);
			dialog.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
		}

		//=====================================================================
		private void OnEditTranslucencyComplete(NumericInputDialog.ReturnCode aCode, double aValue) {
			if (aCode == NumericInputDialog.ReturnCode.OK) {

				// Converts the percent back to the 0 to 512 scale and truncates: 75 gives 384, and
				// 33.3 gives 170.496, which becomes 170.
				uint uTrans = (uint)(aValue * 512.0 / 100.0);

				int layerIdx = mLayerListAdapter.GetSelLayerIdx();
				MainActivity.Instance.MainView.SetOverlayTranslucency(layerIdx, uTrans);
				mLayerListAdapter.NotifyDataSetChanged();
				// The list is redrawn first so the translucency row shows the new percent, and
				// then the map is redrawn with the new value.
				MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
			}
		}

		//=====================================================================
		private void OnOptionsResamplingMethod() {
			// Each menu item's ID is the integer value of its SamplingMethod, so the completion
			// handler can cast the chosen ID straight back to the enum.
			GenericMenuView.ItemDataList items = new GenericMenuView.ItemDataList();
			items.Add(new GenericMenuView.ItemData((int)Core.RasterOverlay.SamplingMethod.NearestNeighbor,
				mLayerListAdapter.GetOverlayResamplingMethodDetail(Core.RasterOverlay.SamplingMethod.NearestNeighbor), true));
			items.Add(new GenericMenuView.ItemData((int)Core.RasterOverlay.SamplingMethod.BilinearInterpolation,
				mLayerListAdapter.GetOverlayResamplingMethodDetail(Core.RasterOverlay.SamplingMethod.BilinearInterpolation), true));
			items.Add(new GenericMenuView.ItemData((int)Core.RasterOverlay.SamplingMethod.BicubicInterpolation,
				mLayerListAdapter.GetOverlayResamplingMethodDetail(Core.RasterOverlay.SamplingMethod.BicubicInterpolation), true));

			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			Core.RasterOverlay.SamplingMethod curMethod = MainActivity.Instance.MainView.GetOverlayResamplingMethod(layerIdx);

			// The layer's current method is passed as the preselected item ID.
			GenericMenuView menu = new GenericMenuView(Core.Localization.GetString("select_resampling_method"),
				items, (int)curMethod, OnEditOptionsResamplingMethodComplete);
			menu.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
			// The menu covers the whole display width and the display height minus the status bar,
			// and is placed at the top-left corner with no gravity.
			menu.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
			menu.ShowAtLocation(menu.ContentView, GravityFlags.NoGravity, 0, 0);
		}

		//=====================================================================
		private void OnEditOptionsResamplingMethodComplete(GenericMenuView.ReturnCode aCode, int aItemID) {
			if (aCode == GenericMenuView.ReturnCode.OK) {
				int layerIdx = mLayerListAdapter.GetSelLayerIdx();
				Core.RasterOverlay.SamplingMethod prevMethod = MainActivity.Instance.MainView.GetOverlayResamplingMethod(layerIdx);
				Core.RasterOverlay.SamplingMethod newMethod = (Core.RasterOverlay.SamplingMethod)aItemID;
				// Choosing the method that is already set changes nothing and causes no redraw.
				if (newMethod != prevMethod) {
					MainActivity.Instance.MainView.SetOverlayResamplingMethod(layerIdx, newMethod);
					mLayerListAdapter.NotifyDataSetChanged();
					MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
				}
			}
		}

		//=====================================================================
		private void OnOptionsAssignIndexAttributes() {
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			// The same call is used with true here and with false in
			// OnOptionsRenumberIndexAttributes; only that flag and the message key differ.
			MainActivity.Instance.MainView.AssignFeatureIndexInLayerAttributes(layerIdx, true);

			string resultsFmt = Core.Localization.GetString("fmt_num_attributes_added");
			// The message is filled in with the attribute name INDEX_IN_LAYER only.
			string results = string.Format(resultsFmt, "INDEX_IN_LAYER");
			// Shows an OK-only dialog with instance 0 and no callback, so nothing runs after it
			// closes.
			MessageDialog dialog = new MessageDialog("", results,
				MessageDialog.Type.OK, false, 0, null);
			dialog.Show();
		}

		//=====================================================================
		private void OnOptionsRenumberIndexAttributes() {
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			MainActivity.Instance.MainView.AssignFeatureIndexInLayerAttributes(layerIdx, false);

			string resultsFmt = Core.Localization.GetString("fmt_num_attributes_updated");
			string results = string.Format(resultsFmt, "INDEX_IN_LAYER");
			MessageDialog dialog = new MessageDialog("", results,
				MessageDialog.Type.OK, false, 0, null);
			dialog.Show();
		}

		//=====================================================================
		private void OnBack(object aSender, EventArgs aArgs) {
			// Moves one level back: Metadata goes to LayerOptions and keeps the selection, while
			// LayerOptions goes to Layers and clears it.
			switch (mLayerListAdapter.GetMode()) {
				case Mode.LayerOptions:
					mLayerListAdapter.SetMode(Mode.Layers);
					break;
				case Mode.Metadata:
					mLayerListAdapter.SetMode(Mode.LayerOptions);
					break;
				case Mode.Layers:
					// 	back button is hidden
					break;
				default:
					// Reached only for a Mode value with no case above.
					Core.exc.Assert(false);
					break;
			}
		}

		//=====================================================================
		private void OnHome(object aSender, EventArgs aArgs) {
			// Resets the map view and does not change the list or its mode.
			MainActivity.Instance.MainView.SetDefaultView();
		}

		//=====================================================================
		void OnBackTooltip(object aSender, View.LongClickEventArgs aArgs) {
			// The tooltip names the level that a back press would open, matching the moves made in
			// OnBack.
			switch (mLayerListAdapter.GetMode()) {
				case Mode.LayerOptions:
					ShowTooltip(aSender, Core.Localization.GetString("layers"));
					break;
				case Mode.Metadata:
					ShowTooltip(aSender, Core.Localization.GetString("layer_options"));
					break;
				case Mode.Layers:
					// 	back button is hidden
					break;
				default:
					Core.exc.Assert(false);
					break;
			}
		}

		//=====================================================================
		void OnHomeTooltip(object aSender, View.LongClickEventArgs aArgs) {
			ShowTooltip(aSender, Core.Localization.GetString("full_view_home"));
		}

		//=====================================================================
		private void UpdateModeUI() {
			// In Layers mode this index is -1 and is not used.
			int layerIdx = mLayerListAdapter.GetSelLayerIdx();
			switch (mLayerListAdapter.GetMode()) {
				case Mode.Layers:
					mModeHeader.Text = Core.Localization.GetString("layers");
					mModeDetailHeader.Text = "";
					// Invisible, not removed, so the buttons keep their place in the header
					// layout.
					mBack.Visibility = ViewStates.Invisible;
					mHome.Visibility = ViewStates.Visible;
					break;
				case Mode.LayerOptions:
					mModeHeader.Text = Core.Localization.GetString("layer_options");
					// The detail header shows the selected layer's description in both
					// LayerOptions and Metadata modes.
					mModeDetailHeader.Text = MainActivity.Instance.MainView.GetOverlayDescription(layerIdx);
					mBack.Visibility = ViewStates.Visible;
					mHome.Visibility = ViewStates.Invisible;
					break;
				case Mode.Metadata:
					mModeHeader.Text = Core.Localization.GetString("metadata");
					mModeDetailHeader.Text = MainActivity.Instance.MainView.GetOverlayDescription(layerIdx);
					mBack.Visibility = ViewStates.Visible;
					mHome.Visibility = ViewStates.Invisible;
					break;
				default:
					Core.exc.Assert(false);
					break;
			}
		}

		//=====================================================================
		private void ToggleShowLayer(int aLayerIdx) {
			// Reads the current state and writes its opposite, then redraws the map and the list
			// so the row colors and icon tint follow.
			bool prevHidden = MainActivity.Instance.MainView.IsOverlayHidden(aLayerIdx);
			MainActivity.Instance.MainView.SetOverlayHidden(aLayerIdx, !prevHidden);
			MainActivity.Instance.MainView.RedrawNeeded(true, false, false);
			mLayerListAdapter.NotifyDataSetChanged();
		}

		//=====================================================================
		private void SwapOverlays(int aCurrentRowIndex, int aNewRowIndex) {
			// The list is not refreshed here; every caller then switches to Layers mode, which
			// reloads the rows.
			MainActivity.Instance.MainView.SwapOverlays(aCurrentRowIndex, aNewRowIndex);
			MainActivity.Instance.MainView.RedrawNeeded(true, false, true);
		}

		//=====================================================================
		public void ShowTooltip(object aSender, string aTip) {
			// Returns without showing anything when the sender is not a View.
			View presenter = (aSender as View);
			if (presenter == null) {
				return;
			}

			int[] locationArr= new int[2];
			presenter.GetLocationOnScreen(locationArr);
			int presenterLeft = locationArr[0];
			int presenterTop = locationArr[1];
			int presenterWidth = presenter.Width;

			int[] locationArr2= new int[2];
			ContentView.GetLocationOnScreen(locationArr2);
			int popupLeft = locationArr2[0];
			int popupTop = locationArr2[1];
			int popupWidth = ContentView.Width;
			int popupHeight = ContentView.Height;

			int displayWidth = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
			int displayHeight = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels;

			Toast tooltip = Toast.MakeText(MainActivity.Instance, aTip, ToastLength.Short);

			int xOffset = 0;
			int yOffset = 0;
			// Gap in pixels between the button and the tooltip.
			int margin = 20;

			int popupCenterX = popupLeft + popupWidth/2;
			int popupCenterY = popupTop + popupHeight/2;

			// Picks the screen corner to anchor the toast to by comparing the button's top-left
			// point with the popup's center, so the tooltip appears on the side toward the popup's
			// middle.
			if (presenterLeft < popupCenterX) {
				if (presenterTop < popupCenterY) {
					// The offset is measured from the left edge, so the tooltip starts 20 px to
					// the right of the button's right edge.
					xOffset = margin + presenterLeft + presenterWidth;
					yOffset = margin + presenterTop;
					tooltip.SetGravity(GravityFlags.Top | GravityFlags.Left, xOffset, yOffset);
				}
				else {
					xOffset = margin + presenterLeft + presenterWidth;
					// The offset is measured up from the bottom edge, so the tooltip's bottom sits
					// 20 px above the button's top.
					yOffset = margin + displayHeight - presenterTop;
					tooltip.SetGravity(GravityFlags.Bottom | GravityFlags.Left, xOffset, yOffset);
				}
			}
			else {
				if (presenterTop < popupCenterY) {
					// The offset is measured from the right edge: on a 1080-wide display, a button
					// at x 700 gives 20 + 1080 - 700 = 400, so the tooltip ends 20 px to the left
					// of the button.
					xOffset = margin + displayWidth - presenterLeft;
					yOffset = margin + presenterTop;
					tooltip.SetGravity(GravityFlags.Top | GravityFlags.Right, xOffset, yOffset);
				}
				else {
					xOffset = margin + displayWidth - presenterLeft;
					yOffset = margin + displayHeight - presenterTop;
					tooltip.SetGravity(GravityFlags.Bottom | GravityFlags.Right, xOffset, yOffset);
				}
			}

			tooltip.Show();
		}

		//=====================================================================
		private enum Mode {
			Layers,
			LayerOptions,
			Metadata,
		}

		//=====================================================================
		private enum RowContent {
			LayersLayer,

			OptionsZoom,
			OptionsMoveTop,
			OptionsMoveUp,
			OptionsMoveBottom,
			OptionsMoveDown,
			OptionsShowHide,
			OptionsRemove,
			OptionsAllowFeatureSelection,
			OptionsMetadata,
			OptionsDescription,
			OptionsTranslucency,
			OptionsResamplingMethod,
			OptionsAssignIndexAttributes,
			OptionsRenumberIndexAttributes,

			MetadataItem,
		}

		//=====================================================================
		private enum ItemViewType
		{
			Layer,
			Option,
			OptionCheck,
			OptionDetail,
			Metadata,

			/// <summary>
			/// Has to stay last, because its value is reported as ViewTypeCount, and every other
			/// type must fall below it.
			/// </summary>
			NumTypes,
		}

		//=====================================================================
		private struct ItemData {
			public string mLabel;
			public string mDetail;
			/// <summary>
			/// Set to -1 by the constructor that takes no image; metadata rows use that one, and
			/// their layout has no image view.
			/// </summary>
			public int mImageResId;
			
			public RowContent mRowContent;
			public ItemViewType mViewType;

			//.................................................................
			// Used for LayersLayer RowContent
			public ItemData(string aLabel, string aDetail, int aImageResId) {
				mLabel = aLabel;
				mDetail = aDetail;
				mImageResId = aImageResId;
				
				mRowContent = RowContent.LayersLayer;
				mViewType = ItemViewType.Layer;
			}

			//.................................................................
			// Used for RowContent.Options
			public ItemData(string aLabel, string aDetail, int aImageResId, RowContent aRowContent, ItemViewType aViewType) {
				mLabel = aLabel;
				mDetail = aDetail;
				mImageResId = aImageResId;
				
				mRowContent = aRowContent;
				mViewType = aViewType;
			}

			//.................................................................
			public ItemData(string aLabel, string aDetail, RowContent aRowContent, ItemViewType aViewType) {
				mLabel = aLabel;
				mDetail = aDetail;
				mImageResId = -1;
				
				mRowContent = aRowContent;
				mViewType = aViewType;				
			}

		}

		//=====================================================================
		private class OverlayControlAdapter : BaseAdapter<ItemData>
		{
			/// <summary>
			/// Used to call back into the popup's UpdateModeUI after every mode change.
			/// </summary>
			private OverlayControlView mOwner;
			/// <summary>
			/// Used to scroll the list back to the first row after a mode change.
			/// </summary>
			private ListView mParent;
			/// <summary>
			/// Rebuilt from MainView each time the mode changes.
			/// </summary>
			private List<ItemData> mItems;
			private Mode mMode;
			/// <summary>
			/// Index of the layer whose options or metadata are shown, or -1 in Layers mode.
			/// </summary>
			private int mSelLayerIdx;

			//.................................................................
			public OverlayControlAdapter(OverlayControlView aOwner, ListView aParent) {
				mOwner = aOwner;
				mParent = aParent;
				mSelLayerIdx = -1;
				mItems = new List<ItemData>();

				// The mode is set directly and the rows are loaded directly, because SetMode does
				// nothing when the mode is already the same.
				mMode = Mode.Layers;
				LoadLayersModeItems();
			}

			//.................................................................
			public Mode GetMode() {
				return mMode;
			}

			//.................................................................
			public void SetMode(Mode aMode) {
				// Asking for the current mode is a no-op, so nothing is reloaded and the scroll
				// position is kept.
				if (mMode != aMode) {
					mMode = aMode;
					switch (mMode) {
						case Mode.Layers:
							// Leaving the option levels clears the selection before the layer rows
							// are rebuilt.
							mSelLayerIdx = -1;
							LoadLayersModeItems();
							break;
						case Mode.LayerOptions:
							// The selection has to be set before these modes are entered;
							// OnLayerOptions sets it first.
							Core.exc.Assert(mSelLayerIdx != -1);
							LoadLayerOptionsModeItems();
							break;
						case Mode.Metadata:
							Core.exc.Assert(mSelLayerIdx != -1);
							LoadMetadataModeItems();
							break;
						default:
							Core.exc.Assert(false);
							break;
					}
					// After the rows are rebuilt: redraw the list, scroll to the first row, then
					// update the popup's headers and buttons.
					NotifyDataSetChanged();
					mParent.SetSelection(0);
					mOwner.UpdateModeUI();
				}
			}

			//.................................................................
			public int GetSelLayerIdx() {
				return mSelLayerIdx;
			}

			//.................................................................
			public void SetSelLayerIdx(int aIdx) {
				mSelLayerIdx = aIdx;
			}

			//.................................................................
			public override long GetItemId(int aPosition) {
				// The list position doubles as the row ID.
				return aPosition;
			}

			//.................................................................
			public override ItemData this[int aPosition] {
				get { return mItems[aPosition]; }
			}

			//.................................................................
			public override int Count {
				get { return mItems.Count; }
			}

			//.................................................................
			public override bool IsEnabled(int aPosition)
			{
				// Every row is disabled in Metadata mode, so metadata entries cannot be clicked;
				// rows in the other modes are always enabled.
				return mMode != Mode.Metadata;
			}

			//.................................................................
			public override int ViewTypeCount {
				get{ return (int)ItemViewType.NumTypes; }
			}

			//.................................................................
			public override int GetItemViewType(int aPosition) {
				// Returns the layout type stored in the row when the items were loaded.
				return (int)mItems[aPosition].mViewType;
			}

			//.................................................................
			public override View GetView(int aPosition, View aConvertView, ViewGroup aParent) {
				View view = aConvertView; // re-use an existing view, if one is available

				switch ((ItemViewType)GetItemViewType(aPosition)) {
					case ItemViewType.Layer:
						// Layer rows always get a newly inflated view and ignore aConvertView, so
						// the click handler added in GetViewPropertiesLayer goes onto a new button
						// each time.
						view = GetViewPropertiesLayer(aPosition);
						break;
					case ItemViewType.Option:
						view = GetViewPropertiesLayerOption(aPosition, aConvertView);
						break;
					case ItemViewType.OptionCheck:
						view = GetViewPropertiesLayerOptionCheck(aPosition, aConvertView);
						break;
					case ItemViewType.OptionDetail:
						view = GetViewPropertiesLayerOptionDetail(aPosition, aConvertView);
						break;
					case ItemViewType.Metadata:
						view = GetViewPropertiesMetadata(aPosition, aConvertView);
						break;
					default:
						Core.exc.Assert(false);
						break;
				}

				return view;
			}

			//.................................................................
			private View GetViewPropertiesLayer(int aPosition) {
				ItemData item = mItems[aPosition];
				
				LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
				Core.exc.Assert(inflater != null);

				View view = inflater.Inflate(Resource.Layout.overlay_control_item_layer, null);

				bool hidden = false;
				bool noSelect = false;
				// Hidden state and selectability are looked up by list position, which equals the
				// layer index in Layers mode; in other modes both stay false.
				switch (mMode) {
					case Mode.Layers:
						hidden = MainActivity.Instance.MainView.IsOverlayHidden(aPosition);
						if (MainActivity.Instance.MainView.IsVectorOverlay(aPosition)) {
							// Only vector layers can show as not selectable; other layer kinds
							// keep noSelect false.
							noSelect = !MainActivity.Instance.MainView.IsOverlayFeatureSelectable(aPosition);
						}
						break;

					case Mode.LayerOptions:
						break;

					case Mode.Metadata:
						break;
					default:
						Core.exc.Assert(false);
						break;

				}

				Color textColor = AppPalette.PopupListEnabledText;
				// The not-selectable color takes priority over the hidden color; a hidden vector
				// layer with selection turned off gets the highlighted text but still a greyed
				// icon.
				if (noSelect) {
					textColor = AppPalette.PopupListHighlightedText;
				}
				else if (hidden) {
					textColor = AppPalette.PopupListDisabledText;
				}

				ImageView imageView = view.FindViewById<ImageView>(Resource.Id.overlayControlItemLayerImage);
				imageView.SetImageResource(item.mImageResId);
				imageView.SetBackgroundColor(AppPalette.ButtonBackground);
				if (hidden) {
					imageView.SetColorFilter(AppPalette.ButtonTintDisabled);
				}
				else {
					// Clears any tint, so only hidden layers get the disabled tint.
					imageView.SetColorFilter(null);
				}

				TextView label1 = view.FindViewById<TextView>(Resource.Id.overlayControlItemLayerLabel);
				label1.SetTextColor(textColor);
				label1.Text = item.mLabel;

				TextView label2 = view.FindViewById<TextView>(Resource.Id.overlayControlItemLayerDetail);
				label2.SetTextColor(textColor);
				label2.Text = item.mDetail;

				ImageButton button = view.FindViewById<ImageButton>(Resource.Id.overlayControlItemLayerOptionsButton);
				button.SetBackgroundColor(AppPalette.ButtonBackground);
				// The captured position becomes the selected layer index, and LayerOptions mode
				// opens for it.
				button.Click += (object s, EventArgs e) => { OnLayerOptions(aPosition); };
				// Not focusable, so the row itself still gets item clicks even though it contains
				// a button.
				button.Focusable = false;

				return view;
			}

			//.................................................................
			private View GetViewPropertiesLayerOption(int aPosition, View aConvertView) {
				ItemData item = mItems[aPosition];

				View view = aConvertView;
				if (view == null) {
					LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
					Core.exc.Assert(inflater != null);

					view = inflater.Inflate(Resource.Layout.overlay_control_item_option, null);
				}

				ImageView imageView = view.FindViewById<ImageView>(Resource.Id.overlayControlItemOptionImage);
				imageView.SetImageResource(item.mImageResId);
				imageView.SetBackgroundColor(AppPalette.PopupBackground);

				TextView label = view.FindViewById<TextView>(Resource.Id.overlayControlItemOptionLabel);
				label.SetBackgroundColor(AppPalette.PopupBackground);
				label.SetTextColor(AppPalette.PopupListEnabledText);
				// The stored label for this row is always hide; the shown text is taken from the
				// layer's live hidden state instead.
				if (item.mRowContent == RowContent.OptionsShowHide) {
					bool hidden = MainActivity.Instance.MainView.IsOverlayHidden(mSelLayerIdx);
					label.Text = hidden ? Core.Localization.GetString("show") : Core.Localization.GetString("hide");
				}
				else {
					label.Text = item.mLabel;
				}

				return view;
			}

			//.................................................................
			private View GetViewPropertiesLayerOptionCheck(int aPosition, View aConvertView) {
				ItemData item = mItems[aPosition];

				View view = aConvertView;
				if (view == null) {
					LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
					Core.exc.Assert(inflater != null);

					view = inflater.Inflate(Resource.Layout.overlay_control_item_option_check, null);
				}

				bool isChecked = false;

				// Only the feature selection row uses this layout; any other row content asserts
				// and is left unchecked.
				switch (item.mRowContent) {
					case RowContent.OptionsAllowFeatureSelection:
						// For a layer that is not a vector layer, the box stays unchecked,
						// although this row is only added for vector layers.
						if (MainActivity.Instance.MainView.IsVectorOverlay(mSelLayerIdx)) {
							isChecked = MainActivity.Instance.MainView.IsOverlayFeatureSelectable(mSelLayerIdx);
						}
						break;
					default:
						Core.exc.Assert(false);
						break;
				}

				ImageView imageView = view.FindViewById<ImageView>(Resource.Id.overlayControlItemOptionCheckImage);
				imageView.SetImageResource(item.mImageResId);
				imageView.SetBackgroundColor(AppPalette.PopupBackground);

				CheckedTextView label = view.FindViewById<CheckedTextView>(Resource.Id.overlayControlItemOptionCheckLabel);
				label.SetBackgroundColor(AppPalette.PopupBackground);
				label.SetTextColor(AppPalette.PopupListEnabledText);
				label.Text = item.mLabel;
				label.Checked = isChecked;

				return view;
			}

			//.................................................................
			private View GetViewPropertiesLayerOptionDetail(int aPosition, View aConvertView) {
				ItemData item = mItems[aPosition];

				View view = aConvertView;
				if (view == null) {
					LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
					Core.exc.Assert(inflater != null);

					view = inflater.Inflate(Resource.Layout.overlay_control_item_option_detail, null);
				}

				ImageView imageView = view.FindViewById<ImageView>(Resource.Id.overlayControlItemOptionDetailImage);
				imageView.SetImageResource(item.mImageResId);
				imageView.SetBackgroundColor(AppPalette.PopupBackground);

				TextView label1 = view.FindViewById<TextView>(Resource.Id.overlayControlItemOptionDetailLabel);
				label1.SetBackgroundColor(AppPalette.PopupBackground);
				label1.SetTextColor(AppPalette.PopupListEnabledText);
				label1.Text = item.mLabel;

				TextView label2 = view.FindViewById<TextView>(Resource.Id.overlayControlItemOptionDetailDetail);
				label2.SetBackgroundColor(AppPalette.PopupBackground);
				label2.SetTextColor(AppPalette.PopupListEnabledText);
				// Description, translucency and resampling details are read live from MainView, so
				// a redraw shows new values without reloading the rows; other rows show their
				// stored detail.
				if (item.mRowContent == RowContent.OptionsDescription) {
					label2.Text = MainActivity.Instance.MainView.GetOverlayDescription(mSelLayerIdx);
				}
				else if (item.mRowContent == RowContent.OptionsTranslucency) {
					label2.Text = GetOverlayTranslucencyDetail();
				}
				else if (item.mRowContent == RowContent.OptionsResamplingMethod) {
					label2.Text = GetOverlayResamplingMethodDetail(MainActivity.Instance.MainView.GetOverlayResamplingMethod(mSelLayerIdx));
				}
				else {
					label2.Text = item.mDetail;
				}

				return view;
			}

			//.................................................................
			private View GetViewPropertiesMetadata(int aPosition, View aConvertView) {
				ItemData item = mItems[aPosition];

				View view = aConvertView;
				if (view == null) {
					LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
					Core.exc.Assert(inflater != null);

					view = inflater.Inflate(Resource.Layout.overlay_control_item_metadata, null);
				}

				TextView label1 = view.FindViewById<TextView>(Resource.Id.overlayControlItemMetadataLabel);
				label1.SetBackgroundColor(AppPalette.PopupBackground);
				label1.SetTextColor(AppPalette.PopupListEnabledText);
				label1.Text = item.mLabel;

				TextView label2 = view.FindViewById<TextView>(Resource.Id.overlayControlItemMetadataDetail);
				label2.SetBackgroundColor(AppPalette.PopupBackground);
				label2.SetTextColor(AppPalette.PopupListEnabledText);
				label2.Text = item.mDetail;

				return view;
			}

			//.................................................................
			private void OnLayerOptions(int aLayerIdx) {
				// The index has to be set before SetMode, which asserts that it is set for
				// LayerOptions.
				mSelLayerIdx = aLayerIdx;
				SetMode(Mode.LayerOptions);
			}

			//.................................................................
			private void LoadLayersModeItems() {
				mItems.Clear();

				// Adds one row per overlay in index order, so a row's position is its layer index.
				int layerCount = MainActivity.Instance.MainView.GetOverlayCount();
				for (int layerIdx=0; layerIdx < layerCount; layerIdx++) {
					string description = MainActivity.Instance.MainView.GetOverlayDescription(layerIdx);
					string detail = string.Empty;

					int resId = -1;
					if (MainActivity.Instance.MainView.IsVectorOverlay(layerIdx)) {
						int featureCount = MainActivity.Instance.MainView.GetFeatureCount(layerIdx);
						int deletedCount = MainActivity.Instance.MainView.GetDeletedFeatureCount(layerIdx);
						if (deletedCount == 0) {
							detail = string.Format(Core.Localization.GetString("fmt_num_features"), featureCount);
						}
						else {
							// With deletions, the shown count is what remains: 120 features with 5
							// deleted gives 115 and 5.
							featureCount -= deletedCount;
							detail = string.Format(Core.Localization.GetString("fmt_num_features_deleted"), featureCount, deletedCount);
						}
						resId = Resource.Drawable.overlay_control_vector;
					}
					else if (MainActivity.Instance.MainView.IsGridOverlay(layerIdx)) {
						resId = Resource.Drawable.overlay_control_grid;
					}
					else {
						// Any overlay that is neither a vector nor a grid overlay gets the raster
						// icon.
						resId = Resource.Drawable.overlay_control_raster;
					}

					mItems.Add(new ItemData(description, detail, resId));
				}
			}

			//.................................................................
			private void LoadLayerOptionsModeItems() {
				// Rows are added in a fixed order, but the vector and raster rows are optional, so
				// the same action can sit at different positions for different layers.
				mItems.Clear();

				mItems.Add(new ItemData(Core.Localization.GetString("zoom"), "",
					Resource.Drawable.overlay_control_zoom, RowContent.OptionsZoom, ItemViewType.Option));

				mItems.Add(new ItemData(Core.Localization.GetString("move_to_top"), "",
					Resource.Drawable.overlay_control_move_top, RowContent.OptionsMoveTop, ItemViewType.Option));

				mItems.Add(new ItemData(Core.Localization.GetString("move_up"), "",
					Resource.Drawable.overlay_control_move_up, RowContent.OptionsMoveUp, ItemViewType.Option));

				mItems.Add(new ItemData(Core.Localization.GetString("move_to_bottom"), "",
					Resource.Drawable.overlay_control_move_bottom, RowContent.OptionsMoveBottom, ItemViewType.Option));

				mItems.Add(new ItemData(Core.Localization.GetString("move_down"), "",
					Resource.Drawable.overlay_control_move_down, RowContent.OptionsMoveDown, ItemViewType.Option));

				mItems.Add(new ItemData(Core.Localization.GetString("hide"), "",
					Resource.Drawable.overlay_control_hide, RowContent.OptionsShowHide, ItemViewType.Option));

				mItems.Add(new ItemData(Core.Localization.GetString("remove"), "",
					Resource.Drawable.overlay_control_remove, RowContent.OptionsRemove, ItemViewType.Option));

				// The feature selection check row is added only for vector layers.
				if (MainActivity.Instance.MainView.IsVectorOverlay(mSelLayerIdx)) {
					mItems.Add(new ItemData(Core.Localization.GetString("allow_feature_selection"), "",
						Resource.Drawable.overlay_control_selectable,
						RowContent.OptionsAllowFeatureSelection, ItemViewType.OptionCheck));
				}

				mItems.Add(new ItemData(Core.Localization.GetString("metadata"), "",
					Resource.Drawable.overlay_control_metadata,
					RowContent.OptionsMetadata, ItemViewType.Option));

				// The stored detail is the description at load time; the row's view reads it live
				// in any case.
				mItems.Add(new ItemData(Core.Localization.GetString("description"),
					MainActivity.Instance.MainView.GetOverlayDescription(mSelLayerIdx),
					Resource.Drawable.overlay_control_description,
					RowContent.OptionsDescription, ItemViewType.OptionDetail));

				// Translucency and resampling rows are added only for raster overlays.
				if (MainActivity.Instance.MainView.IsRasterOverlay(mSelLayerIdx)) {
					mItems.Add(new ItemData(Core.Localization.GetString("translucency"), GetOverlayTranslucencyDetail(),
						Resource.Drawable.overlay_control_translucency,
						RowContent.OptionsTranslucency, ItemViewType.OptionDetail));

					mItems.Add(new ItemData(Core.Localization.GetString("resampling_method"),
						GetOverlayResamplingMethodDetail(MainActivity.Instance.MainView.GetOverlayResamplingMethod(mSelLayerIdx)),
						Resource.Drawable.overlay_control_resampling_method,
						RowContent.OptionsResamplingMethod, ItemViewType.OptionDetail));
				}

				// Both index attribute rows are added only for vector layers; the renumber row
				// reuses the assign icon.
				if (MainActivity.Instance.MainView.IsVectorOverlay(mSelLayerIdx)) {
					mItems.Add(new ItemData(Core.Localization.GetString("assign_index_attributes"),
						Core.Localization.GetString("add_attribute_to_each_feature"),
						Resource.Drawable.overlay_control_assign_index_attributes,
						RowContent.OptionsAssignIndexAttributes, ItemViewType.OptionDetail));

					mItems.Add(new ItemData(Core.Localization.GetString("renumber_index_attributes"),
						Core.Localization.GetString("update_existing_attributes"),
						Resource.Drawable.overlay_control_assign_index_attributes,
						RowContent.OptionsRenumberIndexAttributes, ItemViewType.OptionDetail));
				}
			}

			//.................................................................
			private void LoadMetadataModeItems() {
				mItems.Clear();

				Core.AttrValueList mdList = new Core.AttrValueList();
				// MainView fills the list passed in; each name and value pair becomes one row, and
				// an empty list leaves the view empty.
				MainActivity.Instance.MainView.GetOverlayMetadata(mSelLayerIdx, mdList);

				foreach (Core.AttrValue mdItem in mdList) {
					mItems.Add(new ItemData(mdItem.Name, mdItem.Value, RowContent.MetadataItem, ItemViewType.Metadata));
				}
			}

			//.................................................................
			private string GetOverlayTranslucencyDetail() {
				uint uTrans = MainActivity.Instance.MainView.GetOverlayTranslucency(mSelLayerIdx);

				// Uses the same 0 to 512 scale as the translucency dialog and truncates: 384 gives
				// 75%, and 170 gives 33%.
				uint percentOpaque = (uint)(100.0f * uTrans / 512.0f);
				return string.Format("{0}%", percentOpaque);
			}

			//.................................................................
			public string GetOverlayResamplingMethodDetail(Core.RasterOverlay.SamplingMethod aResamplingMethod) {
				string detail;
				switch (aResamplingMethod) {
					case Core.RasterOverlay.SamplingMethod.NearestNeighbor:
						detail = Core.Localization.GetString("nearest_neighbor");
						break;
					case Core.RasterOverlay.SamplingMethod.BilinearInterpolation:
						detail = Core.Localization.GetString("bilinear_interpolation");
						break;
					case Core.RasterOverlay.SamplingMethod.BicubicInterpolation:
						detail = Core.Localization.GetString("bicubic_interpolation");
						break;
					default:
						Core.exc.Assert(false);
						// A method with no case asserts and gets the text ??? as its label.
						detail = "???";
						break;
				}
				return detail;
			}
		}

	}
}
