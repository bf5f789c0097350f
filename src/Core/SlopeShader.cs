namespace WelvaZo.Core
{
    /// <summary>
    /// This shader applies a black-to-white-or-custom-colors progression to slope values within a terrain grid
    /// </summary>
    public class SlopeShader : Shader
    {
        public override string GetPersistName()
        {
            return "Slope";
        }

        public override string GetDisplayName()
        {
            return Localization.GetString("core_slope_shader");
        }

        public SlopeShader() : base()
        {
            mMinSlopeRad = 0.0f;
            mMinSlopeColor = new Color((byte)255, (byte)255, (byte)255);
            // By default, slopes of 15 degrees or more are fully black and flat ground is white.
            mMaxSlopeRad = (float)MathUtils.DegToRad(15);
            mMaxSlopeColor = new Color((byte)0, (byte)0, (byte)0);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="aShader"></param>
        public SlopeShader(SlopeShader aShader) : base(aShader)
        {
            mMinSlopeRad = aShader.mMinSlopeRad;
            mMinSlopeColor = aShader.mMinSlopeColor;
            mMaxSlopeRad = aShader.mMaxSlopeRad;
            mMaxSlopeColor = aShader.mMaxSlopeColor;
        }
        
        /// <summary>
        /// Returns true if the getting elevation data is required in order for the shader to properly work,
        /// returns false if not, such as when other data can be blended in to create a valid color.
        /// </summary>
        /// <returns></returns>
        public override bool IsElevationRequired()
        {
            return false;
        }

        /// <summary>
        /// Returns true if the getting slope and aspect information is required
        /// </summary>
        /// <returns></returns>
        public override bool IsSlopeInfoRequired()
        {
            return true;
        }

        /// <summary>
        /// This function performs the actual shading on a per-pixel, RGB basis, given elevation data
        /// and other information.  For each data point (point within a terrain grid), for example, this 
        /// will be called and the data written into the rendering bitmap will be queried for the 
        /// shaded color.
        /// </summary>
        /// <param name="aInfo"></param>
        public override void Shade(ShaderInfo aInfo)
        {
            // Lighting is never applied here, even when it is enabled; only water is applied.
            if (aInfo.mSlopeRad <= mMinSlopeRad)
            { //too small, thus the same as the minimum
                aInfo.mPixelColor = mMinSlopeColor;
            }
            else if (aInfo.mSlopeRad >= mMaxSlopeRad)
            { //too big, thus the same as the maximum
                aInfo.mPixelColor = mMaxSlopeColor;
            }
            else
            { //blend 
                // The divisor is positive, because this branch runs only when the slope lies
                // strictly between the minimum and the maximum.
                float shadeVal = (aInfo.mSlopeRad - mMinSlopeRad) / (mMaxSlopeRad - mMinSlopeRad);


                aInfo.mPixelColor.BlendColors(mMinSlopeColor, mMaxSlopeColor, shadeVal);

            }

            if (aInfo.mIsWaterEnabled)
            {
                AddWater(aInfo);
            }
        }
        
        //control variables
        private float mMinSlopeRad;
        private Color mMinSlopeColor;
        private float mMaxSlopeRad;
        private Color mMaxSlopeColor;
    }
}
