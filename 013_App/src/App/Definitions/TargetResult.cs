using Parsing;
using AddInContexts;
using App.ResourceLocations;
using App.Tables;
using AutoCompleteProviders;
using Csv;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Targets;

namespace App.Definitions {
    /// <summary>
    /// Represents a target result
    /// </summary>
    internal struct TargetResult {

        //fields and constructors//

        /// <summary>
        /// The result focus of this <see cref="TargetResult"/>
        /// </summary>
        public readonly TableTarget Target;

        /// <summary>
        /// The plan value
        /// </summary>
        public readonly double PlanValue;

        /// <summary>
        /// The plan status
        /// </summary>
        public readonly string PlanStatus;

        /// <summary>
        /// The plan bounds type
        /// </summary>
        public readonly BoundsType PlanBounds;

        /// <summary>
        /// The upper bound value
        /// </summary>
        public readonly double UpperBound;

        /// <summary>
        /// The lower bound value
        /// </summary>
        public readonly double LowerBound;

        /// <summary>
        /// The interactive value
        /// </summary>
        public readonly double InteractiveValue;

        /// <summary>
        /// The interactive status
        /// </summary>
        public readonly string InteractiveStatus;

        public string CSS => InteractiveStatus;

        /// <summary>
        /// Accumulated total sum of observations
        /// </summary>
        public readonly double TotalValue;

        /// <summary>
        /// Number of observations below bounds
        /// </summary>
        public readonly int NumberBelowLowerBound;

        /// <summary>
        /// Number of observations above bounds
        /// </summary>
        public readonly int NumberAboveUpperBound;

        /// <summary>
        /// Number of observations within bounds
        /// </summary>
        public readonly int NumberInBounds;

        /// <summary>
        /// The list of observations
        /// </summary>
        private readonly List<double> observations;

        /// <summary>
        /// Xml root element for serialization
        /// </summary>
        private const string XmlRootElement = "TargetResult";

        /// <summary>
        /// A result without target, plan, interactive or observation data
        /// </summary>
        public static readonly TargetResult Empty = new TargetResult(null, double.NaN, null, double.NaN, double.NaN, global::Dorvetec.Containers.BoundsType.NoValue, double.NaN, null, 0, 0, 0, 0, null);

        /// <summary>The result a row starts from before anything is stored for a target: <see cref="Empty"/>.</summary>
        public static TargetResult Initial => Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetResult" /> struct.
        /// </summary>
        /// <param name="target">The Target value.</param>
        /// <param name="planValue">The plan value.</param>
        /// <param name="planStatus">The plan status.</param>
        /// <param name="upperBound">The upper bound.</param>
        /// <param name="lowerBound">The lower bound.</param>
        /// <param name="planBounds">The plan bounds.</param>
        /// <param name="interactiveValue">The interactive value.</param>
        /// <param name="interactiveStatus">The interactive status.</param>
        /// <param name="totalValue">The total sum of all observations.</param>
        /// <param name="numberBelowLowerBound">The number of below bounds observations.</param>
        /// <param name="numberAboveUpperBound">The number of above bounds observations.</param>
        /// <param name="numberInBounds">The number of within bounds observations.</param>
        /// <param name="observations">The observations.</param>
        internal TargetResult(TableTarget target, double planValue, string planStatus, double upperBound, double lowerBound, global::Dorvetec.Containers.BoundsType planBounds, double interactiveValue, string interactiveStatus, double totalValue, int numberBelowLowerBound, int numberAboveUpperBound, int numberInBounds, List<double> observations) {
            Target = target;
            PlanValue = planValue;
            PlanStatus = planStatus;
            UpperBound = upperBound;
            LowerBound = lowerBound;
            PlanBounds = planBounds;
            InteractiveValue = interactiveValue;
            InteractiveStatus = interactiveStatus;
            TotalValue = totalValue;
            NumberBelowLowerBound = numberBelowLowerBound;
            NumberAboveUpperBound = numberAboveUpperBound;
            NumberInBounds = numberInBounds;
            this.observations = observations;
        }

        #region Properties

        /// <summary>
        /// Gets the observations
        /// </summary>
        public IEnumerable<double> GetObservations() => observations;

        /// <summary>
        /// Gets the number of observations
        /// </summary>
        public int ObservationCount() => observations?.Count ?? 0;

