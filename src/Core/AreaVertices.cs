using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// Structure to hold vertices for an area (multiple rings of vertices)
	/// </summary>
	public class AreaVertices : ListEx<VertexList>
	{
		#region Public members

		public AreaVertices() : base() { }
		public AreaVertices(int aCapacity) : base(aCapacity) { }

		/// <summary>
		/// Deep copy. Each ring is copied into a new VertexList.
		/// </summary>
		public AreaVertices(AreaVertices aSrc) : base(aSrc.Count)
		{
			foreach (var v in aSrc)
			{
				Add(new VertexList(v));
			}
		}


		/// <summary>
		/// Removed any duplicate vertices, including last one that should match first one
		/// </summary>
		/// <param name="aMaxDelta">maximum difference for a pair of vertices to be considered duplicates</param>
		/// <returns>the number of duplicate vertices that were removed</returns>
		public int RemoveDuplicateVertices(double aMaxDelta = 0.0)
		{
			int numRemoved = 0;

			// Counts are summed across all rings. What counts as a duplicate is left to
			// VertexList.
			for (int i = 0; i < Count; ++i)
			{
				numRemoved += this[i].RemoveDuplicateVertices(aMaxDelta);
			}

			return numRemoved;
		}

		/// <summary>
		/// Remove any islands with less than 3 points (not needed for get statistics)
		/// </summary>
		/// <param name="aForce3D">if true, the vertices are checked to make sure they span X/Y and Z</param>
		public void RemoveEmptyIslands(bool aForce3D = false)
		{
			// Index 0, the outer ring, is never removed. Only the islands after it are checked.
			if (Count > 1)
			{
				// remove need islands
				int curIdx = 1;

				while (curIdx < Count)
				{
					// The index does not advance after a removal, because the next ring shifts
					// into curIdx.
					if (!this[curIdx].IsValidAreaGeometry(aForce3D))
						RemoveAt(curIdx);
					else
						++curIdx;
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// List of AreaVertices objects, used for MultiPolygon geoms
	/// </summary>
	public class AreaVerticesList : ListEx<AreaVertices>
	{
		#region Public members

		public AreaVerticesList() : base() { }
		public AreaVerticesList(int aCapacity) : base(aCapacity) { }

		#endregion
	}
}
