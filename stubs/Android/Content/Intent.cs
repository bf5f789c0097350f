// Stand-in for Android.Content.Intent: a request to another app; the host prints the intents the app starts.
using System.Collections.Generic;
using System.Text;

namespace Android.Content
{
	public partial class Intent : Java.Lang.Object
	{
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		readonly Dictionary<string, object> mExtras = new Dictionary<string, object>();

		public Intent(string aAction)
		{
			Action = aAction;
		}

		public string Action { get; set; }
		public string Type { get; set; }

		public static Intent CreateChooser(Intent aTarget, string aTitle)
		{
			Intent lChooser = new Intent(ActionChooser);
			lChooser.mExtras[ExtraIntent] = aTarget;
			lChooser.mExtras[ExtraTitle] = aTitle;
			return lChooser;
		}

		public Intent PutExtra(string aName, string[] aValue)
		{
			mExtras[aName] = aValue;
			return this;
		}

		public Intent SetType(string aType)
		{
			Type = aType;
			return this;
		}

		// As the receiving app sees it: action, data, type and every extra.
		public override string ToString()
		{
			StringBuilder lText = new StringBuilder("Intent { act=" + Action);
			if (Data != null)
				lText.Append(" dat=" + Data);
			if (Type != null)
				lText.Append(" typ=" + Type);
			// Android's Intent.toString only notes "(has extras)"; this stub lists every extra
			// with its value.
			foreach (KeyValuePair<string, object> lExtra in mExtras)
				lText.Append(" " + lExtra.Key + "=" + (lExtra.Value is string[] lArray ? "[" + string.Join(", ", lArray) + "]" : lExtra.Value));
			return lText.Append(" }").ToString();
		}
	}
}
