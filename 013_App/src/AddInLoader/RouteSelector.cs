/*
 * Chooses one of several routes that share the same source tasks by weighted random draw, and
 * keeps that choice until ClearSelection or Clear is called. Routes come in through TryAddRoute.
 * SelectRoute builds running totals of their weights and picks the first route whose total reaches
 * the drawn value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AddInLoader;

internal class RouteSelector
{
    private readonly StepDefinitions.TaskSequenceExecution execution;

    private readonly List<RouteEntry> routes = new List<RouteEntry>();

    private RouteEntry selectedRoute = RouteEntry.Empty();

    private readonly global::Resources.ReadOnlyList<RouteEntry> routesView;

    private bool isResolved;

    public RouteSelector(StepDefinitions.TaskSequenceExecution taskExecution)
    {
        execution = taskExecution;
        routesView = global::Resources.ItemSetFactory.A(routes);
    }

    public global::Resources.ReadOnlyList<RouteEntry> Routes()
    {
        return routesView;
    }

    internal bool TryAddRoute(RouteEntry route)
    {
        // A route is accepted only if its source tasks equal those of the first route, element by
        // element and in order, so all entries branch from the same group.
        if (routes.Count == 0 || routes[0].SourceTasks().SequenceEqual(route.SourceTasks()))
        {
            routes.Add(route);
            return true;
        }
        return false;
    }

    public bool IsResolved()
    {
        return isResolved;
    }

    private void SetResolved(bool value)
    {
        isResolved = value;
    }

    public RouteEntry SelectRoute()
    {
        if (!IsResolved())
        {
            if (execution.GetTaskSequence().TraceFlag)
            {
                var text = string.Format(AddInContexts.ResourceStrings.aVj(), routes.Count.ToString(), execution.GetTaskSequence().HierarchicalName, execution.GetLabel());
                execution.GetTaskSequence().traceMethod(execution.GetToken(), App.Diagnostics.ExperimentPhase.Member0, text);
            }
            // Running totals: weights 0.2, 0.5 and 0.3 give bounds 0.2, 0.7 and 1.0, and a draw of
            // 0.65 picks the second route.
            double num = 0.0;
            double[] array = new double[routes.Count];
            for (int i = 0; i < routes.Count; i++)
            {
                double num2 = routes[i].Weight();
                num += num2;
                array[i] = num;
            }
            // Rounding to 10 places lets sums such as 0.1 + 0.2 + 0.7 pass despite floating-point
            // error. A real excess is reported, but the draw still goes ahead.
            if (Math.Round(num, 10) > 1.0)
            {
                AutoCompleteProviders.IRunSpaceContext wl = execution.GetToken();
                string str = string.Format(AddInContexts.ResourceStrings.mz(), num.ToString(), execution.GetTaskSequence().HierarchicalName, execution.GetLabel());
                App.Bindings.ErrorReporter.Report(!object.ReferenceEquals(wl, null) ? wl : execution.GetTaskSequence(), str);
            }
            double num3 = execution.GetTaskSequence().GetRunSpaceContext().GetRandomStreams().A(execution.GetLastIndex()).A(0.0, 1.0, execution.GetTaskSequence().GetRunSpaceContext().GetRandomnessDisabled());
            for (int j = 0; j < routes.Count; j++)
            {
                // A route with a bound of 0 cannot be chosen: with weights 0 and 0.5, a draw of 0
                // skips the first. If the weights total 0.7 and the draw is 0.9, no route matches
                // and the selection stays empty.
                if (array[j] > 0.0 && num3 <= array[j])
                {
                    if (execution.GetTaskSequence().TraceFlag)
                    {
                        var route = routes[j];
                        var text2 = route.Description();
                        execution.GetTaskSequence().traceMethod(execution.GetToken(), App.Diagnostics.ExperimentPhase.Member0, text2);
                    }
                    selectedRoute = routes[j];
                    break;
                }
            }
            if (selectedRoute.IsEmpty() && execution.GetTaskSequence().TraceFlag)
            {
                var text3 = string.Format(AddInContexts.ResourceStrings.aVN(), execution.GetTaskSequence().HierarchicalName, execution.GetLabel());
                execution.GetTaskSequence().traceMethod(execution.GetToken(), App.Diagnostics.ExperimentPhase.Member0, text3);
            }
            // Marked resolved even when nothing matched, so later calls return the same entry
            // without drawing again.
            SetResolved(true);
        }
        return selectedRoute;
    }

    internal void ClearSelection()
    {
        selectedRoute = RouteEntry.Empty();
        SetResolved(false);
    }

    internal void Clear()
    {
        selectedRoute = RouteEntry.Empty();
        SetResolved(false);
        // Clear also drops the routes, whereas ClearSelection keeps them for another draw.
        routes.Clear();
    }
}
