namespace WelvaZo.Core;

/// <summary>
/// Gathers GPS fixes while collecting and keeps a weighted running average of them; the statistics
/// are read by drawing and point creation under a lock, since fixes may arrive on another thread.
/// </summary>
public class GpsAverageController : Controller
{
    // Collecting/Stopped State
    private enum State
    {
        Collecting,
        Stopped
    }

    // Statistics class
    public class Statistics
    {
        private GpsLocationList mLocationList;
        private System.DateTime mStartTime;

        private double mAccX;                   // accumulate for X
        private double mAccY;                   // accumulate for Y
        private double mAccZ;                   // accumulate for Z
        private double mAccHorzWeight;          // accumulate for horizontal weights
        private double mAccElevation;           // accumulate for elevation
        private double mAccVertWeight;          // accumulate for vertical weights

        public bool mIsValid;                   // at least 1 valid point
        public GpsLocation mLastLocation;       // last location added
        public GpsLocation mAveLocation;        // last average
        public int mNumPoints;                  // number of points received
        public int mNumPointsUsed;              // number of points used
        public System.TimeSpan mElapsedTime;    // elapsed time since first valid point

        // Constructor
        public Statistics()
        {
            Initialize();
        }

        // Copy constructor (makes a deep copy)
        public Statistics(Statistics aOther)
        {
            Initialize();

            mIsValid = aOther.mIsValid;
            mLastLocation = new GpsLocation(aOther.mLastLocation);
            mAveLocation = new GpsLocation(aOther.mAveLocation);
            mNumPoints = aOther.mNumPoints;
            mNumPointsUsed = aOther.mNumPointsUsed;
            mElapsedTime = new System.TimeSpan(aOther.mElapsedTime.Ticks);
        }

        // Initialization
        public void Initialize()
        {
            mLocationList = new GpsLocationList();
            mStartTime = System.DateTime.Now;

            mAccX = 0.0;
            mAccY = 0.0;
            mAccZ = 0.0;
            mAccHorzWeight = 0.0;
            mAccElevation = 0.0;
            mAccVertWeight = 0.0;

            mIsValid = false;
            mLastLocation = new GpsLocation();
            mAveLocation = new GpsLocation();
            mNumPoints = 0;
            mNumPointsUsed = 0;
            mElapsedTime = new System.TimeSpan();
        }

        /// <summary>
        /// Every fix counts in mNumPoints, but only fixes whose horizontal accuracy is below the
        /// configured limit are used; rejected fixes leave the average unchanged.
        /// </summary>
        public bool AddLocation(GpsLocation aLocation)
        {
            bool added = false;

            ++mNumPoints;

            // Make sure we have sufficient accuracy
            if (aLocation.mHorzAccuracy < (float)Map.Configuration.GpsAveMinHorzAccMeter)
            {
                
                mLocationList.Add(new GpsLocation(aLocation));
                ++mNumPointsUsed;
                added = true;

                // Calculate the horizontal weight
                double weight = 1.0;
                if (aLocation.mHorzAccuracy > 0.0)
                {
                    weight = 1.0 / (aLocation.mHorzAccuracy * aLocation.mHorzAccuracy);
                }

                // Calculate the longitude and latitude in radians
                double longRad = MathUtils.DegToRad(aLocation.mLongitude);
                double latRad = MathUtils.DegToRad(aLocation.mLatitude);

                // Calculate the X/Y/Z coordinates
                double x = System.Math.Cos(latRad) * System.Math.Cos(longRad);
                double y = System.Math.Cos(latRad) * System.Math.Sin(longRad);
                double z = System.Math.Sin(latRad);

                // Accumulate X, Y, Z and the horizontal weights
                mAccX += (weight * x);
                mAccY += (weight * y);
                mAccZ += (weight * z);
                mAccHorzWeight += weight;

                // Calculate the vertical weight
                weight = 1.0;
                if (aLocation.mVertAccuracy > 0.0)
                {
                    weight = 1.0 / (aLocation.mVertAccuracy * aLocation.mVertAccuracy);
                }

                // Accumulate elevation and the vertical weights
                mAccElevation += (weight * aLocation.mElevation);
                mAccVertWeight += weight;

                // Calculate the averaged weighted values

                double aveX = mAccX / mAccHorzWeight;
                double aveY = mAccY / mAccHorzWeight;
                double aveZ = mAccZ / mAccHorzWeight;

                double aveLongitudeDeg = MathUtils.RadToDeg(System.Math.Atan2(aveY, aveX));
                double aveLatitudeDeg = MathUtils.RadToDeg(System.Math.Asin(aveZ));

                // Combined accuracy is sqrt(1 / sum of weights): two fixes at 2 m give sqrt(1 /
                // 0.5), about 1.41 m.
                double aveHorzAcc = System.Math.Sqrt(1.0 / mAccHorzWeight);

                double aveElevation = mAccElevation / mAccVertWeight;

                double aveVertAcc = System.Math.Sqrt(1.0 / mAccVertWeight);

                // Save the last and average locations
                mLastLocation = new GpsLocation(aLocation);
                mAveLocation = new GpsLocation(aveLongitudeDeg, aveLatitudeDeg, (float)aveHorzAcc, (float)aveElevation, (float)aveVertAcc, System.DateTime.Now);

                // Update the elapsed time
                mElapsedTime = (System.DateTime.Now - mStartTime);

                // Mark us as valid
                mIsValid = true;
            }

            return added;
        }

        public PointList2Dd GetPoints()
        {
            PointList2Dd pts = new PointList2Dd(mLocationList.Count);
            foreach (GpsLocation loc in mLocationList)
            {
                pts.Add(new Point2Dd(loc.mLongitude, loc.mLatitude));
            }

            return pts;
        }

