/*
 * Provides the constraint-log grid. Its records come from the project's facility model, and
 * expression columns can be added, removed and selected. Filtering is held twice: as a display
 * string for the log view and as fields that OnNeedFilteredList applies with LINQ, and each Filter
 * method resets both before setting one criterion. ExportLog writes the current and filtered log
 * to a CSV file and opens it. The handler passed to A in the constructor is passed to a on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using App.Commands;
using App.Elements;
using App.Experimentation;
using App.Expressions2;
using App.Support2;
using Csv;
using AddInRegistry;
using App.FunctionBases;
using PropertyGrid;
using ConstraintLogViewBase = App.Drawing.LogViewBase<App.FunctionBases.ConstraintRecord, Logs.ConstraintLogList, App.Experimentation.ConstraintLogExpression>;

namespace Commands
{
    internal abstract class ConstraintLogGrid : ConstraintLogViewBase, IDisposable
    {
        private ConstraintLogExpression filterExpression;
        private String filterValue;
        private String filterString;
        private String entityFilter;
        private String constraintFilter;

        public ConstraintLogGrid( ProjectController context, ExperimentRunner options ) : base( context, options )
        {
            this.GetAppUI().A(this.OnGridObjectChanged);
        }

        public void Dispose()
        {
            this.ReleaseResources(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Only the disposing path passes the handler to a; with false, nothing is released.
        /// </summary>
        protected virtual void ReleaseResources(Boolean arg)
        {
            if (arg)
            {
                this.GetAppUI().a(this.OnGridObjectChanged);
            }
        }

        public override IBindingList Log => this.GetLogsFrom( this.GetProject() ).d();
        public override ExportableLogBase ExportableLog => this.GetProject().GetFacilityModel().GetConstraintLog();
        
        public override LogExpressionCollection<ConstraintLogExpression> LogExpressions => this.GetProject().GetFacilityModel().GetConstraintExpressions();

        /// <summary>
        /// Builds an add command over the facility model's expression collection and passes it to
        /// HUX.Execute rather than changing the collection directly.
        /// </summary>
        public override void AddExpression() => this.GetAppUI().g()
            .HUX.Execute(new AddItemCommand<ConstraintLogExpression>(this.GetAppUI(), this.GetProject().GetFacilityModel(), this.GetProject().GetFacilityModel().GetConstraintExpressions() , LocalizedStrings.AddConstraintLogExpression()));

        /// <summary>
        /// False when nothing is selected or when the selected expression is not owned by the
        /// current selection context.
        /// </summary>
        public override Boolean CanRemoveActiveExpression => this.activeExpression != null && this.activeExpression.IsOwnedBy(this.SelectionContext);

        public override void RemoveActiveExpression()
        {
            if (this.CanRemoveActiveExpression)
            {
                this.GetAppUI().g()
                    .HUX.Execute(new RemoveItemCommand<ConstraintLogExpression>(this.GetAppUI(), this.GetProject().GetFacilityModel(), this.GetProject().GetFacilityModel().GetConstraintExpressions(), this.activeExpression as ConstraintLogExpression, LocalizedStrings.RemoveConstraintLogExpression()));
                // Cleared after the remove command is issued, so the grid no longer refers to the
                // removed expression.
                this.activeExpression = null;
            }
        }

        /// <summary>
        /// Clears the selection first, then takes the first expression whose name equals the
        /// column, searching only when the name is non-null and P reports true. The result,
        /// possibly null, is always passed to A, while the column selection event fires only when a
        /// match was found.
        /// </summary>
        public override void ColumnSelected(String columnName)
        {
            this.activeExpression = null;
            if (columnName != null && this.GetEnvironment().P())
            {
                foreach (var expression in this.GetProject().GetFacilityModel().GetConstraintExpressions())
                {
                    if (expression.GetName() == columnName)
                    {
                        this.activeExpression = expression;
                        break;
                    }
                }
            }
            this.GetAppUI().A(this.activeExpression, this.SelectionContext, default(Boolean?));
            if (this.activeExpression != null)
            {
                this.RaiseColumnNeedsSelected(this.activeExpression.GetName());
            }
        }

        private void OnGridObjectChanged(IGridObject expression)
        {
            if (expression is ConstraintLogExpression expressionLog)
            {
                this.RaiseColumnNeedsSelected(expressionLog.GetName());
            }
        }

        /// <summary>
        /// A non-null list from the base class wins outright. Otherwise the log is narrowed by
        /// whichever criteria are set; since each Filter method resets the others, normally at most
        /// one applies. Where is deferred, so the lambdas read the filter fields when the result is
        /// enumerated, not when this method returns.
        /// </summary>
        protected override IEnumerable<ConstraintRecord> OnNeedFilteredList()
        {
            var callback = base.OnNeedFilteredList();
            if (callback != null)
            {
                return callback;
            }

            IEnumerable<ConstraintRecord> items = this.CurrentLog();

            if (!String.IsNullOrWhiteSpace(this.entityFilter))
            {
                items = items.Where(x => NameComparer.a(x.EntityName, this.entityFilter));
            }

            if (!String.IsNullOrWhiteSpace(this.constraintFilter))
            {
                items = items.Where(x => NameComparer.a(x.ConstraintItem, this.constraintFilter));
            }

            if (this.filterExpression != null)
            {
                items = items.Where(x =>
                {
                    var value = x.GetExpressionValue(this.filterExpression, this.GetProject());
                    // Records with no value for the filter column never match.
                    if (value == null)
                    {
                        return false;
                    }
                    return NameComparer.a(value.ToString(), this.filterValue);
                });
            }

            return items;
        }

        /// <summary>
        /// Does nothing when A returns null. The suggested name joins the project name and the
        /// prefix; for example, project Plant with prefix Daily gives "Plant Daily Constraint
        /// Log.csv". A null result from the dialog skips the export.
        /// </summary>
        internal void ExportLog()
        {
            if (this.GetAppUI().A() != null)
            {
                var result = this.GetAppUI().A().GetSaveFileName(FileDialogMode.Option5, this.GetProject().Name + String.Format(" {0} Constraint Log.csv", this.LogNamePrefix), FileFilterKind.Option0);
                if (result != null)
                {
                    using (var stream = this.GetAppUI().A().CreateWriteStream(result))
                    {
                        if (stream != null)
                        {
                            char valueSeperator = this.GetAppUI().g().A().bB();
                            CsvExporter.A(this.CurrentLog(), this.OnNeedFilteredList(), stream, valueSeperator, CsvExporter.CsvOptions.IncludeHeaders, null);
                        }
                    }
                    // Runs after the using block has disposed the stream, and also when the stream
                    // could not be created.
                    this.GetAppUI().A().OpenLink(result);
                }
            }
        }

        /// <summary>
        /// Resets every criterion first, so filters never combine; value Max gives the display
        /// string [ConstraintItem] = 'Max'. The log view is updated only if one exists, but
        /// FilterChanged runs either way.
        /// </summary>
        internal void FilterByConstraint(String value)
        {
            this.ResetFilter();
            this.constraintFilter = value;
            this.filterString = String.Format("[ConstraintItem] = '{0}'", value);
            if (this.GetLogView() != null)
            {
                this.GetLogView().FilterString = this.filterString;
            }
            this.FilterChanged();
        }

        /// <summary>
        /// Follows the same pattern as FilterByConstraint, keyed on the entity name column.
        /// </summary>
        internal void FilterByEntity(String value)
        {
            this.ResetFilter();
            this.entityFilter = value;
            this.filterString = String.Format("[EntityName] = '{0}'", value);
            if (this.GetLogView() != null)
            {
                this.GetLogView().FilterString = this.filterString;
            }
            this.FilterChanged();
        }

        /// <summary>
        /// Column Cost with value 10 gives [Cost] = '10', while records are matched on the
        /// expression's computed value rather than on the string.
        /// </summary>
        internal void FilterByExpression(ConstraintLogExpression column, String value)
        {
            this.ResetFilter();
            this.filterExpression = column;
            this.filterValue = value;
            this.filterString = String.Format("[{0}] = '{1}'", column.GetName(), value);
            if (this.GetLogView() != null)
            {
                this.GetLogView().FilterString = this.filterString;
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
            this.FilterChanged();
        }
        private void ResetFilter()
        {
            this.filterString = null;
            this.entityFilter = null;
            this.constraintFilter = null;
            this.filterExpression = null;
            this.filterValue = null;
        }
        public override String GetFilterString() => this.filterString;
        /// <summary>
        /// Prefers the log view's string when a view exists, so a FilterString set there counts
        /// even if this class never set it; whitespace-only counts as no filter.
        /// </summary>
        internal Boolean HasFilter()
        {
            var value = this.GetLogView() != null ? this.GetLogView().FilterString : this.filterString;
            return !String.IsNullOrWhiteSpace(value);
        }

        public override String Description => LocalizedStrings.ConstraintLogViewDescription();
        /// <summary>
        /// Holds one element even when nothing is selected, in which case that element is null.
        /// </summary>
        public override IEnumerable<Object> SelectedObjects => new List<Object> {this.activeExpression };
        /// <summary>
        /// Claims every constraint log expression, whichever selection context owns it.
        /// </summary>
        public override Boolean OwnsObject(Object instance) => instance is ConstraintLogExpression;
        /// <summary>
        /// Other objects return false and leave the selection untouched; the column identifier is
        /// not used.
        /// </summary>
        public override Boolean SelectObject(Object instance, String columnIdentifier)
        {
            if (instance is ConstraintLogExpression column)
            {
                this.activeExpression = column;
                this.RaiseColumnNeedsSelected(this.activeExpression.GetName());
                return true;
            }
            return false;
        }
    }
}
