/*
 * A list of feature areas that can merge all their native bounds into one rectangle and call
 * AddGmmidAttribute on each area in turn.
 */
using Java.Lang;
using WelvaZo.Core;

namespace WelvaZo.Core
{
    public class AreaList:ListEx<FeatureArea> 
    {
        public AreaList()
            : base()
        {
        }

        public AreaList(int aCapacity)
            : base(aCapacity)
        {
        }
        public Rectangle2Dd CalculateNativeBoundingRect()
        {
            // With no areas the default-constructed rectangle is returned; otherwise the first
            // area's bounds seed the result, so the default never enters the union.
            Rectangle2Dd result = new Rectangle2Dd();
            bool first = true;
            foreach (var item in this)
            {
                if (first)
                {
                    result = item.GetBoundsNative();
                    first = false;
                }
                else
                {
                    result.UnionWith(item.GetBoundsNative());
                }
            }
            return result;
        }

        public void AddGmmidAttributes()
        {
            foreach(var area in this)
            {
                area.AddGmmidAttribute();
            }
        }
    }
}
