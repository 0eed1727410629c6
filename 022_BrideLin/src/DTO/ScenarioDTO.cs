/*
 * Gathers what a view of one scenario needs. This covers its model, experiment and replication
 * counts, control values and response averages, and the plan result set with its dashboards, table
 * reports, tables and resource usage expressions. It also holds risk thresholds and colors, and
 * the model's project, author and time span.
 */
using System;
using System.Drawing;

namespace BrideLin.DTO
{
    public class ScenarioDTO
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int ModelId { get; set; }

        public string ModelName { get; set; }

        public int ExperimentId { get; set; }

        public string ExperimentName { get; set; }

        public bool ExperimentReadOnly { get; set; }

        public int ReplicationsRequired { get; set; }

        public int ReplicationsCompleted { get; set; }

        public ScenarioControlValueDTO[] ControlValues { get; set; }

        public ExperimentResponseAverageValueDTO[] ResponseAverageValues { get; set; }

        /// <summary>
        /// Nullable, so a scenario may have no plan result set.
        /// </summary>
        public int? ScenarioPlanResultSetId { get; set; }

        public ScenarioPlanResultsDashboardDTO[] ModelDashboards { get; set; }

        public ScenarioPlanResultsTableReportDTO[] ModelTableReports { get; set; }

        public ScenarioPlanResultsModelTableDTO[] ModelTables { get; set; }

        public LogExpressionNameAndDataFormatDTO[] ModelResourceUsageExpressions { get; set; }

        /// <summary>
        /// High and medium risk each pair a threshold with a color. Nothing here enforces an order
        /// between the two thresholds.
        /// </summary>
        public double ModelRiskAnalysisHighRiskThreshold { get; set; }

        public double ModelRiskAnalysisMediumRiskThreshold { get; set; }

        public Color ModelRiskAnalysisHighRiskColor { get; set; }

        public Color ModelRiskAnalysisMediumRiskColor { get; set; }

        public string ProjectName { get; set; }

        public string Author { get; set; }

        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime ModelStartTime { get; set; }

        /// <summary>
        /// The model start is required but its end is nullable, so the span may be open-ended.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? ModelEndTime { get; set; }
    }
}
