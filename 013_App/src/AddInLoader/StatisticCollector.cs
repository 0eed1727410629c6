using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using App.Experimentation;
using App.ResourceLocations;
using Csv;
using Parsing;
using Resources;
using Dorvetec.DorvetecEnums;
using AddInRegistry;

namespace AddInLoader;

/// <summary>
/// A wrapper class for the results of an experiment response in one scenario
/// which can be used directly by wpf
/// </summary>
/// <remarks>
/// Design note: An alternative approach would be to use an adapter/decorator pattern and have several
/// different subclasses of a base class:
/// See https://stackoverflow.com/questions/10244377/wrapping-one-class-in-another-to-add-inotifypropertychanged
/// </remarks>
internal class StatisticCollector : INotifyPropertyChanged, IDisposable
{
    private ExperimentResponse _response;
    double _halfWidth = double.NaN;
    double _lowerPercentile = double.NaN;
    double _upperPercentile = double.NaN;
    double _lowerPercentileConfidenceIntervalStart = double.NaN;
    double _lowerPercentileConfidenceIntervalEnd = double.NaN;
    double _upperPercentileConfidenceIntervalStart = double.NaN;
    double _upperPercentileConfidenceIntervalEnd = double.NaN;
    bool _isBadResponse;
    double _average = double.NaN;
    double _minimum = double.NaN;
    double _maximum = double.NaN;
    double _median = double.NaN;
    private int _scenarioIndex;
    private double _sum;

    public readonly ExperimentScenario Scenario;

    private readonly ObservationBuffer<double> _observations = new ();
    private readonly List<ObservationRecord> _observationList = new ();

    private const string ObservationListName = "Observations";
    private PropertyChangedEventHandler _propertyChanged;

    private int _updating;
    private bool _dirty;

    [Browsable(false)]
    public int ScenarioIndex => _scenarioIndex;

    internal StatisticCollector(ExperimentScenario sn, ExperimentResponse resp, int index)
    {
        Scenario = sn;
        _response = resp;
        _scenarioIndex = index;
        Scenario.PropertyChanged += this.OnScenarioPropertyChanged;
    }

    /// <summary>
    /// The finalizer only unhooks the scenario event; it frees nothing unmanaged.
    /// </summary>
    ~StatisticCollector() => this.Dispose(false);

    private void OnScenarioPropertyChanged(object sender, PropertyChangedEventArgs a)
    {
        if (a.PropertyName == "Name")
        {
            this.OnPropertyChanged(nameof(ScenarioName));
        }
    }

    /// <summary>
    /// The name of the scenario.  This is usually the same as Scenario.Name, 
    /// but can be a different name if it's a sub-model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public string ScenarioName => Scenario.InstanceName;

    /// <summary>
    /// The response being measured.
    /// </summary>
    [Browsable(false)]
    public ExperimentResponse ResponseDefinition => _response;

    /// <summary>
    /// The name of the response being measured.  This is equal to Response.Name.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public string ResponseName => _response.Name;

    /// <summary>
    /// Converts +/-InfinityNumber to NaN.  This helps keep the UI neat.
    /// </summary>
    private double FilterInfinity(double val)
    {
        // Only infinities are mapped to NaN; NaN passes through unchanged.
        if (double.IsInfinity(val))
        {
            return double.NaN;
        }
        else
        {
            return val;
        }
    }

    /// <summary>
    /// The number of observations.
    /// </summary>
    [DisplayName("Count")]
    [Obfuscation(Exclude = true)]
    public int Count => _observations.Count;

    /// <summary>
    /// The average of the observations.
    /// </summary>
    [DisplayName("Mean")]
    [Obfuscation(Exclude = true)]
    public double Average
    {
        get => this.FilterInfinity(_average);
        private set
        {
            _average = value;
            this.OnPropertyChanged(nameof(Average));
        }
    }

    /// <summary>
    /// The smallest observation.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public double Minimum
    {
        get => this.FilterInfinity(_minimum);
        private set
        {
            _minimum = value;
            this.OnPropertyChanged(nameof(Minimum));
        }
    }

