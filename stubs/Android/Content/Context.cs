// Stand-in for Android.Content.Context: the app's environment: resources, assets, system services,
// storage folders (under the host's data folder) and starting other activities (recorded for the host).
using System.IO;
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
	}
}
