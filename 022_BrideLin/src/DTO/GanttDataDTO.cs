using Newtonsoft.Json;
using Dorvetec.DorvetecEnums;
using System;
using System.ComponentModel.DataAnnotations;
using System.Drawing;

namespace BrideLin.DTO
{
    /// <summary>
    /// Represents data sent to the Gantt viewer to present a Gantt chart
    /// </summary>
    public class GanttDataDTO
    {
        public string Name { get; set; }

        /// <summary>
        /// The start time of the simulation
        /// </summary>
        [ExpectedDateTimeKind()]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// The end time of the simulation
        /// </summary>
        [ExpectedDateTimeKind()]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Name of the <see cref="GanttOwnerGroupingExpression"/> to display using the Gantt-view's multiple toolbar.
        /// </summary>
        public string ActiveOwnerGanttGroupingExpressionName { get; set; }

        /// <summary>
        /// List of expressions to be evaluated every ITime of simulation run for every <see cref="Resource"/> that owns the corresponding <see cref="GanttOwnerGroupingExpression"/>
        /// </summary>
        public ActiveExpressionDTO[] ActiveResourceUsageLogExpressions { get; set; }

        /// <summary>
        /// List of expressions to be evaluated every ITime of simulation run for every <see cref="Task"/> that owns the corresponding <see cref="GanttOwnerGroupingExpression"/>
        /// </summary>
        public ActiveExpressionDTO[] ActiveTaskLogExpressions { get; set; }

        /// <summary>
        /// The threshold for risk levels considered "High Risk".
        /// </summary>
        public int RiskAnalysisHighRiskThreshold { get; set; }
        /// <summary>
        /// The threshold for risk levels considered "Medium Risk".
        /// </summary>
        public int RiskAnalysisMediumRiskThreshold { get; set; }

        /// <summary>
        /// Kept out of JSON because Color has no stable serialized form; the color travels through
        /// RiskAnalysisHighRiskColorArgb instead.
        /// </summary>
        [JsonIgnore]
        public Color RiskAnalysisHighRiskColor { get; set; }

        public int RiskAnalysisHighRiskColorArgb
        {
            get { return RiskAnalysisHighRiskColor.ToArgb(); }
            set { RiskAnalysisHighRiskColor = Color.FromArgb(value); }
        }

        /// <summary>
        /// Kept out of JSON for the same reason as the high-risk color;
        /// RiskAnalysisMediumRiskColorArgb carries it.
        /// </summary>
        [JsonIgnore]
        public Color RiskAnalysisMediumRiskColor { get; set; }

        /// <summary>
        /// Round-trips RiskAnalysisMediumRiskColor as a packed ARGB integer, for example opaque red
        /// is 0xFFFF0000, which reads back as -65536.
        /// </summary>
        public int RiskAnalysisMediumRiskColorArgb
        {
            get { return RiskAnalysisMediumRiskColor.ToArgb(); }
            set { RiskAnalysisMediumRiskColor = Color.FromArgb(value); }
        }

        /// <summary>
        /// The filepath to the stat mapping, containing the name of each stat along with the assigned category.
        /// </summary>
        public string ResourceNameToCategoryMapFilePath { get; set; }

        /// <summary>
        /// The filepath to the file containing the <see cref="ResultResource"/>s associated with the scenario.
        /// </summary>
        public string ResourceRecordsFilePath { get; set; }

        /// <summary>
        /// Each day exception defines a certain work period exception which applies within the specified time frame.
        /// </summary>
        public DayExceptionDTO[] DayExceptionOverrides { get; set; }

        /// <summary>
        /// Each general exception defines a certain work period exception which applies within the specified time frame.
        /// </summary>
        public GeneralExceptionDTO[] GeneralExceptionOverrides { get; set; }
        /// <summary>
        /// Path to the state statistic name-to-category map, the counterpart of
        /// ResourceNameToCategoryMapFilePath.
        /// </summary>
        public string StateStatisticNameToCategoryMapFilePath { get; set; }
        public StatisticConfidenceIntervalType RiskAnalysisConfidenceLevelType { get; set; }
        /// <summary>
        /// Expression definitions per log kind; the Active* arrays above carry the expressions
        /// chosen for display.
        /// </summary>
        public LogExpressionDTO[] ResourceUsageExpressions { get; set; }
        public LogExpressionDTO[] TaskLogExpressions { get; set; }
        public LogExpressionDTO[] ResourceInfoLogExpressions { get; set; }
        public LogExpressionDTO[] ConstraintLogExpressions { get; set; }
        public LogExpressionDTO[] ResourceStateLogExpressions { get; set; }
        public LogExpressionDTO[] ResourceCapacityLogExpressions { get; set; }
        public LogExpressionDTO[] TransporterUsageLogExpressions { get; set; }
        public LogExpressionDTO[] StateObservationLogExpressions { get; set; }
        public LogExpressionDTO[] TaskStateLogExpressions { get; set; }
        public GanttDataTableTargetColumnDTO[] TableTargetColumns { get; set; }
        public GanttDataPlanResultsDTO PlanResults { get; set; }
        public GanttDataPlanRiskResultsDTO PlanRiskResults { get; set; }
        public FileInfoDTO[] AssociatedFiles { get; set; }
    }
}
