// Stand-in for Android.Views.LayoutInflater: builds views from the app's layout XML (Resources/layout/<name>.xml).
// An element names an Android widget (Button, ListView, ...) or an app class by its full name (created
// through its (Context, IAttributeSet) constructor); android:id="@+id/x" gives the app's Resource.Id.x.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;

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
			XElement lElement = ResourceTable.GetLayout(aResource).Root;
			if (lElement.Name.LocalName == "merge")
			{
				foreach (XElement lChild in lElement.Elements())
					AddTo(aRoot, lChild);
				aRoot.RequestLayout();
				return aRoot;
			}
			View lView = Build(lElement);
			if (aRoot != null && aAttachToRoot)
			{
				aRoot.AddView(lView);
				return aRoot;
			}
			return lView;
		}

		void AddTo(ViewGroup aParent, XElement aElement)
		{
			if (aElement.Name.LocalName == "merge")
			{
				foreach (XElement lChild in aElement.Elements())
					AddTo(aParent, lChild);
			}
			else if (aElement.Name.LocalName != "requestFocus")
				aParent.AddChild(Build(aElement));
		}

		View Build(XElement aElement)
		{
			if (aElement.Name.LocalName == "include")
			{
				View lIncluded = Inflate(ResourceTable.ParseReference((string)aElement.Attribute("layout")), null, false);
				string lId = (string)aElement.Attribute(ResourceTable.Android + "id");
				if (lId != null)
					lIncluded.Id = ResourceTable.ParseReference(lId);
				return lIncluded;
			}
			Type lType = FindType(aElement.Name.LocalName == "view" ? (string)aElement.Attribute("class") : aElement.Name.LocalName, aElement.HasElements);
			IAttributeSet lAttrs = new XmlAttributeSet(aElement);
			BindingFlags lFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			ConstructorInfo lCtor = lType.GetConstructor(lFlags, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
			View lView = lCtor != null ? (View)lCtor.Invoke(new object[] { mContext, lAttrs }) : (View)lType.GetConstructor(lFlags, null, new[] { typeof(Context) }, null).Invoke(new object[] { mContext });
			DisplayMetrics lMetrics = Resources.System.DisplayMetrics;
			lView.LayoutParameters = new ViewGroup.MarginLayoutParams(
				Dimension((string)aElement.Attribute(ResourceTable.Android + "layout_width"), lMetrics),
				Dimension((string)aElement.Attribute(ResourceTable.Android + "layout_height"), lMetrics));
			foreach (XAttribute lAttr in aElement.Attributes().Where(a => a.Name.Namespace == ResourceTable.Android))
				lView.ApplyAttribute(lAttr.Name.LocalName, lAttr.Value);
			if (lView is ViewGroup lGroup)
			{
				foreach (XElement lChild in aElement.Elements())
					AddTo(lGroup, lChild);
			}
			return lView;
		}

		static int Dimension(string aValue, DisplayMetrics aMetrics)
		{
			if (aValue == null || aValue == "wrap_content")
				return ViewGroup.LayoutParams.WrapContent;
			if (aValue == "match_parent" || aValue == "fill_parent")
				return ViewGroup.LayoutParams.MatchParent;
			return (int)Math.Round(aMetrics.ToPixels(aValue));
		}

		// An element name → the view class: an app class by full name (nested classes with '.' too),
		// else Android.Widget/Views/Webkit; a name the stand-in lacks becomes a FrameLayout (with
		// children) or a TextView.
		static Type FindType(string aName, bool aHasChildren)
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
						Type lType = lTypes.FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && string.Equals(t.FullName.Replace('+', '.'), aName, StringComparison.OrdinalIgnoreCase));
						if (lType != null)
							return sAppTypes[aName] = lType;
					}
				}
			}
			foreach (string lNamespace in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." })
			{
				Type lType = lOwn.GetType(lNamespace + aName);
				if (lType != null && typeof(View).IsAssignableFrom(lType))
					return lType;
			}
			return aHasChildren ? typeof(FrameLayout) : typeof(TextView);
		}

		// The text of a "@string/x" reference, or the literal text.
		internal static string ResolveText(string aValue)
		{
			int lId = aValue.StartsWith("@string/") ? ResourceTable.ParseReference(aValue) : 0;
			return lId != 0 ? ResourceTable.GetString(lId) : aValue;
		}
	}
}
