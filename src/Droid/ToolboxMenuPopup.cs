/*
 * Shows a popup list of seven tool entries for the main view, built anew each time the popup is
 * constructed. Each row stores its label, whether it can be picked, whether its tool is active
 * (shown as a check mark), and a tag. A click is dispatched on that tag, not on the row position.
 * Four tools require a valid licence and otherwise show a message, and each tool handler dismisses
 * the popup afterwards. The popup width is set from the widest measured label.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
	using static WelvaZo.Core.Map;
	public class ToolboxMenuPopup : PopupWindow
	{
		/// <summary>
		/// A snapshot of one row taken when the adapter is built. The enabled and active flags do
		/// not change while the popup is open.
		/// </summary>
		private struct ItemData
		{
			public string mLabel;
			public bool mEnabled;
			public bool mActive;
			public RowContent mRowContent;

			public ItemData(string aLabel, bool aEnabled, bool aActive, RowContent aRowContent)
			{
				mLabel = aLabel;
				mEnabled = aEnabled;
				mActive = aActive;
				mRowContent = aRowContent;
			}
		}

		private class OptionsAdapter : BaseAdapter<ItemData>
		{
			/// <summary>
			/// The order of the Add calls below fixes the order of the rows on screen.
			/// </summary>
			List<ItemData> mItems;

			public OptionsAdapter()
			{
				mItems = new List<ItemData>();

				// This one check sets the enabled flag of every row, so with no data loaded all
				// seven rows are disabled.
				bool hasData = MainActivity.Instance.MainView.IsDataLoaded();


				// populate the list with items
				bool enabled = hasData;
				bool active = MainActivity.Instance.MainView.FeatureEditController_IsActive();
				mItems.Add(new ItemData(Localization.GetString("digitizer"), enabled, active, RowContent.Digitizer));

				enabled = hasData;
				active = MainActivity.Instance.MainView.MeasureController_IsActive();
				mItems.Add(new ItemData(Localization.GetString("measure"), enabled, active, RowContent.Measure));

				enabled = hasData;
				// Volume, viewshed and address search have no active state here, so their rows are
				// never checked.
				active = false;
				mItems.Add(new ItemData(Localization.GetString("volume_cut_fill"), enabled, active, RowContent.CalculateVolume));

				enabled = hasData;
				active = false;
				mItems.Add(new ItemData(Localization.GetString("viewshed"), enabled, active, RowContent.CalculateViewshed));

				enabled = hasData;
				active = MainActivity.Instance.MainView.SearchController_IsActive();
				mItems.Add(new ItemData(Localization.GetString("search_features"), enabled, active, RowContent.SearchFeatures));

				enabled = hasData;
				active = false;
				mItems.Add(new ItemData(Localization.GetString("search_address"), enabled, active, RowContent.SearchAddress));

				enabled = hasData;
				active = MainActivity.Instance.MainView.GpsAverageController_IsActive();
				mItems.Add(new ItemData(Localization.GetString("gps_average"), enabled, active, RowContent.GpsAverage));
			}

			/// <summary>
			/// Measures each label plus eight padding digits at the same text size the rows use,
			/// and returns the widest result in pixels. Example: if the padded labels measure 300,
			/// 280 and 250 px, the method returns 300.
			/// </summary>
			public int GetMinimumWidth()
			{
				int w = 0;

				TextView textView = new TextView(MainActivity.Instance);
				textView.SetTextSize(global::Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);

				Rect bounds = new Rect();
				foreach (ItemData item in mItems)
				{
					string label = item.mLabel + "00000000"; // add a little padding
					textView.Paint.GetTextBounds(label, 0, label.Length, bounds);
					w = System.Math.Max(bounds.Width(), w);
				}

				return w;
			}

			public override long GetItemId(int aPosition)
			{
				// The position serves as the id. This holds because the item list never changes
				// after construction.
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
			/// A ListView does not raise ItemClick for rows that are not enabled. The click
			/// handlers therefore run only when data is loaded.
			/// </summary>
			public override bool IsEnabled(int aPosition)
			{
				return mItems[aPosition].mEnabled;
			}

			public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
			{
				ItemData item = mItems[aPosition];

				// A recycled row is reused. Every field it shows is reset below, so no state
				// carries over from its previous item.
				View row = aConvertView;
				if (row == null)
				{
					LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
					exc.Assert(inflater != null);

					row = inflater.Inflate(Resource.Layout.toolbox_menu_row, null);
				}

				CheckedTextView textView = row.FindViewById<CheckedTextView>(Resource.Id.ToolboxMenu_Text);
				textView.Text = item.mLabel;
				textView.SetTextColor(item.mEnabled ? AppPalette.PopupListEnabledText : AppPalette.PopupListDisabledText);
				textView.SetTextSize(global::Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);

				textView.Checked = item.mActive;

				return row;
			}
		}

		private OptionsAdapter mOptionsAdapter;

		public ToolboxMenuPopup()
			: base(MainActivity.Instance)
		{
			LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
			exc.Assert(inflater != null);

			View contentView = inflater.Inflate(Resource.Layout.toolbox_menu_layout, null);

			ContentView = contentView;
			Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;
			Focusable = true;
			SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

			ListView list = ContentView.FindViewById<ListView>(Resource.Id.ToolboxMenu_List);
			list.Divider = new ColorDrawable(AppPalette.PopupListDivider);
			list.DividerHeight = AppPalette.ListViewDividerHeight;

			mOptionsAdapter = new OptionsAdapter();
			list.Adapter = mOptionsAdapter;

			list.ItemClick += OnOptionClicked;

			// Replaces the WrapContent width set above with the measured label width. The height
			// stays WrapContent.
			Width = mOptionsAdapter.GetMinimumWidth();

			UsageTracker.ReportPageView("ToolboxMenuPopup");
		}

		private void OnOptionClicked(System.Object aSender, AdapterView.ItemClickEventArgs aArgs)
		{
			// Dispatching on the stored tag means reordering the rows in the adapter needs no
			// change here.
			switch (mOptionsAdapter[aArgs.Position].mRowContent)
			{
				case RowContent.Digitizer:
					OnDigitizer();
					break;
				case RowContent.Measure:
					OnMeasure();
					break;
				case RowContent.CalculateVolume:
					OnCalculateVolume();
					break;
				case RowContent.CalculateViewshed:
					OnCalculateViewshed();
					break;
				case RowContent.SearchFeatures:
					OnSearchFeatures();
					break;
				case RowContent.SearchAddress:
					OnSearchAddress();
					break;
				case RowContent.GpsAverage:
					OnGpsAverage();
					break;

				default:
					// Reached only by a tag that has no case above. Every current RowContent value
					// has one.
					exc.Assert(false);
					break;
			}
		}

		private void OnDigitizer()
		{
			MainActivity.Instance.MainView.FeatureEditController_SetActive();
			UsageTracker.ReportSelectDigitizerTool();

			this.Dismiss();
		}

		private void OnMeasure()
		{
			MainActivity.Instance.MainView.MeasureController_SetActive();
			UsageTracker.ReportSelectMeasureTool();

			this.Dismiss();
		}

		private void OnCalculateVolume()
		{
			// The licence is checked at click time. Without it a message is shown instead of
			// running the tool, and the popup is dismissed either way.
			if (ProModule.IsLicenseValid())
			{
				MainActivity.Instance.MainView.FeatureEditController_CalculateVolume();
				UsageTracker.ReportSelectCalculateVolumeTool();
			}
			else
			{
				MessageDialog message = new MessageDialog(Localization.GetString("pro_module"), Localization.GetString("pm_required_calculate_volume"), MessageDialog.Type.OK);
				message.Show();
			}

			this.Dismiss();
		}

		private void OnCalculateViewshed()
		{
			if (ProModule.IsLicenseValid())
			{
				MainActivity.Instance.MainView.FeatureEditController_CalculateViewshed();
				UsageTracker.ReportSelectCalculateViewshedTool();
			}
			else
			{
				MessageDialog message = new MessageDialog(Localization.GetString("pro_module"), Localization.GetString("pm_required_calculate_viewshed"), MessageDialog.Type.OK);
				message.Show();
			}

			this.Dismiss();
		}

		private void OnSearchFeatures()
		{
			MainActivity.Instance.MainView.SearchController_SetActive();
			UsageTracker.ReportSelectSearchFeaturesTool();

			this.Dismiss();
		}

		private void OnSearchAddress()
		{
			if (ProModule.IsLicenseValid())
			{
				// Address search is enabled on MainActivity, unlike the other tools, which are set
				// on MainView.
				MainActivity.Instance.EnableSearchAddressTool();
				UsageTracker.ReportSelectSearchAddressTool();
			}
			else
			{
				MessageDialog message = new MessageDialog(Localization.GetString("pro_module"), Localization.GetString("pm_required_search_address"), MessageDialog.Type.OK);
				message.Show();
			}

			this.Dismiss();
		}

		private void OnGpsAverage()
		{
			if (ProModule.IsLicenseValid())
			{
				MainActivity.Instance.MainView.GpsAverageController_SetActive();
				UsageTracker.ReportSelectGpsAverageTool();
			}
			else
			{
				MessageDialog message = new MessageDialog(Localization.GetString("pro_module"), Localization.GetString("pm_required_gps_ave"), MessageDialog.Type.OK);
				message.Show();
			}

			this.Dismiss();
		}

		private enum RowContent
		{
			Digitizer,
			Measure,
			CalculateVolume,
			CalculateViewshed,
			SearchFeatures,
			SearchAddress,
			GpsAverage
		}
	}

}
