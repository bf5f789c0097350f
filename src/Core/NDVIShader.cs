/*
 * Sets up a custom-range shader with four fixed keys, from blue at -0.2 through white at 0.0 to
 * greens at 0.3 and 0.6. The inherited Shade maps each pixel's value against these keys.
 */
namespace WelvaZo.Core
{
    public class NDVIShader : CustomRangeShader
    {
        public override string GetPersistName()
        {
            return "NDVI";
        }

        public override string GetDisplayName()
        {
            return Localization.GetString("core_ndvi_shader");
        }

        public NDVIShader() : base()
        {
            mNDVIColorRanges = new ElevColorList();
            mNDVIColorRanges.Add(new ElevColor(-0.2f, new Color((byte)0, (byte)0, (byte)255)));
            mNDVIColorRanges.Add(new ElevColor(0.0f, new Color((byte)255, (byte)255, (byte)255)));
            mNDVIColorRanges.Add(new ElevColor(0.3f, new Color((byte)0, (byte)128, (byte)0)));
            mNDVIColorRanges.Add(new ElevColor(0.6f, new Color((byte)0, (byte)64, (byte)0)));
            // SetColorRanges stores a sorted copy and sets the key span to 0.6 - (-0.2) = 0.8,
            // which is used when colour scaling is on.
            SetColorRanges(mNDVIColorRanges);
        }

        public NDVIShader(NDVIShader aShader) : base(aShader)
        {
            mNDVIColorRanges = new ElevColorList(aShader.mNDVIColorRanges);
            SetColorRanges(mNDVIColorRanges);
        }

        private ElevColorList mNDVIColorRanges;
    }
}
