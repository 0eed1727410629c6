/*
 * Presents the task state log as a filterable, exportable table and manages the facility's task
 * state log expressions through queued undoable commands. Column selection, and activation of a
 * ProcessCollection elsewhere in the UI, both raise the base column-selection event. Filters by
 * task id, state name or expression value are kept two ways: as a text FilterString for the log
 * view, and as fields that OnNeedFilteredList applies as predicates. Each filter call replaces the
 * previous one.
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
using App.Support2;
using Commands;
using Csv;
using Logs;
using PropertyGrid;

namespace App.ViewStates
{
    internal abstract class TaskStateLogView : LogViewBase<TaskStateRecord, TaskStateLog, ProcessCollection>, IDisposable
    {
        private string _filter;
        private int _taskId = -1;
        private string _stateName;
        /// <summary>
        /// Expression column and value compared by Filter_Column; FilterByExpression sets both
        /// together.
        /// </summary>
        private ProcessCollection _column;
        private string _expressionValue;

        /// <summary>
        /// The activation handler added here stays registered until Dispose calls ReleaseResources.
        /// </summary>
        public TaskStateLogView(ProjectController controller, ExperimentRunner project) : base(controller, project)
        {
            GetAppUI().AddObjectActivatedHandler(OutputItemActivated);
        }

        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void ReleaseResources(bool disposing)
        {
            if (disposing)
            {
                GetAppUI().RemoveObjectActivatedHandler(OutputItemActivated);
            }
        }

        public override IBindingList Log => GetLogsFrom(GetProject()).GetTaskStateLogs();

        public override ExportableLogBase ExportableLog => GetProject().GetFacility().GetTaskStateLogTable();

        public override LogExpressionCollection<ProcessCollection> LogExpressions =>
            GetProject().GetFacility().GetTaskStateLogExpressions();

        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().Commands.Enqueue(
                new AddItemCommand<ProcessCollection>(GetAppUI(), GetProject().GetFacility(), GetProject().GetFacility().GetTaskStateLogExpressions(), LocalizedStrings.AddTaskStateLogExpression()));
        }

        /// <summary>
        /// Removal is allowed only for an active expression owned by this view's selection context.
        /// </summary>
        public override bool CanRemoveActiveExpression => activeExpression != null && activeExpression.IsOwnedBy(SelectionContext);

        public override void RemoveActiveExpression()
        {
            if (CanRemoveActiveExpression)
            {
                GetAppUI().GetProjectContext().Commands.Enqueue(
                    new RemoveItemCommand<ProcessCollection>(GetAppUI(), GetProject().GetFacility(), GetProject().GetFacility().GetTaskStateLogExpressions(), activeExpression as ProcessCollection, LocalizedStrings.RemoveTaskStateLogExpression()));

                activeExpression = null;
            }
        }

        /// <summary>
        /// Picks the first expression whose name equals the clicked field, but only when the name
        /// is non-null and the environment owns the active object. The result is activated even
        /// when null, and a found expression raises the column-selection event.
        /// </summary>
        public override void ColumnSelected(string fieldName)
        {
            // Deselect
            activeExpression = null;

            if (fieldName != null && GetEnvironment().OwnsActiveObject())
            {
                foreach (ProcessCollection field in GetProject().GetFacility().GetTaskStateLogExpressions())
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
                // This class does not hide RaiseColumnNeedsSelected, so the call goes straight to
                // the base method.
                RaiseColumnNeedsSelected(activeExpression.GetName());
            }
        }

        void OutputItemActivated(IGridObject item)
        {
            var expression = item as ProcessCollection;
            if (expression != null)
            {
                RaiseColumnNeedsSelected(expression.GetName());
            }
        }

        protected override IEnumerable<TaskStateRecord> OnNeedFilteredList()
        {
            // A non-null base result is returned unchanged, and the local predicates are skipped.
            IEnumerable<TaskStateRecord> baseEnumerable = base.OnNeedFilteredList();
            if (baseEnumerable != null)
            {
                return baseEnumerable;
            }

            IEnumerable<TaskStateRecord> result = ((IEnumerable<TaskStateRecord>)CurrentLog()).AsEnumerable();

            // _taskId is -1 by default and after every clear, so the task id filter is applied
            // only when a task filter was set.
            if (_taskId >= 0)
            {
                result = result.Where(Filter_TaskID);
            }

            if (!string.IsNullOrWhiteSpace(_stateName))
            {
                result = result.Where(Filter_StateName);
            }

            if (_column != null)
            {
                result = result.Where(Filter_Column);
            }

            return result;
        }

        /// <summary>
        /// Exports the filtered rows as CSV, using the preferred separator, to a file the user
        /// picks. The default name joins the project name, LogNamePrefix and " Task State Log.csv".
        /// The file is opened after the using block has disposed the stream.
        /// </summary>
        internal void ExportLog()
        {
            if (GetAppUI().GetHostWindow() != null)
            {
                string saveLogFileName = GetAppUI().GetHostWindow().GetSaveFileName(FileDialogMode.Option5,
                    GetProject().Name + String.Format(" {0} Task State Log.csv", LogNamePrefix), FileFilterKind.Option0);
                if (saveLogFileName != null)
                {
                    using (Stream logStream = GetAppUI().GetHostWindow().CreateWriteStream(saveLogFileName))
                    {

                        if (logStream != null)
                        {
                            char separator = GetAppUI().GetProjectContext().GetPreferences().GetCharSeparatorCharacter();
                            CsvExporter.Write((ITypedList)CurrentLog(), OnNeedFilteredList(), logStream, separator, CsvExporter.CsvOptions.Normalized, null);
                        }
                    }

                    GetAppUI().GetHostWindow().OpenLink(saveLogFileName);
                }
            }
        }

        internal void FilterByTaskId(int taskId)
        {
            ClearProgrammaticFilter();

            _taskId = taskId;
            // The integer id needs no escaping, e.g. 42 gives [TaskId] = '42'. A negative id still
            // sets this text, but OnNeedFilteredList then applies no id predicate.
            _filter = string.Format("[TaskId] = '{0}'", taskId);

            if (GetLogView() != null)
            {
                GetLogView().FilterString = _filter;
            }

            FilterChanged();
        }

        internal void FilterByStateName(string stateName)
        {
            ClearProgrammaticFilter();

            _stateName = stateName;
            // Quotes in the name are doubled, e.g. Wait'n gives [StateName] = 'Wait''n'.
            _filter = string.Format("[StateName] = '{0}'", EscapeFilterValue(stateName));

            if (GetLogView() != null)
            {
                GetLogView().FilterString = _filter;
            }

            FilterChanged();
        }

        internal void FilterByExpression(ProcessCollection column, string columnValue)
        {
            ClearProgrammaticFilter();

            _column = column;
            _expressionValue = columnValue;
            // The column name goes in brackets unescaped; only the value is escaped.
            _filter = string.Format("[{0}] = '{1}'", column.GetName(), EscapeFilterValue(columnValue));

            if (GetLogView() != null)
            {
                GetLogView().FilterString = _filter;
            }

            FilterChanged();
        }

        /// <summary>
        /// Removes both the programmatic fields and whatever filter the log view holds.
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
            // The id is reset to -1, meaning no task filter.
            _taskId = -1;
            _stateName = null;
            _column = null;
            _expressionValue = null;
        }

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
            // Uses the view's FilterString when a view exists, otherwise the stored text;
            // whitespace-only counts as no filter.
            return !string.IsNullOrWhiteSpace(GetLogView() != null ? GetLogView().FilterString : _filter);
        }

        public override string Description => LocalizedStrings.TaskStateLogViewDescription();

        /// <summary>
        /// Always one element, which is null when no expression is active.
        /// </summary>
        public override IEnumerable<object> SelectedObjects => new object[] { activeExpression };

        public override bool OwnsObject(object itemToCheck)
        {
            // Any ProcessCollection is claimed, whoever owns it.
            return itemToCheck is ProcessCollection;
        }

        public override bool SelectObject(object item, string propertyToFocusOn)
        {
            if (item is ProcessCollection)
            {
                activeExpression = item as ProcessCollection;
                RaiseColumnNeedsSelected(activeExpression.GetName());
                return true;
            }
            return false;
        }

        #region Filtering

        /// <summary>
        /// Exact integer comparison, unlike the name filters, which go through
        /// NameComparer.Satisfies.
        /// </summary>
        private bool Filter_TaskID(TaskStateRecord arg)
        {
            return arg.TaskId == _taskId;
        }

        private bool Filter_StateName(TaskStateRecord arg)
        {
            return NameComparer.Satisfies(arg.StateName, _stateName);
        }

        private bool Filter_Column(TaskStateRecord arg)
        {
            // Evaluates the expression for each record; a null result excludes the record, and any
            // other value is compared as text.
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
