using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using AddInLoader;
using AddInRegistry;
using App.Caching;
using App.Diagnostics;
using App.Experimentation;
using App.ListViews;
using App.Model;
using AutoCompleteProviders;
using Commands;
using Csv;
using Editing;
using Dorvetec.Experimentation;
using Dorvetec.Subdermal;
using GalteZa;
using App.Support2;

namespace App.Adapters2;

/// <summary>
/// UI for experimentation.
/// </summary>
internal class InputUncertaintyViewModel : ISelectionProvider
{
    /// <summary>
    /// Holds at most one entry, for the selected scenario and response, so the chart binds to a
    /// list that is either empty or has a single series.
    /// </summary>
    private readonly BindingList<ExperimentResponseUncertaintyInfo> _uncertaintyInfo = new BindingList<ExperimentResponseUncertaintyInfo>();
    private readonly BindingList<ExperimentInputUncertaintyAnalysisResultEntry> _inputUncertaintyAnalysisResultsEntries = new BindingList<ExperimentInputUncertaintyAnalysisResultEntry>();
    private EventHandler? _contextChanged;
    private readonly Experiment2 _experiment;
    private readonly ProjectController _reportHost;
    private ExperimentScenario? _experimentResponse;
    private string? _resultsStatisticalErrorDescription;
    private double? _reportedDifference;
    private string? _selectedSample;
    private string? _selectedResponseNameResultsLabel;
    private ExperimentResponse? _selectedResponse;

    /// <summary>
    /// Subscribes to four experiment events and never unsubscribes here, so the experiment keeps
    /// this view model alive as long as it lives.
    /// </summary>
    public InputUncertaintyViewModel(ProjectController reportHost, Experiment2 experiment)
    {
        this._reportHost = reportHost;
        this._experiment = experiment;
        this._experiment.ListChanged += OnExperimentListChanged;
        this._experiment.AddStateHandler(new EventHandler<global::App.Diagnostics.ExperimentStateChangedEventArgs>(OnExperimentStateChanged));
        this._experiment.AddContentChanged(OnExperimentContentChanged);
        this._experiment.ReplicationEnded += OnReplicationEnded;
        // Picks the first scenario at start so the view has a selection before the user chooses
        // one.
        UpdateExperimentResponse();
    }

    private void UpdateExperimentResponse()
    {
        // The as cast leaves the selection null when the first scenario is not an
        // ExperimentScenario, and both refreshes below then clear the displayed results.
        this._experimentResponse = this._experiment.GetScenarios().FirstOrDefault() as ExperimentScenario;
        // Must run before OnResultsChanged, which reads _reportedDifference that this call sets.
        OnHeaderInformationChanged();
        OnResultsChanged();
    }

    /// <summary>
    /// Handle list changed events from the experiment.
    /// </summary>
    private void OnExperimentListChanged(object? sender, ListChangedEventArgs e)
    {
        // If the experiment response we have selected has gone away, find a new one.
        if (this._experimentResponse != null && !this._experiment.GetScenarios().Contains(this._experimentResponse))
        {
            // Only a removal of the selected scenario triggers a reselect; other list changes
            // leave the selection alone.
            this.UpdateExperimentResponse();
        }
    }

    /// <summary>
    /// Handler for the experiment's state change.
    /// </summary>
    private void OnExperimentStateChanged(object? sender, EventArgs e)
    {
        this.OnHeaderInformationChanged();
        this.OnResultsChanged();
    }

    /// <summary>
    /// Handler for the experiment's content change.
    /// </summary>
    private void OnExperimentContentChanged(object? sender, EventArgs e)
    {
        this.OnHeaderInformationChanged();
        this.OnResultsChanged();
    }

    /// <summary>
    /// Handler for the experiment, ReplicationEnded event.
    /// </summary>
    private void OnReplicationEnded(object? sender, ReplicationEndedEventArgs e)
    {
        // A finished replication can change the statistics but the header results are not rebuilt
        // here, only the uncertainty series.
        this.OnResultsChanged();
    }

