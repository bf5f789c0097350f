/*
 * An island area built from at least three points that takes its description and draw priority
 * from a parent area and draws only a highlight, and only while selected.
 */
using Android.Graphics;
using Java.Lang;
using WelvaZo.Core;

namespace WelvaZo.Core
{
    public class FeatureAreaIsland : FeatureArea
    {
        private byte mDrawPriority;
        private FeatureArea mParentArea;

        public FeatureAreaIsland(VectorOverlay aParent, FeatureArea aParentArea,
        PolyPoint aIslandPts)
            : base(aParent)
        {
            exc.Assert(aIslandPts.Count >= 3);

            // Priority is copied once here, so later changes to the parent's priority are not
            // seen, whereas the description is read from the parent on each call.
            mDrawPriority = aParentArea.GetDrawPriority();
            mParentArea = aParentArea;
            SetPoints(aIslandPts);
        }
        public override string GetOriginalDescription(){return mParentArea.GetOriginalDescription();}

        public override byte GetDrawPriority(){return mDrawPriority;}

        public override FeatureArea GetParentArea(){return mParentArea;}

        public override bool IsIsland(){return true;}

        public override void Render(IGraphicsContext aGC, LabelPlacer aLabelPlacer)
        {
            if(IsSelected())RenderHighlighted(aGC);
        }
    }
}
