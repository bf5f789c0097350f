/*
 * Shows a popup list of the feature classes available for one feature type (point, line or area),
 * with a description and a rendered preview on each row, and reports the chosen class to a
 * callback. The nested TypeAdapter builds the rows once, sorted by description, and keeps the
 * index of the checked row. Clicks move that index and redraw the list, OK reads the class at that
 * index, and Cancel reports 0 instead. ItemData pairs each class value with its description and
 * supplies the sort order.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

using WelvaZo.Core;
using static WelvaZo.Core.FeatureClass;
using Color = Android.Graphics.Color;

namespace WelvaZo.Droid
{
	public class FeatureEditTypeView : PopupWindow
	{
		/// <summary>
		/// Called by OK or Cancel just before the popup dismisses; on eCancel the class argument is
		/// always 0.
		/// </summary>
		public delegate void PickComplete(ReturnCode aCode, UInt16 aClass);
		private TypeAdapter mTypeListAdapter;

		/// <summary>
		/// OK is an alias with the same value as eOK, so the two compare equal.
		/// </summary>
		public enum ReturnCode { eOK, eCancel, OK = eOK };
		private PickComplete mPickComplete;

		public FeatureEditTypeView(Feature.FeatureType aFeatureType, UInt16 aClassification, UIFactory.Font aLabelFont, PickComplete aPickComplete) : base(MainActivity.Instance) 
		{
			mPickComplete = aPickComplete;
			
			LayoutInflater inf = MainActivity.Instance.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
			exc.Assert(inf != null);
			View view = inf.Inflate(Resource.Layout.FeatureEditTypeView, null);
			
			ContentView = view;

			Width = ViewGroup.LayoutParams.WrapContent;
			Height = ViewGroup.LayoutParams.WrapContent;

			Focusable = true;
			SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));

			RelativeLayout mainView = ContentView.FindViewById<RelativeLayout>(Resource.Id.mainLayout);
			mainView.SetBackgroundColor(AppPalette.ViewBackground);

			ContentView.FindViewById<View>(Resource.Id.headerDivider).SetBackgroundColor(AppPalette.ToolBarBackground);

			TextView header = ContentView.FindViewById<TextView>(Resource.Id.headerText);
			header.SetBackgroundColor(AppPalette.ToolBarBackground);
			header.SetTextColor(AppPalette.PopupHeaderText);
			header.Text = Localization.GetString("select_feature_type");

			ListView lview = ContentView.FindViewById<ListView>(Resource.Id.typeListView);
			lview.Divider = new ColorDrawable(AppPalette.ViewListDivider);
			lview.DividerHeight = AppPalette.ListViewDividerHeight;

			mTypeListAdapter = new TypeAdapter(aFeatureType, aClassification, aLabelFont);
			lview.Adapter = mTypeListAdapter;
            lview.ItemClick += OnTypeClicked;

			View buttonok = ContentView.FindViewById<Button>(Resource.Id.buttonOK);
			buttonok.SetBackgroundColor(AppPalette.ButtonBackground);
			buttonok.Click += OnOK;

			View buttoncancel = ContentView.FindViewById<Button>(Resource.Id.buttonCancel);
			buttoncancel.SetBackgroundColor(AppPalette.ButtonBackground);
			buttoncancel.Click += OnCancel;

			Map.UsageTracker.ReportPageView("FeatureEditTypeView");
		}

		private void OnTypeClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
		{
			mTypeListAdapter.SetSelRow(aArgs.Position);
			// Redraws the rows so that GetView moves the check mark to the clicked row.
			mTypeListAdapter.NotifyDataSetChanged();
		}

		private void OnOK(object aSender, EventArgs aArgs)
		{
			// A null callback is allowed; the popup then only dismisses.
			if (mPickComplete != null)
			{
				mPickComplete(ReturnCode.eOK, mTypeListAdapter.GetSelClass());
			}

			Dismiss();
		}

		private void OnCancel(object aSender, EventArgs aArgs)
		{
			if (mPickComplete != null)
			{
				mPickComplete(ReturnCode.eCancel, 0);
			}
			
			Dismiss();
		}

		/// <summary>
		/// Supplies the class rows to the ListView; the item list is built in the constructor and
		/// not changed afterwards, and only the checked index moves.
		/// </summary>
		private class TypeAdapter : BaseAdapter<ItemData>
		{
			private Feature.FeatureType mFeatureType;
			private UInt16 mClassification;
			private UIFactory.Font mLabelFont;
			private List<ItemData> mItems;

			/// <summary>
			/// Index into mItems of the checked row; it stays at 0, the first sorted row, when no
			/// item matches the starting classification.
			/// </summary>
			private int mSelRow;

			public TypeAdapter(Feature.FeatureType aFeatureType, UInt16 aClassification, UIFactory.Font aLabelFont)
			{
				mFeatureType = aFeatureType;
				mClassification = aClassification;
				mLabelFont = aLabelFont;

				// Each branch asks the matching feature class for its available classes, stores
				// each one as a UInt16 with its default description, then sorts the list.
				switch (mFeatureType)
				{
				case Feature.FeatureType.ePoint:
					List<PointFeatureClass> pointClasses = new List<PointFeatureClass>();
					FeaturePoint.GetFeatureTypes(pointClasses);

					mItems = new List<ItemData>(pointClasses.Count);

					for (int i = 0; i < pointClasses.Count; i++)
					{
						PointFeatureClass curclass = pointClasses[i];
						
						string desc = FeaturePoint.GetDefaultDescription(curclass);
						
						mItems.Add(new ItemData((UInt16)curclass, desc));
					}
					
					// Sort uses ItemData.CompareTo, so rows are ordered alphabetically by
					// description, not by class value.
					mItems.Sort();
					break;
				case Feature.FeatureType.eLine:
					List<LineFeatureClass> lineClasses = new List<LineFeatureClass>();
					FeatureLine.GetFeatureTypes(lineClasses);
					
					mItems = new List<ItemData>(lineClasses.Count);
					
					for (int i = 0; i < lineClasses.Count; i++)
					{
						LineFeatureClass curclass = lineClasses[i];
						
						string desc = FeatureLine.GetDefaultDescription(curclass);
						
						mItems.Add(new ItemData((UInt16)curclass, desc));
					}

					mItems.Sort();
					break;
				case Feature.FeatureType.eArea:
					List<AreaFeatureClass> areaClasses = new List<AreaFeatureClass>();
					FeatureArea.GetFeatureTypes(areaClasses);

					mItems = new List<ItemData>(areaClasses.Count);

					for (int i = 0; i < areaClasses.Count; i++)
					{
						AreaFeatureClass curclass = areaClasses[i];
						
						string desc = FeatureArea.GetDefaultDescription(curclass);
						
						mItems.Add(new ItemData((UInt16)curclass, desc));
					}
				
					mItems.Sort();
					break;
				default:
					exc.Assert(false);
					break;
				}

				// Runs after sorting so the index matches the displayed order; when several rows
				// share the class, the first one wins.
				for (int i = 0; i < mItems.Count; i++)
				{
					if (mItems[i].mClass == mClassification)
					{
						mSelRow = i;
						break;
					}
				}
			}
			
			public void SetSelRow(int aSel)
			{
				mSelRow = aSel;
			}

			public UInt16 GetSelClass()
			{
				// The class of the checked row is what OnOK passes to the callback.
				return mItems[mSelRow].mClass;
			}

			public override long GetItemId(int aPosition)
			{
				// Row ids are just positions, which holds because the item list never changes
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

			public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
			{
				ItemData data = mItems[aPosition];

				View finalview = aConvertView;

				// The ListView may pass back a row for reuse, so every field below is set again on
				// each call; a reused row then shows no stale text, check mark or preview.
				if (finalview == null)
				{
					LayoutInflater inf = MainActivity.Instance.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
					exc.Assert(inf != null);

					finalview = inf.Inflate(Resource.Layout.FeatureEditTypeRow, null);
				}
			
				CheckedTextView titleview = finalview.FindViewById<CheckedTextView>(Resource.Id.type);
				titleview.SetBackgroundColor(AppPalette.ViewBackground);
				titleview.SetTextColor(AppPalette.ViewListEnabledText);
				titleview.Text = data.mDesc;
				titleview.Checked = (aPosition == mSelRow);

				// set the preview
				ImageView imageview = finalview.FindViewById<ImageView>(Resource.Id.preview);
				imageview.SetBackgroundColor(Color.White);

				SetItemPreview(imageview, data.mClass);

				return finalview;
			}

			private void SetItemPreview(ImageView aView, UInt16 aClass)
			{
				// Each preview is drawn into a fresh 100 by 50 graphics context every time a row
				// is shown.
				int width = 100; 
				int height = 50;
				
				GraphicsContextAndroid previewcontext = new GraphicsContextAndroid(width, height);
				
				// The stored UInt16 is cast back to the enum of the current feature type to look
				// up its default symbol, pen style or area style.
				switch (mFeatureType)
				{
				case Feature.FeatureType.ePoint:
					RenderUtils.DrawPointPreview(previewcontext, FeaturePoint.GetDefaultSymbol((PointFeatureClass)aClass), mLabelFont);
					break;
				case Feature.FeatureType.eLine:
					RenderUtils.DrawLinePreview(previewcontext, FeatureLine.GetDefaultPenStyle((LineFeatureClass)aClass), mLabelFont);
					break;
				case Feature.FeatureType.eArea:
					RenderUtils.DrawAreaPreview(previewcontext, FeatureArea.GetDefaultAreaStyle((AreaFeatureClass)aClass), mLabelFont);
					break;
                }
				
                // The bitmap is handed to the image view before the context is disposed.
                aView.SetImageBitmap(previewcontext.ToAndroidGraphicsBitmap());
				
				previewcontext.Dispose();
                previewcontext = null;
			}
		}

		/// <summary>
		/// One list row: the classification value returned through the callback and the description
		/// shown and sorted on.
		/// </summary>
		private struct ItemData : IComparable<ItemData>
		{
			public UInt16 mClass;
			public string mDesc;

			public ItemData(UInt16 aClass, string aDesc)
			{
				mClass = aClass;
				mDesc = aDesc;
			}

			public int CompareTo(ItemData value)
			{
				// Culture-sensitive comparison of descriptions; a null description sorts before
				// any non-null one.
				return String.Compare(mDesc, value.mDesc);
			}
		}
	}
}
