/*
 * A popup window for adding or changing one vertex of a VertexList. The constructor inflates the
 * FeatureEditVertex layout, colours it from AppPalette and fills the X, Y and elevation fields
 * from the vertex at mIdx, or with zeros for a new vertex. OK runs ValidateData, then either
 * inserts the point (and elevation) at mIdx or overwrites the existing one, and reports success to
 * the owning FeatureEditVertexListView through EditVertexComplete(true) before dismissing. Cancel
 * leaves the vertices untouched and reports EditVertexComplete(false). Both paths hide the soft
 * keyboard before the popup closes.
 */
using System;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Content.PM;
using Android.Graphics;

using WelvaZo.Core;
using Android.Text;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using Java.Util;


namespace WelvaZo.Droid
{
	public class FeatureEditVertexView: PopupWindow
	{
		private FeatureEditVertexListView mFeatureEditVertexListView;
		private EditText mTextX;
		private EditText mTextY;
		private EditText mTextZ;

		private VertexList mVertices;
		/// <summary>
		/// For a new vertex this is the insertion position, where a negative value means append;
		/// for an edit it is the index of the vertex being replaced.
		/// </summary>
		private int mIdx;
		/// <summary>
		/// Chooses insert versus replace in OnOK and the header text in the constructor.
		/// </summary>
		private bool mIsNew;

		public FeatureEditVertexView(FeatureEditVertexListView aFeatureEditVertexListView, VertexList aVertices, int aIdx,
                bool aIsNew) : base(MainActivity.Instance)
		{
			mFeatureEditVertexListView = aFeatureEditVertexListView;
			mVertices = aVertices;
			mIdx = aIdx;
			mIsNew = aIsNew;

			double theX = 0;
			double theY = 0;
			float theZ = 0.0f;
			// Becomes true only when editing an existing vertex whose list carries elevations; it
			// decides whether the elevation label and field are shown.
			bool theHasElev = false;

			if (!mIsNew)
			{
				Point2Dd thePt = mVertices.GetPoint(mIdx);
				theX = thePt.X;
				theY = thePt.Y;
				if (mVertices.HasElevList())
				{
					theZ = mVertices.GetElev(mIdx);
					theHasElev = true;
				}
			}

            var theInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(theInflater != null);
            // Inflating with a null root means no parent layout parameters are applied, so the
            // popup size is set explicitly to WrapContent below.
            View theView = theInflater.Inflate(Resource.Layout.FeatureEditVertex, null);
            
            ContentView = theView;
			Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;
			// A PopupWindow has to be focusable for its EditText fields to take focus and keyboard
			// input.
			Focusable = true;			
			
			var theDrawable = new ColorDrawable(AppPalette.PopupBackground);
			SetBackgroundDrawable(theDrawable);

			var theBackgroundView = (View)ContentView.FindViewById<RelativeLayout>(Resource.Id.FEVBackground);
			theBackgroundView.SetBackgroundColor(AppPalette.ViewBackground);

			View theHeaderBack = ContentView.FindViewById<View>(Resource.Id.FEVHeaderBack);
			theHeaderBack.SetBackgroundColor(AppPalette.ToolBarBackground);

			TextView theHeader = ContentView.FindViewById<TextView>(Resource.Id.FEVHeaderText);
			theHeader.SetBackgroundColor(AppPalette.ToolBarBackground);
			theHeader.SetTextColor(AppPalette.PopupHeaderText);	
			theHeader.Text = mIsNew ? Localization.GetString("new_vertex") : Localization.GetString("edit_vertex");

			TextView theLabelX = ContentView.FindViewById<TextView>(Resource.Id.FEVXLabel);
			theLabelX.SetBackgroundColor(AppPalette.ViewBackground);
			theLabelX.SetTextColor(AppPalette.ViewText);
			theLabelX.Text = Localization.GetString("hdr_x_coordinate");

			mTextX = ContentView.FindViewById<EditText>(Resource.Id.FEVX);
			mTextX.SetTextColor(AppPalette.ViewText);
			// ClassNumber restricts the soft keyboard to numeric entry, so the values are still checked
			// again in ValidateData.
			mTextX.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
			// For a new vertex this shows the formatted zero set above.
			mTextX.Text = StringUtils.FormatLatLon(theX);

			TextView theLabelY = ContentView.FindViewById<TextView>(Resource.Id.FEVYLabel);
			theLabelY.SetBackgroundColor(AppPalette.ViewBackground);
			theLabelY.SetTextColor(AppPalette.ViewText);
			theLabelY.Text = Localization.GetString("hdr_y_coordinate");

			mTextY = ContentView.FindViewById<EditText>(Resource.Id.FEVY);
			mTextY.SetTextColor(AppPalette.ViewText);
			mTextY.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
			mTextY.Text = StringUtils.FormatLatLon(theY);

			TextView theLabelZ = ContentView.FindViewById<TextView>(Resource.Id.FEVZLabel);
			theLabelZ.SetBackgroundColor(AppPalette.ViewBackground);
			theLabelZ.SetTextColor(AppPalette.ViewText);
			theLabelZ.Visibility = theHasElev ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
			theLabelZ.Text = Localization.GetString("hdr_elevation");

			mTextZ = ContentView.FindViewById<EditText>(Resource.Id.FEVZ);
			mTextZ.SetTextColor(AppPalette.ViewText);
			// Invisible rather than Gone keeps the field's space in the layout, so the buttons do
			// not shift.
			mTextZ.Visibility = theHasElev ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
			mTextZ.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
			mTextZ.Text = StringUtils.FormatElevation(theZ);

			View theOKLabel = ContentView.FindViewById<Button>(Resource.Id.FEVOK);
			theOKLabel.SetBackgroundColor(AppPalette.ButtonBackground);
			theOKLabel.Click += OnOK;

			View theCancelLabel = ContentView.FindViewById<Button>(Resource.Id.FEVCancel);
			theCancelLabel.SetBackgroundColor(AppPalette.ButtonBackground);
			theCancelLabel.Click += OnCancel;

			// Reported once each time the popup is constructed.
			Map.UsageTracker.ReportPageView("FeatureEditVertexView");
		
		}

