/*
 * Holds one image's filename with an optional location and an optional timestamp, each paired with
 * its own validity flag. The setters store a value and mark it valid. The getters copy the stored
 * value out through ref parameters and return the flag, so callers must check the return before
 * using the output. PicturePointInfoList is a plain typed list of these records.
 */
using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// Stores geotagging information for a georeferenced image
	/// </summary>
	public class PicturePointInfo
	{
		#region Public members

		public PicturePointInfo(string aImageFilename)
		{
			mImageFilename = aImageFilename;
			mLatitude = 0.0;
			mLongitude = 0.0;
			mIsLocationValid = false;
			// The timestamp starts as the current time but stays flagged invalid until
			// SetTimestamp is called, so GetTimestamp returns false along with this placeholder.
			mTimestamp = DateTime.Now;
			mIsTimestampValid = false;
		}

		public string GetImageFilename()
		{
			return mImageFilename;
		}

		public void SetTimestamp(DateTime aTimestamp)
		{
			mTimestamp = aTimestamp;
			mIsTimestampValid = true;
		}

		public bool GetTimestamp(ref DateTime aTimestamp)
		{
			aTimestamp = mTimestamp;
			return mIsTimestampValid;
		}

		public void SetLocation(double aLat, double aLon)
		{
			mLatitude = aLat;
			mLongitude = aLon;
			mIsLocationValid = true;
		}

		public bool GetLocation(ref double aLat, ref double aLon)
		{
			aLat = mLatitude;
			aLon = mLongitude;

			return mIsLocationValid;
		}

		public bool IsGeotagged()
		{
			return mIsLocationValid;
		}

		#endregion

		#region Private fields

		private string mImageFilename;

		private double mLatitude;
		private double mLongitude;
		private bool mIsLocationValid;

		private DateTime mTimestamp;
		private bool mIsTimestampValid;
		#endregion
	}

	/// <summary>
	/// List of picture info
	/// </summary>
	public class PicturePointInfoList : ListEx<PicturePointInfo>
	{
		#region Public methods

		public PicturePointInfoList() : base() { }
		public PicturePointInfoList(int aCapacity) : base(aCapacity) { }

		#endregion
	}
}
