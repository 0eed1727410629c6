/*
 * Provides a log view over periodic tally records whose columns are expressions held by the
 * project's facility model. Adding and removing expressions run as commands through the project
 * context. Selecting a column finds the expression with that name and passes it to the app UI. A
 * column filter is kept as an expression, a raw value and a bracketed string: the view receives
 * the string, while the expression and value filter records in memory for listing and CSV export.
 * OnObjectChanged is handed to the app UI on construction and handed back on dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using App.Commands;
using App.Drawing;
using App.Elements;
using App.Experimentation;
using App.Expressions2;
using Commands;
using Csv;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Logs;
using PropertyGrid;
using App.Support2;

namespace App.ResourceLogs;

internal abstract class TallyLogViewBase :
    LogViewBase<PeriodicTallyRecord, PeriodicTallyLog, PeriodicTallyLogExpression>, IDisposable
{
    private string filterString;
    private PeriodicTallyLogExpression filterExpression;
    private string filterValue;

    public TallyLogViewBase(ProjectController controller, ExperimentRunner container)
        : base(controller, container)
    {
        GetAppUI().A(new Action<IGridObject>(OnObjectChanged));
    }

    /// <summary>
    /// Only grid objects that are tally expressions are acted on, by asking for their column to be
    /// selected; any other object is ignored.
    /// </summary>
    private void OnObjectChanged(IGridObject gridObject)
    {
        var expression = gridObject as PeriodicTallyLogExpression;

        if (expression != null)
            RaiseColumnNeedsSelected(expression.GetName());
    }

    public void Dispose()
    {
        DisposeResources(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the disposing path hands the handler back to the app UI, as the dispose pattern
    /// expects.
    /// </summary>
    protected virtual void DisposeResources(bool disposing)
    {
        if (disposing)
        {
            GetAppUI().a(new Action<IGridObject>(OnObjectChanged));
        }
    }
        
    public override ExportableLogBase ExportableLog =>
        GetProject().GetFacilityModel().GetPeriodicTallyStatisticLog();

    public override IBindingList Log =>
        GetLogsFrom(GetProject()).J();

    public override void AddExpression()
    {
        GetAppUI().GetProjectContext().HUX.Execute(
            new AddItemCommand<PeriodicTallyLogExpression>(
                GetAppUI(),
                GetProject().GetFacilityModel(),
                GetProject().GetFacilityModel().GetPeriodicTallyLogExpressions(),
                LocalizedStrings.AddPeriodicTallyStatisticLogExpression()));
    }

    public override bool CanRemoveActiveExpression =>
        activeExpression != null &&
        activeExpression.IsOwnedBy(SelectionContext);

    public override void RemoveActiveExpression()
    {
        if (CanRemoveActiveExpression)
        {
            GetAppUI().GetProjectContext().HUX.Execute(
                new RemoveItemCommand<PeriodicTallyLogExpression>(GetAppUI(),
                                     GetProject().GetFacilityModel(),
                                     GetProject().GetFacilityModel().GetPeriodicTallyLogExpressions(),
                                     activeExpression as PeriodicTallyLogExpression,
                                     LocalizedStrings.RemovePeriodicTallyStatisticLogExpression()));
            // After the removal command runs, the active expression is cleared so the view no
            // longer refers to the removed expression.
            activeExpression = null;
        }
    }
        
    public override LogExpressionCollection<PeriodicTallyLogExpression> LogExpressions =>
        GetProject().GetFacilityModel().GetPeriodicTallyLogExpressions();
        
    public override void ColumnSelected(string columnName)
    {
        // This is reset first, so a null column name, a failed environment check or a name with no
        // match all leave no active expression.
        activeExpression = null;

        if (columnName != null && GetEnvironment().P())
        {
            foreach (var expression in GetProject().GetFacilityModel().GetPeriodicTallyLogExpressions())
            {
                // The first expression with a matching name wins, and any later duplicates are
                // never reached.
                if (expression.GetName() == columnName)
                {
                    activeExpression = expression;
                    break;
                }
            }
        }

        // This runs even when nothing matched, so the app UI then receives null.
        GetAppUI().A(activeExpression, SelectionContext, default(bool?));

        if (activeExpression != null)
            RaiseColumnNeedsSelected(activeExpression.GetName());
    }

    protected override IEnumerable<PeriodicTallyRecord> OnNeedFilteredList()
    {
        // A non-null result from the base class takes precedence, and the column filter applies
        // only when the base returns null.
        var enumerable = base.OnNeedFilteredList();

        if (enumerable != null)
            return enumerable;

        var records = CurrentLog().AsEnumerable<PeriodicTallyRecord>();

        if (filterExpression != null)
            records = records.Where(DoesObjectMatchExpression);

        return records;
    }

    internal void ExportTallyCsv()
    {
        // Export needs the host window for both the save dialog and the stream, so without one it
        // does nothing.
        if (GetAppUI().GetHostWindow() == null)
            return;

        // For example, project Plant with prefix A suggests "Plant A Periodic Tally Statistic
        // Log.csv".
        var path = GetAppUI().GetHostWindow().
            GetSaveFileName(
                FileDialogMode.Option5,
                GetProject().Name +
                    $" {LogNamePrefix} Periodic Tally Statistic Log.csv",
                FileFilterKind.Option0);
            
        // A null path ends the export with nothing written or opened.
        if (path != null)
        {
            using (var stream = GetAppUI().GetHostWindow().CreateWriteStream(path))
            {
                if (stream != null)
                {
                    var separator = GetAppUI().GetProjectContext().A().bB();

                    // The exported rows come from OnNeedFilteredList, so any active filter also
                    // limits the CSV.
                    CsvExporter.A(CurrentLog(), OnNeedFilteredList(), stream, separator, CsvExporter.CsvOptions.etL, null);
                }
            }

            GetAppUI().GetHostWindow().OpenLink(path);
        }
    }

    internal void ApplyColumnFilter(
        PeriodicTallyLogExpression expression,
        string value)
    {
        // Clear out previous filter.
        ClearCustomFilter();
            
        // Store new filter.
        filterExpression = expression;
        filterValue = value;
        // Single quotes are doubled so the value stays one quoted literal: for expression Count
        // and value O'Neil this gives [Count] = 'O''Neil'. A null value gives [Count] = ''.
        filterString =
            string.Format(
                "[{0}] = '{1}'",
                expression.GetName(),
                value?.Replace("'", "''"));

        // Set the view filter string.
        if (GetLogView() != null)
            GetLogView().FilterString = filterString;

        // Notify of change.
        FilterChanged();
    }

    internal void ClearColumnFilter()
    {
        // All three filter fields are cleared together with the view's string, so in-memory and
        // view filtering stay in step.
        ClearCustomFilter();

        if (GetLogView() != null)
            GetLogView().FilterString = null;

        FilterChanged();
    }
        
    private void ClearCustomFilter()
    {
        filterString = null;
        filterExpression = null;
        filterValue = null;
    }

    public override string GetFilterString() =>
        filterString;
        
    /// <summary>
    /// The log view's own filter string is preferred when a view exists, so a filter set directly
    /// on the view also counts.
    /// </summary>
    internal bool HasActiveFilter() =>
        !string.IsNullOrWhiteSpace(
            GetLogView() != null
                ? GetLogView().FilterString
                : filterString);

    private bool DoesObjectMatchExpression(
        PeriodicTallyRecord record)
    {
        var value =
            record.
                GetExpressionValue(filterExpression, GetProject());

        // A record with no value for the filter expression never matches.
        if (value == null)
            return false;

        return NameComparer.a(value.ToString(),
                              filterValue);
    }
}
