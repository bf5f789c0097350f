/*
 * Shows a popup listing a feature's vertices with their coordinates and, when present, elevations,
 * and lets the user add, edit or delete vertices before handing the list back to the owning
 * FeatureEditView. VertexListAdapter holds the VertexList and the selected row, with -1 meaning
 * none, and EnableButtons greys out edit and delete while nothing is selected. Add and edit open a
 * full-screen FeatureEditVertexView on the adapter's VertexList and selected row, with
 * EditVertexComplete as the entry point for reporting back. Deletes go through a confirmation
 * dialog. OK passes the list to the owner only when mModified is set, and both OK and Cancel
 * report completion before dismissing.
 */
using System;
using System.Text;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Graphics.Drawables;

using WelvaZo.Core;
using Android.Graphics;

namespace WelvaZo.Droid
{
	public class FeatureEditVertexListView : PopupWindow
	{
		private FeatureEditView mFeatureEditView;
		private VertexList mVertices;
		/// <summary>
		/// Set by a confirmed delete or by a vertex edit that reports a change; decides whether
		/// OnOK sends the list back.
		/// </summary>
		private bool mModified;
		private VertexListAdapter mVertexListAdapter;

		/// <summary>
		/// Kept as fields so that EnableButtons can switch them on and off as the selection
		/// changes.
		/// </summary>
		private ImageButton mEdit;
		private ImageButton mDelete;

		public FeatureEditVertexListView(FeatureEditView aFeatureEditView, VertexList aVertices) : base(MainActivity.Instance) 
		{
			mFeatureEditView = aFeatureEditView;
            mVertices = aVertices;
			mModified = false;

			LayoutInflater inf = MainActivity.Instance.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
			exc.Assert(inf != null);
			View view = inf.Inflate(Resource.Layout.FeatureEditVertexListView, null);

			ContentView = view;
			
			Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;
		
			Focusable = true;
			SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

            RelativeLayout mainView = ContentView.FindViewById<RelativeLayout>(Resource.Id.mainLayout);
			mainView.SetBackgroundColor(AppPalette.ViewBackground);

			ContentView.FindViewById<View>(Resource.Id.headerDivider).SetBackgroundColor(AppPalette.ToolBarBackground);
			ContentView.FindViewById<View>(Resource.Id.divider1).SetBackgroundColor(AppPalette.ToolBarBackground);

			TextView header = ContentView.FindViewById<TextView>(Resource.Id.headerText);
			header.SetBackgroundColor(AppPalette.ToolBarBackground);
			header.SetTextColor(AppPalette.PopupHeaderText);
			header.Text = Localization.GetString("edit_vertices");

			ListView lview = ContentView.FindViewById<ListView>(Resource.Id.vertexListView);
			lview.Divider = new ColorDrawable(AppPalette.ViewListDivider);
			lview.DividerHeight = AppPalette.ListViewDividerHeight;

			mVertexListAdapter = new VertexListAdapter(mVertices);
			lview.Adapter = mVertexListAdapter;
            lview.ItemClick += OnVertexClicked;

			View buttonok = ContentView.FindViewById<Button>(Resource.Id.buttonOK);
			buttonok.SetBackgroundColor(AppPalette.ButtonBackground);
			buttonok.Click += OnOK;

			View buttoncancel = ContentView.FindViewById<Button>(Resource.Id.buttonCancel);
			buttoncancel.SetBackgroundColor(AppPalette.ButtonBackground);
			buttoncancel.Click += OnCancel;

			View buttonadd = ContentView.FindViewById<ImageButton>(Resource.Id.addButton);
            buttonadd.SetBackgroundColor(AppPalette.ButtonBackground);
			buttonadd.Click += OnAdd;
            buttonadd.LongClick += OnAddTooltip;

			mEdit = ContentView.FindViewById<ImageButton>(Resource.Id.editButton);
			mEdit.SetBackgroundColor(AppPalette.ButtonBackground);
			mEdit.Click += OnEdit;
            mEdit.LongClick += OnEditTooltip;

			mDelete = ContentView.FindViewById<ImageButton>(Resource.Id.deleteButton);
			mDelete.SetBackgroundColor(AppPalette.ButtonBackground);
			mDelete.Click += OnDelete;
            mDelete.LongClick += OnDeleteTooltip;

			EnableButtons();

			Map.UsageTracker.ReportPageView("FeatureEditVertexListView");
		}
		
