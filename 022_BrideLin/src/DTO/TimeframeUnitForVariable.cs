/*
 * Units for a variable timeframe, numbered from 1, so a default value of 0 names no unit.
 */
namespace BrideLin.DTO
{
    public enum TimeframeUnitForVariable
    {
        Minutes = 1,
        Hours,
        Days,
        Week,
        Month,
        Year
    }
}
