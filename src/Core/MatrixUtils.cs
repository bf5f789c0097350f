using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// Dense matrices stored as jagged arrays, indexed [row][col].
	/// </summary>
	public static class MatrixUtils
	{
		/// <summary>
		/// Returns an aRows x aCols matrix of zeroes.
		/// </summary>
		public static double[][] Create(int aRows, int aCols)
		{
			double[][] lResult = new double[aRows][];
			for (int i = 0; i < aRows; i++)
				lResult[i] = new double[aCols];
			return lResult;
		}

		public static double[][] Transpose(double[][] aMatrix)
		{
			int lRows = aMatrix.Length;
			int lCols = lRows > 0 ? aMatrix[0].Length : 0;
			double[][] lResult = Create(lCols, lRows);
			for (int i = 0; i < lRows; i++)
				for (int j = 0; j < lCols; j++)
					lResult[j][i] = aMatrix[i][j];
			return lResult;
		}

		/// <summary>
		/// Returns aA x aB. Throws ArgumentException when the inner sizes differ.
		/// </summary>
		public static double[][] Product(double[][] aA, double[][] aB)
		{
			int lInner = aB.Length;
			if (aA.Length > 0 && aA[0].Length != lInner)
				throw new ArgumentException("matrix sizes do not match");
			int lCols = lInner > 0 ? aB[0].Length : 0;
			double[][] lResult = Create(aA.Length, lCols);
			for (int i = 0; i < aA.Length; i++)
				for (int k = 0; k < lInner; k++)
				{
					double lVal = aA[i][k];
					for (int j = 0; j < lCols; j++)
						lResult[i][j] += lVal * aB[k][j];
				}
			return lResult;
		}

		/// <summary>
		/// Inverts a square matrix by Gauss-Jordan elimination with partial pivoting.
		/// Throws ArithmeticException when the matrix is singular.
		/// </summary>
		public static double[][] Inverse(double[][] aMatrix)
		{
			int n = aMatrix.Length;
			double[][] lWork = Create(n, 2 * n);
			for (int i = 0; i < n; i++)
			{
				Array.Copy(aMatrix[i], lWork[i], n);
				lWork[i][n + i] = 1.0;
			}

			for (int col = 0; col < n; col++)
			{
				int lPivot = col;
				for (int row = col + 1; row < n; row++)
					if (Math.Abs(lWork[row][col]) > Math.Abs(lWork[lPivot][col]))
						lPivot = row;
				if (Math.Abs(lWork[lPivot][col]) < 1e-300)
					throw new ArithmeticException("singular matrix");

				double[] lTmp = lWork[col];
				lWork[col] = lWork[lPivot];
				lWork[lPivot] = lTmp;

				double lDiv = lWork[col][col];
				for (int j = 0; j < 2 * n; j++)
					lWork[col][j] /= lDiv;

				for (int row = 0; row < n; row++)
				{
					double lFactor = lWork[row][col];
					if (row == col || lFactor == 0.0)
						continue;
					for (int j = 0; j < 2 * n; j++)
						lWork[row][j] -= lFactor * lWork[col][j];
				}
			}

			double[][] lResult = Create(n, n);
			for (int i = 0; i < n; i++)
				Array.Copy(lWork[i], n, lResult[i], 0, n);
			return lResult;
		}
	}
}
