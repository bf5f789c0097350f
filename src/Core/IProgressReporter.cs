namespace WelvaZo.Core
{
	/// <summary>
	/// Progress display for long tasks; the platform supplies it through IPlatformCallback.
	/// </summary>
	public interface IProgressReporter
	{
		void SetTitle(string aTitle);
		void SetRange(long aMin, long aMax);
		void SetProgress(long aProgress);
		void IncrementProgress(long aIncrement);
		bool IsCancelRequested();
		void Close();
	}
}