    /// <summary>
    /// The largest observation.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public double Maximum
    {
        get => this.FilterInfinity(_maximum);
        private set
        {
            _maximum = value;
            this.OnPropertyChanged(nameof(Maximum));
        }
    }

    /// <summary>
    /// The half width of confidence interval for the mean of observations.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public double HalfWidth
    {
        get => this.FilterInfinity(_halfWidth);
        private set
        {
            _halfWidth = value;
            this.OnPropertyChanged(nameof(HalfWidth));
        }
    }

    /// <summary>
    /// The start of the confidence interval for the mean of observations.
    /// </summary>
    [DisplayName("Mean CI Start")]
    [Obfuscation(Exclude = true)]
    public double AverageConfidenceIntervalStart
    {
        // NaN when either the average or the half width is NaN, for example while no observations
        // exist.
        get => this.Average - this.HalfWidth;
    }

    /// <summary>
    /// The end of the confidence interval for the mean of observations.
    /// </summary>
    [DisplayName("Mean CI End")]
    [Obfuscation(Exclude = true)]
    public double AverageConfidenceIntervalEnd
    {
        get => this.Average + this.HalfWidth;
    }

    /// <summary>
    /// The lower percentile of observations.
    /// </summary>
    [DisplayName("Lower Percentile")]
    [Obfuscation(Exclude = true)]
    public double LowerPercentile
    {
        get => _lowerPercentile;
        private set
        {
            _lowerPercentile = value;
            this.OnPropertyChanged(nameof(LowerPercentile));
        }
    }

    /// <summary>
    /// The median of observations.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public double Median
    {
        get => _median;
        private set
        {
            _median = value;
            this.OnPropertyChanged(nameof(Median));
        }
    }

    /// <summary>
    /// The upper percentile of observations.
    /// </summary>
    [DisplayName("Upper Percentile")]
    [Obfuscation(Exclude = true)]
    public double UpperPercentile
    {
        get => _upperPercentile;
        private set
        {
            _upperPercentile = value;
            this.OnPropertyChanged(nameof(UpperPercentile));
        }
    }

    /// <summary>
    /// The start of the confidence interval for the lower percentile of observations.
    /// </summary>
    [DisplayName("Lower CI Start")]
    [Obfuscation(Exclude = true)]
    public double LowerPercentileConfidenceIntervalStart
    {
        get => _lowerPercentileConfidenceIntervalStart;
        private set
        {
            _lowerPercentileConfidenceIntervalStart = value;
            this.OnPropertyChanged(nameof(LowerPercentileConfidenceIntervalStart));
        }
    }

    /// <summary>
    /// The end of the confidence interval for the lower percentile of observations.
    /// </summary>
    [DisplayName("Lower CI End")]
    [Obfuscation(Exclude = true)]
    public double LowerPercentileConfidenceIntervalEnd
    {
        get => _lowerPercentileConfidenceIntervalEnd;
        private set
        {
            _lowerPercentileConfidenceIntervalEnd = value;
            this.OnPropertyChanged(nameof(LowerPercentileConfidenceIntervalEnd));
        }
    }

    /// <summary>
    /// The start of the confidence interval for the upper percentile of observations.
    /// </summary>
    [DisplayName("Upper CI Start")]
    [Obfuscation(Exclude = true)]
    public double UpperPercentileConfidenceIntervalStart
    {
        get => _upperPercentileConfidenceIntervalStart;
        private set
        {
            _upperPercentileConfidenceIntervalStart = value;
            this.OnPropertyChanged(nameof(UpperPercentileConfidenceIntervalStart));
        }
    }

    /// <summary>
    /// The end of the confidence interval for the upper percentile of observations.
    /// </summary>
    [DisplayName("Upper CI End")]
    [Obfuscation(Exclude = true)]
    public double UpperPercentileConfidenceIntervalEnd
    {
        get => _upperPercentileConfidenceIntervalEnd;
        private set
        {
            _upperPercentileConfidenceIntervalEnd = value;
            this.OnPropertyChanged(nameof(UpperPercentileConfidenceIntervalEnd));
        }
    }

