using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using AddInRegistry;
using App.Bindings;
using App.Commands;
using App.Drawing;
using App.Elements;
using App.Expressions2;
using App.Model;
using App.Properties;
using App.Support2;
using Commands;
using Csv;
using Logs;
using PropertyGrid;

namespace App.ResourceLogs
{
    /// <summary>
    /// Resource capacity log view, for the interactive run's results or the plan's. It can be
    /// filtered by resource name; it subscribes to grid selection on construction, so it must be
    /// disposed to unsubscribe.
    /// </summary>
    internal abstract class ResourceCapacitySource : LogViewBase<ResourceCapacityRecord, ResourceCapacityLog, CapacityLogExpression>, IDisposable
    {
        private string filterString;
        private string resourceNameFilter;

        protected ResourceCapacitySource(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
        {
            GetAppUI().AddSelectionChanged(OnObjectSelected);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                GetAppUI().RemoveSelectionChanged(OnObjectSelected);
            }
        }

        public override IBindingList Log => GetLogsFrom(GetProject()).ResourceCapacityLog();

        public override ExportableLogBase ExportableLog => GetProject().GetFacilityModel().GetResourceCapacityLog();

        public override LogExpressionCollection<CapacityLogExpression> LogExpressions => GetProject().GetFacilityModel().GetCapacityLogs();

        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().HUX.Execute(new AddItemCommand<CapacityLogExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetCapacityLogs(), LocalizedStrings.AddResourceCapacityLogExpression()));
        }

        /// <summary>
        /// Only an expression owned by this view's selection context may be removed.
        /// </summary>
        public override bool CanRemoveActiveExpression => activeExpression != null && activeExpression.IsOwnedBy(SelectionContext);

        public override void RemoveActiveExpression()
        {
            if (CanRemoveActiveExpression)
            {
                GetAppUI().GetProjectContext().HUX.Execute(new RemoveItemCommand<CapacityLogExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetCapacityLogs(), activeExpression as CapacityLogExpression, LocalizedStrings.RemoveResourceCapacityLogExpression()));
                activeExpression = null;
            }
        }

        public override void ColumnSelected(string columnName)
        {
            // Cleared first, so a column with no matching expression leaves nothing selected.
            activeExpression = null;
            if (columnName != null && GetEnvironment().IsSelected())
            {
                foreach (CapacityLogExpression expression in GetProject().GetFacilityModel().GetCapacityLogs())
                {
                    if (expression.GetName() == columnName)
                    {
                        activeExpression = expression;
                        break;
                    }
                }
            }
            GetAppUI().Select(activeExpression, SelectionContext, null);
            if (activeExpression != null)
            {
                RaiseColumnNeedsSelected(activeExpression.GetName());
            }
        }

        private void OnObjectSelected(IGridObject item)
        {
            if (item is CapacityLogExpression expression)
            {
                RaiseColumnNeedsSelected(expression.GetName());
            }
        }

        /// <summary>
        /// A filtered list from the base class takes precedence; the resource name filter applies
        /// only when it returns null.
        /// </summary>
        protected override IEnumerable<ResourceCapacityRecord> OnNeedFilteredList()
        {
            IEnumerable<ResourceCapacityRecord> filtered = base.OnNeedFilteredList();
            if (filtered != null)
            {
                return filtered;
            }
            IEnumerable<ResourceCapacityRecord> records = CurrentLog().AsEnumerable<ResourceCapacityRecord>();
            if (!string.IsNullOrWhiteSpace(resourceNameFilter))
            {
                records = records.Where(record => NameComparer.a(record.ResourceName, resourceNameFilter));
            }
            return records;
        }

        internal void FilterByResourceName(string resourceName)
        {
            resourceNameFilter = resourceName;
            // Single quotes are doubled so the name stays inside the quoted literal.
            filterString = $"[ResourceName] = '{resourceName?.Replace("'", "''")}'";
            if (GetLogView() != null)
            {
                GetLogView().FilterString = filterString;
            }
            FilterChanged();
        }

        internal void ClearFilter()
        {
            resourceNameFilter = null;
            filterString = null;
            if (GetLogView() != null)
            {
                GetLogView().FilterString = null;
            }
            FilterChanged();
        }

        /// <summary>
        /// The live view's filter, which the user may have changed in the grid, is preferred over
        /// the one set here.
        /// </summary>
        internal bool HasActiveFilter()
        {
            var value = GetLogView() != null ? GetLogView().FilterString : filterString;
            return !string.IsNullOrWhiteSpace(value);
        }

        public override string GetFilterString() => filterString;

        /// <summary>
        /// Writes the rows passing the filter to a CSV file the user picks, then opens it; nothing
        /// happens when the save dialog is cancelled.
        /// </summary>
        internal void ExportLog()
        {
            if (GetAppUI().GetHostWindow() != null)
            {
                string fileName = GetAppUI().GetHostWindow().GetSaveFileName(FileDialogMode.Option5, GetProject().Name + string.Format(" {0} Resource Capacity Log.csv", LogNamePrefix), FileFilterKind.Option0);
                if (fileName != null)
                {
                    using (Stream stream = GetAppUI().GetHostWindow().CreateWriteStream(fileName))
                    {
                        if (stream != null)
                        {
                            char separator = GetAppUI().GetProjectContext().GetPreferences().GetCharSeparatorCharacter();
                            CsvExporter.Write(CurrentLog(), OnNeedFilteredList(), stream, separator, CsvExporter.CsvOptions.IncludeHeaders, null);
                        }
                    }
                    GetAppUI().GetHostWindow().OpenLink(fileName);
                }
            }
        }

        public override IEnumerable<object> SelectedObjects => new List<object> { activeExpression };

        public override bool OwnsObject(object instance) => instance is CapacityLogExpression;

        public override bool SelectObject(object instance, string columnName)
        {
            if (instance is CapacityLogExpression expression)
            {
                activeExpression = expression;
                RaiseColumnNeedsSelected(expression.GetName());
                return true;
            }
            return false;
        }
    }
}
