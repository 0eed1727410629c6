using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using AddInRegistry;
using App.Commands;
using App.Drawing;
using App.Elements;
using App.Expressions2;
using App.Model;
using App.Experimentation;
using App.Support2;
using Commands;
using Csv;
using Logs;
using PropertyGrid;

namespace App.ResourceLogs
{
    /// <summary>
    /// Material usage log view, for the interactive run's results or the plan's. It subscribes to
    /// grid selection on construction, so it must be disposed to unsubscribe.
    /// </summary>
    internal abstract class MaterialUsageLogView : LogViewBase<MaterialUsageRecord, MaterialUsageLog, MaterialUsageExpression>, IDisposable
    {
        protected MaterialUsageLogView(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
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

        public override IBindingList Log => GetLogsFrom(GetProject()).f();

        public override ExportableLogBase ExportableLog => GetProject().GetFacilityModel().GetMaterialUsageLog();

        public override LogExpressionCollection<MaterialUsageExpression> LogExpressions => GetProject().GetFacilityModel().GetMaterialUsageLogExpressions();

        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().HUX.Execute(new AddItemCommand<MaterialUsageExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetMaterialUsageLogExpressions(), LocalizedStrings.AddMaterialUsageLogExpression()));
        }

        /// <summary>
        /// Only an expression owned by this view's selection context may be removed.
        /// </summary>
        public override bool CanRemoveActiveExpression => activeExpression != null && activeExpression.IsOwnedBy(SelectionContext);

        public override void RemoveActiveExpression()
        {
            if (CanRemoveActiveExpression)
            {
                GetAppUI().GetProjectContext().HUX.Execute(new RemoveItemCommand<MaterialUsageExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetMaterialUsageLogExpressions(), activeExpression as MaterialUsageExpression, LocalizedStrings.RemoveMaterialUsageLogExpression()));
                activeExpression = null;
            }
        }

        public override void ColumnSelected(string columnName)
        {
            // Cleared first, so a column with no matching expression leaves nothing selected.
            activeExpression = null;
            if (columnName != null && GetEnvironment().IsSelected())
            {
                foreach (MaterialUsageExpression expression in GetProject().GetFacilityModel().GetMaterialUsageLogExpressions())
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
            if (item is MaterialUsageExpression expression)
            {
                RaiseColumnNeedsSelected(expression.GetName());
            }
        }

        /// <summary>
        /// Writes the rows to a CSV file the user picks, then opens it; nothing
        /// happens when the save dialog is cancelled.
        /// </summary>
        internal void ExportLog()
        {
            if (GetAppUI().GetHostWindow() != null)
            {
                string fileName = GetAppUI().GetHostWindow().GetSaveFileName(FileDialogMode.Option5, GetProject().Name + string.Format(" {0} Material Usage Log.csv", LogNamePrefix), FileFilterKind.Option0);
                if (fileName != null)
                {
                    using (Stream stream = GetAppUI().GetHostWindow().CreateWriteStream(fileName))
                    {
                        if (stream != null)
                        {
                            char separator = GetAppUI().GetProjectContext().GetPreferences().GetCharSeparatorCharacter();
                            CsvExporter.Write(CurrentLog(), OnNeedFilteredList() ?? CurrentLog(), stream, separator, CsvExporter.CsvOptions.IncludeHeaders, null);
                        }
                    }
                    GetAppUI().GetHostWindow().OpenLink(fileName);
                }
            }
        }

        /// <summary>
        /// Clears the filter the user set in the view's grid.
        /// </summary>
        internal void ClearFilter()
        {
            if (GetLogView() != null)
            {
                GetLogView().FilterString = null;
            }
            FilterChanged();
        }

        internal bool HasFilter()
        {
            return !string.IsNullOrWhiteSpace(GetLogView()?.FilterString);
        }

        public override string Description => LocalizedStrings.MaterialUsageLogViewDescription();

        public override IEnumerable<object> SelectedObjects => new List<object> { activeExpression };

        public override bool OwnsObject(object instance) => instance is MaterialUsageExpression;

        public override bool SelectObject(object instance, string columnName)
        {
            if (instance is MaterialUsageExpression expression)
            {
                activeExpression = expression;
                RaiseColumnNeedsSelected(expression.GetName());
                return true;
            }
            return false;
        }
    }
}
