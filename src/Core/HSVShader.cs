namespace WelvaZo.Core
{
    /// <summary>
    /// Blends aross the hue range of hue-saturation-value, which is another way of caused 
    /// Rainbow-like colors to be applied across the elevation range, but instead of 
    /// blending aross discrete RGB colors with a linear progessions, like ColorRampShader,
    /// which starts at blue and blends to green to yellow to orange to red, the HSV shader
    /// outputs a brilliant series of colors based on a more sophisticated hue, saturation value model.
    /// </summary>
    public class HSVShader : Shader
    {
        public override string GetPersistName()
        {
            return "HSV";
        }

        public override string GetDisplayName()
        {
            return Localization.GetString("core_hsv_shader");
        }
        
        public HSVShader() : base()
        {
            mLowColorStart = 0.0;
            mSaturation = 1.0;
            mValue = 1.0;
            mRange = 360.0;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="aShader"></param>
        public HSVShader(HSVShader aShader) : base(aShader)
        {
            mLowColorStart = aShader.mLowColorStart;
            mSaturation = aShader.mSaturation;
            mValue = aShader.mValue;
            mRange = aShader.mRange;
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
            double elevRange = aInfo.mMaxElevMeter - aInfo.mMinElevMeter;
            // This also catches a reversed range, where the minimum is above the maximum.
            if (elevRange < 0.0000001)
            { //use this value when zero to avoid NaNs
                elevRange = 1.0;
            }

            // With a start of 0 and a range of 360, the lowest elevation gets hue 0 and the
            // highest gets 360.
            double hue = (mRange * ((aInfo.mElevMeter - aInfo.mMinElevMeter) / elevRange)) + mLowColorStart;
            if (hue >= 360.0)
            { //reset for proper wrapping
                // Wraps the hue back into 0 to 360. For example, 370 becomes 10 and 360 becomes 0.
                hue -= ((int)(hue / 360.0) * 360.0);
            }

            if (!mIsColorReversed)
            { //correct direction
                // Not reversing flips the hue, so 0 becomes 360; HsvToRgb wraps sector 6 back
                // to sector 0.
                hue = 360.0 - hue;
            }

            double red = 0.0f;
            double green = 0.0f;
            double blue = 0.0f;

            HsvToRgb(hue, mSaturation, mValue, ref red, ref green, ref blue);

            aInfo.mPixelColor.R = ClampToByte(255 * red);
            aInfo.mPixelColor.G = ClampToByte(255 * green);
            aInfo.mPixelColor.B = ClampToByte(255 * blue);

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

        /// <summary>
        /// transforms the HSV value into a RGB value, with the output R, G, and B values each in the range of 0 to 1
        /// </summary>
        /// <param name="aHue"></param>
        /// <param name="aSaturation"></param>
        /// <param name="aValue"></param>
        /// <param name="aRed"></param>
        /// <param name="aGreen"></param>
        /// <param name="aBlue"></param>
        private void HsvToRgb(double aHue, double aSaturation, double aValue, ref double aRed, ref double aGreen, ref double aBlue)
        {
            double s, v, r, g, b, f, p, q, t;
            int i;

            s = aSaturation;
            v = aValue;

            double hueSector = aHue / 60.0;
            // A hue of exactly 360 gives sector 6. It is wrapped to sector 0, which at f = 0
            // matches red, the same as a hue of 0.
            if (hueSector >= 6.0)
            {
                hueSector -= 6.0;
            }
            i = (int)hueSector;  // which 60-degree sector of the color wheel does the hue lie in
            f = hueSector - i; // fractional part denotes where it lies in the given degree
            p = v * (1.0 - s);
            q = v * (1.0 - (s * f));
            t = v * (1.0 - (s * (1.0 - f)));

            switch (i)
            {
                case 0:
                    r = v;
                    g = t;
                    b = p;
                    break;
                case 1:
                    r = q;
                    g = v;
                    b = p;
                    break;
                case 2:
                    r = p;
                    g = v;
                    b = t;
                    break;
                case 3:
                    r = p;
                    g = q;
                    b = v;
                    break;
                case 4:
                    r = t;
                    g = p;
                    b = v;
                    break;
                default:
                    r = v;
                    g = p;
                    b = q;
                    break;
            }

            aRed = r;
            aGreen = g;
            aBlue = b;
        }

        /// <summary>
        /// Ensures the returned value is in the proper range, as defined by the range of possible byte values
        /// </summary>
        /// <param name="aVal"></param>
        /// <returns></returns>
        private byte ClampToByte(double aVal)
        {
            if (aVal < 0.0) return 0;
            if (aVal > 255.0) return 255;
            // Values below 1 become 0, because the cast drops the fraction.
            return (byte)aVal;
        }

        //variables used in calculating the resulting output colors
        double mLowColorStart;
        double mSaturation;
        double mValue;
        double mRange;
    }
}
