using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using App.Experimentation;
using Commands;
using Csv;
using Dorvetec;
using GalteZa;

namespace App.Adapters2;

/// <summary>
/// Input sensitivity of an experiment: for the selected scenario, one record per input and
/// response holding the input's regression coefficient, recomputed as the experiment changes.
/// </summary>
internal class ExperimentSensitivity : App.ListViews.ISelectionProvider
{
    /// <summary>
    /// One list for the life of the view model, so the charts and grid bound to it stay bound
    /// while its rows are replaced.
    /// </summary>
    private readonly BindingList<ExperimentInputSensitivityRecord> _records = new BindingList<ExperimentInputSensitivityRecord>();
    private readonly Experiment2 _experiment;
    private readonly ProjectController _reportHost;
    private ExperimentScenario? _scenario;
    private string? _error;

    /// <summary>
    /// Subscribes to the experiment's events and never unsubscribes, so the experiment keeps this
    /// view model alive as long as it lives.
    /// </summary>
    public ExperimentSensitivity(ProjectController reportHost, Experiment2 experiment)
    {
        this._reportHost = reportHost;
        this._experiment = experiment;
        this._experiment.ListChanged += OnExperimentListChanged;
        this._experiment.AddStateHandler(new EventHandler<global::App.Diagnostics.ExperimentStateChangedEventArgs>(OnExperimentChanged));
        this._experiment.AddContentChanged(OnExperimentChanged);
        this._experiment.ReplicationEnded += OnReplicationEnded;
        UpdateScenario();
    }

    /// <summary>
    /// The first scenario is analysed; a scenario that is not an ExperimentScenario leaves none,
    /// and the results are cleared.
    /// </summary>
    private void UpdateScenario()
    {
        this._scenario = this._experiment.GetScenarios().FirstOrDefault() as ExperimentScenario;
        Recompute();
    }

    private void OnExperimentListChanged(object? sender, ListChangedEventArgs e)
    {
        // Only the removal of the analysed scenario picks another; other list changes leave it.
        if (this._scenario != null && !this._experiment.GetScenarios().Contains(this._scenario))
        {
            UpdateScenario();
        }
    }

    private void OnExperimentChanged(object? sender, EventArgs e)
    {
        Recompute();
    }

    private void OnReplicationEnded(object? sender, ReplicationEndedEventArgs e)
    {
        // A finished replication adds observations, so the coefficients change.
        Recompute();
    }

    /// <summary>
    /// Replaces the records with the experiment's input sensitivity of the analysed scenario;
    /// when it cannot be computed the records are emptied and the reason kept.
    /// </summary>
    private void Recompute()
    {
        _records.RaiseListChangedEvents = false;
        _records.Clear();
        if (this._scenario == null)
        {
            this._error = null;
        }
        else
        {
            var records = this._experiment.ComputeInputSensitivity(this._scenario, out string error);
            this._error = error;
            if (records != null)
            {
                foreach (var record in records)
                {
                    _records.Add(record);
                }
            }
        }
        _records.RaiseListChangedEvents = true;
        _records.ResetBindings();
    }

    /// <summary>
    /// The names of the experiment's scenarios, any of which can be analysed.
    /// </summary>
    public IEnumerable<string> GetScenarioNames() => this._experiment.GetScenarios().Select(x => x.InstanceName);

    /// <summary>
    /// The name of the analysed scenario, or null when none is.
    /// </summary>
    public string? GetScenarioName() => this._scenario?.InstanceName;

    /// <summary>
    /// Analyses the scenario with this name; an unknown or null name leaves none analysed, which
    /// empties the records.
    /// </summary>
    public void AnalyseScenario(string name)
    {
        this._scenario = null;
        if (name != null)
        {
            this._scenario = this._experiment.GetScenarios().FirstOrDefault(x => NameComparer.AreEqual(x.InstanceName, name)) as ExperimentScenario;
        }
        Recompute();
    }

    /// <summary>
    /// Why the sensitivity could not be computed, or null when the records hold it.
    /// </summary>
    public string? GetError() => this._error;

    /// <summary>
    /// The records the charts show.
    /// </summary>
    public BindingList<ExperimentInputSensitivityRecord> GetChartRecords() => _records;

    /// <summary>
    /// The records the raw data grid shows.
    /// </summary>
    public BindingList<ExperimentInputSensitivityRecord> GetGridRecords() => _records;

    /// <summary>
    /// Empties the records (the clear command of the statistics view, enabled while X() holds
    /// any); the next finished replication or scenario choice computes them again.
    /// </summary>
    public void ClearRecords() => _records.Clear();

    /// <summary>
    /// As the experiment's response view: nothing of the view is selected, and the property grid
    /// shows the experiment.
    /// </summary>
    public IEnumerable<object> SelectedObjects => null;

    public App.Model.PropertyGridContext SelectionContext => _experiment;

    public string Description => null;

    public bool OwnsObject(object item) => false;

    public bool SelectObject(object item, string propertyName) => false;
}
