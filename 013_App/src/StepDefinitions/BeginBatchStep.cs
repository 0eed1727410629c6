/*
 * Defines two step instances that act on a token. BatchStep2 fills its four property fields by
 * name in BindToPropertyInstances. Its Execute reads those fields to resolve an entity and a batch
 * logic, then either hands both to the run-space stage pool, or reports an entity that is not in a
 * plain location and then calls EnqueueEntity and Rent on the batch member pool. BeginStep is a
 * typed step named "Begin" whose CreateInstance builds BeginStepInstance. That instance either
 * exits at once or, on a root process flow, suspends the entity and exits later from a scheduled
 * callback.
 */
namespace StepDefinitions
{
    internal class BatchStep2 : App.Facility.DefinitionBase<BatchStep>
    {
        private App.Storage.EnumPropertyItem entityTypeProperty;
        private App.Elements.ObjectReferenceProperty entityObjectProperty;
        private App.Elements.ObjectReferenceProperty batchLogicProperty;
        private App.Storage.EnumPropertyItem batchQueueTypeProperty;

        public BatchStep2(string name, AgentStatistics.ModelContext context) : base(name, context)
        {
        }
        protected override void BindToPropertyInstances()
        {
            // Each lookup passes propertyGroup.A a predicate on one stored property name, and the
            // `as` cast leaves a field null when the match is of another type. All four fields are
            // set before base.BindToPropertyInstances runs, and Execute reads all of them.
            this.EntityTypeProperty = (object)propertyGroup.A(p => p.Name == "EntityType", App.Bindings.RuleOrigin.Cod) as App.Storage.EnumPropertyItem;
            this.EntityObjectProperty = (object)propertyGroup.A(p => p.Name == "EntityObject", App.Bindings.RuleOrigin.Cod) as App.Elements.ObjectReferenceProperty;
            this.BatchLogicProperty = (object)propertyGroup.A(p => p.Name == "BatchLogicName", App.Bindings.RuleOrigin.Cod) as App.Elements.ObjectReferenceProperty;
            this.BatchQueueTypeProperty = (object)propertyGroup.A(p => p.Name == "BatchQueueType", App.Bindings.RuleOrigin.Cod) as App.Storage.EnumPropertyItem;
            base.BindToPropertyInstances();
        }
        public App.Storage.EnumPropertyItem EntityTypeProperty
        {
            get
            {
                return entityTypeProperty;
            }
            private set
            {
                entityTypeProperty = value;
            }
        }
        public App.Elements.ObjectReferenceProperty EntityObjectProperty
        {
            get
            {
                return entityObjectProperty;
            }
            private set
            {
                entityObjectProperty = value;
            }
        }
        public App.Elements.ObjectReferenceProperty BatchLogicProperty
        {
            get
            {
                return batchLogicProperty;
            }
            private set
            {
                batchLogicProperty = value;
            }
        }
        public App.Storage.EnumPropertyItem BatchQueueTypeProperty
        {
            get
            {
                return batchQueueTypeProperty;
            }
            private set
            {
                batchQueueTypeProperty = value;
            }
        }
        public override App.Model.PropertyInstance GetPropertyForLoad(string name, AddInContexts.LoadContext context)
        {
            // When context.L() is below 172 and Csv.NameComparer.a(name, "Category") holds, a
            // value saved under "Category" is loaded into BatchQueueTypeProperty. For example, L()
            // of 171 with "Category" returns that property, while 172 falls through to the base
            // lookup.
            if (context.L() < 172 && Csv.NameComparer.a(name, "Category"))
            {
                return this.BatchQueueTypeProperty;
            }
            return base.GetPropertyForLoad(name, context);
        }
        public override void Execute(App.Tokens.TokenRunSpace token)
        {
            App.Containers.TravelingEntity entity = App.Bindings.ElementResolver.ResolveElementFromObject<App.Containers.TravelingEntity>((AutoCompleteProviders.IRunSpaceContext)token, this.EntityTypeProperty, (App.Model.PropertyInstance)this.EntityObjectProperty, false, false);
            App.Inventory.BatchLogicRunSpace batchLogic = App.Bindings.ElementResolver.ResolveSpecificElement<App.Inventory.BatchLogicRunSpace>((AutoCompleteProviders.IRunSpaceContext)token, (App.Model.PropertyInstance)this.BatchLogicProperty, false, false);
            // If either resolution fails, the step ends through PrimaryExit.A with false before
            // the queue type is ever read.
            if (entity == null || batchLogic == null)
            {
                PrimaryExit.A(token, false);
                return;
            }
            // A BatchCategories value of 0 sends the entity and the logic to the stage pool and
            // returns, skipping the location checks below. Any other value takes the batch-member
            // path.
            if ((Dorvetec.DorvetecEnums.BatchCategories)(object)this.BatchQueueTypeProperty.GetEnumValue((AutoCompleteProviders.IRunSpaceContext)token, token.ParentObjectRunSpace2) == (Dorvetec.DorvetecEnums.BatchCategories)0)
            {
                ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetStagePool().A(token, entity, batchLogic);
                return;
            }
            // The entity is checked in order: a LocationState other than 0 is reported with its
            // number; otherwise a current location of BatchMembersQueue or Link is reported with
            // its description. No return follows either report, so once Report comes back,
            // EnqueueEntity and Rent still run.
            bool stateIsDefault = entity.LocationState() == 0;
            if (!stateIsDefault)
            {
                App.Bindings.ErrorReporter.Report((AutoCompleteProviders.IRunSpaceContext)token, string.Format(AddInContexts.ResourceStrings.kA(), (object)entity.HierarchicalName, (object)entity.LocationState().ToString()));
            }
            else if (entity.CurrentLocationType == Dorvetec.EntityLocationType.BatchMembersQueue || entity.CurrentLocationType == Dorvetec.EntityLocationType.Link)
            {
                App.Bindings.ErrorReporter.Report((AutoCompleteProviders.IRunSpaceContext)token, string.Format(AddInContexts.ResourceStrings.ka(), (object)entity.HierarchicalName, (object)entity.CurrentLocationDescriptionString));
            }
            entity.EnqueueEntity(token);
            ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetBatchMemberPool().Rent(token, entity, batchLogic);
        }
    }

