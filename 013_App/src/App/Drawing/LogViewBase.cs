/*
 * Shared base for views that show a log of rows in a typed binding list, together with the log
 * expressions that form its columns. Subclasses supply the log, its exportable form, and adding
 * and removing of expressions. This base handles row filtering, export, export-binding changes and
 * moving the active expression left or right. Filtering comes from the IFilterableRows passed to
 * SetLogView: FilterChanged reads the filtered rows from it and passes them to every handler
 * registered with AddFilteredListChangedHandler. Until SetLogView has been called, FilterChanged
 * does nothing. Binding changes and expression moves go through the project's UndoManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace App.Drawing
{
    /// <summary>
    /// TRow is the row type. TLog is the concrete binding list of rows, which also implements
    /// ITypedList. TExpression is the expression type kept in LogExpressions.
    /// </summary>
    internal abstract class LogViewBase<TRow, TLog, TExpression> : global::App.Adapters2.IExpressionLogView, global::App.ListViews.ISelectionProvider where TRow : class where TLog : BindingList<TRow>, ITypedList where TExpression : global::ValueProviders.LogExpressionBase
    {
        protected LogViewBase(global::Commands.ProjectController aModelUi, global::AddInRegistry.ExperimentRunner aReferencePointProvider)
        {
            this.appUI = aModelUi;
            this.project = aReferencePointProvider;
        }

        /// <summary>
        /// IsPlanning calls this to compare the logs this view reads against the runner's plan
        /// logs.
        /// </summary>
        protected abstract global::App.Diagnostics.IModelLogs GetLogsFrom(global::AddInRegistry.ExperimentRunner aReferencePointProvider);

        protected abstract string LogNamePrefix { get; }

        public abstract global::App.Elements.ExportableLogBase ExportableLog { get; }

        public abstract IBindingList Log { get; }

        public abstract global::Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand { get; }

        public abstract string EmptyListNotification { get; }

        public abstract void AddExpression();

        public abstract bool CanRemoveActiveExpression { get; }

        public abstract void RemoveActiveExpression();

        public abstract global::App.Expressions2.LogExpressionCollection<TExpression> LogExpressions { get; }

        public abstract void ColumnSelected(string aColumnName);

        public void SetLogView(global::App.ListViews.IFilterableRows aLogView)
        {
            this.StoreLogView(aLogView);
        }

        public global::Commands.ProjectController AppUI
        {
            get
            {
                return this.GetAppUI();
            }
        }

        /// <summary>
        /// Returns null when Log is not a TLog.
        /// </summary>
        protected TLog CurrentLog()
        {
            return this.Log as TLog;
        }

        public virtual string GetFilterString()
        {
            return null;
        }

        protected global::Engine.ExportSettings GetEnvironment()
        {
            return this.GetAppUI().GetEngine();
        }

        public event Action<string> ColumnNeedsSelected;

        protected void RaiseColumnNeedsSelected(string aSelectedColumnName)
        {
            if (this.ColumnNeedsSelected != null)
            {
                this.ColumnNeedsSelected(aSelectedColumnName);
            }
        }

        /// <summary>
        /// Returns null when no view is attached. FilterChanged treats that as nothing to report,
        /// while an empty sequence is still passed to the handlers.
        /// </summary>
        protected virtual IEnumerable<TRow> OnNeedFilteredList()
        {
            global::App.ListViews.IFilterableRows rows = this.GetLogView();
            if (rows == null)
            {
                return null;
            }
            // The typed range variable casts each row to TRow lazily. The cast and the
            // GetFilteredRows call run only when a handler enumerates the result.
            return from TRow r in rows.GetFilteredRows()
                   select r;
        }

        public void FilterChanged()
        {
            IEnumerable<TRow> enumerable = this.OnNeedFilteredList();
            if (enumerable == null)
            {
                return;
            }
            this.RaiseFilteredListChanged(enumerable);
        }

        /// <summary>
        /// Handlers are kept in a private delegate field, so only this class can invoke them.
        /// </summary>
        public void AddFilteredListChangedHandler(Action<IEnumerable<TRow>> value)
        {
            this.filteredListChanged += value;
        }

        public void RemoveFilteredListChangedHandler(Action<IEnumerable<TRow>> value)
        {
            this.filteredListChanged -= value;
        }

        protected void RaiseFilteredListChanged(IEnumerable<TRow> filteredObjects)
        {
            if (this.filteredListChanged != null)
            {
                this.filteredListChanged(filteredObjects);
            }
        }

        public void Export()
        {
            // Plan logs are exported with the Plan reason. Every other log uses Statistics.
            global::GalteZa.Extensions.TableExportReason tableExportReason = this.IsPlanning ? global::GalteZa.Extensions.TableExportReason.Plan : global::GalteZa.Extensions.TableExportReason.Statistics;
            global::PropertyGrid.ExportResult result = null;
            try
            {
                // The status text is shown during the export and cleared at the end. The end is
                // also reached after either of the two caught exception types.
                this.ShowStatus(string.Format(global::App.Support2.LocalizedStrings.ExportingLogStatus(), this.ExportableLog.Name), global::AddInContexts.ScriptLanguage.Default);
                result = this.ExportableLog.Export(tableExportReason, null, null, null, null, null, null, null, null);
                // An export that completes but returns a message is reported as an informational
                // warning, not an error.
                if (result.Complete && this.AppUI.GetHostWindow() != null && !string.IsNullOrWhiteSpace(result.Message))
                {
                    this.AppUI.GetHostWindow().NotifyInformation(string.Format(global::App.Support2.LocalizedStrings.GridDataExportWarning(), this.ExportableLog.Name, result.Message), false);
                }
            }
            catch (global::GalteZa.DorvetecRuntimeException ex)
            {
                this.AppUI.GetHostWindow()?.NotifyError(ex.Message, false);
            }
            catch (global::GalteZa.DorvetecGridDataExporterDataNotReadyException ex2)
            {
                this.AppUI.GetHostWindow()?.NotifyError(ex2.Message, false);
            }
            // The export report is requested only when the export completed with no message. Any
            // text it returns is shown as an error.
            if (result != null && result.Complete && string.IsNullOrEmpty(result.Message))
            {
                string text = this.ExportableLog.Parent.ReportExportedTables(tableExportReason, new string[] { this.ExportableLog.Name }, null, null);
                if (!string.IsNullOrEmpty(text))
                {
                    this.AppUI.GetHostWindow()?.NotifyError(text, false);
                }
            }
            this.ShowStatus(string.Empty, global::AddInContexts.ScriptLanguage.CSharp);
        }

        protected global::Commands.ProjectController GetAppUI()
        {
            return this.appUI;
        }

        protected global::AddInRegistry.ExperimentRunner GetProject()
        {
            return this.project;
        }

        protected global::App.ListViews.IFilterableRows GetLogView()
        {
            return this.logView;
        }

        private void StoreLogView(global::App.ListViews.IFilterableRows aLogView)
        {
            this.logView = aLogView;
        }

        public bool IsPlanning
        {
            get
            {
                // True when the logs this subclass reads from the runner are the runner's plan
                // logs.
                return this.GetLogsFrom(this.GetProject()) == this.GetProject().GetPlanLogs();
            }
        }

        public void RemoveActiveExportBinding()
        {
            // The command is issued only when a binding is active.
            if (this.ExportableLog.GetActiveExportBinding() != null)
            {
                this.GetAppUI().GetProjectContext().UndoManager.Execute(new global::App.EditHelpers.BoundCommand(this.ExportableLog));
            }
        }

        public void SetActiveExportBinding(global::App.Definitions.NamedDataBinding aBinding)
        {
            // Records the current binding as the old value and aBinding as the new one. The lambda
            // activates a given binding on the log.
            this.GetAppUI().GetProjectContext().UndoManager.ChangeValue<global::App.Definitions.NamedDataBinding, global::App.Elements.ExportableLogBase>(this.ExportableLog, "active export binding", this.ExportableLog.GetActiveExportBinding(), aBinding, (global::App.Elements.ExportableLogBase log, global::App.Definitions.NamedDataBinding value) =>
            {
                log.ActivateBinding(value);
            });
        }

        public void ApplyBinding(global::ValueProviders.ImporterBase aBinding)
        {
            this.GetAppUI().GetProjectContext().UndoManager.Execute(new global::App.Edits.ExportBindingCommand(aBinding, this.ExportableLog));
        }

        public bool CanMoveActiveExpressionLeft
        {
            get
            {
                // Moving left needs an active expression owned by the current selection context
                // that is not already first in LogExpressions.
                return this.activeExpression != null && this.activeExpression.IsOwnedBy(this.SelectionContext) && this.LogExpressions.IndexOf(this.activeExpression as TExpression) != 0;
            }
        }

        public bool CanMoveActiveExpressionRight
        {
            get
            {
                return this.activeExpression != null && this.activeExpression.IsOwnedBy(this.SelectionContext) && this.activeExpression.IsOwnedBy(this.SelectionContext) && this.LogExpressions.IndexOf(this.activeExpression as TExpression) != this.LogExpressions.Count - 1;
            }
        }

        /// <summary>
        /// At most one command is executed per call, and the left case is checked first. A command
        /// that matches neither direction, or whose CanMove check fails, does nothing.
        /// </summary>
        public void MoveActiveLogExpression(global::Dorvetec.Subdermal.DorvetecCommand aCommand)
        {
            if (this.CanMoveActiveExpressionLeft && aCommand.Equals(global::Dorvetec.Subdermal.DorvetecCommand.MoveLogExpressionColumnLeft))
            {
                // The move is owned by the project's facility model, the same object
                // SelectionContext returns by default.
                this.GetAppUI().GetProjectContext().UndoManager.Execute(new global::App.Commands.MoveItemCommand<TExpression>(this.GetAppUI(), this.GetProject().GetFacilityModel(), this.LogExpressions, this.activeExpression as TExpression, global::App.Support2.LocalizedStrings.MoveLogExpressionLeft(), aCommand));
                return;
            }
            if (this.CanMoveActiveExpressionRight && aCommand.Equals(global::Dorvetec.Subdermal.DorvetecCommand.MoveLogExpressionColumnRight))
            {
                this.GetAppUI().GetProjectContext().UndoManager.Execute(new global::App.Commands.MoveItemCommand<TExpression>(this.GetAppUI(), this.GetProject().GetFacilityModel(), this.LogExpressions, this.activeExpression as TExpression, global::App.Support2.LocalizedStrings.MoveLogExpressionRight(), aCommand));
            }
        }

        private void ShowStatus(string aMessage, global::AddInContexts.ScriptLanguage profileDataType)
        {
            this.GetProject().SetStatus(aMessage, profileDataType);
        }

        public virtual string Description
        {
            get
            {
                return null;
            }
        }

        public virtual IEnumerable<object> SelectedObjects
        {
            get
            {
                return null;
            }
        }

        public virtual global::App.Model.PropertyGridContext SelectionContext
        {
            get
            {
                // Null when there is no project.
                return this.GetProject()?.GetFacilityModel();
            }
        }

        /// <summary>
        /// By default the view claims no objects and refuses selection requests. Subclasses
        /// override these.
        /// </summary>
        public virtual bool OwnsObject(object anObject)
        {
            return false;
        }

        public virtual bool SelectObject(object anObject, string aName)
        {
            return false;
        }

        private readonly global::Commands.ProjectController appUI;

        private readonly global::AddInRegistry.ExperimentRunner project;

        private Action<IEnumerable<TRow>> filteredListChanged;

        private global::App.ListViews.IFilterableRows logView;

        /// <summary>
        /// Set by subclasses. The "as TExpression" casts in this class give null when it holds
        /// another expression type.
        /// </summary>
        protected global::ValueProviders.LogExpressionBase activeExpression;
    }
}
