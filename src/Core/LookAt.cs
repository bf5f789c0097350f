namespace WelvaZo.Core
{
	/// <summary>
	/// Camera view stored with a vertex: heading and pitch in degrees and a time.
	/// </summary>
	public struct LookAt
	{
		public float mCamHeading;
		public float mCamPitch;
		public uint mTime;

		// bytes taken in a package file
		public static int SizeOf()
		{
			return 12;
		}
	}
}
