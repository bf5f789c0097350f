/*
 * Area unit codes in one byte; NumUnits gives their count, six.
 */
namespace WelvaZo.Core
{
    public enum AreaUnits : byte
    {
        Acres,
        Hectares,
        SqFt,
        SqMeters,
        SqKM,
        SqMiles,
        NumUnits
    }
}
