namespace WelvaZo.Core
{
	/// <summary>
	/// Analytics service used by UsageTracker; implemented per platform.
	/// </summary>
	public interface IGoogleAnalytics
	{
		void Enable(bool aEnabled);
		void ReportEvent(string aCategory, string aAction, string aLabel);
	}
}
