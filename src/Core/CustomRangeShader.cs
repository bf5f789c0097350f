using System;


namespace WelvaZo.Core
{
    /// <summary>
    /// Maps a value to a color through a sorted list of key points. The value can be an elevation,
    /// a slope in degrees, or a value scaled or wrapped into the list's span.
    /// </summary>
    public abstract class CustomRangeShader : Shader
    {
        //contains key-value pairs that correlated user-specified elevations to colors, used in shading
        public struct ElevColor : IComparable<ElevColor>
        {
            public ElevColor(float aElev, Color aColor)
            {
                mElev = aElev;
                mColor = aColor;
            }
            //copy constructor
            public ElevColor(ElevColor aElevColor)
            {
                mElev = aElevColor.mElev;
                mColor = aElevColor.mColor;
            }

            public int CompareTo(ElevColor aOther)
            {
                // Ordering uses only the elevation, so keys with equal elevations keep an
                // undefined order after Sort.
                return (this.mElev.CompareTo(aOther.mElev));
            }

            //the specified elevation for this color
            public float mElev;
            //the color to use for this elevation
            public Color mColor;
        }

        /// <summary>
        /// A list of elevation/color pairs
        /// </summary>
        public class ElevColorList : ListEx<ElevColor> 
        {
            public ElevColorList() { }

            public ElevColorList (int aCapacity) : base(aCapacity) { }

            public ElevColorList(ElevColorList aList)
            {
                foreach (ElevColor value in aList)
                {
                    Add(new ElevColor(value));
                }
            }
        }

        public CustomRangeShader()
        {
            mBlendColors = true;
            mScaleColors = false;
            mShadeSlopeValues = false;
            mWrapColors = false;
            mElevRange = 0.0f;
            mColorRanges = new ElevColorList();
        }

        public CustomRangeShader(CustomRangeShader aShader) : base(aShader)
        {
            mBlendColors = aShader.mBlendColors;
            mScaleColors = aShader.mScaleColors;
            mShadeSlopeValues = aShader.mShadeSlopeValues;
            mWrapColors = aShader.mWrapColors;
            mElevRange = aShader.mElevRange;
            mColorRanges = new ElevColorList(aShader.mColorRanges);
        }

        /// <summary>
        /// Returns true if the getting slope and aspect information is required
        /// </summary>
        /// <returns></returns>
        public override bool IsSlopeInfoRequired()
        {
            return mShadeSlopeValues;
        }

