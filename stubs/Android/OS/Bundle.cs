// Stand-in for Android.OS.Bundle: a map of named values.
using System.Collections.Generic;

namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

		public void PutString(string aKey, string aValue)
		{
			mValues[aKey] = aValue;
		}

		internal string GetString(string aKey)
		{
			return mValues.TryGetValue(aKey, out object lValue) ? lValue as string : null;
		}
	}
}
