/*
 * Mutable integer 2D point value type with copying, truncating conversion from a double-based
 * point, and an ordering that compares X first and uses Y only to break ties.
 */
namespace WelvaZo.Core
{
    public struct Point2Di
    {
        public int X;
        public int Y;

        public Point2Di(int aX, int aY) 
        {
            X = aX;
            Y = aY;
        }

        public Point2Di(Point2Di aPt) 
        {
            X = aPt.X;
            Y = aPt.Y;
        }

        public Point2Di(Point2Dd aPt) 
        {
            // The casts truncate toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
            X = (int) aPt.X;
            Y = (int) aPt.Y;
        }

        public void GetXY(ref int aX, ref int aY)
        {
            aX = X;
            aY = Y;
        }

        public void SetXY(int aX, int aY) 
        {
            X = aX;
            Y = aY;
        }

        public bool Equals(Point2Di aPt) 
        {
            return X == aPt.X && Y == aPt.Y;
        }

        public static bool operator <(Point2Di aLeft, Point2Di aRight) 
        {
            // Lexicographic order: (1,9) < (2,0) is true because X decides; for (3,1) < (3,4), Y
            // decides. Equal points give false for both operators.
            if( aLeft.X != aRight.X ) 
                return aLeft.X < aRight.X;
            return aLeft.Y < aRight.Y;
        }

        public static bool operator >(Point2Di aLeft, Point2Di aRight) 
        {
            if (aLeft.X != aRight.X)
                return aLeft.X > aRight.X;
            return aLeft.Y > aRight.Y;
        }
    }
}
