/*
 * Shows a popup where the user picks how a GeoPDF is imported: which page to use, whether PDF
 * layers load as separate layers, and which layers are enabled. A nested SourceAdapter opens the
 * file, reads its page and layer info into one GeoPDFImportOptions object, and flattens that into
 * list rows. Row taps are routed by row kind to handlers that change the options through the
 * adapter, which then redraws the list. OK passes the options to the completion callback; Cancel,
 * or closing the no-geo-info dialog, reports Cancel with null options. If no page carries geo
 * info, a message dialog opens at once and its completion cancels the import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;
using static Android.Widget.AdapterView;
using static WelvaZo.Core.GeoPDF;

namespace WelvaZo.Droid
{
	using static WelvaZo.Core.Map;
	public class GeoPDFImportOptionsView : ImportOptionsView
	{
		/// <summary>
		/// The adapter is created before the validity check because the adapter's constructor is
		/// what opens and reads the file.
		/// </summary>
		public GeoPDFImportOptionsView(string aFilename, Completed aCompleted) : base(aCompleted)
		{
			LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(global::Android.Content.Context.LayoutInflaterService);
			exc.Assert(inflater != null);
			View view = inflater.Inflate(Resource.Layout.geopdf_import_options_view, null);
			ContentView = view;

			Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;
			Focusable = true;
			SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

			// Apply background colors
			RelativeLayout mainLayout = ContentView.FindViewById<RelativeLayout>(Resource.Id.rootView);
			mainLayout.SetBackgroundColor(AppPalette.ViewBackground);
			ContentView.FindViewById<View>(Resource.Id.toolbar_seperator).SetBackgroundColor(AppPalette.ToolBarBackground);
			TextView title = ContentView.FindViewById<TextView>(Resource.Id.export_header);
			title.SetBackgroundColor(AppPalette.ToolBarBackground);
			title.SetTextColor(AppPalette.ToolBarTextColor);
			title.Text = Localization.GetString("geopdf_import_options");

			Button okButton = ContentView.FindViewById<Button>(Resource.Id.okbutton);
			okButton.SetBackgroundColor(AppPalette.ButtonBackground);
			okButton.SetTextColor(AppPalette.ToolBarTextColor);
			okButton.Click += OnOK;

			Button cancelButton = ContentView.FindViewById<Button>(Resource.Id.cancelbutton);
			cancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
			cancelButton.SetTextColor(AppPalette.ToolBarTextColor);
			cancelButton.Click += OnCancel;

			// Find the ListView resource.
			ListView mainListView = ContentView.FindViewById<ListView>(Resource.Id.options_list);
			mainListView.Divider = new ColorDrawable(AppPalette.ViewListDivider);
			mainListView.DividerHeight = AppPalette.ListViewDividerHeight;

			// Building the adapter reads the file, picks the first page with geo info and builds
			// all rows.
			mSourceAdapter = new SourceAdapter(aFilename);
			mainListView.Adapter = mSourceAdapter;
			mainListView.ItemClick += OnSettingClicked;

			// The message dialog's completion calls Cancel, so a document without geo info never
			// reaches OK.
			if (!mSourceAdapter.IsValidGeoPDF())
			{
				MessageDialog dialog =
					new MessageDialog("", Localization.GetString("no_geopdf_info_in_doc"),
										MessageDialog.Type.OK,
										false,
										0,
										OnNoGeoPDFCompleted);

				dialog.Show();
			}

			UsageTracker.ReportPageView("GeoPDFImportOptionsView");
		}

		private void OnSettingClicked(object aSender, ItemClickEventArgs aArgs)
		{
			// Routing uses the row's content kind, not its position, because layer rows start
			// after the fixed rows. The header row ignores taps.
			ItemData item = mSourceAdapter[aArgs.Position];
			switch (item.mRowContent)
			{
				case RowContent.PageNumber:
					OnPageNumber();
					break;
				case RowContent.LoadSeparateLayers:
					OnLoadSeparateLayers();
					break;
				case RowContent.Layer:
					OnLayer(aArgs.Position);
					break;
				case RowContent.LayersHeader:
					break;
			}
		}

		private void OnPageNumber()
		{
			GeoPDFImportOptions options = mSourceAdapter.GetOptions();
			GenericMenuView.ItemDataList itemList = new GenericMenuView.ItemDataList();
			// Index in mPageInfoList of the current page, used as the menu's initial selection; it
			// stays 0 if no page matches. With pages numbered 1, 2, 3 and current page 2, it
			// becomes 1.
			int pagIndex = 0;
			int curPageNum = mSourceAdapter.GetPageNumber();
			for (int pageIndex = 0; pageIndex < options.mPageInfoList.Count; pageIndex++)
			{
				PageInfo pageInfo = options.mPageInfoList[pageIndex];
				if (pageInfo.mPageNumber == curPageNum)
					pagIndex = pageIndex;
				string label = String.Format(Localization.GetString("fmt_page"), pageInfo.mPageNumber);
				if (!pageInfo.mHasGeoInfo)
					label += " - " + Localization.GetString("no_geopdf_info");
				// The item ID is the list index rather than the page number, so
				// OnPageNumberComplete can map the choice back through mPageInfoList.
				itemList.Add(new GenericMenuView.ItemData(pageIndex, label, pageInfo.mHasGeoInfo));
			}

			// The menu fills the screen width and the screen height minus the status bar.
			GenericMenuView menu = new GenericMenuView(Localization.GetString("select_page"), itemList, pagIndex, OnPageNumberComplete)
			{
				Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels,
				Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight()
			};

			menu.ShowAtLocation(menu.ContentView, GravityFlags.NoGravity, 0, 0);
		}

		private void OnPageNumberComplete(GenericMenuView.ReturnCode aCode, int aItemID)
		{
			if (aCode == GenericMenuView.ReturnCode.OK)
			{
				// aItemID is an index into mPageInfoList and is turned back into a page number
				// here. The result is clamped to at least 1, so a page number of 0 would become 1.
				int pageNum = mSourceAdapter.GetOptions().mPageInfoList[aItemID].mPageNumber;
				pageNum = Math.Max(pageNum, 1);
				mSourceAdapter.SetPageNumber(pageNum);
			}
		}

		private void OnLoadSeparateLayers()
		{
			// Toggles the flag. The adapter redraws only when the value actually changes.
			bool loadSeparately = mSourceAdapter.GetLoadSeparateLayers();
			mSourceAdapter.SetLoadSeparateLayers(!loadSeparately);
		}

		private void OnLayer(int aPosition)
		{
			// aPosition is a list row, and the adapter finds the ContentGroupInfo stored on that
			// row.
			bool isEnabled = mSourceAdapter.GetLayerEnabled(aPosition);
			mSourceAdapter.SetLayerEnabled(aPosition, !isEnabled);
		}

		private void OnOK(object aSender, EventArgs aArgs)
		{
			// With no callback, OK does nothing and the popup stays open.
			if (mCompleted != null)
			{
				GeoPDFImportOptions options = mSourceAdapter.GetOptions();
				mCompleted(ReturnCode.OK, options);
				Dismiss();
			}
		}

		private void OnCancel(object aSender, EventArgs aArgs)
		{
			Cancel();
		}

		private void OnNoGeoPDFCompleted(MessageDialog.ReturnCode aCode, int aInstance)
		{
			Cancel();
		}

		/// <summary>
		/// Reports Cancel with null options when a callback exists, and dismisses the popup in
		/// either case.
		/// </summary>
		private void Cancel()
		{
			if (mCompleted != null)
			{
				mCompleted(ReturnCode.Cancel, null);
			}
			Dismiss();
		}

		/// <summary>
		/// Tells what a row edits. Click routing, FormatItemValue and GetItemState all switch on
		/// it.
		/// </summary>
		private enum RowContent
		{
			PageNumber,
			LoadSeparateLayers,
			LayersHeader,
			Layer
		}

		/// <summary>
		/// These values are returned directly as Android view type IDs, so they must run from 0 to
		/// NumTypes - 1, because ViewTypeCount reports NumTypes, which is 3.
		/// </summary>
		private enum ItemViewType
		{
			Header = 0,
			TextItem = 1,
			CheckItem = 2,

			NumTypes
		}

		/// <summary>
		/// ItemData is a struct, so reading a row copies it. mContentGroupInfo is compared with
		/// null, so it is a reference shared with mOptions, and toggling a layer through a copy
		/// still changes the options.
		/// </summary>
		private struct ItemData
		{
			public String mLabel;
			public RowContent mRowContent;
			public ItemViewType mViewType;
			public ContentGroupInfo mContentGroupInfo;

			public ItemData(String aLabel, RowContent aRowContent, ItemViewType aViewType, ContentGroupInfo aContentGroupInfo)
			{
				mLabel = aLabel;
				mRowContent = aRowContent;
				mViewType = aViewType;
				mContentGroupInfo = aContentGroupInfo;
			}
		}

		private class ItemDataList : List<ItemData>
		{
			public ItemDataList()
			{
			}

			public ItemDataList(int aCapacity) : base(aCapacity)
			{
			}
		}

		/// <summary>
		/// Owns the options being edited and the flat row list built from them. Setters change
		/// mOptions and ask the list to redraw.
		/// </summary>
		private class SourceAdapter : BaseAdapter<ItemData>
		{
			private ItemDataList mItems;
			private GeoPDFImportOptions mOptions;

			public SourceAdapter(String aFilename)
			{
				// If Open fails, the lists keep whatever the GeoPDFImportOptions constructor gave
				// them, and Close is not called.
				mOptions = new GeoPDFImportOptions();
				GeoPDF geopdf = new GeoPDF();
				if (geopdf.Open(aFilename))
				{
					mOptions.mPageInfoList = geopdf.GetPageInfoList();
					mOptions.mContentGroupInfoList = geopdf.GetContentGroupInfoList();
					geopdf.Close();
				}
				//Set the page number to the first one with geo
				foreach (PageInfo pageInfo in mOptions.mPageInfoList)
				{
					if (pageInfo.mHasGeoInfo)
					{
						mOptions.mPageNumber = pageInfo.mPageNumber;
						break;
					}
				}

				mItems = new ItemDataList();
				// Rows are built only once here. Later changes just redraw them, so the set of
				// layer rows never changes after construction.
				SetItemData();
			}

			public bool IsValidGeoPDF()
			{
				//The document is a valid geopdf if it has any page with geo spatial info
				foreach (PageInfo pageInfo in mOptions.mPageInfoList)
				{
					if (pageInfo.mHasGeoInfo)
						return true;
				}
				return false;
			}

			public int GetPageNumber()
			{
				return mOptions.mPageNumber;
			}

			public void SetPageNumber(int aPageNumber)
			{
				// Redraws only on a real change, so picking the same page again does nothing.
				if (mOptions.mPageNumber != aPageNumber)
				{
					mOptions.mPageNumber = aPageNumber;
					NotifyDataSetChanged();
				}
			}

			public bool GetLoadSeparateLayers()
			{
				return mOptions.mLoadSeparateLayers;
			}

			public void SetLoadSeparateLayers(bool aLoadSeparateLayers)
			{
				if (mOptions.mLoadSeparateLayers != aLoadSeparateLayers)
				{
					mOptions.mLoadSeparateLayers = aLoadSeparateLayers;
					NotifyDataSetChanged();
				}
			}

			public bool GetLayerEnabled(int aPosition)
			{
				// Precondition: aPosition must be a Layer row. Other rows have no ContentGroupInfo
				// and fail the assert.
				ItemData item = mItems[aPosition];
				exc.Assert(item.mContentGroupInfo != null);
				return item.mContentGroupInfo.mEnabled;
			}

			public void SetLayerEnabled(int aPosition, bool aEnabled)
			{
				ContentGroupInfo groupInfo = mItems[aPosition].mContentGroupInfo;
				exc.Assert(groupInfo != null);
				if (groupInfo.mEnabled != aEnabled)
				{
					// NotifyDataSetChanged rebinds the visible rows, so every check mark is read
					// again from its own ContentGroupInfo and not just this row's.
					groupInfo.SetEnabled(aEnabled, true, true);
					NotifyDataSetChanged();
				}
			}

			public GeoPDFImportOptions GetOptions()
			{
				return mOptions;
			}

			public override long GetItemId(int aPosition)
			{
				// Rows have no stable identity beyond their position, which never changes once the
				// rows are built.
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

			public override int ViewTypeCount
			{
				get { return (int)ItemViewType.NumTypes; }
			}

			public override int GetItemViewType(int aPosition)
			{
				ItemData item = mItems[aPosition];
				return (int)item.mViewType;
			}

			/// <summary>
			/// Android hands back a recycled view only of the same reported view type. So a view is
			/// inflated only when aConvertView is null, and the binding below runs on every call.
			/// </summary>
			public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
			{
				ItemData item = mItems[aPosition];
				View view = aConvertView;
				if (view == null)
				{
					LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(global::Android.Content.Context.LayoutInflaterService);
					exc.Assert(inflater != null);

					switch ((ItemViewType)GetItemViewType(aPosition))
					{
						case ItemViewType.Header:
							view = inflater.Inflate(Resource.Layout.view_list_header, null);
							break;
						case ItemViewType.TextItem:
							view = inflater.Inflate(Resource.Layout.geopdf_options_text_item, null);
							break;
						case ItemViewType.CheckItem:
							view = inflater.Inflate(Resource.Layout.geopdf_options_check_item, null);
							break;
						default:
							exc.Assert(false);
							break;
					}
				}

				// Binding is kept apart from inflation so that recycled views get this row's label
				// and state.
				switch ((ItemViewType)GetItemViewType(aPosition))
				{
					case ItemViewType.Header:
						{
							TextView header = view.FindViewById<TextView>(Resource.Id.header_text);
							header.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
							header.SetTextColor(AppPalette.ViewListHeaderText);
							header.Text = item.mLabel;
						}
						break;

					case ItemViewType.TextItem:
						{
							// The text item layout reuses the header_text ID for its label and
							// shows the value in a second TextView.
							TextView text = view.FindViewById<TextView>(Resource.Id.header_text);
							text.SetTextColor(AppPalette.ViewListEnabledText);
							text.Text = item.mLabel;

							TextView value = view.FindViewById<TextView>(Resource.Id.value);
							value.SetTextColor(AppPalette.ViewListEnabledText);
							value.Text = FormatItemValue(aPosition);
						}
						break;

					case ItemViewType.CheckItem:
						{
							CheckedTextView checkedTextView = view.FindViewById<CheckedTextView>(Resource.Id.text);
							checkedTextView.SetTextColor(AppPalette.ViewListEnabledText);
							checkedTextView.Text = item.mLabel;

							// The check mark is read from the options each time, so toggles show
							// after NotifyDataSetChanged.
							checkedTextView.Checked = GetItemState(aPosition);
						}
						break;

					default:
						exc.Assert(false);
						break;
				}

				return view;
			}

			/// <summary>
			/// Row order is fixed: page number at 0, separate-layers toggle at 1, layers header at
			/// 2, then layer rows from 3 on.
			/// </summary>
			private void SetItemData()
			{
				//Clear the list
				mItems.Clear();

				//Add the page number
				mItems.Add(new ItemData(Localization.GetString("page_number"),
										RowContent.PageNumber,
										ItemViewType.TextItem,
										null));

				mItems.Add(new ItemData(Localization.GetString("load_pdf_layer_as_separate"),
										RowContent.LoadSeparateLayers,
										ItemViewType.CheckItem,
										null));
				//Add the group layers
				mItems.Add(new ItemData(Localization.GetString("hdr_layers"),
										RowContent.LayersHeader,
										ItemViewType.Header,
										null));

				AddContentGroupItems(mOptions.mContentGroupInfoList, 0);
			}

			private void AddContentGroupItems(ContentGroupInfoList aGroupInfoList, int aIndentLevel)
			{
				foreach (ContentGroupInfo groupInfo in aGroupInfoList)
				{
					AddContentGroupItem(groupInfo, aIndentLevel);
				}
			}

			private void AddContentGroupItem(ContentGroupInfo aGroupInfo, int aIndentLevel)
			{
				// Each nesting level adds " - " before the name, so a group at level 2 named Roads
				// shows as " -  - Roads".
				string indent = "";
				for (int count = 0; count < aIndentLevel; count++)
				{
					indent += " - ";
				}
				indent += aGroupInfo.mName;

				mItems.Add(new ItemData(indent,
										RowContent.Layer,
										ItemViewType.CheckItem,
										aGroupInfo));

				// Depth-first: each group's subgroups are added right after its own row, before
				// its next sibling.
				if (!aGroupInfo.mSubGroupList.IsEmpty())
				{
					// Only this call's copy of the level is raised, so siblings keep the caller's
					// level.
					aIndentLevel++;
					AddContentGroupItems(aGroupInfo.mSubGroupList, aIndentLevel);
				}
			}

			/// <summary>
			/// Only the page number row has a value. Every other row gets an empty string.
			/// </summary>
			private string FormatItemValue(int aPosition)
			{
				ItemData item = mItems[aPosition];
				string value = "";
				switch (item.mRowContent)
				{
					case RowContent.PageNumber:
						value = String.Format("{0}", mOptions.mPageNumber);
						break;
				}
				return value;
			}

			/// <summary>
			/// Rows other than the toggle and layer rows report unchecked.
			/// </summary>
			private bool GetItemState(int aPosition)
			{
				ItemData item = mItems[aPosition];
				bool bItemState = false;
				switch (item.mRowContent)
				{
					case RowContent.LoadSeparateLayers:
						bItemState = mOptions.mLoadSeparateLayers;
						break;
					case RowContent.Layer:
						bItemState = item.mContentGroupInfo.mEnabled;
						break;
				}
				return bItemState;
			}
		}

		/// <summary>
		/// Created in the constructor and used by every handler. It holds the options that OK hands
		/// to the callback.
		/// </summary>
		private SourceAdapter mSourceAdapter;
	}
}
