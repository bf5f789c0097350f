/*
 * Vector overlay created from a description and projection, whose Load always reports success and
 * whose Unload does nothing.
 */
namespace WelvaZo.Core
{
    public class UserFeaturesOverlay : VectorOverlay
    {
        public UserFeaturesOverlay(string aDescription, Projection aProj) : base("")
        {
            this.SetDescription(aDescription);
            this.SetNativeProjection(aProj);
        }

        public override bool Load()
        {
            return true;
        }

        public override void Unload()
        {
        }

    }
}
