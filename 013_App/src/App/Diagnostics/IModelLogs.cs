using System.Xml;
using AddInRegistry;
using App.Bindings;
using App.Definitions;
using App.Properties;
using Logs;
using Parsing;

namespace App.Diagnostics {
    /// <summary>
    /// The logs of one result set of a model: the interactive run's results or the plan's. Each log
    /// is made once, for the experiment runner that owns the set, and kept.
    /// </summary>
    internal class IModelLogs {
        private readonly ResourceUsageLog resourceUsageLog;
        private readonly ResourceCapacityLog resourceCapacityLog;
        private readonly TransporterUsageLog transporterUsageLog;
        private readonly TallyObservationLog tallyObservationLog;
        private readonly InventoryReviewLog inventoryReviewLog;
        private readonly TaskStateLog taskStateLog;
        private readonly PeriodicStatisticLog periodicOutputStatisticLog;
        private readonly PeriodicTallyLog periodicTallyStatisticLog;
        private readonly ResourceStateLog resourceStateLog;
        private readonly ConstraintLogList constraintLog;
        private readonly StateLog stateObservationLog;
        private readonly MaterialUsageLog materialUsageLog;
        private readonly TaskLog taskLog;
        private readonly ResourceRecordList2 resourceInfoLog;
        private readonly PeriodicStateStatisticLog periodicStateStatisticLog;

        public IModelLogs(ExperimentRunner runner) {
            resourceUsageLog = new ResourceUsageLog(runner);
            resourceCapacityLog = new ResourceCapacityLog(runner);
            transporterUsageLog = new TransporterUsageLog(runner);
            tallyObservationLog = new TallyObservationLog(runner);
            inventoryReviewLog = new InventoryReviewLog(runner);
            taskStateLog = new TaskStateLog(runner);
            periodicOutputStatisticLog = new PeriodicStatisticLog(runner);
            periodicTallyStatisticLog = new PeriodicTallyLog(runner);
            resourceStateLog = new ResourceStateLog(runner);
            constraintLog = new ConstraintLogList(runner);
            stateObservationLog = new StateLog(runner);
            materialUsageLog = new MaterialUsageLog(runner);
            taskLog = new TaskLog(runner);
            resourceInfoLog = new ResourceRecordList2(runner);
            periodicStateStatisticLog = new PeriodicStateStatisticLog(runner);
        }

        /// <summary>The resource usage log.</summary>
        public ResourceUsageLog C() {
            return resourceUsageLog;
        }

        /// <summary>The resource capacity log.</summary>
        public ResourceCapacityLog D() {
            return resourceCapacityLog;
        }

        /// <summary>The transporter usage log.</summary>
        public TransporterUsageLog E() {
            return transporterUsageLog;
        }

        /// <summary>The tally observation log.</summary>
        public TallyObservationLog F() {
            return tallyObservationLog;
        }

        /// <summary>The inventory review log.</summary>
        public InventoryReviewLog G() {
            return inventoryReviewLog;
        }

        /// <summary>The task state log.</summary>
        public TaskStateLog H() {
            return taskStateLog;
        }

        /// <summary>The periodic output statistic log.</summary>
        public PeriodicStatisticLog I() {
            return periodicOutputStatisticLog;
        }

        /// <summary>The periodic tally statistic log.</summary>
        public PeriodicTallyLog J() {
            return periodicTallyStatisticLog;
        }

        /// <summary>The resource state log.</summary>
        public ResourceStateLog c() {
            return resourceStateLog;
        }

        /// <summary>The constraint log.</summary>
        public ConstraintLogList d() {
            return constraintLog;
        }

        /// <summary>The state observation log.</summary>
        public StateLog e() {
            return stateObservationLog;
        }

        /// <summary>The material usage log.</summary>
        public MaterialUsageLog f() {
            return materialUsageLog;
        }

        /// <summary>The task log.</summary>
        public TaskLog g() {
            return taskLog;
        }

        /// <summary>The resource info log.</summary>
        public ResourceRecordList2 h() {
            return resourceInfoLog;
        }

        /// <summary>The periodic state statistic log.</summary>
        public PeriodicStateStatisticLog i() {
            return periodicStateStatisticLog;
        }

        /// <summary>The resource usage log.</summary>
        public ResourceUsageLog ResourceUsageLog() => resourceUsageLog;

        /// <summary>The resource state log.</summary>
        public ResourceStateLog ResourceStateLog() => resourceStateLog;

