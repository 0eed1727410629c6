/*
 * Summarizes a response across a scenario's replications with its count, mean, extremes, median,
 * lower and upper percentiles, and confidence intervals. The raw observations are kept as well.
 * Numeric columns carry a two-decimal display format. The mean's interval is derived from Average
 * and HalfWidth, while the percentile intervals are stored as given.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    public class ResponseReplicationResultSummaryDTO
    {
        [Display(Name = "ScenarioName")]
        public string ScenarioName { get; set; }

        [Display(Name = "ResponseName")]
        public string ResponseName { get; set; }

        [Display(Name = "Count")]
        public int Count { get; set; }

        [Display(Name = "Mean")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double Average { get; set; }

        [Display(Name = "Minimum")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double Minimum { get; set; }

        [Display(Name = "Maximum")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double Maximum { get; set; }

        /// <summary>
        /// Not computed here. It sets the width of the mean's interval on each side of Average.
        /// </summary>
        [Display(Name = "HalfWidth")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double HalfWidth { get; set; }

        /// <summary>
        /// Average minus HalfWidth, recomputed on each read. With Average 10 and HalfWidth 1.5, the
        /// interval runs from 8.5 to 11.5 and is shown as 8.50 and 11.50.
        /// </summary>
        [Display(Name = "Mean CI Start")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double AverageConfidenceIntervalStart => Average - HalfWidth;

        [Display(Name = "Mean CI End")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double AverageConfidenceIntervalEnd => Average + HalfWidth;

        [Display(Name = "Lower Percentile")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double LowerPercentile { get; set; }

        [Display(Name = "Median")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double Median { get; set; }

        [Display(Name = "Upper Percentile")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double UpperPercentile { get; set; }

        /// <summary>
        /// These four bounds are stored values, unlike the mean's interval. Nothing here checks
        /// them against the percentiles.
        /// </summary>
        [Display(Name = "Lower CI Start")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double LowerPercentileConfidenceIntervalStart { get; set; }

        [Display(Name = "Lower CI End")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double LowerPercentileConfidenceIntervalEnd { get; set; }

        [Display(Name = "Upper CI Start")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double UpperPercentileConfidenceIntervalStart { get; set; }

        [Display(Name = "Upper CI End")]
        [DisplayFormat(DataFormatString = "{0:f2}")]
        public double UpperPercentileConfidenceIntervalEnd { get; set; }

        /// <summary>
        /// Stored without a display format, unlike the summary columns.
        /// </summary>
        [Display(Name = "Observations")]
        public double[] Observations { get; set; }
    }
}
