/*
 * Declares the small value types that EpsgCodeMapper uses to pair numeric codes with projections,
 * datums, units and axis-order flags. EpsgProjMap keys named projection definitions by
 * CodeStandard, and each entry builds its Projection on request. Axis-flip entries cover an
 * inclusive code range.
 */
using System.Collections.Generic;

namespace WelvaZo.Core
{
	public static partial class EpsgCodeMapper
	{
		#region Inner Types

		public enum StandardType
		{
			Epsg,
			SrOrg,
			/// <summary>
			/// Follows the real standards, so its value equals their count, 2.
			/// </summary>
			NumTypes
		}

		/// <summary>
		/// Default struct equality compares both fields, so the same number under Epsg and SrOrg
		/// gives two distinct map keys.
		/// </summary>
		public struct CodeStandard
		{
			public uint mCode;
			public StandardType mStandardType;

			public CodeStandard(uint aCode, StandardType aStandardType)
			{
				mCode = aCode;
				mStandardType = aStandardType;
			}
		}

		private struct KnownProjInfo
		{
			public ProjectionDef mProjDef;
			public string mName;

			public KnownProjInfo(ProjectionDef aProjDef, string aName)
			{
				mProjDef = aProjDef;
				mName = aName;
			}

			public Projection GetProjection()
			{
				// Builds from the stored definition on every call rather than caching a
				// Projection.
				return Projection.GetProjectionFromDef(mProjDef);
			}
		}

		private class EpsgProjMap : Dictionary<EpsgCodeMapper.CodeStandard, EpsgCodeMapper.KnownProjInfo>
		{
		}

		private struct GeoCSDatumMapItem
		{
			public ushort mGCSCode;
			public ushort mDatumCode;
			public Datum mDatum;

			public GeoCSDatumMapItem(ushort aGCSCode, ushort aDatumCode, Datum aDatum)
			{
				mGCSCode = aGCSCode;
				mDatumCode = aDatumCode;
				mDatum = aDatum;
			}
		};

		private struct EpsgLinearUnit
		{
			public ushort mCode;
			public Unit mUnit;
			public ElevUnits mElevUnits;

			public EpsgLinearUnit(ushort aCode, Unit aUnit, ElevUnits aElevUnits)
			{
				mCode = aCode;
				mUnit = aUnit;
				mElevUnits = aElevUnits;
			}
		}

		private struct EpsgCodeAxisFlipped
		{
			public uint mStartCode;
			public uint mEndCode;
			public bool mIsAxisFlipped;

			/// <summary>
			/// A single code becomes a one-code range, so 4326 stores start 4326 and end 4326.
			/// </summary>
			public EpsgCodeAxisFlipped(uint aEpsgCode, bool aIsFlipped)
			{
				mStartCode = aEpsgCode;
				mEndCode = aEpsgCode;

				mIsAxisFlipped = aIsFlipped;
			}

			public EpsgCodeAxisFlipped(uint aEpsgCodeStart, uint aEpsgCodeEnd, bool aIsFlipped)
			{
				// The range is inclusive and must not be reversed, so start 5 with end 3 fails
				// this assert.
				exc.Assert(aEpsgCodeEnd >= aEpsgCodeStart);

				mStartCode = aEpsgCodeStart;
				mEndCode = aEpsgCodeEnd;

				mIsAxisFlipped = aIsFlipped;
			}
		}

		#endregion //Inner Types
	}
}
