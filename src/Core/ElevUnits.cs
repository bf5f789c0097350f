/*
 * Elevation unit codes; LastValid aliases Millifeet, and the signed byte allows Unknown as -1.
 */
namespace WelvaZo.Core
{
    public enum ElevUnits : sbyte
    {
        Meters,
        Decimeters,
        Centimeters,
        Millimeters,
        Feet,
        Decifeet,
        Inches,
        Centifeet,
        Millifeet,
        NumUnits,
        LastValid = 8,
        Unknown = -1
    }
}
