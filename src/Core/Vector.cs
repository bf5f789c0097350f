using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// 3D vector with components I, J, K.
	/// </summary>
	public class Vector
	{
		public double I;
		public double J;
		public double K;

		public Vector()
		{
		}

		public Vector(double aI, double aJ, double aK)
		{
			I = aI;
			J = aJ;
			K = aK;
		}

		public Vector(Vector aVec)
			: this(aVec.I, aVec.J, aVec.K)
		{
		}

		public double Dot(Vector aVec)
		{
			return I * aVec.I + J * aVec.J + K * aVec.K;
		}

		// scale to unit length; a zero vector is left as it is
		public void Normalize()
		{
			double lLen = Math.Sqrt(Dot(this));
			if (lLen > 0.0)
			{
				I /= lLen;
				J /= lLen;
				K /= lLen;
			}
		}
	}
}
