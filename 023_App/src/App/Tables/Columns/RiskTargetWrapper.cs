/*
 * Holds one result target's identity and its plan and risk figures for a table row, as an
 * App.Interop.IResultTarget, which is aliased here as ITargetRiskRecord. Identity fields are fixed
 * by the constructor, while every plan, bound and risk number starts as NaN. ApplyPlanAndBounds
 * and ApplyRiskResults fill those numbers in later. ApplyRiskResults also turns each probability
 * into a highlight color using thresholds from a GanttDataDTO. A value never applied stays NaN,
 * and an uncomputed color stays Color.Empty.
 */
using Annotations;
using BrideLin.DTO;
using System.Drawing;
using ITargetRiskRecord = App.Interop.IResultTarget;

namespace App.Tables.Columns
{
    internal class RiskTargetWrapper : ITargetRiskRecord
    {
        private readonly string _targetName;
        private readonly string _targetDisplayName;
        private readonly string _targetFullPathName;
        private readonly string _owner;
        private readonly bool _isDateTimeTarget;
        private readonly bool _isOk;
        private readonly bool _hasRisk; 
        private readonly bool _isConnected; 

        /// <summary>
        /// Plan and bound fields are mutable, written only through private setters from
        /// ApplyPlanAndBounds.
        /// </summary>
        private double _planValue;
        private string _planStatus;
        private double _lowerBound;
        private double _upperBound;

        private double _lowerPercentile;
        private double _upperPercentile;
        private double _riskAverage;
        private double _riskWithinBoundsProbability;
        private double _riskAboveLowerBoundProbability;
        private double _riskBelowUpperBoundProbability;

        /// <summary>
        /// These colors keep the struct default, Color.Empty, until ApplyRiskResults computes them.
        /// </summary>
        private System.Drawing.Color _riskWithinBoundsProbabilityColor;
        private System.Drawing.Color _riskAboveLowerBoundProbabilityColor;
        private System.Drawing.Color _riskBelowUpperBoundProbabilityColor;

        public RiskTargetWrapper(string targetName, string targetDisplayName, string targetFullPathName, string owner, bool isDateTimeTarget, bool isOk, bool hasRisk, bool isConnected)
        {
            _targetName = targetName;
            _targetDisplayName = targetDisplayName;
            _targetFullPathName = targetFullPathName;
            _owner = owner;
            _isDateTimeTarget = isDateTimeTarget;
            _isOk = isOk;
            _hasRisk = hasRisk;
            _isConnected = isConnected;

            // NaN marks every numeric figure as not yet known; PlanStatus starts null instead.
            PlanValue = double.NaN;
            LowerBound = double.NaN;
            UpperBound = double.NaN;

            LowerPercentile = double.NaN;
            UpperPercentile = double.NaN;
            RiskAverage = double.NaN;
            RiskWithinBoundsProbability = double.NaN;
            RiskAboveLowerBoundProbability = double.NaN;
            RiskBelowUpperBoundProbability = double.NaN;
        }

        public string TargetName { get => _targetName; }
        public string TargetDisplayName { get => _targetDisplayName; }
        public string TargetFullPathName { get => _targetFullPathName; }
        public string Owner { get => _owner; }
        public bool IsDateTimeTarget { get => _isDateTimeTarget; }
        public bool IsOk { get => _isOk; }
        private bool HasRisk { get => _hasRisk; }
        private bool IsConnected { get => _isConnected; }
        /// <summary>
        /// Partial update: each argument overwrites its property only when non-null, so passing
        /// null keeps the earlier value, which is NaN if none was applied.
        /// </summary>
        public void ApplyPlanAndBounds(double? planValue, double? lowerBound, double? upperBound, string planStatus)
        {
            // The explicit cast unwraps the nullable after the null check above.
            if (planValue != null) PlanValue = (double)planValue;
            if (lowerBound != null) LowerBound = (double)lowerBound;
            if (upperBound != null) UpperBound = (double)upperBound;
            if (planStatus != null) PlanStatus = planStatus;
        }
        public double PlanValue { get => _planValue; private set => _planValue = value; }
        public string PlanStatus { get => _planStatus; private set => _planStatus = value; }

