/*
 * Defines a position record holding latitude, longitude, horizontal and vertical accuracy,
 * elevation and timestamp, plus a list type for collections of these records.
 */
using System;

namespace WelvaZo.Core
{
  public class GpsLocation
  {
    public GpsLocation()
    {
    }

    public GpsLocation(GpsLocation aOther)
    {
      mLatitude = aOther.mLatitude;
      mLongitude = aOther.mLongitude;
      mHorzAccuracy = aOther.mHorzAccuracy;
      mElevation = aOther.mElevation;
      mVertAccuracy = aOther.mVertAccuracy;
      mTimestamp = aOther.mTimestamp;
    }

    /// <summary>
    /// Longitude comes before latitude here, the reverse of the field order, so arguments must be
    /// passed in that order.
    /// </summary>
    public GpsLocation(double aLong, double aLat, float aHorzAccuracy, float aElev, float aVertAccuracy, DateTime aTimestamp)
    {
      mLatitude = aLat;
      mLongitude = aLong;
      mHorzAccuracy = aHorzAccuracy;
      mElevation = aElev;
      mVertAccuracy = aVertAccuracy;
      mTimestamp = aTimestamp;
    }

    public double mLatitude;
    public double mLongitude;
    public float mHorzAccuracy;
    public float mElevation;
    public float mVertAccuracy;
    public DateTime mTimestamp;
  }

  public class GpsLocationList : ListEx<GpsLocation>
  {
    public GpsLocationList() { }

    public GpsLocationList(int aCapacity)
        : base(aCapacity) { }
  }

}
