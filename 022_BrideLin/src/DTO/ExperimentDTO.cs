/*
 * Carries a whole experiment: run settings such as start time, ending and warm-up hours,
 * confidence and percentiles, plus model and project names and arrays of controls, scenarios,
 * responses, constraints and uploaded scenarios. Two flags report whether experiment runs or plan
 * runs exist.
 */
using Dorvetec.DorvetecEnums;
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    #region DATAOBJECTS
    public class ExperimentDTO
    {
        #region All Properties
        public int Id { get; set; }
        [Display(Name="Experiment Name")]
        public string Name { get; set; }
        public int ModelId { get; set; }
        public string ModelName { get; set; }
        public string ProjectName { get; set; }
        public string ModelPathName
        {
            get
            {
                // Built on every read from ProjectName and ModelName, so it has no setter; for
                // project P and model M it yields "P \ M", the escaped backslash giving one
                // backslash with a space on each side.
                return $"{ProjectName} \\ {ModelName}";
            }
        }
        [Display(Name="Starting Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartingTime { get; set; }
        /// <summary>
        /// Shares the display name Starting Time with StartingTime; this string is set on its own
        /// and is not derived from StartingTime here.
        /// </summary>
        [Display(Name="Starting Time")]
        public string DisplayStartingTime { get; set; }
        [Display(Name="Ending Time Hours")]
        public double EndingTimeHours { get; set; }
        [Display(Name="Warm-up Period Hours")]
        public double WarmUpPeriodHours { get; set; }
        [Display(Name="Run End Type")]
        public int RunEndType { get; set; }
        [Display(Name="Confidence Level")]
        public StatisticConfidenceIntervalType ConfidenceLevel { get; set; }
        /// <summary>
        /// Both percentiles are bytes, so each holds a value from 0 to 255.
        /// </summary>
        [Display(Name="Upper Percentile")]
        public byte UpperPercentile { get; set; }
        [Display(Name="Lower Percentile")]
        public byte LowerPercentile { get; set; }
        [Display(Name="Default Replications Required")]
        public int DefaultReplicationsRequired { get; set; }
        /// <summary>
        /// Nullable, unlike DefaultReplicationsRequired, so a null limit can be sent.
        /// </summary>
        [Display(Name="Concurrent Replication Limit")]
        public int? ConcurrentReplicationLimit { get; set; }
        [Display(Name="Primary Response")]
        public string PrimaryResponse { get; set; }
        public bool ReadOnly { get; set; }
        public string CreatorId { get; set; }
        public ExperimentControlDTO[] ExperimentControlSchema { get; set; }
        public ExperimentScenarioDTO[] Scenarios { get; set; }
        public ExperimentResponseDTO[] Responses { get; set; }
        public ExperimentConstraintDTO[] Constraints { get; set; }
        public UploadedScenarioInfoDTO[] UploadedScenarios { get; set; }
        public bool HasExperimentRuns { get; set; }
        public bool HasPlanRuns { get; set; }
        #endregion
    }
    #endregion
}
