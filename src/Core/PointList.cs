namespace WelvaZo.Core
{
	// subclass of List for storing FeaturePoints
	public class PointList : ListEx<FeaturePoint>
	{

		public PointList() : base()
		{
		}

		public PointList(int aCapacity)
			: base(aCapacity)
		{
		}

		// iterate over all points in list and return their collective bounding rectangle in native space
		public Rectangle2Dd CalculateNativeBoundingRect()
		{
			// An empty list returns a default-constructed rectangle, not a union of nothing.
			Rectangle2Dd bbox = new Rectangle2Dd();
			bool first = true;

			foreach (FeaturePoint curPoint in this)
			{
				// The first point seeds the box so the default rectangle never takes part in the
				// union.
				if (first)
				{
					bbox = curPoint.GetBoundsNative();
					first = false;
				}
				else
				{
					bbox.UnionWith(curPoint.GetBoundsNative());
				}
			}
			return bbox;
		}

		// add GMMID attribute to all points in list
		public void AddGmmidAttributes()
		{
			// Each point tags itself; this list adds no check for points already tagged.
			foreach (FeaturePoint curPoint in this)
			{
				curPoint.AddGmmidAttribute();
			}
		}		

	} 
} 