        public double LowerBound { get => _lowerBound; private set => _lowerBound = value; }
        public double UpperBound { get => _upperBound; private set => _upperBound = value; }

        /// <summary>
        /// Unlike ApplyPlanAndBounds, every figure is overwritten, including NaN inputs.
        /// </summary>
        public void ApplyRiskResults(double lowerPercentile, double upperPercentile, double riskAverage, double riskWithinBoundsProbability, double riskAboveLowerBoundProbability, double riskBelowUpperBoundProbability, GanttDataDTO ganttData)
        {
            RiskAverage = riskAverage;

            RiskWithinBoundsProbability = riskWithinBoundsProbability;

            RiskAboveLowerBoundProbability = riskAboveLowerBoundProbability;

            RiskBelowUpperBoundProbability = riskBelowUpperBoundProbability;

            // The colors read the probability properties just assigned, so the three assignments
            // above must come first.
            RiskWithinBoundsProbabilityColor = GetColorFromProbability(RiskWithinBoundsProbability, ganttData);

            RiskAboveLowerBoundProbabilityColor = GetColorFromProbability(RiskAboveLowerBoundProbability, ganttData);

            RiskBelowUpperBoundProbabilityColor = GetColorFromProbability(RiskBelowUpperBoundProbability, ganttData);

            LowerPercentile = lowerPercentile;
            UpperPercentile = upperPercentile;
        }

        /// <summary>
        /// Maps a probability in the 0..1 range to a highlight color, using thresholds given in
        /// percent.
        /// </summary>
        private Color GetColorFromProbability(double probability, GanttDataDTO ganttData)
        {
            if (double.IsNaN(probability)) return Color.Empty;
            // Thresholds are percentages, so they are divided by 100 before comparing; with a high
            // threshold of 20 and a medium threshold of 50, a probability of 0.1 gives the high
            // risk color.
            if (probability < ganttData.RiskAnalysisHighRiskThreshold / 100d) return ganttData.RiskAnalysisHighRiskColor;
            // Checked only after the high test fails, so 0.3 with the thresholds above gives the
            // medium color.
            if (probability < ganttData.RiskAnalysisMediumRiskThreshold / 100d) return ganttData.RiskAnalysisMediumRiskColor;
            // A probability at or above the medium threshold, such as 0.7 in the example above,
            // gets no highlight.
            return Color.Empty;
        }

        public double LowerPercentile { get => _lowerPercentile; private set => _lowerPercentile = value; }
        public double UpperPercentile { get => _upperPercentile; private set => _upperPercentile = value; }
        public double RiskAverage { get => _riskAverage; private set => _riskAverage = value; }
        public double RiskWithinBoundsProbability { get => _riskWithinBoundsProbability; private set => _riskWithinBoundsProbability = value; }
        public double RiskAboveLowerBoundProbability { get => _riskAboveLowerBoundProbability; private set => _riskAboveLowerBoundProbability = value; }
        public double RiskBelowUpperBoundProbability { get => _riskBelowUpperBoundProbability; private set => _riskBelowUpperBoundProbability = value; }

        public System.Drawing.Color RiskWithinBoundsProbabilityColor { get => _riskWithinBoundsProbabilityColor; private set => _riskWithinBoundsProbabilityColor = value; }
        public System.Drawing.Color RiskAboveLowerBoundProbabilityColor { get => _riskAboveLowerBoundProbabilityColor; private set => _riskAboveLowerBoundProbabilityColor = value; }
        public System.Drawing.Color RiskBelowUpperBoundProbabilityColor { get => _riskBelowUpperBoundProbabilityColor; private set => _riskBelowUpperBoundProbabilityColor = value; }
    }
}
