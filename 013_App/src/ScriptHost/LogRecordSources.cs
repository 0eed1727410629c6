/*
 * Builds the ordered set of log table descriptors that a caller enumerates to read simulation
 * results, either for a published plan identified by a plan name id or for a scenario identified
 * by an experiment run id and scenario name. Each method is a lazy iterator that yields one
 * QueryLogExpression per record type. It pairs a fixed table name, a freshly built query object
 * carrying the lookup key, and the matching expression list taken from the ModelLogExpressionsDTO.
 * When publishModelEntities is true, each method then appends whatever
 * TimedLogExpression<T>.Create produces for a subset of the same tables. The two methods differ
 * only in which query classes they build and which key fields they fill.
 */
using App.Adapters;
using Newtonsoft.Json;
using BrideLin.DTO;
using BrideLin.Queries;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ScriptHost
{
    /// <summary>
    /// Stateless holder for the two factory methods. Nothing is cached between calls, so every
    /// enumeration builds new query objects.
    /// </summary>
    internal static class LogRecordSources
    {

        /// <summary>
        /// Because this is an iterator, no argument is touched until the first MoveNext. A null
        /// planner therefore throws a NullReferenceException from the consumer's loop at the first
        /// planner property access, not at the call site. Enumerating the result twice rebuilds
        /// every query object, and stopping early leaves the later queries unconstructed. With
        /// publishModelEntities false the sequence has exactly fifteen items.
        /// </summary>
        public static IEnumerable<LogExpressionBase> CreatePublishedPlanLogs(ModelLogExpressionsDTO planner, string planNameId, bool publishModelEntities)
        {
            //Do not change the spelling of these table name constants.
            // These names will be passed back when queried.
            const string logResourceUsage = "Resource Usage Log";
            // These names are local constants, and CreateScenarioPlanLogs declares its own copies
            // with the same text. Both methods therefore label the same record type with the same
            // table name only while the two lists are kept in step.
            const string logResourceCapacity = "Resource Capacity Log";
            const string logResourceState= "Resource State Log";
            const string logTransporterUsage = "Transporter Usage Log";
            const string logConstraint = "Constraint Log";
            const string logStateObservation = "State Observation Log";
            const string logTallyObservation = "Tally Observation Log";
            const string logMaterialUsage = "Material Usage Log";
            const string logInventoryReview = "Inventory Review Log";
            const string logTask = "Task Log";
            const string logTaskState = "Task State Log";
            const string logResourceInformation = "Resource Information Log";
            const string logOutputStatistics = "Periodic Output Statistic Log";
            const string logStateStatistics = "Periodic State Statistic Log";
            const string logTallyStatistics = "Periodic Tally Statistic Log";

            // Each yield pairs a table name with a query object whose only key is PlanNameId and
            // with the expression list for that record type. The generic argument must match the
            // record DTO that the query class returns and that the expression list describes. This
            // first item is always the Resource Usage table, so consumers that rely on position
            // see it at index zero.
            yield return new QueryLogExpression<ResourceUsageRecordDTO>(logResourceUsage, new GetPublishedPlanResultsResourceUsageLog() { PlanNameId = planNameId }, planner.ModelResourceUsageExpressions);
            yield return new QueryLogExpression<ResourceCapacityRecordDTO>(logResourceCapacity, new GetPublishedPlanResultsResourceCapacityLog() { PlanNameId = planNameId }, planner.ModelResourceCapacityLogExpressions);
            yield return new QueryLogExpression<ResourceStateRecordDTO>(logResourceState, new GetPublishedPlanResultsResourceStateLog() { PlanNameId = planNameId }, planner.ModelResourceStateLogExpressions);
            yield return new QueryLogExpression<TransporterUsageRecordDTO>(logTransporterUsage, new GetPublishedPlanResultsTransporterUsageLog() { PlanNameId = planNameId }, planner.ModelTransporterUsageLogExpressions);
            yield return new QueryLogExpression<ConstraintRecordDTO>(logConstraint, new GetPublishedPlanResultsConstraintLog() { PlanNameId = planNameId }, planner.ModelConstraintLogExpressions);
            yield return new QueryLogExpression<StateObservationRecordDTO>(logStateObservation, new GetPublishedPlanResultsStateObservationLog() { PlanNameId = planNameId }, planner.ModelStateObservationLogExpressions);
            // Tally Observation is yielded here as a plain query table. It has no
            // TimedLogExpression counterpart in the conditional block below.
            yield return new QueryLogExpression<TallyObservationRecordDTO>(logTallyObservation, new GetPublishedPlanResultsTallyObservationLog() { PlanNameId = planNameId }, planner.ModelTallyObservationLogExpressions);
            yield return new QueryLogExpression<MaterialUsageRecordDTO>(logMaterialUsage, new GetPublishedPlanResultsMaterialUsageLog() { PlanNameId = planNameId }, planner.ModelMaterialUsageLogExpressions);
            yield return new QueryLogExpression<InventoryReviewRecordDTO>(logInventoryReview, new GetPublishedPlanResultsInventoryReviewLog() { PlanNameId = planNameId }, planner.ModelInventoryReviewLogExpressions);
            yield return new QueryLogExpression<TaskRecordDTO>(logTask, new GetPublishedPlanResultsTaskLog() { PlanNameId = planNameId }, planner.ModelTaskLogExpressions);
            yield return new QueryLogExpression<TaskStateRecordDTO>(logTaskState, new GetPublishedPlanResultsTaskStateLog() { PlanNameId = planNameId }, planner.ModelTaskStateLogExpressions);
            // The table name is "Resource Information Log", while the query class and expression
            // property use the ResourceInfo spelling. The constant is the name the caller
            // receives, so a rename of the classes does not affect it.
            yield return new QueryLogExpression<ResourceInfoRecordDTO>(logResourceInformation, new GetPublishedPlanResultsResourceInfoLog() { PlanNameId = planNameId }, planner.ModelResourceInfoLogExpressions);
            yield return new QueryLogExpression<PeriodicOutputStatisticRecordDTO>(logOutputStatistics, new GetPublishedPlanResultsPeriodicOutputStatisticLog() { PlanNameId = planNameId }, planner.ModelPeriodicOutputStatisticLogExpressions);
            yield return new QueryLogExpression<PeriodicStateStatisticRecordDTO>(logStateStatistics, new GetPublishedPlanResultsPeriodicStateStatisticLog() { PlanNameId = planNameId }, planner.ModelPeriodicStateStatisticLogExpressions);
            // This is the fifteenth and last unconditional item. Everything after this point
            // depends on publishModelEntities.
            yield return new QueryLogExpression<PeriodicTallyStatisticRecordDTO>(logTallyStatistics, new GetPublishedPlanResultsPeriodicTallyStatisticLog() { PlanNameId = planNameId }, planner.ModelPeriodicTallyStatisticLogExpressions);
            // When the flag is false the iterator ends here, and callers receive only the fifteen
            // query tables. When it is true, Create's results for eleven record types follow in
            // this order. Each Create call may yield any number of expressions, so the total count
            // is fifteen plus whatever those calls produce.
            if (publishModelEntities)
            {
                //Conditionally add the timed log tables
                foreach (var expression in TimedLogExpression<ResourceUsageRecordDTO>.Create(logResourceUsage, new GetPublishedPlanResultsResourceUsageLog() { PlanNameId = planNameId }, planner.ModelResourceUsageExpressions))
                    yield return expression;
                // Every timed entry gets its own new query instance rather than reusing the one
                // yielded above. State held on a query object is therefore not shared between the
                // plain and timed tables of one record type.
                foreach (var expression in TimedLogExpression<ResourceCapacityRecordDTO>.Create(logResourceCapacity, new GetPublishedPlanResultsResourceCapacityLog() { PlanNameId = planNameId }, planner.ModelResourceCapacityLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<ResourceStateRecordDTO>.Create(logResourceState, new GetPublishedPlanResultsResourceStateLog() { PlanNameId = planNameId }, planner.ModelResourceStateLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<TransporterUsageRecordDTO>.Create(logTransporterUsage, new GetPublishedPlanResultsTransporterUsageLog() { PlanNameId = planNameId }, planner.ModelTransporterUsageLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<ConstraintRecordDTO>.Create(logConstraint, new GetPublishedPlanResultsConstraintLog() { PlanNameId = planNameId }, planner.ModelConstraintLogExpressions))
                    yield return expression;
                // After State Observation the list skips Tally Observation, Material Usage and
                // Inventory Review and moves straight to Task. Those three record types, and
                // Resource Information, appear only in the unconditional part of the sequence.
                foreach (var expression in TimedLogExpression<StateObservationRecordDTO>.Create(logStateObservation, new GetPublishedPlanResultsStateObservationLog() { PlanNameId = planNameId }, planner.ModelStateObservationLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<TaskRecordDTO>.Create(logTask, new GetPublishedPlanResultsTaskLog() { PlanNameId = planNameId }, planner.ModelTaskLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<TaskStateRecordDTO>.Create(logTaskState, new GetPublishedPlanResultsTaskStateLog() { PlanNameId = planNameId }, planner.ModelTaskStateLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<PeriodicOutputStatisticRecordDTO>.Create(logOutputStatistics, new GetPublishedPlanResultsPeriodicOutputStatisticLog() { PlanNameId = planNameId }, planner.ModelPeriodicOutputStatisticLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<PeriodicStateStatisticRecordDTO>.Create(logStateStatistics, new GetPublishedPlanResultsPeriodicStateStatisticLog() { PlanNameId = planNameId }, planner.ModelPeriodicStateStatisticLogExpressions))
                    yield return expression;
                // The Periodic Tally Statistic timed entries are the last items the published-plan
                // sequence can produce. The foreach re-yields each element so the combined result
                // stays one flat IEnumerable.
                foreach (var expression in TimedLogExpression<PeriodicTallyStatisticRecordDTO>.Create(logTallyStatistics, new GetPublishedPlanResultsPeriodicTallyStatisticLog() { PlanNameId = planNameId }, planner.ModelPeriodicTallyStatisticLogExpressions))
                    yield return expression;
            }
        }

        /// <summary>
        /// This method mirrors CreatePublishedPlanLogs, but the key comes from planner itself:
        /// ExperimentRunResultId and ScenarioName. The method takes no separate id parameter. It is
        /// lazy as well, so a null planner surfaces only when the first item is requested. It
        /// yields the same fifteen tables in the same order, then the same eleven timed groups when
        /// publishModelEntities is true.
        /// </summary>
        public static IEnumerable<LogExpressionBase> CreateScenarioPlanLogs(ModelLogExpressionsDTO planner, bool publishModelEntities)
        {
            //Do not change the spelling of these table name constants.
            // These names will be passed back when queried.
            const string logResourceUsage = "Resource Usage Log";
            const string logResourceCapacity = "Resource Capacity Log";
            const string logResourceState = "Resource State Log";
            const string logTransporterUsage = "Transporter Usage Log";
            const string logConstraint = "Constraint Log";
            const string logStateObservation = "State Observation Log";
            const string logTallyObservation = "Tally Observation Log";
            const string logMaterialUsage = "Material Usage Log";
            const string logInventoryReview = "Inventory Review Log";
            const string logTask = "Task Log";
            const string logTaskState = "Task State Log";
            const string logResourceInformation = "Resource Information Log";
            const string logOutputStatistics = "Periodic Output Statistic Log";
            const string logStateStatistics = "Periodic State Statistic Log";
            const string logTallyStatistics = "Periodic Tally Statistic Log";

            // Each scenario query is keyed by two fields copied from planner at the moment this
            // item is produced. If planner's ExperimentRunResultId or ScenarioName changes while
            // the sequence is only partly enumerated, later queries pick up the new values.
            yield return new QueryLogExpression<ResourceUsageRecordDTO>(logResourceUsage, new GetScenarioPlanResultsResourceUsageLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelResourceUsageExpressions);
            yield return new QueryLogExpression<ResourceCapacityRecordDTO>(logResourceCapacity, new GetScenarioPlanResultsResourceCapacityLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelResourceCapacityLogExpressions);
            yield return new QueryLogExpression<ResourceStateRecordDTO>(logResourceState, new GetScenarioPlanResultsResourceStateLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelResourceStateLogExpressions);
            yield return new QueryLogExpression<TransporterUsageRecordDTO>(logTransporterUsage, new GetScenarioPlanResultsTransporterUsageLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelTransporterUsageLogExpressions);
            yield return new QueryLogExpression<ConstraintRecordDTO>(logConstraint, new GetScenarioPlanResultsConstraintLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelConstraintLogExpressions);
            yield return new QueryLogExpression<StateObservationRecordDTO>(logStateObservation, new GetScenarioPlanResultsStateObservationLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelStateObservationLogExpressions);
            yield return new QueryLogExpression<TallyObservationRecordDTO>(logTallyObservation, new GetScenarioPlanResultsTallyObservationLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelTallyObservationLogExpressions);
            yield return new QueryLogExpression<MaterialUsageRecordDTO>(logMaterialUsage, new GetScenarioPlanResultsMaterialUsageLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelMaterialUsageLogExpressions);
            yield return new QueryLogExpression<InventoryReviewRecordDTO>(logInventoryReview, new GetScenarioPlanResultsInventoryReviewLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelInventoryReviewLogExpressions);
            yield return new QueryLogExpression<TaskRecordDTO>(logTask, new GetScenarioPlanResultsTaskLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelTaskLogExpressions);
            yield return new QueryLogExpression<TaskStateRecordDTO>(logTaskState, new GetScenarioPlanResultsTaskStateLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelTaskStateLogExpressions);
            // As in the published variant, the Resource Information table is built from
            // ResourceInfo-named types but reported under the longer constant name.
            yield return new QueryLogExpression<ResourceInfoRecordDTO>(logResourceInformation, new GetScenarioPlanResultsResourceInfoLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelResourceInfoLogExpressions);
            yield return new QueryLogExpression<PeriodicOutputStatisticRecordDTO>(logOutputStatistics, new GetScenarioPlanResultsPeriodicOutputStatisticLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelPeriodicOutputStatisticLogExpressions);
            yield return new QueryLogExpression<PeriodicStateStatisticRecordDTO>(logStateStatistics, new GetScenarioPlanResultsPeriodicStateStatisticLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelPeriodicStateStatisticLogExpressions);
            // This is the last unconditional scenario table. Its position matches
            // CreatePublishedPlanLogs, so index-based consumers see the same layout for both
            // sources.
            yield return new QueryLogExpression<PeriodicTallyStatisticRecordDTO>(logTallyStatistics, new GetScenarioPlanResultsPeriodicTallyStatisticLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelPeriodicTallyStatisticLogExpressions);
            // The timed block uses the same flag semantics as the published method. False ends the
            // sequence after fifteen items, and true appends the timed expressions for eleven
            // record types.
            if (publishModelEntities)
            {
                //Conditionally add the timed log tables
                foreach (var expression in TimedLogExpression<ResourceUsageRecordDTO>.Create(logResourceUsage, new GetScenarioPlanResultsResourceUsageLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelResourceUsageExpressions))
                    yield return expression;
                // Each record type again receives a fresh scenario query with both key fields
                // copied from planner. The timed expressions never share a query object with the
                // plain table of the same name.
                foreach (var expression in TimedLogExpression<ResourceCapacityRecordDTO>.Create(logResourceCapacity, new GetScenarioPlanResultsResourceCapacityLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelResourceCapacityLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<ResourceStateRecordDTO>.Create(logResourceState, new GetScenarioPlanResultsResourceStateLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelResourceStateLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<TransporterUsageRecordDTO>.Create(logTransporterUsage, new GetScenarioPlanResultsTransporterUsageLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelTransporterUsageLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<ConstraintRecordDTO>.Create(logConstraint, new GetScenarioPlanResultsConstraintLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelConstraintLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<StateObservationRecordDTO>.Create(logStateObservation, new GetScenarioPlanResultsStateObservationLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelStateObservationLogExpressions))
                    yield return expression;
                // Tally Observation, Material Usage and Inventory Review are skipped in this timed
                // block too, exactly as in the published method. The two sources therefore expose
                // the same set of timed tables.
                foreach (var expression in TimedLogExpression<TaskRecordDTO>.Create(logTask, new GetScenarioPlanResultsTaskLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelTaskLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<TaskStateRecordDTO>.Create(logTaskState, new GetScenarioPlanResultsTaskStateLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelTaskStateLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<PeriodicOutputStatisticRecordDTO>.Create(logOutputStatistics, new GetScenarioPlanResultsPeriodicOutputStatisticLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelPeriodicOutputStatisticLogExpressions))
                    yield return expression;
                foreach (var expression in TimedLogExpression<PeriodicStateStatisticRecordDTO>.Create(logStateStatistics, new GetScenarioPlanResultsPeriodicStateStatisticLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelPeriodicStateStatisticLogExpressions))
                    yield return expression;
                // This is the final group of the scenario sequence. When publishModelEntities is
                // true, whatever Create yields for the Periodic Tally Statistic log closes the
                // enumeration.
                foreach (var expression in TimedLogExpression<PeriodicTallyStatisticRecordDTO>.Create(logTallyStatistics, new GetScenarioPlanResultsPeriodicTallyStatisticLog() { ExperimentRunId = planner.ExperimentRunResultId, ScenarioName = planner.ScenarioName }, planner.ModelPeriodicTallyStatisticLogExpressions))
                    yield return expression;
            }
        }

    }
}
