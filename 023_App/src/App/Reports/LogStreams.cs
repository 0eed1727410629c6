/*
 * Builds the list of simulation-result logs that a report reads, as lazy sequences of log
 * expression objects. Each expression pairs a display title, a query object from BrideLin.Queries
 * and the matching expression set from a ModelLogExpressionsDTO. One method targets a scenario
 * within an experiment run; the other targets a published plan by name. Both yield the same
 * fifteen whole-log entries in the same order. When includeDetails is set, both then yield
 * time-bucketed entries for eleven of those logs. Nothing is built until the caller enumerates,
 * and each enumeration creates fresh query objects.
 */
using App.Tables.Columns;
using BrideLin.DTO;
using System.Collections.Generic;

namespace App.Reports
{
    /// <summary>
    /// Holds no state; every call builds its expressions only from its arguments, so repeated or
    /// parallel enumerations do not share query instances.
    /// </summary>
    internal static class LogStreams
    {
        /// <summary>
        /// Yields fifteen QueryLogExpression entries, each scoped by
        /// expressions.ExperimentRunResultId and expressions.ScenarioName, followed by optional
        /// bucketed entries. This is an iterator, so a null expressions argument does not fail at
        /// the call. It throws NullReferenceException on the first MoveNext, when the first query
        /// reads ExperimentRunResultId. A caller that stops early, for example with Take(3), never
        /// constructs the later queries.
        /// </summary>
        public static IEnumerable<LogExpressionBase> ScenarioPlanLogs(ModelLogExpressionsDTO expressions, bool includeDetails)
        {
            // Each yield builds its own query instance with both scope properties set. Copy the
            // same two assignments into any log added here, or that log's query will run without
            // the run and scenario filter.
            yield return new QueryLogExpression<ResourceUsageRecordDTO>("Resource Usage Log", new BrideLin.Queries.GetScenarioPlanResultsResourceUsageLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelResourceUsageExpressions);

            // The expression set passed third must come from the property that matches the record
            // type in the generic argument. Here, capacity records are paired with
            // ModelResourceCapacityLogExpressions. Mixing up two properties would still compile
            // whenever their types agree.
            yield return new QueryLogExpression<ResourceCapacityRecordDTO>("Resource Capacity Log", new BrideLin.Queries.GetScenarioPlanResultsResourceCapacityLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelResourceCapacityLogExpressions);

            yield return new QueryLogExpression<ResourceStateRecordDTO>("Resource State Log", new BrideLin.Queries.GetScenarioPlanResultsResourceStateLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelResourceStateLogExpressions);

            // The order of these yields is the order a consumer receives the logs. Inserting a new
            // log between existing ones shifts the position of every later entry.
            yield return new QueryLogExpression<TransporterUsageRecordDTO>("Transporter Usage Log", new BrideLin.Queries.GetScenarioPlanResultsTransporterUsageLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelTransporterUsageLogExpressions);

            // The title string is the only label passed through here. It is repeated exactly in
            // the matching time-bucketed call further down, so both entries for a log carry the
            // same name.
            yield return new QueryLogExpression<ConstraintRecordDTO>("Constraint Log", new BrideLin.Queries.GetScenarioPlanResultsConstraintLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelConstraintLogExpressions);

            // State observation is one of the logs that also appears in the detail section below,
            // unlike tally observation, which comes next.
            yield return new QueryLogExpression<StateObservationRecordDTO>("State Observation Log", new BrideLin.Queries.GetScenarioPlanResultsStateObservationLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelStateObservationLogExpressions);

            // Tally Observation is emitted only as a whole log. The includeDetails block has no
            // bucketed counterpart for it.
            yield return new QueryLogExpression<TallyObservationRecordDTO>("Tally Observation Log", new BrideLin.Queries.GetScenarioPlanResultsTallyObservationLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelTallyObservationLogExpressions);

            // Material Usage, like Inventory Review and Resource Information, appears only in this
            // whole-log section. Those three, plus Tally Observation, are the four logs that
            // detail mode leaves out of bucketing.
            yield return new QueryLogExpression<MaterialUsageRecordDTO>("Material Usage Log", new BrideLin.Queries.GetScenarioPlanResultsMaterialUsageLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelMaterialUsageLogExpressions);

            // Inventory review records use the same scenario scoping as every other log in this
            // method; no extra filter is applied.
            yield return new QueryLogExpression<InventoryReviewRecordDTO>("Inventory Review Log", new BrideLin.Queries.GetScenarioPlanResultsInventoryReviewLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelInventoryReviewLogExpressions);

            // Task and Task State are yielded next to each other here, and again in the same
            // relative order in the bucketed section.
            yield return new QueryLogExpression<TaskRecordDTO>("Task Log", new BrideLin.Queries.GetScenarioPlanResultsTaskLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelTaskLogExpressions);

            yield return new QueryLogExpression<TaskStateRecordDTO>("Task State Log", new BrideLin.Queries.GetScenarioPlanResultsTaskStateLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelTaskStateLogExpressions);

            // Resource Information is the twelfth of the fifteen whole-log entries and has no
            // time-bucketed form.
            yield return new QueryLogExpression<ResourceInfoRecordDTO>("Resource Information Log", new BrideLin.Queries.GetScenarioPlanResultsResourceInfoLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelResourceInfoLogExpressions);

            // The three periodic statistic logs close the whole-log section in the order output,
            // state, tally. That matches their order at the end of the detail section.
            yield return new QueryLogExpression<PeriodicOutputStatisticRecordDTO>("Periodic Output Statistic Log", new BrideLin.Queries.GetScenarioPlanResultsPeriodicOutputStatisticLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelPeriodicOutputStatisticLogExpressions);

            yield return new QueryLogExpression<PeriodicStateStatisticRecordDTO>("Periodic State Statistic Log", new BrideLin.Queries.GetScenarioPlanResultsPeriodicStateStatisticLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelPeriodicStateStatisticLogExpressions);

            yield return new QueryLogExpression<PeriodicTallyStatisticRecordDTO>("Periodic Tally Statistic Log", new BrideLin.Queries.GetScenarioPlanResultsPeriodicTallyStatisticLog()
            {
                ExperimentRunId = expressions.ExperimentRunResultId,
                ScenarioName = expressions.ScenarioName
            }, expressions.ModelPeriodicTallyStatisticLogExpressions);

            // The flag only appends entries. With includeDetails false the sequence ends after the
            // fifteen whole logs; with true it continues with the bucketed entries for eleven
            // logs.
            if (includeDetails)
            {
                // CreateTimeBuckets receives a new query object rather than the one yielded above.
                // The bucketed entries therefore do not share query state with the whole-log
                // entry. However many entries it returns, they are passed through unchanged, in
                // its order.
                foreach (var expression in TimeBucketedLogExpression<ResourceUsageRecordDTO>.CreateTimeBuckets("Resource Usage Log", new BrideLin.Queries.GetScenarioPlanResultsResourceUsageLog()
                {
                    ExperimentRunId = expressions.ExperimentRunResultId,
                    ScenarioName = expressions.ScenarioName
                }, expressions.ModelResourceUsageExpressions))
                {
                    // Re-yielding inside the loop flattens each bucket sequence into this single
                    // stream, so callers see one flat list of LogExpressionBase values.
                    yield return expression;
                }

                // Every bucketed block repeats the whole-log call's title, query type and
                // expression property for the same log. Changing one of them in only one section
                // makes the two entries for that log disagree.
                foreach (var expression in TimeBucketedLogExpression<ResourceCapacityRecordDTO>.CreateTimeBuckets("Resource Capacity Log", new BrideLin.Queries.GetScenarioPlanResultsResourceCapacityLog()
                {
                    ExperimentRunId = expressions.ExperimentRunResultId,
                    ScenarioName = expressions.ScenarioName
                }, expressions.ModelResourceCapacityLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<ResourceStateRecordDTO>.CreateTimeBuckets("Resource State Log", new BrideLin.Queries.GetScenarioPlanResultsResourceStateLog()
                {
                    ExperimentRunId = expressions.ExperimentRunResultId,
                    ScenarioName = expressions.ScenarioName
                }, expressions.ModelResourceStateLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<TransporterUsageRecordDTO>.CreateTimeBuckets("Transporter Usage Log", new BrideLin.Queries.GetScenarioPlanResultsTransporterUsageLog()
                {
                    ExperimentRunId = expressions.ExperimentRunResultId,
                    ScenarioName = expressions.ScenarioName
                }, expressions.ModelTransporterUsageLogExpressions))
                {
                    yield return expression;
                }

                // Constraint records are bucketed with the same run and scenario scoping as their
                // whole-log entry above.
                foreach (var expression in TimeBucketedLogExpression<ConstraintRecordDTO>.CreateTimeBuckets("Constraint Log", new BrideLin.Queries.GetScenarioPlanResultsConstraintLog()
                {
                    ExperimentRunId = expressions.ExperimentRunResultId,
                    ScenarioName = expressions.ScenarioName
                }, expressions.ModelConstraintLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<StateObservationRecordDTO>.CreateTimeBuckets("State Observation Log", new BrideLin.Queries.GetScenarioPlanResultsStateObservationLog()
                {
                    ExperimentRunId = expressions.ExperimentRunResultId,
                    ScenarioName = expressions.ScenarioName
                }, expressions.ModelStateObservationLogExpressions))
                {
                    yield return expression;
                }

                // Material Usage and Inventory Review are absent between the state observation and
                // task blocks. The bucketed order is the whole-log order with the unbucketed logs
                // removed.
                foreach (var expression in TimeBucketedLogExpression<TaskRecordDTO>.CreateTimeBuckets("Task Log", new BrideLin.Queries.GetScenarioPlanResultsTaskLog()
                {
                    ExperimentRunId = expressions.ExperimentRunResultId,
                    ScenarioName = expressions.ScenarioName
                }, expressions.ModelTaskLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<TaskStateRecordDTO>.CreateTimeBuckets("Task State Log", new BrideLin.Queries.GetScenarioPlanResultsTaskStateLog()
                {
                    ExperimentRunId = expressions.ExperimentRunResultId,
                    ScenarioName = expressions.ScenarioName
                }, expressions.ModelTaskStateLogExpressions))
                {
                    yield return expression;
                }

                // The periodic statistic logs are bucketed as well, each with a fresh
                // scenario-scoped query of its own type.
                foreach (var expression in TimeBucketedLogExpression<PeriodicOutputStatisticRecordDTO>.CreateTimeBuckets("Periodic Output Statistic Log", new BrideLin.Queries.GetScenarioPlanResultsPeriodicOutputStatisticLog()
                {
                    ExperimentRunId = expressions.ExperimentRunResultId,
                    ScenarioName = expressions.ScenarioName
                }, expressions.ModelPeriodicOutputStatisticLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<PeriodicStateStatisticRecordDTO>.CreateTimeBuckets("Periodic State Statistic Log", new BrideLin.Queries.GetScenarioPlanResultsPeriodicStateStatisticLog()
                {
                    ExperimentRunId = expressions.ExperimentRunResultId,
                    ScenarioName = expressions.ScenarioName
                }, expressions.ModelPeriodicStateStatisticLogExpressions))
                {
                    yield return expression;
                }

                // This is the last bucketed block. When it finishes, the iterator ends and the
                // caller's enumeration completes.
                foreach (var expression in TimeBucketedLogExpression<PeriodicTallyStatisticRecordDTO>.CreateTimeBuckets("Periodic Tally Statistic Log", new BrideLin.Queries.GetScenarioPlanResultsPeriodicTallyStatisticLog()
                {
                    ExperimentRunId = expressions.ExperimentRunResultId,
                    ScenarioName = expressions.ScenarioName
                }, expressions.ModelPeriodicTallyStatisticLogExpressions))
                {
                    // Every entry from this bucket sequence has been passed to the caller before
                    // the method returns.
                    yield return expression;
                }
            }
        }

        /// <summary>
        /// Mirrors ScenarioPlanLogs with the same titles, record types, expression properties,
        /// order and bucketed subset. The queries are keyed only by planName through PlanNameId;
        /// ExperimentRunResultId and ScenarioName on the DTO are not read. This method does not
        /// check planName, so a null value is simply assigned to each query. A null expressions
        /// argument throws on the first MoveNext, when ModelResourceUsageExpressions is read.
        /// </summary>
        public static IEnumerable<LogExpressionBase> PublishedPlanLogs(ModelLogExpressionsDTO expressions, string planName, bool includeDetails)
        {
            // Only the query types differ from the scenario method, the GetPublishedPlanResults
            // family in place of GetScenarioPlanResults. A change to one method's list usually
            // needs the same change in the other to keep the two reports aligned.
            yield return new QueryLogExpression<ResourceUsageRecordDTO>("Resource Usage Log", new BrideLin.Queries.GetPublishedPlanResultsResourceUsageLog()
            {
                PlanNameId = planName
            }, expressions.ModelResourceUsageExpressions);

            yield return new QueryLogExpression<ResourceCapacityRecordDTO>("Resource Capacity Log", new BrideLin.Queries.GetPublishedPlanResultsResourceCapacityLog()
            {
                PlanNameId = planName
            }, expressions.ModelResourceCapacityLogExpressions);

            yield return new QueryLogExpression<ResourceStateRecordDTO>("Resource State Log", new BrideLin.Queries.GetPublishedPlanResultsResourceStateLog()
            {
                PlanNameId = planName
            }, expressions.ModelResourceStateLogExpressions);

            yield return new QueryLogExpression<TransporterUsageRecordDTO>("Transporter Usage Log", new BrideLin.Queries.GetPublishedPlanResultsTransporterUsageLog()
            {
                PlanNameId = planName
            }, expressions.ModelTransporterUsageLogExpressions);

            yield return new QueryLogExpression<ConstraintRecordDTO>("Constraint Log", new BrideLin.Queries.GetPublishedPlanResultsConstraintLog()
            {
                PlanNameId = planName
            }, expressions.ModelConstraintLogExpressions);

            yield return new QueryLogExpression<StateObservationRecordDTO>("State Observation Log", new BrideLin.Queries.GetPublishedPlanResultsStateObservationLog()
            {
                PlanNameId = planName
            }, expressions.ModelStateObservationLogExpressions);

            // As in the scenario method, Tally Observation appears here only as a whole log and is
            // skipped in the detail section.
            yield return new QueryLogExpression<TallyObservationRecordDTO>("Tally Observation Log", new BrideLin.Queries.GetPublishedPlanResultsTallyObservationLog()
            {
                PlanNameId = planName
            }, expressions.ModelTallyObservationLogExpressions);

            yield return new QueryLogExpression<MaterialUsageRecordDTO>("Material Usage Log", new BrideLin.Queries.GetPublishedPlanResultsMaterialUsageLog()
            {
                PlanNameId = planName
            }, expressions.ModelMaterialUsageLogExpressions);

            yield return new QueryLogExpression<InventoryReviewRecordDTO>("Inventory Review Log", new BrideLin.Queries.GetPublishedPlanResultsInventoryReviewLog()
            {
                PlanNameId = planName
            }, expressions.ModelInventoryReviewLogExpressions);

            yield return new QueryLogExpression<TaskRecordDTO>("Task Log", new BrideLin.Queries.GetPublishedPlanResultsTaskLog()
            {
                PlanNameId = planName
            }, expressions.ModelTaskLogExpressions);

            yield return new QueryLogExpression<TaskStateRecordDTO>("Task State Log", new BrideLin.Queries.GetPublishedPlanResultsTaskStateLog()
            {
                PlanNameId = planName
            }, expressions.ModelTaskStateLogExpressions);

            // Resource Information is again whole-log only, so the published sequence also has
            // fifteen base entries.
            yield return new QueryLogExpression<ResourceInfoRecordDTO>("Resource Information Log", new BrideLin.Queries.GetPublishedPlanResultsResourceInfoLog()
            {
                PlanNameId = planName
            }, expressions.ModelResourceInfoLogExpressions);

            yield return new QueryLogExpression<PeriodicOutputStatisticRecordDTO>("Periodic Output Statistic Log", new BrideLin.Queries.GetPublishedPlanResultsPeriodicOutputStatisticLog()
            {
                PlanNameId = planName
            }, expressions.ModelPeriodicOutputStatisticLogExpressions);

            yield return new QueryLogExpression<PeriodicStateStatisticRecordDTO>("Periodic State Statistic Log", new BrideLin.Queries.GetPublishedPlanResultsPeriodicStateStatisticLog()
            {
                PlanNameId = planName
            }, expressions.ModelPeriodicStateStatisticLogExpressions);

            yield return new QueryLogExpression<PeriodicTallyStatisticRecordDTO>("Periodic Tally Statistic Log", new BrideLin.Queries.GetPublishedPlanResultsPeriodicTallyStatisticLog()
            {
                PlanNameId = planName
            }, expressions.ModelPeriodicTallyStatisticLogExpressions);

            // The same eleven logs are bucketed as in the scenario method, in the same order, each
            // scoped only by plan name.
            if (includeDetails)
            {
                // A separate query instance is built for the bucketed call, as in the scenario
                // method, so the yielded whole-log query is never reused.
                foreach (var expression in TimeBucketedLogExpression<ResourceUsageRecordDTO>.CreateTimeBuckets("Resource Usage Log", new BrideLin.Queries.GetPublishedPlanResultsResourceUsageLog()
                {
                    PlanNameId = planName
                }, expressions.ModelResourceUsageExpressions))
                {
                    // Bucket entries are streamed one at a time, so a caller can stop partway
                    // without the remaining logs' queries being created.
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<ResourceCapacityRecordDTO>.CreateTimeBuckets("Resource Capacity Log", new BrideLin.Queries.GetPublishedPlanResultsResourceCapacityLog()
                {
                    PlanNameId = planName
                }, expressions.ModelResourceCapacityLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<ResourceStateRecordDTO>.CreateTimeBuckets("Resource State Log", new BrideLin.Queries.GetPublishedPlanResultsResourceStateLog()
                {
                    PlanNameId = planName
                }, expressions.ModelResourceStateLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<TransporterUsageRecordDTO>.CreateTimeBuckets("Transporter Usage Log", new BrideLin.Queries.GetPublishedPlanResultsTransporterUsageLog()
                {
                    PlanNameId = planName
                }, expressions.ModelTransporterUsageLogExpressions))
                {
                    yield return expression;
                }

                // Constraint records are bucketed using the constraint expression set, matching
                // the whole-log constraint entry above.
                foreach (var expression in TimeBucketedLogExpression<ConstraintRecordDTO>.CreateTimeBuckets("Constraint Log", new BrideLin.Queries.GetPublishedPlanResultsConstraintLog()
                {
                    PlanNameId = planName
                }, expressions.ModelConstraintLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<StateObservationRecordDTO>.CreateTimeBuckets("State Observation Log", new BrideLin.Queries.GetPublishedPlanResultsStateObservationLog()
                {
                    PlanNameId = planName
                }, expressions.ModelStateObservationLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<TaskRecordDTO>.CreateTimeBuckets("Task Log", new BrideLin.Queries.GetPublishedPlanResultsTaskLog()
                {
                    PlanNameId = planName
                }, expressions.ModelTaskLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<TaskStateRecordDTO>.CreateTimeBuckets("Task State Log", new BrideLin.Queries.GetPublishedPlanResultsTaskStateLog()
                {
                    PlanNameId = planName
                }, expressions.ModelTaskStateLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<PeriodicOutputStatisticRecordDTO>.CreateTimeBuckets("Periodic Output Statistic Log", new BrideLin.Queries.GetPublishedPlanResultsPeriodicOutputStatisticLog()
                {
                    PlanNameId = planName
                }, expressions.ModelPeriodicOutputStatisticLogExpressions))
                {
                    yield return expression;
                }

                foreach (var expression in TimeBucketedLogExpression<PeriodicStateStatisticRecordDTO>.CreateTimeBuckets("Periodic State Statistic Log", new BrideLin.Queries.GetPublishedPlanResultsPeriodicStateStatisticLog()
                {
                    PlanNameId = planName
                }, expressions.ModelPeriodicStateStatisticLogExpressions))
                {
                    yield return expression;
                }

                // This is the final block; once its bucket sequence is drained, the published-plan
                // enumeration ends.
                foreach (var expression in TimeBucketedLogExpression<PeriodicTallyStatisticRecordDTO>.CreateTimeBuckets("Periodic Tally Statistic Log", new BrideLin.Queries.GetPublishedPlanResultsPeriodicTallyStatisticLog()
                {
                    PlanNameId = planName
                }, expressions.ModelPeriodicTallyStatisticLogExpressions))
                {
                    yield return expression;
                }
            }
        }
    }
}
