namespace WelvaZo.Core
{
    /// <summary>
    /// This shader produces output colors in a Rainbow hue sequence across the elevation range,
    /// designed to show a very large variety of elevation values.  This should be avoided if working with 
    /// elevation values produced by sea-surface radar scans, laser airborne scans, or camera-based airborne
    /// scans, as there tends to be irrelevant detail at the "native" resolution since no ground is being mapped: it's the tops of trees, 
    /// sides of peaks, bodies of water, power lines, and so forth.
    /// </summary>
    public class ColorRampShader : Shader
    {
        public override string GetPersistName()
        {
            return "ColorRamp";
        }

        public override string GetDisplayName()
        {
            return Localization.GetString("core_color_ramp_shader");
        }

        public ColorRampShader() : base() { }
        public ColorRampShader(ColorRampShader aShader) : base(aShader) { }

        /// <summary>
        /// This function performs the actual shading on a per-pixel, RGB basis, given elevation data
        /// and other information.  For each data point (point within a terrain grid), for example, this 
        /// will be called and the data written into the rendering bitmap will be queried for the 
        /// shaded color.
        /// </summary>
        /// <param name="aInfo"></param>
        public override void Shade(ShaderInfo aInfo)
        {
            int shadeVal = 0;

            if (aInfo.mMaxElevMeter > aInfo.mMinElevMeter)
            {
                // Spreads the data range over 1024 steps, which form four equal bands of 256.
                shadeVal = (int)(1023.0f * (aInfo.mElevMeter - aInfo.mMinElevMeter) / (aInfo.mMaxElevMeter - aInfo.mMinElevMeter));
            }

            if (mIsColorReversed)
            { //reverse colors
                shadeVal = 1023 - shadeVal;
            }

            if (shadeVal > 1023)
            {
                shadeVal = 1023; // saturate
            }
            else if (shadeVal < 0)
            {
                shadeVal = 0; // saturate
            }

            if (shadeVal < 256) // blue-green
            {
                aInfo.mPixelColor.R = 0;
                aInfo.mPixelColor.G = (byte)(shadeVal & 0xFF);
                aInfo.mPixelColor.B = 255;
            }
            else if (shadeVal < 512) // green
            {
                aInfo.mPixelColor.R = 0;
                aInfo.mPixelColor.G = 255;
                // Subtracting then masking with 0xFF gives 255 down to 0 across this band. For
                // example, 300 gives 211.
                aInfo.mPixelColor.B = (byte)((255 - shadeVal) & 0xFF);
            }
            else if (shadeVal < 768) // yellow-green
            {
                aInfo.mPixelColor.R = (byte)(shadeVal & 0xFF);
                aInfo.mPixelColor.G = 255;
                aInfo.mPixelColor.B = 0;
            }
            else // red
            {
                aInfo.mPixelColor.R = 255;
                // Uses the same masking trick: 768 gives 255 and 1023 gives 0.
                aInfo.mPixelColor.G = (byte)((255 - shadeVal) & 0xFF);
                aInfo.mPixelColor.B = 0;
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
    }
}
