/*
 * Two Gantt presenters built on ResourceGanttBase show experiment results: one reads the writer
 * from runner.ResultsWriter() and follows the interactive log views, the other reads
 * runner.PlanResultsWriter() and follows the planning log views. Each presenter runs the base
 * wiring and then subscribes AddConstraintRecords to the filtered-list-changed notification of up
 * to seven log views held on doubleClickHandlers. The matching unwire method runs the base
 * unwiring and then removes the same handlers from the same views. Both Create factories pass a
 * null view manager.
 */
using System;
using System.Collections.Generic;
using AddInRegistry;
using App.Bindings;
using App.Definitions;
using App.Drawing;
using App.Elements;
using App.Elements2;
using App.Experimentation;
using App.FunctionBases;
using App.ListViews;
using App.Model;
using App.Properties;
using App.Support2;
using App.Tables;
using Commands;
using Logs;
using Dorvetec.Subdermal;

namespace AgentModel
{
    /// <summary>
    /// Gantt presenter for the results that runner.ResultsWriter() supplies. It reports
    /// IsInteractive as true and listens only to the Interactive* log views on doubleClickHandlers.
    /// </summary>
    internal class InteractiveResultsPresenter : ResourceGanttBase
    {
        /// <summary>
        /// runner is dereferenced in the base-constructor argument list, so a null runner throws
        /// before any base code runs.
        /// </summary>
        internal InteractiveResultsPresenter(ExperimentRunner runner, ProjectController controller, ModelViewManager viewManager) : base(runner, runner.ResultsWriter(), controller, viewManager)
        {
        }

        /// <summary>
        /// Leaves the view manager null. Callers that need one must use the internal three-argument
        /// constructor.
        /// </summary>
        public static InteractiveResultsPresenter Create(ExperimentRunner runner, ProjectController controller) => new InteractiveResultsPresenter(runner, controller, null);

        public override DorvetecCommand LabelUpdateCommand => DorvetecCommand.InteractiveResultsStatus;

        public override string EmptyNotificationText => LocalizedStrings.InteractiveGanttViewEmptyNotification();

        internal override bool IsInteractive => true;

        /// <summary>
        /// Returns true only when the runner is in ExperimentRunner.RunMode.InteractiveMode. For
        /// every other run mode, an interrupted run does not force a reload from this presenter.
        /// </summary>
        protected override bool ForceReloadWhenRunInterrupted(ExperimentRunner runner)
        {
            return runner.GetRunMode() == ExperimentRunner.RunMode.InteractiveMode;
        }

        /// <summary>
        /// The base wiring runs first, so base subscriptions exist even when doubleClickHandlers is
        /// null and the method returns early. Each view that is present gets its own typed
        /// delegate. The Action&lt;IEnumerable&lt;T&gt;&gt; type fixes the record type that
        /// AddConstraintRecords receives from that view.
        /// </summary>
        protected override void WireToModelEvents()
        {
            base.WireToModelEvents();
            // Without this guard, every property read below would throw when no double-click
            // handler set is attached.
            if (doubleClickHandlers == null)
                return;
            // The property is cast to the concrete LogViewBase with the record, log and expression
            // types for this view, which exposes AddFilteredListChangedHandler for that record
            // type. The six checks below follow the same pattern.
            if (doubleClickHandlers.InteractiveResourceUsageLogView != null)
                ((LogViewBase<ResourceUsageRecord, ResourceUsageLog, ResourceUsageLogExpression>)doubleClickHandlers.InteractiveResourceUsageLogView).AddFilteredListChangedHandler(new Action<IEnumerable<ResourceUsageRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveResourceStateLogView != null)
                ((LogViewBase<IResourceStateRecordImpl, ResourceStateLog, ResourceStateLogExpression>)doubleClickHandlers.InteractiveResourceStateLogView).AddFilteredListChangedHandler(new Action<IEnumerable<IResourceStateRecordImpl>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveResourceCapacityLogView != null)
                ((LogViewBase<ResourceCapacityRecord, ResourceCapacityLog, CapacityLogExpression>)doubleClickHandlers.InteractiveResourceCapacityLogView).AddFilteredListChangedHandler(new Action<IEnumerable<ResourceCapacityRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveConstraintLogView != null)
                ((LogViewBase<ConstraintRecord, ConstraintLogList, ConstraintLogExpression>)doubleClickHandlers.InteractiveConstraintLogView).AddFilteredListChangedHandler(new Action<IEnumerable<ConstraintRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveTaskLogView != null)
                ((LogViewBase<TaskRecord, TaskLog, TaskLogExpression>)doubleClickHandlers.InteractiveTaskLogView).AddFilteredListChangedHandler(new Action<IEnumerable<TaskRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveTransporterUsageLogView != null)
                ((LogViewBase<TransporterRideRecord, TransporterUsageLog, TransporterUsageLogExpression>)doubleClickHandlers.InteractiveTransporterUsageLogView).AddFilteredListChangedHandler(new Action<IEnumerable<TransporterRideRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveStateObservationLogView != null)
                ((LogViewBase<StateRecord, StateLog, StateObservationLogExpression>)doubleClickHandlers.InteractiveStateObservationLogView).AddFilteredListChangedHandler(new Action<IEnumerable<StateRecord>>(AddConstraintRecords));
        }

