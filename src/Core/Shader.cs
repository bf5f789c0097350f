using System;


namespace WelvaZo.Core
{
    /// <summary>
    /// Base class for all terrain shaders. Subclasses set the pixel color in Shade and may then
    /// apply lighting and water.
    /// </summary>
    public abstract class Shader
    {
        public Shader()
        {
            mIsColorReversed = false;
            mHighlightOffset = 0;
            mMinIntensity = 0;
            mAmbientLightLevel = 0;
            // Also set in the field initializer; the constructor assigns it again so the default
            // stays explicit.
            mLightDirection = new Vector(DEFAULT_LIGHT_DIR_X, DEFAULT_LIGHT_DIR_Y, DEFAULT_LIGHT_DIR_Z);
            mWaterAlpha = 128;
            mWaterColor = new Color((byte)0, (byte)0, (byte)255);
        }

        public Shader(Shader aShader)
        {
            mIsColorReversed = aShader.mIsColorReversed;
            mHighlightOffset = aShader.mHighlightOffset;
            mMinIntensity = aShader.mMinIntensity;
            mAmbientLightLevel = aShader.mAmbientLightLevel;
            mLightDirection = new Vector(aShader.mLightDirection);
            mWaterAlpha = aShader.mWaterAlpha;
            mWaterColor = new Color(aShader.mWaterColor);
        }

        /// <summary>
        /// Gets the name of the shader to use when persisting the shader to disk, such as to save within MapInformation
        /// </summary>
        /// <returns></returns>
        public abstract string GetPersistName();

        /// <summary>
        /// Gets the name of the shader to use when displaying the shader to the user
        /// </summary>
        /// <returns></returns>
        public abstract string GetDisplayName();

        /// <summary>
        /// Returns true if the getting elevation data is required in order for the shader to properly work,
        /// returns false if not, such as when other data can be blended in to create a valid color.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsElevationRequired()
        {
            return true;
        }

        /// <summary>
        /// Returns true if the getting slope and aspect information is required
        /// </summary>
        /// <returns></returns>
        public virtual bool IsSlopeInfoRequired()
        {
            return false;
        }
 
        /// <summary>
        /// This function performs the actual shading on a per-pixel, RGB basis, given elevation data
        /// and other information.  For each data point (point within a terrain grid), for example, this 
        /// will be called and the data written into the rendering bitmap will be queried for the 
        /// shaded color.
        /// </summary>
        /// <param name="aInfo"></param>
        public abstract void Shade(ShaderInfo aInfo);

        /// <summary>
        /// Adds the lighting using the intensity from the computed normal and lighting model to the existing pixel RGB
        /// </summary>
        /// <param name="aInfo"></param>
        protected void AddLighting(ShaderInfo aInfo)
        {
            // GetIntensity returns a value from 0 to 1, so this gives 0 to 255.
            byte intensity = (byte)(GetIntensity(aInfo.mNormal) * 255.0);

            // Squeezes the intensity into the range from 255 down to about mMinIntensity. With a
            // minimum of 100 the range is 155, so an intensity of 0 becomes 255 - 255*155/255 =
            // 100.
            if (mMinIntensity != 0 && intensity != 255)
            {
                uint range = (uint)(255 - mMinIntensity);

                intensity = (byte)Math.Max(Math.Min(255 - ((255 - intensity) * range / 255), 255), 0);
            }

            //multiple the pixel by the intensity
            aInfo.mPixelColor.R = (byte)((intensity * aInfo.mPixelColor.R) >> 8);
            // Shifting right by 8 divides by 256, so full intensity 255 keeps about 255/256 of
            // each channel.
            aInfo.mPixelColor.G = (byte)((intensity * aInfo.mPixelColor.G) >> 8);
            aInfo.mPixelColor.B = (byte)((intensity * aInfo.mPixelColor.B) >> 8);

            if (intensity > 239 && mHighlightOffset > 0)
            { //highlight high intensity values to make them stand out more

                // The highlight grows linearly over intensities 240 to 255. At 255 the full offset
                // is added; at 248 about half of it is added.
                uint highlight = (mHighlightOffset * (uint)(16 - (255 - intensity)) / 16);
                aInfo.mPixelColor.R = (byte)Math.Min(aInfo.mPixelColor.R + highlight, 255);
                aInfo.mPixelColor.G = (byte)Math.Min(aInfo.mPixelColor.G + highlight, 255);
                aInfo.mPixelColor.B = (byte)Math.Min(aInfo.mPixelColor.B + highlight, 255);               
            }
        }

