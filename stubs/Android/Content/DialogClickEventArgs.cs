// Stand-in for Android.Content.DialogClickEventArgs: which dialog button or list item was clicked.
using System;

namespace Android.Content
{
	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int aWhich)
		{
			Which = aWhich;
		}

		public int Which { get; }
	}
}
