using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;

using Commands;
using AddInRegistry;
using Csv;
using App.Support2;
using App.Commands;
using App.Definitions;
using App.Elements;
using App.Drawing;
using App.Expressions2;
using App.Tables;

using IGridObject = PropertyGrid.IGridObject;
namespace App.ViewStates
{
    // Base class for document sheets that display a transporter usage log.
    internal abstract class GroupingExpressionView : LogViewBase<TransporterRideRecord, TransporterUsageLog, TransporterUsageLogExpression>, IDisposable
    {
        private string filterString;
        private string resourceNameFilter;
        private string entityNameFilter;

        /// <summary>
        /// Subscribes to current-object changes; Dispose must run to drop this subscription again.
        /// </summary>
        public GroupingExpressionView(ProjectController controller, ExperimentRunner targetPlacement) : base(controller, targetPlacement)
        {
            this.GetAppUI().A(this.OnCurrentObjectChanged);
        }

        public void Dispose()
        {
            this.DisposeManaged(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path passes true, and only that path unsubscribes.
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
            get { return GetLogsFrom(GetProject()).E(); }
        }

        public override ExportableLogBase ExportableLog
        {
            get { return GetProject().GetFacilityModel().GetTransporterUsageLog(); }
        }

        public override LogExpressionCollection<TransporterUsageLogExpression> LogExpressions
        {
            get { return GetProject().GetFacilityModel().GetExpressions(); }
        }

        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().HUX.Execute(new AddItemCommand<TransporterUsageLogExpression>(GetAppUI(), this.GetProject().GetFacilityModel(), this.GetProject().GetFacilityModel().GetExpressions(), LocalizedStrings.AddTransporterUsageLogExpression()));
        }

        public override bool CanRemoveActiveExpression
        {
            // Only an expression owned by this view's selection context may be removed.
            get { return base.activeExpression != null && base.activeExpression.IsOwnedBy(this.SelectionContext); }
        }

        /// <summary>
        /// Removal goes through the command stack so it can be undone; the active expression is
        /// cleared afterward because it is no longer in the collection.
        /// </summary>
        public override void RemoveActiveExpression()
        {
            if (this.CanRemoveActiveExpression)
            {
                GetAppUI().GetProjectContext().HUX.Execute(new RemoveItemCommand<TransporterUsageLogExpression>(GetAppUI(), this.GetProject().GetFacilityModel(), this.GetProject().GetFacilityModel().GetExpressions(), base.activeExpression as TransporterUsageLogExpression, LocalizedStrings.RemoveTransporterUsageLogExpression()));
                base.activeExpression = null;
            }
        }

        /// <summary>
        /// Clears the active expression first so a null, unknown or unmatched column leaves nothing
        /// selected. Names are matched exactly and the first match wins.
        /// </summary>
        public override void ColumnSelected(string columName)
        {
            base.activeExpression = null;
            if (columName != null)
            {
                if (GetEnvironment().P())
                {
                    foreach (var expression in this.GetProject().GetFacilityModel().GetExpressions())
                    {
                        if (expression.GetName() == columName)
                        {
                            base.activeExpression = expression;
                            break;
                        }
                    }
                }
            }
            // Runs even when nothing matched, so the property grid is cleared as well.
            this.GetAppUI().A(base.activeExpression, this.SelectionContext);
            if (base.activeExpression != null)
            {
                this.RaiseColumnNeedsSelected(base.activeExpression.GetName());
            }
        }

        private void OnCurrentObjectChanged(IGridObject newCurrent)
        {
            var current = newCurrent as TransporterUsageLogExpression;
            if (current != null)
            {
                this.RaiseColumnNeedsSelected(current.GetName());
            }
        }

