using System;
using System.Collections.Generic;
using System.ComponentModel;
using AddInLoader;
using AddInRegistry;
using App.Adapters;
using App.Adapters2;
using App.Containers;
using App.Drawing;
using App.Elements2;
using App.Experimentation;
using App.Gauges;
using App.Model;
using App.ResourceLogs;
using App.Support2;
using Commands;
using Dorvetec.DorvetecEnums;

namespace App.ListViews;

/// <summary>
/// Root node for a single experiment definition in the view.
/// </summary>
internal class ExperimentViewSet : EnumSelectorBase<ExperimentViewType>
{
    public readonly ExperimentManager DesignViewModel;
    public readonly ExperimentResponseSource ResponseView;
    public readonly ExperimentReportSource ReportView;
    public readonly DashboardReportBase DashboardView;
    public readonly ExperimentResultSource ResultGridView;
    public readonly ExperimentSensitivity SensitivityView;
    public readonly InputUncertaintyViewModel UncertaintyView;
    public readonly PropertyListPresenter SelectorPanel;
    public readonly OutputLogger ViewRegistryInstance;
    public bool IsEnabled = true;

    public ExperimentViewSet(ProjectController services, Experiment2 experiment) : base(services)
    {
        var container = new ExperimentContainer();
        // Created before the response item, but must exist before SetDesignEditor is called below.
        var td = new ExperimentDesignItem(container, services, experiment);

        this.DesignViewModel = td.GetDesignViewModel();
        var td10 = new ExperimentResponseItem(container, services, experiment);
        this.ResponseView = td10.GetResponseView();
        // Links the design manager to the response source, so both items must be built first.
        this.DesignViewModel.SetDesignEditor(this.ResponseView);

        var td3 = new ResultGridItem(container, services, experiment);
        this.ResultGridView = td3.GetResultGridView();

        var td2 = new ExperimentReportItem(container, services, experiment);
        this.ReportView = td2.GetReportView();

        var td11 = new DashboardItem2(container, services, experiment);
        this.DashboardView = td11.GetDashboardView();

        // The analysis container is parented to the experiment container, nesting sensitivity and
        // uncertainty one level down.
        var container2 = new AnalysisContainer(container);
        var td7 = new SensitivityItem(container2, services, experiment);
        this.SensitivityView = td7.GetSensitivityView();

        var td6 = new UncertaintyItem(container2, services, experiment);
        this.UncertaintyView = td6.GetUncertaintyView();

        // Order here sets the child order shown; the response tab comes before the design tab
        // although it is built second.
        this.views = new List<IViewDescriptor>
        {
            container,
            td10,
            td,
            td3,
            td2,
            td11,
            td7,
            td6
        };

        // Both selector panel and logger are taken from the experiment's model document, so
        // experiments of one model share that model's logger.
        this.SelectorPanel = new PropertyListPresenter(services, experiment.ModelDocument());
        this.ViewRegistryInstance = services.GetModelViewContainerFor(experiment.ModelDocument()).Logger;
    }

    // Short names and the name callers use for the views' models.
    public ExperimentManager cGp => DesignViewModel;

    public ExperimentResponseSource cGQ => ResponseView;

    public ExperimentResultSource cGr => ResultGridView;

    public DashboardReportBase cGR => DashboardView;

    public ExperimentSensitivity cGS => SensitivityView;

    public InputUncertaintyViewModel cGs => UncertaintyView;

    public PropertyListPresenter PropertyList => SelectorPanel;

    protected override int ToInt(ExperimentViewType val) => (int)val;

    /// <summary>
    /// Assumes every int passed in is a defined ExperimentViewType; the cast does not check it.
    /// </summary>
    protected override ExperimentViewType ToVal(int n) => (ExperimentViewType)n;

    protected override ExperimentViewType NoneType => ExperimentViewType.None;

    protected override ViewContainerLayout ItemType => ViewContainerLayout.Option1;
}

/// <summary>
/// The experiment's results as the pivot grid shows them: the summary of each statistic for each
/// scenario.
/// </summary>
internal class ExperimentResultSource : App.Caching.NamedViewsHolder
{
    private readonly Experiment2 experiment;

