/*
 * Resolves a qualified expression name to its data for either a published plan or an experiment
 * run. Each lookup queries the model's log expressions and keeps only the first DTO. It then scans
 * the log streams built from that DTO for an exact name match and runs that expression's query.
 * Names starting with "Table." fall back to a table view. The listing methods return the names
 * these scans compare against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideLin;
using BrideLin.DTO;
using BrideLin.Queries;
using RecordExport;

namespace App.Reports
{
    internal static class LogExpressionLookup
    {
        public static IEnumerable<object> GetPublishedPlanData(Func<IQuery, QueryResult<object>> query, string publishedPlanResultsName, int responseIndex, string qualifiedName)
        {
            var q = new GetModelLogExpressions { PublishedPlanResultsName = publishedPlanResultsName };
            // The null-conditional and FirstOrDefault together turn a missing result or an empty
            // result into null, which ends the lookup with an empty sequence.
            var logExpressions = QueryResultExtensions.ToQueryResult<ModelLogExpressionsDTO>(query, q)?.FirstOrDefault();
            if (logExpressions == null)
            {
                return Enumerable.Empty<object>();
            }

            // The first stream whose Name equals qualifiedName wins. String equality here is
            // ordinal and case-sensitive, so "table.x" does not match "Table.x".
            foreach (var p in LogStreams.PublishedPlanLogs(logExpressions, publishedPlanResultsName, true))
            {
                if (p.Name == qualifiedName)
                {
                    return Enumerable.Repeat(p.GetData(query), 1);
                }
            }

            // Reached only when no stream matched. A null qualifiedName throws here.
            if (qualifiedName.StartsWith("Table."))
            {
                return Enumerable.Repeat(TableView.ForPublishedPlanTable(query, publishedPlanResultsName, qualifiedName), 1);
            }

            return Enumerable.Empty<object>();
        }

        public static IEnumerable<object> GetExperimentRunData(Func<IQuery, QueryResult<object>> query, int experimentId, string scenarioName, int responseIndex, string qualifiedName)
        {
            var q = new GetModelLogExpressions { ExperimentRunId = experimentId };
            var logExpressions = QueryResultExtensions.ToQueryResult<ModelLogExpressionsDTO>(query, q)?.FirstOrDefault();
            if (logExpressions == null)
            {
                return Enumerable.Empty<object>();
            }

            foreach (var p in LogStreams.ScenarioPlanLogs(logExpressions, true))
            {
                if (p.Name == qualifiedName)
                {
                    return Enumerable.Repeat(p.GetData(query), 1);
                }
            }

            // Same fallback as the published-plan path, but the table is scoped by experiment id
            // and scenario name.
            if (qualifiedName.StartsWith("Table."))
            {
                return Enumerable.Repeat(TableView.ForExperimentTable(query, experimentId, scenarioName, qualifiedName), 1);
            }

            return Enumerable.Empty<object>();
        }

        public static IEnumerable<string> ListExpressionNamesFor(ModelLogExpressionsDTO logExpressions, string publishedPlanResultsName)
        {
            return LogStreams.PublishedPlanLogs(logExpressions, publishedPlanResultsName, true).Select(e => e.Name);
        }

        public static IEnumerable<string> ListExpressionNames(ModelLogExpressionsDTO logExpressions)
        {
            return LogStreams.ScenarioPlanLogs(logExpressions, true).Select(e => e.Name);
        }
    }
}
