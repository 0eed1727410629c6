/*
 * Holds the analysis outcome for one named target, plus the metadata of one log expression, as
 * objects handed across the App.Interop result interfaces. TargetAnalysisResult gets fixed
 * identity flags in its constructor and starts every numeric result at NaN. UpdateFrom later fills
 * in the plan value, bounds and status piece by piece. ApplyResults stores the risk statistics and
 * picks a color for each of the three probabilities from the thresholds in a GanttDataDTO.
 * LogExpressionInfo wraps a LogExpressionDTO, reads its data format and unit type once, and
 * exposes the DTO itself as its key.
 */
using GalteZa;
using System.Drawing;

namespace App.Adapters
{
    /// <summary>
    /// Identity fields are readonly and set only in the constructor. Result values have private
    /// setters, so after construction they change only through UpdateFrom and ApplyResults.
    /// </summary>
    internal class TargetAnalysisResult : global::App.Interop.IResultTarget
    {
        public TargetAnalysisResult(string name, string display_name, string fullPathName,
            string owner, bool is_datetime,
            bool is_ok, bool has_type, bool index_as_real)
        {
            this.targetName = name;
            this.targetDisplayName = display_name;
            this.targetFullPathName = fullPathName;
            this.owner = owner;
            this.isDateTimeTarget = is_datetime;
            this.isOk = is_ok;
            this.hasType = has_type;
            this.indexAsReal = index_as_real;
            // NaN marks a result that has not been computed yet. GetRiskColor maps a NaN
            // probability to Color.Empty, so a target that never receives ApplyResults shows no
            // risk color. PlanStatus is not set here and stays null until UpdateFrom passes a
            // status.
            this.PlanValue = double.NaN;
            this.LowerBound = double.NaN;
            this.UpperBound = double.NaN;
            this.RiskAverage = double.NaN;
            this.LowerPercentile = double.NaN;
            this.UpperPercentile = double.NaN;
            this.RiskAboveLowerBoundProbability = double.NaN;
            this.RiskBelowUpperBoundProbability = double.NaN;
            this.RiskWithinBoundsProbability = double.NaN;
        }

        public string TargetName
        {
            get
            {
                return this.targetName;
            }
        }

        public string TargetDisplayName
        {
            get
            {
                return this.targetDisplayName;
            }
        }

        public string TargetFullPathName
        {
            get
            {
                return this.targetFullPathName;
            }
        }

        public string Owner
        {
            get
            {
                return this.owner;
            }
        }

        public bool IsDateTimeTarget
        {
            get
            {
                return this.isDateTimeTarget;
            }
        }

        public bool IsOk
        {
            get
            {
                return this.isOk;
            }
        }

        private bool HasType
        {
            get
            {
                return this.hasType;
            }
        }

        private bool IndexAsReal
        {
            get
            {
                return this.indexAsReal;
            }
        }

        /// <summary>
        /// A null argument leaves the stored value untouched, so callers can update any subset. For
        /// example, UpdateFrom(12.5, null, null, null) changes only PlanValue and keeps the bounds
        /// at NaN or at whatever an earlier call set. A null argument cannot reset a value to NaN.
        /// </summary>
        public void UpdateFrom(double? planValue, double? lowerBound, double? upperBound, string planStatus)
        {
            if (planValue != null)
            {
                this.PlanValue = planValue.Value;
            }
            if (lowerBound != null)
            {
                this.LowerBound = lowerBound.Value;
            }
            if (upperBound != null)
            {
                this.UpperBound = upperBound.Value;
            }
            if (planStatus != null)
            {
                this.PlanStatus = planStatus;
            }
        }

        public double PlanValue
        {
            get
            {
                return this.planValue;
            }
            private set
            {
                this.planValue = value;
            }
        }

        public string PlanStatus
        {
            get
            {
                return this.planStatus;
            }
            private set
            {
                this.planStatus = value;
            }
        }

        public double LowerBound
        {
            get
            {
                return this.lowerBound;
            }
            private set
            {
                this.lowerBound = value;
            }
        }

        public double UpperBound
        {
            get
            {
                return this.upperBound;
            }
            private set
            {
                this.upperBound = value;
            }
        }

        /// <summary>
        /// Unlike UpdateFrom, this overwrites every risk value unconditionally, including with NaN.
        /// </summary>
        public void ApplyResults(double riskAverage, double lowerPercentile, double upperPercentile, double withinBoundsProbability, double aboveLowerBoundProbability, double belowUpperBoundProbability, BrideLin.DTO.GanttDataDTO ganttData)
        {
            this.RiskAverage = riskAverage;
            this.LowerPercentile = lowerPercentile;
            this.UpperPercentile = upperPercentile;
            this.RiskWithinBoundsProbability = withinBoundsProbability;
            this.RiskAboveLowerBoundProbability = aboveLowerBoundProbability;
            this.RiskBelowUpperBoundProbability = belowUpperBoundProbability;
            // The colors are derived after the probabilities are stored because GetRiskColor is
            // passed the property values assigned just above. Moving these lines earlier would
            // color the target from the previous values.
            this.RiskWithinBoundsProbabilityColor = this.GetRiskColor(this.RiskWithinBoundsProbability, ganttData);
            this.RiskAboveLowerBoundProbabilityColor = this.GetRiskColor(this.RiskAboveLowerBoundProbability, ganttData);
            this.RiskBelowUpperBoundProbabilityColor = this.GetRiskColor(this.RiskBelowUpperBoundProbability, ganttData);
        }

