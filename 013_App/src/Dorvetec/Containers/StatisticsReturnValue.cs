using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Dorvetec.DorvetecEnums;
using GalteZa;
using App.Expressions3;
using Csv;

namespace Dorvetec.Containers
{

/// <summary>
/// One value a statistic returned in one replication. The identifying columns come from the
/// result key, as in StatisticsReturnValueSummary; the summary columns of a single value are the
/// value itself, with no spread.
/// </summary>
[Obfuscation( Exclude = true )]
internal class StatisticsReturnValue : IScenarioResult, IComparable< StatisticsReturnValue >
{
    private readonly ResultKey _identifier;
    private readonly IUnitContext? _calculationContext;

    public StatisticsReturnValue( ResultKey identifier, int replicationNumber, double value, UnitType unitType, IUnitContext? statisticsCalculationContext )
    {
        _identifier = identifier;
        ReplicationNumber = replicationNumber;
        Value = value;
        UnitType = unitType;
        _calculationContext = statisticsCalculationContext;
    }

    /// <summary>
    /// The value of one observation of a summary: the summary's key, units, context and scenario,
    /// with the observation's sequence as the replication number.
    /// </summary>
    public static StatisticsReturnValue ObservationFrom( StatisticsReturnValueSummary summary, int sequence, double value )
    {
        return new StatisticsReturnValue( summary.Identifier, sequence, value, summary.UnitType, summary.CalculationContext )
        {
            Scenario = summary.Scenario,
            IsInteresting = summary.IsInteresting
        };
    }

    #region Identifying Properties

    [Browsable( false )]
    internal ResultKey Identifier => _identifier;

    [Browsable( false )]
    public IScenario? Scenario { get; internal set; }

    [DisplayName( "Scenario" )]
    public string? ScenarioName => _identifier.ScenarioName;

    [DisplayName( "Replication" )]
    public int ReplicationNumber { get; }

    [DisplayName( "Object Type" )]
    public string ObjectType => _identifier.ObjectType;

    [DisplayName( "Object Name" )]
    public string ObjectName => _identifier.ObjectName;

    [DisplayName( "Display Name" )]
    public string? DisplayName => _identifier.GetDisplayName();

    [DisplayName( "Data Source" )]
    public string DataSource => _identifier.CqA;

    [DisplayName( "Time Period" )]
    public string TimePeriod => _identifier.TimePeriod;

    public string TimePeriodForDisplay => string.IsNullOrWhiteSpace( TimePeriod ) ? "Run" : TimePeriod;

    [DisplayName( "Category" )]
    public string StatisticCategory => _identifier.StatisticCategory;

    [DisplayName( "Statistic" )]
    public string StatisticType => _identifier.StatisticType;

    [DisplayName( "Data Item" )]
    public string DataItem => _identifier.DataItem;

    [Browsable( false )]
    public UnitType UnitType { get; }

    /// <summary>
    /// A value starts interesting; a summary's observation carries the summary's flag.
    /// </summary>
    [Browsable( false )]
    public bool IsInteresting { get; internal set; } = true;

    #endregion

    #region Values

    /// <summary>
    /// The value as returned, in the statistic's base units.
    /// </summary>
    [DisplayName( "Value" )]
    public double Value { get; }

    [Browsable( false )]
    public double Average => CorrectedForUnits( Value );

    [Browsable( false )]
    public double Minimum => CorrectedForUnits( Value );

    [Browsable( false )]
    public double Maximum => CorrectedForUnits( Value );

    /// <summary>
    /// A single value has no spread, so half width and standard deviation are NaN.
    /// </summary>
    [Browsable( false )]
    public double HalfWidth => double.NaN;

    [Browsable( false )]
    public double StandardDeviation => double.NaN;

    /// <summary>
    /// The same conversion as the summary's: into the display units the context chooses, NaN and
    /// infinity untouched.
    /// </summary>
    private double CorrectedForUnits( double val )
    {
        if ( this.UnitType != default( UnitType ) && !double.IsNaN( val ) && !double.IsInfinity( val ) )
            return UnitConverter.ConvertFromBase( this.UnitType, _calculationContext?.GetUnitsFor( this.UnitType ) ?? 0, _calculationContext?.UnitConversions, val );

        return val;
    }

    #endregion

    #region Byte stream

    /// <summary>
    /// Writes the record against the name table its caller built: the table index of each of the
    /// nine names the caller entered (a name not in the table is written as index 0, the empty
    /// slot), then the replication number, the value, the unit type and the interesting flag.
    /// </summary>
    public void WriteToByteStream( BinaryWriter writer, Dictionary< string, int > indices )
    {
        WriteIndex( writer, DataItem, indices );
        WriteIndex( writer, DataSource, indices );
        WriteIndex( writer, ObjectName, indices );
        WriteIndex( writer, ObjectType, indices );
        WriteIndex( writer, ScenarioName, indices );
        WriteIndex( writer, StatisticCategory, indices );
        WriteIndex( writer, StatisticType, indices );
        WriteIndex( writer, TimePeriod, indices );
        WriteIndex( writer, ResultKey.SeriesDisplayString( StatisticType, TimePeriod, DisplayName ), indices );
        writer.Write( ReplicationNumber );
        writer.Write( Value );
        writer.Write( (int)UnitType );
        writer.Write( IsInteresting );
    }

