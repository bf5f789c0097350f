// Stand-in for Android.Views.LayoutInflater: builds views from the app's layout XML (Resources/layout/<name>.xml).
// An element names an Android widget (Button, ListView, ...) or an app class by its full name (created
// through its (Context, IAttributeSet) constructor); android:id="@+id/x" gives the app's Resource.Id.x.
// It reads what the app's layouts use: layout_width/height, id and (LinearLayout) orientation.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		sealed class XmlAttributeSet : IAttributeSet
		{
			readonly XAttribute[] mAttributes;

			public XmlAttributeSet(XElement aElement) { mAttributes = aElement.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray(); }

			public int AttributeCount { get { return mAttributes.Length; } }
			public string GetAttributeName(int aIndex) { return mAttributes[aIndex].Name.LocalName; }
			public string GetAttributeValue(int aIndex) { return mAttributes[aIndex].Value; }
		}

		static readonly System.Collections.Generic.Dictionary<string, Type> sAppTypes = new System.Collections.Generic.Dictionary<string, Type>();
		readonly Context mContext;

		internal LayoutInflater(Context aContext)
		{
			mContext = aContext;
		}

		public View Inflate(int aResource, ViewGroup aRoot)
		{
			return Inflate(aResource, aRoot, aRoot != null);
		}

		public View Inflate(int aResource, ViewGroup aRoot, bool aAttachToRoot)
		{
			View lView = Build(ResourceTable.GetLayout(aResource).Root);
			if (aRoot != null && aAttachToRoot)
			{
				aRoot.AddView(lView);
				return aRoot;
			}
			return lView;
		}

		View Build(XElement aElement)
		{
			Type lType = FindType(aElement.Name.LocalName);
			IAttributeSet lAttrs = new XmlAttributeSet(aElement);
			BindingFlags lFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			View lView = (View)lType.GetConstructor(lFlags, null, new[] { typeof(Context), typeof(IAttributeSet) }, null).Invoke(new object[] { mContext, lAttrs });
			DisplayMetrics lMetrics = Resources.System.DisplayMetrics;
			// Every view gets MarginLayoutParams whatever its parent is; Android has the parent
			// generate them, and a root inflated with a null aRoot gets none.
			lView.LayoutParameters = new ViewGroup.MarginLayoutParams(
				Dimension((string)aElement.Attribute(ResourceTable.Android + "layout_width"), lMetrics),
				Dimension((string)aElement.Attribute(ResourceTable.Android + "layout_height"), lMetrics));
			foreach (XAttribute lAttr in aElement.Attributes().Where(a => a.Name.Namespace == ResourceTable.Android))
				lView.ApplyAttribute(lAttr.Name.LocalName, lAttr.Value);
			if (lView is ViewGroup lGroup)
			{
				foreach (XElement lChild in aElement.Elements())
					lGroup.AddChild(Build(lChild));
			}
			return lView;
		}

		static int Dimension(string aValue, DisplayMetrics aMetrics)
		{
			if (aValue == "wrap_content")
				return ViewGroup.LayoutParams.WrapContent;
			if (aValue == "match_parent")
				return ViewGroup.LayoutParams.MatchParent;
			return (int)Math.Round(aMetrics.ToPixels(aValue));
		}

		// An element name → the view class: an app class by full name (nested classes with '.' too),
		// else Android.Widget/Views.
		static Type FindType(string aName)
		{
			Assembly lOwn = typeof(View).Assembly;
			if (aName.Contains('.'))
			{
				lock (sAppTypes)
				{
					if (sAppTypes.TryGetValue(aName, out Type lKnown))
						return lKnown;
					foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
					{
						Type[] lTypes;
						try
						{
							lTypes = lAssembly.GetTypes();
						}
						catch (ReflectionTypeLoadException e)
						{
							lTypes = e.Types.Where(t => t != null).ToArray();
						}
						// Names match case-insensitively here, unlike Android, where class names
						// in layouts are case-sensitive.
						Type lType = lTypes.FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && string.Equals(t.FullName.Replace('+', '.'), aName, StringComparison.OrdinalIgnoreCase));
						if (lType != null)
							return sAppTypes[aName] = lType;
					}
				}
			}
			foreach (string lNamespace in new[] { "Android.Widget.", "Android.Views." })
			{
				Type lType = lOwn.GetType(lNamespace + aName);
				if (lType != null && typeof(View).IsAssignableFrom(lType))
					return lType;
			}
			// Android's inflater throws InflateException for an unknown class instead.
			throw new InvalidOperationException("No view class " + aName);
		}
	}
}
