/*
 * Holds one response's result for a scenario: its value and labels, optional bounds and objective,
 * summary statistics, confidence interval ends for the average and both percentiles, and the raw
 * observations.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunScenarioResponseValueDTO
    {
        public string Name { get; set; }
        public double Value { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// LowerBound, UpperBound and Objective are nullable, so a response can carry none of them.
        /// </summary>
        public double? LowerBound { get; set; }
        public double? UpperBound { get; set; }
        public int? Objective { get; set; }
        public double Average{ get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double HalfWidth { get; set; }
        public double AverageConfidenceIntervalStart { get; set; }
        public double AverageConfidenceIntervalEnd { get; set; }
        /// <summary>
        /// These percentile fields hold result values as doubles, unlike the int percentile
        /// settings on ExperimentRunDTO.
        /// </summary>
        public double LowerPercentile { get; set; }
        public double Median { get; set; }
        public double UpperPercentile { get; set; }
        public double LowerPercentileConfidenceIntervalStart { get; set; }
        public double LowerPercentileConfidenceIntervalEnd { get; set; }
        public double UpperPercentileConfidenceIntervalStart { get; set; }
        public double UpperPercentileConfidenceIntervalEnd { get; set; }
        public double[] Observations { get; set; }
    }
}
