/*
 * Reassembles NMEA sentences from text chunks that can be split at any point, and passes each
 * complete sentence to the satellite state, the NMEA logger and the map. ProcessMessage buffers
 * characters across calls until a newline arrives, drops carriage returns, and forwards only lines
 * that start with '$'. Marking the data invalid resets the satellite state, which is also what the
 * location, satellite and GGA getters read.
 */
using System.Linq;
using System.Text;

namespace WelvaZo.Core
{
  public class AdvancedGpsData
  {
    public AdvancedGpsData()
    {
      mIsValid = false;
      mPendingSentence = new StringBuilder();
      mNmeaLogger = new NmeaLogger();
      mSatelliteData = new SatelliteData();
    }

    public void SetValid(bool aIsValid)
    {
      mIsValid = aIsValid;
      if (!mIsValid)
        mSatelliteData.Reset();
    }

    public bool IsValid()
    {
      return mIsValid;
    }

    /// <summary>
    /// A sentence split across calls waits in mPendingSentence until its newline arrives. For
    /// example, "$GPG" followed by "GA,1\r\n" yields one sentence, "$GPGGA,1". Empty lines and
    /// lines without a leading '$' are dropped.
    /// </summary>
    public void ProcessMessage(string aMessage)
    {
      foreach (char aChar in aMessage.ToCharArray())
      {
        if (aChar == '\n')
        {
          string pendingMsg = mPendingSentence.ToString();
          mPendingSentence.Clear();
          if (IsNmeaSentence(pendingMsg))
            HandleNmeaSentence(pendingMsg);
        }
        else if (aChar == '\r')
          continue;
        else
          mPendingSentence.Append(aChar);
      }
    }

    public void EnableNmeaLogger(bool aIsEnabled)
    {
      mNmeaLogger.Enable(aIsEnabled);
    }

    public bool IsNmeaLoggerEnabled()
    {
      return mNmeaLogger.IsEnabled();
    }

    public void ClearNmeaLog()
    {
      mNmeaLogger.Clear();
    }

    public bool IsNmeaLogEmpty()
    {
      return mNmeaLogger.IsEmpty();
    }

    public bool SaveNmeaLog(string aFilename)
    {
      return mNmeaLogger.Save(aFilename);
    }

    public SatelliteData.LocationInfo GetLocationInfo()
    {
      return mSatelliteData.GetLocationInfo();
    }

    public SatelliteData.SatelliteInfo GetSatelliteInfo()
    {
      return mSatelliteData.GetSatelliteInfo();
    }

    public string GetLastGGA()
    {
      return mSatelliteData.GetLastGGA();
    }


    private bool IsNmeaSentence(string aSentence)
    {
      //valid NMEA must start with '$'
      if (aSentence.Length > 0 && aSentence[0] == '$')
        return true;
      return false;
    }

    private void HandleNmeaSentence(string aSentence)
    {
      mSatelliteData.Update(aSentence);
      mNmeaLogger.AddSentence(aSentence);
      Map.Instance.OnAdvancedGpsNmeaSentence(aSentence); //pass sentence to additional registered handlers
    }

    private bool mIsValid;
    private StringBuilder mPendingSentence;
    private NmeaLogger mNmeaLogger;
    private SatelliteData mSatelliteData;
 
  }
}
