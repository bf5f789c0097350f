// Stand-in for Android.Content.Context: the app's environment: resources, assets, system services,
// storage folders (under the host's data folder), starting other activities (recorded for the host) and
// the permissions granted to the app (the manifest's at start; the host changes them as the phone's user does).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";
		public const string LayoutInflaterService = "layout_inflater";
		public const string SensorService = "sensor";

		static readonly AssetManager sAssets = new AssetManager();
		static readonly ContentResolver sContentResolver = new ContentResolver();
		static readonly InputMethodManager sInputMethodManager = new InputMethodManager();
		LayoutInflater mInflater;
		HashSet<string> mGrantedPermissions;

		public virtual Resources Resources { get { return Resources.System; } }
		public virtual AssetManager Assets { get { return sAssets; } }
		public virtual ContentResolver ContentResolver { get { return sContentResolver; } }
		public virtual string PackageName { get { return Host.PackageName; } }

		public virtual Java.Lang.Object GetSystemService(string aName)
		{
			switch (aName)
			{
				case LayoutInflaterService:
					return mInflater ?? (mInflater = new LayoutInflater(this));
				case InputMethodService:
					return sInputMethodManager;
				case SensorService:
					return Android.Hardware.SensorManager.Instance;
				default:
					return null;
			}
		}

		// The app-specific folders on "external storage" (one volume), created as Android does.
		public virtual Java.IO.File[] GetExternalFilesDirs(string aType)
		{
			string lDir = Path.Combine(Host.DataDir, "external", "Android", "data", PackageName, "files");
			if (aType != null)
				lDir = Path.Combine(lDir, aType);
			Directory.CreateDirectory(lDir);
			return new[] { new Java.IO.File(lDir) };
		}

		// Another app is asked to act: the host prints the intent.
		public virtual void StartActivity(Intent aIntent)
		{
			Host.OnStartActivity(aIntent, -1);
		}

		public virtual Permission CheckSelfPermission(string aPermission)
		{
			return GrantedPermissions.Contains(aPermission) ? Permission.Granted : Permission.Denied;
		}

		// Host hook: the phone's user allows or denies aPermission in the phone's settings.
		public void HostSetPermission(string aPermission, bool aGranted)
		{
			if (aGranted)
				GrantedPermissions.Add(aPermission);
			else
				GrantedPermissions.Remove(aPermission);
		}

		// The <uses-permission> names of the app's AndroidManifest.xml (next to the app), granted at install.
		HashSet<string> GrantedPermissions
		{
			get
			{
				if (mGrantedPermissions == null)
				{
					string lFile = Path.Combine(ResourceTable.BaseDir, "AndroidManifest.xml");
					mGrantedPermissions = File.Exists(lFile)
						? XDocument.Load(lFile).Root.Elements("uses-permission").Select(aElement => (string)aElement.Attribute(ResourceTable.Android + "name")).ToHashSet()
						: new HashSet<string>();
				}
				return mGrantedPermissions;
			}
		}
	}
}
