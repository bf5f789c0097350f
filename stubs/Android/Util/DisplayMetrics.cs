// Stand-in for Android.Util.DisplayMetrics: the window's size and density (the host sets them).
using System.Globalization;

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 1920;
		public float Density { get; set; } = 2f;
		public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Xhigh;
		public float Xdpi { get; set; } = 320f;

		// A dimension as layouts write it ("12dp", "14sp", "3pt", "5px") in pixels.
		internal float ToPixels(string aDimension)
		{
			string lText = aDimension.Trim();
			int lUnitAt = lText.Length;
			while (lUnitAt > 0 && char.IsLetter(lText[lUnitAt - 1]))
				lUnitAt--;
			float lValue = float.Parse(lText.Substring(0, lUnitAt), CultureInfo.InvariantCulture);
			return TypedValue.ApplyDimension(lText.Substring(lUnitAt) switch
			{
				"dp" or "dip" => ComplexUnitType.Dip,
				"sp" => ComplexUnitType.Sp,
				"pt" => ComplexUnitType.Pt,
				"in" => ComplexUnitType.In,
				"mm" => ComplexUnitType.Mm,
				_ => ComplexUnitType.Px
			}, lValue, this);
		}
	}
}