        /// <summary>
        /// Sets the color elevation data
        /// </summary>
        /// <param name="aColorRanges"></param>
        public void SetColorRanges(ElevColorList aColorRanges)
        {
            // make a copy of the list and assign it
            mColorRanges = new ElevColorList(aColorRanges);
            // Shade relies on ascending order, since it walks the keys from low to high.
            mColorRanges.Sort();

            if (!mColorRanges.IsEmpty())
            {
                // This is the span of the list itself, not of the data; scaling maps the data onto
                // this span.
                mElevRange = mColorRanges.Last().mElev - mColorRanges.First().mElev;
            }
            else
            {
                mElevRange = 0.0f;
            }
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
            if (!mColorRanges.IsEmpty())
            {
                float testElevValue = aInfo.mElevMeter;

                if (mShadeSlopeValues)
                {
                    // Slope mode compares degrees against the key values and skips reversal,
                    // scaling and wrapping.
                    testElevValue = (float)MathUtils.RadToDeg(aInfo.mSlopeRad); // we use the slope for the test elevation
                }
                else
                {
                    if (mIsColorReversed)
                    {
                        // Reflects the value within the data range, so the minimum becomes the
                        // maximum and the maximum becomes the minimum.
                        testElevValue = aInfo.mMaxElevMeter - testElevValue +
                                           aInfo.mMinElevMeter;
                    }

                    if (mScaleColors && aInfo.mMaxElevMeter > aInfo.mMinElevMeter)
                    {
                        float actualElevRange = aInfo.mMaxElevMeter - aInfo.mMinElevMeter;
                        // Maps the data range onto the list's span. With data from 100 to 300 and
                        // keys from 0 to 1000, an elevation of 200 becomes 500.
                        testElevValue = (testElevValue - aInfo.mMinElevMeter) / actualElevRange *
                                           mElevRange + mColorRanges.First().mElev;
                    }
                    else if (mWrapColors && mColorRanges.Count > 1)
                    { //wraps the key colors around to correspond to the actual shifts in elevation
                        float minValue = mColorRanges.First().mElev;
                        float maxValue = mColorRanges.Last().mElev;
                        float rangeValue = maxValue - minValue;
                        if (testElevValue > maxValue)
                        {
                            // With keys from 0 to 1000, an elevation of 1250 becomes 250.
                            testElevValue = (testElevValue - minValue) % rangeValue + minValue;
                        }
                        else if (testElevValue < minValue)
                        {
                            // With keys from 0 to 1000, an elevation of -250 becomes 750.
                            testElevValue = rangeValue - (minValue - testElevValue) % rangeValue + minValue;
                        }
                    }
                }

                if (testElevValue <= mColorRanges[0].mElev)
                { // set to the same color as the minimum elevation in the list
                    aInfo.mPixelColor = mColorRanges[0].mColor;
                }
                else
                {
                    int lastIndex = mColorRanges.Count - 1;
                    ElevColor lowColor = mColorRanges.First();
                    ElevColor highColor = lowColor;
                    int index;
                    // Stops at the first key at or above the value. When two keys share an
                    // elevation, such as 0 in the global list, a value just above it blends from
                    // the second key, which gives a sharp step there.
                    for (index = 0; index < lastIndex; index++)
                    {
                        highColor = mColorRanges[index + 1];
                        if (highColor.mElev >= testElevValue)
                        {
                            break;
                        }

                        lowColor = highColor;
                    }

                    // The index reaches lastIndex only when every key is below the value.
                    if (index == lastIndex)
                    { // set to color of max value condition
                        aInfo.mPixelColor = mColorRanges.Last().mColor;
                    }
                    else if (!mBlendColors)
                    { // don't blend, but set to color of low value condition
                        aInfo.mPixelColor = lowColor.mColor;
                    }
                    else
                    { // actually blend the colors
                        // The divisor cannot be zero here: lowColor is strictly below the value,
                        // and highColor is at or above it.
                        float colorBlend = (testElevValue - lowColor.mElev) / (highColor.mElev - lowColor.mElev);

                        aInfo.mPixelColor.BlendColors(lowColor.mColor, highColor.mColor, colorBlend);
                    }
                }
                
            }
            
            //add lighting as necessary
            if (aInfo.mIsLightingEnabled)
            {
                AddLighting(aInfo);
            }

            //add water as necessary
            if (aInfo.mIsWaterEnabled)
            {
                AddWater(aInfo);
            }
        }

        /// <summary>
        /// When true, colors are blended across the elevation range
        /// </summary>
        protected bool mBlendColors;
        /// <summary>
        /// When true, elevations are scaled to the user-specified (mElevRange) elevation range
        /// </summary>
        protected bool mScaleColors;
        /// <summary>
        /// When true, slope values get shaded 
        /// </summary>
        protected bool mShadeSlopeValues;
        /// <summary>
        /// When true, colors wrap as they move outside of color range
        /// </summary>
        protected bool mWrapColors;
        /// <summary>
        /// The user-specific elevation range over which to cover
        /// </summary>
        protected float mElevRange;
        /// <summary>
        /// The user-supplied color ranges, which correspond to the semantic meaning of the shader, such as NDVI where negative values are more blue, positive values are more green, etc.
        /// </summary>
        protected ElevColorList mColorRanges;
    }
}