    /// <summary>
    /// This property is true if it shouldn't be used in the results. This will be the case if the response's "exclude nan" option 
    /// is true and the response calculated a NaN value.
    /// </summary>
    [Browsable(false)]
    [Obfuscation(Exclude = true)]
    public bool IsBadResponse
    {
        get => _isBadResponse;
        internal set
        {
            _isBadResponse = value;
            this.OnPropertyChanged(nameof(IsBadResponse));
        }
    }

    /// <summary>
    /// The list of observations.
    /// </summary>
    [Browsable(false)]
    [Obfuscation(Exclude = true)]
    public ICollection Observations => _observations;

    /// <summary>
    /// The list of observations.
    /// </summary>
    [Browsable(false)]
    [Obfuscation(Exclude = true)]
    public ICollection<double> DoubleObservations => _observations;

    /// <summary>
    /// The list of observations.
    /// </summary>
    [Browsable(false)]
    public List<ObservationRecord> ObservationRecords => _observationList;

    private Experiment2 GetExperiment()
    {
        if (this.Scenario != null)
        {
            return this.Scenario.definition as Experiment2;
        }

        return null;
    }

    private StatisticConfidenceIntervalType GetConfidenceLevel()
    {
        return this.GetExperiment()?.ConfidenceLevel ?? StatisticConfidenceIntervalType.Point95;
    }

    private double GetUpperPercentile()
    {
        // The experiment stores percentiles as 0-100 values, so 75 becomes 0.75; without an
        // experiment, 0.75 is used.
        return this.GetExperiment()?.GetUpperPercentileValue() / 100.0 ?? 0.75; // This is the default responses use
    }

    private double GetLowerPercentile()
    {
        return this.GetExperiment()?.GetLowerPercentileValue() / 100.0 ?? 0.25; // This is the default responses use
    }

    [Browsable(false)]
    public double StandardDeviation { get; set; }

    [Browsable(false)]
    public double Variance { get; set; }

    /// <summary>
    /// Batches all property notifications into one event when the outermost EndUpdate runs.
    /// </summary>
    internal void Recalculate()
    {
        this.BeginUpdate();

        // With zero observations this yields NaN from 0/0, which the NaN-based display logic
        // expects.
        this.Average = _sum / _observations.Count;

        ConfidenceCalculator.ConfidenceResult result = ConfidenceCalculator.A(_observations, _observations.Count, this.Average,
            this.GetConfidenceLevel(), this.GetLowerPercentile(), this.GetUpperPercentile());
        this.HalfWidth = result.eza.eZx;

        this.StandardDeviation = result.eza.eZY;
        this.Variance = result.eza.eZy;

        this.LowerPercentile = result.ezB;
        this.UpperPercentile = result.ezC;
        this.Median = result.ezb;
        this.LowerPercentileConfidenceIntervalStart = result.ezc;
        this.LowerPercentileConfidenceIntervalEnd = result.ezD;
        this.UpperPercentileConfidenceIntervalStart = result.ezd;
        this.UpperPercentileConfidenceIntervalEnd = result.ezE;

        this.EndUpdate();
    }

    internal void AddObservation(double value, int replication)
    {
        // A NaN is dropped only when the response excludes NaN; otherwise it enters the sum and
        // turns the mean into NaN.
        if (double.IsNaN(value) && this.ResponseDefinition.ExcludeNaN)
        {
            return;
        }

        _sum += value;

        this.BeginUpdate();

        _observations.Add(value);

        _observationList.Add(new ObservationRecord(value, replication));
        this.OnPropertyChanged(ObservationListName);
        this.OnPropertyChanged(nameof(Count));
        // Minimum starts as NaN, so the first observation always sets it. The NaN test also keeps
        // the first value from failing the comparison.
        if (value < this.Minimum || double.IsNaN(this.Minimum))
        {
            this.Minimum = value;
        }

        if (value > this.Maximum || double.IsNaN(this.Maximum))
        {
            this.Maximum = value;
        }

        // Recalculate nests its own Begin/EndUpdate inside this one, so notifications fire once at
        // the end.
        this.Recalculate();

        this.EndUpdate();
    }

    #region XML

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement(ObservationListName);

        XmlHelper.a(writer, "Scenario", this.ScenarioName ?? string.Empty);

