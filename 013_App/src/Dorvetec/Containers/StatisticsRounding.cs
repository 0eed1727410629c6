using System;

namespace Dorvetec.Containers
{

/// <summary>
/// Turns a statistic's double into the decimal its display columns show, never throwing: the
/// values a decimal cannot hold become fixed sentinel numbers (as the portal's statistics give
/// their display values).
/// </summary>
internal static class StatisticsRounding
{
    public static decimal ToDisplayDecimal( double value )
    {
        if ( double.IsNaN( value ) )
            return 400000000000000000000m;

        if ( double.IsInfinity( value ) )
            return 500000000000000000000m;

        try
        {
            return Convert.ToDecimal( value );
        }
        catch ( OverflowException )
        {
            return 600000000000000000000m;
        }
    }
}

}
