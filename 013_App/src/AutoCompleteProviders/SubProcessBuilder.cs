/*
 * Fluent builder for a branch: each call queues a step factory in the inherited steps list and
 * returns the builder, and nothing is created until GoTo or End runs. GoTo appends a jump to a
 * label, marks the builder ended and builds all queued steps at once against the shared
 * ProcessContext, storing the result for GetResult. SubProcessStep creates the builder, runs the
 * caller's initializer on it and then reads HasEnded and GetResult. The build therefore runs while
 * the enclosing build has its current scope pushed. Nested BranchTo calls queue further
 * SubProcessStep factories that recurse the same way.
 */
using System;
using Dorvetec.DorvetecEnums;
using Engine;
using Steps;
using Containers;
using App.Facility;
using App.Elements;
using ProcessSteps;
using StepDefinitions;

namespace AutoCompleteProviders
{
    internal class SubProcessBuilder : StepBuilder, IStepBuilder
    {
        private ProcessContext processContext;
        /// <summary>
        /// Set only by GoTo, and so by End; SubProcessStep throws for a builder that leaves it
        /// false.
        /// </summary>
        private bool ended;
        /// <summary>
        /// Passed to BuildSteps, where it picks whether the first step starts from the scope's
        /// ScopeOwner (Full) or ScopeParent (Partial).
        /// </summary>
        private ModelLoadMode mode;
        /// <summary>
        /// Stays null until GoTo has run the build.
        /// </summary>
        private StepCreationResult result;

        public bool HasEnded() => ended;


        /// <summary>
        /// procBuilder is the context shared with the enclosing build, so labels and scopes
        /// registered here are seen by the whole process.
        /// </summary>
        internal SubProcessBuilder (ProcessContext procBuilder, ModelLoadMode bypassOption)
        {
            processContext = procBuilder;
            mode = bypassOption;
        }

        /// <summary>
        /// Queues a step of definition type T with its defaults; with a null initializer its
        /// properties are not compiled again.
        /// </summary>
        public IStepBuilder Step<T, V>() where T : DefinitionBase<V> where V : TypedStep<V>
        {
            AddStep<T, V>(null);
            return this;
        }

        public IStepBuilder Step<T, V>(Action<T> otherInitro) where T : DefinitionBase<V> where V : TypedStep<V>
        {
            AddStep<T, V>(otherInitro);
            return this;
        }

        /// <summary>
        /// Queues a nested branch whose initializer runs only when this builder's steps are built;
        /// it starts from ScopeParent of the current scope, the alternate exit when the step before
        /// it came from a queued step.
        /// </summary>
        public IStepBuilder BranchTo(Action<SubProcessBuilder> subInitro)
        {
            AddBranch(subInitro);
            return this;
        }

        /// <summary>
        /// The label names the next queued step; another label or nothing at all after it makes
        /// BuildSteps throw.
        /// </summary>
        public IStepBuilder Label(string label)
        {
            AddMergeLabel(label);
            return this;
        }

        public StepCreationResult GetResult() => result;

        /// <summary>
        /// Must be the last call, since the build happens here and steps queued afterwards are not
        /// in the stored result. Example: Delay("5").GoTo("x") creates the delay step, then leaves
        /// its primary exit pending under "x" until ResolveMerges.
        /// </summary>
        public void GoTo(string label)
        {
            ended = true;
            steps.Add(new GoToLabel(label));
            result = BuildSteps(processContext, mode);
        }

        /// <summary>
        /// Jumps to the label held in FlowBuilder.EndLabel, so it also ends and builds the branch.
        /// </summary>
        public void End()
        {
            GoTo(FlowBuilder.EndLabel);
        }

        public IStepBuilder Decide(String DecisionConditionByName)
        {
            AddDecide(DecisionConditionByName);
            return this;
        }

        public IStepBuilder Assign(string propertyBySetVariableName, string expression)
        { 
            AddAssign(propertyBySetVariableName, expression);
            return this;
        }

        /// <summary>
        /// Same as the two-argument form, then passes rank to D on the new value property.
        /// </summary>
        public IStepBuilder Assign(string propertyBySetVariableName, string expression, int rank)
        {
            AddAssignWithValue(propertyBySetVariableName, expression, rank);
            return this;
        }

        /// <summary>
        /// ForTime stores the expression as the delay length; DelayUntil below stores it as the end
        /// time instead.
        /// </summary>
        public IStepBuilder Delay(string delayValueExpressionValue)
        {
            AddDelay(DelayType.ForTime, delayValueExpressionValue);
            return this;
        }

        public IStepBuilder DelayUntil(string delayValueExpressionValue)
        {
            AddDelay(DelayType.UntilTime, delayValueExpressionValue);
            return this;
        }

        /// <summary>
        /// Always creates exactly one entity; the count is written as the text "1".
        /// </summary>
        public IStepBuilder Create(string entityType)
        {
            AddCreate(entityType, 1);
            return this;
        }

        public IStepBuilder Destroy()
        {
            AddDestroy(DestroyType.AssociatedObject, string.Empty);
            return this;
        }

        /// <summary>
        /// Without a name the associated object is destroyed and an empty name is written; with a
        /// name that specific object is the target.
        /// </summary>
        public IStepBuilder Destroy(string objectOrElementName)
        {
            AddDestroy(DestroyType.SpecificObject, objectOrElementName);
            return this;
        }

