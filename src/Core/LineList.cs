/*
 * Holds line features and offers two whole-list operations: one merged native bounding rectangle,
 * and a pass asking each line to add its Gmmid attribute.
 */
namespace WelvaZo.Core
{
	public class LineList : ListEx<FeatureLine>
	{
		// Constructor/destructor
		public LineList() : base() { }
		public LineList(int aCapacity) : base(aCapacity) { }

		// Methods
		public Rectangle2Dd CalculateNativeBoundingRect()
		{
			// Return union of feature rectangles
			Rectangle2Dd rect = new Rectangle2Dd();
			// The first line seeds the rectangle so the default one is never unioned in; an empty
			// list returns the default rectangle.
			bool firstTime = true;
			foreach (FeatureLine f in this)
			{
				if (firstTime)
				{
					rect = f.GetBoundsNative();
					firstTime = false;
				}
				else
				{
					rect.UnionWith(f.GetBoundsNative());
				}
			}

			return rect;
		} // CalculateNativeBoundingRect()
		public void AddGmmidAttributes()
		{
			foreach (FeatureLine line in this)
			{
				line.AddGmmidAttribute();
			}
		} // AddGmmidAttributes()
	} // class LineList
} // namespace WelvaZo.Core