        XmlHelper.a(writer, "Response", this.ResponseName ?? string.Empty);

        foreach (ObservationRecord pair in _observationList)
        {
            writer.WriteStartElement("Observation");

            // Invariant culture keeps the decimal separator stable across locales when the file is
            // read back.
            XmlHelper.a(writer, "Value", pair.GetValue().ToString(System.Globalization.CultureInfo.InvariantCulture));
            // RepNum is left out for replication -1, and on reading, a missing RepNum becomes -1
            // again.
            if (pair.GetReplication() != -1)
            {
                XmlHelper.A(writer, "RepNum", pair.GetReplication());
            }

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    private void ReadObservations(XmlReader reader)
    {
        XmlHelper.A(reader, ObservationListName, null, this.ReadObservationRow);
    }

    /// <summary>
    /// Returns null if the element is not an observation list or if the named scenario or response
    /// no longer exists; the data is then skipped.
    /// </summary>
    public static StatisticCollector ReadStatistic(XmlReader reader, Experiment2 scenarios)
    {
        if (reader.Name == ObservationListName)
        {
            // Find matching scenario and response
            string scenario = reader.GetAttribute("Scenario");
            string response = reader.GetAttribute("Response");

            ExperimentScenario matchedScenario = null;
            int scenarioIndex = 0;

            for (int i = 0; i < scenarios.BX().Count; ++i)
            {
                ExperimentScenario sn = (object)scenarios.BX()[i] as ExperimentScenario;

                // The match is on InstanceName, which is what WriteXml stores, not Scenario.Name.
                if (NameComparer.a(sn.InstanceName, scenario))
                {
                    matchedScenario = sn;
                    scenarioIndex = i;
                    break;
                }
            }

            ExperimentResponse matchedResponse = null;

            foreach (ExperimentResponse r in scenarios.Responses())
            {
                if (NameComparer.a(r.Name, response))
                {
                    matchedResponse = r;
                    break;
                }
            }

            if (matchedScenario != null && matchedResponse != null)
            {
                StatisticCollector observations = new StatisticCollector(matchedScenario, matchedResponse, scenarioIndex);
                observations.BeginUpdate();
                observations.ReadObservations(reader);
                observations.EndUpdate();
                return observations;
            }
        }

        return null;
    }

    #endregion

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged
    {
        add => _propertyChanged += value;
        remove => _propertyChanged -= value;
    }

    private bool IsUpdating() => _updating > 0;
    private void BeginUpdate() => _updating++;

    private void EndUpdate()
    {
        _updating--;
        // Only the outermost EndUpdate raises the event. A null property name tells listeners that
        // every property changed.
        if (!this.IsUpdating() && _dirty)
        {
            this.OnPropertyChanged(null);
        }
    }

    private void OnPropertyChanged(string s)
    {
        if (this.IsUpdating())
        {
            _dirty = true;
            return;
        }

        _propertyChanged?.Invoke(this, new (s));

        // Each notification outside an update also queues a scenario refresh on the experiment.
        if (Scenario != null)
        {
            (Scenario.definition as Experiment2).QueueRefresh(Scenario);
        }
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Unhooking the scenario event releases the collector from the scenario's subscriber list.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (Scenario != null)
        {
            Scenario.PropertyChanged -= this.OnScenarioPropertyChanged;
        }
    }

    #endregion

    #region Obsolete methods

    /// <summary>
    /// Reads one row of Observations from the given reader.  DO NOT RELY ON THIS METHOD!
    /// This method is for backup compatibility ONLY and will be removed in a future release.
    /// </summary>
    private bool ReadObservationRow(XmlReader reader)
    {
        return XmlHelper.A(reader, "Observation", this.ReadObservation, null);
    }

    private void ReadObservation(XmlReader reader)
    {
        double val = double.NaN;
        int replication = -1;

        XmlHelper.A(reader, "Value", (double x) => val = x);
        XmlHelper.A(reader, "RepNum", (int x) => replication = x);

        // Goes through AddObservation, so on load excluded NaNs are dropped and the statistics are
        // recomputed for each row.
        this.AddObservation(val, replication);
    }

    #endregion
}
