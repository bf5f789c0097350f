namespace WelvaZo.Core
{
    /// <summary>
    /// Class used to pass a variety of information to the shaders
    /// </summary>
    public class ShaderInfo
    {
        /// <summary>
        /// Every value starts at zero or false, with a black pixel and a default normal, until the
        /// caller fills it in for each pixel.
        /// </summary>
        public ShaderInfo()
        {
            mMinElevMeter = 0.0f;
            mMaxElevMeter = 0.0f;
            mElevMeter = 0.0f;
            mIsLightingEnabled = false;
            mSlopeRad = 0.0f;
            mNormal = new Vector();
            mIsWaterEnabled = false;
            mWaterLevelMeter = 0.0f;
            mPixelColor = new Color((byte)0, (byte)0, (byte)0);
        }

        public ShaderInfo(ShaderInfo aInfo)
        {
            mMinElevMeter = aInfo.mMinElevMeter;
            mMaxElevMeter = aInfo.mMaxElevMeter;
            mElevMeter = aInfo.mElevMeter;
            mIsLightingEnabled = aInfo.mIsLightingEnabled;
            mSlopeRad = aInfo.mSlopeRad;
            // The normal is copied, while the pixel color is assigned directly from the source.
            mNormal = new Vector(aInfo.mNormal);
            mIsWaterEnabled = aInfo.mIsWaterEnabled;
            mWaterLevelMeter = aInfo.mWaterLevelMeter;
            mPixelColor = aInfo.mPixelColor;
        }

        /// <summary>
        /// The minimum elevation value within the set of elevation values being shaded
        /// </summary>
        public float mMinElevMeter;
        /// <summary>
        /// The maximum elevation value within the set of elevation values being shaded
        /// </summary>
        public float mMaxElevMeter;
        /// <summary>
        /// The elevation at the pixel being shaded 
        /// </summary>
        public float mElevMeter;
        /// <summary>
        /// Set to true if lighting is enabled
        /// </summary>
        public bool mIsLightingEnabled;
        /// <summary>
        /// The slope at the pixel being shaded
        /// </summary>
        public float mSlopeRad;
        /// <summary>
        /// The surface normal at the pixel being shaded
        /// </summary>
        public Vector mNormal;
        /// <summary>
        /// Set to true if water is enabled
        /// </summary>
        public bool mIsWaterEnabled; 
        /// <summary>
        /// The water level, if water is enabled
        /// </summary>
        public float mWaterLevelMeter; 
        /// <summary>
        /// The pixel color assigned after shading
        /// </summary>
        public Color mPixelColor;
    }
}
