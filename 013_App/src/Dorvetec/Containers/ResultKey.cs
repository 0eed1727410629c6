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
    public readonly string ScenarioName;
    public readonly string DataItem;
    public readonly string StatisticType;
    public readonly string StatisticCategory;
    public readonly string TimePeriod;
    public readonly string CqA;
    public readonly string ObjectName;
    public readonly string ObjectType;
    private readonly string _displayName;

    public ResultKey( string scenarioName, string dataItem, string statisticType, string statisticCategory, string timePeriod, string dataSource, string objectName, string objectType, string displayName )
    {
        ScenarioName = scenarioName;
        DataItem = dataItem;
        StatisticType = statisticType;
        StatisticCategory = statisticCategory;
        TimePeriod = timePeriod;
        CqA = dataSource;
        ObjectName = objectName;
        ObjectType = objectType;
        _displayName = displayName;
    }

    public string DataSource => CqA;

    /// <summary>
    /// The name shown for the statistic's series.
    /// </summary>
    public string GetDisplayName() => _displayName;

    /// <summary>
    /// The name shown for a series: its display name where it has one, else its statistic.
    /// </summary>
    public static string SeriesDisplayString( string statisticType, string timePeriod, string displayName )
    {
        return string.IsNullOrEmpty( displayName ) ? statisticType : displayName;
    }

    private string[] Names() => new[] { ScenarioName, ObjectType, ObjectName, CqA, TimePeriod, StatisticCategory, DataItem, StatisticType };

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
