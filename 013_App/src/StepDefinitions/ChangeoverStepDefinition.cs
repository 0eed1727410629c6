/*
 * Defines the Changeover step, which holds a token for a setup delay taken from a changeover logic
 * for a given resource and entity. ChangeoverStep declares six properties, and
 * ChangeoverStepInstance binds them by name. Its Execute computes the delay as the logic's
 * constraint value times the DelayMultiplier expression. A positive delay becomes a scheduled item
 * whose state is a ChangeoverSnapshot: the item's StartedHandler and CompletedHandler slots call
 * OnResumed and OnInterrupted, which begin and end the resource constraint and carry the setup
 * time already run, and OnDelayFinished ends it, saves the total and exits the token. A zero or
 * negative delay is saved at once and the token exits.
 */
using System;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;

namespace StepDefinitions
{
    [StepCategory("Regular")]
    internal class ChangeoverStep : App.Facility.TypedStep<ChangeoverStep>
    {
        /// <summary>
        /// Definitions are added to Bw() in the order ResourceName, ChangeoverLogicName,
        /// EntityType, EntityObject, DelayMultiplier, SaveSetupTime. The instance later finds them
        /// by these exact names, so renaming one means changing both places.
        /// </summary>
        public ChangeoverStep(AgentStatistics.ModelContext context) : base("Changeover", context, default(System.Nullable<System.ValueTuple<string, string, string>>))
        {
            this.n(AddInContexts.ResourceStrings.aLl());
            App.Properties.ObjectReferenceProperty resourceName = new App.Properties.ObjectReferenceProperty("ResourceName");
            resourceName.DisplayName = AddInContexts.ResourceStrings.dL();
            resourceName.Description = AddInContexts.ResourceStrings.dk();
            resourceName.CategoryName = AddInContexts.ResourceStrings.cs();
            resourceName.DefaultString = string.Empty;
            resourceName.RequiredValue = false;
            resourceName.FilterToResources = true;
            App.Elements.ElementReferenceProperty changeoverLogicName = new App.Elements.ElementReferenceProperty("ChangeoverLogicName", typeof(App.Inventory.ChangeoverLogic2));
            changeoverLogicName.DisplayName = AddInContexts.ResourceStrings.dH();
            changeoverLogicName.Description = AddInContexts.ResourceStrings.dg();
            changeoverLogicName.CategoryName = AddInContexts.ResourceStrings.cs();
            changeoverLogicName.DefaultString = string.Empty;
            changeoverLogicName.RequiredValue = false;
            App.Storage.EnumPropertyDefinition entityType = new App.Storage.EnumPropertyDefinition("EntityType", typeof(ChangeoverEntityType));
            entityType.DisplayName = AddInContexts.ResourceStrings.dK();
            entityType.Description = AddInContexts.ResourceStrings.dj();
            entityType.CategoryName = AddInContexts.ResourceStrings.cP();
            // The default is the name of ChangeoverEntityType value 1 rather than a fixed string,
            // so it follows that enum member's name.
            entityType.DefaultString = ((ChangeoverEntityType)1).ToString();
            App.Properties.ObjectReferenceProperty entityObject = new App.Properties.ObjectReferenceProperty("EntityObject");
            entityObject.DisplayName = AddInContexts.ResourceStrings.dJ();
            entityObject.Description = AddInContexts.ResourceStrings.di();
            entityObject.CategoryName = AddInContexts.ResourceStrings.cP();
            entityObject.DefaultString = string.Empty;
            entityObject.RequiredValue = false;
            ((App.Model.PropertyDefinition)entityObject).HXa = (App.Properties.NumericPropertyDefinition)entityType;
            // With EntityType stored in its HXa just above, EntityObject also gets d(2.0). Execute
            // later passes both properties together to ResolveElementFromObject.
            entityObject.d(2.0);
            App.Storage.ExpressionPropertyDefinition delayMultiplier = new App.Storage.ExpressionPropertyDefinition("DelayMultiplier");
            delayMultiplier.DisplayName = AddInContexts.ResourceStrings.dI();
            delayMultiplier.Description = AddInContexts.ResourceStrings.dh();
            delayMultiplier.CategoryName = AddInContexts.ResourceStrings.cP();
            // The default "1.0" leaves the changeover logic's value unchanged; for example, a
            // constraint value of 4 stays 4.
            delayMultiplier.DefaultString = "1.0";
            App.Facility.StateReferenceProperty saveSetupTime = new App.Facility.StateReferenceProperty("SaveSetupTime");
            saveSetupTime.DisplayName = AddInContexts.ResourceStrings.dM();
            saveSetupTime.Description = AddInContexts.ResourceStrings.dl();
            saveSetupTime.CategoryName = AddInContexts.ResourceStrings.cP();
            // The reference is made assignable because SaveSetupTime later writes the measured
            // setup time into the state it names.
            saveSetupTime.SetReferenceType((StateReferenceType)1);
            saveSetupTime.DefaultString = string.Empty;
            saveSetupTime.RequiredValue = false;
            saveSetupTime.SetIsAssignable(true);
            Bw().Add((App.Model.PropertyDefinition)resourceName);
            Bw().Add((App.Model.PropertyDefinition)changeoverLogicName);
            Bw().Add((App.Model.PropertyDefinition)entityType);
            Bw().Add((App.Model.PropertyDefinition)entityObject);
            Bw().Add((App.Model.PropertyDefinition)delayMultiplier);
            Bw().Add((App.Model.PropertyDefinition)saveSetupTime);
        }
        public override App.Model.ObjectInstance CreateInstance(string name)
        {
            return new ChangeoverStepInstance(name, base.HXo);
        }
    }

