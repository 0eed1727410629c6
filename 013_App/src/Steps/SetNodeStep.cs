namespace Steps
{
    using AddInContexts;
    using AgentStatistics;
    using App.Bindings;
    using App.Containers;
    using App.Elements;
    using App.Facility;
    using App.Inventory;
    using App.Model;
    using App.Properties;
    using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
    using ExpressionProperty = App.Storage.ExpressionProperty;
    using App.Storage;
    using App.Tokens;
    using Constraints;
    using Csv;
    using Dorvetec.Containers;
    using Dorvetec.DorvetecEnums;

    /// <summary>
    /// Set Node Step
    /// </summary>
    [StepCategory("Common Steps")]
    internal class SetNodeStep : TypedStep<SetNodeStep>
    {
        /// <summary>
        /// Initializes a new instance of the class. Called when custom step is constructed
        /// </summary>
        /// <param name="pContext">The model context.</param>
        public SetNodeStep(ModelContext pContext) : base(
              "SetNode"
            , pContext
            , null)
        {
            // A null exit tuple means there is only the primary exit. A token that cannot route
            // now is held by the pooled run and not sent out of a second exit.
            SetDescription(ResourceStrings.SetNodeStepDescription());

            // entity type
            EnumPropertyDefinition enityType = new(
                "EntityType"
                , typeof(SetValueObjectType))
            {
                DisplayName = ResourceStrings.SetNodeEntityTypeDisplayName(),
                Description = ResourceStrings.SetNodeEntityTypeDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = SetValueObjectType.AssociatedObject.ToString()
            };

            // named entity
            ElementReferenceProperty namedEntity = new("EntityObject")
            {
                DisplayName = ResourceStrings.SetNodeEntityObjectDisplayName(),
                Description = ResourceStrings.SetNodeEntityObjectDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            namedEntity.SwitchProperty = enityType;
            // The entity reference applies only when EntityType holds switch value 2.
            namedEntity.SetSwitchValue(2);

            // destination type
            EnumPropertyDefinition destinationType = new(
                "DestinationType"
                , typeof(DestinationModes))
            {
                DisplayName = ResourceStrings.SetNodeDestinationTypeDisplayName(),
                Description = ResourceStrings.SetNodeDestinationTypeDescription(),
                CategoryName = ResourceStrings.AdvancedOptionsCategory(),
                DefaultString = DestinationModes.Specific.ToString()
            };

            // node object
            ContainerElement nodeObject = new("NodeName")
            {
                DisplayName = ResourceStrings.SetNodeNodeNameDisplayName(),
                Description = ResourceStrings.SetNodeNodeNameDescription(),
                CategoryName = ResourceStrings.AdvancedOptionsCategory(),
                NullString = NodeObject.NoDestinationLabel,
                DefaultString = NodeObject.NoDestinationLabel,
                RequiredValue = false
            };
            nodeObject.SwitchProperty = destinationType;
            // The node name applies to DestinationType value 0, the node ID number to value 3, and
            // the match condition to value 2. Each value is a position in DestinationModes, so
            // reordering that enum rebinds these properties.
            nodeObject.SetSwitchValue(0);

            // Number Property
            ExpressionPropertyDefinition number = new("NodeIDNumber")
            {
                DisplayName = ResourceStrings.SetNodeNodeIdNumberDisplayName(),
                Description = ResourceStrings.SetNodeNodeIdNumberDescription(),
                CategoryName = ResourceStrings.AdvancedOptionsCategory(),
                DefaultString = "",
                RequiredValue = false
            };
            number.SwitchProperty = destinationType;
            // This is the switch value for the node number property. It must stay in step with the
            // DestinationModes enum.
            number.SetSwitchValue(3);

            // Matching condition
            ExpressionPropertyDefinition matchCondition = new("MatchCondition")
            {
                DisplayName = ResourceStrings.SetNodeMatchConditionDisplayName(),
                Description = ResourceStrings.SetNodeMatchConditionDescription(),
                CategoryName = ResourceStrings.AdvancedOptionsCategory(),
                DefaultString = "",
                RequiredValue = false,
                SupportForeignStates = true
            };
            matchCondition.SwitchProperty = destinationType;
            // The match condition is used only when DestinationType is value 2. It is allowed to
            // read states of other objects.
            matchCondition.SetSwitchValue(2);

            // Route constraint logic
            RepeatingPropertyDefinition routeLogic = new("RouteConstraintLogic", this)
            {
                DisplayName = ResourceStrings.SetNodeRouteConstraintLogicDisplayName(),
                Description = ResourceStrings.SetNodeRouteConstraintLogicDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                RequiredValue = false
            };
            // Each repeat row names one constraint element. All rows are handed to
            // ConstraintManager.Create when the step runs.
            routeLogic.ChildDefinitions.Add(new ElementReferenceProperty("ConstraintLogicName", typeof(ConstraintElement))
            {
                DisplayName = ResourceStrings.SetNodeConstraintLogicNameDisplayName(),
                Description = ResourceStrings.SetNodeConstraintLogicNameDescription(),
                CategoryName = ResourceStrings.RouteConstraintCategory(),
                DefaultString = "",
                RequiredValue = false
            });

            // Auto Clear
            EnumPropertyDefinition autoClear = new("AutoClearIfVisitDifferentNode", typeof(BooleanType))
            {
                DisplayName = ResourceStrings.SetNodeAutoClearDisplayName(),
                Description = ResourceStrings.SetNodeAutoClearDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = "False"
            };

            // Add new property to instance property list
            GetInstancePropertyList().Add(enityType);
            GetInstancePropertyList().Add(namedEntity);
            GetInstancePropertyList().Add(destinationType);
            GetInstancePropertyList().Add(nodeObject);
            GetInstancePropertyList().Add(number);
            GetInstancePropertyList().Add(matchCondition);
            GetInstancePropertyList().Add(routeLogic);
            // The binding lookups depend on these property names. Older names are mapped in
            // GetPropertyForLoad so that saved models still load.
            GetInstancePropertyList().Add(autoClear);
        }

        /// <summary>
        /// This function is called when the step is used.
        /// </summary>
        /// <param name="pObject">The name of the custom step.</param>
        /// <returns>SetNode Instance</returns>
        public override ObjectInstance CreateInstance(string pObject)
        {
            // Each process use gets its own instance.
            return new SetNodeInstance(pObject, this.Context);
        }
    }

    /// <summary>
    /// A new instance of this step is created when this custom step is added to a process.
    /// </summary>
    internal class SetNodeInstance : DefinitionBase<SetNodeStep>
    {
        #region Properties

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public EnumPropertyItem EntityTypeProperty { get; private set; }

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public ObjectReferenceProperty EntityObjectProperty { get; private set; }

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public EnumPropertyItem DestinationTypeProperty { get; private set; }

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public NodeNameProperty NodeNameProperty { get; private set; }

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public ExpressionProperty NodeIdNumberProperty { get; private set; }

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public ExpressionProperty MatchConditionProperty { get; private set; }

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public RepeatGroup RouteConstraintLogicProperty { get; private set; }

        /// <summary>
        /// Get the bound instance to the property with this name
        /// </summary>
        public EnumPropertyItem AutoClearIfVisitDifferentNodeProperty { get; private set; }
        #endregion

        /// <summary>
        /// Constructor called when the step object is created.
        /// </summary>
        /// <param name="pName">The name of the step.</param>
        /// <param name="pContext">The model context.</param>
        public SetNodeInstance(string pName, ModelContext pContext) : base(pName, pContext) { }

        /// <summary>
        /// Configures all the properties 
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            // entity type
            EntityTypeProperty = propertyGroup.GetProperty(p => p.Name == "EntityType", RuleOrigin.Default) as EnumPropertyItem;
            // Entity name
            EntityObjectProperty = propertyGroup.GetProperty(p => p.Name == "EntityObject", RuleOrigin.Default) as ObjectReferenceProperty;
            // Destination type
            DestinationTypeProperty = propertyGroup.GetProperty(p => p.Name == "DestinationType", RuleOrigin.Default) as EnumPropertyItem;
            // Node object
            NodeNameProperty = propertyGroup.GetProperty(p => p.Name == "NodeName", RuleOrigin.Default) as NodeNameProperty;
            // Node number
            NodeIdNumberProperty = propertyGroup.GetProperty(p => p.Name == "NodeIDNumber", RuleOrigin.Default) as ExpressionProperty;
            // Match condition
            MatchConditionProperty = propertyGroup.GetProperty(p => p.Name == "MatchCondition", RuleOrigin.Default) as ExpressionProperty;
            // Route constraint logic
            RouteConstraintLogicProperty = propertyGroup.GetProperty(p => p.Name == "RouteConstraintLogic", RuleOrigin.Default) as RepeatGroup;
            // Auto Clear
            this.AutoClearIfVisitDifferentNodeProperty = propertyGroup.GetProperty(p => p.Name == "AutoClearIfVisitDifferentNode", RuleOrigin.Default) as EnumPropertyItem;
            // All eight properties are bound before the base call runs. A name that does not match
            // leaves its property null because of the "as" casts.
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// This is displayed in the grid of steps in the model window under the Summary column.
        /// </summary>
        /// <returns>The text string to display.</returns>
        public override string GetSummary()
        {
            // The summary shows the node name or the node number, depending on the destination
            // mode. Any other mode falls back to the base summary.
            if (NameComparer.AreEqual(this.DestinationTypeProperty.Expression, DestinationModes.Specific.ToString()))
            {
                return this.NodeNameProperty.Expression;
            }
            else if (NameComparer.AreEqual(this.DestinationTypeProperty.Expression, DestinationModes.IDNumber.ToString()))
            {
                return this.NodeIdNumberProperty.Expression;
            }

            return base.GetSummary();
        }

        /// <summary>
        /// This method runs when an entity arrives at this step.
        /// </summary>
        /// <param name="pToken">The process execution token reference.</param>
        public override void Execute(TokenRunSpace pToken)
        {
            // Entity being routed
            TravelingEntity entity = ElementResolver.ResolveElementFromObject<TravelingEntity>(pToken, this.EntityTypeProperty, this.EntityObjectProperty, false, false);
            // If no entity resolves, the step continues at once, with no routing and no
            // constraints built.
            if (entity == null)
            {
                PrimaryExit.Continue(pToken, false);
                return;
            }

            // The run is rented from a per-context pool together with constraints built from the
            // route logic rows. Every path must either dispose it or hand it to its connector.
            PooledStepRun pSetNode = pToken.GetRunSpaceContext().SetNodeRuns().Rent(this, pToken, entity, ConstraintManager.Create(pToken, entity, this.RouteConstraintLogicProperty, null));
            // When routing succeeds at once, the rented run goes back to the pool before the token
            // moves on, so the same pooled object is not reused while still in use.
            if (pSetNode.TryRoute())
            {
                pSetNode.Dispose();
                PrimaryExit.Continue(pToken, false);
                return;
            }

            // When routing does not succeed at once, the token does not leave here. Any later
            // continuation comes from the run's connector. If there is no connector, the run goes
            // back to the pool and the token moves on.
            var connector = pSetNode.Connector();
            if (connector == null)
            {
                pSetNode.Dispose();
                PrimaryExit.Continue(pToken, false);
                return;
            }

            connector.Resume();
        }

        /// <summary>
        /// This method is called when a property is to be loaded but there is no exact match because the property may have been renamed.
        /// </summary>
        /// <param name="pName">The name of the property (as read from the model)</param>
        /// <param name="pReader">The load context from the model.</param>
        /// <returns>The property if matches or null if none match</returns>
        public override PropertyInstance GetPropertyForLoad(string pName, LoadContext pReader)
        {
            // Before V55 the node number was read from the Expression property
            if (pReader.LibraryVersion() < 55 && NameComparer.IsNameMatch(pName, "Expression"))
            {
                // For models saved before version 55, the old "Expression" property is loaded as
                // the node ID number.
                return this.NodeIdNumberProperty;
            }

            // Before V78 EntityType was named ObjectType
            if (pReader.LibraryVersion() < 78 && NameComparer.IsNameMatch(pName, "ObjectType"))
            {
                // For models saved before version 78, "ObjectType" is loaded as EntityType.
                return this.EntityTypeProperty;
            }

            // Before V236 MatchCondition was named SearchExpression
            if (pReader.LibraryVersion() < 236 && NameComparer.IsNameMatch(pName, "SearchExpression"))
            {
                // For models saved before version 236, "SearchExpression" is loaded as
                // MatchCondition. Each mapping is checked only below its own version, so a newer
                // model with the same name falls through to the base class.
                return this.MatchConditionProperty;
            }

            // Any name not mapped above is left to the base class.
            return base.GetPropertyForLoad(pName, pReader);                 // Must call the base class!
        }
    }
}
