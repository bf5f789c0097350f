using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
	using static WelvaZo.Core.Map;
	//
	// Popup window used to show information about the specified package file such as its
	// filename, size, and list of contained layers along with layer information including
	// the number of features for vector layers.
	//
	public class PackageInfoView : DraggablePopupWindow
	{
		private View mLayout;                 // root layout
		private TextView mHeader;             // header area
		private ListView mInfoList;           // list of package info

		public PackageInfoView(string aFilename)
		{
			LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
			Core.exc.Assert(inflater != null);

			// Inflated with a null root so the row layout keeps its own size instead of being
			// fitted to a parent; the popup then wraps to this content.
			mLayout = inflater.Inflate(Resource.Layout.PackageInfoView, null);
			ContentView = mLayout;
			this.Width = WindowManagerLayoutParams.WrapContent;
			this.Height = WindowManagerLayoutParams.WrapContent;
			Focusable = true;
			// A background drawable must be set for a focusable PopupWindow to dismiss on an
			// outside touch; transparent keeps the rounded layout visible.
			SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent)); // Dismiss menu on outside touch

			// Set object styles
			mHeader = ContentView.FindViewById<TextView>(Resource.Id.header);
			mHeader.SetBackgroundColor(AppPalette.PopupHeaderBackground);
			mHeader.SetTextColor(AppPalette.PopupHeaderText);

			mInfoList = ContentView.FindViewById<ListView>(Resource.Id.info_table);
			mInfoList.Divider = new ColorDrawable(AppPalette.PopupListDivider);
			mInfoList.DividerHeight = AppPalette.ListViewDividerHeight;

			// Create list adapter
			mInfoList.Adapter = new PackageInfoAdapter(aFilename);

			// Reported once per popup instance, when it is built rather than each time it is
			// shown.
			UsageTracker.ReportPageView("PackageInfoView");
		}

		// Adapter to manage populating the menu view items
		private class PackageInfoAdapter : BaseAdapter<ItemData>
		{
			private string mFilename;
			private List<ItemData> mItems;

			/// <summary>
			/// Builds every row up front: two info rows, one header row, then one row per layer in
			/// the order the package reports them.
			/// </summary>
			public PackageInfoAdapter(string aFilename)
			{
				mFilename = aFilename;

				// Get the list of information about the GMP files contained layers
				TelriRiaPackage.PackageLayerInfoList fileLayers = new TelriRiaPackage.PackageLayerInfoList();
				// Fills the layer list from the package file; if the file has no layers only the
				// three fixed rows are shown.
				TelriRiaPackage.GetLayerInfo(mFilename, ref fileLayers);

				// Create the list of items
				mItems = new List<ItemData>();
				// Info rows carry -1 as the icon id because only Layer rows ever read it.
				mItems.Add(new ItemData(Localization.GetString("file_name"), FileSysUtils.GetFileName(mFilename, true), -1, ItemViewType.Info));
				mItems.Add(new ItemData(Localization.GetString("file_size"), GetFilesizeString(), -1, ItemViewType.Info));
				mItems.Add(new ItemData(Localization.GetString("hdr_layers"), "", -1, ItemViewType.Header));

				// Add layer info from list
				for (int i = 0; i < fileLayers.Count; i++)
				{
					switch (fileLayers[i].mLayerType)
					{
						// Grid and raster layers show pixel dimensions, e.g. "1024 x 768", where
						// vector layers show a feature count.
						case TelriRiaPackage.PackageLayerType.Grid:
							mItems.Add(new ItemData(fileLayers[i].mLayerName, 
								string.Format("{0} x {1}", fileLayers[i].mWidth, fileLayers[i].mHeight), Resource.Drawable.icon_grid, ItemViewType.Layer));
							break;
						case TelriRiaPackage.PackageLayerType.Raster:
							mItems.Add(new ItemData(fileLayers[i].mLayerName,
								string.Format("{0} x {1}", fileLayers[i].mWidth, fileLayers[i].mHeight), Resource.Drawable.icon_raster, ItemViewType.Layer));
							break;
						case TelriRiaPackage.PackageLayerType.Vector:
							mItems.Add(new ItemData(fileLayers[i].mLayerName, 
								string.Format("{0} {1}", fileLayers[i].mNumFeatures, Localization.GetString("features")), Resource.Drawable.icon_vector, ItemViewType.Layer));
							break;
						// Template layers reuse the vector icon and count but are tagged in the
						// label so they can be told apart.
						case TelriRiaPackage.PackageLayerType.Template:
							mItems.Add(new ItemData(fileLayers[i].mLayerName + " [" + Localization.GetString("template") + "]",
								string.Format("{0} {1}", fileLayers[i].mNumFeatures, Localization.GetString("features")), Resource.Drawable.icon_vector, ItemViewType.Layer));
							break;
						// An unknown layer type adds no row, so the list silently omits that layer
						// in release builds.
						default:
							Core.exc.Assert(false);
							break;
					}
				}
			}

			/// <summary>
			/// Positions are stable because the item list never changes after construction.
			/// </summary>
			public override long GetItemId(int aPosition)
			{
				return aPosition;
			}

			public override ItemData this[int position]
			{
				// NOTE: Used to get the text for the position from the list
				get { return mItems[position]; }
			}

			public override int Count
			{
				// NOTE: Used to get the number of items in the list
				get { return mItems.Count; }
			}

			/// <summary>
			/// Must cover every value GetItemViewType can return, or ListView recycling fails;
			/// NumTypes keeps this in step with the enum.
			/// </summary>
			public override int ViewTypeCount
			{
				// NOTE: Returns the maximum number of distinct view types
				get { return (int)ItemViewType.NumTypes; }
			}

			public override int GetItemViewType(int aPosition)
			{
				// NOTE: Get the view type for the item at the specified index
				return (int)mItems[aPosition].mViewType;
			}

			public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
			{
				// NOTE: Do not use aParent for inflation because this is a popup window. It would
				// cause the window to grow to make the buttons fit inside.
				ItemData itemData = mItems[aPosition];

				// Try to reuse the converted view, if available, otherwise create a new one
				View layout;
				// A recycled view always has the same view type as this position, since the
				// adapter reports types, so its row layout fits.
				if (aConvertView != null)
				{
					layout = aConvertView;
				}
				else
				{
					LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
					Core.exc.Assert(inflater != null);

					// Each view type has its own row layout; the chosen layout must contain the
					// ids read below.
					switch ((ItemViewType)GetItemViewType(aPosition))
					{
						case ItemViewType.Header:			// Header row
							layout = inflater.Inflate(Resource.Layout.PackageInfoViewRowHeader, null);
							break;
						case ItemViewType.Info:				// Menu info
							layout = inflater.Inflate(Resource.Layout.PackageInfoViewRowInfo, null);
							break;
						case ItemViewType.Layer:			// Menu layer
							layout = inflater.Inflate(Resource.Layout.PackageInfoViewRowLayer, null);
							break;
						// Layout stays null here, so the later FindViewById calls would throw for
						// an unknown type.
						default:
							Core.exc.Assert(false);
							layout = null;
							break;
					}
				}

				// Initialize the view contents based on the item info and type
				switch ((ItemViewType)GetItemViewType(aPosition))
				{
					// Colors are set on every call, not only on inflation, because recycled views
					// may arrive with any earlier state.
					case ItemViewType.Header:			// Header row
						{
							TextView header = layout.FindViewById<TextView>(Resource.Id.header);
							header.Text = itemData.mLabel;
							header.SetBackgroundColor(AppPalette.PopupListHeaderBackground);
							header.SetTextColor(AppPalette.PopupListHeaderText);
						}
						break;
					case ItemViewType.Info:				// Menu info
						{
							TextView name = layout.FindViewById<TextView>(Resource.Id.name);
							name.Text = itemData.mLabel;
							name.SetTextColor(AppPalette.PopupListEnabledText);

							TextView info = layout.FindViewById<TextView>(Resource.Id.info);
							info.Text = itemData.mDetail;
							info.SetTextColor(AppPalette.PopupListEnabledText);
						}
						break;
					case ItemViewType.Layer:			// Menu layer
						{
							int resId = itemData.mIconResId;
							ImageView icon = layout.FindViewById<ImageView>(Resource.Id.icon);
							icon.SetImageResource(resId);

							TextView name = layout.FindViewById<TextView>(Resource.Id.name);
							name.Text = itemData.mLabel;
							name.SetTextColor(AppPalette.PopupListEnabledText);

							TextView info = layout.FindViewById<TextView>(Resource.Id.info);
							info.Text = itemData.mDetail;
							info.SetTextColor(AppPalette.PopupListEnabledText);
						}
						break;
					default:
						Core.exc.Assert(false);
						break;
				}

				return layout;
			}

			// Format the filesize for display
			private string GetFilesizeString()
			{
				string res = "";

				ulong fileSize = FileSysUtils.GetFileSize(mFilename);          // size of the selected file
				// Below 1 MiB the size is shown in KB, otherwise in MB, always with the exact byte
				// count, e.g. 1572864 bytes gives "1.50 MB (1572864 bytes)". An empty file gives
				// "0.00 KB (0 bytes)".
				if (fileSize < 1048576ul)
				{
					// Format the file size as KB
					double dKiloBytes = fileSize / 1024.0;
					res = string.Format("{0:#,0.00} KB ({1} bytes)", dKiloBytes, fileSize);
				}
				else
				{
					// Format the file size as MB
					double dMegaBytes = fileSize / 1048576.0;
					res = string.Format("{0:#,0.00} MB ({1} bytes)", dMegaBytes, fileSize);
				}

				return res;
			}
		}

		// Type of data to support for display in the PackageInfo view
		//
		private enum ItemViewType
		{
			Header,                           // header row
			Info,                             // file information row
			Layer,                            // map layer row
			/// <summary>
			/// Must stay last; its value is the number of row types passed to ViewTypeCount.
			/// </summary>
			NumTypes                          // number of defined item types
		}

		// Data used to represent a package information item
		//
		private struct ItemData
		{
			public string mLabel;                 // textual label
			public string mDetail;                // textual detail/info
			/// <summary>
			/// Only Layer rows use this id; -1 marks rows without an icon.
			/// </summary>
			public int mIconResId;                // resource id for an icon, or -1 if none
			public ItemViewType mViewType;        // item type

			public ItemData(string aLabel, string aDetail, int aIconResId, ItemViewType aViewType)
			{
				mLabel = aLabel;
				mDetail = aDetail;
				mIconResId = aIconResId;
				mViewType = aViewType;
			}
		}

		//
		// Handling drag events
		//

		// Test if the point is inside the draggable area of the view
		public override bool DragHitTest(float aX, float aY)
		{
			// Get the absolute position of the view on the screen
			int[] viewPositionInWindow = new int[2];
			// Screen coordinates are used, so the drag points passed in must also be in screen
			// coordinates.
			mLayout.GetLocationOnScreen(viewPositionInWindow);

			// Test if the drag point is inside the header area to allow for dragging
			float ox = viewPositionInWindow[0];
			float oy = viewPositionInWindow[1];
			// Only the header strip is draggable, so taps and scrolls in the list do not move the
			// popup.
			Rectangle2Dd headerRect = new Rectangle2Dd(
				ox, oy, ox + mHeader.Width, oy + mHeader.Height);
			return headerRect.IsPointInRect(aX, aY);
		}
	}
}