        /// <summary>
        /// Gets the mean of the observations.
        /// </summary>
        public double Mean() => ObservationCount() == 0 ? double.NaN : TotalValue / ObservationCount();

        /// <summary>
        /// Probability of within bounds of the observations.
        /// </summary>
        internal double InBoundsRatio() => ObservationCount() > 0 ? (double)NumberInBounds / ObservationCount() : double.NaN;

        /// <summary>
        /// Probability of not below bounds of the observations.
        /// </summary>
        internal double NotBelowRatio() => ObservationCount() > 0 ? 1 - (double)NumberBelowLowerBound / ObservationCount() : double.NaN;

        /// <summary>
        /// Probability of not above bounds of the observations.
        /// </summary>
        internal double NotAboveRatio() => ObservationCount() > 0 ? 1 - (double)NumberAboveUpperBound / ObservationCount() : double.NaN;

        /// <summary>
        /// Sets the value between 0 and 1
        /// </summary>
        private double Clamp(double value) => Math.Max(0, Math.Min(value, 1));

        /// <summary>
        /// Gets the confidence bound around the probability of not below the plan bounds
        /// </summary>
        /// <param name="confidenceIntervalType">The confidence interval type</param>
        public double NotBelowConfidenceBound(StatisticConfidenceIntervalType confidenceIntervalType) {
            if (ObservationCount() == 0) { return double.NaN; }
            // A single NaN observation makes the whole bound NaN, which GetBoundsColor turns into
            // Color.Empty rather than a warning colour.
            if (observations.Any(value => double.IsNaN(value))) { return double.NaN; }
            // The ratio here is 1 minus below/count; with 10 observations and 2 below, the
            // estimate passed in is 0.8, and the result is clamped to the range 0 to 1.
            var result = ConfidenceCalculator.Compute(NotBelowRatio(), ObservationCount(), confidenceIntervalType);
            return Clamp(result.Estimate);
        }

        /// <summary>
        /// Gets the confidence bound around the probability of not below the plan bounds (default CI type)
        /// </summary>
        public double DefaultNotBelowBound() => NotBelowConfidenceBound(Target.GetConfidenceIntervalType());

        /// <summary>
        /// Gets the confidence bound around the probability of not above the plan bounds
        /// </summary>
        /// <param name="confidenceIntervalType">The confidence interval type</param>
        public double NotAboveConfidenceBound(StatisticConfidenceIntervalType confidenceIntervalType) {
            if (ObservationCount() == 0) { return double.NaN; }
            if (observations.Any(value => double.IsNaN(value))) { return double.NaN; }
            // With 10 observations and 3 above the upper bound, the ratio passed in is 0.7.
            var result = ConfidenceCalculator.Compute(NotAboveRatio(), ObservationCount(), confidenceIntervalType);
            return Clamp(result.Estimate);
        }

        /// <summary>
        /// Gets the confidence bound around the probability of not above the plan bounds (default CI type)
        /// </summary>
        public double DefaultNotAboveBound() => NotAboveConfidenceBound(Target.GetConfidenceIntervalType());

        /// <summary>
        /// Gets the confidence bound around the probability of within the plan bounds
        /// </summary>
        /// <param name="confidenceIntervalType">The confidence interval type</param>
        public double InBoundsConfidenceBound(StatisticConfidenceIntervalType confidenceIntervalType) {
            if (ObservationCount() == 0) { return double.NaN; }
            if (observations.Any(value => double.IsNaN(value))) { return double.NaN; }
            // With 10 observations of which 6 are in bounds, the ratio passed in is 0.6.
            var result = ConfidenceCalculator.Compute(InBoundsRatio(), ObservationCount(), confidenceIntervalType);
            return Clamp(result.Estimate);
        }

        /// <summary>
        /// Gets the confidence bound around the probability of within the plan bounds (default CI type)
        /// </summary>
        public double DefaultInBoundsBound() => InBoundsConfidenceBound(Target.GetConfidenceIntervalType());

