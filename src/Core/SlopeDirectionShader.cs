using System;


namespace WelvaZo.Core
{
    /// <summary>
    /// Shades terrain based on the slope direction, also known as "aspect," or the compass direction a slope points towards, 
    /// considered in the arc from 0 to 360 degrees, from North, to East, to South, to West.
    /// This shader is best applied to fine-resolution data sets like airborne-laser data, enabling to very precise detection
    /// of subtle terrain features.
    /// </summary>
    public class SlopeDirectionShader : CustomRangeShader
    {
        public override string GetPersistName()
        {
            return "SlopeDirection";
        }

        public override string GetDisplayName()
        {
            return Localization.GetString("core_slope_direction_shader");
        }

        public override bool IsElevationRequired()
        {
            return false;
        }

        public override bool IsSlopeInfoRequired()
        {
            return true;
        }

        public SlopeDirectionShader() : base()
        {
            mOffset = 0.0f;
            mSlopeDirectionColorRanges = new ElevColorList();
            mSlopeDirectionColorRanges.Add(new ElevColor(0.0f, new Color((byte)0, (byte)255, (byte)0)));
            mSlopeDirectionColorRanges.Add(new ElevColor(900.0f, new Color((byte)0, (byte)0, (byte)255)));
            mSlopeDirectionColorRanges.Add(new ElevColor(1800.0f, new Color((byte)255, (byte)0, (byte)0)));
            mSlopeDirectionColorRanges.Add(new ElevColor(2700.0f, new Color((byte)255, (byte)255, (byte)255)));
            mSlopeDirectionColorRanges.Add(new ElevColor(3600.0f, new Color((byte)0, (byte)255, (byte)0)));
            SetColorRanges(mSlopeDirectionColorRanges);
        }

        public SlopeDirectionShader(SlopeDirectionShader aShader) : base(aShader)
        {
            mOffset = aShader.mOffset;
            mSlopeDirectionColorRanges = new ElevColorList(aShader.mSlopeDirectionColorRanges);
            SetColorRanges(mSlopeDirectionColorRanges);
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
            // Aspect in tenths of a degree, from 0 to 3599, so it matches the key values from 0 to
            // 3600.
            short slopeDir = GetSlopeDirection(aInfo);

            // The aspect is passed through the elevation field for the base shader, so the real
            // elevation must be put back afterwards, and water is added only then, since its test
            // reads the elevation.
            float origElev = aInfo.mElevMeter;
            bool isWaterEnabled = aInfo.mIsWaterEnabled;
            aInfo.mIsWaterEnabled = false;

            if (mOffset == 0.0f)
            {
                aInfo.mElevMeter = slopeDir;
            }
            else
            {
                // With an offset of 45 degrees, an aspect of 3500 becomes (3500 + 450) % 3600 =
                // 350.
                aInfo.mElevMeter = (slopeDir + (short)(mOffset * 10.0)) % 3600;
            }

            base.Shade(aInfo);

            aInfo.mElevMeter = origElev;
            aInfo.mIsWaterEnabled = isWaterEnabled;
            if (isWaterEnabled)
            {
                AddWater(aInfo);
            }
        }

        protected short GetSlopeDirection(ShaderInfo aInfo)
        {
            // Adding 0.5 before multiplying by 10 shifts the value by half a degree, not by half a
            // tenth.
            short retVal = (short)((MathUtils.RadToDeg(Math.Atan2(-aInfo.mNormal.J, aInfo.mNormal.I)) + 0.5) * 10.0);
            if (retVal < 0)
            {
                retVal += 3600;    // make sure this value is positive, azimuths from 0 to 360.0
            }

            // Turns a counterclockwise angle measured from east into a clockwise azimuth from
            // north. For example, an angle of 0, facing east, becomes 900.
            retVal = (short)(900 - retVal); // make North (pointing up) equal to zero degrees, as the azimuth is along the X-axis

            if (retVal < 0)
            {
                retVal += 3600;
            }

            return retVal;
        }

        float mOffset;
        private ElevColorList mSlopeDirectionColorRanges;
    }
}
