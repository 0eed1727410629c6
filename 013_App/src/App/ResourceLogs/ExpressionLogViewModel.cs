/*
 * Abstract view model for the periodic output statistic log. It exposes the log records and the
 * user's expressions, turns column selection into expression selection, filters records by one
 * expression's value and exports the filtered list to CSV. It subscribes to the app UI's selection
 * changes in its constructor and unsubscribes in Dispose. The filter lives in three fields that
 * FilterByColumnValue sets together and ResetFilter clears together. OnNeedFilteredList reads
 * those fields only when the base class supplies no list of its own.
 */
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
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using App.Support2;

namespace App.ResourceLogs
{
    #region ExpressionLogViewModel class

    internal abstract class ExpressionLogViewModel : LogViewBase<PeriodicStatisticRecord, PeriodicStatisticLog, PeriodicOutputStatisticLogExpression>, IDisposable
    {
        #region Fields

        /// <summary>
        /// A non-null filterExpression is what switches record filtering on; filterString is only
        /// the text shown to the user.
        /// </summary>
        private string filterString;
        private PeriodicOutputStatisticLogExpression filterExpression;
        private string selectedValue;

        #endregion

        #region Constructor

        public ExpressionLogViewModel(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
        {
            // Paired with RemoveSelectionChanged in Dispose(bool), which must run to detach this
            // handler.
            GetAppUI().AddSelectionChanged(ActiveElementChanged);
        }

        #endregion

        private void ActiveElementChanged(IGridObject item)
        {
            // Selections of any other kind are ignored; an output statistic expression asks the
            // view to select the column bearing its name.
            var expression = item as PeriodicOutputStatisticLogExpression;
            if (expression != null)
                RaiseColumnNeedsSelected(expression.GetName());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Cleanup happens only on the managed path; a call with false does nothing.
            if (disposing)
                GetAppUI().RemoveSelectionChanged(ActiveElementChanged);
        }

        public override ExportableLogBase ExportableLog
        {
            get { return GetProject().GetLogs().GetOutputStatisticLog(); }
        }

        public override IBindingList Log
        {
            get { return GetLogsFrom(GetProject()).GetOutputStatisticRecords(); }
        }

        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().UndoManager.Execute(new AddItemCommand<PeriodicOutputStatisticLogExpression>(GetAppUI(), GetProject().GetLogs(), GetProject().GetLogs().GetOutputStatisticExpressions(), LocalizedStrings.AddPeriodicOutputStatisticLogExpression()));
        }

        public override bool CanRemoveActiveExpression
        {
            // An expression can be removed only when one is active and it belongs to this view's
            // selection context.
            get { return activeExpression != null && activeExpression.IsOwnedBy(SelectionContext); }
        }

        public override void RemoveActiveExpression()
        {
            if (CanRemoveActiveExpression)
            {
                GetAppUI().GetProjectContext().UndoManager.Execute(new RemoveItemCommand<PeriodicOutputStatisticLogExpression>(GetAppUI(), GetProject().GetLogs(), GetProject().GetLogs().GetOutputStatisticExpressions(), activeExpression as PeriodicOutputStatisticLogExpression, LocalizedStrings.RemovePeriodicOutputStatisticLogExpression()));
                // Cleared after removal so the removed expression is no longer treated as active.
                activeExpression = null;
            }
        }

        public override LogExpressionCollection<PeriodicOutputStatisticLogExpression> LogExpressions
        {
            get { return GetProject().GetLogs().GetOutputStatisticExpressions(); }
        }

        public override void ColumnSelected(string columnName)
        {
            // The active expression stays null when the column is null, when the environment isn't
            // selected, or when no expression has that name. For example, with expressions named
            // Queue and Wait, selecting column Queue makes the first one active; the first name
            // match wins.
            activeExpression = null;
            if (columnName != null && GetEnvironment().IsSelected())
                foreach (PeriodicOutputStatisticLogExpression expression in GetProject().GetLogs().GetOutputStatisticExpressions())
                    if (expression.GetName() == columnName)
                    {
                        activeExpression = expression;
                        break;
                    }
            // Select runs even when nothing matched, passing null, so the UI selection follows the
            // column choice either way.
            GetAppUI().Select(activeExpression, SelectionContext, null);
            if (activeExpression != null)
            {
                RaiseColumnNeedsSelected(activeExpression.GetName());
            }
        }

