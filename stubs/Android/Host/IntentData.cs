// Part of the Android stand-in, kept apart from the Intent file: an Intent's data address and its
// string and Uri extras, and the actions the app sends to other apps (view, pick a file, save a copy).
using System.Collections.Generic;

namespace Android.Content
{
	public partial class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraStream = "android.intent.extra.STREAM";

		public Android.Net.Uri Data { get; set; }

		public Intent SetData(Android.Net.Uri aData)
		{
			Data = aData;
			return this;
		}

		public Intent PutExtra(string aName, string aValue)
		{
			mExtras[aName] = aValue;
			return this;
		}

		public Intent PutExtra(string aName, Java.Lang.Object aValue)
		{
			mExtras[aName] = aValue;
			return this;
		}
	}
}