        /// <summary>
        /// Mirrors WireToModelEvents: base first, then the same seven Interactive* views in the
        /// same order. A view added to the wiring needs a matching removal here, or its handler
        /// stays attached after unwiring.
        /// </summary>
        protected override void UnwireFromModelEvents()
        {
            base.UnwireFromModelEvents();
            // Same early return as in wiring, so the base handlers are still released when there
            // is no handler set.
            if (doubleClickHandlers == null)
                return;
            // Removes a delegate built over the same view and the same AddConstraintRecords method
            // that WireToModelEvents subscribed.
            if (doubleClickHandlers.InteractiveResourceUsageLogView != null)
                ((LogViewBase<ResourceUsageRecord, ResourceUsageLog, ResourceUsageLogExpression>)doubleClickHandlers.InteractiveResourceUsageLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<ResourceUsageRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveResourceStateLogView != null)
                ((LogViewBase<IResourceStateRecordImpl, ResourceStateLog, ResourceStateLogExpression>)doubleClickHandlers.InteractiveResourceStateLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<IResourceStateRecordImpl>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveResourceCapacityLogView != null)
                ((LogViewBase<ResourceCapacityRecord, ResourceCapacityLog, CapacityLogExpression>)doubleClickHandlers.InteractiveResourceCapacityLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<ResourceCapacityRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveConstraintLogView != null)
                ((LogViewBase<ConstraintRecord, ConstraintLogList, ConstraintLogExpression>)doubleClickHandlers.InteractiveConstraintLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<ConstraintRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveTaskLogView != null)
                ((LogViewBase<TaskRecord, TaskLog, TaskLogExpression>)doubleClickHandlers.InteractiveTaskLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<TaskRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveTransporterUsageLogView != null)
                ((LogViewBase<TransporterRideRecord, TransporterUsageLog, TransporterUsageLogExpression>)doubleClickHandlers.InteractiveTransporterUsageLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<TransporterRideRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.InteractiveStateObservationLogView != null)
                doubleClickHandlers.InteractiveStateObservationLogView.RemoveFilteredListChangedHandler(new Action<IEnumerable<StateRecord>>(AddConstraintRecords));
        }
    }

    /// <summary>
    /// Gantt presenter for the plan and risk-analysis results that runner.PlanResultsWriter()
    /// supplies. It reports IsInteractive as false and listens only to the Planning* log views on
    /// doubleClickHandlers.
    /// </summary>
    internal class PlanRiskResultsPresenter : ResourceGanttBase
    {
        /// <summary>
        /// As in the interactive presenter, runner must be non-null because PlanResultsWriter() is
        /// called while building the base arguments.
        /// </summary>
        internal PlanRiskResultsPresenter(ExperimentRunner runner, ProjectController controller, ModelViewManager viewManager) : base(runner, runner.PlanResultsWriter(), controller, viewManager)
        {
        }

        /// <summary>
        /// Supplies no view manager, just like InteractiveResultsPresenter.Create.
        /// </summary>
        public static PlanRiskResultsPresenter Create(ExperimentRunner runner, ProjectController controller) => new PlanRiskResultsPresenter(runner, controller, null);

        public override DorvetecCommand LabelUpdateCommand => DorvetecCommand.PlanAndRiskAnalysisResultsStatus;

        public override string EmptyNotificationText => LocalizedStrings.jr();

        internal override bool IsInteractive => false;

        /// <summary>
        /// Always false: an interrupted run never forces a reload for this presenter, whatever the
        /// run mode.
        /// </summary>
        protected override bool ForceReloadWhenRunInterrupted(ExperimentRunner runner)
        {
            return false;
        }