        protected override IEnumerable<PeriodicStatisticRecord> OnNeedFilteredList()
        {
            // A list supplied by the base class takes precedence over this class's expression
            // filter.
            IEnumerable<PeriodicStatisticRecord> items = base.OnNeedFilteredList();
            if (items != null)
                return items;
            IEnumerable<PeriodicStatisticRecord> records = CurrentLog().AsEnumerable<PeriodicStatisticRecord>();
            // Without a filter expression every record of the current log is returned. Where is
            // lazy, so RecordFilter runs only while the sequence is enumerated.
            if (filterExpression != null)
                records = records.Where(record => RecordFilter(record));
            return records;
        }

        internal void ExportOutputStatisticsLog()
        {
            // Without a host window there is no dialog, and export does nothing.
            if (GetAppUI().GetHostWindow() != null)
            {
                // Prompt the user for the destination file path
                string csvFilePath = GetAppUI().GetHostWindow().GetSaveFileName(FileDialogMode.Option5, GetProject().Name + string.Format(" {0} Periodic Output Statistic Log.csv", LogNamePrefix), FileFilterKind.Option0);

                // Will be null if the user selected Cancel in the dialog
                if (csvFilePath != null)
                {
                    using (System.IO.Stream fileStream = GetAppUI().GetHostWindow().CreateWriteStream(csvFilePath))
                        // Could be null if the user selected Cancel in the dialog
                        if (fileStream != null)
                        {
                            char delimiter = GetAppUI().GetProjectContext().GetModel().CsvDelimiter();
                            // Exports the same filtered list the view shows, using the model's CSV
                            // delimiter.
                            CsvExporter.Export(CurrentLog(), OnNeedFilteredList(), fileStream, delimiter, CsvExporter.CsvOptions.SystemTime, null);
                        }

                    // Opened after the stream has been disposed, and also when no stream was
                    // created.
                    GetAppUI().GetHostWindow().OpenLink(csvFilePath);
                }
            }
        }

        /// <summary>
        /// Filter the log window to only show entries specific to a certain expression value
        /// </summary>
        internal void FilterByColumnValue(PeriodicOutputStatisticLogExpression expression, string expressionValue)
        {
            ResetFilter();
            filterExpression = expression;
            selectedValue = expressionValue;
            // The text is only for display: expression Count with value 3 gives [Count] = '3'.
            // Records are matched through RecordFilter, not by parsing this text.
            this.filterString = string.Format("[{0}] = '{1}'", expression.GetName(), expressionValue);

            // Update the filter text box
            if (GetLogView() != null)
                GetLogView().FilterString = filterString;

            // Filter the LOG
            this.FilterChanged();
        }

        /// <summary>
        /// Clear the filter text box so we can see all rows
        /// </summary>
        internal void ClearFilter()
        {
            // With the fields cleared, filterExpression is null, so the next FilterChanged returns
            // every record.
            ResetFilter();

            // Update the filter text box
            if (GetLogView() != null)
                GetLogView().FilterString = null;

            // Filter the LOG
            this.FilterChanged();
        }

        private void ResetFilter()
        {
            filterString = null;
            filterExpression = null;
            selectedValue = null;
        }

        public override string GetFilterString()
        {
            return filterString;
        }

        /// <summary>
        /// Whether a user filter is currently applied
        /// </summary>
        internal bool HasActiveFilter()
        {
            // The view's text wins whenever a view exists, so text typed there counts even without
            // an expression filter.
            return !string.IsNullOrWhiteSpace(GetLogView() != null ? GetLogView().FilterString : filterString);
        }

        /// <summary>
        /// This will return the selected records
        /// </summary>
        private bool RecordFilter(PeriodicStatisticRecord record)
        {
            object exprValue = record.GetExpressionValue(filterExpression, GetProject());
            // Records with no value for the expression never match.
            if (exprValue == null)
                return false;

            string stringValue = exprValue.ToString();
            // The match compares text through NameComparer, so it follows that comparer's rules,
            // not equality of the original typed values.
            return NameComparer.IsMatch(stringValue, selectedValue);
        }
    }

    #endregion
}
