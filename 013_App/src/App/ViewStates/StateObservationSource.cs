using System;
using System.Collections.Generic;
using System.ComponentModel;
using AddInRegistry;
using App.Commands;
using App.Drawing;
using App.Elements;
using App.Expressions2;
using App.Model;
using App.Experimentation;
using App.Support2;
using Commands;
using Logs;
using PropertyGrid;

namespace App.ViewStates
{
    /// <summary>
    /// State observation log view, for the interactive run's results or the plan's. It subscribes
    /// to grid selection on construction, so it must be disposed to unsubscribe.
    /// </summary>
    internal abstract class StateObservationSource : LogViewBase<StateRecord, StateLog, StateObservationLogExpression>, IDisposable
    {
        protected StateObservationSource(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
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

        public override IBindingList Log => GetLogsFrom(GetProject()).StateObservationLog();

        public override ExportableLogBase ExportableLog => GetProject().GetFacilityModel().GetStateObservationLog();

        public override LogExpressionCollection<StateObservationLogExpression> LogExpressions => GetProject().GetFacilityModel().GetStateObservationLogExpressions();

        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().HUX.Execute(new AddItemCommand<StateObservationLogExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetStateObservationLogExpressions(), LocalizedStrings.AddStateObservationLogExpression()));
        }

        /// <summary>
        /// Only an expression owned by this view's selection context may be removed.
        /// </summary>
        public override bool CanRemoveActiveExpression => activeExpression != null && activeExpression.IsOwnedBy(SelectionContext);

        public override void RemoveActiveExpression()
        {
            if (CanRemoveActiveExpression)
            {
                GetAppUI().GetProjectContext().HUX.Execute(new RemoveItemCommand<StateObservationLogExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetStateObservationLogExpressions(), activeExpression as StateObservationLogExpression, LocalizedStrings.RemoveStateObservationLogExpression()));
                activeExpression = null;
            }
        }

        public override void ColumnSelected(string columnName)
        {
            // Cleared first, so a column with no matching expression leaves nothing selected.
            activeExpression = null;
            if (columnName != null && GetEnvironment().IsSelected())
            {
                foreach (StateObservationLogExpression expression in GetProject().GetFacilityModel().GetStateObservationLogExpressions())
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
            if (item is StateObservationLogExpression expression)
            {
                RaiseColumnNeedsSelected(expression.GetName());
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

        public override string Description => LocalizedStrings.StateObservationLogViewDescription;

        public override IEnumerable<object> SelectedObjects => new List<object> { activeExpression };

        public override bool OwnsObject(object instance) => instance is StateObservationLogExpression;

        public override bool SelectObject(object instance, string columnName)
        {
            if (instance is StateObservationLogExpression expression)
            {
                activeExpression = expression;
                RaiseColumnNeedsSelected(expression.GetName());
                return true;
            }
            return false;
        }
    }
}
