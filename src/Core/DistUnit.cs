/*
 * Distance unit codes; LastValid and LastLinear alias Seconds and NauticalMiles, and Unknown needs
 * the signed byte.
 */
namespace WelvaZo.Core
{
    public enum DistUnit : sbyte
    {
        Chains,
        Feet,
        Kilometers,
        Meters,
        Miles,
        Rods,
        Varas,
        Yards,
        NauticalMiles,
        Degrees,
        PercentLen,
        Minutes,
        Seconds,
        NumUnits,
        LastValid = 12,
        LastLinear = 8,
        Unknown = -1
    }
}
