/*
 * Gathers repeated results of a step into minimum, maximum, average, standard deviation and
 * half-width. It also stores and reloads whole sets of result values. StatisticsReturnValueSummary
 * keeps every Observation in a locked list. AddObservation appends a value and marks the summary
 * stale. Each statistic getter then runs DoSummary, which recomputes everything if stale and
 * converts from base units when a UnitType is set. StatisticsReturnValueCollection keeps a
 * read-only BindingList of StatisticsReturnValue. It can hold a saved binary stream unread until
 * the list is first requested, writes a binary format built around a shared name table, and reads
 * and writes XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Xml;
using Dorvetec.DorvetecEnums;
using GalteZa;
using AddInContexts;
using App.Expressions3;
using App.ResourceLocations;
using Csv;
using Parsing;

namespace Dorvetec.Containers
{

/// <summary>
/// Used to represent cumulative results from repeated calls from a given step.  This will not include the individual returned values,
/// but will summarize those values in the form of minimum, maximum and average.
/// Please note that this class automatically caches the summary values and does not automatically recalculate them after a value is added or removed.  
/// If you add or remove a value using the AddObservation(), the summary values are recalculated as soon as they are requested. 
/// </summary>
[Obfuscation( Exclude = true )]
internal class StatisticsReturnValueSummary( ResultKey identifier ) : IStatisticsReturnValueSummary, IComparable< IStatisticsReturnValueSummary >, IScenarioResult, IComparable< StatisticsReturnValueSummary >
{
    /// <summary>
    /// Seeds average, minimum and maximum with one value. The summary starts valid, so this value
    /// is returned until AddObservation is called; after that DoSummary recomputes from the
    /// observation list alone, which does not contain it.
    /// </summary>
    public StatisticsReturnValueSummary(ResultKey identifier, double value, UnitType unitType, IUnitContext statisticsCalculationContext) : this( identifier )
    {
        this.UnitType = unitType;
        _average = value;
        _minimum = value;
        _maximum = value;
        _halfWidth = double.NaN;
        _stddev = double.NaN;
        _calculationContext = statisticsCalculationContext;
    }

    /// <summary>
    /// The summary fields stay at 0 and the summary starts valid, so Average, Minimum and Maximum
    /// read 0 until the first AddObservation marks it stale.
    /// </summary>
    public StatisticsReturnValueSummary(ResultKey identifier, UnitType unitType, IUnitContext statisticsCalculationContext, IScenario scenario )
        : this(identifier)
    {
        this.UnitType = unitType;
        _calculationContext = statisticsCalculationContext;
        this.Scenario = scenario;
    }

    public StatisticsReturnValueSummary() : this(null) { }

    public override string ToString()
    {
        // Reading Minimum, Average and Maximum runs DoSummary. The format "0.####" shows at most
        // four decimals, so 1.5, 2.25 and 3 print as 1.5/2.25/3; StatisticType and DataItem are
        // joined by a space, not a comma.
        return ScenarioName + ", " +
            ObjectType + ", " +
            DisplayName + ", " +
            ObjectName + ", " +
            DataSource + ", " +
            TimePeriodForDisplay + ", " +
            StatisticCategory + ", " +
            StatisticType + " " +
            DataItem + ", " +
            Minimum.ToString( "0.####" ) + "/" + Average.ToString( "0.####" ) + "/" + Maximum.ToString( "0.####" );
    }

    [Browsable( false )]
    public GalteZa.IScenario? Scenario { get; private set; }

    #region Underlying fields and properties

    private ResultKey _identifier = identifier;
    private double _average;
    private double _minimum;
    private double _maximum;
    private double _halfWidth;
    private double _stddev;
    private IUnitContext _calculationContext;

    /// <summary>
    /// Every observation is kept, NaN ones included; _observationsLock guards this list and the
    /// recomputation in DoSummary.
    /// </summary>
    private readonly List< Observation > _observations = new List< Observation >(10);
    private readonly object _observationsLock = new object();
    /// <summary>
    /// Set by AddObservation and rebuilt by DoSummary from non-NaN observations only.
    /// </summary>
    private bool _bInteresting = true;
    /// <summary>
    /// Starts true, so values set by a constructor are returned as set until an observation
    /// arrives.
    /// </summary>
    private bool _bSummaryValid = true;

    #endregion

    #region Identifying Properties

    internal ResultKey Identifier => _identifier;

    [DisplayName( "Scenario" )]
    public string? ScenarioName => _identifier.ScenarioName;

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

    [DisplayName( "Category" )]
    public string StatisticCategory => _identifier.StatisticCategory;
    
    [DisplayName("Statistic")]
    public string StatisticType
    {
        get
        {
            // Without a unit type, the bare statistic name is shown; otherwise it is followed in
            // parentheses by UnitConverter.A's text for the unit type and the units chosen in the
            // calculation context.
            if ( this.UnitType != default( DorvetecEnums.UnitType ) )
                return string.Format( "{0} ({1})", _identifier.StatisticType, UnitConverter.A( this.UnitType, GetUnitsFor( this.UnitType ) ) );

            return _identifier.StatisticType;
        }
    }

    [DisplayName( "Data Item" )]
    public string DataItem => _identifier.DataItem;

    [DisplayName("Average")]
    public double Average { get { DoSummary(); return CorrectedForUnits( _average ); } }

    [DisplayName( "Minimum" )]
    public double Minimum { get { DoSummary(); return CorrectedForUnits( _minimum ); } }

    [DisplayName( "Maximum" )]
    public double Maximum { get { DoSummary(); return CorrectedForUnits( _maximum ); } }

    [DisplayName( "Half Width" )]
    public double HalfWidth { get { DoSummary(); return CorrectedForUnits( _halfWidth ); } }

    [DisplayName( "Std. Dev." )]
    public double StandardDeviation { get { DoSummary(); return CorrectedForUnits( _stddev ); } }


    private double CorrectedForUnits( double val )

    {

        // NaN and infinite values pass through unchanged, as does every value when UnitType is the
        // default; with no context, null conversions are passed to UnitConverter.
        if ( this.UnitType != default( DorvetecEnums.UnitType ) && !double.IsNaN( val ) && !double.IsInfinity( val ) )
            return UnitConverter.ConvertFromBase( this.UnitType, GetUnitsFor( this.UnitType ), _calculationContext?.UnitConversions, val );

        return val;
    }

    [Browsable(false)]
    public DorvetecEnums.UnitType UnitType { get; set; }

    #endregion

    #region Supplementing Properties

    public string StatisticTypeForDisplay => StatisticType;

    /// <summary>
    /// An empty or whitespace time period is shown as "Run".
    /// </summary>
    public string TimePeriodForDisplay => string.IsNullOrWhiteSpace( TimePeriod ) ? "Run" : TimePeriod;

    public decimal AverageForDisplay => StatisticsRounding.ToDisplayDecimal( Average );

    public decimal MinimumForDisplay => StatisticsRounding.ToDisplayDecimal( Minimum );

    public decimal MaximumForDisplay => StatisticsRounding.ToDisplayDecimal( Maximum );

    public decimal HalfWidthForDisplay => StatisticsRounding.ToDisplayDecimal( HalfWidth );

    public decimal StandardDeviationForDisplay => StatisticsRounding.ToDisplayDecimal( StandardDeviation );

    #endregion

    internal IUnitContext? CalculationContext => _calculationContext;

    public void SetStatisticCalculationContext( IUnitContext context )
    {
        _calculationContext = context;
    }

    private int GetUnitsFor( DorvetecEnums.UnitType unitType )
    {
        // Without a calculation context, the units code is 0.
        return _calculationContext?.GetUnitsFor( unitType ) ?? 0;
    }

    /// <summary>
    /// Falls back to Point95 when no calculation context is set.
    /// </summary>
    private DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel => 
                                            _calculationContext?.ConfidenceLevel ?? DorvetecEnums.StatisticConfidenceIntervalType.Point95;

    #region Internal Methods

    public void AddObservation( Observation observation )
    {
        lock( _observationsLock )
        {
            // For example, a first value of 5 that is not interesting sets the flag false; a later
            // interesting value sets it true, and only DoSummary can clear it again.
            if ( !double.IsNaN( observation.Value ) )
            {
                //only accept non NaN observations
                if ( _observations.Count == 0 )
                    _bInteresting = observation.IsInteresting; //handle case where the first isn't interesting and we get interesting observations
                if ( observation.IsInteresting )
                    _bInteresting = true;
            }
            else
            {
                // A NaN that is not the first observation leaves the flag as it is.
                if ( _observations.Count == 0 ) //if this is the first time, but we get a creation tally without a corresponding value, we don't want to think that the output is interesting if it probably never gets a valid process time
                    _bInteresting = false;
            }

            _observations.Add( observation );
            // No recalculation happens here; it waits until a statistic getter calls DoSummary.
            InvalidateSummary();
        }
    }

    public void ForEachObservation( System.Action<Observation> action )
    {
        lock( _observationsLock )
        {
            // The action runs while the lock is held and must not add observations: List.ForEach
            // throws InvalidOperationException if the list changes during the loop.
            _observations.ForEach( action );
        }
    }

    /// <summary>
    /// Follows AddObservation's rules until the next DoSummary, which recomputes the flag from
    /// non-NaN observations only.
    /// </summary>
    public bool IsInteresting => _bInteresting;

    #endregion

    #region Underlying Functionality

    private void InvalidateSummary()
    {
        _bSummaryValid = false;
    }

    /// <summary>
    /// When stale, recomputes all statistics from scratch over the stored observations, skipping
    /// NaN values, then marks the summary valid.
    /// </summary>
    private void DoSummary()
    {
        if ( !_bSummaryValid )
        {
            lock( _observationsLock )
            {
                _minimum = double.MaxValue;
                _maximum = double.MinValue;
                double sum = 0.0;
                int numValid = 0;
                // The flag is rebuilt below, so if no value is valid IsInteresting ends up false.
                _bInteresting = false;

                bool bFirstStat = true;
                foreach ( var obs in _observations )
                {
                    if ( !double.IsNaN( obs.Value ) )
                    {
                        //We'll only accept numbers, but we need to still get the interesting field (see above)
                        if ( bFirstStat )
                        {
                            // The first valid value sets both minimum and maximum, replacing the
                            // MaxValue and MinValue starting points.
                            _maximum = obs.Value;
                            _minimum = obs.Value;
                            bFirstStat = false;
                        }
                        else
                        {
                            if ( obs.Value > _maximum )
                                _maximum = obs.Value;
                            if ( obs.Value < _minimum )
                                _minimum = obs.Value;
                        }

                        sum += obs.Value;
                        numValid++;

                        if ( obs.IsInteresting )
                            _bInteresting = true;
                    }
                }

                // Example: values 2, NaN, 4 give numValid 2, sum 6, average 3, minimum 2 and
                // maximum 4; if every value is NaN, every statistic is NaN.
                if ( numValid == 0 )
                {
                    _average = double.NaN;
                    _minimum = double.NaN;
                    _maximum = double.NaN;
                    _halfWidth = double.NaN;
                    _stddev = double.NaN;
                }
                else if ( numValid == 1 )
                {
                    // A single value has no spread, so standard deviation and half-width stay NaN.
                    _average = sum;
                    _minimum = _average;
                    _maximum = _average;
                    _halfWidth = double.NaN;
                    _stddev = double.NaN;
                }
                else
                {
                    _average = sum / numValid;

                    // ConfidenceCalculator receives the values, the valid count, the mean and the
                    // confidence level; its results become the standard deviation and half-width.
                    var calcVals = ConfidenceCalculator.GetMeanInterval( _observations.Select( obs => obs.Value ), numValid, _average, ConfidenceLevel );
                    _stddev = calcVals.eZX;
                    _halfWidth = calcVals.eZx;
                }

                _bSummaryValid = true;
            }
        }
    }

    public int CompareTo(StatisticsReturnValueSummary other)
    {
        // Summaries are ordered by their ResultKey.
        return this.Identifier.CompareTo(other.Identifier);
    }
    public int CompareTo(IStatisticsReturnValueSummary other)
    {
        // Uses an as-cast, so an implementation of another type is passed on as null.
        return CompareTo(other as StatisticsReturnValueSummary);
    }
    #endregion
}

}

namespace App.Expressions3
{

using Dorvetec.Containers;

/// <summary>
/// Maintains the collection of StatisticsReturnValues associated with an experiment or scenario.
/// </summary>
internal class StatisticsReturnValueCollection( IUnitContext context )

{
    private readonly IUnitContext _context = context;
    /// <summary>
    /// The list is created on the first GetReturnValues; _sourceStream holds saved binary data that
    /// is read and disposed at that access.
    /// </summary>
    private BindingList<StatisticsReturnValue>? _returnValues;
    private Stream? _sourceStream;

    private const string StatisticsElementName = "Statistics";

    public bool HasData()
    {
        // A pending stream counts as data even before it is read.
        return ( _returnValues != null && _returnValues.Count > 0 ) || _sourceStream != null;
    }

    public BindingList< StatisticsReturnValue > GetReturnValues()
    {
        if ( _returnValues == null )
        {
            _returnValues = new BindingList< StatisticsReturnValue >();
            // AllowNew, AllowEdit and AllowRemove false keep bound views read-only; this class
            // still adds items itself through Add.
            _returnValues.AllowNew = false;
            _returnValues.AllowEdit = false;
            _returnValues.AllowRemove = false;
            _returnValues.RaiseListChangedEvents = true;
        }

        // Each call checks for a pending stream, so one set later through SetSourceStream is
        // appended on the next access.
        LoadFromSourceStream(); // loads the saved stream if we have one ready
        return _returnValues;
    }

    /// <summary>
    /// True once the binding list exists, so there are bound views to reset.
    /// </summary>
    public bool HasBindingSource() => _returnValues != null;

    public BindingList< StatisticsReturnValue > GetBindingSource() => GetReturnValues();

    public void ClearAll()
    {
        // A pending stream is disposed without being read.
        DisposeSourceStream();

        if ( _returnValues != null )
            _returnValues.Clear();
    }

    private void LoadFromSourceStream()
    {
        if ( _sourceStream != null )
        {
            ReadBinary( _sourceStream );
            // The stream is disposed right after reading, so it is never read twice.
            DisposeSourceStream();
        }
    }

    private void DisposeSourceStream()
    {
        if ( _sourceStream != null )
        {
            _sourceStream.Dispose();
            _sourceStream = null;
        }
    }

    /// <summary>
    /// Gives each new non-null name the next index, starting at 1; a repeated name keeps its first
    /// index, and null is skipped.
    /// </summary>
    private void AddName( string? name, Dictionary< string, int > indices,
        ref int nextIndex
    )
    {
        if ( name != null )
            if ( !indices.ContainsKey( name ) )
            {
                indices[ name ] = nextIndex;
                nextIndex++;
            }
    }

    public void WriteBinary( Stream stream )
    {
        // With data still unread, the raw bytes are copied as they are from the stream's current
        // position, then the stream is rewound so a later read or copy starts at the beginning.
        if ( _sourceStream != null )
        {
            _sourceStream.CopyTo( stream );
            _sourceStream.Position = 0;
            return;
        }

        Dictionary< string, int > indices = new Dictionary< string, int >();
        var
            nextIndex = 1;
        var
            count = 0;
        string[] names;
        BinaryWriter writer;

        foreach ( var statisticsReturnValue in GetReturnValues() )
        {
            AddName( statisticsReturnValue.DataItem, indices, ref nextIndex );
            AddName( statisticsReturnValue.DataSource, indices, ref nextIndex );
            AddName( statisticsReturnValue.ObjectName, indices, ref nextIndex );
            AddName( statisticsReturnValue.ObjectType, indices, ref nextIndex );
            AddName( statisticsReturnValue.ScenarioName, indices, ref nextIndex );
            AddName( statisticsReturnValue.StatisticCategory, indices, ref nextIndex );
            AddName( statisticsReturnValue.StatisticType, indices, ref nextIndex );
            AddName( statisticsReturnValue.TimePeriod, indices, ref nextIndex );
            // The series display string is added to the table too, alongside the eight plain
            // fields.
            AddName( ResultKey.SeriesDisplayString( statisticsReturnValue.StatisticType, statisticsReturnValue.TimePeriod, statisticsReturnValue.DisplayName ), indices, ref nextIndex );
            count++;
        }

        // Index 0 is never assigned, so the array has one more slot than there are names and slot
        // 0 is written as an empty string. For example, names A and B get 1 and 2, and the table
        // written is "", "A", "B" with length 3.
        names = new string[ indices.Count +
                       1 ];

        foreach ( var entry in indices )
            names[ entry.Value ] = entry.Key;

        // The writer is not disposed, so the caller's stream stays open.
        writer = new BinaryWriter( stream );
        // Layout: name count, each name, value count, then each value's own bytes; ReadBinary
        // reads them back in this order.
        writer.Write( names.Length );

        foreach ( var name in names )
            writer.Write( name ?? string.Empty );

        writer.Write( count );

        foreach ( var returnValue in GetReturnValues() )
            returnValue.WriteToByteStream( writer, indices );
    }

    public void WriteStatistics( Stream stream ) => WriteBinary( stream );

    public void SetSourceStream( Stream stream )
    {
        // The collection takes ownership of the stream and disposes it once read or on ClearAll.
        _sourceStream = stream;
    }

    private void ReadBinary( Stream stream )
    {
        // The list is non-null here because this runs only from LoadFromSourceStream, which
        // GetReturnValues calls after creating the list.
        var statisticsReturnValues = _returnValues!;
        var reader = new BinaryReader( stream );
        var nameCount = reader.ReadInt32();
        string[] names = new string[ nameCount ];
        Dictionary< string, int > indices = new Dictionary< string, int >( nameCount );

        for (var
            i = 0; i < nameCount; i++ )
        {
            names[ i ] = reader.ReadString();
            // Rebuilds the same name-to-index lookup as WriteBinary; slot 0 maps the empty string.
            indices[ names[ i ] ] = i;
        }

        var
            count = reader.ReadInt32(); //number of stats

        // Read values are appended to whatever the list already holds.
        for (var
            j = 0; j < count; j++ )
            statisticsReturnValues.Add( StatisticsReturnValue.CreateFromByteStream( reader, names, indices, _context ) );
    }

    /// <summary>
    /// Writes the statistics to the XML stream.
    /// </summary>
    /// <param name="writer"></param>
    public void WriteXml( XmlWriter writer )
    {
        writer.WriteStartElement( StatisticsElementName );
        // GetReturnValues creates the list if needed and loads any pending source stream first.
        foreach ( var returnValue in GetReturnValues() )
        {
            returnValue.WriteToXml( writer ); //handles start and end element for return value
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Reads the statistics from the XML stream.
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="loadContext"></param>
    /// <returns></returns>
    public bool ReadXml( XmlReader reader, LoadContext loadContext )
    {
        return XmlHelper.A( reader, StatisticsElementName, null, ReadReturnValue );
    }

    private bool ReadReturnValue( XmlReader reader )
    {
        var statisticsReturnValue = StatisticsReturnValue.CreateFromXml( reader );
        if ( statisticsReturnValue != null )
        {
            // GetReturnValues also loads any pending binary stream before this value is appended.
            GetReturnValues().Add( statisticsReturnValue );
            return true;
        }

        return false;
    }
}

/// <summary>
/// One immutable recorded value; NaN values are stored by the summary but left out of its
/// statistics.
/// </summary>
internal struct Observation
{
    public readonly int Sequence;
    public readonly double Value;
    public readonly bool IsInteresting;

    public Observation( int sequence, double value, bool isInteresting )
    {
        Sequence = sequence;
        Value = value;
        IsInteresting = isInteresting;
    }
}

/// <summary>
/// Constant step category names, each equal to its display text.
/// </summary>
internal class StepCategoryNames

{
    public const string CommonStepsCategory = "Common Steps";
    public const string RegularCategory = "Regular";
    public const string EntityCategory = "Entity";
    public const string TransporterCategory = "Transporter";
    public const string NodeCategory = "Node";
    public const string LinkCategory = "Link";
    public const string AgentCategory = "Agent";
    public const string UserDefinedCategory = "User Defined";
    public const string ScriptedCategory = "Scripted";
}

}
