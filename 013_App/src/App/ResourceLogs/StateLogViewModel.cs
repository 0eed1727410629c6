/*
 * Abstract view model for the periodic state statistic log. It offers the state records and the
 * user's state expressions, maps column selection to expression selection, filters records by one
 * expression's value and exports the filtered list to CSV. It registers for app UI selection
 * changes when built and unregisters in Dispose. FilterByColumnValue sets three filter fields
 * together and ResetFilter clears them together. OnNeedFilteredList applies them only when the
 * base class offers no list.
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
    #region StateLogViewModel class

    internal abstract class StateLogViewModel : LogViewBase<PeriodicStateStatisticRecord, PeriodicStateStatisticLog, PeriodicStateLogExpression>, IDisposable
    {
        #region Fields

        /// <summary>
        /// Filtering is on exactly when filterExpression is non-null; filterString only carries the
        /// text shown in the view.
        /// </summary>
        private string filterString;
        private PeriodicStateLogExpression filterExpression;
        private string selectedValue;

        #endregion

        #region Constructor

        public StateLogViewModel(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
        {
            // Detached again by RemoveSelectionChanged in Dispose(bool).
            GetAppUI().AddSelectionChanged(ActiveElementChanged);
        }

        #endregion

        private void ActiveElementChanged(IGridObject item)
        {
            // Only a state expression selection is passed on, as a request to select the column
            // named after it.
            var expression = item as PeriodicStateLogExpression;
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
            // Called with false, this does nothing.
            if (disposing)
                GetAppUI().RemoveSelectionChanged(ActiveElementChanged);
        }

        public override ExportableLogBase ExportableLog
        {
            get { return GetProject().GetLogs().GetStateStatisticLog(); }
        }

        public override IBindingList Log
        {
            get { return GetLogsFrom(GetProject()).GetStateStatisticRecords(); }
        }

        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().UndoManager.Execute(new AddItemCommand<PeriodicStateLogExpression>(GetAppUI(), GetProject().GetLogs(), GetProject().GetLogs().GetStateStatisticExpressions(), LocalizedStrings.AddPeriodicStateStatisticLogExpression()));
        }

        public override bool CanRemoveActiveExpression
        {
            // Removal needs an active expression that belongs to this view's selection context.
            get { return activeExpression != null && activeExpression.IsOwnedBy(SelectionContext); }
        }

        public override void RemoveActiveExpression()
        {
            if (CanRemoveActiveExpression)
            {
                GetAppUI().GetProjectContext().UndoManager.Execute(new RemoveItemCommand<PeriodicStateLogExpression>(GetAppUI(), GetProject().GetLogs(), GetProject().GetLogs().GetStateStatisticExpressions(), activeExpression as PeriodicStateLogExpression, LocalizedStrings.RemovePeriodicStateStatisticLogExpression()));
                // Reset so the removed expression no longer counts as active.
                activeExpression = null;
            }
        }

        public override LogExpressionCollection<PeriodicStateLogExpression> LogExpressions
        {
            get { return GetProject().GetLogs().GetStateStatisticExpressions(); }
        }

        public override void ColumnSelected(string columnName)
        {
            // The active expression remains null for a null column, an unselected environment or
            // an unknown name. With expressions Busy and Idle, column Idle selects the second one;
            // the loop stops at the first name match.
            activeExpression = null;
            if (columnName != null && GetEnvironment().IsSelected())
                foreach (PeriodicStateLogExpression expression in GetProject().GetLogs().GetStateStatisticExpressions())
                    if (expression.GetName() == columnName)
                    {
                        activeExpression = expression;
                        break;
                    }
            // Called even when no expression matched, passing null, so the UI selection always
            // follows the column choice.
            GetAppUI().Select(activeExpression, SelectionContext, null);
            if (activeExpression != null)
            {
                RaiseColumnNeedsSelected(activeExpression.GetName());
            }
        }

        protected override IEnumerable<PeriodicStateStatisticRecord> OnNeedFilteredList()
        {
            // The base class's list, when it has one, overrides the expression filter below.
            IEnumerable<PeriodicStateStatisticRecord> items = base.OnNeedFilteredList();
            if (items != null)
                return items;
            IEnumerable<PeriodicStateStatisticRecord> records = CurrentLog().AsEnumerable<PeriodicStateStatisticRecord>();
            // With no filter expression, the whole current log is returned; RecordFilter runs
            // lazily as the result is enumerated.
            if (filterExpression != null)
                records = records.Where(record => RecordFilter(record));
            return records;
        }

        internal void ExportStateStatisticsLog()
        {
            // Export needs a host window for its save dialog and otherwise does nothing.
            if (GetAppUI().GetHostWindow() != null)
            {
                // Prompt the user for the destination file path
                string csvFilePath = GetAppUI().GetHostWindow().GetSaveFileName(FileDialogMode.Option5, GetProject().Name + string.Format(" {0} Periodic State Statistic Log.csv", LogNamePrefix), FileFilterKind.Option0);

                // Will be null if the user selected Cancel in the dialog
                if (csvFilePath != null)
                {
                    using (System.IO.Stream fileStream = GetAppUI().GetHostWindow().CreateWriteStream(csvFilePath))
                        // Could be null if the user selected Cancel in the dialog
                        if (fileStream != null)
                        {
                            char delimiter = GetAppUI().GetProjectContext().GetModel().CsvDelimiter();
                            // Writes the same filtered records the view shows, with the model's
                            // CSV delimiter.
                            CsvExporter.Export(CurrentLog(), OnNeedFilteredList(), fileStream, delimiter, CsvExporter.CsvOptions.SystemTime, null);
                        }

                    // Runs after the stream is closed, and also when no stream was created.
                    GetAppUI().GetHostWindow().OpenLink(csvFilePath);
                }
            }
        }

        /// <summary>
        /// Filter the log window to only show entries specific to a certain expression value
        /// </summary>
        internal void FilterByColumnValue(PeriodicStateLogExpression expression, string expressionValue)
        {
            ResetFilter();
            filterExpression = expression;
            selectedValue = expressionValue;
            // Display text only: expression State with value Busy gives [State] = 'Busy'. Matching
            // goes through RecordFilter.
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
            // After this, filterExpression is null, so FilterChanged brings back every record.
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
            // When a view exists its text decides, so a filter typed by the user counts even
            // without an expression filter.
            return !string.IsNullOrWhiteSpace(GetLogView() != null ? GetLogView().FilterString : filterString);
        }

        /// <summary>
        /// This will return the selected records
        /// </summary>
        private bool RecordFilter(PeriodicStateStatisticRecord record)
        {
            object exprValue = record.GetExpressionValue(filterExpression, GetProject());
            // A record without a value for the expression is excluded.
            if (exprValue == null)
                return false;

            string stringValue = exprValue.ToString();
            // The comparison is on text through NameComparer, so its matching rules apply rather
            // than typed equality.
            return NameComparer.IsMatch(stringValue, selectedValue);
        }
    }

    #endregion
}
