namespace WelvaZo.Core
{
    /// <summary>
    /// Blends one user-specified color together with another user-specified color
    /// </summary>
    public class GradientShader : Shader
    {
        public override string GetPersistName()
        {
            return "Gradient";
        }

        public override string GetDisplayName()
        {
            return Localization.GetString("core_gradient_shader");
        }

        public GradientShader() : base()
        {
            mLowColor = new Color((byte)0, (byte)0, (byte)0);
            mHighColor = new Color((byte) 255, (byte) 255, (byte) 255);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="aShader"></param>
        public GradientShader(GradientShader aShader) : base(aShader)
        {
            mLowColor = aShader.mLowColor;
            mHighColor = aShader.mHighColor;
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
            // When the data range is empty, every pixel gets the low color, which avoids dividing
            // by zero.
            if (aInfo.mMaxElevMeter != aInfo.mMinElevMeter)
            {
                // Clamping keeps the blend factor within 0 to 1, even when an elevation lies
                // outside the stated range.
                float shadeVal = (MathUtils.ClampToRange(aInfo.mElevMeter, aInfo.mMinElevMeter, aInfo.mMaxElevMeter)
                    - aInfo.mMinElevMeter)
                    / (aInfo.mMaxElevMeter - aInfo.mMinElevMeter);

                if (mIsColorReversed)
                {
                    shadeVal = 1.0f - shadeVal;
                }

                aInfo.mPixelColor.BlendColors(mLowColor, mHighColor, shadeVal);
            }
            else
            {
                aInfo.mPixelColor = mLowColor;
            }

            // add lighting if enabled
            if (aInfo.mIsLightingEnabled)
            {
                AddLighting(aInfo);
            }

            // add water if enabled
            if (aInfo.mIsWaterEnabled)
            {
                AddWater(aInfo);
            }
        }

        Color mLowColor;
        Color mHighColor;
    }
}