    public ExperimentResultSource(Experiment2 experiment)
    {
        this.experiment = experiment;
    }

    public override object SummaryData => experiment.StatisticsSummaries();

    public override string DisplayName => experiment.Name;

    public override string ViewStateXmlElementName => "ExperimentResultsPivotGrid";

    /// <summary>The time period column is shown once a summary belongs to a time period (a periodic statistic).</summary>
    protected override bool ShouldShowTimePeriodColumn() => System.Linq.Enumerable.Any(experiment.StatisticsSummaries(), summary => !string.IsNullOrWhiteSpace(summary.TimePeriod));

    protected override bool IsExperimentView() => true;
}

/// <summary>
/// The interactive run's results as the model's pivot grid shows them: the summary of each
/// statistic the run collected (the runner's primary results, which the results export and the
/// dashboard's interactive results read).
/// </summary>
internal class ResultGridSource : App.Caching.NamedViewsHolder
{
    private readonly AddInRegistry.ExperimentRunner runner;

    public ResultGridSource(AddInRegistry.ExperimentRunner runner)
    {
        this.runner = runner;
    }

    public override object SummaryData => runner.GetPrimaryDispatcher().GetReturnValues();

    public override string DisplayName => LocalizedStrings.InteractiveResultsGridViewDisplayName();

    public override string ViewStateXmlElementName => "InteractiveResultsPivotGrid";

    /// <summary>The time period column is shown once a summary belongs to a time period (a periodic statistic).</summary>
    protected override bool ShouldShowTimePeriodColumn() => System.Linq.Enumerable.Any(runner.GetPrimaryDispatcher().GetReturnValues(), summary => !string.IsNullOrWhiteSpace(summary.TimePeriod));
}

/// <summary>
/// The plan's results as the planning detailed results grid shows them: the summary of each
/// statistic the plan run collected (the runner's secondary results, which the plan results export
/// reads).
/// </summary>
internal class PlanResultsSource : App.Caching.NamedViewsHolder
{
    private readonly AddInRegistry.ExperimentRunner runner;

    public PlanResultsSource(AddInRegistry.ExperimentRunner runner)
    {
        this.runner = runner;
    }

    public override object SummaryData => runner.GetSecondaryDispatcher().GetReturnValues();

    public override string DisplayName => LocalizedStrings.MbdsResultsGridViewDisplayName();

    public override string ViewStateXmlElementName => "PlanResultsPivotGrid";

    /// <summary>The time period column is shown once a summary belongs to a time period (a periodic statistic).</summary>
    protected override bool ShouldShowTimePeriodColumn() => System.Linq.Enumerable.Any(runner.GetSecondaryDispatcher().GetReturnValues(), summary => !string.IsNullOrWhiteSpace(summary.TimePeriod));
}

/// <summary>
/// The reports of the interactive run: they read the run's results summary and are shown for the
/// run's model.
/// </summary>
internal class InteractiveReportSource : App.Caching.ClassifiedReport
{
    private readonly AddInRegistry.ExperimentRunner runner;

    private string selectedReport;

    public InteractiveReportSource(ProjectController services, AddInRegistry.ExperimentRunner runner)
        : base(services)
    {
        this.runner = runner;
    }

    public override object SummaryData => runner.GetPrimaryDispatcher().GetReturnValues();

    protected override AddInRegistry.ExperimentRunner Model => runner;

    protected override string SelectedReportImpl
    {
        get => selectedReport;
        set => selectedReport = value;
    }
}

/// <summary>
/// The reports of an experiment: they read the experiment's results summary and are shown for the
/// experiment's model.
/// </summary>
internal class ExperimentReportSource : App.Caching.ClassifiedReport
{
    private readonly Experiment2 experiment;

    private string selectedReport;

    public ExperimentReportSource(ProjectController services, Experiment2 experiment)
        : base(services)
    {
        this.experiment = experiment;
    }

    public override object SummaryData => experiment.StatisticsSummaries();

    protected override AddInRegistry.ExperimentRunner Model => experiment.ModelDocument();