        public IStepBuilder DestroyParent()
        {
            AddDestroy(DestroyType.ParentObject, string.Empty);
            return this;
        }

        public IStepBuilder SetNode(string nodeName)
        {
            AddSetNode(SetValueObjectType.AssociatedObject, string.Empty, DestinationModes.Specific, nodeName);
            return this;
        }

        /// <summary>
        /// Unlike the one-argument form, this names a specific object type whose node is set, by
        /// node name.
        /// </summary>
        public IStepBuilder SetNode(string objectTypeName, string fromName)
        {
            AddSetNode(SetValueObjectType.SpecificObject, objectTypeName, DestinationModes.Specific, fromName);
            return this;
        }

        public IStepBuilder SetNodeById(string idValue)
        {
            AddSetNode(SetValueObjectType.AssociatedObject, string.Empty, DestinationModes.IDNumber, idValue);
            return this;
        }

        public IStepBuilder SetNodeByCondition(string logicalExpressionValue)
        {
            AddSetNode(SetValueObjectType.AssociatedObject, string.Empty, DestinationModes.Condition, logicalExpressionValue);
            return this;
        }

        /// <summary>
        /// BySequence writes no destination value, so the empty string passed here is never stored.
        /// </summary>
        public IStepBuilder SetNodeBySequence()
        {
            AddSetNode(SetValueObjectType.AssociatedObject, string.Empty, DestinationModes.BySequence, string.Empty);
            return this;
        }

        /// <summary>
        /// Optional arguments left at their defaults reach the step as null.
        /// </summary>
        public IStepBuilder AddRow(string tableName, SetTableObjectType specifyAs = SetTableObjectType.AssociatedObject, string objectOrElementName = null, string keyColumnExpressionValue = null)
        {
            AddAddRow(tableName, specifyAs, objectOrElementName, keyColumnExpressionValue);
            return this;
        }

        public IStepBuilder SetRow(string tableName, string rowIndexOrKeyColumnExpressionValue, SetTableObjectType specifyAs = SetTableObjectType.AssociatedObject, string objectOrElementName = null)
        {
            AddSetRow(tableName, rowIndexOrKeyColumnExpressionValue, specifyAs, objectOrElementName);
            return this;
        }

        public IStepBuilder RemoveRows(string tableName, RemoveRowsType removeRowsType = RemoveRowsType.RemoveAllRows, RemoveRowsObjectType specifyAs = RemoveRowsObjectType.AssociatedObject, string objectOrElementName = null)
        {
            AddRemoveRows(tableName, removeRowsType, specifyAs, objectOrElementName);
            return this;
        }

        public IStepBuilder EndTransfer()
        {
            AddEndTransfer();
            return this;
        }

        /// <summary>
        /// A null, empty or whitespace toName becomes empty, and no second name is given, so no
        /// flow regulator name is written.
        /// </summary>
        public IStepBuilder Transfer(TransferFromType transferFrom, TransferToType transferTo, string toName = null)
        {
            if (string.IsNullOrWhiteSpace(toName))
                toName = string.Empty;
            AddTransfer(transferFrom, transferTo, toName, null);
            return this;
        }

        /// <summary>
        /// Both names are passed unchanged; AddTransfer decides which of them the target type uses.
        /// </summary>
        public IStepBuilder Transfer(TransferFromType transferFrom, TransferToType transferTo, string toName, string toName2)
        {
            AddTransfer(transferFrom, transferTo, toName, toName2);
            return this;
        }

        public IStepBuilder Execute(string executeProcessExpression)
        {
            AddExecute(executeProcessExpression);
            return this;
        }

        /// <summary>
        /// Differs from Execute only in that the token does not wait for the executed process.
        /// </summary>
        public IStepBuilder ExecuteWithoutWait(string executeProcessExpression)
        {
            AddExecuteWithoutWait(executeProcessExpression);
            return this;
        }

        public IStepBuilder Fire(string eventExpressionValue)
        {
            AddFire(eventExpressionValue);
            return this;
        }

        /// <summary>
        /// The condition is stored in the wait step's EventName property.
        /// </summary>
        public IStepBuilder Wait(string waitCondition)
        {
            AddWait(waitCondition);
            return this;
        }

        public IStepBuilder Seize(OwnerType ownerType, ObjectSeizeType objectType, string seizeTargetName)
        {
            AddSeize(ownerType, objectType, seizeTargetName);
            return this;
        }

        public IStepBuilder Release(OwnerType ownerType, ObjectSeizeType objectType, string seizeTargetName)
        {
            AddRelease(ownerType, objectType, seizeTargetName);
            return this;
        }

        /// <summary>
        /// Any non-null resultIntervals, including 0, is passed on, because the default for int? is
        /// null.
        /// </summary>
        public IStepBuilder Tally(string tallyName, string addValue, int? resultIntervals = default, string numberOfObservations = null)
        {
            AddTally(tallyName, TallyValueType.Expression, addValue, resultIntervals, numberOfObservations);
            return this;
        }

        /// <summary>
        /// Writes the name, the TimeBetween type and a non-null observation count; no value
        /// expression is set.
        /// </summary>
        public IStepBuilder TallyTimeBetween(string tallyName, string numberOfObservations = null)
        {
            AddTally(tallyName, TallyValueType.TimeBetween, null, null, numberOfObservations);
            return this;
        }
    }
}