		private void OnVertexClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
		{
			mVertexListAdapter.SetSelRow(aArgs.Position);
			// A click always leaves a row selected, so this turns edit and delete on.
			EnableButtons();
		}

		private void OnOK(object aSender, EventArgs aArgs)
		{
			// Without changes the owner's list is left alone, but the owner is told the edit ended
			// either way.
			if (mModified)
			{
				VertexList vertices = mVertexListAdapter.GetVertexList();
				mFeatureEditView.SetVertexList(vertices);
			}
			
			mFeatureEditView.EditVertexListComplete();
			Dismiss();
		}

		private void OnCancel(object aSender, EventArgs aArgs)
		{
			mFeatureEditView.EditVertexListComplete();
			Dismiss();
		}

		private void OnAdd(object aSender, EventArgs aArgs)
		{
			// The last argument is true here and false in OnEdit; otherwise both handlers open the
			// same popup on the same list and selected row, which may be -1 when nothing is
			// selected.
			FeatureEditVertexView vertexpopup = new FeatureEditVertexView(this, mVertexListAdapter.GetVertexList(), mVertexListAdapter.GetSelRow(), true);

			// The vertex popup fills the display width and the height minus the status bar, and is
			// placed at the top-left corner.
			vertexpopup.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
			vertexpopup.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();

			vertexpopup.ShowAtLocation(vertexpopup.ContentView, GravityFlags.NoGravity, 0, 0);
		}

		private void OnEdit(object aSender, EventArgs aArgs)
		{
			FeatureEditVertexView vertexpopup = new FeatureEditVertexView(this, mVertexListAdapter.GetVertexList(), mVertexListAdapter.GetSelRow(), false);
			
			vertexpopup.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
			vertexpopup.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
			
			vertexpopup.ShowAtLocation(vertexpopup.ContentView, GravityFlags.NoGravity, 0, 0);
		}

		/// <summary>
		/// Entry point for reporting the end of a single vertex edit; the list is redrawn and
		/// marked modified only when a change is reported.
		/// </summary>
		public void EditVertexComplete(bool aModified)
		{
			if (aModified)
			{
				mVertexListAdapter.NotifyDataSetChanged();
				mModified = true;
			}
		}

		private void OnDelete(object aSender, EventArgs aArgs)
		{
			// Nothing is removed here; the delete happens only in the confirmation callback, and
			// only on Yes.
			MessageDialog dialog = new MessageDialog("", Localization.GetString("delete_selected_vertex"), MessageDialog.Type.YesNo, false, 0, OnDeleteVertexConfirm);
			dialog.Show();
		}