    private static void WriteIndex( BinaryWriter writer, string? name, Dictionary< string, int > indices )
    {
        int index;
        if ( name == null || !indices.TryGetValue( name, out index ) )
            index = 0;
        writer.Write( index );
    }

    /// <summary>
    /// Reads a record that WriteToByteStream wrote, taking the names from the table read before
    /// it. The record holds the series display string where the key takes its display name.
    /// </summary>
    public static StatisticsReturnValue CreateFromByteStream( BinaryReader reader, string[] names, Dictionary< string, int > indices, IUnitContext context )
    {
        var dataItem = names[ reader.ReadInt32() ];
        var dataSource = names[ reader.ReadInt32() ];
        var objectName = names[ reader.ReadInt32() ];
        var objectType = names[ reader.ReadInt32() ];
        var scenarioName = names[ reader.ReadInt32() ];
        var statisticCategory = names[ reader.ReadInt32() ];
        var statisticType = names[ reader.ReadInt32() ];
        var timePeriod = names[ reader.ReadInt32() ];
        var displayName = names[ reader.ReadInt32() ];
        var replicationNumber = reader.ReadInt32();
        var value = reader.ReadDouble();
        var unitType = (UnitType)reader.ReadInt32();
        var isInteresting = reader.ReadBoolean();

        var identifier = new ResultKey( scenarioName, dataItem, statisticType, statisticCategory, timePeriod, dataSource, objectName, objectType, displayName );
        return new StatisticsReturnValue( identifier, replicationNumber, value, unitType, context ) { IsInteresting = isInteresting };
    }

    #endregion

    #region Xml

    private const string XmlElementName = "ReturnValue";

    /// <summary>
    /// Writes the record as one element, its key parts, replication, value, unit and interest as
    /// attributes (numbers in the invariant form).
    /// </summary>
    public void WriteToXml( System.Xml.XmlWriter writer )
    {
        writer.WriteStartElement( XmlElementName );
        WriteAttribute( writer, "Scenario", ScenarioName );
        WriteAttribute( writer, "DataItem", DataItem );
        WriteAttribute( writer, "DataSource", DataSource );
        WriteAttribute( writer, "ObjectName", ObjectName );
        WriteAttribute( writer, "ObjectType", ObjectType );
        WriteAttribute( writer, "StatisticCategory", StatisticCategory );
        WriteAttribute( writer, "StatisticType", StatisticType );
        WriteAttribute( writer, "TimePeriod", TimePeriod );
        WriteAttribute( writer, "DisplayName", DisplayName );
        writer.WriteAttributeString( "Replication", System.Xml.XmlConvert.ToString( ReplicationNumber ) );
        writer.WriteAttributeString( "Value", System.Xml.XmlConvert.ToString( Value ) );
        writer.WriteAttributeString( "UnitType", System.Xml.XmlConvert.ToString( (int)UnitType ) );
        writer.WriteAttributeString( "IsInteresting", System.Xml.XmlConvert.ToString( IsInteresting ) );
        writer.WriteEndElement();
    }

    private static void WriteAttribute( System.Xml.XmlWriter writer, string name, string? value )
    {
        // An absent part is left out, and reads back as null.
        if ( value != null )
        {
            writer.WriteAttributeString( name, value );
        }
    }

    /// <summary>
    /// Reads a record that WriteToXml wrote, from the element the reader stands on; null, with
    /// nothing read, when it stands on another element.
    /// </summary>
    public static StatisticsReturnValue? CreateFromXml( System.Xml.XmlReader reader )
    {
        if ( reader.NodeType != System.Xml.XmlNodeType.Element || reader.Name != XmlElementName )
        {
            return null;
        }

        var identifier = new ResultKey( reader.GetAttribute( "Scenario" ), reader.GetAttribute( "DataItem" ), reader.GetAttribute( "StatisticType" ),
            reader.GetAttribute( "StatisticCategory" ), reader.GetAttribute( "TimePeriod" ), reader.GetAttribute( "DataSource" ),
            reader.GetAttribute( "ObjectName" ), reader.GetAttribute( "ObjectType" ), reader.GetAttribute( "DisplayName" ) );
        var replicationNumber = System.Xml.XmlConvert.ToInt32( reader.GetAttribute( "Replication" ) ?? "0" );
        var value = System.Xml.XmlConvert.ToDouble( reader.GetAttribute( "Value" ) ?? "NaN" );
        var unitType = (UnitType)System.Xml.XmlConvert.ToInt32( reader.GetAttribute( "UnitType" ) ?? "0" );
        var isInteresting = System.Xml.XmlConvert.ToBoolean( reader.GetAttribute( "IsInteresting" ) ?? "true" );
        reader.Skip();

        return new StatisticsReturnValue( identifier, replicationNumber, value, unitType, null ) { IsInteresting = isInteresting };
    }

    #endregion

    /// <summary>
    /// Ordered by the key, then by replication.
    /// </summary>
    public int CompareTo( StatisticsReturnValue other )
    {
        int result = this.Identifier.CompareTo( other.Identifier );
        return result != 0 ? result : this.ReplicationNumber.CompareTo( other.ReplicationNumber );
    }
}

}
