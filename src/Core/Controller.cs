namespace WelvaZo.Core
{
	/// <summary>
	/// Base class of the map controllers; the Map activates one at a time and passes it taps
	/// and the post-draw step.
	/// </summary>
	public abstract class Controller
	{
		protected bool mActive;

		public virtual void Activate()
		{
			mActive = true;
		}

		public virtual void Deactivate()
		{
			mActive = false;
		}

		public virtual void OnSingleTap(Point2Di aScreenPos)
		{
		}

		public virtual void OnDoubleTap(Point2Di aScreenPos)
		{
		}

		public virtual void PostDraw(IGraphicsContext aGC)
		{
		}
	}
}
