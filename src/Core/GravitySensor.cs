/*
 * Holds the latest dip azimuth and dip angle, in radians, behind one lock, so a sensor thread can
 * write readings while other threads read them. A reading counts only from UpdateDip until
 * SetEnabled or SetDipInvalid clears it. GetDip's return value tells whether the ref outputs were
 * filled.
 */
namespace WelvaZo.Core
{
    public class GravitySensor
    {
        private object mLock;
        private bool mIsEnabled;
        private double mDipAzimuthRad;
        private double mDipRad;
        private bool mIsDipValid;

        public GravitySensor()
        {
            mLock = new object();
            mIsEnabled = false;
            mDipAzimuthRad = 0;
            mDipRad = 0;
            mIsDipValid = false;
        }

        public bool IsEnabled()
        {
            bool lRetVal = false;
            lock (mLock)
            {
                lRetVal = mIsEnabled;
            }
            return lRetVal;
        }

        public void SetEnabled(bool aIsEnabled)
        {
            lock (mLock)
            {
                mIsEnabled = aIsEnabled;
                // Any enable or disable discards the last reading, so readers must wait for a
                // fresh UpdateDip.
                mIsDipValid = false;
            }
        }

        public void UpdateDip(double aDipAzimuthRad, double aDipRad)
        {
            lock (mLock)
            {
                mDipAzimuthRad = aDipAzimuthRad;
                mDipRad = aDipRad;
                mIsDipValid = true;
            }
        }

        public bool GetDip(ref double aDipAzimuthRad, ref double aDipRad)
        {
            lock (mLock)
            {
                // When no valid reading exists, the ref arguments keep the values they came in
                // with.
                if (mIsDipValid)
                {
                    aDipAzimuthRad = mDipAzimuthRad;
                    aDipRad = mDipRad;
                    return true;
                }
            }
            return false;
        }

        public void SetDipInvalid()
        {
            lock (mLock)
            {
                mIsDipValid = false;
            }
        }
    }
}