        /// <summary>
        /// The thresholds in ganttData are percentages while the probabilities are fractions, hence
        /// the division by 100. With a high threshold of 30 and a medium threshold of 60, a
        /// probability of 0.25 is below 0.30 and gets the high-risk color, 0.45 gets the
        /// medium-risk color, and 0.75 gets Color.Empty. A value equal to a threshold is not below
        /// it and falls through to the next check.
        /// </summary>
        private Color GetRiskColor(double probability, BrideLin.DTO.GanttDataDTO ganttData)
        {
            if (double.IsNaN(probability))
            {
                return Color.Empty;
            }
            // ganttData is read only after the NaN check, so a NaN probability returns before
            // ganttData is dereferenced. The high check comes first, so a probability below both
            // thresholds always takes the high-risk color.
            if (probability < ganttData.RiskAnalysisHighRiskThreshold / 100.0)
            {
                return ganttData.RiskAnalysisHighRiskColor;
            }
            if (probability < ganttData.RiskAnalysisMediumRiskThreshold / 100.0)
            {
                return ganttData.RiskAnalysisMediumRiskColor;
            }
            return Color.Empty;
        }

        public double LowerPercentile
        {
            get
            {
                return this.lowerPercentile;
            }
            private set
            {
                this.lowerPercentile = value;
            }
        }

        public double UpperPercentile
        {
            get
            {
                return this.upperPercentile;
            }
            private set
            {
                this.upperPercentile = value;
            }
        }

        public double RiskAverage
        {
            get
            {
                return this.riskAverage;
            }
            private set
            {
                this.riskAverage = value;
            }
        }

        public double RiskWithinBoundsProbability
        {
            get
            {
                return this.riskWithinBoundsProbability;
            }
            private set
            {
                this.riskWithinBoundsProbability = value;
            }
        }

        public double RiskAboveLowerBoundProbability
        {
            get
            {
                return this.riskAboveLowerBoundProbability;
            }
            private set
            {
                this.riskAboveLowerBoundProbability = value;
            }
        }

        public double RiskBelowUpperBoundProbability
        {
            get
            {
                return this.riskBelowUpperBoundProbability;
            }
            private set
            {
                this.riskBelowUpperBoundProbability = value;
            }
        }

        public Color RiskWithinBoundsProbabilityColor
        {
            get
            {
                return this.riskWithinBoundsProbabilityColor;
            }
            private set
            {
                this.riskWithinBoundsProbabilityColor = value;
            }
        }

        public Color RiskAboveLowerBoundProbabilityColor
        {
            get
            {
                return this.riskAboveLowerBoundProbabilityColor;
            }
            private set
            {
                this.riskAboveLowerBoundProbabilityColor = value;
            }
        }

        public Color RiskBelowUpperBoundProbabilityColor
        {
            get
            {
                return this.riskBelowUpperBoundProbabilityColor;
            }
            private set
            {
                this.riskBelowUpperBoundProbabilityColor = value;
            }
        }

        private readonly string targetName;

        private readonly string targetDisplayName;

        private readonly string targetFullPathName;

        private readonly string owner;

        private readonly bool isDateTimeTarget;

        private readonly bool isOk;

        private readonly bool hasType;

        private readonly bool indexAsReal;

        /// <summary>
        /// These backing fields are written only through their private setters, which the
        /// constructor, UpdateFrom and ApplyResults use.
        /// </summary>
        private double planValue;

        private string planStatus;

        private double lowerBound;

        private double upperBound;

        private double lowerPercentile;

        private double upperPercentile;

        private double riskAverage;

        private double riskWithinBoundsProbability;

        private double riskAboveLowerBoundProbability;

        private double riskBelowUpperBoundProbability;

        private Color riskWithinBoundsProbabilityColor;

        private Color riskAboveLowerBoundProbabilityColor;

        private Color riskBelowUpperBoundProbabilityColor;
    }
    internal class LogExpressionInfo : global::App.Interop.IResultExpression
    {
        /// <summary>
        /// The DTO is dereferenced at once, so a null argument throws NullReferenceException.
        /// </summary>
        public LogExpressionInfo(BrideLin.DTO.LogExpressionDTO logExpression)
        {
            this.logExpression = logExpression;
            this.dataFormat = logExpression.DataFormat;
            // A missing unit type becomes the enum's default, zero-valued member. UnitType is read
            // only here, so later changes to the DTO's UnitType are not seen, whereas Name reads
            // the DTO on every access.
            this.unitType = logExpression.UnitType.GetValueOrDefault();
        }

        public ExpressionDataFormat DataFormat
        {
            get
            {
                return this.dataFormat;
            }
        }

        public DorvetecUnitType UnitType
        {
            get
            {
                return this.unitType;
            }
        }
        /// <summary>
        /// The key is the wrapped DTO instance, so two infos share a key only when their DTOs are
        /// equal by the DTO's own Equals.
        /// </summary>
        public object Key
        {
            get
            {
                return this.logExpression;
            }
        }

        public string Name
        {
            get
            {
                return this.logExpression.Name;
            }
        }

        private readonly BrideLin.DTO.LogExpressionDTO logExpression;

        private readonly ExpressionDataFormat dataFormat;

        private readonly DorvetecUnitType unitType;
    }
}
