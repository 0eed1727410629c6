/*
 * Exports each exportable log of the active run's facility and returns the names of the logs that
 * exported with an active export binding and no message. The filtered entry point uses the Plan
 * reason and can narrow the logs to one binding's add-in. The unfiltered one uses Statistics and
 * passes no binding. One data cache is shared by all exports in a call and disposed at the end. A
 * failure in one log is reported and does not stop the others. A separate helper makes undoable
 * binding changes on table definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.ListViews
{
    internal static class ExportHelper
    {
        public static string[] ExportNamesFiltered(global::Commands.ProjectController anApp, global::App.Definitions.NamedDataBinding aBinding = null, bool aShowingMessages = true)
        {
            return ExportNames(anApp, global::GalteZa.Extensions.TableExportReason.Plan, aBinding, aShowingMessages);
        }

        public static string[] ExportNamesUnfiltered(global::Commands.ProjectController anApp, global::App.Definitions.NamedDataBinding aBinding = null, bool aShowingMessages = true)
        {
            return ExportNames(anApp, global::GalteZa.Extensions.TableExportReason.Statistics, null, aShowingMessages);
        }

        private static string[] ExportNames(global::Commands.ProjectController anApp, global::GalteZa.Extensions.TableExportReason aReason, global::App.Definitions.NamedDataBinding aBinding = null, bool aShowingMessages = true)
        {
            // With no active run, the result is an empty array and no messages are shown.
            if (anApp.ActiveRun == null)
            {
                return Array.Empty<string>();
            }
            List<string> list = new List<string>();
            IEnumerable<global::App.Elements.ExportableLogBase> enumerable = anApp.ActiveRun.GetFacilityModel().EnumerateElements();
            if (aBinding != null)
            {
                // Keeps only logs whose active binding has the same AddIn as aBinding. A log with
                // no active binding yields null here, so it drops out unless aBinding.AddIn is
                // also null.
                enumerable = from gridData in enumerable
                             where gridData.ActiveExportBinding?.AddIn == aBinding.AddIn
                             select gridData;
            }
            using (global::AgentStatistics.DataCache cache = new global::AgentStatistics.DataCache())
            {
                foreach (global::App.Elements.ExportableLogBase gridData in enumerable)
                {
                    try
                    {
                        global::PropertyGrid.ExportResult result = gridData.Export(aReason, cache, null, null, null, null, null, null, null);
                        // A name is returned only if the log has an active binding and its export
                        // completed without a message.
                        if (gridData.HasActiveExportBinding() && result.Complete && string.IsNullOrEmpty(result.Message))
                        {
                            list.Add(gridData.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (anApp.GetHostWindow() != null)
                        {
                            anApp.GetHostWindow().NotifyError(ex.Message, false);
                        }
                    }
                }
            }
            if (aShowingMessages)
            {
                // The report covers only the names collected as successful.
                string text = anApp.ActiveRun.GetFacilityModel().ReportExportedTables(aReason, list.ToArray(), null, null);
                if (!string.IsNullOrEmpty(text))
                {
                    anApp.GetHostWindow()?.NotifyError(text, false);
                }
            }
            return list.ToArray();
        }

        internal static void SetActiveExportBinding(global::Commands.ProjectController anApp, global::ValueProviders.ITableBindings aGridDataDéfinition, global::App.Definitions.NamedDataBinding aBinding)
        {
            // Records the definition's current binding as the old value and aBinding as the new
            // one. The lambda applies a given binding to the definition.
            anApp.GetProjectContext().UndoManager.ChangeValue<global::App.Definitions.NamedDataBinding, global::ValueProviders.ITableBindings>(aGridDataDéfinition, "active export binding", aGridDataDéfinition.ActiveExportBinding, aBinding, (global::ValueProviders.ITableBindings definition, global::App.Definitions.NamedDataBinding value) =>
            {
                definition.SetActiveExportBinding(value);
            });
        }
    }
}
