namespace WelvaZo.Core
{
    // Altitude modes taken from KML spec
    public enum AltitudeMode : byte
    {
        Unspecified,
        Absolute,
        RelativeToGround,
        ClampToGround,
        RelativeToSeaFloor,
        ClampToSeaFloor,
        Depth,
        /// <summary>
        /// NumModes equals 7, the count of the modes above it; it is not itself a mode.
        /// </summary>
        NumModes
    }
}