        /// <summary>The resource capacity log.</summary>
        public ResourceCapacityLog ResourceCapacityLog() => resourceCapacityLog;

        /// <summary>The constraint log.</summary>
        public ConstraintLogList ConstraintLog() => constraintLog;

        /// <summary>The task log.</summary>
        public TaskLog TaskLog() => taskLog;

        /// <summary>The transporter usage log.</summary>
        public TransporterUsageLog TransporterUsageLog() => transporterUsageLog;

        /// <summary>The state observation log.</summary>
        public StateLog StateObservationLog() => stateObservationLog;

        /// <summary>The task log, as the owner Gantt watches it.</summary>
        public TaskLog GetTasks() => taskLog;

        /// <summary>The constraint log, as the owner Gantt watches it.</summary>
        public ConstraintLogList GetConstraintTargets() => constraintLog;

        /// <summary>The resource info log: the resources the owner Gantt shows as rows, as it watches them.</summary>
        public ResourceRecordList2 GetRows() => resourceInfoLog;

        /// <summary>The task state log: the states the owner Gantt groups tasks by, as it watches them.</summary>
        public TaskStateLog GetTaskCategories() => taskStateLog;

        /// <summary>The task log, as its log view binds it.</summary>
        public TaskLog GetTaskLogs() => taskLog;

        /// <summary>The task state log, as its log view binds it.</summary>
        public TaskStateLog GetTaskStateLogs() => taskStateLog;

        /// <summary>The periodic output statistic log, as its log view binds it.</summary>
        public PeriodicStatisticLog GetOutputStatisticRecords() => periodicOutputStatisticLog;

        /// <summary>The periodic state statistic log, as its log view binds it.</summary>
        public PeriodicStateStatisticLog GetStateStatisticRecords() => periodicStateStatisticLog;

        /// <summary>
        /// Refreshes the bound views of every log (the run does this on each change of its state).
        /// </summary>
        public void A() => Refresh();

        /// <summary>
        /// Tells every log to refresh its bound views, e.g. after the display units changed.
        /// </summary>
        public void Refresh() {
            resourceUsageLog.RefreshBindings();
            resourceCapacityLog.RefreshBindings();
            transporterUsageLog.RefreshBindings();
            tallyObservationLog.RefreshBindings();
            inventoryReviewLog.RefreshBindings();
            taskStateLog.RefreshBindings();
            periodicOutputStatisticLog.RefreshBindings();
            periodicTallyStatisticLog.RefreshBindings();
            resourceStateLog.RefreshBindings();
            constraintLog.RefreshBindings();
            stateObservationLog.RefreshBindings();
            materialUsageLog.RefreshBindings();
            taskLog.RefreshBindings();
            resourceInfoLog.RefreshBindings();
            periodicStateStatisticLog.RefreshBindings();
        }

        /// <summary>
        /// Empties every log: a run that starts a new result set (ExperimentRunner's
        /// InitializePlanningRun and InitializeInteractiveRun, which the plan reset and the clear
        /// of the interactive results run too) keeps none of the records of the set before.
        /// </summary>
        public void Clear() {
            resourceUsageLog.Clear();
            resourceCapacityLog.Clear();
            transporterUsageLog.Clear();
            tallyObservationLog.Clear();
            inventoryReviewLog.Clear();
            taskStateLog.Clear();
            periodicOutputStatisticLog.Clear();
            periodicTallyStatisticLog.Clear();
            resourceStateLog.Clear();
            constraintLog.Clear();
            stateObservationLog.Clear();
            materialUsageLog.Clear();
            taskLog.Clear();
            resourceInfoLog.Clear();
            periodicStateStatisticLog.Clear();
        }

        /// <summary>
        /// Writes the logs that are stored as XML, each as its own block (an empty log writes
        /// none). The prefix is the archive folder of this result set ("Results\Model\" or
        /// "PlanResults\Model\Model_"), where the set's binary statistics are kept beside it.
        /// </summary>
        public void WriteXml(XmlWriter writer, XmlWriteContext context, string prefix) {
            resourceUsageLog.WriteXml(writer, context);
            resourceCapacityLog.WriteXml(writer, context);
            resourceStateLog.WriteXml(writer, context);
            transporterUsageLog.WriteXml(writer, context);
            constraintLog.WriteXml(writer, context);
            taskLog.WriteXml(writer, context);
            taskStateLog.WriteXml(writer, context);
            resourceInfoLog.WriteXml(writer, context);
        }
    }
}
