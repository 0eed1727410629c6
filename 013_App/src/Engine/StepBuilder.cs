/*
 * Base of the fluent builders: it queues step factories in a list and later turns them into
 * connected process steps. Each Add helper queues an InitializedStep whose lambda writes text
 * values, mostly enum names via ToString, into the new step's properties when the step is created,
 * not when the helper is called. BuildSteps walks the queue in order against a ProcessContext,
 * creating each step and chaining it from the previous step's primary exit. Along the way it
 * records merge labels and jumps and nests branch builders through SubProcessStep. StepNames
 * supplies the name each created step gets.
 */
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using AutoCompleteProviders;
using Steps;
using Containers;
using StepDefinitions;
using App.Facility;
using ProcessSteps;
using App.Elements;

namespace Engine
{
    internal class StepBuilder
    {
        /// <summary>
        /// Keyed by the first generic argument of AddStep; for example AddDelay passes DelayStep,
        /// giving "Delay". A type not listed here is named "Step".
        /// </summary>
        public static Dictionary<Type, string> StepNames = new Dictionary<Type, string>
        {
            { typeof(BeginStepInstance), "Begin" },
            {  typeof(EndStepInstance), "End" },
            {  typeof(AssignStepInstance), "Assign"},
            {  typeof(EndTransferStepInstance), "EndTransfer"},
            {  typeof(BatchStep2), "Batch"},
            {  typeof(ConsumeMaterials), "Consume"},
            {  typeof(CreateStepInstance), "Create" },
            {  typeof(DecideStep2), "Decide"},
            {  typeof(DelayStep), "Delay"},
            {  typeof(DropoffStepInstance), "Dropoff"},
            {  typeof(DestroyStep), "Destroy"},
            {  typeof(SelectVisitInstance), "SelectVisit"},
            {  typeof(DisengageStep), "Disengage"},
            {  typeof(ConveyorEntryBehavior), "Engage"},
            {  typeof(VisitNodeInstance), "VisitNode"},
            {  typeof(ExecuteStepInstance), "Execute"},
            {  typeof(UnParkInstance), "UnPark"},
            {  typeof(FireBehavior), "Fire"},
            {  typeof(SetNetworkInstance), "SetNetwork"},
            {  typeof(ParkStepInstance), "Park"},
            {  typeof(TransporterLoadInstance), "Pickup"},
            {  typeof(ProduceStep2), "Produce" },
            {  typeof(ReleaseStepInstance), "Release"},
            {  typeof(PlanVisitInstance), "PlanVisit"},
            {  typeof(SetRowInstance), "SetRow"},
            {  typeof(SeizeStepInstance), "Seize"},
            {  typeof(TallyStepInstance), "Tally"},
            {  typeof(TravelInstance), "Travel"},
            {  typeof(UnBatchInstance), "UnBatch"},
            {  typeof(WaitInstance), "Wait"},
            {  typeof(SetNodeInstance), "SetNode"},
            {  typeof(TransferTokenSelector), "Ride"},
            {  typeof(RouteStep2), "Route"},
            {  typeof(SuspendStepInstance), "Suspend" },
            {  typeof(ResumeStep2), "Resume" },
            {  typeof(SelectDropoffInstance), "SelectDropoff" },
            {  typeof(ReleaseObjectStep), "StartActivity" },
            {  typeof(EndActivityStepInstance), "EndActivity"},
            {  typeof(FailStepInstance), "Fail" },
            {  typeof(RepairInstance), "Repair"},
            {  typeof(StartOperationInstance), "StartOperation"},
            {  typeof(EndOperationStepInstance), "EndOperation"},
            {  typeof(AllocateStepInstance), "Allocate"},
            {  typeof(TransferStep2), "Transfer"},
            {  typeof(SearchObjectsStep), "Search"},
            {  typeof(SubscribeStepInstance), "Subscribe"},
            {  typeof(UnSubscribeInstance), "UnSubscribe"},
            {  typeof(InsertBehavior), "Insert" },
            {  typeof(RemoveEntityLogic), "Remove"},
            {  typeof(ArriveStepInstance), "Arrive"},
            {  typeof(InterruptProcessStep), "Interrupt"},
            {  typeof(MoveStepInstance), "Move"},
            {  typeof(AddRowStep), "AddRow" },
            {  typeof(RemoveRowsLogic), "RemoveRows" },
            {  typeof(EndRunStepInstance), "EndRun" },
            {  typeof(NotifyStepInstance), "Notify"},
            {  typeof(ClearStatisticsStepInstance), "ClearStatistics"},
            {  typeof(FindBehavior), "Find"},
            {  typeof(StartTasksInstance), "StartTasks"},
            {  typeof(ReserveReservation), "Reserve"},
            {  typeof(ReserveUnReserveTable), "UnReserve"},
            {  typeof(StipulateInstance), "Stipulate"},
            {  typeof(SetWorkScheduleInstance), "SetWorkschedule"},
            {  typeof(ChangeoverStepInstance), "Changeover"},
            {  typeof(ScanStepInstance), "Scan"},
            {  typeof(NotifyConstraintStepInstance), "NotifyConstraint"},
            {  typeof(RestartRunStepInstance), "RestartRun"},
            {  typeof(AddStockStep), "AddStock"},
            {  typeof(RemoveStockLogic), "RemoveStock"},
            {  typeof(ReserveBinsInstance), "ReserveBins"},
            {  typeof(ReserveStockStepInstance), "ReserveStock"},
        };


