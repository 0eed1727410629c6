using AddInLoader;

namespace App.Adapters2;

/// <summary>
/// One response of one scenario as the input uncertainty chart shows it: the confidence interval
/// of its mean from the replications alone, and the same interval widened by the input
/// uncertainty factor the analysis reported (the view model's response value, sqrt(1 + r²)).
/// </summary>
internal class ExperimentResponseUncertaintyInfo
{
    private readonly StatisticCollector _statistics;
    private readonly InputUncertaintyViewModel _owner;

    public ExperimentResponseUncertaintyInfo(StatisticCollector statistics, InputUncertaintyViewModel owner)
    {
        this._statistics = statistics;
        this._owner = owner;
    }

    /// <summary>
    /// The half width of the confidence interval for the mean of the observations.
    /// </summary>
    public double HalfWidth => this._statistics.HalfWidth;

    public double AverageConfidenceIntervalStart => this._statistics.AverageConfidenceIntervalStart;

    public double AverageConfidenceIntervalEnd => this._statistics.AverageConfidenceIntervalEnd;

    /// <summary>
    /// The half width multiplied by the reported uncertainty factor; NaN while no factor was
    /// reported.
    /// </summary>
    public double ExpandedHalfWidth => this._statistics.HalfWidth * this._owner.GetResponseValue();

    public double ExpandedAverageConfidenceIntervalStart => this._statistics.Average - this.ExpandedHalfWidth;

    public double ExpandedAverageConfidenceIntervalEnd => this._statistics.Average + this.ExpandedHalfWidth;
}
