/*
 * Presents the task log as a filterable, exportable table and manages the user-defined expression
 * columns stored on the project's facility. Adding and removing expressions go through undoable
 * commands queued on the project context. Selecting a column, or activating an expression
 * elsewhere in the UI, highlights the matching column. Programmatic filters are kept in two forms.
 * One is a text filter pushed to the log view's FilterString. The other is a set of name and value
 * fields that OnNeedFilteredList turns into predicates, which ExportLog uses to choose rows. Each
 * filter method clears the previous filter first, so only one programmatic filter is active at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using AddInRegistry;
using App.Commands;
using App.Drawing;
using App.Elements;
using App.Expressions2;
using App.FunctionBases;
using App.Support2;
using Commands;
using Csv;
using Logs;
using PropertyGrid;

namespace App.ViewStates
{
    internal abstract class ExpressionLogView : LogViewBase<TaskRecord, TaskLog, TaskLogExpression>, IDisposable
    {
        /// <summary>
        /// Text form of the current programmatic filter, in the bracketed-field syntax given to the
        /// log view; null when none is set.
        /// </summary>
        private string _filter;
        /// <summary>
        /// At most one of these match values is non-null at a time, because every filter method
        /// clears all of them first.
        /// </summary>
        private string _entityName;
        private string _locationName;
        private string _taskSequenceName;
        private string _taskName;
        private TaskLogExpression _column;
        private string _expressionValue;

        /// <summary>
        /// Subscribes so that activating a TaskLogExpression anywhere in the UI selects its column;
        /// the subscription lasts until Dispose.
        /// </summary>
        public ExpressionLogView(ProjectController controller, ExperimentRunner project) : base(controller, project)
        {
            GetAppUI().AddObjectActivatedHandler(OutputItemActivated);
        }

        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes the activation handler; until this runs, the UI keeps a reference to this
        /// view and keeps forwarding activations to it.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            if (disposing)
            {
                GetAppUI().RemoveObjectActivatedHandler(OutputItemActivated);
            }
        }

        public override IBindingList Log => GetLogsFrom(GetProject()).GetTaskLogs();

        public override ExportableLogBase ExportableLog => GetProject().GetFacility().GetTaskLogTable();

        public override LogExpressionCollection<TaskLogExpression> LogExpressions =>
            GetProject().GetFacility().GetTaskLogExpressions();

        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().Commands.Enqueue(
                new AddItemCommand<TaskLogExpression>(GetAppUI(), GetProject().GetFacility(), GetProject().GetFacility().GetTaskLogExpressions(), LocalizedStrings.AddTaskLogExpression()));
        }

        /// <summary>
        /// Only an expression owned by this view's selection context can be removed from here.
        /// </summary>
        public override bool CanRemoveActiveExpression => activeExpression != null && activeExpression.IsOwnedBy(SelectionContext);

        public override void RemoveActiveExpression()
        {
            if (CanRemoveActiveExpression)
            {
                GetAppUI().GetProjectContext().Commands.Enqueue(
                    new RemoveItemCommand<TaskLogExpression>(GetAppUI(), GetProject().GetFacility(), GetProject().GetFacility().GetTaskLogExpressions(), activeExpression as TaskLogExpression, LocalizedStrings.RemoveTaskLogExpression()));

                // Clears the selection at once, since the queued command takes the expression out
                // of the collection.
                activeExpression = null;
            }
        }

        /// <summary>
        /// Maps a clicked column header to the expression of the same name, and the first match
        /// wins. A null name, or an environment that does not own the active object, leaves nothing
        /// selected. The result is activated even when it is null.
        /// </summary>
        public override void ColumnSelected(string fieldName)
        {
            // Deselect
            activeExpression = null;

            if (fieldName != null && GetEnvironment().OwnsActiveObject())
            {
                foreach (TaskLogExpression field in GetProject().GetFacility().GetTaskLogExpressions())
                {
                    if (field.GetName() == fieldName)
                    {
                        activeExpression = field;
                        break;
                    }
                }
            }

            GetAppUI().ActivateObject(activeExpression, SelectionContext, null);

            if (activeExpression != null)
            {
                // Calls the base method explicitly, because this class's own
                // RaiseColumnNeedsSelected is a different method that sets a task-name filter.
                base.RaiseColumnNeedsSelected(activeExpression.GetName());
            }
        }

        void OutputItemActivated(IGridObject item)
        {
            var expression = item as TaskLogExpression;
            if (expression != null)
            {
                base.RaiseColumnNeedsSelected(expression.GetName());
            }
        }

        protected override IEnumerable<TaskRecord> OnNeedFilteredList()
        {
            // A non-null list from the base class takes precedence, and this class's fields are
            // not applied.
            IEnumerable<TaskRecord> baseEnumerable = base.OnNeedFilteredList();
            if (baseEnumerable != null)
            {
                return baseEnumerable;
            }

            // Predicates are chained lazily with Where, so a record must pass every active one;
            // with no filter set, every record of the current log is returned.
            IEnumerable<TaskRecord> result = ((IEnumerable<TaskRecord>)CurrentLog()).AsEnumerable();

            if (!string.IsNullOrWhiteSpace(_entityName))
            {
                result = result.Where(Filter_EntityName);
            }

            if (!string.IsNullOrWhiteSpace(_locationName))
            {
                result = result.Where(Filter_LocationName);
            }

            if (!string.IsNullOrWhiteSpace(_taskName))
            {
                result = result.Where(Filter_TaskName);
            }

            if (!string.IsNullOrWhiteSpace(_taskSequenceName))
            {
                result = result.Where(Filter_TaskSequenceName);
            }

            if (_column != null)
            {
                result = result.Where(Filter_Column);
            }

            return result;
        }

        /// <summary>
        /// Writes the filtered rows as CSV to a file the user picks, then opens it; nothing happens
        /// without a host window or when the dialog returns null. For example, project "Plant" with
        /// prefix "Run 1" suggests "Plant Run 1 Task Log.csv".
        /// </summary>
        internal void ExportLog()
        {
            if (GetAppUI().GetHostWindow() != null)
            {
                string saveLogFileName = GetAppUI().GetHostWindow().GetSaveFileName(FileDialogMode.Option5,
                    GetProject().Name + String.Format(" {0} Task Log.csv", LogNamePrefix), FileFilterKind.Option0);
                if (saveLogFileName != null)
                {
                    using (Stream logStream = GetAppUI().GetHostWindow().CreateWriteStream(saveLogFileName))
                    {

                        if (logStream != null)
                        {
                            char separator = GetAppUI().GetProjectContext().GetPreferences().GetCharSeparatorCharacter();
                            // Rows come from OnNeedFilteredList, so the export matches the active
                            // filter, while the log's ITypedList supplies the columns.
                            CsvExporter.Write((ITypedList)CurrentLog(), OnNeedFilteredList(), logStream, separator, CsvExporter.CsvOptions.Normalized, null);
                        }
                    }

                    // Runs after the using block has disposed the stream.
                    GetAppUI().GetHostWindow().OpenLink(saveLogFileName);
                }
            }
        }

        internal void FilterByEntityName(string entityName)
        {
            // Clearing first makes this filter replace the previous one rather than narrow it.
            ClearProgrammaticFilter();

            _entityName = entityName;
            // The value is quoted and escaped, e.g. O'Neil becomes [EntityName] = 'O''Neil'.
            _filter = string.Format("[EntityName] = '{0}'", EscapeFilterValue(entityName));

            if (GetLogView() != null)
            {
                GetLogView().FilterString = _filter;
            }

            FilterChanged();
        }

        internal void FilterByFacilityLocation(string locationName)
        {
            ClearProgrammaticFilter();

            _locationName = locationName;
            _filter = string.Format("[FacilityLocationName] = '{0}'", EscapeFilterValue(locationName));

            if (GetLogView() != null)
            {
                GetLogView().FilterString = _filter;
            }

            FilterChanged();
        }

        internal void FilterByTaskSequence(string seqName)
        {
            ClearProgrammaticFilter();

            _taskSequenceName = seqName;
            _filter = string.Format("[TaskSequenceName] = '{0}'", EscapeFilterValue(seqName));

            if (GetLogView() != null)
            {
                GetLogView().FilterString = _filter;
            }

            FilterChanged();
        }

        /// <summary>
        /// Hides the base method of the same name: callers using this class's type get a task-name
        /// filter, while code inside the class reaches the base behavior through
        /// base.RaiseColumnNeedsSelected.
        /// </summary>
        internal new void RaiseColumnNeedsSelected(string tsTaskName)
        {
            ClearProgrammaticFilter();

            _taskName = tsTaskName;
            _filter = string.Format("[TaskName] = '{0}'", EscapeFilterValue(tsTaskName));

            if (GetLogView() != null)
            {
                GetLogView().FilterString = _filter;
            }

            FilterChanged();
        }

        internal void FilterByExpression(TaskLogExpression column, string columnValue)
        {
            ClearProgrammaticFilter();

            _column = column;
            _expressionValue = columnValue;
            // Only the value is escaped; the column name is inserted as is, e.g. column Cost with
            // value 5 gives [Cost] = '5'.
            _filter = string.Format("[{0}] = '{1}'", column.GetName(), EscapeFilterValue(columnValue));

            if (GetLogView() != null)
            {
                GetLogView().FilterString = _filter;
            }

            FilterChanged();
        }

        /// <summary>
        /// Setting FilterString to null removes whatever filter the log view holds, not only a
        /// programmatic one.
        /// </summary>
        internal void ClearFilter()
        {
            ClearProgrammaticFilter();

            if (GetLogView() != null)
            {
                GetLogView().FilterString = null;
            }

            FilterChanged();
        }

        private void ClearProgrammaticFilter()
        {
            // clear out any previous programmatic filters
            _filter = null;
            _entityName = null;
            _locationName = null;
            _taskSequenceName = null;
            _taskName = null;
            _column = null;
            _expressionValue = null;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted filter literal; null stays
        /// null, and string.Format then renders it as empty quotes.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value?.Replace("'", "''");
        }

        public override string GetFilterString()
        {
            return _filter;
        }

        internal bool HasFilter()
        {
            // Prefers the log view's own FilterString when a view exists and otherwise uses the
            // stored text; whitespace-only counts as no filter.
            return !string.IsNullOrWhiteSpace(GetLogView() != null ? GetLogView().FilterString : _filter);
        }

        public override string Description => LocalizedStrings.TaskLogViewDescription();

        /// <summary>
        /// Always a one-element array, which holds null when no expression is active.
        /// </summary>
        public override IEnumerable<object> SelectedObjects => new object[] { activeExpression };

        public override bool OwnsObject(object itemToCheck)
        {
            return itemToCheck is TaskLogExpression;
        }

        /// <summary>
        /// Accepts only TaskLogExpression items; selecting one makes it active and raises the base
        /// column-selection event for its name.
        /// </summary>
        public override bool SelectObject(object item, string propertyToFocusOn)
        {
            if (item is TaskLogExpression)
            {
                activeExpression = item as TaskLogExpression;
                base.RaiseColumnNeedsSelected(activeExpression.GetName());
                return true;
            }
            return false;
        }

        #region Filtering

        private bool Filter_EntityName(TaskRecord arg)
        {
            return NameComparer.Satisfies(arg.EntityName, _entityName);
        }

        private bool Filter_LocationName(TaskRecord arg)
        {
            return NameComparer.Satisfies(arg.FacilityLocationName, _locationName);
        }

        private bool Filter_TaskName(TaskRecord arg)
        {
            return NameComparer.Satisfies(arg.TaskName, _taskName);
        }

        private bool Filter_TaskSequenceName(TaskRecord arg)
        {
            return NameComparer.Satisfies(arg.TaskSequenceName, _taskSequenceName);
        }

        private bool Filter_Column(TaskRecord arg)
        {
            // The expression is evaluated against the project for each record. A null result never
            // matches, and any other value is compared by its string form, e.g. 5 as "5".
            object value = arg.GetExpressionValue(_column, GetProject());

            if (value == null)
            {
                return false;
            }

            return NameComparer.Satisfies(value.ToString(), _expressionValue);
        }
        #endregion
    }
}