        /// <summary>
        /// The dotted branch strips a namespace and the Instance suffix, so "Ns.DelayInstance"
        /// becomes "Delay"; a name without a dot, as every entry in StepNames is, comes back
        /// unchanged.
        /// </summary>
        private string GetStepName(Type T)
        {
            string stepName;
            if (!StepNames.TryGetValue(T, out stepName))
                stepName = "Step";

            int i = stepName.LastIndexOf('.');
            if (i != -1)
            {
                stepName = stepName.Substring(i + 1);
                i = stepName.IndexOf("Instance");
                stepName = stepName.Substring(0, i);
            }

            return stepName;
        }

        /// <summary>
        /// Only queues the factory; the initializer, which may be null, runs later inside
        /// InitializedStep.CreateAndInitStep.
        /// </summary>
        protected void AddStep<T, V>(Action<T> initializer) where T : DefinitionBase<V> where V : TypedStep<V>
        {
            steps.Add(new InitializedStep<T, V>(GetStepName(typeof(T)), initializer));
        }

        /// <summary>
        /// Always a condition-based decision; the given name is stored as the condition or
        /// probability text.
        /// </summary>
        protected void AddDecide(string DecisionConditionByName) => AddStep<DecideStep2, DecideStep>(stepObj =>
        {
            stepObj.DecideTypeProperty.HXJ = DecideType.ConditionBased.ToString();
            stepObj.ConditionOrProbabilityProperty.HXJ = DecisionConditionByName;
        });
        protected void AddAssign(string propertyBySetVariableName, string expression) => AddStep<AssignStepInstance, AssignStep>(stepObj =>
        {
            stepObj.StateVariableName.HXJ = propertyBySetVariableName;
            stepObj.NewValue.HXJ = expression;
        });
        /// <summary>
        /// Same as AddAssign, then passes rank to D on the new value property.
        /// </summary>
        protected void AddAssignWithValue(string propertyBySetVariableName, string expression, int rank) => AddStep<AssignStepInstance, AssignStep>(stepObj =>
        {
            stepObj.StateVariableName.HXJ = propertyBySetVariableName;
            stepObj.NewValue.HXJ = expression;
            stepObj.NewValue.D( rank);
        });
        /// <summary>
        /// Only ForTime and UntilTime fill a time property; any other DelayType sets the type
        /// alone.
        /// </summary>
        protected void AddDelay(DelayType delayType, string delayValueExpressionValue) => AddStep<DelayStep, DelayStepDefinition>(stepObj =>
        {
            stepObj.DelayTypeProperty.HXJ = delayType.ToString();
            switch ( delayType)
            {
                case DelayType.ForTime:
                    stepObj.DelayTimeProperty.HXJ = delayValueExpressionValue;
                    break;
                case DelayType.UntilTime:
                    stepObj.DelayEndTimeProperty.HXJ = delayValueExpressionValue;
                    break;
            }
        });
        /// <summary>
        /// The count is stored as text, so 3 becomes "3".
        /// </summary>
        protected void AddCreate(string entityType, int numberOfEntitiesToCreate) => AddStep<CreateStepInstance, CreateStep2>(stepObj =>
		{
            stepObj.EntityTypeProperty().HXJ = entityType;
            stepObj.NumberToCreateProperty().HXJ = numberOfEntitiesToCreate.ToString();
        });
        /// <summary>
        /// Callers targeting the associated or parent object pass an empty name, which is still
        /// written.
        /// </summary>
        protected void AddDestroy(DestroyType destroyType, string objectOrElementName) => AddStep<DestroyStep, DestroyStepDefinition>(stepObj =>
        {
            stepObj.DestroyTypeProperty.HXJ = destroyType.ToString();
            stepObj.EntityObjectProperty.HXJ = objectOrElementName;
        });
        /// <summary>
        /// The object name is written only for SpecificObject. The destination value goes to the
        /// node name, match condition or ID property for the mode, and BySequence or any other mode
        /// writes none.
        /// </summary>
        protected void AddSetNode(SetValueObjectType objectType, string objectTypeName, DestinationModes destinationMode, string destinationModeValue) => AddStep<SetNodeInstance, SetNodeStep>(stepObj =>
		{
            stepObj.EntityTypeProperty.HXJ = objectType.ToString();
            if (objectType == SetValueObjectType.SpecificObject)
                stepObj.EntityObjectProperty.HXJ = objectTypeName;
            stepObj.DestinationTypeProperty.HXJ = destinationMode.ToString();
            switch(destinationMode)
            {
                case DestinationModes.Specific:
                    stepObj.NodeNameProperty.HXJ = destinationModeValue;
                    break;
                case DestinationModes.Condition:
                    stepObj.MatchConditionProperty.HXJ = destinationModeValue;
                    break;
                case DestinationModes.IDNumber:
                    stepObj.NodeIdNumberProperty.HXJ = destinationModeValue;
                    break;
            }
        });
        /// <summary>
        /// Null optional arguments from the fluent defaults are written as null.
        /// </summary>
        protected void AddAddRow(string tableName, SetTableObjectType specifyAs, string objectOrElementName, string keyColumnExpressionValue) => AddStep<AddRowStep, AddRowStepDefinition>(stepObj =>
        {
            stepObj.TableNameProperty().HXJ = tableName;
            stepObj.KeyColumnValueProperty().HXJ = keyColumnExpressionValue;
            stepObj.ObjectTypeProperty().HXJ = specifyAs.ToString();
            stepObj.ObjectOrElementProperty().HXJ = objectOrElementName;
        });
        protected void AddSetRow(string tableName, string rowIndexOrKeyColumnExpressionValue, SetTableObjectType specifyAs, string objectOrElementName) => AddStep<SetRowInstance, SetRowStep>(stepObj =>
        {
            stepObj.TableNameProperty().HXJ = tableName;
            stepObj.RowNumberProperty().HXJ = rowIndexOrKeyColumnExpressionValue;
            stepObj.ObjectTypeProperty().HXJ = specifyAs.ToString();
            stepObj.ObjectOrElementProperty().HXJ = objectOrElementName;
        });
        protected void AddRemoveRows(string tableName, RemoveRowsType removeRowsType, RemoveRowsObjectType specifyAs, string objectOrElementName) => AddStep<RemoveRowsLogic, RemoveRowsElement>(stepObj =>
        {
            stepObj.TableNameProperty.HXJ = tableName;
            stepObj.RemovalTypeProperty.HXJ = removeRowsType.ToString();
            stepObj.ObjectTypeProperty.HXJ = specifyAs.ToString();
            stepObj.ObjectElementProperty.HXJ = objectOrElementName;
        });
        /// <summary>
        /// No initializer, so the step keeps its defaults and is not compiled again.
        /// </summary>
        protected void AddEndTransfer() => AddStep<EndTransferStepInstance, EndTransferStep>(null);
        /// <summary>
        /// For an end-of-link source the method returns before the target type is set, so transferTo and
        /// both names are ignored.
        /// </summary>
        protected void AddTransfer(TransferFromType transferFrom, TransferToType transferTo, string toName, string toName2) => AddStep<TransferStep2, TransferStep>(stepObj =>
        {
            stepObj.GetFromType().HXJ = transferFrom.ToString();
            if (transferFrom == TransferFromType.EndOfLink)
                return;
            stepObj.GetToType().HXJ = transferTo.ToString();
            // Target types without a case below store only the target type.
            switch (transferTo)
            {
                // Node, Station and ParentExternalNode each store toName in their own property and
                // ignore toName2.
                case TransferToType.Node:
                    stepObj.GetNodeName().HXJ = toName;
                    break;
                case TransferToType.Station:
                    stepObj.GetStationName().HXJ = toName;
                    break;
                case TransferToType.ParentExternalNode:
                    stepObj.GetExternalNodeName().HXJ = toName;
                    break;
                // Container is the only target using both names: the container name always, the
                // flow regulator only when toName2 has text.
                case TransferToType.Container:
                    stepObj.GetContainerName().HXJ = toName;
                    if (!string.IsNullOrWhiteSpace(toName2))
                        stepObj.GetFlowRegulatorName().HXJ = toName2;
                    break;
                // OutboundLink and AssociatedObject ignore toName and store only a non-blank
                // toName2.
                case TransferToType.OutboundLink:
                    if (!string.IsNullOrWhiteSpace(toName2))
                        stepObj.GetFlowRegulatorName().HXJ = toName2;
                    break;
                case TransferToType.AssociatedObject:
                    if (!string.IsNullOrWhiteSpace(toName2))
                        stepObj.GetFlowRegulatorName().HXJ = toName2;
                    break;
                // For FreeSpace, an empty or whitespace name leaves the facility name unset.
                case TransferToType.FreeSpace:
                    if (!string.IsNullOrWhiteSpace(toName) )
                        stepObj.GetFacilityName().HXJ = toName;
                    break;
            }
        });
        /// <summary>
        /// Leaves the token waiting until the executed process completes; AddExecuteWithoutWait
        /// differs only in the NoWait action.
        /// </summary>
        protected void AddExecute(string executeProcessExpression) => AddStep<ExecuteStepInstance, ExecuteStep>(stepObj =>
		{
            stepObj.ProcessNameProperty().HXJ = executeProcessExpression;
            stepObj.TokenWaitActionProperty().HXJ = ExecuteStepAction.WaitUntilProcessCompleted.ToString();
        });
        protected void AddExecuteWithoutWait(string executeProcessExpression) => AddStep<ExecuteStepInstance, ExecuteStep>(stepObj =>
        {
            stepObj.ProcessNameProperty().HXJ = executeProcessExpression;
            stepObj.TokenWaitActionProperty().HXJ = ExecuteStepAction.NoWait.ToString();
        });
        public void AddFire(string eventExpressionValue) => AddStep<FireBehavior, FireStep>(stepObj =>
		{
            stepObj.EventName().HXJ = eventExpressionValue;
        });
        /// <summary>
        /// The wait condition is written to the step's EventName property.
        /// </summary>
        public void AddWait(string waitCondition) => AddStep<WaitInstance, WaitStep>(stepObj =>
		{
            stepObj.EventName.HXJ = waitCondition;
        });
        /// <summary>
        /// The row passed to Q().A has a different shape for each target type: two cells for
        /// Specific, three for FromList with the middle one empty, and one for ParentObject.
        /// Other target types add no row.
        /// </summary>
        public void AddSeize(OwnerType ownerType, ObjectSeizeType objectType, string seizeTargetName) => AddStep<SeizeStepInstance, SeizeStep>(stepObj =>
		{
            stepObj.GetOwnerType().HXJ = ownerType.ToString();
            switch( objectType)
            {
                case ObjectSeizeType.Specific:
                    stepObj.GetResourceSeizes().A(new string[,] { { objectType.ToString(), seizeTargetName } });
                    break;
                case ObjectSeizeType.FromList:
                    stepObj.GetResourceSeizes().A(new string[,] { { objectType.ToString(), string.Empty, seizeTargetName } });
                    break;
                case ObjectSeizeType.ParentObject:
                    stepObj.GetResourceSeizes().A(new string[,] { { objectType.ToString() } });
                    break;
            }
        });
        /// <summary>
        /// Builds the same row shapes as AddSeize, into the release list instead.
        /// </summary>
        public void AddRelease(OwnerType ownerType, ObjectSeizeType objectType, string seizeTargetName) => AddStep<ReleaseStepInstance, ReleaseStep>(stepObj =>
        {
            stepObj.GetOwnerType().HXJ = ownerType.ToString();
            switch (objectType)
            {
                case ObjectSeizeType.Specific:
                    stepObj.GetResourceReleases().A(new string[,] { { objectType.ToString(), seizeTargetName } });
                    break;
                case ObjectSeizeType.FromList:
                    stepObj.GetResourceReleases().A(new string[,] { { objectType.ToString(), string.Empty, seizeTargetName } });
                    break;
                case ObjectSeizeType.ParentObject:
                    stepObj.GetResourceReleases().A(new string[,] { { objectType.ToString() } });
                    break;
            }
        });
        /// <summary>
        /// A value expression is written only for the Expression type, with null turned into an
        /// empty string. The interval check compares against default(int?), which is null, so 0
        /// still reaches D. The observation count is written whenever it is non-null, an empty
        /// string included.
        /// </summary>
        protected void AddTally(string tallyName, TallyValueType addAs, string addValue, int? resultIntervals = default, string numberOfObservations = null) => AddStep<TallyStepInstance, TallyStep>(stepObj =>
        {
            stepObj.TallyStatisticNameProperty().HXJ = tallyName;
            stepObj.ValueTypeProperty().HXJ = addAs.ToString();
            if (addAs == TallyValueType.Expression)
            {
                stepObj.ValueExpressionProperty().HXJ = addValue ?? (string.Empty);
                if (resultIntervals != default)
                    stepObj.ValueExpressionProperty().D(resultIntervals.Value);
            }
            if (numberOfObservations != null)
                stepObj.NumberOfObservationsProperty().HXJ = numberOfObservations;
        });

