namespace WelvaZo.Core
{
    /// <summary>
    /// When imagery is not available, this provides a shaded-relief view of terrain by applying a uniform lightness to the 
    /// entire terrain, and then applying a lighting effect (makes things darker in the shadows.)
    /// </summary>
    public class DaylightShader : Shader
    {
        /// <summary>
        /// Paints every pixel one fixed color, so the visible relief comes only from lighting and
        /// water.
        /// </summary>
        public override string GetPersistName()
        {
            return "Daylight";
        }

        public override string GetDisplayName()
        {
            return Localization.GetString("core_daylight_shader");
        }

        public DaylightShader() : base()
        {
            mColor = new Color((byte)255, (byte)255, (byte)255);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="aShader"></param>
        public DaylightShader(DaylightShader aShader) : base(aShader)
        {
            mColor = aShader.mColor;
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
        /// This function performs the actual shading on a per-pixel, RGB basis, given elevation data
        /// and other information.  For each data point (point within a terrain grid), for example, this 
        /// will be called and the data written into the rendering bitmap will be queried for the 
        /// shaded color.
        /// </summary>
        /// <param name="aInfo"></param>
        public override void Shade(ShaderInfo aInfo)
        {
            // This assignment takes the shader's own color value, which lighting then changes on
            // aInfo.
            aInfo.mPixelColor = mColor;
            if (aInfo.mIsLightingEnabled)
            {
                AddLighting(aInfo);
            }

            if (aInfo.mIsWaterEnabled)
            {
                AddWater(aInfo);
            }
        }

        Color mColor;
    }
}
