/*
 * Holds the latest location and heading reported for a GPS device, each paired with its own
 * validity flag. All state sits behind one lock, so a reader on another thread never sees a value
 * without its matching flag. Enabling or disabling the device invalidates both values until new
 * updates arrive.
 */
namespace WelvaZo.Core
{
  public class GpsDevice
  {
    public GpsDevice()
    {
      mLock = new object();
      mDeviceEnabled = false;
      mLocation = null;
      mLocationValid = false;
      mHeading = 0.0;
      mHeadingValid = false;
    }

    public bool IsEnabled()
    {
      bool result = false;

      lock (mLock)
      {
        result = mDeviceEnabled;
      }

      return result;
    }

    public void SetEnabled(bool aEnabled)
    {
      lock (mLock)
      {
        mDeviceEnabled = aEnabled;
        mLocationValid = false;
        mHeadingValid = false;
      }
    }

    public void UpdateLocation(GpsLocation aLocation)
    {
      lock (mLock)
      {
        mLocation = aLocation;
        mLocationValid = true;
      }
    }

    /// <summary>
    /// When no valid fix is held, this returns false and leaves aLocation unchanged. Otherwise it
    /// hands out the stored GpsLocation reference itself, so a caller that changes its fields
    /// changes the held location.
    /// </summary>
    public bool GetLocation(ref GpsLocation aLocation)
    {
      lock (mLock)
      {
        if (mLocationValid)
        {
          aLocation = mLocation;
          return true;
        }
      }
      return false;
    }

    public void SetLocationInvalid()
    {
      lock (mLock)
      {
        mLocationValid = false;
      }
    }

    public void UpdateHeading(double aHeading)
    {
      lock (mLock)
      {
        mHeading = aHeading;
        mHeadingValid = true;
      }
    }

    /// <summary>
    /// Returns false and leaves aHeading unchanged until UpdateHeading has run since the last
    /// SetEnabled call.
    /// </summary>
    public bool GetHeading(ref double aHeading)
    {
      lock (mLock)
      {
        if (mHeadingValid)
        {
          aHeading = mHeading;
          return true;
        }
      }
      return false;
    }

    private object mLock;
    private bool mDeviceEnabled;
    private GpsLocation mLocation;
    private bool mLocationValid;
    private double mHeading;
    private bool mHeadingValid;
  }
}