    protected override string SelectedReportImpl
    {
        get => selectedReport;
        set => selectedReport = value;
    }
}

/// <summary>
/// The experiment's responses as the response tab plots them: one SMORE plot per response over
/// the statistics of each scenario, with the scenario order the design view sets.
/// </summary>
internal sealed class ExperimentResponseSource : SMOREViewBase, IDisposable
{
    private readonly Experiment2 _experiment;

    private IScenarioOrder _view;

    public ExperimentResponseSource(ProjectController controller, Experiment2 experiment)
    {
        _experiment = experiment;
    }

    public void SetView(IScenarioOrder value)
    {
        _view = value;
    }

    protected override App.ViewStates.IPlotOptions SMOREView => _view;

    public override string ViewStateXmlElementName => "ExperimentResponseView";

    /// <summary>The experiment whose responses are shown.</summary>
    public Experiment2 GetExperiment() => _experiment;

    /// <summary>The caption of the response combo above the plots: the experiment's name.</summary>
    public string GetExperimentName() => _experiment.Name;

    /// <summary>The responses, one plot each.</summary>
    public BindingList<ExperimentResponse> GetResponses() => _experiment.Responses();

    /// <summary>The statistics of every response in every scenario, the rows of the grid.</summary>
    public BindingList<StatisticCollector> GetResponseStatistics() => _experiment.GetResponseStatistics();

    /// <summary>
    /// Sets the order of the scenarios in the plots, as the design view lists them; nothing
    /// happens while no view is shown.
    /// </summary>
    public void ApplyLines(string[] lines)
    {
        if (_view != null)
        {
            _view.SetScenarioOrder(lines);
        }
    }

    /// <summary>
    /// A value of the response's plot as its labels show it.
    /// </summary>
    public string A(double value, ExperimentResponse response)
    {
        return value.ToString();
    }

    /// <summary>
    /// The text of a point of a statistic's plot; null for a null statistic or a part the
    /// statistics don't hold (the expected value), where the chart keeps its own text.
    /// </summary>
    public string A(ChartSeriesKey item, StatisticCollector result)
    {
        if (result != null)
        {
            ExperimentResponse response = result.ResponseDefinition;
            switch (item)
            {
                case ChartSeriesKey.MinMax:
                    return string.Format(LocalizedStrings.SMOREChartMinMaxDescription, A(result.Minimum, response), A(result.Maximum, response));

                case ChartSeriesKey.TopBox:
                    return string.Format(LocalizedStrings.SMOREChartTopBoxDescription, TargetResultsView.UpperBandPercent, A(result.Median, response), A(result.UpperPercentile, response));

                case ChartSeriesKey.BottomBox:
                    return string.Format(LocalizedStrings.SMOREChartBottomBoxDescription, TargetResultsView.LowerBandPercent, A(result.LowerPercentile, response), A(result.Median, response));

                case ChartSeriesKey.Mean:
                    return string.Format(LocalizedStrings.SMOREChartMeanDescription, A(result.Average, response));

                case ChartSeriesKey.UpperConfidenceInterval:
                    return string.Format(LocalizedStrings.SMOREChartUpperCIDescription, A(result.UpperPercentileConfidenceIntervalStart, response), A(result.UpperPercentileConfidenceIntervalEnd, response));

                case ChartSeriesKey.LowerConfidenceInterval:
                    return string.Format(LocalizedStrings.SMOREChartLowerCIDescription, A(result.LowerPercentileConfidenceIntervalStart, response), A(result.LowerPercentileConfidenceIntervalEnd, response));

                case ChartSeriesKey.MeanConfidenceInterval:
                    return string.Format(LocalizedStrings.SMOREChartMeanCIDescription, A(result.AverageConfidenceIntervalStart, response), A(result.AverageConfidenceIntervalEnd, response), result.HalfWidth);
            }
        }

        return null;
    }

    public override IEnumerable<object> SelectedObjects => null;

    public override bool OwnsObject(object obj) => false;

    public override bool SelectObject(object obj, string description) => false;

    public override PropertyGridContext SelectionContext => _experiment;

    public override string Description => null;

    public void Dispose()
    {
        _view = null;
    }
}
