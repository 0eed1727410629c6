/*
 * Shows a tally observation log with user-defined expression columns, and keeps one equality
 * filter on a single expression. Choosing a column, a grid object or an object through
 * SelectObject sets activeExpression and asks the view to select that column. The filter is kept
 * in two forms: a string for the log view, and an expression and value that MatchesFilter uses
 * when the base class gives no filtered list. ExportCsv writes that same filtered list. The
 * constructor hooks OnCurrentObjectChanged, and Dispose is where it is unhooked.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;

using Commands;
using AddInRegistry;
using Logs;
using Csv;
using App.Support2;
using App.Commands;
using App.Elements;
using App.Experimentation;
using App.Drawing;
using App.Expressions2;

using IGridObject = PropertyGrid.IGridObject;
namespace App.ViewStates
{
    // Base class for document sheets that display a tally observation log.
    internal abstract class ExpressionLogViewBase : LogViewBase<TallyObservationRecord, TallyObservationLog, TallyObservationLogExpression>, IDisposable
    {
        /// <summary>
        /// Filter text given to the log view and returned by GetFilterString.
        /// </summary>
        private string filterString;
        /// <summary>
        /// Expression whose value each record is tested against; null means no filter is applied.
        /// </summary>
        private TallyObservationLogExpression filterExpression;
        /// <summary>
        /// Value a record's expression must match; it may be null.
        /// </summary>
        private string filterValue;

        public ExpressionLogViewBase(ProjectController controller, ExperimentRunner targetPlacement) : base(controller, targetPlacement)
        {
            // This registration is paired with the call in DisposeManaged, so every sheet should
            // be disposed.
            this.GetAppUI().A(this.OnCurrentObjectChanged);
        }
        

        public void Dispose()
        {
            this.DisposeManaged(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false, nothing is done.
        /// </summary>
        protected virtual void DisposeManaged(bool disposing)
        {
            if (disposing)
            {
                this.GetAppUI().a(this.OnCurrentObjectChanged);
            }
        }

        public override IBindingList Log
        {
            get { return GetLogsFrom(GetProject()).F(); }
        }

        public override ExportableLogBase ExportableLog
        {
            get { return GetProject().GetFacilityModel().GetTallyObservationLog(); }
        }

        public override LogExpressionCollection<TallyObservationLogExpression> LogExpressions
        {
            get { return GetProject().GetFacilityModel().GetTallyObservationLogExpressions(); }
        }

        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().HUX.Execute(new AddItemCommand<TallyObservationLogExpression>(GetAppUI(), this.GetProject().GetFacilityModel(), this.GetProject().GetFacilityModel().GetTallyObservationLogExpressions(), LocalizedStrings.AddTallyObservationLogExpression()));
        }

        public override bool CanRemoveActiveExpression
        {
            // Only an expression owned by the current SelectionContext can be removed.
            get { return base.activeExpression != null && base.activeExpression.IsOwnedBy(this.SelectionContext); }
        }

        public override void RemoveActiveExpression()
        {
            if (this.CanRemoveActiveExpression)
            {
                // Removal runs as a RemoveItemCommand through the project context. The selection
                // is then cleared so the removed expression does not stay active.
                GetAppUI().GetProjectContext().HUX.Execute(new RemoveItemCommand<TallyObservationLogExpression>(GetAppUI(), this.GetProject().GetFacilityModel(), this.GetProject().GetFacilityModel().GetTallyObservationLogExpressions(), base.activeExpression as TallyObservationLogExpression, LocalizedStrings.RemoveTallyObservationLogExpression()));
                base.activeExpression = null;
            }
        }

        public override void ColumnSelected(string columName)
        {
            // Clearing first means a null name, GetEnvironment().P() returning false, or no
            // matching name all leave no active expression.
            base.activeExpression = null; 
            if (columName != null)
            {
                if(GetEnvironment().P())
                {
                    foreach (var expression in this.GetProject().GetFacilityModel().GetTallyObservationLogExpressions())
                    {
                        // The first expression with that exact name wins.
                        if (expression.GetName() == columName)
                        {
                            base.activeExpression = expression;
                            break;
                        }
                    }
                }
            }
            // Called even when nothing matched, so a null active expression is passed on as well.
            this.GetAppUI().A(base.activeExpression, this.SelectionContext);
            if (base.activeExpression != null)
            {
                this.RaiseColumnNeedsSelected(base.activeExpression.GetName());
            }
        }

        private void OnCurrentObjectChanged(IGridObject newCurrent)
        {
            // Only expression objects move the column selection; any other current object is
            // ignored.
            var current = newCurrent as TallyObservationLogExpression;
            if (current != null)
            {
                this.RaiseColumnNeedsSelected(current.GetName());
            }
        }

        protected override IEnumerable<TallyObservationRecord> OnNeedFilteredList()
        {
            // A list from the base class takes precedence over this class's own filter.
            var filter = base.OnNeedFilteredList();
            if (filter != null)
                return filter;
            
            var logs = this.CurrentLog().AsEnumerable<TallyObservationRecord>();
            if (this.filterExpression != null)
            {
                // Where is lazy, so filterExpression and filterValue are read when the result is
                // enumerated, not when this method returns.
                logs = logs.Where(x => MatchesFilter(x));
            }

            return logs;
        }

        internal void ExportCsv()
        {
            if (GetAppUI().GetHostWindow() != null)
            {
                // The suggested file name joins the project name, the prefix and a suffix: project
                // "Plant" with prefix "Daily" gives "Plant Daily Tally Observation Log.csv". A
                // null file name ends the export.
                var filename = GetAppUI().GetHostWindow().GetSaveFileName(FileDialogMode.Option5, this.GetProject().Name + string.Format(" {0} Tally Observation Log.csv", LogNamePrefix), FileFilterKind.Option0);
                if (filename != null)
                {
                    using (var stream = GetAppUI().GetHostWindow().CreateWriteStream(filename))
                    {
                        if (stream != null)
                        {
                            var delim = GetAppUI().GetProjectContext().A().bB();
                            // The same filtered list that the view shows is exported, using the
                            // delimiter from the project context.
                            CsvExporter.A(this.CurrentLog(), this.OnNeedFilteredList(), stream, delim, CsvExporter.CsvOptions.etL, null);
                        }
                    }
                    GetAppUI().GetHostWindow().OpenLink(filename);
                }
            }
        }

        internal void SetFilter(TallyObservationLogExpression expression, string value)
        {
            // Any previous filter is cleared first, because only one filter is kept at a time. The
            // expression must not be null, since its name is read below.
            this.ResetFilter();

            this.filterExpression = expression;
            this.filterValue = value;
            // Single quotes in the value are doubled: column Shift with value O'Neil gives [Shift]
            // = 'O''Neil'. A null value gives [Shift] = ''.
            filterString = string.Format("[{0}] = '{1}'", expression.GetName(), value == null ? null : value.Replace("'", "''"));
            // Without a log view the string is still kept, so GetFilterString and HasFilter report
            // it.
            if (this.GetLogView() != null)
            {
                this.GetLogView().FilterString = filterString;
            }
            this.FilterChanged();
        }

        internal void ClearFilter()
        {
            this.ResetFilter();
            if (this.GetLogView() != null)
            {
                this.GetLogView().FilterString = null;
            }

            FilterChanged();
        }

        private void ResetFilter()
        {
            this.filterString = null;
            this.filterExpression = null;
            filterValue = null;
        }

        public override string GetFilterString()
        {
            return filterString;
        }

        internal bool HasFilter()
        {
            // When a view exists, its own FilterString decides, so a filter string set on the view
            // by other means also counts.
            return !string.IsNullOrWhiteSpace(this.GetLogView() != null ? this.GetLogView().FilterString : filterString);
        }

        public override string Description
        {
            get { return LocalizedStrings.TallyObservationLogViewDescription(); }
        }

        public override IEnumerable<object> SelectedObjects
        {
            // Always a one-element array, whose element is null when no expression is active.
            get { return new object[] { activeExpression }; }
        }

        public override bool OwnsObject(object obj)
        {
            return obj is TallyObservationLogExpression;
        }

        public override bool SelectObject(object obj, string pageName)
        {
            if (obj is TallyObservationLogExpression)
            {
                activeExpression = obj as TallyObservationLogExpression;
                // Selecting the object also asks the view to select its column.
                this.RaiseColumnNeedsSelected(activeExpression.GetName());
                return true;
            }

            return false;
        }

        bool MatchesFilter(TallyObservationRecord log)
        {
            // Records whose expression value is null never match, whatever the filter value.
            var value = log.GetExpressionValue(filterExpression, GetProject());
            if (value == null)
            {
                return false;
            }

            // This is how DevExpress creates the filter expressions, and it cannot be easily changed.
            return NameComparer.a(value.ToString(), this.filterValue);
        }
    }
}
