/*
 * Shows a popup where the user types an address, looks it up with AddressFinder, sees the fields
 * of the first hit and can turn that hit into a point feature on the main view. Each edit of the
 * text re-checks whether Search is enabled. OnSearch clears the old result, runs the finder and
 * stores the first entry of its list. UpdateResult then rebuilds mAttributeList from that entry,
 * rewrites the result text and enables Create Point only while a result exists. OnCreatePoint
 * hands the stored position, the current address text and the same attribute list to the main
 * view.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;


namespace WelvaZo.Droid
{
	//===========================================================================

	public class AddressSearchView : PopupWindow
	{
	//---------------------------------------------------------------------------
		
		private EditText mAddress;
		private Button mSearch;
		private TextView mResult;
		private Button mCreatePoint;

		/// <summary>
		/// Null until a search succeeds, and reset to null at the start of every search; Create
		/// Point is enabled only while this is set.
		/// </summary>
		private Core.AddressFinder.Result mSearchResult;
		/// <summary>
		/// The same instance is rebuilt by every UpdateResult and passed to AddAddressPointFeature,
		/// so a new point gets exactly the attributes shown in the result text.
		/// </summary>
		private AttrValueList mAttributeList;

	//---------------------------------------------------------------------------

		public AddressSearchView() : base(MainActivity.Instance)
		{
			mSearchResult = null;
			mAttributeList = new AttrValueList();

			LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
			exc.Assert(inflater != null);

		// inflate the view and assign it to the window

			View layout = inflater.Inflate(Resource.Layout.address_search_view, null);
			// ContentView must be assigned before the FindViewById lookups below, which all search
			// this layout.
			ContentView = layout;

		// configure window

			Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;
			// A PopupWindow has to be focusable for the EditText inside it to receive keyboard
			// input.
			Focusable = true;

		// set container background
        	SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

		// configure views
			LinearLayout layoutBack = ContentView.FindViewById<LinearLayout>(Resource.Id.layoutBack);
			layoutBack.SetBackgroundColor(AppPalette.ViewBackground);

			TextView headerText = ContentView.FindViewById<TextView>(Resource.Id.headerText);
			headerText.SetBackgroundColor(AppPalette.ToolBarBackground);
			headerText.SetTextColor(AppPalette.ToolBarTextColor);

			LinearLayout layoutBottom = ContentView.FindViewById<LinearLayout>(Resource.Id.layoutBottom);
			layoutBottom.SetBackgroundColor(AppPalette.ToolBarBackground);

			Button buttonDone = ContentView.FindViewById<Button>(Resource.Id.done);
			buttonDone.SetBackgroundColor(AppPalette.ButtonBackground);
			buttonDone.SetTextColor(AppPalette.ToolBarTextColor);
			buttonDone.Click += new EventHandler(this.OnDone);
			
			mAddress = ContentView.FindViewById<EditText>(Resource.Id.address);
			mAddress.SetTextColor(AppPalette.ViewListEnabledText);
			mAddress.TextChanged += new EventHandler<Android.Text.TextChangedEventArgs>(this.OnAddressChanged);
			
			TextView formatLabels = ContentView.FindViewById<TextView>(Resource.Id.format_labels);
			formatLabels.SetTextColor(AppPalette.ViewListEnabledText);

			formatLabels.Text = string.Format("{0}\n  {1}\n  {2}\n  {3}\n  {4}\n  {5}\n  {6}",
									Localization.GetString("hdr_formats"),
									Localization.GetString("hdr_addr_format1"),
									Localization.GetString("hdr_addr_format2"),
									Localization.GetString("hdr_addr_format3"),
									Localization.GetString("hdr_addr_format4"),
									Localization.GetString("hdr_addr_format5"),
									Localization.GetString("hdr_addr_format6"));
			
			mSearch = ContentView.FindViewById<Button>(Resource.Id.search);
			mSearch.SetBackgroundColor(AppPalette.ToolBarBackground);
			mSearch.SetTextColor(AppPalette.ToolBarTextColor);
			mSearch.Click += new EventHandler(this.OnSearch);

			mResult = ContentView.FindViewById<TextView>(Resource.Id.result);
			mResult.SetTextColor(AppPalette.ViewListEnabledText);
			
			mCreatePoint = ContentView.FindViewById<Button>(Resource.Id.create_point);
			mCreatePoint.SetBackgroundColor(AppPalette.ToolBarBackground);
			mCreatePoint.SetTextColor(AppPalette.ToolBarTextColor);
			mCreatePoint.Click += new EventHandler(this.OnCreatePoint);

			// Sets the initial state: Search is disabled if the field starts empty. Because
			// mSearchResult is still null, the result lines are blank and Create Point is
			// disabled.
			UpdateSearchButton();
			UpdateResult();
			
			Map.UsageTracker.ReportPageView("AddressSearchView");
		}
		
	//---------------------------------------------------------------------------
		//===========================================================================

		private void OnDone(object aSender, System.EventArgs aArgs)
		{
			Dismiss();
		}
		
	//---------------------------------------------------------------------------
		//===========================================================================

		private void OnAddressChanged(object aSender, System.EventArgs aArgs)
		{
			UpdateSearchButton();
		}
		
	//---------------------------------------------------------------------------
		//===========================================================================

		private void OnSearch(object aSender, System.EventArgs aArgs)
		{
			// The old result is dropped and the view refreshed before searching, so a failed
			// search leaves Create Point disabled rather than pointing at the previous hit.
			mSearchResult = null;
			UpdateResult();
			
			AddressFinder finder = new AddressFinder();
			
			if (finder.FindAddress(mAddress.Text))
			{
                AddressFinder.ResultList res = finder.GetResultList();
				// Only the first entry of the result list is kept, wrapped in a new Result object.
				mSearchResult = new AddressFinder.Result(res[0]);
								
				UpdateResult();
			}
			else
			{
				MessageDialog msgDlg = new MessageDialog(Localization.GetString("search_address"), string.Format(Localization.GetString("fmt_address_not_found"), mAddress.Text), MessageDialog.Type.OK, false);
				msgDlg.Show();
			}
		}
		
	//---------------------------------------------------------------------------
		//===========================================================================

		private void OnCreatePoint(object aSender, System.EventArgs aArgs)
		{
			// mSearchResult is non-null here because the button is enabled only when a result
			// exists. The label is the field's current text, which may have been edited since the
			// search, because typing does not clear the result.
			if (!MainActivity.Instance.MainView.AddAddressPointFeature(mSearchResult.mPos, mAddress.Text, mAttributeList))
			{
				MessageDialog msgDlg = new MessageDialog(Localization.GetString("core_title_error"), string.Format(Localization.GetString("fmt_create_addr_point_failed"), mAddress.Text), MessageDialog.Type.OK, false);
				msgDlg.Show();
			}
		}
		
	//---------------------------------------------------------------------------
		//===========================================================================

		void UpdateSearchButton()
		{
			// A null or empty field disables Search. The text colour is switched as well so the
			// button looks disabled.
			bool addrNotEmpty = !string.IsNullOrEmpty(mAddress.Text);
			mSearch.Enabled = addrNotEmpty;
			mSearch.SetTextColor(addrNotEmpty ? AppPalette.ToolBarTextColor : AppPalette.ToolBarTextColorDisabled);
		}
		
	//---------------------------------------------------------------------------
		//===========================================================================

		void UpdateResult()
		{
			bool resultFound = (mSearchResult != null);
						
			// Cleared on every call so no entries from an earlier result survive, including when
			// no result is found.
			mAttributeList.Clear();

			if (resultFound)
			{
				const bool CONVERT_TO_UTF_8 = false;

				// Empty address parts are left out of the list. PRECISION and POS are added
				// whenever a result exists.
				if (!string.IsNullOrEmpty(mSearchResult.mAddress))
					mAttributeList.Add("ADDRESS", mSearchResult.mAddress, CONVERT_TO_UTF_8);
				
				if (!string.IsNullOrEmpty(mSearchResult.mCity))
					mAttributeList.Add("CITY", mSearchResult.mCity, CONVERT_TO_UTF_8);
				
				if (!string.IsNullOrEmpty(mSearchResult.mZip))
					mAttributeList.Add("ZIP", mSearchResult.mZip, CONVERT_TO_UTF_8);
				
				if (!string.IsNullOrEmpty(mSearchResult.mCountry))
					mAttributeList.Add("COUNTRY", mSearchResult.mCountry, CONVERT_TO_UTF_8);
				
				mAttributeList.Add("PRECISION", mSearchResult.GetMatchName(), CONVERT_TO_UTF_8);
				
				// The position's Y is passed as latitude and X as longitude.
				mAttributeList.Add("POS", StringUtils.LatLonToHMS(mSearchResult.mPos.Y, mSearchResult.mPos.X), CONVERT_TO_UTF_8);
			}
	
			// All six labels are always printed. Their values come from mAttributeList, so a field
			// left out above shows whatever GetAttributeValue returns for a missing key.
			mResult.Text = string.Format("{0}\n  {1}: {2}\n  {3}: {4}\n  {5}: {6}\n  {7}: {8}\n  {9}: {10}\n {11}: {12}",
								Localization.GetString("hdr_result"),
								"ADDRESS", mAttributeList.GetAttributeValue("ADDRESS"),
								"CITY", mAttributeList.GetAttributeValue("CITY"),
								"ZIP", mAttributeList.GetAttributeValue("ZIP"),
								"COUNTRY", mAttributeList.GetAttributeValue("COUNTRY"),
								"PRECISION", mAttributeList.GetAttributeValue("PRECISION"),
								"POS", mAttributeList.GetAttributeValue("POS"));
			
			// Create Point follows the same null test as the result, with a matching disabled text
			// colour.
			mCreatePoint.Enabled = resultFound;
			mCreatePoint.SetTextColor((resultFound ? AppPalette.ToolBarTextColor : AppPalette.ToolBarTextColorDisabled));
		}

	//---------------------------------------------------------------------------
	}

//===========================================================================
}
