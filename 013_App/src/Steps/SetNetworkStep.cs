namespace Steps
{
    using AddInContexts;
    using AgentStatistics;
    using App.Bindings;
    using App.Containers;
    using App.Diagnostics;
    using App.Elements;
    using App.Facility;
    using App.Inventory;
    using App.Model;
    using App.Storage;
    using App.Tokens;
    using Csv;
    using Dorvetec.Containers;
    using Dorvetec.DorvetecEnums;

    /// <summary>
    /// Set Network Step
    /// </summary>
    [StepCategory("Entity")]
    internal class SetNetworkStep : TypedStep<SetNetworkStep>
    {
        /// <summary>
        /// Initializes a new instance of the class. Called when custom step is constructed
        /// </summary>
        /// <param name="pContext">The model context.</param>
        public SetNetworkStep(ModelContext pContext) : base(
              "SetNetwork"
            , pContext
            , null)
        {
            // A null exit tuple is passed to the base, so this step has only its primary exit.
            SetDescription(ResourceStrings.SetNetworkStepDescription());

            // entity type
            EnumPropertyDefinition enityType = new(
                "EntityType"
                , typeof(SetValueObjectType))
            {
                DisplayName = ResourceStrings.SetNetworkEntityTypeDisplayName(),
                Description = ResourceStrings.SetNetworkEntityTypeDescription(),
                DefaultString = SetValueObjectType.AssociatedObject.ToString(),
                CategoryName = ResourceStrings.BasicLogicCategory()
            };

            // named entity
            ElementReferenceProperty namedEntity = new("EntityObject")
            {
                DisplayName = ResourceStrings.SetNetworkEntityObjectDisplayName(),
                Description = ResourceStrings.SetNetworkEntityObjectDescription(),
                DefaultString = string.Empty,
                RequiredValue = false,
                CategoryName = ResourceStrings.BasicLogicCategory()
            };
            namedEntity.SwitchProperty = enityType;
            // The entity reference applies only when EntityType holds switch value 2. This number
            // is tied to the enum order.
            namedEntity.SetSwitchValue(2);

            // new network name
            ElementReferenceProperty networkName = new("NewNetworkName", typeof(NetworkElementInstance))
            {
                DisplayName = ResourceStrings.SetNetworkNewNetworkNameDisplayName(),
                Description = ResourceStrings.SetNetworkNewNetworkNameDescription(),
                NullString = NetworkElementDefinition.NoNetworkScopeName,
                DefaultString = NetworkElementDefinition.NoNetworkScopeName,
                CategoryName = ResourceStrings.AdvancedOptionsCategory(),
                RequiredValue = false
            };

            // Add new property to instance property list
            GetInstancePropertyList().Add(enityType);
            GetInstancePropertyList().Add(namedEntity);
            // The NewNetworkName property uses the no-network scope name both as its null value
            // and as its default. With the default, the step resolves no network.
            GetInstancePropertyList().Add(networkName);
        }

        /// <summary>
        /// This function is called when the step is used.
        /// </summary>
        /// <param name="pObject">The name of the custom step.</param>
        /// <returns>SetNetwork Instance</returns>
        public override ObjectInstance CreateInstance(string pObject)
        {
            // Each process use gets its own instance.
            return new SetNetworkInstance(pObject, this.Context);
        }
    }

    /// <summary>
    /// A new instance of this step is created when this custom step is added to a process.
    /// </summary>
    internal class SetNetworkInstance : DefinitionBase<SetNetworkStep>
    {
        EnumPropertyItem _entityType;
        ObjectReferenceProperty _entity;
        ObjectReferenceProperty _network;

        /// <summary>
        /// Constructor called when the step object is created.
        /// </summary>
        /// <param name="pName">The name of the step.</param>
        /// <param name="pContext">The model context.</param>
        public SetNetworkInstance(string pName, ModelContext pContext) : base(pName, pContext) { }

        /// <summary>
        /// Configures all the properties 
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            // entity type
            _entityType = propertyGroup.GetProperty(p => p.Name == "EntityType", RuleOrigin.Default) as EnumPropertyItem;
            // Entity name
            _entity = propertyGroup.GetProperty(p => p.Name == "EntityObject", RuleOrigin.Default) as ObjectReferenceProperty;
            // new network name
            _network = propertyGroup.GetProperty(p => p.Name == "NewNetworkName", RuleOrigin.Default) as ObjectReferenceProperty;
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
        public ObjectReferenceProperty NewNetworkNameProperty => _network;

        /// <summary>
        /// Convert any deprecated default values into the expected defaults. Ideally users should have updated their
        /// models to not have been using outdated defaults, however we support loading old models so we auto update
        /// them when we load them.
        /// </summary>
        /// <param name="pReader">The load context used to get values from the file.</param>
        public override void LoadOldDefaultValuesForLoadFrom(LoadContext pReader)
        {
            // Convert the value of the NewNetworkName property for older models
            if (pReader.LibraryVersion() < 53)
            {
                // For models saved before library version 53, the network expression is set to the
                // entity's current network, so by default an old model keeps the network the
                // entity already has.
                this.NewNetworkNameProperty.Expression = "Entity.CurrentNetwork";
            }

            // This base call must run after the version-specific change above so that the base
            // conversions still apply.
            base.LoadOldDefaultValuesForLoadFrom(pReader);  // Must call the base class!
        }

        /// <summary>
        /// This method is called when a property is to be loaded but there is no exact match because the property may have been renamed.
        /// The old ObjectType property is loaded into the EntityType property.
        /// </summary>
        /// <param name="pName">The name of the property (as read from the model)</param>
        /// <param name="pReader">The load context from the model.</param>
        /// <returns>The property if matches or null if none match</returns>
        public override PropertyInstance GetPropertyForLoad(string pName, LoadContext pReader)
        {
            // Before V78 EntityType was named ObjectType
            if (pReader.LibraryVersion() < 78 && NameComparer.IsNameMatch(pName, "ObjectType"))
            {
                // This is an old property. Convert it to the new one
                return this.EntityTypeProperty;
            }
            else
            {
                // Names other than the old "ObjectType" are left to the base class. Returning null
                // here would drop those properties when loading.
                return base.GetPropertyForLoad(pName, pReader);                 // Must call the base class!
            }
        }

        /// <summary>
        /// This method runs when an entity arrives at this step.
        /// </summary>
        /// <param name="pToken">The process execution token reference.</param>
        public override void Execute(TokenRunSpace pToken)
        {
            // Entity being routed
            TravelingEntity entity = ElementResolver.ResolveElementFromObject<TravelingEntity>(pToken, this.EntityTypeProperty, this.EntityObjectProperty, false, false);
            // If no entity resolves, the step passes the token on unchanged.
            if (entity != null)
            {
                // network name	
                NetworkRunSpace newNetwork = ElementResolver.ResolveSpecificElement<NetworkRunSpace>(pToken, this.NewNetworkNameProperty, false, false);
                if (pToken.TraceFlag)
                {
                    // The trace text is built before the network change, so the name it shows is
                    // read before SetCurrentNetwork runs.
                    string pMessage = string.Format(ResourceStrings.SetNetworkTrace(), entity.RaiseInitialized() != null ? entity.RaiseInitialized().HierarchicalName : "Nothing", newNetwork != null ? newNetwork.HierarchicalName : "Nothing");
                    pToken.traceMethod(pToken, ExperimentPhase.Member0, pMessage);
                }

                // A network that does not resolve is passed on as null rather than skipping the
                // call, and the trace reports it as "Nothing".
                entity.SetCurrentNetwork(newNetwork);
            }

            // This step has no failure path. Every token leaves by the primary exit.
            PrimaryExit.Continue(pToken, false);
        }
    }
}
