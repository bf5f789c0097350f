/*
 * Holds a colour as hue in degrees plus saturation and lightness in the range 0 to 1, and converts
 * to and from RGB Color values. Building from a Color, or setting the Color property, runs
 * FromRGB, which overwrites all three fields. Reading Color runs ToRGB again on every call, so
 * nothing is cached. Only Lightness is clamped when set, and the numeric constructor caps its
 * inputs from above only.
 */
using System;

namespace WelvaZo.Core
{
    public struct HSLColor
    {
        private double mHue;
        private double mSaturation;
        private double mLightness;

        public HSLColor(double aHue, double aSaturation, double aLightness)
        {
            mHue = Math.Min(360.0, aHue);
            mSaturation = Math.Min(1.0, aSaturation);
            mLightness = Math.Min(1.0, aLightness);
        }

        public HSLColor(Color aColor)
        {
            // A struct constructor must assign every field before it calls an instance method, so
            // these temporary values are set first and FromRGB then overwrites them.
            mHue = 0.0;
            mSaturation = 1.0;
            mLightness = 1.0;

            FromRGB(aColor);
        }

        public double Hue
        {
            get { return mHue; }
            set { mHue = value; }
        }

        public double Saturation
        {
            get { return mSaturation; }
            set { mSaturation = value; }
        }
        public double Lightness
        {
            get { return mLightness; }

            set
            {
                mLightness = value;
                if (mLightness < 0.0)
                    mLightness = 0.0;
                if (mLightness > 1.0)
                    mLightness = 1.0;
            }
        }

        public Color Color
        {
            get { return ToRGB(); }
            set { FromRGB(value); }
        }

        private void FromRGB(Color aColor)
        {
            double r = (aColor.R / 255.0);
            double g = (aColor.G / 255.0);
            double b = (aColor.B / 255.0);
            double min = Math.Min(Math.Min(r, g), b);
            double max = Math.Max(Math.Max(r, g), b);

            mHue = 0;

            // Grey inputs, where min equals max, keep hue 0, because the divisions below would
            // otherwise divide by zero.
            if (min != max)
            {
                // The +360 branch keeps red-dominant hues in the range 0 to 360; for example, r=1,
                // g=0, b=0.5 gives 60*(-0.5)+360 = 330.
                if (r == max && g >= b)
                    mHue = 60 * ((g - b) / (max - min)) + 0;
                else if (r == max && g < b)
                    mHue = 60 * ((g - b) / (max - min)) + 360;
                else if (g == max)
                    mHue = 60 * ((b - r) / (max - min)) + 120;
                else if (b == max)
                    mHue = 60 * ((r - g) / (max - min)) + 240;
            }

            mLightness = (min + max) / 2;
            if (mLightness == 0 || min == max)
            {
                mSaturation = 0;
            }
            else
            {
                // Chroma is divided by 2L up to the midpoint and by 2-2L above it; for example,
                // pure red gives L=0.5 and S=1/1=1.
                if (mLightness > 0.0 && mLightness <= 0.5)
                {
                    mSaturation = (max - min) / (2 * mLightness);
                }
                else if (mLightness > 0.5)
                {
                    mSaturation = (max - min) / ((2 - 2 * mLightness));
                }
            }
        }

        private Color ToRGB()
        {
            double r = mLightness;
            double g = mLightness;
            double b = mLightness;
            double tempq;

            if (mSaturation == 0)
            {
                return new Color((byte)(r * 255), (byte)(g * 255), (byte)(b * 255), 255);
            }
            else
            {
                if (mLightness < 0.5)
                    tempq = mLightness * (1.0 + mSaturation);
                else
                    tempq = (mLightness + mSaturation) - (mLightness * mSaturation);

                // tempq and prime are the upper and lower channel levels, and each channel is
                // interpolated between them.
                double prime = 2.0 * mLightness - tempq;
                double h;

                h = mHue / 360;
                // Red, green and blue sample the hue shifted by +1/3, 0 and -1/3 of a turn, and
                // the steps below wrap each value back into 0 to 1.
                double[] t = { h + 1.0 / 3.0, h, h - 1.0 / 3.0 };
                double[] trgb = { 0, 0, 0 };

                for (int i = 0; i < 3; i++)
                {
                    if (t[i] < 0)
                        t[i]++;
                    if (t[i] > 1)
                        t[i]--;
                    // The ramp rises in the first sixth, stays at tempq up to 0.5, falls until 2/3
                    // and then stays at prime; for example, hue 0 with S=1 and L=0.5 gives tempq=1
                    // and prime=0, so red t=1/3 gives 1, green t=0 gives 0, and blue t=2/3 gives
                    // 0.
                    if (t[i] < 1.0 / 6.0)
                        trgb[i] = prime + ((tempq - prime) * 6 * t[i]);
                    else if (t[i] >= 1.0 / 6.0 && t[i] < 0.5)
                        trgb[i] = tempq;
                    else if (t[i] >= 0.5 && t[i] < 2.0 / 3.0)
                        trgb[i] = prime + ((tempq - prime) * 6 * (2.0 / 3.0 - t[i]));
                    else
                        trgb[i] = prime;

                    trgb[i] *= 255;
                }
                // The byte casts truncate rather than round, and alpha is always 255.
                return new Color((byte)trgb[0], (byte)trgb[1], (byte)trgb[2], 255);
            }
        }
    }
}