        /// <summary>
        /// Base wiring first, then AddConstraintRecords is attached to each Planning* view that is
        /// non-null. These are the same seven log kinds the interactive presenter uses, each cast
        /// to its typed LogViewBase.
        /// </summary>
        protected override void WireToModelEvents()
        {
            base.WireToModelEvents();
            if (doubleClickHandlers == null)
                return;
            // Each branch subscribes only if that planning view exists, so a partly populated
            // handler set wires just the views it has.
            if (doubleClickHandlers.PlanningResourceUsageLogView != null)
                ((LogViewBase<ResourceUsageRecord, ResourceUsageLog, ResourceUsageLogExpression>)doubleClickHandlers.PlanningResourceUsageLogView).AddFilteredListChangedHandler(new Action<IEnumerable<ResourceUsageRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningResourceStateLogView != null)
                ((LogViewBase<IResourceStateRecordImpl, ResourceStateLog, ResourceStateLogExpression>)doubleClickHandlers.PlanningResourceStateLogView).AddFilteredListChangedHandler(new Action<IEnumerable<IResourceStateRecordImpl>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningResourceCapacityLogView != null)
                ((LogViewBase<ResourceCapacityRecord, ResourceCapacityLog, CapacityLogExpression>)doubleClickHandlers.PlanningResourceCapacityLogView).AddFilteredListChangedHandler(new Action<IEnumerable<ResourceCapacityRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningConstraintLogView != null)
                ((LogViewBase<ConstraintRecord, ConstraintLogList, ConstraintLogExpression>)doubleClickHandlers.PlanningConstraintLogView).AddFilteredListChangedHandler(new Action<IEnumerable<ConstraintRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningTaskLogView != null)
                ((LogViewBase<TaskRecord, TaskLog, TaskLogExpression>)doubleClickHandlers.PlanningTaskLogView).AddFilteredListChangedHandler(new Action<IEnumerable<TaskRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningTransporterUsageLogView != null)
                ((LogViewBase<TransporterRideRecord, TransporterUsageLog, TransporterUsageLogExpression>)doubleClickHandlers.PlanningTransporterUsageLogView).AddFilteredListChangedHandler(new Action<IEnumerable<TransporterRideRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningStateObservationLogView != null)
                ((LogViewBase<StateRecord, StateLog, StateObservationLogExpression>)doubleClickHandlers.PlanningStateObservationLogView).AddFilteredListChangedHandler(new Action<IEnumerable<StateRecord>>(AddConstraintRecords));
        }

        /// <summary>
        /// Undoes WireToModelEvents in the same order, after the base unwiring. The null check
        /// mirrors the wiring so both methods handle a missing handler set the same way.
        /// </summary>
        protected override void UnwireFromModelEvents()
        {
            base.UnwireFromModelEvents();
            if (doubleClickHandlers == null)
                return;
            if (doubleClickHandlers.PlanningResourceUsageLogView != null)
                ((LogViewBase<ResourceUsageRecord, ResourceUsageLog, ResourceUsageLogExpression>)doubleClickHandlers.PlanningResourceUsageLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<ResourceUsageRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningResourceStateLogView != null)
                ((LogViewBase<IResourceStateRecordImpl, ResourceStateLog, ResourceStateLogExpression>)doubleClickHandlers.PlanningResourceStateLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<IResourceStateRecordImpl>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningResourceCapacityLogView != null)
                ((LogViewBase<ResourceCapacityRecord, ResourceCapacityLog, CapacityLogExpression>)doubleClickHandlers.PlanningResourceCapacityLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<ResourceCapacityRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningConstraintLogView != null)
                ((LogViewBase<ConstraintRecord, ConstraintLogList, ConstraintLogExpression>)doubleClickHandlers.PlanningConstraintLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<ConstraintRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningTaskLogView != null)
                ((LogViewBase<TaskRecord, TaskLog, TaskLogExpression>)doubleClickHandlers.PlanningTaskLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<TaskRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningTransporterUsageLogView != null)
                ((LogViewBase<TransporterRideRecord, TransporterUsageLog, TransporterUsageLogExpression>)doubleClickHandlers.PlanningTransporterUsageLogView).RemoveFilteredListChangedHandler(new Action<IEnumerable<TransporterRideRecord>>(AddConstraintRecords));
            if (doubleClickHandlers.PlanningStateObservationLogView != null)
                doubleClickHandlers.PlanningStateObservationLogView.RemoveFilteredListChangedHandler(new Action<IEnumerable<StateRecord>>(AddConstraintRecords));
        }
    }
}
