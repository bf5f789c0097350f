using System;
using System.IO;
using WelvaZo.AndroidHost;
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

		public AppSession(string aOpenFile = null)
		{
			DataDir = Path.Combine(Path.GetTempPath(), "wz-test-" + Guid.NewGuid().ToString("N"));
			Host = new PhoneHost(DataDir, 720, 1280, mOut);
			Host.Launch(aOpenFile);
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