		private void OnDeleteVertexConfirm(MessageDialog.ReturnCode aCode, int aInstance)
		{
			if (aCode == MessageDialog.ReturnCode.Yes)
			{
				mVertexListAdapter.DeleteSelectedVertex();
				mModified = true;
				// The delete clears the selection, so this disables edit and delete until another
				// row is picked.
				EnableButtons();
			}
		}
        private void OnAddTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("add_vertex"));
        }

        private void OnEditTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("edit_vertex"));
        }

        private void OnDeleteTooltip(object aSender, View.LongClickEventArgs aArgs)
        {
            MainActivity.Instance.ShowTooltip(aSender, Localization.GetString("delete_vertex"));
        }

		private void EnableButtons()
		{
			// -1 is the adapter's no-selection value, set at construction and after every delete.
			if (mVertexListAdapter.GetSelRow() == -1)
			{
				mEdit.SetColorFilter(AppPalette.ButtonTintDisabled);
				mEdit.Enabled = false;

				mDelete.SetColorFilter(AppPalette.ButtonTintDisabled);
				mDelete.Enabled = false;
			}
			else
			{
				mEdit.SetColorFilter(null);
				mEdit.Enabled = true;

				mDelete.SetColorFilter(null);
				mDelete.Enabled = true;
			}
		}

		private class VertexListAdapter : BaseAdapter<ItemData>
		{
			private VertexList mVertices;
			/// <summary>
			/// Selected row index, or -1 for none; starting at -1 means edit and delete begin
			/// disabled.
			/// </summary>
			private int mSelRow;		

			public VertexListAdapter(VertexList aVertices)
			{
				mVertices = aVertices;
				mSelRow = -1;
			}

			public int GetSelRow()
			{
				return mSelRow;
			}

			public void SetSelRow(int aSel)
			{
				// Only a real change redraws the list, so clicking the already selected row does
				// nothing.
				if (mSelRow != aSel)
				{
					mSelRow = aSel;
					NotifyDataSetChanged();
				}
			}

			public VertexList GetVertexList()
			{
				// Returns the same VertexList reference the adapter was built with, so the vertex
				// popup and OnOK work on that object.
				return mVertices;
			}

			public void DeleteSelectedVertex()
			{
				// The same index is removed from the point list and, when present, from the
				// elevation list, keeping the two aligned by index. Example: with four vertices
				// and row 2 selected, both lists drop their third entry and are left with three,
				// then the selection is cleared to -1.
				PolyPoint pointlist = mVertices.GetPointList();
				pointlist.RemoveAt(mSelRow);
				mVertices.SetPointList(pointlist);

				if (mVertices.HasElevList())
				{
					ElevList elevlist = mVertices.GetElevList();
					elevlist.RemoveAt(mSelRow);
					mVertices.SetElevList(elevlist);
				}
				mSelRow = -1;
				

				NotifyDataSetChanged();
			}

			public override long GetItemId(int aPosition)
			{
				return aPosition;
			}

			public override ItemData this[int aPosition]
			{
				get { return GetItemData(aPosition); }
			}

			public override int Count
			{
				// The count is read from the VertexList on every call, so after an add or delete
				// the row count follows once NotifyDataSetChanged runs.
				get { return mVertices.Count();	}
			}

			public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
			{
				ItemData data = GetItemData(aPosition);

				View finalview = aConvertView;
				if (finalview == null)
				{
					LayoutInflater inf = MainActivity.Instance.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
					exc.Assert(inf != null);

					finalview = inf.Inflate(Resource.Layout.FeatureEditVertexListRow, null);
				}

				TextView vertextext = finalview.FindViewById<TextView>(Resource.Id.vertexText);
				vertextext.SetTextColor(AppPalette.ViewListEnabledText);
				// The selected row is marked by its background color rather than by a check mark.
				vertextext.SetBackgroundColor( (mSelRow == aPosition) ? AppPalette.ViewListItemSelected : AppPalette.ViewListItem);

				if (data.mHasZ)
				{
					string displaytext = String.Format("X: {0}\nY: {1}\nElev: {2}",
						StringUtils.FormatLatLon(data.mX), StringUtils.FormatLatLon(data.mY), 
						StringUtils.FormatElevation(data.mZ));
				
					// SetLines fixes the row height at three lines with an elevation and two
					// without, so a reused row changes height to fit its content.
					vertextext.SetMaxLines(3);
					vertextext.SetLines(3);
				
					vertextext.Text = displaytext;
				}
				else
				{
					string displaytext = String.Format("X: {0}\nY: {1}",
						StringUtils.FormatLatLon(data.mX), StringUtils.FormatLatLon(data.mY));
				
					vertextext.SetMaxLines(2);
					vertextext.SetLines(2);
					vertextext.Text = displaytext;
				}

				return finalview;
			}			

			private ItemData GetItemData(int aPosition)
			{
				// The elevation is read only when the VertexList has an elevation list; otherwise
				// it stays 0 and hasz stays false, and GetView shows two lines.
				Point2Dd vertex = mVertices.GetPoint(aPosition);
				
				float elev = 0;
				bool hasz = false;

				if (mVertices.HasElevList())
				{
					elev = mVertices.GetElev(aPosition);
					hasz = true;
				}

				return new ItemData(vertex.X, vertex.Y, elev, hasz);
			}
		}

		/// <summary>
		/// Display values for one row; mZ is used only when mHasZ is true.
		/// </summary>
		private struct ItemData
		{
			public double mX;
			public double mY;
			public float mZ;
			public bool mHasZ;

			public ItemData(double aX, double aY, float aZ = 0, bool aHasZ = false)
			{
				mX = aX;
				mY = aY;
				mZ = aZ;
				mHasZ = aHasZ;
			}
		}

	}
}
