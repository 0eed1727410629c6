namespace Steps
{
    using AddInContexts;
    using AgentStatistics;
    using App.Bindings;
    using App.Collections;
    using App.Containers;
    using App.Diagnostics;
    using App.Elements;
    using App.Expressions2;
    using App.Facility;
    using App.Model;
    using App.Storage;
    using App.Tokens;
    using Dorvetec.Containers;
    using Dorvetec.DorvetecEnums;

    /// <summary>
    /// Select Visit Step
    /// </summary>
    [StepCategory("Entity")]
    internal class SelectVisitStep : TypedStep<SelectVisitStep>
    {
        /// <summary>
        /// Initializes a new instance of the class. Called when custom step is constructed
        /// </summary>
        /// <param name="pContext">The model context.</param>
        public SelectVisitStep(ModelContext pContext) : base(
              "SelectVisit"
            , pContext
            , new (string, string, string)?(("Failed", ResourceStrings.SelectVisitFailedExitDescription(), ResourceStrings.SelectVisitFailedExitDisplayName()))
            )
        {
            // The failure exit comes from the base constructor call. The primary exit is named
            // "OK" here, and Execute uses "Failed" only when no visit request qualifies.
            SetDescription(ResourceStrings.SelectVisitStepDescription());

            // Execution Section properties
            ExitPointItem().Name = "OK";
            ExitPointItem().Description = ResourceStrings.SelectVisitOkExitDescription();
            ExitPointItem().DisplayName = ResourceStrings.SelectVisitOkExitDisplayName();

            // entity type
            EnumPropertyDefinition enityType = new(
                "EntityType"
                , typeof(SetValueObjectType))
            {
                DisplayName = ResourceStrings.SelectVisitEntityTypeDisplayName(),
                Description = ResourceStrings.SelectVisitEntityTypeDescription(),
                DefaultString = SetValueObjectType.AssociatedObject.ToString(),
                CategoryName = ResourceStrings.BasicLogicCategory()
            };

            // named entity
            ElementReferenceProperty namedEntity = new("EntityObject")
            {
                DisplayName = ResourceStrings.SelectVisitEntityObjectDisplayName(),
                Description = ResourceStrings.SelectVisitEntityObjectDescription(),
                DefaultString = string.Empty,
                RequiredValue = false,
                CategoryName = ResourceStrings.BasicLogicCategory()
            };
            namedEntity.SwitchProperty = enityType;
            // The entity reference applies only when EntityType holds switch value 2. This number
            // is tied to the order of SetValueObjectType.
            namedEntity.SetSwitchValue(2);

            // Selection goal
            EnumPropertyDefinition rp_SelectionGoal = new(
                           "SelectionGoal"
                         , typeof(TripSelectionGoal))
            {
                Description = ResourceStrings.SelectVisitSelectionGoalDescription(),
                DisplayName = ResourceStrings.SelectVisitSelectionGoalDisplayName(),
                DefaultString = TripSelectionGoal.FirstInQueue.ToString(),
                CategoryName = ResourceStrings.AdvancedOptionsCategory()
            };

            // Add new property to instance property list
            GetInstancePropertyList().Add(enityType);
            // These property names must match the lookups in
            // SelectVisitInstance.BindToPropertyInstances and the names stored in saved models.
            GetInstancePropertyList().Add(namedEntity);
            GetInstancePropertyList().Add(rp_SelectionGoal);
        }

        /// <summary>
        /// This function is called when the step is used.
        /// </summary>
        /// <param name="pObject">The name of the custom step.</param>
        /// <returns>SelectVisit Instance</returns>
        public override ObjectInstance CreateInstance(string pObject)
        {
            // Each process use gets its own instance.
            return new SelectVisitInstance(pObject, this.Context);
        }
    }

    /// <summary>
    /// A new instance of this step is created when this custom step is added to a process.
    /// </summary>
    internal class SelectVisitInstance : DefinitionBase<SelectVisitStep>
    {
        EnumPropertyItem _entityType;
        ObjectReferenceProperty _entity;
        EnumPropertyItem _selectionGoal;

        /// <summary>
        /// Constructor called when the step object is created.
        /// </summary>
        /// <param name="pName">The name of the step.</param>
        /// <param name="pContext">The model context.</param>
        public SelectVisitInstance(string pName, ModelContext pContext) : base(pName, pContext) { }

        /// <summary>
        /// Configures all the properties 
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            // entity type
            _entityType = propertyGroup.GetProperty(p => p.Name == "EntityType", RuleOrigin.Default) as EnumPropertyItem;
            // entity object
            _entity = propertyGroup.GetProperty(p => p.Name == "EntityObject", RuleOrigin.Default) as ObjectReferenceProperty;
            // Selection goal
            _selectionGoal = propertyGroup.GetProperty(p => p.Name == "SelectionGoal", RuleOrigin.Default) as EnumPropertyItem;
            // The fields are bound before the base call runs.
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public EnumPropertyItem EntityTypeProperty => _entityType;

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public ObjectReferenceProperty EntityObjectProperty => _entity;

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public EnumPropertyItem SelectionGoalProperty => _selectionGoal;

        /// <summary>
        /// Convert any deprecated default values into the expected defaults. Ideally users should have updated their
        /// models to not have been using outdated defaults, however we support loading old models so we auto update
        /// them when we load them.
        /// </summary>
        /// <param name="pReader">The load context used to get values from the file.</param>
        public override void LoadOldDefaultValuesForLoadFrom(LoadContext pReader)
        {
            // Convert the value of the EntityType property for older models
            if (pReader.LibraryVersion() < 73)
            {
                // Models saved before library version 73 get NotDefined as the entity type. The
                // base conversion below must still run.
                this.EntityTypeProperty.Expression = Dorvetec.DorvetecEnums.ResourceType.ParentObject.ToString();
            }

            base.LoadOldDefaultValuesForLoadFrom(pReader);  // Must call the base class!
        }

        /// <summary>
        /// This method runs when an entity arrives at this step.
        /// </summary>
        /// <param name="pToken">The process execution token reference.</param>
        public override void Execute(TokenRunSpace pToken)
        {
            // Entity being routed
            TravelingEntity entity = ElementResolver.ResolveElementFromObject<TravelingEntity>(pToken, this.EntityTypeProperty, this.EntityObjectProperty, false, false);
            // If no entity resolves, the step leaves by the primary exit without choosing
            // anything.
            if (entity != null)
            {
                // Unlike the drop-off step, the goal is evaluated against the token's parent
                // object, not against the resolved entity.
                TripSelectionGoal goal = (TripSelectionGoal)this.SelectionGoalProperty.GetEnumValue(pToken, pToken.ParentObjectRunSpace2);
                if (pToken.TraceFlag)
                {
                    string pMessage = string.Format(ResourceStrings.SelectVisitTraceStart(), entity.HierarchicalName, entity.IsRoot().NumberInQueue);
                    pToken.traceMethod(pToken, ExperimentPhase.Member0, pMessage);
                }

                // The pattern is the same as for drop-off: "largest" goals are negated so that one
                // strict less-than keeps the best request. For example, priorities 2 and 7 under
                // LargestPriority become -2 and -7, and the request with priority 7 is picked.
                IVisitRequest item = null;
                IVisitRequest pickup = null;
                // Positive infinity ensures the first eligible request is taken. A request whose
                // utility is NaN can never be chosen.
                double bestUtility = double.PositiveInfinity;
                // The enumerator is disposed in the finally block even when an eligibility check
                // or a distance lookup throws.
                LinkedQueue<IVisitRequest>.QueueEnumerator requests = entity.IsRoot().Items().Enumerate();
                try
                {
                    while (requests.MoveNext())
                    {
                        item = requests.Current.Value;
                        if (!item.IsEligibleForSelectVisitSelection(pToken, entity))
                        {
                            continue;
                        }

                        // FirstInQueue returns the first eligible request in queue order without
                        // computing any distance or priority.
                        if (goal == TripSelectionGoal.FirstInQueue)
                        {
                            pickup = item;
                            break;
                        }

                        double utility;

                        if (goal == TripSelectionGoal.SmallestDistance || goal == TripSelectionGoal.LargestDistance)
                        {
                            // Unlike the drop-off step, there is no null guard here, so the
                            // VisitTarget of a request is passed as is to the distance lookup.
                            utility = entity.GetShortestPathDistanceToNode(item.VisitTarget);
                        }
                        else
                        {
                            // Get the visit request priority
                            utility = item.VisitRequestPriority;
                        }

                        if (goal == TripSelectionGoal.LargestDistance || goal == TripSelectionGoal.LargestPriority)
                        {
                            utility = -1.0 * utility;
                        }

                        // The comparison is strict, so ties keep the request that is earlier in
                        // the queue.
                        if (utility < bestUtility)
                        {
                            pickup = item;
                            bestUtility = utility;
                        }
                    }
                }
                finally
                {
                    requests.Dispose();
                }

                // Nothing was chosen because the queue was empty or every request failed the
                // eligibility check. The step then leaves by the failure exit.
                if (pickup == null)
                {
                    if (pToken.TraceFlag)
                    {
                        string pMessage2 = string.Format(ResourceStrings.SelectVisitTraceNoneSelected(), entity.HierarchicalName);
                        pToken.traceMethod(pToken, ExperimentPhase.Member0, pMessage2);
                    }

                    AlternateExit.Continue(pToken, false);
                    return;
                }

                if (pToken.TraceFlag)
                {
                    string pMessage3 = string.Format(ResourceStrings.SelectVisitTraceSelected(), entity.HierarchicalName, pickup.VisitTarget?.HierarchicalName ?? "Nothing");
                    pToken.traceMethod(pToken, ExperimentPhase.Member0, pMessage3);
                }

                // Only the entity's destination is changed. The chosen request stays in the queue.
                entity.DestinationNode = pickup.VisitTarget;
            }

            PrimaryExit.Continue(pToken, false);
        }
    }
}
