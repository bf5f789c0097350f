// Stand-in for Android.App.AlertDialog: a dialog of title, message, custom view, list items and up to three
// buttons (Buttons with their text; ids as Android's button1/2/3; items in a ListView select_dialog_listview).
// A button or item click calls the app's handler with its "which" and closes the dialog.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class AlertDialog : Dialog
	{
		const int cPositive = -1, cNegative = -2, cNeutral = -3;
		// Android's android:id/button1/2/3 (ResourceTable gives them their names).
		internal const int cButton1Id = 0x01020019, cButton2Id = 0x0102001a, cButton3Id = 0x0102001b;
		static readonly Dictionary<int, int> sButtonIds = new Dictionary<int, int> { { cPositive, cButton1Id }, { cNegative, cButton2Id }, { cNeutral, cButton3Id } };

		readonly Context mContext;
		View mView;

		AlertDialog(Context aContext) : base(aContext)
		{
			mContext = aContext;
		}

		public void SetView(View aView)
		{
			if (mView != null)
				mRoot.Children.Remove(mView);
			mView = aView;
			mRoot.AddView(aView);
		}

		void AddText(string aText)
		{
			if (aText != null)
				mRoot.AddView(new TextView(mContext) { Text = aText });
		}

		void AddClickable(TextView aView, int aWhich, EventHandler<DialogClickEventArgs> aHandler)
		{
			aView.Click += (aSender, aArgs) => Answer(aWhich, aHandler);
			mRoot.AddView(aView);
		}

		// A button or item was clicked: the dialog closes, then the app's handler hears aWhich.
		void Answer(int aWhich, EventHandler<DialogClickEventArgs> aHandler)
		{
			// Here the dialog is dismissed before the handler runs, whereas Android delivers the
			// click to the listener first and dismisses afterwards.
			Dismiss();
			aHandler?.Invoke(this, new DialogClickEventArgs(aWhich));
		}

		public const int cListId = 0x0102044e;

		class ItemAdapter : BaseAdapter<string>
		{
			readonly Context mContext;
			readonly string[] mItems;
			public ItemAdapter(Context aContext, string[] aItems) { mContext = aContext; mItems = aItems; }
			public override int Count { get { return mItems.Length; } }
			public override string this[int aPosition] { get { return mItems[aPosition]; } }
			public override long GetItemId(int aPosition) { return aPosition; }
			public override View GetView(int aPosition, View aConvertView, ViewGroup aParent) { return new TextView(mContext) { Text = mItems[aPosition] }; }
		}

		public class Builder : Java.Lang.Object
		{
			readonly Context mContext;
			bool mCancelable = true;
			string mTitle, mMessage;
			View mView;
			string[] mItems;
			EventHandler<DialogClickEventArgs> mItemHandler;
			readonly SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> mButtons = new SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

			public Builder(Context aContext)
			{
				mContext = aContext;
			}

			public Builder SetCancelable(bool aCancelable) { mCancelable = aCancelable; return this; }
			public Builder SetTitle(string aTitle) { mTitle = aTitle; return this; }
			public Builder SetMessage(string aMessage) { mMessage = aMessage; return this; }
			public Builder SetView(View aView) { mView = aView; return this; }

			public Builder SetItems(string[] aItems, EventHandler<DialogClickEventArgs> aHandler)
			{
				mItems = aItems;
				mItemHandler = aHandler;
				return this;
			}

			public Builder SetPositiveButton(string aText, EventHandler<DialogClickEventArgs> aHandler) { return SetButton(cPositive, aText, aHandler); }
			public Builder SetNegativeButton(string aText, EventHandler<DialogClickEventArgs> aHandler) { return SetButton(cNegative, aText, aHandler); }
			public Builder SetNeutralButton(string aText, EventHandler<DialogClickEventArgs> aHandler) { return SetButton(cNeutral, aText, aHandler); }

			Builder SetButton(int aWhich, string aText, EventHandler<DialogClickEventArgs> aHandler)
			{
				mButtons[aWhich] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(aText, aHandler);
				return this;
			}

			public AlertDialog Create()
			{
				AlertDialog lDialog = new AlertDialog(mContext);
				lDialog.SetCancelable(mCancelable);
				lDialog.AddText(mTitle);
				lDialog.AddText(mMessage);
				if (mView != null)
					lDialog.SetView(mView);
				if (mItems != null)
				{
					// As on Android, the items are the rows of a ListView (android:id/select_dialog_listview).
					ListView lList = new ListView(mContext) { Id = cListId, Adapter = new ItemAdapter(mContext, mItems) };
					lList.ItemClick += (aSender, aArgs) => lDialog.Answer(aArgs.Position, mItemHandler);
					lDialog.mRoot.AddView(lList);
				}
				foreach (KeyValuePair<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> lButton in mButtons)
					lDialog.AddClickable(new Button(mContext) { Text = lButton.Value.Key, Id = sButtonIds[lButton.Key] }, lButton.Key, lButton.Value.Value);
				return lDialog;
			}
		}
	}
}
