namespace WelvaZo.Core
{
 /// <summary>
 /// This shader produces output colors in a blue-cyan-green-yellow-red sequence across the elevation range,
 /// designed to show a very large variety of elevation values.  This should be avoided if working with 
 /// elevation values produced by sea-surface radar scans, laser airborne scans, or camera-based airborne
 /// scans, as there tends to be irrelevant detail at the "native" resolution since no ground is being mapped: it's the tops of trees, 
 /// sides of peaks, bodies of water, power lines, and so forth.
 /// </summary>
    public class AtlasShader : Shader
    {
        public override string GetPersistName()
        {
            return "Atlas";
        }

        public override string GetDisplayName()
        {
            return Localization.GetString("core_atlas_shader");
        }

        public AtlasShader() : base() { }
        public AtlasShader(AtlasShader aShader) : base(aShader) { }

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
                // Spreads the data range over 3840 steps, with 0 for the minimum and 3839 for the
                // maximum.
                shadeVal = (int)(3839.0f * (aInfo.mElevMeter - aInfo.mMinElevMeter) / (aInfo.mMaxElevMeter - aInfo.mMinElevMeter));
            }

            if (mIsColorReversed)
            { //reverse colours
                shadeVal = 3839 - shadeVal;
            }

            if (shadeVal > 3839)
            {
                shadeVal = 3839; // saturate
            }
            else if (shadeVal < 0)
            {
                shadeVal = 0; // saturate
            }

            // The bands get wider as the value rises: 256, 512, 1024 and 2048 steps. The right
            // shifts by 1, 2 and 3 spread each band over 0 to 255 color levels.
            if (shadeVal < 256) // blue-ish --> cyan-ish
            {
                aInfo.mPixelColor.R = 0;
                aInfo.mPixelColor.G = (byte)(shadeVal & 0xFF);
                aInfo.mPixelColor.B = 255;
            }
            else if (shadeVal < 768) // cyan-ish --> green-ish
            {
                aInfo.mPixelColor.R = 0;
                aInfo.mPixelColor.G = 255;
                aInfo.mPixelColor.B = (byte)(255 - (((shadeVal - 256) & 0x01FF) >> 1));
            }
            else if (shadeVal < 1792) // green-ish --> yellow-ish
            {
                aInfo.mPixelColor.R = (byte)(((shadeVal - 768) & 0x03FF) >> 2);
                aInfo.mPixelColor.G = 255;
                aInfo.mPixelColor.B = 0;
            }
            else // yellow-ish --> red-ish
            {
                aInfo.mPixelColor.R = 255;
                aInfo.mPixelColor.G = (byte)(255 - (((shadeVal - 1792) & 0x07FF) >> 3));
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