        /// <summary>
        /// Get the probability value color with the BoundsType
        /// </summary>
        public Color GetBoundsColor(StatisticConfidenceIntervalType confidenceIntervalType, BoundsType boundsType) {

            double probability = double.NaN;

            // Any bounds type other than these three leaves the probability NaN, so no colour is
            // given.
            switch (boundsType) {
                case global::Dorvetec.Containers.BoundsType.WithinBounds:
                    probability = InBoundsConfidenceBound(confidenceIntervalType);
                    break;

                case global::Dorvetec.Containers.BoundsType.AboveBounds:
                    probability = NotAboveConfidenceBound(confidenceIntervalType);
                    break;

                case global::Dorvetec.Containers.BoundsType.BelowBounds:
                    probability = NotBelowConfidenceBound(confidenceIntervalType);
                    break;
            }

            if (double.IsNaN(probability)) { return Color.Empty; }

            // The two thresholds are read as percentages from the runner: a probability below the
            // first gives the primary colour, and one below the second gives the secondary colour.
            // With 80 and 95, a probability of 0.7 gives the primary colour and 0.9 the secondary;
            // the first test wins, so the first threshold should be the lower of the two.
            var runner = Target.GetParentElement().Parent.Runner;
            if (probability < runner.GetHighRiskThreshold() / 100d) { return runner.GetPrimaryColor(); }
            if (probability < runner.GetMediumRiskThreshold() / 100d) { return runner.GetSecondaryColor(); }

            return Color.Empty;
        }

        /// <summary>
        /// Get the below bounds color
        /// </summary>
        public Color BelowBoundColor() => GetBoundsColor(Target.GetConfidenceIntervalType(), BoundsType.BelowBounds);

        /// <summary>
        /// Get the above bounds color
        /// </summary>
        public Color AboveBoundColor() => GetBoundsColor(Target.GetConfidenceIntervalType(), BoundsType.AboveBounds);

        /// <summary>
        /// Get the within bounds color
        /// </summary>
        public Color WithinBoundColor() => GetBoundsColor(Target.GetConfidenceIntervalType(), BoundsType.WithinBounds);

        /// <summary>
        /// Gets the 25 percentile (1st Quartile -- Q1)
        /// </summary>
        public double LowerQuartile() => ComputePercentiles().LowerPercentile;

        /// <summary>
        /// Gets the 75 percentile (3rd Quartile -- Q3)
        /// </summary>
        public double UpperQuartile() => ComputePercentiles().UpperPercentile;

