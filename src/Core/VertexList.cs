/*
 * Keeps a vertex list's points and its optional elevation, time and camera-view lists in step by
 * index. The point list fixes the count, and each optional list counts as present only when its
 * length matches. Adding or removing vertices updates whichever optional lists can follow.
 */
using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// Vertices of a line or area ring: the points plus optional per-vertex elevations, times
	/// and camera views, kept index for index.
	/// </summary>
	public class VertexList
	{
		private PolyPoint mPointList;
		private ElevList mElevList;
		private TimeList mTimeList;
		private LookAtList mLookAtList;

		#region Constructor

		public VertexList()
		{
			mPointList = new PolyPoint();
		}

		public VertexList(PolyPoint aPoints)
		{
			mPointList = new PolyPoint(aPoints);
		}

		// deep copy
		public VertexList(VertexList aOther)
		{
			// Each optional list is copied only when the source has one, so a missing list stays
			// null in the copy.
			mPointList = new PolyPoint(aOther.mPointList);
			if (aOther.mElevList != null)
			{
				mElevList = new ElevList(aOther.mElevList.Count);
				mElevList.AddRange(aOther.mElevList);
			}
			if (aOther.mTimeList != null)
			{
				mTimeList = new TimeList(aOther.mTimeList.Count);
				mTimeList.AddRange(aOther.mTimeList);
			}
			if (aOther.mLookAtList != null)
			{
				mLookAtList = new LookAtList(aOther.mLookAtList.Count);
				mLookAtList.AddRange(aOther.mLookAtList);
			}
		}

		#endregion

		#region Public methods

		public int Count()
		{
			return mPointList.Count;
		}

		public bool IsEmpty()
		{
			return mPointList.Count == 0;
		}

		public Point2Dd First()
		{
			return mPointList.First();
		}

		public Point2Dd Last()
		{
			return mPointList.Last();
		}

		public PolyPoint GetPointList()
		{
			return mPointList;
		}

		public void SetPointList(PolyPoint aPoints)
		{
			// The given list is stored as is, and the optional lists are not resized to match it.
			mPointList = aPoints;
		}

		public Point2Dd GetPoint(int aIdx)
		{
			return mPointList[aIdx];
		}

		// adds a 2D point; an existing elevation list gets 0 for it
		public void AddPoint(Point2Dd aPt)
		{
			// Time and camera-view lists are not extended here, so afterwards HasTimeList and
			// HasLookAtList report false until new lists are set.
			mPointList.Add(aPt);
			if (mElevList != null)
			{
				mElevList.Add(0.0f);
			}
		}

		// adds a 3D point; earlier points without elevation get 0
		public void AddPoint(Point2Dd aPt, float aElev)
		{
			if (mElevList == null)
			{
				// On the first elevation, earlier points are padded with zeros: 3 existing points
				// then this call give [0, 0, 0, aElev].
				mElevList = new ElevList(mPointList.Count + 1);
				mElevList.AddRange(new float[mPointList.Count]);
			}
			mPointList.Add(aPt);
			mElevList.Add(aElev);
		}

		// removes aCount vertices from aStartIdx, from every list
		public void Remove(int aStartIdx, int aCount)
		{
			mPointList.RemoveRange(aStartIdx, aCount);
			// An optional list shorter than the removed range is left untouched.
			if (mElevList != null && mElevList.Count >= aStartIdx + aCount)
			{
				mElevList.RemoveRange(aStartIdx, aCount);
			}
			if (mTimeList != null && mTimeList.Count >= aStartIdx + aCount)
			{
				mTimeList.RemoveRange(aStartIdx, aCount);
			}
			if (mLookAtList != null && mLookAtList.Count >= aStartIdx + aCount)
			{
				mLookAtList.RemoveRange(aStartIdx, aCount);
			}
		}

		// removes each vertex within aMaxDelta (in X and Y) of the one before it, and a last
		// vertex that repeats the first; returns the number removed
		public int RemoveDuplicateVertices(double aMaxDelta = 0.0)
		{
			int lNumRemoved = 0;
			int i = 1;
			while (i < mPointList.Count)
			{
				// After a removal i stays put, so each point is compared with the last kept one.
				// With aMaxDelta 0.06, X values 0, 0.05, 0.1 drop 0.05; then 0 and 0.1 differ by
				// 0.1 and both stay.
				if (IsSamePoint(mPointList[i - 1], mPointList[i], aMaxDelta))
				{
					Remove(i, 1);
					lNumRemoved++;
				}
				else
				{
					i++;
				}
			}
			// A closing vertex that repeats the first is dropped once, turning an explicitly
			// closed ring into an open one.
			if (mPointList.Count > 1 && IsSamePoint(mPointList.First(), mPointList.Last(), aMaxDelta))
			{
				Remove(mPointList.Count - 1, 1);
				lNumRemoved++;
			}
			return lNumRemoved;
		}

		public bool IsPointInPoly(Point2Dd aPt)
		{
			return mPointList.IsPointInPoly(aPt);
		}

		public Rectangle2Dd CalculateBoundingRect()
		{
			return mPointList.CalculateBoundingRect();
		}

		public bool IsValidAreaGeometry(bool aForce3D = false)
		{
			return mPointList.IsValidAreaGeometry(mElevList, aForce3D);
		}

		public bool HasElevList()
		{
			// An elevation list whose length differs from the points counts as absent.
			return mElevList != null && mElevList.Count == mPointList.Count;
		}

		public ElevList GetElevList()
		{
			return mElevList;
		}

		public void SetElevList(ElevList aElevs)
		{
			mElevList = aElevs;
		}

		public float GetElev(int aIdx)
		{
			return mElevList[aIdx];
		}

		public bool HasTimeList()
		{
			return mTimeList != null && mTimeList.Count == mPointList.Count;
		}

		public void SetTimeList(TimeList aTimes)
		{
			mTimeList = aTimes;
		}

		public uint GetTime(int aIdx)
		{
			return mTimeList[aIdx];
		}

		public bool HasLookAtList()
		{
			return mLookAtList != null && mLookAtList.Count == mPointList.Count;
		}

		public void SetLookAtList(LookAtList aLookAts)
		{
			mLookAtList = aLookAts;
		}

		public LookAt GetLookAt(int aIdx)
		{
			return mLookAtList[aIdx];
		}

		#endregion

		private static bool IsSamePoint(Point2Dd aPt1, Point2Dd aPt2, double aMaxDelta)
		{
			// With the default aMaxDelta of 0, both coordinates must be exactly equal.
			return Math.Abs(aPt1.X - aPt2.X) <= aMaxDelta && Math.Abs(aPt1.Y - aPt2.Y) <= aMaxDelta;
		}
	}
}
