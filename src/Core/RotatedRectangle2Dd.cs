/*
 * Holds a rectangle as four independent corner points, so it can describe a rotated shape. It is
 * built from an axis-aligned rectangle or copied from another instance. Offset moves it, and
 * GetBounds reduces it back to an axis-aligned box.
 */
using System;


namespace WelvaZo.Core
{
    public class RotatedRectangle2Dd
    {
        public Point2Dd ll;
        public Point2Dd lr;
        public Point2Dd ul;
        public Point2Dd ur;

        public RotatedRectangle2Dd()
        {
            ll = new Point2Dd(0, 0);
            lr = new Point2Dd(0, 0);
            ul = new Point2Dd(0, 0);
            ur = new Point2Dd(0, 0);
        }

        public RotatedRectangle2Dd(RotatedRectangle2Dd aRect)
        {
            // Point2Dd is a struct, so these assignments copy the corners.
            ll = aRect.ll;
            lr = aRect.lr;
            ul = aRect.ul;
            ur = aRect.ur;
        }

        public RotatedRectangle2Dd(Rectangle2Dd aRect)
        {
            // The corners come from the rectangle's edges: ll is (Left, Bottom), lr is (Right,
            // Bottom), ul is (Left, Top) and ur is (Right, Top).
            ll = new Point2Dd(aRect.Left, aRect.Bottom);
            lr = new Point2Dd(aRect.Right, aRect.Bottom);
            ul = new Point2Dd(aRect.Left, aRect.Top);
            ur = new Point2Dd(aRect.Right, aRect.Top);
        }

        public Rectangle2Dd GetBounds()
        {
            // Min and max start from ll and then take in the other three corners. With ll (0,1),
            // lr (1,0), ul (1,2) and ur (2,1), the result spans x 0 to 2 and y 0 to 2.
            double minX = ll.X;
            double maxX = minX;
            double minY = ll.Y;
            double maxY = minY;

            Point2Dd[] pointList = new Point2Dd[] { lr, ul, ur };
            for (int index = 0; index < pointList.Length; index++)
            {
                minX = Math.Min(pointList[index].X, minX);
                maxX = Math.Max(pointList[index].X, maxX);
                minY = Math.Min(pointList[index].Y, minY);
                maxY = Math.Max(pointList[index].Y, maxY);
            }

            return new Rectangle2Dd(minX, minY, maxX, maxY);
        }

        public void Offset(double aDX, double aDY)
        {
            // Adding the same amount to every corner moves the shape without changing its
            // orientation, so GetBounds shifts by the same offset.
            ll.X += aDX;
            ll.Y += aDY;
            lr.X += aDX;
            lr.Y += aDY;
            ur.X += aDX;
            ur.Y += aDY;
            ul.X += aDX;
            ul.Y += aDY;
        }
    }
}
