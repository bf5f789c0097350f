using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using WelvaZo.AndroidHost;
using WelvaZo.Core;
using Xunit;

// The app keeps its state in singletons (MainActivity.Instance, Map.Instance, the UI looper), as on a phone:
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelvaZo.Tests
{
	/// <summary>
	/// The app started by the host program on a fresh data folder, driven with the host's own commands.
	/// </summary>
	public sealed class AppSession : IDisposable
	{
		private readonly StringWriter mOut = new StringWriter();

		// No test reaches past this machine: requests to any other host go to a closed port on 127.0.0.1,
		// unless a test points them at its own server.
		[ModuleInitializer]
		internal static void KeepRequestsOnThisMachine()
		{
			WebRequest.DefaultWebProxy = HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9", true);
		}

		public AppSession(string aOpenFile = null, string aDataDir = null)
		{
			// Each session is a new process of the app: its singletons (the map, its settings, the licence
			// cache, the global projection) start afresh.
			SetStatic(typeof(Map), "mInstance", null);
			SetStatic(typeof(Map), "smConfiguration", new Configuration());
			SetStatic(typeof(Map), "smCoordinateMapper", new CoordinateMapper());
			SetStatic(typeof(Map), "smUsageTracker", new UsageTracker());
			FieldInfo lCache = SetStatic(typeof(ProModule), "mLicenseInfoCache", null);
			lCache.SetValue(null, Activator.CreateInstance(lCache.FieldType, true));
			SetStatic(typeof(CoordinateTransforms), "mGlobalProjection", null);
			SetStatic(typeof(CoordinateTransforms), "mGlobalProjectionSetByOverlayLoad", false);
			SetStatic(typeof(LicenseUtils), "mCurrentVersion", "");
			DataDir = aDataDir ?? Path.Combine(Path.GetTempPath(), "wz-test-" + Guid.NewGuid().ToString("N"));
			Host = new PhoneHost(DataDir, 720, 1280, mOut);
			Host.Launch(aOpenFile);
		}

		private static FieldInfo SetStatic(Type aType, string aName, object aValue)
		{
			FieldInfo lField = aType.GetField(aName, BindingFlags.NonPublic | BindingFlags.Static);
			lField.SetValue(null, aValue);
			return lField;
		}

		public string DataDir { get; }

		public PhoneHost Host { get; }

		// Runs the commands, one a line, and returns what the host printed for them.
		public string Run(params string[] aCommands)
		{
			mOut.GetStringBuilder().Clear();
			foreach (string lCommand in aCommands)
			{
				Host.Execute(lCommand);
			}
			return mOut.ToString();
		}

		public void Dispose()
		{
			Host.Quit();
			// The process ends with its threads: the map's auto save thread stops.
			Map.Instance?.EnableAutoSave(false);
			try
			{
				Directory.Delete(DataDir, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
