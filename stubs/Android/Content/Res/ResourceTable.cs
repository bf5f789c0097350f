// Part of the Android resource stand-in (no Android counterpart): finds the app's Resource class through
// [assembly: ResourceDesigner], maps resource names and ids both ways, and reads the resource files
// (Resources/... and Assets/... next to the app assembly).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Content.Res
{
	internal static class ResourceTable
	{
		static readonly object sLock = new object();
		static Type sResourceType;
		static string sBaseDir;
		static readonly Dictionary<string, Dictionary<string, int>> sIds = new Dictionary<string, Dictionary<string, int>>();
		static readonly Dictionary<int, string> sNames = new Dictionary<int, string>();
		static readonly Dictionary<int, string> sStrings = new Dictionary<int, string>();
		static readonly Dictionary<string, XDocument> sLayouts = new Dictionary<string, XDocument>();
		static int sNextId = 0x7f200000;

		internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";

		// The app's Resource class (null until an assembly with [ResourceDesigner(IsApplication = true)] is loaded).
		internal static Type ResourceType
		{
			get
			{
				lock (sLock)
				{
					if (sResourceType == null)
					{
						foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
						{
							ResourceDesignerAttribute lAttr = lAssembly.GetCustomAttribute<ResourceDesignerAttribute>();
							if (lAttr != null && lAttr.IsApplication && lAssembly.GetType(lAttr.FullName) is Type lType)
							{
								sResourceType = lType;
								string lDir = string.IsNullOrEmpty(lAssembly.Location) ? null : Path.GetDirectoryName(lAssembly.Location);
								sBaseDir = lDir != null && Directory.Exists(Path.Combine(lDir, "Resources")) ? lDir : AppContext.BaseDirectory;
								Load();
								break;
							}
						}
					}
					return sResourceType;
				}
			}
		}

		// Reading ResourceType loads the tables (on first use).
		static void EnsureLoaded()
		{
			_ = ResourceType;
		}

		internal static string BaseDir
		{
			get { return ResourceType != null ? sBaseDir : AppContext.BaseDirectory; }
		}

		// Reads the int constants of Resource.Id/Layout/Drawable/String/... and gives every string in
		// values/strings.xml an id (its Resource.String constant if there is one).
		static void Load()
		{
			foreach (Type lNested in sResourceType.GetNestedTypes())
			{
				string lKind = lNested.Name.ToLowerInvariant();
				foreach (FieldInfo lField in lNested.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					if (lField.FieldType == typeof(int))
						Add(lKind, lField.Name, (int)lField.GetValue(null));
				}
			}
			// Android's own ids of the AlertDialog buttons and item list.
			Add("id", "button1", global::Android.App.AlertDialog.cButton1Id);
			Add("id", "button2", global::Android.App.AlertDialog.cButton2Id);
			Add("id", "button3", global::Android.App.AlertDialog.cButton3Id);
			Add("id", "select_dialog_listview", global::Android.App.AlertDialog.cListId);
			string lFile = Path.Combine(sBaseDir, "Resources", "values", "strings.xml");
			if (!File.Exists(lFile))
				return;
			foreach (XElement lString in XDocument.Load(lFile).Root.Elements("string"))
			{
				string lName = (string)lString.Attribute("name");
				int lId = GetId("string", lName, true);
				sStrings[lId] = Unescape(lString.Value);
			}
		}

		static void Add(string aKind, string aName, int aId)
		{
			if (!sIds.TryGetValue(aKind, out Dictionary<string, int> lMap))
				sIds[aKind] = lMap = new Dictionary<string, int>();
			lMap[aName] = aId;
			sNames[aId] = aName;
		}

		// Id of a resource by kind ("id", "layout", "drawable", "string") and name; 0 when unknown,
		// unless aCreate (an "@+id/..." in a layout) asks for a new one.
		internal static int GetId(string aKind, string aName, bool aCreate = false)
		{
			EnsureLoaded();
			lock (sLock)
			{
				if (sIds.TryGetValue(aKind, out Dictionary<string, int> lMap) && lMap.TryGetValue(aName, out int lId))
					return lId;
				if (!aCreate)
					return 0;
				Add(aKind, aName, ++sNextId);
				return sNextId;
			}
		}

		internal static string GetName(int aId)
		{
			EnsureLoaded();
			lock (sLock)
			{
				return sNames.TryGetValue(aId, out string lName) ? lName : null;
			}
		}

		internal static string GetString(int aId)
		{
			EnsureLoaded();
			lock (sLock)
			{
				return sStrings.TryGetValue(aId, out string lText) ? lText : null;
			}
		}

		// Android's string resource escapes: surrounding quotes, \n, \t, \', \".
		static string Unescape(string aText)
		{
			string lText = aText.Trim();
			if (lText.Length >= 2 && lText[0] == '"' && lText[lText.Length - 1] == '"')
				lText = lText.Substring(1, lText.Length - 2);
			return lText.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@").Replace("\\?", "?");
		}

		// The file of a layout/drawable resource id: Resources/<kind>*/<name>.* .
		internal static string FindFile(int aId)
		{
			string lName = GetName(aId);
			string lRoot = Path.Combine(BaseDir, "Resources");
			if (lName == null || !Directory.Exists(lRoot))
				return null;
			foreach (string lKind in new[] { "layout", "drawable", "mipmap", "raw" })
			{
				if (GetId(lKind, lName) != aId)
					continue;
				foreach (string lDir in Directory.GetDirectories(lRoot, lKind + "*").OrderBy(aDir => aDir.Length))
				{
					string lFile = Directory.GetFiles(lDir, lName + ".*").FirstOrDefault();
					if (lFile != null)
						return lFile;
				}
			}
			return null;
		}

		// FindFile, or NotFoundException when the id has no file.
		internal static string GetFile(int aId)
		{
			return FindFile(aId) ?? throw new Resources.NotFoundException("Resource ID #0x" + aId.ToString("x"));
		}

		internal static XDocument GetLayout(int aId)
		{
			string lFile = GetFile(aId);
			lock (sLock)
			{
				if (!sLayouts.TryGetValue(lFile, out XDocument lDoc))
					sLayouts[lFile] = lDoc = XDocument.Load(lFile);
				return lDoc;
			}
		}

		// "@+id/name", "@id/name", "@layout/name", "@drawable/name", "@string/name" → id (0 if not a reference).
		internal static int ParseReference(string aValue)
		{
			if (aValue == null || !aValue.StartsWith("@"))
				return 0;
			bool lCreate = aValue.StartsWith("@+");
			string[] lParts = aValue.Substring(lCreate ? 2 : 1).Split('/');
			return lParts.Length == 2 ? GetId(lParts[0], lParts[1], lCreate) : 0;
		}
	}
}