        private ConfidenceCalculator.ConfidenceResult ComputePercentiles() {
            var values = GetObservations();
            var count = ObservationCount();
            var mean = Mean();

            // The null checks let percentiles be computed for a result whose target or runner is
            // missing, which then falls back to the fixed interval type below; GetParentElement
            // itself is not null-checked.
            var confidenceIntervalType = Target?.GetParentElement().Parent?.Runner?.GetSettings().GetConfidenceIntervalType();

            // Both quartiles come from the same call with the 0.25 and 0.75 fractions, so each
            // quartile accessor repeats the full computation.
            return ConfidenceCalculator.Compute(values, count, mean, confidenceIntervalType ?? (StatisticConfidenceIntervalType)5, 0.25, 0.75);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a copy of <see cref="TargetResult"/> with focus
        /// </summary>
        public TargetResult WithTarget(TableTarget target) => new TargetResult(target, PlanValue, PlanStatus, UpperBound, LowerBound, PlanBounds, InteractiveValue, InteractiveStatus, TotalValue, NumberBelowLowerBound, NumberAboveUpperBound, NumberInBounds, observations);

        /// <summary>
        /// Creates a copy of <see cref="TargetResult"/> with accumulated data
        /// </summary>
        public TargetResult WithObservation(double value, BoundsType boundsType) {
            // The list is copied, not shared, so this instance and every copy made with WithTarget,
            // WithPlan or WithInteractive keep their own observations, counts and TotalValue.
            var values = observations?.ToList();
            if (values == null) { values = new List<double>(); }
            values.Add(value);
            // Observations are kept sorted after each add so the percentile calculation receives
            // ordered values; the sort makes each add cost grow with the number of observations
            // held.
            values.Sort();

            var numberBelowLowerBound = NumberBelowLowerBound;
            var numberAboveUpperBound = NumberAboveUpperBound;
            var numberInBounds = NumberInBounds;
            // NoValue or any other bounds type adds the value to the list and to TotalValue but to
            // no count, so the three counts need not sum to ObservationCount.
            switch (boundsType) {
                case global::Dorvetec.Containers.BoundsType.WithinBounds:
                    numberInBounds++;
                    break;

                case global::Dorvetec.Containers.BoundsType.AboveBounds:
                    numberAboveUpperBound++;
                    break;

                case global::Dorvetec.Containers.BoundsType.BelowBounds:
                    numberBelowLowerBound++;
                    break;
            }

            // TotalValue is carried separately from the list, so Mean is TotalValue divided by the
            // list count; for observations 2, 4 and 9 the total is 15 and the mean is 5.
            return new TargetResult(Target, PlanValue, PlanStatus, UpperBound, LowerBound, PlanBounds, InteractiveValue, InteractiveStatus, TotalValue + value, numberBelowLowerBound, numberAboveUpperBound, numberInBounds, values);
        }

        /// <summary>
        /// Creates a copy of <see cref="TargetResult"/> with plan bounds
        /// </summary>
        public TargetResult WithPlan(double planValue, string planStatus, BoundsType planBounds, double upperBound, double lowerBound) => new TargetResult(Target, planValue, planStatus, upperBound, lowerBound, planBounds, InteractiveValue, InteractiveStatus, TotalValue, NumberBelowLowerBound, NumberAboveUpperBound, NumberInBounds, observations);

        /// <summary>
        /// Creates a copy of <see cref="TargetResult"/> with interactive data
        /// </summary>
        public TargetResult WithInteractive(double interactiveValue, string interactiveStatus) => new TargetResult(Target, PlanValue, PlanStatus, UpperBound, LowerBound, PlanBounds, interactiveValue, interactiveStatus, TotalValue, NumberBelowLowerBound, NumberAboveUpperBound, NumberInBounds, observations);

        /// <summary>
        /// Creates a copy of this <see cref="TargetResult"/> but with no plan bounds
        /// </summary>
        internal TargetResult WithoutPlan() => new TargetResult(Target, double.NaN, null, double.NaN, double.NaN, global::Dorvetec.Containers.BoundsType.NoValue, InteractiveValue, InteractiveStatus, TotalValue, NumberBelowLowerBound, NumberAboveUpperBound, NumberInBounds, observations);

        /// <summary>
        /// Creates a copy of this <see cref="TargetResult"/> but with no observations
        /// </summary>
        internal TargetResult WithoutObservations() => new TargetResult(Target, PlanValue, PlanStatus, UpperBound, LowerBound, PlanBounds, InteractiveValue, InteractiveStatus, 0, 0, 0, 0, null);

        /// <summary>
        /// Creates a copy of this <see cref="TargetResult"/> but with no interactive run data
        /// </summary>
        internal TargetResult WithoutInteractive() => new TargetResult(Target, PlanValue, PlanStatus, UpperBound, LowerBound, PlanBounds, double.NaN, null, TotalValue, NumberBelowLowerBound, NumberAboveUpperBound, NumberInBounds, observations);

        /// <summary>
        /// Get the half width and the bounds of the confidence interval as text
        /// </summary>
        internal string FormatObservationSummary(StatisticConfidenceIntervalType confidenceIntervalType, UnitConversionsSet conversions, TableTarget target) {
            // A result with no observation list gives null rather than text; an empty, non-null
            // list still goes on to the interval calculation.
            if (observations != null) {
                var mean = Mean();
                var interval = ConfidenceCalculator.Compute(observations, observations.Count, mean, confidenceIntervalType);
                var halfWidth = interval.HalfWidth;
                // The interval is the mean plus or minus the half width; with a mean of 10 and a
                // half width of 1.5 it runs from 8.5 to 11.5.
                var lower = mean - interval.HalfWidth;
                var upper = mean + interval.HalfWidth;
                var units = string.Empty;

                //Is this a measurable unit type ?
                if (target.GetUnitType() != UnitType.Unspecified) {

                    // Only numbers (real or integer) are shown in the target's units; dates and
                    // booleans have none.
                    if (target.GetDataFormat() == TargetExpressionDataFormat.Real || target.GetDataFormat() == TargetExpressionDataFormat.Integer) {

                        var unitType = target.GetUnitType();
                        var unitIndex = target.valueExpression.GetUnitIndex();

                        halfWidth = UnitConverter.ConvertValue(unitType, unitIndex, conversions, halfWidth);
                        lower = UnitConverter.ConvertValue(unitType, unitIndex, conversions, lower);
                        upper = UnitConverter.ConvertValue(unitType, unitIndex, conversions, upper);

                        units = UnitConverter.GetUnitName(unitType, unitIndex);
                    }
                }

                return string.Format(ResourceStrings.MeanIntervalFormat(), halfWidth, lower, upper, units);
            }

            return null;
        }

        /// <summary>
        /// Get the probability interval
        /// </summary>
        internal string FormatProportionSummary(StatisticConfidenceIntervalType confidenceIntervalType) {
            if (ObservationCount() > 0) {
                var interval = ConfidenceCalculator.Compute(InBoundsRatio(), ObservationCount(), confidenceIntervalType);
                // The lower and upper limits are clamped to 0 and 1 so a proportion interval never
                // shows values outside a probability range; with an estimate of 0.95 and a half
                // width of 0.08 the upper limit shows as 1.
                return string.Format(ResourceStrings.ProportionIntervalFormat(), interval.HalfWidth, Clamp(interval.Estimate - interval.HalfWidth), Clamp(interval.Estimate + interval.HalfWidth));
            }

            return null;
        }

        /// <summary>
        /// Gets a value indicating whether this has data or not
        /// </summary>
        public bool IsEmpty() => Target == null && !HasInteractive() && !HasPlan() && !IsModified();

        /// <summary>
        /// Determines whether or not the target has interactive data or not.
        /// </summary>
        internal bool HasInteractive() => !double.IsNaN(InteractiveValue) || !string.IsNullOrWhiteSpace(InteractiveStatus);

        /// <summary>
        /// Determines whether or not the target has plan data or not.
        /// </summary>
        public bool HasPlan() =>
                !double.IsNaN(PlanValue) ||
                !string.IsNullOrWhiteSpace(PlanStatus) ||
                PlanBounds != global::Dorvetec.Containers.BoundsType.NoValue ||
                !double.IsNaN(LowerBound) ||
                !double.IsNaN(UpperBound);

        /// <summary>
        /// Determines whether or not the target has observation data or not.
        /// </summary>
        public bool IsModified() => !(
                TotalValue == Empty.TotalValue &&
                NumberBelowLowerBound == Empty.NumberBelowLowerBound &&
                NumberAboveUpperBound == Empty.NumberAboveUpperBound &&
                NumberInBounds == Empty.NumberInBounds &&
                ObservationCount() <= 0
        );

        /// <summary>
        /// Writes this to the passed writer.
        /// </summary>
        internal void WriteXml(XmlWriter xml, TableTarget target) {

            xml.WriteStartElement(XmlRootElement);

            // The target is stored by name only; reading looks it up again by that name in the
            // table's scope.
            XmlHelper.WriteStringElement(xml, "TargetName", target.Name);

            // NaN values are left out so that reading falls back to the NaN defaults taken from
            // Empty.
            if (!double.IsNaN(PlanValue)) { XmlHelper.WriteElement(xml, "PlanValue", PlanValue, 0); }
            XmlHelper.WriteStringElement(xml, "PlanStatus", PlanStatus);

            if (!double.IsNaN(LowerBound)) { XmlHelper.WriteElement(xml, "LowerBound", LowerBound, 0); }
            if (!double.IsNaN(UpperBound)) { XmlHelper.WriteElement(xml, "UpperBound", UpperBound, 0); }
            if (PlanBounds != global::Dorvetec.Containers.BoundsType.NoValue) { XmlHelper.WriteElement(xml, "PlanBounds", PlanBounds); }

            if (!double.IsNaN(InteractiveValue)) { XmlHelper.WriteElement(xml, "InteractiveValue", InteractiveValue, 0); }
            XmlHelper.WriteStringElement(xml, "InteractiveStatus", InteractiveStatus);

            // The totals and counts are always written, even when they are zero.
            XmlHelper.WriteElement(xml, "TotalValue", TotalValue, 0);
            XmlHelper.WriteElement(xml, "NumberBelowLowerBound", NumberBelowLowerBound, 0);
            XmlHelper.WriteElement(xml, "NumberAboveUpperBound", NumberAboveUpperBound, 0);
            XmlHelper.WriteElement(xml, "NumberInBounds", NumberInBounds, 0);

            if (ObservationCount() > 0) {

                xml.WriteStartElement("Observations");

                foreach (var value in observations) {

                    xml.WriteStartElement("Observation");
                    // Each observation is written both as a Value element and as text content; the
                    // reader uses the element and falls back to the text only when no Value
                    // element was read.
                    XmlHelper.WriteElement(xml, "Value", value, double.MinValue);
                    xml.WriteValue(value);
                    xml.WriteEndElement();
                }

                xml.WriteEndElement();
            }

            xml.WriteEndElement();
        }

        /// <summary>
        /// Reads a target result from the passed reader.
        /// </summary>
        internal static TargetResult ReadXml(XmlReader xml, LoadContext context, Table2 table) {
            // Any element other than the root gives Empty without reading anything.
            if (xml.Name == XmlRootElement) {

                string targetName = null;
                // Each value starts from Empty so that elements left out when writing read back as
                // NaN, null or zero.
                var planValue = Empty.PlanValue;
                var planStatus = Empty.PlanStatus;
                var lowerBound = Empty.LowerBound;
                var upperBound = Empty.UpperBound;
                var planBounds = Empty.PlanBounds;
                var interactiveValue = Empty.InteractiveValue;
                var interactiveStatus = Empty.InteractiveStatus;
                var totalValue = Empty.TotalValue;
                var numberBelowLowerBound = Empty.NumberBelowLowerBound;
                var numberAboveUpperBound = Empty.NumberAboveUpperBound;
                var numberInBounds = Empty.NumberInBounds;
                List<double> values = null;

                if (XmlHelper.ReadElements(xml, XmlRootElement, ReadValues, ReadObservations)) {
                    var target = table.GetScopeContext().GetTargets().FindByName(targetName);
                    // A target name that is not found in the table's scope gives Empty, and all
                    // read values are dropped.
                    if (target != null) {
                        return new TargetResult(target, planValue, planStatus, upperBound, lowerBound, planBounds, interactiveValue, interactiveStatus, totalValue, numberBelowLowerBound, numberAboveUpperBound, numberInBounds, values);
                    }
                }

                void ReadValues(XmlReader reader) {
                    // These reads use the outer reader rather than the passed one; both refer to
                    // the same reader here.
                    XmlHelper.ReadElement(xml, "TargetName", (string value) => { targetName = value; });
                    XmlHelper.ReadElement(xml, "PlanValue", (double value) => { planValue = value; });
                    XmlHelper.ReadElement(xml, "PlanStatus", (string value) => { planStatus = value; });
                    XmlHelper.ReadElement(xml, "LowerBound", (double value) => { lowerBound = value; });
                    XmlHelper.ReadElement(xml, "UpperBound", (double value) => { upperBound = value; });
                    XmlHelper.ReadElement<BoundsType>(xml, "PlanBounds", value => { planBounds = value; });
                    XmlHelper.ReadElement(xml, "InteractiveValue", (double value) => { interactiveValue = value; });
                    XmlHelper.ReadElement(xml, "InteractiveStatus", (string value) => { interactiveStatus = value; });
                    XmlHelper.ReadElement(xml, "TotalValue", (double value) => { totalValue = value; });
                    XmlHelper.ReadElement(xml, "NumberBelowLowerBound", (int value) => { numberBelowLowerBound = value; });
                    XmlHelper.ReadElement(xml, "NumberAboveUpperBound", (int value) => { numberAboveUpperBound = value; });
                    XmlHelper.ReadElement(xml, "NumberInBounds", (int value) => { numberInBounds = value; });
                }

                bool ReadObservations(XmlReader reader) {
                    return XmlHelper.ReadElements(reader, "Observations", (XmlHelper.ElementReadAction)null, ReadObservation);
                }

                bool ReadObservation(XmlReader reader) {

                    bool hasValue = false;

                    return XmlHelper.ReadElements(reader, "Observation",
                        valueReader => XmlHelper.ReadElement(valueReader, "Value", (double value) => {
                            AddObservation(value);
                            hasValue = true;
                        }),
                        contentReader => {
                            string text = null;

                            // The content is read through the outer reader, and the text is tried
                            // first in the current culture and then in the invariant culture.
                            if (XmlHelper.ReadContent(xml, (string value) => { text = value; })) {
                                if (!hasValue) {
                                    if (double.TryParse(text, out var output) || double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out output)) {
                                        AddObservation(output);
                                    }
                                }

                                // Content is reported as read even when the text could not be
                                // parsed as a number; such an observation is then skipped.
                                return true;
                            }

                            return false;
                        });
                }

                // Observations are added in file order and are not sorted here, unlike
                // WithObservation.
                void AddObservation(double value) {
                    if (values == null) { values = new List<double>(); }
                    values.Add(value);
                }
            }

            return Empty;
        }

        #endregion
    }
}
