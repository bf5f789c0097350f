/*
 * Sets up a custom-range shader with fixed keys from white at -1.0 through grey and light blue,
 * both at 0.0, to blue at 1.0. The inherited Shade maps each pixel against these keys.
 */
namespace WelvaZo.Core
{
    public class NDWIShader : CustomRangeShader
    {
        public override string GetPersistName()
        {
            return "NDWI";
        }

        public override string GetDisplayName()
        {
            return Localization.GetString("core_ndwi_shader");
        }

        public NDWIShader() : base()
        {
            mNDWIColorRanges = new ElevColorList();
            mNDWIColorRanges.Add(new ElevColor(-1.0f, new Color((byte)255, (byte)255, (byte)255)));
            mNDWIColorRanges.Add(new ElevColor(0.0f, new Color((byte)200, (byte)200, (byte)200)));
            // Because this key shares 0.0 with the previous one, values on either side of zero
            // fall into different spans, so the colour jumps there instead of blending.
            // SetColorRanges then finds a span of 1.0 - (-1.0) = 2.0.
            mNDWIColorRanges.Add(new ElevColor(0.0f, new Color((byte)64, (byte)64, (byte)255)));
            mNDWIColorRanges.Add(new ElevColor(1.0f, new Color((byte)0, (byte)0, (byte)255)));
            SetColorRanges(mNDWIColorRanges);
        }

        public NDWIShader(NDWIShader aShader) : base(aShader)
        {
            mNDWIColorRanges = new ElevColorList(aShader.mNDWIColorRanges);
            SetColorRanges(mNDWIColorRanges);
        }

        private ElevColorList mNDWIColorRanges;
    }
}