		private void OnOK(object aSender, EventArgs aArgs)
		{
            double theX = 0, theY = 0;
			float theZ = 0.0f;
			// verify that the inputs are valid
			if (!ValidateData(ref theX, ref theY, ref theZ))
				return;    		    		
			
			// hide keyboard
			ShowKeyboard(false);									

			// new vertex
			if (mIsNew)
			{
				// Example: with 3 vertices and mIdx of -1, mIdx becomes 3 and the point is
				// inserted after index 2, i.e. appended.
				if (mIdx < 0)
					mIdx = mVertices.Count();

				PolyPoint thePointList = mVertices.GetPointList();
				thePointList.Insert(mIdx, new Point2Dd(theX, theY));
				// The changed list is handed back through SetPointList, so mVertices holds the
				// edit without relying on the getter returning a shared list.
				mVertices.SetPointList(thePointList);

                if (mVertices.HasElevList())
                {
                    ElevList theElevList = mVertices.GetElevList();
                    // Inserting at the same index as the point keeps the elevation list aligned
                    // with the point list.
                    theElevList.Insert(mIdx, theZ);
                    mVertices.SetElevList(theElevList);
                }
			}
			// edit existing vertex
			else
			{
                PolyPoint thePointList = mVertices.GetPointList();
                // mIdx has to index an existing vertex here; the point is replaced in place and
                // the vertex count stays the same.
                thePointList[mIdx] = new Point2Dd(theX, theY);
                mVertices.SetPointList(thePointList);

                if (mVertices.HasElevList())
                {
                    ElevList theElevList = mVertices.GetElevList();
                    theElevList[mIdx] = theZ;
                    mVertices.SetElevList(theElevList);
                }
			}

			// Called only after mVertices is updated, so the list view sees the new data when it
			// handles the result.
			mFeatureEditVertexListView.EditVertexComplete(true);

			//close popup view
			Dismiss();
		}		

		private void OnCancel(object aSender, EventArgs aArgs)
		{
			ShowKeyboard(false);
			// Cancel reports false and never touches mVertices.
			mFeatureEditVertexListView.EditVertexComplete(false);
			Dismiss();
		}
		
		/// <summary>
		/// Checks X, then Y, then the elevation only when the vertex list carries elevations,
		/// stopping at the first bad field with a dialog naming it. Parsed values go out through
		/// the ref parameters; on failure, values from earlier fields may already have been
		/// written, but OnOK ignores them because it returns.
		/// </summary>
		private bool ValidateData(ref double aX, ref double aY, ref float aZ)
		{
			// Step 1: X value -------------------------------------------
			bool theValidX = false;
			// Empty text is rejected before IsValidNumber, so an empty field counts as invalid
			// rather than as zero.
			if (!String.IsNullOrEmpty(mTextX.Text) && StringUtils.IsValidNumber(mTextX.Text))
			{
				aX = StringUtils.GetDouble(mTextX.Text);
				theValidX = true;
			}
			if (!theValidX)
			{
                var theDlg = new MessageDialog("", 
								    Localization.GetString("invalid_x_coordinate"), MessageDialog.Type.OK, false);
                theDlg.Show();
				return false;
			}

			// Step 2: Y value -------------------------------------------
			bool theValidY = false;
			if (!String.IsNullOrEmpty(mTextY.Text) && StringUtils.IsValidNumber(mTextY.Text))
			{
				aY = StringUtils.GetDouble(mTextY.Text);
				theValidY = true;
			}
			if (!theValidY)
			{
				MessageDialog theDlg = new MessageDialog("", 
									Localization.GetString("invalid_y_coordinate"), MessageDialog.Type.OK, false);
                theDlg.Show();
				return false;
			}

			// Step 3: Elevation value -------------------------------------------
			if (mVertices.HasElevList())
			{
				bool theValidZ = false;
				if (!String.IsNullOrEmpty(mTextZ.Text) && StringUtils.IsValidNumber(mTextZ.Text))
				{
					// Elevation is parsed as a float to match the float elevation list, whereas X
					// and Y are doubles.
					aZ = StringUtils.GetFloat(mTextZ.Text);				
					theValidZ = true;
				}
				if (!theValidZ)
				{
					MessageDialog theDlg = new MessageDialog("", 
									Localization.GetString("invalid_elevation"), MessageDialog.Type.OK, false);
                    theDlg.Show();
					return false;
				}
			}

			return true;
		}

        private void ShowKeyboard(bool aShow)
        {
            if (aShow)
            {
                var theInputMethodManager = MainActivity.Instance.GetSystemService(Context.InputMethodService) as InputMethodManager;
                theInputMethodManager.ShowSoftInput(mTextX, ShowFlags.Forced);
                theInputMethodManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            }
            else
            {
                var theInputMethodManager = MainActivity.Instance.GetSystemService(Context.InputMethodService) as InputMethodManager;
                // Hiding uses the window token of mTextX, the popup's first input field.
                theInputMethodManager.HideSoftInputFromWindow(mTextX.WindowToken, HideSoftInputFlags.None);
            }
        }

    }
}
