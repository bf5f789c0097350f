// Stand-in for Android.Util.TypedValue: converts a dimension in a unit to pixels.
namespace Android.Util
{
	internal static class TypedValue
	{
		public static float ApplyDimension(ComplexUnitType aUnit, float aValue, DisplayMetrics aMetrics)
		{
			switch (aUnit)
			{
				case ComplexUnitType.Dip: return aValue * aMetrics.Density;
				// Android scales sp with the user's font scale (ScaledDensity); this stub uses
				// Density.
				case ComplexUnitType.Sp: return aValue * aMetrics.Density;
				case ComplexUnitType.Pt: return aValue * aMetrics.Xdpi / 72f;
				case ComplexUnitType.In: return aValue * aMetrics.Xdpi;
				case ComplexUnitType.Mm: return aValue * aMetrics.Xdpi / 25.4f;
				default: return aValue;
			}
		}
	}
}
