namespace WelvaZo.Core
{
	/// <summary>
	/// 3D point struct with double precision X/Y/Z coords
	/// </summary>
	public struct Point3Dd
	{
		public Point3Dd(double aX, double aY, double aZ)
		{
			X = aX;
			Y = aY;
			Z = aZ;
		}

		public Point3Dd(Point3Dd aPt)
		{
			X = aPt.X;
			Y = aPt.Y;
			Z = aPt.Z;
		}

		public Point3Dd(Point2Dd aPt, double aZ)
		{
			X = aPt.X;
			Y = aPt.Y;
			Z = aZ;
		}

		public void GetXYZ(ref double aX, ref double aY, ref double aZ)
		{
			aX = X;
			aY = Y;
			aZ = Z;
		}

		/// <summary>
		/// Despite its name, this sets all three coordinates.
		/// </summary>
		public void SetXY(double aX, double aY, double aZ)
		{
			X = aX;
			Y = aY;
			Z = aZ;
		}

		/// <summary>
		/// Exact comparison on all three axes.
		/// </summary>
		public bool Equals(Point3Dd aPt)
		{
			return (X == aPt.X && Y == aPt.Y && Z == aPt.Z);
		}

		public double X;
		public double Y;
		public double Z;
	}

	/// <summary>
	/// List of 3D double precision floatin point coordinates
	/// </summary>
	public class PointList3Dd : ListEx<Point3Dd>
	{
		#region Public members

		/// <summary>
		/// Plain list of 3D points.
		/// </summary>
		public PointList3Dd() : base() { }
		public PointList3Dd(int aCapacity) : base(aCapacity) { }

		#endregion
	}

}
