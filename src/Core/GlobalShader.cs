namespace WelvaZo.Core
{
    /// <summary>
    /// This shader is designed to show elevation values over the entire global elevation range, doing so
    /// by creating colors of a hypsometric tint from dark blue (deepest ocean trench), to black (sea level),
    /// to green (low), to orange-brown (high), to white (snow) to provide "at a glance" non-focused elevation information.
    /// This shader is best used when showing a continent, country, state, or even regional study area, but this shader should
    /// not be used when showing a city or building elevation, since, by design, it ignores local structural elevation differences on such small scales.
    /// </summary>
   public class GlobalShader : CustomRangeShader
    {
        public override string GetPersistName()
        {
            return "Global";
        }

        public override string GetDisplayName()
        {
            return Localization.GetString("core_global_shader");
        }

        /// <summary>
        /// Both -8000 and 6000 are end keys; anything below or above them takes the end colors. Sea
        /// level appears twice, so the color jumps from ocean to land at 0 instead of blending.
        /// </summary>
        public GlobalShader() : base()
        {
            mGlobalColorRanges = new ElevColorList();
            mGlobalColorRanges.Add(new ElevColor(-8000.0f, new Color((byte)0, (byte)0, (byte)0)));
            mGlobalColorRanges.Add(new ElevColor(-5000.0f, new Color((byte)0, (byte)0, (byte)255)));
            mGlobalColorRanges.Add(new ElevColor(0.0f, new Color((byte)0xAA, (byte)0xFF, (byte)0xFF)));
            mGlobalColorRanges.Add(new ElevColor(0.0f, new Color((byte)0x4d, (byte)0x7b, (byte)0x00)));
            mGlobalColorRanges.Add(new ElevColor(500.0f, new Color((byte)0x30, (byte)0xFF, (byte)0xB4)));
            mGlobalColorRanges.Add(new ElevColor(1000.0f, new Color((byte)0xFF, (byte)0xFF, (byte)0x00)));
            mGlobalColorRanges.Add(new ElevColor(2500.0f, new Color((byte)0x81, (byte)0x36, (byte)0x00)));
            mGlobalColorRanges.Add(new ElevColor(3200.0f, new Color((byte)0xC0, (byte)0xC0, (byte)0xC0)));
            mGlobalColorRanges.Add(new ElevColor(6000.0f, new Color((byte)0xFF, (byte)0xFF, (byte)0xFF)));
            SetColorRanges(mGlobalColorRanges);
        }

        public GlobalShader(GlobalShader aShader) : base(aShader)
        {

            mGlobalColorRanges = new ElevColorList(aShader.mGlobalColorRanges);
            // The base copy constructor already copied the ranges; calling SetColorRanges again
            // rebuilds them from this class's own list.
            SetColorRanges(mGlobalColorRanges);
        }

        private ElevColorList mGlobalColorRanges;
    }
}