        /// <summary>
        /// Branches are built in Partial mode, so the branch's first step starts from ScopeParent
        /// of the scope current at that point in the build.
        /// </summary>
        protected void AddBranch(Action<SubProcessBuilder> subInitro)
        {
            steps.Add(new SubProcessStep(subInitro, ModelLoadMode.Partial));
        }

        protected void AddMergeLabel(string label)
        {
            steps.Add(new MergeLabel(label));
        }

        /// <summary>
        /// Returns the first created input port and the scope on top of the context stack. The
        /// stack must already hold a scope, since PeekStep supplies the starting connector: Full
        /// starts from its ScopeOwner, Partial from its ScopeParent, and any other mode throws.
        /// </summary>
        public StepCreationResult BuildSteps(ProcessContext procBuilder, ModelLoadMode bypassOption)
        {
            ExpressionScopeRef eu = procBuilder.PeekStep();
            Connector lastToolTip;
            switch (bypassOption)
            {
                case ModelLoadMode.Full:
                    lastToolTip = eu.ScopeOwner;
                    break;
                case ModelLoadMode.Partial:
                    lastToolTip = eu.ScopeParent;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // mergeLabel holds a label until the next real step consumes it.
            StepCreationResult ret = new StepCreationResult();
            string mergeLabel = null;
            foreach (var ep in steps)
            {
                // Once a built factory reports a label, any later entry in the queue throws.
                if (ret.CreatedLabel != null)
                    throw new Exception("Something happened after a GoTo(), which shouldn't be possible");

                // A second label before a real step throws; otherwise the label waits for the next
                // created step.
                if (ep is MergeLabel labelStep)
                {
                    if (mergeLabel != null)
                        throw new Exception("Two merge labels in a row were detected. If you are trying to get to the End Step of the process use the .End() call.");
                    mergeLabel = labelStep.GetLabelName();
                    continue;
                }

                // A jump creates no step: the current connector is stored as pending under the
                // label, and the loop continues with the same connector.
                if ( ep is GoToLabel goToStep)
                {
                    procBuilder.AddPendingMerge(goToStep.GetLabelName(), lastToolTip);
                    continue;
                }
                // Pushing eu lets a nested SubProcessBuilder read it with PeekStep during
                // creation; the pop restores the stack for the next step.
                procBuilder.PushStep(eu);
                StepCreationResult step = ep.CreateAndInitStep(procBuilder.GetModelContext(), procBuilder);
                procBuilder.PopStep();
                // Only the first created input port is kept, so the caller connects to the start
                // of this sequence.
                if (ret.CreatedStep == null)
                    ret.CreatedStep = step.CreatedStep;

                // The label's target is this step's input port; for a branch that is the branch's
                // first step.
                if (mergeLabel != null)
                {
                    procBuilder.AddMergeTarget(mergeLabel, step.CreatedStep);
                    mergeLabel = null;
                }
                // A factory that returns no input port passes nothing to A.
                if (step.CreatedStep != null)
                    lastToolTip.A(step.CreatedStep);
                // The next step chains from this step's ScopeOwner. For a branch the returned
                // scope is the one pushed around it, so the sequence continues from the ScopeOwner
                // of the scope it had before the branch.
                eu = step.CreatedScope;
                lastToolTip = eu.ScopeOwner;
                ret.CreatedLabel = step.CreatedLabel;
            }
            // For a nested build this is the scope the enclosing build pushed; for a top-level
            // build, the one its caller pushed.
            ret.CreatedScope = procBuilder.PeekStep();
            // A trailing label with no step after it throws.
            if (mergeLabel != null)
                throw new Exception("A merge label without a subsequent step was detected");
            return ret;
        }

        /// <summary>
        /// Filled by the Add helpers and the fluent calls of SubProcessBuilder, and read by
        /// BuildSteps.
        /// </summary>
        protected List<IStepFactory> steps = new List<IStepFactory>();

        /// <summary>
        /// Factory for one ordinary step, created under the name from GetStepName with an optional
        /// property initializer.
        /// </summary>
        private class InitializedStep<T, V> : IStepFactory where T : DefinitionBase<V> where V : TypedStep<V>
        {
            private string stepName;
            private Action<T> stepInitializer;

            public InitializedStep(string stepName, Action<T> initializer)
            {
                this.stepName = stepName;
                stepInitializer = initializer;
            }
            public StepCreationResult CreateAndInitStep(ProcessElement procInstance, ProcessContext procBuilder)
            {
                // Creates the step in the process under the name found by GetStepName. The
                // initializer, if given, then sets its properties, which are compiled again as
                // the process compiled the defaults when it added the step.
                T stp = procInstance.p<T, V>(stepName);
                if (stepInitializer != null)
                {
                    stepInitializer(stp);
                    stp.propertyGroup.Bz();
                }
                // The primary exit continues the sequence, and the alternate exit is where a
                // branch queued right after this step attaches.
                return new StepCreationResult
                {
                    CreatedStep = stp.InputPort,
                    CreatedScope = new ExpressionScopeRef
                    {
                        ScopeOwner = stp.PrimaryExit,
                        ScopeParent = stp.AlternateExit
                    },
                };
            }
        }
    }
}