        public Point2Dd GetAvePoint()
        {
            return new Point2Dd(mAveLocation.mLongitude, mAveLocation.mLatitude);
        }
    }

    // Constructor
    public GpsAverageController()
    {
        mState = State.Stopped;
        mStatistics = new Statistics();
        mStatisticsLock = new object();
    }

    // Collecting/Stopped State
    public bool IsCollecting()
    {
        return (mState == State.Collecting);
    }

    // Enable/Disable collecting state
    public void EnableCollecting(bool aEnable)
    {
        // Only switches state; the accumulated statistics stay until Reset or Initialize.
        mState = (aEnable) ? State.Collecting : State.Stopped;
    }

    // Reset the statistics
    public void Reset()
    {
        lock (mStatisticsLock)
        {
            mStatistics.Initialize();
        }
    }

    // Add a new GPS data point
    public bool AddLocation(GpsLocation aLocation)
    {
        bool added = false;

        // Fixes are ignored unless the controller is active and collecting, and AddLocation then
        // returns false.
        if (mActive && (mState == State.Collecting))
        {
            lock (mStatisticsLock)
            {
                added = mStatistics.AddLocation(aLocation);
            }
        }

        return added;
    }

    // Get a copy of the statistic info
    public Statistics GetStatistics()
    {
        // Returns null while inactive, otherwise a copy taken under the lock so the caller can
        // read it while new fixes arrive.
        Statistics stats = null;

        if (mActive)
        {
            lock (mStatisticsLock)
            {
                stats = new Statistics(mStatistics);
            }
        }

        return stats;
    }

    // Create a GPS Ave point from the statistics
    public bool CreatePoint()
    {
        bool created = false;

        // GetStatistics returns null while inactive, so this method returns false in that state.
        Statistics stats = GetStatistics();

        if (stats != null && stats.mIsValid)
        {
            created = Map.Instance.AddGpsAveragePointFeature(stats);
        }

        return created;
    }

    // Controller overrides
    public override void Activate()
    {
        // Activating or deactivating stops collecting and discards all statistics, so no average
        // is carried from one session to the next.
        Initialize();
        base.Activate();
    }

    public override void Deactivate()
    {
        Initialize();
        base.Deactivate();
    }

    public override void OnSingleTap(Point2Di aScreenPos)
    {
    }

    public override void OnDoubleTap(Point2Di aScreenPos)
    {
    }

    public override void PostDraw(IGraphicsContext aGC)
    {
        if (Map.Configuration.GpsAveShowDataPoints)
        {
            // Get the data and average points
            Point2Di screenAvePt = new Point2Di();

            PointList2Di screenDataPts = new PointList2Di();
            if (GetScreenPoints(ref screenDataPts, ref screenAvePt))
            {
                // Draw the data points
                foreach (Point2Di scrPt in screenDataPts)
                {
                    IconFactory.DrawSymbol(aGC, scrPt, PointSymbolType.DotYellow);
                }

                // Draw the average point
                IconFactory.DrawSymbol(aGC, screenAvePt, PointSymbolType.DotBlue);
            }
        }
        else
        {
            Point2Di screenAvePt = new Point2Di();
            if (GetScreenAvePoint(ref screenAvePt))
            {
                // Draw the average point
                IconFactory.DrawSymbol(aGC, screenAvePt, PointSymbolType.DotBlue);
            }
        }
    }

    private void Initialize()
    {
        mState = State.Stopped;

        lock (mStatisticsLock)
        {
            mStatistics.Initialize();
        }
    }

    /// <summary>
    /// Copies the points under the lock and projects them after releasing it, so the lock is not
    /// held during screen mapping.
    /// </summary>
    private bool GetScreenPoints(ref PointList2Di aScreenDataPoints, ref Point2Di aScreenAvePoint)
    {
        PointList2Dd dataPoints = null;
        Point2Dd avePoint = new Point2Dd();
        bool valid = false;

        lock (mStatisticsLock)
        {
            if (mStatistics.mIsValid)
            {
                dataPoints = mStatistics.GetPoints();
                avePoint = mStatistics.GetAvePoint();
                valid = true;
            }
        }

        if (valid)
        {
            // Project the data points to screen coordinates
            for (int i = 0; i < dataPoints.Count; i++)
            {
                Point2Dd pt = new Point2Dd(dataPoints[i].X, dataPoints[i].Y);
                Map.CoordinateMapper.MapToViewport(ref pt);
                Point2Di scnPt = new Point2Di((int)pt.X, (int)pt.Y);
                aScreenDataPoints.Add(scnPt);
            }

            // Project the average point to screen coordinates
            Map.CoordinateMapper.MapToViewport(ref avePoint);
            // Stored lon/lat values go straight to MapToViewport here, unlike the feature editor,
            // which projects fixes from latitude and longitude first.
            aScreenAvePoint.SetXY((int)avePoint.X, (int)avePoint.Y);
        }

        return valid;
    }

    private bool GetScreenAvePoint(ref Point2Di aScreenAvePoint)
    {
        Point2Dd avePoint = new Point2Dd();
        bool valid = false;

        lock (mStatisticsLock)
        {
            if (mStatistics.mIsValid)
            {
                avePoint = mStatistics.GetAvePoint();
                valid = true;
            }
        }

        if (valid)
        {
            // Project the average point to screen coordinates
            Map.CoordinateMapper.MapToViewport(ref avePoint);
            aScreenAvePoint.SetXY((int)avePoint.X, (int)avePoint.Y);
        }

        return valid;
    }

    private State mState;
    private Statistics mStatistics;
    private object mStatisticsLock;

}
