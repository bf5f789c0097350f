// Stand-in for Java.Util.UUID: a 128-bit identifier such as a Bluetooth service id.
namespace Java.Util
{
	public sealed class UUID : Java.Lang.Object
	{
		private readonly System.Guid mGuid;

		private UUID(System.Guid aGuid)
		{
			mGuid = aGuid;
		}

		public static UUID FromString(string aName)
		{
			return new UUID(System.Guid.Parse(aName));
		}

		public override string ToString()
		{
			return mGuid.ToString("D");
		}
	}
}
