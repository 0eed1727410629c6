/*
 * Looks up log expression data by name, for either a published plan result or a scenario of an
 * experiment run. Each lookup fetches the model's log expressions with a GetModelLogExpressions
 * query and builds the expression set through LogRecordSources. It then returns the data of the
 * first expression whose name matches. Names starting with "Table." that match nothing fall back
 * to a table query. Data comes back as a one-element sequence, or empty when nothing is found, and
 * the name helpers build the same sets to list the available names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideLin;
using BrideLin.Queries;

namespace ScriptHost;

internal static class LogExpressionQueries
{
    public static IEnumerable<object> GetPublishedResultData(Func<IQuery, QueryResult<object>> executeQuery, string publishedPlanResultsName, int reserved, string expressionName)
    {
        QueryResult<BrideLin.DTO.ModelLogExpressionsDTO> result = Querying.QueryResultExtensions.InvokeAs(executeQuery, new GetModelLogExpressions
        {
            PublishedPlanResultsName = publishedPlanResultsName
        });
        // A null result and a result with no rows both give null here, which ends the lookup with
        // an empty sequence.
        BrideLin.DTO.ModelLogExpressionsDTO logExpressions = result?.FirstOrDefault();
        if ((object)logExpressions == null)
        {
            return Enumerable.Empty<object>();
        }
        foreach (LogExpressionBase item in LogRecordSources.CreatePublishedPlanLogs(logExpressions, publishedPlanResultsName, true))
        {
            // String equality here is ordinal and case-sensitive. The first match wins, so with a
            // duplicated name only the earlier expression's data is returned.
            if (item.GetName() == expressionName)
            {
                return Enumerable.Repeat(item.GetData(executeQuery), 1);
            }
        }
        // This check runs only after no built expression matched, so a built expression named
        // "Table.x" takes precedence over the table query.
        if (expressionName.StartsWith("Table."))
        {
            return Enumerable.Repeat(Querying.QueryTable.A(executeQuery, publishedPlanResultsName, expressionName), 1);
        }
        return Enumerable.Empty<object>();
    }

    public static IEnumerable<object> GetScenarioResultData(Func<IQuery, QueryResult<object>> executeQuery, int experimentRunId, string scenarioName, int reserved, string expressionName)
    {
        QueryResult<BrideLin.DTO.ModelLogExpressionsDTO> result = Querying.QueryResultExtensions.InvokeAs(executeQuery, new GetModelLogExpressions
        {
            ExperimentRunId = experimentRunId
        });
        // The lookup is keyed by experiment run id alone; scenarioName is used only by the table
        // fallback.
        BrideLin.DTO.ModelLogExpressionsDTO logExpressions = result?.FirstOrDefault();
        if ((object)logExpressions == null)
        {
            return Enumerable.Empty<object>();
        }
        foreach (LogExpressionBase item in LogRecordSources.CreateScenarioPlanLogs(logExpressions, true))
        {
            if (item.GetName() == expressionName)
            {
                return Enumerable.Repeat(item.GetData(executeQuery), 1);
            }
        }
        if (expressionName.StartsWith("Table."))
        {
            return Enumerable.Repeat(Querying.QueryTable.A(executeQuery, experimentRunId, scenarioName, expressionName), 1);
        }
        return Enumerable.Empty<object>();
    }

    public static IEnumerable<string> GetExpressionNamesFor(BrideLin.DTO.ModelLogExpressionsDTO logExpressions, string publishedPlanResultsName)
    {
        return LogRecordSources.CreatePublishedPlanLogs(logExpressions, publishedPlanResultsName, true).Select((LogExpressionBase expression) => expression.GetName());
    }

    public static IEnumerable<string> GetExpressionNames(BrideLin.DTO.ModelLogExpressionsDTO logExpressions)
    {
        return LogRecordSources.CreateScenarioPlanLogs(logExpressions, true).Select((LogExpressionBase expression) => expression.GetName());
    }
}