    /// <summary>
    /// A typed step registered as "Begin" with no property definitions of its own; CreateInstance
    /// passes the new name and base.HXo to BeginStepInstance.
    /// </summary>
    internal class BeginStep : App.Facility.TypedStep<BeginStep>
    {
        public BeginStep(AgentStatistics.ModelContext context) : base("Begin", context, default(System.Nullable<System.ValueTuple<string, string, string>>))
        {
        }
        public override App.Model.ObjectInstance CreateInstance(string name)
        {
            return new BeginStepInstance(name, base.HXo);
        }
    }

    internal class BeginStepInstance : App.Facility.DefinitionBase<BeginStep>
    {
        /// <summary>
        /// Built once in the constructor, so every scheduled item reuses the same delegate to
        /// OnDelayElapsed instead of allocating a new one on each Execute.
        /// </summary>
        private readonly AgentStatistics.BreakpointHandler delayElapsedHandler;

        public BeginStepInstance(string name, AgentStatistics.ModelContext context) : base(name, context)
        {
            this.delayElapsedHandler = new AgentStatistics.BreakpointHandler(this.OnDelayElapsed);
        }
        public override void Execute(App.Tokens.TokenRunSpace token)
        {
            // Only a root process flow is deferred: its entity, if any, is suspended, and a
            // scheduled item carrying the token with due time 0.0 is added to the token. The exit
            // then happens later in OnDelayElapsed with true. Any other flow traces and exits
            // right away with false.
            if (token.GetProcessFlow().IsRoot())
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(AddInContexts.ResourceStrings.aqL(), (object)token.GetProcessFlow().HierarchicalName);
                    token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message);
                }
                token.GetEntity()?.Suspend();
                AgentStatistics.ScheduledItem item = ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetModelRecord().A();
                item.Handler(this.delayElapsedHandler);
                item.State(token);
                item.DueTime(0.0);
                token.AddScheduledItem(item);
                return;
            }
            if (token.TraceFlag)
            {
                string message = string.Format(AddInContexts.ResourceStrings.aqk(), (object)token.GetProcessFlow().HierarchicalName);
                token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message);
            }
            PrimaryExit.A(token, false);
        }
        private void OnDelayElapsed(AgentStatistics.ScheduledItem item)
        {
            // The item's state is the token stored by Execute. The item is taken off the token
            // before the exit is called.
            App.Tokens.TokenRunSpace token = item.State() as App.Tokens.TokenRunSpace;
            token.RemoveScheduledItem(item);
            if (token.TraceFlag)
            {
                string message = string.Format(AddInContexts.ResourceStrings.aqk(), (object)token.GetProcessFlow().HierarchicalName);
                token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message);
            }
            PrimaryExit.A(token, true);
        }
        public override string TraceName
        {
            get
            {
                // For a definition named Begin, this gives "[Begin]".
                return string.Format("[{0}]", (object)definition.Name);
            }
        }
        public override bool IsWorthProfiling
        {
            get
            {
                return false;
            }
        }
        public override bool IsImplicitlyRooted
        {
            get
            {
                return true;
            }
        }
    }
}
