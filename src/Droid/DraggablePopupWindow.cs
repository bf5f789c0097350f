using Android.Content;
using Android.Views;
using Android.Widget;

namespace WelvaZo.Droid
{
    /// <summary>
    /// Popup base that can be dragged by touch and, when shown with ShowAutoCentered, re-centres
    /// vertically while the soft keyboard is up.
    /// </summary>
    public abstract class DraggablePopupWindow : PopupWindow
    {
        private View mParentView;

        private PopupWindowDragListener mDragListener;

        public DraggablePopupWindow() : base(MainActivity.Instance)
        {
            mDragListener = new PopupWindowDragListener(this);
            SetTouchInterceptor(mDragListener);
        }

        /// <summary>
        /// Subclasses decide which touch points start a drag.
        /// </summary>
        abstract public bool DragHitTest(float aX, float aY);

        public void ShowAutoCentered(View aParentView)
        {
            // Spin-up a layout tracer to track keyboard arrival and departure.
            mParentView = aParentView;
            // The handler stays attached until Dismiss. Calling ShowAutoCentered again without
            // dismissing adds it a second time.
            mParentView.ViewTreeObserver.GlobalLayout += OnGlobalLayout;

            // Calculate the initial position
            int windowHeight = mParentView.Resources.DisplayMetrics.HeightPixels;
            // Measure(0, 0) uses unspecified specs, so the height is the content's natural size.
            ContentView.Measure(0, 0);
            int contentHeight = ContentView.MeasuredHeight;

            int x = 0;
            // Centres vertically. For example, a 1920 px display and 600 px content give y = 660.
            int y = (windowHeight - contentHeight) / 2;

            // Set the initial position for the drag listener
            mDragListener.SetInitialPosition(x, y);

            base.ShowAtLocation(mParentView, Android.Views.GravityFlags.Top | Android.Views.GravityFlags.CenterHorizontal, x, y);
        }

        /// <summary>
        /// Every way of placing the popup goes through the drag listener, so a drag always starts
        /// from the current position.
        /// </summary>
        public override void ShowAtLocation(View aParent, GravityFlags aGravity, int aX, int aY)
        {
            // Set the initial position for the drag listener
            mDragListener.SetInitialPosition(aX, aY);

            base.ShowAtLocation(aParent, aGravity, aX, aY);
        }

        public override void Update(int aX, int aY, int aWidth, int aHeight)
        {
            // Set the initial position for the drag listener
            mDragListener.SetInitialPosition(aX, aY);

            base.Update(aX, aY, aWidth, aHeight);
        }

        public override void Dismiss()
        {
            if (mParentView != null)
            {
                mParentView.ViewTreeObserver.GlobalLayout -= OnGlobalLayout;
            }

            base.Dismiss();
        }

        /// <summary>
        /// This callback is invoked any time the parent view is laid out.
        /// 
        /// It can be used to detect the arrival and departure of the keyboard.
        /// </summary>
        void OnGlobalLayout(object aSender, System.EventArgs aArgs)
        {
            if (mParentView != null)
            {
                // Only acts while the keyboard is up. When it hides, the popup stays where it was
                // last moved.
                if (IsKeyboardShowing())
                {
                    // Calculate the height of the visible window
                    Android.Graphics.Rect screen = new Android.Graphics.Rect();
                    mParentView.GetWindowVisibleDisplayFrame(screen);
                    int windowHeight = screen.Height();

                    // Calculate the height of the content
                    ContentView.Measure(0, 0);
                    int contentHeight = ContentView.MeasuredHeight;

                    int x = 0;
                    int y = (windowHeight - contentHeight) / 2;

                    // Update the y position - the x we will leave alone and leave
                    // the widht and height unchanged.
                    Update(x, y, -1, -1);
                }
            }
        }

        private bool IsKeyboardShowing()
        {
            bool showing = false;

            if (mParentView != null)
            {
                Android.Graphics.Rect screen = new Android.Graphics.Rect();
                mParentView.GetWindowVisibleDisplayFrame(screen);

                int root_bottom = mParentView.RootView.Height;

                // The keyboard counts as showing when more than 15% of the root height is hidden.
                // For example, with a 2000 px root, the visible bottom must be under 1700.
                if ((root_bottom - screen.Bottom) > (0.15 * root_bottom))
                {
                    showing = true;
                }
            }

            return showing;
        }
    }
}
