/*
 * Moves a draggable popup with the finger and keeps its offset between gestures. A drag starts
 * only on a Down that passes the popup's DragHitTest. Each Move then sends the new offset to the
 * popup, and Up ends the drag.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;


namespace WelvaZo.Droid
    {
    public class PopupWindowDragListener : Java.Lang.Object, View.IOnTouchListener
        {
        #region Fields...

        private DraggablePopupWindow mPopup;
        private bool mDragging;
        private int mPanStartX;
        private int mPanStartY;
        /// <summary>
        /// mPanDelta holds the popup's current offset, and mPanStart holds the raw touch point
        /// minus that offset.
        /// </summary>
        private int mPanDeltaX;
        private int mPanDeltaY;

        #endregion


        public PopupWindowDragListener(DraggablePopupWindow aPopup)
            {
            mPopup = aPopup;
            mDragging = false;
            mPanStartX = 0;
            mPanStartY = 0;
            mPanDeltaX = 0;
            mPanDeltaY = 0;
            }

        
        /// <summary>
        /// Seeds the offset so the first drag continues from where the popup was placed.
        /// </summary>
        public void SetInitialPosition(int aX, int aY)
            {
            mPanDeltaX = aX;
            mPanDeltaY = aY;
            }

        
        public bool OnTouch(View aView, MotionEvent aMotionEvent)
            {
            switch (aMotionEvent.Action)
                {
                case MotionEventActions.Down:
                    {
                    mDragging = mPopup.DragHitTest(aMotionEvent.RawX, aMotionEvent.RawY);
                    if (mDragging)
                        {
                        // With offset 50 and a touch at 200, start becomes 150; a move to 230
                        // gives offset 80, so the popup follows the finger by 30.
                        mPanStartX = (int)aMotionEvent.RawX - mPanDeltaX;
                        mPanStartY = (int)aMotionEvent.RawY - mPanDeltaY;
                        }
                    break;
                    }
                case MotionEventActions.Move:
                    {
                    if (mDragging)
                        {
                        mPanDeltaX = (int)aMotionEvent.RawX - mPanStartX;
                        mPanDeltaY = (int)aMotionEvent.RawY - mPanStartY;

                        mPopup.Update(mPanDeltaX, mPanDeltaY, -1, -1);
                        }
                    break;
                    }
                case MotionEventActions.Up:
                    {
                    mDragging = false;
                    break;
                    }
                }

            // Returning false leaves the event unconsumed.
            return false;
            }
        }
    }
