/*
 * Result of evaluating one target for an owner: the plan value, bounds and plan status, plus risk
 * figures (an average, proportions within, above the lower and below the upper bound, the matching
 * probabilities each paired with a System.Drawing color, and upper and lower percentiles).
 */
using System.Drawing;

namespace GalteZa
{
   public interface ITargetResult
   {
      ITarget Target { get; }
      string Owner { get; }
      double PlanValue { get; }
      double LowerBound { get; }
      double UpperBound { get; }
      string PlanStatus { get; }
      double RiskAverage { get; }
      double RiskProportionWithinBounds {  get; }
      double RiskProportionAboveLowerBound {  get; }
      double RiskProportionBelowUpperBound {  get; }
      double RiskAboveLowerBoundProbability { get; }
      Color RiskAboveLowerBoundProbabilityColor { get; }
      double RiskBelowUpperBoundProbability { get; }
      Color RiskBelowUpperBoundProbabilityColor { get; }
      double RiskWithinBoundsProbability { get; }
      Color RiskWithinBoundsProbabilityColor { get; } 

      double UpperPercentile { get;  }
      double LowerPercentile { get;  }
   }
}