        /// <summary>
        /// A filtered list from the base class takes precedence; the local name filters are applied
        /// only when the base returns null.
        /// </summary>
        protected override IEnumerable<TransporterRideRecord> OnNeedFilteredList()
        {
            var filter = base.OnNeedFilteredList();
            if (filter != null)
                return filter;

            // Evaluated lazily, so the filter fields are read when the sequence is enumerated, not
            // when it is built.
            var logs = this.CurrentLog().AsEnumerable<TransporterRideRecord>();
            if (!string.IsNullOrWhiteSpace(this.resourceNameFilter))
            {
                logs = logs.Where(x => NameComparer.a(x.ResourceName, this.resourceNameFilter));
            }
            if (!string.IsNullOrWhiteSpace(this.entityNameFilter))
            {
                logs = logs.Where(x => NameComparer.a(x.EntityName, this.entityNameFilter));
            }

            return logs;
        }

        /// <summary>
        /// Does nothing without a host window or when the save dialog is cancelled. The export
        /// holds only the rows that pass the current filter.
        /// </summary>
        internal void ExportLog()
        {
            if (GetAppUI().GetHostWindow() != null)
            {
                var filename = GetAppUI().GetHostWindow().GetSaveFileName(FileDialogMode.Option5, this.GetProject().Name + string.Format(" {0} Transporter Usage Log.csv", LogNamePrefix), FileFilterKind.Option0);
                if (filename != null)
                {
                    using (var stream = GetAppUI().GetHostWindow().CreateWriteStream(filename))
                    {
                        if (stream != null)
                        {
                            // The delimiter comes from the project context, not a fixed comma.
                            var delim = GetAppUI().GetProjectContext().A().bB();
                            CsvExporter.A(this.CurrentLog(), this.OnNeedFilteredList(), stream, delim, CsvExporter.CsvOptions.etL, null);
                        }
                    }
                    GetAppUI().GetHostWindow().OpenLink(filename);
                }
            }
        }

        /// <summary>
        /// Shows only the rides of the transporter that works as the named resource. Single quotes
        /// are doubled so the name stays inside the quoted literal; a null name gives an empty one.
        /// </summary>
        internal void FilterByResourceName(string resourceName)
        {
            this.ResetFilter();
            this.resourceNameFilter = resourceName;
            this.SetFilterString(string.Format("[ResourceName] = '{0}'", resourceName == null ? null : resourceName.Replace("'", "''")));
        }

        /// <summary>
        /// Shows only the rides of the named entity (the rider).
        /// </summary>
        internal void FilterByEntityName(string entityName)
        {
            this.ResetFilter();
            this.entityNameFilter = entityName;
            this.SetFilterString(string.Format("[EntityName] = '{0}'", entityName == null ? null : entityName.Replace("'", "''")));
        }

        /// <summary>
        /// With no grid view, the string is only kept for GetFilterString.
        /// </summary>
        private void SetFilterString(string value)
        {
            this.filterString = value;
            if (this.GetLogView() != null)
            {
                this.GetLogView().FilterString = value;
            }
            this.FilterChanged();
        }

        private void ResetFilter()
        {
            this.filterString = null;
            this.resourceNameFilter = null;
            this.entityNameFilter = null;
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

        internal bool HasFilter()
        {
            // The grid's own filter string counts first when a grid exists.
            return !string.IsNullOrWhiteSpace(this.GetLogView() != null ? this.GetLogView().FilterString : filterString);
        }

        public override string GetFilterString()
        {
            return filterString;
        }

        public override string Description
        {
            get { return LocalizedStrings.TransporterUsageLogViewDescription(); }
        }

        public override IEnumerable<object> SelectedObjects
        {
            get { return new object[] { activeExpression }; }
        }

        public override bool OwnsObject(object obj)
        {
            return obj is TransporterUsageLogExpression;
        }

        public override bool SelectObject(object obj, string pageName)
        {
            if (obj is TransporterUsageLogExpression)
            {
                activeExpression = obj as TransporterUsageLogExpression;
                this.RaiseColumnNeedsSelected(activeExpression.GetName());
                return true;
            }

            return false;
        }
    }
}
