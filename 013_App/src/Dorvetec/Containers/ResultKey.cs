using System;

namespace Dorvetec.Containers
{

/// <summary>
/// The names that identify one statistic of a scenario: object type and name, data source, time
/// period, category, data item and statistic, with the name shown for its series. Keys are equal
/// and ordered by the scenario and the identifying names, in the order the results export writes
/// them; the display name only labels the series.
/// </summary>
internal sealed class ResultKey : IEquatable< ResultKey >, IComparable< ResultKey >
{
    public readonly string CQY;
    public readonly string CqC;
    public readonly string Cqb;
    public readonly string CqB;
    public readonly string Cqa;
    public readonly string CqA;
    public readonly string CQZ;
    public readonly string CQy;
    private readonly string _displayName;

    public ResultKey( string scenarioName, string dataItem, string statisticType, string statisticCategory, string timePeriod, string dataSource, string objectName, string objectType, string displayName )
    {
        CQY = scenarioName;
        CqC = dataItem;
        Cqb = statisticType;
        CqB = statisticCategory;
        Cqa = timePeriod;
        CqA = dataSource;
        CQZ = objectName;
        CQy = objectType;
        _displayName = displayName;
    }

    public string DataSource => CqA;

    /// <summary>
    /// The name shown for the statistic's series.
    /// </summary>
    public string A() => _displayName;

    /// <summary>
    /// The name shown for a series: its display name where it has one, else its statistic.
    /// </summary>
    public static string SeriesDisplayString( string statisticType, string timePeriod, string displayName )
    {
        return string.IsNullOrEmpty( displayName ) ? statisticType : displayName;
    }

    public static string A( string statisticType, string timePeriod, string displayName ) => SeriesDisplayString( statisticType, timePeriod, displayName );

    private string[] Names() => new[] { CQY, CQy, CQZ, CqA, Cqa, CqB, CqC, Cqb };

    public int CompareTo( ResultKey other )
    {
        if ( other == null )
            return 1;
        string[] names = Names();
        string[] otherNames = other.Names();
        for ( int i = 0; i < names.Length; i++ )
        {
            int result = string.CompareOrdinal( names[ i ], otherNames[ i ] );
            if ( result != 0 )
                return result;
        }
        return 0;
    }

    public bool Equals( ResultKey other ) => other != null && CompareTo( other ) == 0;

    public override bool Equals( object obj ) => Equals( obj as ResultKey );

    public override int GetHashCode()
    {
        int hash = 17;
        foreach ( string name in Names() )
            hash = unchecked( hash * 31 + ( name == null ? 0 : StringComparer.Ordinal.GetHashCode( name ) ) );
        return hash;
    }
}

}
