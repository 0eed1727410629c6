/*
 * Turns a condition expression into a constraint that passes while the expression evaluates above
 * zero. Initialize sets up the base state first, then stores the expression. When a monitoring
 * event is given, Initialize subscribes a handler that the constructor built once. Each time that
 * event fires, the constraint is re-evaluated through the base, and the manager is told of a
 * status change only when the pass/fail result flips. Clear drops the subscription and the
 * expression before the base resets its own state.
 */
using System;
using App.Bindings;
using App.Diagnostics;
using App.Facility;
using App.Inventory;
using App.Storage;
using AddInContexts;
using AutoCompleteProviders;
using Constraints;

namespace App.FunctionBases
{
    internal sealed class ExpressionConstraint:ConstraintBase

    {
        /// <summary>
        /// Created once per instance in the constructor and reused by every Initialize that
        /// subscribes to a monitoring event.
        /// </summary>
        private readonly System.EventHandler<EventFiredArgs> monitoringEventHandler;
        private ElementEvent monitoringEvent;
        private EventTrigger monitoringEventTrigger;
        private ResolvedSlot<ExpressionProperty> conditionExpressionProperty;

        public ExpressionConstraint(ConstraintManager transferMechanismRunSpace): base(transferMechanismRunSpace, Dorvetec.DorvetecEnums.ConstraintType.ConditionExpression)


        {

            monitoringEventHandler = new System.EventHandler<EventFiredArgs>(OnMonitoringEventFired); 
}

        /// <summary>
        /// The base Initialize runs first because it builds the evaluation context that
        /// CheckConstraintCore later evaluates against. The item type string then serves as the
        /// scope text and as the default item text for logging.
        /// </summary>
        internal void Initialize(ConstraintLogicRunSpace2 constraintLogicRunSpaceIn, ObjectRunSpace ownerObjectRunSpaceIn, string tokenRunSpaceItemType, ResolvedSlot<ExpressionProperty> conditionExpressionPropertyInstanceIn, ElementEvent monitoringEventRunSpaceIn, ResolvedSlot<ExpressionProperty> loggingConstraintTypePropertyInstanceIn, ResolvedSlot<ExpressionProperty> loggingConstraintItemPropertyInstanceIn, ResolvedSlot<ExpressionProperty> loggingConstraintDescriptionPropertyInstanceIn, ResolvedSlot<EnumPropertyItem> constraintScopePropertyInstanceIn, ResolvedSlot<ExpressionProperty> requestedItemConditionPropertyInstanceIn, int repeatGroupRowIndexIn)
        {
            this.Initialize(constraintLogicRunSpaceIn, ownerObjectRunSpaceIn, loggingConstraintTypePropertyInstanceIn, loggingConstraintItemPropertyInstanceIn, loggingConstraintDescriptionPropertyInstanceIn, constraintScopePropertyInstanceIn, requestedItemConditionPropertyInstanceIn, repeatGroupRowIndexIn);


            this.SetItemType(tokenRunSpaceItemType);

            conditionExpressionProperty = conditionExpressionPropertyInstanceIn;

            // With no monitoring event the trigger stays null, so nothing here re-checks the
            // constraint and Clear skips unsubscribing.
            monitoringEvent = monitoringEventRunSpaceIn; monitoringEventTrigger=            monitoringEvent?.Subscribe((IRunSpaceContext)constraintLogicRunSpaceIn, monitoringEventHandler, false);



            base.SetScopeText(tokenRunSpaceItemType);

            this.SetTypeDefaultText("Condition Expression");
            this.SetItemDefaultText(tokenRunSpaceItemType);
            this.SetDescriptionDefaultText(string.Empty);
        }

            /// <summary>
            /// Hides the base ConstraintHost: inside this class it yields the item type string, so
            /// the manager must be reached through base.ConstraintHost(), as OnMonitoringEventFired
            /// does.
            /// </summary>
            private string itemType = string.Empty; public new string ConstraintHost()
        {
            return itemType;
        }private void SetItemType(string value) {itemType = value;}
        protected override bool CheckConstraintCore()
        {
            if (TokenRunSpace.TraceFlag)
            {
                string message = string.Format(ResourceStrings.aqt(), OwnerObjectRunSpace.HierarchicalName, this.ConstraintHost());
                TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0, message);
            }

            // Any result above zero passes: an evaluated 1 gives true, while 0 or -1 gives false.
            bool result = conditionExpressionProperty.Evaluate(EvaluationContext(), EvaluationContext().ParentRunSpace, RepeatGroupRowIndex) > 0;

            if (TokenRunSpace.TraceFlag)
            {
                string message = string.Format(ResourceStrings.aqU(), OwnerObjectRunSpace.HierarchicalName, this.ConstraintHost(), result ? "True" : "False");
                TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0, message);

                // The extra trace line is written only when the check fails.
                if (!result)
                {
                    message = string.Format(ResourceStrings.aqu(), this.ConstraintHost());
                    TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0, message);
                }
            }
            return result;
        }


        /// <summary>
        /// Left empty: the base Reserve and Cancel still mark the constraint completed after these
        /// return.
        /// </summary>
        protected override void ReserveConstraintCore()
        {

        }
        protected override void CancelConstraintCore()
        {

        }
        protected override void NotifyWaitingForConstraintCore()
        {
        }

        internal override void Clear()
        {
            // Unsubscribing is keyed on the trigger that Subscribe returned. Both fields are then
            // nulled, so a repeated Clear does nothing here.
            this.SetItemType(string.Empty); conditionExpressionProperty = ResolvedSlot<ExpressionProperty>.Empty;            if (monitoringEventTrigger!=null) {monitoringEvent?.Unsubscribe(monitoringEventTrigger);  monitoringEvent=null; monitoringEventTrigger=null;}


            //base must always be last
            base.Clear();
        }

        /// <summary>
        /// Ignored once completed, since EvaluateConstraint would then report true without
        /// evaluating anything.
        /// </summary>
        private void OnMonitoringEventFired(object sender, EventFiredArgs eventArgs) {    if (IsCompleted) return;
            // Only real flips reach the manager. If the saved result was true and the expression
            // now gives 0, EvaluateConstraint returns false, which differs from true, so
            // RaiseStatusChanged is called with false.
            bool oldMayProceed = GetCheckResult(); if (EvaluateConstraint()!=oldMayProceed) {bool mayProceed = GetCheckResult();
            base.ConstraintHost().RaiseStatusChanged(this, mayProceed);





}}

    }
}