        /// <summary>
        /// Performs the blending of the previously-shaded pixel color with the water color
        /// </summary>
        /// <param name="aInfo"></param>
        protected void AddWater(ShaderInfo aInfo)
        {
            // Only pixels at or below the water level are tinted. An alpha of 0 turns the tint
            // off.
            if (aInfo.mElevMeter <= aInfo.mWaterLevelMeter && mWaterAlpha > 0)
            {
                aInfo.mPixelColor.BlendColors(aInfo.mPixelColor, mWaterColor, mWaterAlpha / 255.0f);
            }
        }

        /// <summary>
        /// Returns the intensity value for the current lighting properties 
        /// </summary>
        /// <param name="aNormal"></param>
        /// <returns></returns>
        protected float GetIntensity(Vector aNormal)
        {
            // The light vector is about (0.5, -0.5, 0.707), which has unit length, so the dot
            // product with a unit normal stays within -1 to 1 before the ambient level is added.
            float retVal = (float)(aNormal.Dot(mLightDirection) + mAmbientLightLevel);

            // Clamped so that surfaces facing away from the light go black and strong ambient
            // light cannot push the value past full.
            if (retVal < 0.0f)
            {
                retVal = 0.0f;
            }
            else if (retVal > 1.0f)
            {
                retVal = 1.0f;
            }

            return retVal;
        }

        // defines the default light direction, which in this case
        // indicates a northwestern light source, which is notable of
        // the northwestern bias of our brains towards light sources when
        // viewing images
        const double DEFAULT_LIGHT_DIR_X = 0.49999998937740603;
        const double DEFAULT_LIGHT_DIR_Y = -DEFAULT_LIGHT_DIR_X;
        const double DEFAULT_LIGHT_DIR_Z = 0.7071067962091636;

        /// <summary>
        /// Set to true if the shading should occur in reverse for each pixel
        /// </summary>
        protected bool mIsColorReversed;
        /// <summary>
        /// The light direction vector
        /// </summary>
        protected Vector mLightDirection = new Vector(DEFAULT_LIGHT_DIR_X, DEFAULT_LIGHT_DIR_Y, DEFAULT_LIGHT_DIR_Z);
        /// <summary>
        /// The ambient light level, which has a "flatting" effect
        /// </summary>
        protected float mAmbientLightLevel;
        /// <summary>
        /// Highlight offset allows 255-level intensity (e.g. red) areas to have an added  
        /// level of intensity (e.g. orange) to add more contrast to the highland areas
        /// </summary>
        protected uint mHighlightOffset;
        /// <summary>
        /// Allows fine-tuning of the shading intensity levels by controlling the lowest
        /// intensity to allow, to deepen the shadows, for example
        /// </summary>
        protected byte mMinIntensity;
        /// <summary>
        /// If non-zero the water color will be integrated into the shading
        /// </summary>
        protected byte mWaterAlpha = 128;
        /// <summary>
        /// The water color, constant for each shader instance
        /// </summary> 
        protected Color mWaterColor = new Color((byte)0, (byte)0, (byte)255);
    }

    public class ShaderList : ListEx<Shader>
    {
        public ShaderList() { }
        public ShaderList(int aCapacity) : base(aCapacity) { }
    }
}
