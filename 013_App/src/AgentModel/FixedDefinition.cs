/*
 * Defines the Fixed facility object class: its property schema, how its instances are created, and
 * the expression functions its objects expose. DefineSchema adds transfer-in and transfer-out
 * constraint types, each with a condition expression, plus expected setup and operation time
 * expressions. GetFromContext keeps one class-level definition per ModelContext, while
 * CreateForContext builds a new one on each call. The definition also tracks one designated placed
 * instance: CreateFixedInstance sets it, and destroying or removing that instance clears it. When
 * a removal can be undone, a FixedInstanceRestoration attached to the removal record registers the
 * instance again on restore.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using App.Storage;
using AutoCompleteProviders;
using Engine;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace AgentModel
{
    internal class FixedDefinition : FacilityModel
    {
        /// <summary>
        /// Class identity for the class-level definition; the private constructor pairs it with
        /// FixedClassName, and both definitionFactory and CreateForContext go through that
        /// constructor.
        /// </summary>
        public static readonly Guid FixedClassGuid = new Guid("{D436E34A-6628-4ac6-AA5C-14FBE45E69E5}");
        public static readonly string FixedClassName = "Fixed";
        /// <summary>
        /// Factory handed to ModelContext.GetOrCreate by GetFromContext; it builds the class-level
        /// definition with no experiment runner.
        /// </summary>
        private static readonly Func<ModelContext, FixedDefinition> definitionFactory = context => new FixedDefinition(null, context);

        /// <summary>
        /// The designated instance, or null. CreateFixedInstance, SetFixedInstance and
        /// FixedInstanceRestoration set it; DestroyObjectInstance and a restorable
        /// RemoveObjectInstance reset it to null.
        /// </summary>
        private VolumetricEntityElement fixedInstance;

        public override ObjectClass MyObjectClass
        {
            get { return ObjectClass.Fixed; }
        }

        protected override void DefineSchema()
        {
            // The base schema is defined first, so the properties added below come after the
            // inherited ones.
            base.DefineSchema();

            EnumPropertyDefinition transferInType = new EnumPropertyDefinition("TransferInConstraintsType", typeof(TransferConstraintsType));
            transferInType.DisplayName = ResourceStrings.TransferInConstraintsTypeDisplayName;
            transferInType.Description = ResourceStrings.TransferInConstraintsTypeDescription;
            transferInType.CategoryName = ResourceStrings.AdvancedOptionsCategory();
            transferInType.DefaultString = TransferConstraintsType.Default.ToString();
            transferInType.SetDisplayNames(new string[] { "Disable", "Default", "Custom Condition" });

            ExpressionPropertyDefinition transferInCondition = new ExpressionPropertyDefinition("TransferInCondition");
            transferInCondition.DisplayName = ResourceStrings.TransferInConditionDisplayName;
            transferInCondition.Description = ResourceStrings.TransferInConditionDescription;
            // ParentProperty nests the condition under its type property, and the switch settings
            // below make the condition apply only while the type's numeric value equals 2, the
            // third of the display names set above.
            transferInCondition.ParentProperty = transferInType;
            transferInCondition.DefaultString = string.Empty;
            transferInCondition.CategoryName = ResourceStrings.AdvancedOptionsCategory();
            transferInCondition.RequiredValue = false;
            transferInCondition.SwitchNumericProperty = transferInType;
            transferInCondition.SwitchNumericCondition = SwitchNumericConditions.Equal;
            transferInCondition.SetSwitchNumericValue(2d);

            // The transfer-out pair mirrors the transfer-in pair, including the switch on value 2.
            EnumPropertyDefinition transferOutType = new EnumPropertyDefinition("TransferOutConstraintsType", typeof(TransferConstraintsType));
            transferOutType.DisplayName = ResourceStrings.TransferOutConstraintsTypeDisplayName;
            transferOutType.Description = ResourceStrings.TransferOutConstraintsTypeDescription;
            transferOutType.CategoryName = ResourceStrings.AdvancedOptionsCategory();
            transferOutType.DefaultString = TransferConstraintsType.Default.ToString();
            transferOutType.SetDisplayNames(new string[] { "Disable", "Default", "Custom Condition" });

            ExpressionPropertyDefinition transferOutCondition = new ExpressionPropertyDefinition("TransferOutCondition");
            transferOutCondition.DisplayName = ResourceStrings.TransferOutConditionDisplayName;
            transferOutCondition.Description = ResourceStrings.TransferOutConditionDescription;
            transferOutCondition.CategoryName = ResourceStrings.AdvancedOptionsCategory();
            transferOutCondition.DefaultString = string.Empty;
            transferOutCondition.ParentProperty = transferOutType;
            transferOutCondition.RequiredValue = false;
            transferOutCondition.SwitchNumericProperty = transferOutType;
            transferOutCondition.SwitchNumericCondition = SwitchNumericConditions.Equal;
            transferOutCondition.SetSwitchNumericValue(2d);

            // Both expected-time expressions use the Time unit type with unit subtype 0 as their
            // default, and default to the text "0.0".
            ExpressionPropertyDefinition expectedSetupTime = new ExpressionPropertyDefinition("ExpectedSetupTimeExpression");
            expectedSetupTime.DisplayName = ResourceStrings.ExpectedSetupTimeExpressionDisplayName;
            expectedSetupTime.Description = ResourceStrings.ExpectedSetupTimeExpressionDescription;
            expectedSetupTime.CategoryName = ResourceStrings.AdvancedOptionsCategory();
            expectedSetupTime.DefaultString = "0.0";
            expectedSetupTime.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
            expectedSetupTime.SetDefaultUnitSubType(0);

            ExpressionPropertyDefinition expectedOperationTime = new ExpressionPropertyDefinition("ExpectedOperationTimeExpression");
            expectedOperationTime.DisplayName = ResourceStrings.ExpectedOperationTimeExpressionDisplayName;
            expectedOperationTime.Description = ResourceStrings.ExpectedOperationTimeExpressionDescription;
            expectedOperationTime.CategoryName = ResourceStrings.AdvancedOptionsCategory();
            expectedOperationTime.DefaultString = "0.0";
            expectedOperationTime.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
            expectedOperationTime.SetDefaultUnitSubType(0);

            // The six definitions are created first and added here together. The Find calls below
            // look them up again by name under RuleOrigin.Local, so those names must match the
            // names given to the constructors.
            GetPropertyDefinitions().Add(transferInType);
            GetPropertyDefinitions().Add(transferInCondition);
            GetPropertyDefinitions().Add(transferOutType);
            GetPropertyDefinitions().Add(transferOutCondition);
            GetPropertyDefinitions().Add(expectedSetupTime);
            GetPropertyDefinitions().Add(expectedOperationTime);

            // When the facility view is not supported, all six added properties stay in the schema
            // but are hidden locally.
            if (!SupportsFacilityView)
            {
                GetPropertyDefinitions().Find("TransferInConstraintsType", RuleOrigin.Local).SetLocalVisible(false, GetPropertyDefinitions());
                GetPropertyDefinitions().Find("TransferInCondition", RuleOrigin.Local).SetLocalVisible(false, GetPropertyDefinitions());
                GetPropertyDefinitions().Find("TransferOutConstraintsType", RuleOrigin.Local).SetLocalVisible(false, GetPropertyDefinitions());
                GetPropertyDefinitions().Find("TransferOutCondition", RuleOrigin.Local).SetLocalVisible(false, GetPropertyDefinitions());
                GetPropertyDefinitions().Find("ExpectedSetupTimeExpression", RuleOrigin.Local).SetLocalVisible(false, GetPropertyDefinitions());
                GetPropertyDefinitions().Find("ExpectedOperationTimeExpression", RuleOrigin.Local).SetLocalVisible(false, GetPropertyDefinitions());
            }

            // Object elements for the Fixed class are defined only after every property has been
            // added.
            base.DefineObjectElements(ObjectClass.Fixed);
        }

        /// <summary>
        /// Takes an explicit instance id and passes everything to the base; the private constructor
        /// below uses it to give the class-level definition its fixed name and Guid.
        /// </summary>
        protected FixedDefinition(string name, ExperimentRunner runner, Guid instanceId, ModelContext context = null) :
            base(name, runner, instanceId, context)
        {
        }
        private FixedDefinition(ExperimentRunner runner, ModelContext context) : this(FixedClassName, runner, FixedClassGuid, context) { }

        /// <summary>
        /// Used for definitions that derive from a parent class. Unlike the class-level
        /// constructors, it sets ResourceLogic from DefaultResourceLogic, which returns true in
        /// this class.
        /// </summary>
        public FixedDefinition(string name, ExperimentRunner runner, FacilityModel parentClass, ModelContext appContext = null) :
            base(name, runner, parentClass, appContext)
        {
            ResourceLogic = DefaultResourceLogic;
        }

        /// <summary>
        /// The implicit base of this class is the plain facility model held by the same AppContext.
        /// </summary>
        protected override FacilityModel ImplicitBaseClassCore
        {
            get { return FacilityModel.Get(AppContext); }
        }
        /// <summary>
        /// Returns a new class-level Fixed definition, not the one cached in the context by
        /// GetFromContext.
        /// </summary>
        public override FacilityModel CreateNewBaseClassDefinition()
        {
            return CreateForContext(AppContext);
        }

        /// <summary>The model context the breakpoints of the definition's objects belong to, as a step's take its process's.</summary>
        public ModelContext BreakpointManager => HXo;

        /// <summary>
        /// Builds a new definition on every call; nothing is stored in the context.
        /// </summary>
        public static FixedDefinition CreateForContext(ModelContext context)
        {
            return new FixedDefinition(null, context);
        }
        /// <summary>
        /// Returns the definition stored under ModelKeys.Fixed, using definitionFactory to build it
        /// when the context needs one.
        /// </summary>
        public static FixedDefinition GetFromContext(ModelContext context)
        {
            return context.GetOrCreate<FixedDefinition>(ModelContext.ModelKeys.Fixed, definitionFactory);
        }
        /// <summary>
        /// Each created instance is a privately scoped BreakpointElement bound to this definition.
        /// </summary>
        public override ObjectInstance CreateInstance(string instanceName)
        {
            return new BreakpointElement(this, instanceName, ElementScope.Private);
        }
        /// <summary>
        /// Adds FixedInterfaceProcess items for the Fixed class after the items the base reports.
        /// </summary>
        public override void GetInterfaceProcessInformation(ICollection<INamedIndex> intProcessInfo)
        {
            base.GetInterfaceProcessInformation(intProcessInfo);
            base.AddInterfaceProcessItems(intProcessInfo, typeof(Dorvetec.Containers.FixedInterfaceProcess), ObjectClass.Fixed);
        }
        public override bool DefaultRunnable
        {
            get { return true; }
        }
        public override bool DefaultResourceLogic
        {
            get { return true; }
        }
        public override bool IsValidObjectType(ValidObjectType objectToNest)
        {
            // Route entities may be nested in addition to everything the base allows.
            return objectToNest == ValidObjectType.RouteEntity || base.IsValidObjectType(objectToNest);
        }

        /// <summary>
        /// Registered as an expression function with one entity argument and a Time unit. The cast
        /// requires the run space to be a BreakpointRunSpace; any other type throws
        /// InvalidCastException.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("ExpectedSetupTimeFor", new string[] { "entity" }, UnitType = UnitType.Time, IsWorkstationFunction = true)]
        public static double ExpectedSetupTimeFor(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments)
        {
            BreakpointRunSpace fixedRunSpace = (BreakpointRunSpace)runSpace;
            TravelingEntity entity = arguments[0].GetElement() as TravelingEntity;
            // An argument that is not a TravelingEntity gives NaN rather than an exception.
            if (entity == null)
            {
                return double.NaN;
            }
            // The result is whatever the run space's ComputeForwardDistance returns for the
            // entity.
            return fixedRunSpace.ComputeForwardDistance(entity);
        }

        /// <summary>
        /// Same contract as ExpectedSetupTimeFor, but the value comes from ComputeReverseDistance.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("ExpectedOperationTimeFor", new string[] { "entity" }, UnitType = UnitType.Time, IsWorkstationFunction = true)]
        public static double ExpectedOperationTimeFor(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments)
        {
            BreakpointRunSpace fixedRunSpace = (BreakpointRunSpace)runSpace;
            TravelingEntity entity = arguments[0].GetElement() as TravelingEntity;
            if (entity == null)
            {
                return double.NaN;
            }
            return fixedRunSpace.ComputeReverseDistance(entity);
        }

        /// <summary>
        /// Returns an element reference typed as InventoryElement2 for a material argument.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Inventory", new string[] { "material" }, ElementReferenceReturnType = typeof(InventoryElement2))]
        public static ExpressionValue Inventory(ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] arguments)
        {
            BreakpointRunSpace fixedRunSpace = (BreakpointRunSpace)runSpace;
            InventoryElementRunSpace material = arguments[0].GetElement() as InventoryElementRunSpace;
            // The connection is looked up from the material side toward this run space. It is null
            // when the argument is not an InventoryElementRunSpace.
            ElementRunSpace inventory = material != null ? material.FindConnection(fixedRunSpace) : null;
            return (ExpressionValue)inventory;
        }

        public VolumetricEntityElement GetFixedInstance()
        {
            return fixedInstance;
        }
        public void SetFixedInstance(VolumetricEntityElement instance)
        {
            fixedInstance = instance;
        }
        /// <summary>
        /// Places a public instance of the given entity definition at (-4, 0, 3), names it from the
        /// resource strings and makes it the designated instance, replacing any earlier reference.
        /// </summary>
        public VolumetricEntityElement CreateFixedInstance(EntityDefinition entityDefinition)
        {
            fixedInstance = (VolumetricEntityElement)base.PlaceObjectInstance(entityDefinition, ElementScope.Public, new Location2(-4d, 0d, 3d), null);
            fixedInstance.InstanceName = ResourceStrings.FixedInstanceName;
            return fixedInstance;
        }
        public bool IsFixedInstance(VolumetricEntityElement instance)
        {
            // Matches by reference, so only the exact tracked object counts; a null argument
            // matches while nothing is tracked.
            return ReferenceEquals(instance, fixedInstance);
        }

        public override void DestroyObjectInstance(AttachedObjectType instance, bool notify = true)
        {
            // The tracked reference is cleared before the base destroys the object, so it never
            // points at a destroyed instance.
            if (ReferenceEquals(fixedInstance, instance))
            {
                fixedInstance = null;
            }
            base.DestroyObjectInstance(instance, notify);
        }

        public override FacilityModel.RemovalRecord RemoveObjectInstance(AttachedObjectType instance)
        {
            // The base removal runs first, because its record is where the restoration must be
            // attached.
            FacilityModel.RemovalRecord record = base.RemoveObjectInstance(instance);
            if (ReferenceEquals(fixedInstance, instance))
            {
                FacilityModel.RestorationBase restoration = record as FacilityModel.RestorationBase;
                // The reference is cleared only when the record can carry a restoration. Otherwise
                // the designated instance stays tracked even though it was removed.
                if (restoration != null)
                {
                    FixedInstanceRestoration fixedRestoration = new FixedInstanceRestoration(this, instance);
                    restoration.ChildRecords().Add(fixedRestoration);
                    fixedInstance = null;
                }
            }
            return record;
        }

        public override bool SupportsFacilityView
        {
            // Always reports true, and the setter discards any assigned value.
            get { return true; }
            set { }
        }

        /// <summary>
        /// Child restoration record that makes the restored root the designated instance again when
        /// the removal is undone.
        /// </summary>
        internal class FixedInstanceRestoration : FacilityModel.RestorationBase
        {
            /// <summary>
            /// The base gets an empty dictionary, an empty record list and 0, so this record
            /// carries no data of its own beyond the model and the instance.
            /// </summary>
            public FixedInstanceRestoration(FacilityModel model, AttachedObjectType instance) :
                base(model, instance, new Dictionary<Guid, List<object>>(), new List<FacilityModel.RemovalRecord>(), 0)
            {
            }

            public override void DoAdditionalRestoration()
            {
                // Base restoration runs first, then the instance is registered again only if the
                // model is still a FixedDefinition and the root is a VolumetricEntityElement.
                base.DoAdditionalRestoration();
                FixedDefinition definition = Model() as FixedDefinition;
                if (definition != null)
                {
                    VolumetricEntityElement instance = Root() as VolumetricEntityElement;
                    if (instance != null)
                    {
                        definition.SetFixedInstance(instance);
                    }
                }
            }
        }
    }
}
