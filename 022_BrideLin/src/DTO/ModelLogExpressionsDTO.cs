/*
 * Lists, for one scenario and experiment run result, the log expressions defined by the model,
 * grouped by log kind. Each array entry gives an expression name with its data format. Callers can
 * use these to know which extra named values a log's rows may carry.
 */
namespace BrideLin.DTO
{
    public class ModelLogExpressionsDTO
    {
        /// <summary>
        /// Identify the scenario and the run result the lists belong to.
        /// </summary>
        public string ScenarioName { get; set; }
        public int ExperimentRunResultId { get; set; }
        /// <summary>
        /// Every array below is left unset by this class, so each may be null as well as empty.
        /// </summary>
        public LogExpressionNameAndDataFormatDTO[] ModelResourceUsageExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelTaskLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelResourceInfoLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelConstraintLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelResourceStateLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelResourceCapacityLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelTransporterUsageLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelTallyObservationLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelStateObservationLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelMaterialUsageLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelInventoryReviewLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelTaskStateLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelPeriodicOutputStatisticLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelPeriodicStateStatisticLogExpressions { get; set; }
        public LogExpressionNameAndDataFormatDTO[] ModelPeriodicTallyStatisticLogExpressions { get; set; }

    }
}