    internal class ChangeoverStepInstance : App.Facility.DefinitionBase<ChangeoverStep>
    {
        private App.Properties.ObjectNameProperty resourceProperty;
        private App.Elements.ObjectReferenceProperty changeoverLogicProperty;
        private App.Storage.EnumPropertyItem entityTypeProperty;
        private App.Properties.ObjectNameProperty entityObjectProperty;
        private App.Storage.ExpressionProperty delayMultiplierProperty;
        private App.Facility.StateReference saveSetupTimeProperty;
        /// <summary>
        /// These delegates are created once in the constructor and shared by every scheduled item
        /// this instance makes, so each callback runs on this instance with the item passed in.
        /// </summary>
        private readonly Func<AgentStatistics.ScheduledItem, double> delayMultiplierFunc;
        private readonly AgentStatistics.BreakpointHandler interruptedHandler;
        private readonly AgentStatistics.BreakpointHandler resumedHandler;
        private readonly AgentStatistics.BreakpointHandler delayFinishedHandler;

        public ChangeoverStepInstance(string name, AgentStatistics.ModelContext context) : base(name, context)
        {
            this.delayMultiplierFunc = new Func<AgentStatistics.ScheduledItem, double>(this.GetDelayMultiplier);
            this.interruptedHandler = new AgentStatistics.BreakpointHandler(this.OnInterrupted);
            this.resumedHandler = new AgentStatistics.BreakpointHandler(this.OnResumed);
            this.delayFinishedHandler = new AgentStatistics.BreakpointHandler(this.OnDelayFinished);
        }
        protected override void BindToPropertyInstances()
        {
            // The names must match the definitions built in ChangeoverStep; a result of another
            // type leaves the field null through the `as` cast.
            this.ResourceProperty = (object)propertyGroup.A(p => p.Name == "ResourceName", App.Bindings.RuleOrigin.Cod) as App.Properties.ObjectNameProperty;
            this.ChangeoverLogicProperty = (object)propertyGroup.A(p => p.Name == "ChangeoverLogicName", App.Bindings.RuleOrigin.Cod) as App.Elements.ObjectReferenceProperty;
            this.EntityTypeProperty = (object)propertyGroup.A(p => p.Name == "EntityType", App.Bindings.RuleOrigin.Cod) as App.Storage.EnumPropertyItem;
            this.EntityObjectProperty = (object)propertyGroup.A(p => p.Name == "EntityObject", App.Bindings.RuleOrigin.Cod) as App.Properties.ObjectNameProperty;
            this.DelayMultiplierProperty = (object)propertyGroup.A(p => p.Name == "DelayMultiplier", App.Bindings.RuleOrigin.Cod) as App.Storage.ExpressionProperty;
            this.SaveSetupTimeProperty = (object)propertyGroup.A(p => p.Name == "SaveSetupTime", App.Bindings.RuleOrigin.Cod) as App.Facility.StateReference;
            base.BindToPropertyInstances();
        }
        public App.Properties.ObjectNameProperty ResourceProperty
        {
            get
            {
                return this.resourceProperty;
            }
            private set
            {
                this.resourceProperty = value;
            }
        }
        public App.Elements.ObjectReferenceProperty ChangeoverLogicProperty
        {
            get
            {
                return this.changeoverLogicProperty;
            }
            private set
            {
                this.changeoverLogicProperty = value;
            }
        }
        public App.Storage.EnumPropertyItem EntityTypeProperty
        {
            get
            {
                return this.entityTypeProperty;
            }
            private set
            {
                this.entityTypeProperty = value;
            }
        }
        public App.Properties.ObjectNameProperty EntityObjectProperty
        {
            get
            {
                return this.entityObjectProperty;
            }
            private set
            {
                this.entityObjectProperty = value;
            }
        }
        public App.Storage.ExpressionProperty DelayMultiplierProperty
        {
            get
            {
                return this.delayMultiplierProperty;
            }
            private set
            {
                this.delayMultiplierProperty = value;
            }
        }
        public App.Facility.StateReference SaveSetupTimeProperty
        {
            get
            {
                return this.saveSetupTimeProperty;
            }
            private set
            {
                this.saveSetupTimeProperty = value;
            }
        }
        public override void Execute(App.Tokens.TokenRunSpace token)
        {
            App.Facility.ObjectRunSpace resource = App.Bindings.ElementResolver.ResolveSpecificObject<App.Facility.ObjectRunSpace>((AutoCompleteProviders.IRunSpaceContext)token, (App.Model.PropertyInstance)this.ResourceProperty, false);
            App.Inventory.ConstraintLogicRunSpace changeoverLogic = App.Bindings.ElementResolver.ResolveSpecificElement<App.Inventory.ConstraintLogicRunSpace>((AutoCompleteProviders.IRunSpaceContext)token, (App.Model.PropertyInstance)this.ChangeoverLogicProperty, false, false);
            App.Facility.ObjectRunSpace entity = App.Bindings.ElementResolver.ResolveElementFromObject<App.Facility.ObjectRunSpace>((AutoCompleteProviders.IRunSpaceContext)token, this.EntityTypeProperty, (App.Model.PropertyInstance)this.EntityObjectProperty, false, false);
            // If the resource, the logic or the entity fails to resolve, the step exits through
            // PrimaryExit.A with false, and no delay or setup time is recorded.
            if (resource == null || changeoverLogic == null || entity == null)
            {
                PrimaryExit.A(token, false);
                return;
            }
            // Worked example: a constraint value of 10 and a multiplier of 1.5 give a delay of 15.
            // A multiplier of 0 gives 0, which skips scheduling.
            double delay = changeoverLogic.GetConstraintValue(token, resource, entity);
            double multiplier = (double)this.DelayMultiplierProperty.F(token, token.ParentObjectRunSpace2);
            // A negative multiplier is reported but still applied. With a positive constraint
            // value the delay then turns negative and takes the immediate path below, where that
            // negative value is saved as the setup time.
            if (multiplier < 0.0)
            {
                App.Bindings.ErrorReporter.Report((AutoCompleteProviders.IRunSpaceContext)token, string.Format(AddInContexts.ResourceStrings.ln(), (object)multiplier.ToString(), (object)string.Empty, (object)this.DelayMultiplierProperty.bD()));
            }
            delay *= multiplier;
            // Only a positive delay is scheduled. The step then returns without exiting, leaving
            // the exit to OnDelayFinished, the item's Handler.
            if (delay > 0.0)
            {
                AgentStatistics.ScheduledItem item = ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetModelRecord().A();
                // Due time is GetTimeSource().d() plus the delay; for example, d() of 100 and a
                // delay of 15 give 115.
                item.DueTime(token.GetTimeSource().d() + delay);
                // The snapshot starts with 0.0 as the setup time already run. The handlers read
                // the token back from Entity, the resource from FromOperation, the changeover
                // logic from Resource and the entity from ToOperation.
                item.State(new Constraints.ChangeoverSnapshot(token, resource, changeoverLogic, entity, 0.0));
                item.Handler(this.delayFinishedHandler);
                // DelayCurve gets the initial multiplier and GetDelayMultiplier, which
                // re-evaluates the expression for the snapshot's token each time it is called.
                item.DelayCurve(new AgentStatistics.DelayCurve(multiplier, this.delayMultiplierFunc));
                // The CompletedHandler slot is bound to OnInterrupted and StartedHandler to
                // OnResumed, so the resource constraint is ended in OnInterrupted and begun again
                // in OnResumed.
                item.CompletedHandler(this.interruptedHandler);
                item.StartedHandler(this.resumedHandler);
                token.AddScheduledItem(item);
                // Delays above double.Epsilon are passed to GetTimeSource().A and the rest to
                // GetTimeSource().D, each after its own trace.
                if (delay > double.Epsilon)
                {
                    if (token.TraceFlag)
                    {
                        string format = AddInContexts.ResourceStrings.aqP();
                        string message = string.Format(format,
                            ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(delay, (UnitType)1).ToString(),
                            ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(item.DueTime(), (UnitType)1).ToString(),
                            ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetUnitLabel((UnitType)1),
                            item.DelayCurve().BaseDelay().ToString());
                        token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message);
                    }
                    token.GetTimeSource().A(item);
                }
                else
                {
                    if (token.TraceFlag)
                    {
                        var message = string.Format(AddInContexts.ResourceStrings.aqp(), (object)((App.Elements.ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(token.GetTimeSource().d(), (UnitType)1).ToString(), (object)((App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetUnitLabel((UnitType)1));
                        token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message);
                    }
                    token.GetTimeSource().D(item);
                }
                // The constraint is begun only on the scheduled path; the immediate path below
                // never begins or ends a constraint on the changeover logic.
                changeoverLogic.BeginConstraint(resource);
                return;
            }
            // A zero or negative delay is saved as the setup time exactly as computed, and the
            // token exits with false at once.
            SaveSetupTime(token, this.SaveSetupTimeProperty, delay);
            PrimaryExit.A(token, false);
        }
        private double GetDelayMultiplier(AgentStatistics.ScheduledItem item)
        {
            // The item's state must be a ChangeoverSnapshot, as every item made in Execute or by
            // the handlers carries one; the token for evaluation comes from its Entity.
            Constraints.ChangeoverSnapshot snapshot = (Constraints.ChangeoverSnapshot)item.State();
            App.Tokens.TokenRunSpace token = snapshot.Entity;
            double result = (double)this.DelayMultiplierProperty.F(token, token.ParentObjectRunSpace2);
            // Negative results are reported and returned unchanged, the same as in Execute.
            if (result < 0.0)
            {
                App.Bindings.ErrorReporter.Report((AutoCompleteProviders.IRunSpaceContext)token, string.Format(AddInContexts.ResourceStrings.ln(), (object)result.ToString(), (object)string.Empty, (object)this.DelayMultiplierProperty.bD()));
            }
            return result;
        }
        private void OnInterrupted(AgentStatistics.ScheduledItem item)
        {
            Constraints.ChangeoverSnapshot snapshot = (Constraints.ChangeoverSnapshot)item.State();
            App.Tokens.TokenRunSpace token = snapshot.Entity;
            App.Facility.ObjectRunSpace resource = snapshot.FromOperation;
            App.Inventory.ConstraintLogicRunSpace changeoverLogic = snapshot.Resource;
            App.Facility.ObjectRunSpace entity = snapshot.ToOperation;
            // Run time adds the span since snapshot.StartTime to the stored total. For example,
            // Duration 0, StartTime 5 and d() of 8 give 3; a second pause with Duration 3, from
            // StartTime 12 to d() of 14, gives 5.
            double elapsed = snapshot.Duration + (token.GetTimeSource().d() - snapshot.StartTime);
            // Setup time already run means a resumption began a skip constraint; else the one
            // begun in Execute is in effect.
            if (snapshot.Duration > 0.0)
                changeoverLogic.EndSkipConstraint(resource);
            else
                changeoverLogic.EndConstraint(resource);
            // The item's state is replaced with a new snapshot rather than edited, and the total
            // in Duration is what OnResumed and OnDelayFinished read next.
            item.State(new Constraints.ChangeoverSnapshot(token, resource, changeoverLogic, entity, elapsed));
            if (token.TraceFlag)
            {
                string message = string.Format(AddInContexts.ResourceStrings.aqR(), (object)((App.Elements.ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(item.DueTime(), (UnitType)1).ToString(), (object)((App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetUnitLabel((UnitType)1));
                token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message);
            }
        }
        /// <summary>
        /// On resumption the duration so far is carried over unchanged, and once some setup time
        /// has run a skip constraint begins in place of the normal one.
        /// </summary>
        private void OnResumed(AgentStatistics.ScheduledItem item)
        {
            Constraints.ChangeoverSnapshot snapshot = (Constraints.ChangeoverSnapshot)item.State();
            App.Tokens.TokenRunSpace token = snapshot.Entity;
            App.Facility.ObjectRunSpace resource = snapshot.FromOperation;
            App.Inventory.ConstraintLogicRunSpace changeoverLogic = snapshot.Resource;
            App.Facility.ObjectRunSpace entity = snapshot.ToOperation;
            double value = snapshot.Duration;
            if (value > 0.0)
                changeoverLogic.BeginSkipConstraint(resource);
            else
                changeoverLogic.BeginConstraint(resource);
            item.State(new Constraints.ChangeoverSnapshot(token, resource, changeoverLogic, entity, value));
            if (token.TraceFlag)
            {
                // The trace shows time left as the due time minus GetTimeSource().d(); for
                // example, due 115 at d() of 110 shows 5.
                double remaining = item.DueTime() - token.GetTimeSource().d();
                string format = AddInContexts.ResourceStrings.aqQ();
                string message = string.Format(format,
                    ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(remaining, (UnitType)1).ToString(),
                    ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(item.DueTime(), (UnitType)1).ToString(),
                    ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetUnitLabel((UnitType)1),
                    item.DelayCurve().BaseDelay().ToString());
                token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message);
            }
        }
        private void OnDelayFinished(AgentStatistics.ScheduledItem item)
        {
            Constraints.ChangeoverSnapshot snapshot = (Constraints.ChangeoverSnapshot)item.State();
            App.Tokens.TokenRunSpace token = snapshot.Entity;
            App.Facility.ObjectRunSpace resource = snapshot.FromOperation;
            App.Inventory.ConstraintLogicRunSpace changeoverLogic = snapshot.Resource;
            // Total setup time to save: for example, 3 already run plus a span from StartTime 12
            // to d() of 24 gives 15.
            double elapsed = snapshot.Duration + (token.GetTimeSource().d() - snapshot.StartTime);
            // This ends the constraint in effect: the skip constraint a resumption began after
            // some setup time had run, else the one begun in Execute.
            if (snapshot.Duration > 0.0)
                changeoverLogic.EndSkipConstraint(resource);
            else
                changeoverLogic.EndConstraint(resource);
            // The item is removed from the token before the setup time is saved and before
            // PrimaryExit.A, which is called here with the token alone.
            token.RemoveScheduledItem(item);
            SaveSetupTime(token, this.SaveSetupTimeProperty, elapsed);
            PrimaryExit.A(token);
        }
        private static void SaveSetupTime(App.Tokens.TokenRunSpace token, App.Facility.StateReference stateProperty, double setupTime)
        {
            App.Expressions3.StateReference state = App.Bindings.ElementResolver.ResolveStateOfType((AutoCompleteProviders.IRunSpaceContext)token, stateProperty, App.Bindings.ElementResolver.StateValueDataType.DateTime);
            // Assignment happens only when the resolved state's Kind is 0; any other Kind leaves
            // the state untouched and writes no trace.
            if (state.Kind == 0)
            {
                if (token.TraceFlag)
                {
                    token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, string.Format(AddInContexts.ResourceStrings.aqq(), (object)state.QualifiedName((AutoCompleteProviders.IRunSpaceContext)token)));
                }
                App.Bindings.StateVariableAssigner.Assign(token, new App.Bindings.ResolvedSlot<App.Facility.StateReference>(stateProperty), state, (Engine.ExpressionValue)setupTime);
            }
        }
    }
}