    /// <summary>
    /// Adds a handler that is raised when the displayed results change.
    /// </summary>
    public void AddChangedHandler(EventHandler handler)
    {
        // Lock-free add: retries the combine until no other thread has swapped the delegate
        // between the read and the exchange.
        EventHandler? current = this._contextChanged;
        EventHandler? snapshot;
        do
        {
            snapshot = current;
            var combined = (EventHandler?)Delegate.Combine(snapshot, handler);
            current = Interlocked.CompareExchange(ref this._contextChanged, combined, snapshot);
        }
        while (current != snapshot);
    }

    /// <summary>
    /// Removes a handler added by <see cref="AddChangedHandler"/>.
    /// </summary>
    public void RemoveChangedHandler(EventHandler handler)
    {
        // Same compare-and-swap loop as AddChangedHandler, so a concurrent add or remove is never
        // lost.
        EventHandler? current = this._contextChanged;
        EventHandler? snapshot;
        do
        {
            snapshot = current;
            var remaining = (EventHandler?)Delegate.Remove(snapshot, handler);
            current = Interlocked.CompareExchange(ref this._contextChanged, remaining, snapshot);
        }
        while (current != snapshot);
    }

    private void RaiseContextChanged()
    {
        // The null-conditional reads the field once, so a handler removed on another thread cannot
        // cause a null call here.
        this._contextChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Gets the experiment.
    /// </summary>
    public Experiment2 GetExperiment() => this._experiment;

    /// <summary>
    /// Gets the scenario names.
    /// </summary>
    public IEnumerable<string> GetInstanceNames() => this._experiment.GetScenarios().Select(x => x.InstanceName);

    /// <summary>
    /// Gets the selected scenario name.
    /// </summary>
    public string? GetSelectedInstanceName() => this._experimentResponse?.InstanceName;

    /// <summary>
    /// Change the selected scenario
    /// </summary>
    public void SelectInstanceByName(string s)
    {
        // An unknown or null name leaves no scenario selected, which clears both result lists.
        this._experimentResponse = null;
        if (s != null)
        {
            var resp = this._experiment.GetScenarios().FirstOrDefault(x => NameComparer.AreEqual(x.InstanceName, s));
            this._experimentResponse = resp as ExperimentScenario;
        }

        this.OnHeaderInformationChanged();
        this.OnResultsChanged();
    }

    /// <summary>
    /// Gets the description of the selected scenario.
    /// </summary>
    public string? GetSelectedInstanceDescription() => this._experimentResponse != null ? this._experiment.GetScenarioIssue(this._experimentResponse) : null;

    /// <summary>
    /// Gets the chart title for the selected scenario.
    /// </summary>
    public string GetSelectedInstanceTitle()
    {
        return this._experimentResponse != null ? string.Format(LocalizedStrings.ContributionToUncertaintyChartTitle(), this._experimentResponse.InstanceName) : string.Empty;
    }

    /// <summary>
    /// Gets the reported difference label.
    /// </summary>
    public string GetResponseValueText()
    {
        // The subtitle is shown only when the last results reported an uncertainty value.
        return this._reportedDifference.HasValue ? string.Format(LocalizedStrings.ContributionToUncertaintyChartSubTitle(), this._reportedDifference!.Value) : string.Empty;
    }

    /// <summary>
    /// Gets the confidence intervals label.
    /// </summary>
    public string GetResponseHeading()
    {
        return this._reportedDifference.HasValue ? LocalizedStrings.ContributionToUncertaintyChartSubTitleTooltip() : string.Empty;
    }

    /// <summary>
    /// Gets the caption for the selected scenario.
    /// </summary>
    public string GetSelectedInstanceCaption()
    {
        return this._experimentResponse != null ? string.Format(LocalizedStrings.BenefitOfAdditionalSamplesChartTitle(), this._experimentResponse.InstanceName) : string.Empty;
    }

    /// <summary>
    /// Gets the reported difference.
    /// </summary>
    internal double GetResponseValue() => this._reportedDifference.GetValueOrDefault(double.NaN);

    /// <summary>
    /// Gets the scenario we are using.
    /// </summary>
    internal ExperimentScenario? GetSelectedInstance() => this._experimentResponse;

    /// <summary>
    /// Gets the count of experiment samples that we have.
    /// </summary>
    public int GetSelectedInstanceIndex() => this._experiment.ComputeBootstrapSize(this._experimentResponse!);

    /// <summary>
    /// Gets how many replications are being run in the experiment.
    /// </summary>
    public int GetInstanceCount() => this._experiment.Replications();

    /// <summary>
    /// Sets the number of replications.
    /// </summary>
    public void SetReplicationCount(int numberOfSamples)
    {
        this._experiment.SetReplications(numberOfSamples);
    }

    /// <summary>
    /// Gets the uncertainty infos for the selected sample and observation.
    /// </summary>
    public BindingList<ExperimentResponseUncertaintyInfo> GetObservedResponses() => this._uncertaintyInfo;

    /// <summary>
    /// Gets the result of all reps from the last experiment.
    /// </summary>
    public BindingList<ExperimentInputUncertaintyAnalysisResultEntry> GetResultEntries() => this._inputUncertaintyAnalysisResultsEntries;

    /// <summary>
    /// Gets the statistical error description of the last results.
    /// </summary>
    public string? GetResultSummary() => this._resultsStatisticalErrorDescription;

    /// <summary>
    /// Gets the reported difference of the last experiment.
    /// </summary>
    public double? GetResponseMean() => this._reportedDifference;

    /// <summary>
    /// Gets the selected sample string.
    /// </summary>
    public string? GetSelectedResponseName() => this._selectedSample;

    /// <summary>
    /// Changes the selected sample string.
    /// </summary>
    public void SetSelectedResponse(string s)
    {
        this._selectedSample = s;
        this.OnHeaderInformationChanged();
        this.OnResultsChanged();
    }

    /// <summary>
    /// Gets the responses of the experiment.
    /// </summary>
    public BindingList<ExperimentResponse> GetMeasures() => this._experiment.Responses();

    /// <summary>
    /// Gets the index of the primary response.
    /// </summary>
    public int GetPrimaryMeasureIndex()
    {
        // Returns -1 both when the response list is null and when no response is primary.
        return this.GetMeasures() != null ? SequenceHelper.IndexOf(this.GetMeasures(), x => x.Primary) : -1;
    }

    /// <summary>
    /// Gets the display name of the response with results.
    /// </summary>
    public string? GetResponseDisplayName() => this._selectedResponseNameResultsLabel;

    /// <summary>
    /// Updates the UI.
    /// </summary>
    private void OnHeaderInformationChanged()
    {
        // Clear the old results UI (even though it may not have results in it).
        this._inputUncertaintyAnalysisResultsEntries.RaiseListChangedEvents = false;
        this._resultsStatisticalErrorDescription = null;
        this._inputUncertaintyAnalysisResultsEntries.Clear();
        this._reportedDifference = null;

        if (this._experimentResponse != null)
        {
            // A null _selectedSample is passed through as is; the header results are still fetched
            // for the scenario.
            var results = this._experiment.GetResponseResult(this._experimentResponse, this._selectedSample);
            this._resultsStatisticalErrorDescription = results.Message;
            if (results.Entries != null)
            {
                foreach (var item in results.Entries)
                {
                    this._inputUncertaintyAnalysisResultsEntries.Add(item);
                }
            }

            // Stays null when no scenario is selected, which hides the subtitle and blocks the
            // uncertainty series in OnResultsChanged.
            this._reportedDifference = results.Uncertainty;
        }

        this._inputUncertaintyAnalysisResultsEntries.RaiseListChangedEvents = true;
        this._inputUncertaintyAnalysisResultsEntries.ResetBindings();
    }

    /// <summary>
    /// Updates the UI.
    /// </summary>
    private void OnResultsChanged()
    {
        // Cleared first so FormatValue falls back to unconverted values unless a matching response
        // is found below.
        this._selectedResponse = null;
        this._uncertaintyInfo.RaiseListChangedEvents = false;
        this._uncertaintyInfo.Clear();

        if (this._experimentResponse != null && this._selectedSample != null)
        {
            var analysisInfo = this._experiment.GetResponseStatistics().Where(MatchSelectedSampleAndResponse).FirstOrDefault();
            if (analysisInfo != null)
            {
                // At least two observations are required before a series is added, and only when a
                // reported difference exists.
                if (this._reportedDifference.HasValue && analysisInfo.DoubleObservations.Count >= 2)
                {
                    this._uncertaintyInfo.Add(new ExperimentResponseUncertaintyInfo(analysisInfo, this));
                    // The label is not reset when no series is added, so it keeps the previous
                    // response's name.
                    this._selectedResponseNameResultsLabel = analysisInfo.ResponseDefinition.DisplayNameWithUnits;
                    this._selectedResponse = analysisInfo.ResponseDefinition;
                }
            }
        }

        this._uncertaintyInfo.RaiseListChangedEvents = true;
        this._uncertaintyInfo.ResetBindings();

        // Raised on every refresh, even when the list ended empty, so listeners always redraw.
        this.RaiseContextChanged();
    }

    /// <summary>
    /// Gets the name of the context helper topic.
    /// </summary>
    public string GetHelpTopic() => LocalizedStrings.SampleErrorSMORENotAvailableMessage;

    public string FormatValue(double value)
    {
        var displayUnitConversions = this._experiment.UnitConversions;
        if (displayUnitConversions != null && this._selectedResponse != null)
        {
            // Converts into the display unit chosen in the experiment's unit settings; the
            // ToString below keeps six significant digits.
            value = UnitConverter.ConvertValue(this._selectedResponse.UnitType, this._selectedResponse.DisplayUnitSubType, (IUnitFilterSource)displayUnitConversions, value);
        }

        return value.ToString("G6");
    }

    private string ConvertValue(double value, ExperimentResponse? ws)
    {
        if (ws != null && ws.UnitType != global::Dorvetec.DorvetecEnums.UnitType.Unspecified)
        {
            // Passes no filter source, so the conversion here ignores the experiment's unit
            // settings that FormatValue applies.
            return $"{UnitConverter.ConvertValue(ws.UnitType, ws.DisplayUnitSubType, null, value)} {UnitConverter.GetUnitSuffix(ws.UnitType, ws.DisplayUnitSubType)}";
        }

        return value.ToString();
    }

    /// <summary>
    /// Returns null for an unknown series key or a null info, which callers treat as no tooltip
    /// text.
    /// </summary>
    public object? GetUncertaintyText(UncertaintyChartData.ChartSeriesKey entryType, ExperimentResponseUncertaintyInfo? uncertaintyInfo)
    {
        if (uncertaintyInfo != null)
        {
            switch (entryType)
            {
                case UncertaintyChartData.ChartSeriesKey.Standard:
                    return string.Format(LocalizedStrings.SMOREChartMeanCIDescription, this.ConvertValue(uncertaintyInfo.AverageConfidenceIntervalStart, this._selectedResponse), this.ConvertValue(uncertaintyInfo.AverageConfidenceIntervalEnd, this._selectedResponse), this.ConvertValue(uncertaintyInfo.HalfWidth, this._selectedResponse));

                case UncertaintyChartData.ChartSeriesKey.Expanded:
                    return string.Format(LocalizedStrings.SMOREChartExpandedMeanCIDescription, this.ConvertValue(uncertaintyInfo.ExpandedAverageConfidenceIntervalStart, this._selectedResponse), this.ConvertValue(uncertaintyInfo.ExpandedAverageConfidenceIntervalEnd, this._selectedResponse), this.ConvertValue(uncertaintyInfo.ExpandedHalfWidth, this._selectedResponse));
            }
        }

        return null;
    }

    /// <summary>
    /// Exports the uncertainty data to CSV files.
    /// </summary>
    internal void ExportUncertaintyCsv()
    {
        // Are we pressing the Shift key down, just for this action?
        var shiftDown = this._reportHost?.GetHostWindow()?.InputHelper?.CurrentModifierKeys.HasFlag(ColumnFlags.Shift) == true;
        // Holding Shift adds two extra exports, input samples and response values, before the raw
        // data export.
        if (shiftDown && this._experimentResponse != null)
        {
            // Export sample summary data
            var fileName = this._reportHost!.GetHostWindow().GetSaveFileName(FileDialogMode.Option5, $"{this._experiment.Name}_{this._experimentResponse.Name} Input Uncertainty Input Parameter Samples.csv", FileFilterKind.Option0);
            if (fileName != null)
            {
                using (var fs = this._reportHost.GetHostWindow().CreateWriteStream(fileName))
                {
                    if (fs != null)
                    {
                        var c = this._reportHost.GetProjectContext().GetProject().GetListSeparator();
                        var summary = this._experiment.GetInputSamples(this._experimentResponse);
                        if (summary != null)
                        {
                            CsvExporter.Write(summary.ToList(), fs, c, CsvExporter.CsvOptions.Properties, null);
                        }
                    }
                }

                // Opens the file even when no stream could be created, so the link may point to an
                // empty or missing file.
                this._reportHost.GetHostWindow().OpenLink(fileName);
            }

            // Export sample data for all observations together
            fileName = this._reportHost.GetHostWindow().GetSaveFileName(FileDialogMode.Option5, $"{this._experiment.Name}_{this._experimentResponse.Name} Input Uncertainty Response {(this._selectedSample != null ? this._selectedSample : "[None]")} Values.csv", FileFilterKind.Option0);
            if (fileName != null)
            {
                using (var fs = this._reportHost.GetHostWindow().CreateWriteStream(fileName))
                {
                    if (fs != null)
                    {
                        var c = this._reportHost.GetProjectContext().GetProject().GetListSeparator();
                        var observationvalues = this._experiment.GetResponseValues(this._experimentResponse, this._selectedSample);
                        if (observationvalues != null)
                        {
                            CsvExporter.Write(observationvalues.ToList(), fs, c, CsvExporter.CsvOptions.Properties, null);
                        }
                    }
                }

                this._reportHost.GetHostWindow().OpenLink(fileName);
            }
        }

        // Export raw data
        if (this._reportHost.GetHostWindow() != null && this.GetResultEntries().Count > 0 && this._experimentResponse != null)
        {
            var fileName = this._reportHost.GetHostWindow().GetSaveFileName(FileDialogMode.Option5, $"{this._experiment.Name}_{this._experimentResponse.Name} Input Uncertainty Raw Data.csv", FileFilterKind.Option0);
            if (fileName != null)
            {
                using (var fs = this._reportHost.GetHostWindow().CreateWriteStream(fileName))
                {
                    if (fs != null)
                    {
                        var c = this._reportHost.GetProjectContext().GetProject().GetListSeparator();
                        CsvExporter.Write(this.GetResultEntries(), fs, c, CsvExporter.CsvOptions.Properties, null);
                    }
                }

                this._reportHost.GetHostWindow().OpenLink(fileName);
            }
        }
    }

    #region ISelectionProvider
    /// <summary>
    /// Tracks the selected objects we've selected.
    /// </summary>
    public IEnumerable<object>? SelectedObjects => null;

    /// <summary>
    /// Gets the selection context.
    /// </summary>
    public PropertyGridContext? SelectionContext => null;

    /// <summary>
    /// Gets a description of this selection context
    /// </summary>
    public string Description => LocalizedStrings.SampleSizeErrorViewDescription;

    /// <summary>
    /// Returns whether this selection context could select the given object
    /// </summary>
    public bool OwnsObject(object selected) => false;

    /// <summary>
    /// Tries to select the given object
    /// </summary>
    public bool SelectObject(object selected, string contextName) => false;

    private bool MatchSelectedSampleAndResponse(StatisticCollector analysisInfo)
    {
        // Matches the response by exact string equality, unlike SelectInstanceByName which uses
        // NameComparer.
        return analysisInfo.ResponseName == this._selectedSample && analysisInfo.Scenario == this._experimentResponse;
    }
    #endregion
}
