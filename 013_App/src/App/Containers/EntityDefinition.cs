/*
 * Defines the Entity object class of the model. DefineSchema registers its editable properties,
 * run-time states and three events, and the constructors and static factories give it a fixed name
 * and GUID. Load-time hooks rename old process names, property names and expression text for loads
 * where pe.L() is below a cut-off. The rest is a large set of static element functions. Each is
 * registered by attribute under a dotted name, receives an ElementRunSpace, casts it to
 * TravelingEntity and reads that entity's state. Functions in the last region are registered as
 * deprecated, and several of them only forward to newer functions.
 */
using Dorvetec;
using System;
using System.Text.RegularExpressions;
using LinkElement = App.Links.LinkElement;

namespace App.Containers
{
    /// <summary>
    /// Extends AgentDefinition with the entity schema, the load-time renames and the element
    /// functions. Instances are created as VolumetricEntityElement, and the class counts as
    /// implicitly derived from the agent definition as well as from whatever the base accepts.
    /// </summary>
    internal class EntityDefinition : global::AgentModel.AgentDefinition
    {
        /// <summary>
        /// Always ObjectClass.Entity. The same value is passed to DefineObjectElements at the end
        /// of DefineSchema and to AddInterfaceProcessItems in GetInterfaceProcessInformation.
        /// </summary>
        public override Dorvetec.ObjectClass MyObjectClass
        {
            get
            {
                return Dorvetec.ObjectClass.Entity;
            }
        }

        /// <summary>
        /// Identity used by the private constructor, and so by CreateDefinition and the Factory
        /// behind GetFromContext. Definitions built through the public uniqueName constructor do
        /// not take it from here.
        /// </summary>
        public static readonly System.Guid DefinitionGuid = new System.Guid("{44DE6FB2-8CD3-479f-919E-C304FB8860DD}");
        /// <summary>
        /// Not readonly. The private constructor and QualifiedName read it at call time, so
        /// assigning it changes the name of every definition created afterwards.
        /// </summary>
        public static string DefinitionName = "Entity";

        /// <summary>
        /// Built fresh on each call by joining DefinitionName and the string from
        /// ResourceStrings.GX() with a dot.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static string QualifiedName()
        {
            return EntityDefinition.DefinitionName + "." + global::AddInContexts.ResourceStrings.GX();
        }

        /// <summary>
        /// Calls base.DefineSchema before adding anything of its own. It then builds eight property
        /// definitions and adds them through Bw().Add, adds eight states through GetStates().b and
        /// three events through GetEvents().B, and finally calls DefineObjectElements. Each
        /// property gets its display name, description and category from ResourceStrings before it
        /// is added.
        /// </summary>
        protected override void DefineSchema()
        {
            base.DefineSchema();
            // Enum property over EntityTravelMode. Its default string "Network If Possible" is
            // spelled the same as the third of the choice strings set below, and it shares the
            // ResourceStrings.dE() category with the network and turnaround properties.
            global::App.Storage.EnumPropertyDefinition initialTravelMode = new global::App.Storage.EnumPropertyDefinition("InitialTravelMode", typeof(Dorvetec.DorvetecEnums.EntityTravelMode));
            initialTravelMode.DisplayName = global::AddInContexts.ResourceStrings.ji();
            initialTravelMode.Description = global::AddInContexts.ResourceStrings.jI();
            initialTravelMode.CategoryName = global::AddInContexts.ResourceStrings.dE();
            initialTravelMode.DefaultString = "Network If Possible";
            // The three choice strings, passed through A in this order. The default above matches
            // the last of them character for character.
            initialTravelMode.A(new string[] { "Free Space Only", "Network Only", "Network If Possible" });
            // Reference to a network element instance and not required. NetworkElementDefinition
            // supplies NoNetworkScopeName as the text for a null value and GlobalScopeName as the
            // default.
            global::App.Elements.ElementReferenceProperty initialNetwork = new global::App.Elements.ElementReferenceProperty("InitialNetwork", typeof(global::App.Inventory.NetworkElementInstance));
            initialNetwork.DisplayName = global::AddInContexts.ResourceStrings.jf();
            initialNetwork.Description = global::AddInContexts.ResourceStrings.jF();
            initialNetwork.CategoryName = global::AddInContexts.ResourceStrings.dE();
            initialNetwork.NullString = global::App.Inventory.NetworkElementDefinition.NoNetworkScopeName;
            initialNetwork.DefaultString = global::App.Inventory.NetworkElementDefinition.GlobalScopeName;
            initialNetwork.RequiredValue = false;
            // Enum property over NetworkTurnaroundMethod, defaulting to "Exit & Re-enter", which
            // is the second of the four choice strings below.
            global::App.Storage.EnumPropertyDefinition turnaroundMethod = new global::App.Storage.EnumPropertyDefinition("NetworkTurnaroundMethod", typeof(Dorvetec.DorvetecEnums.NetworkTurnaroundMethod));
            turnaroundMethod.DisplayName = global::AddInContexts.ResourceStrings.jP();
            turnaroundMethod.Description = global::AddInContexts.ResourceStrings.jo();
            turnaroundMethod.CategoryName = global::AddInContexts.ResourceStrings.dE();
            turnaroundMethod.DefaultString = "Exit & Re-enter";
            // Four flags, passed through A in the same order as the four choice strings on the
            // next line. The flag is false at the position of "Default" and true at the other
            // three.
            turnaroundMethod.A(new bool[] { false, true, true, true });
            turnaroundMethod.A(new string[] { "Default", "Exit & Re-enter", "Rotate In Place", "Reverse" });
            // Expression property under the ResourceStrings.DT() category, the same category as
            // the sequence property. Its default "1.0" is stored as expression text, not as a
            // number.
            global::App.Storage.ExpressionPropertyDefinition initialPriority = new global::App.Storage.ExpressionPropertyDefinition("InitialPriority");
            initialPriority.DisplayName = global::AddInContexts.ResourceStrings.jg();
            initialPriority.Description = global::AddInContexts.ResourceStrings.jG();
            initialPriority.CategoryName = global::AddInContexts.ResourceStrings.DT();
            initialPriority.DefaultString = "1.0";
            // Sequence table reference under the same category as priority. It is empty by default
            // and RequiredValue is false.
            global::App.Tables.SequenceDefinition initialSequence = new global::App.Tables.SequenceDefinition("InitialSequence");
            initialSequence.DisplayName = global::AddInContexts.ResourceStrings.jh();
            initialSequence.Description = global::AddInContexts.ResourceStrings.jH();
            initialSequence.CategoryName = global::AddInContexts.ResourceStrings.DT();
            initialSequence.DefaultString = String.Empty;
            initialSequence.RequiredValue = false;
            // Boolean property defaulting to "True". GetPropertyForLoad maps the name
            // CanEnterObjects onto this property for loads where pe.L() is below 31.
            global::App.Storage.BooleanPropertyDefinition canTransfer = new global::App.Storage.BooleanPropertyDefinition("CanTransferInAndOutOfObjects");
            canTransfer.DisplayName = global::AddInContexts.ResourceStrings.JT();
            canTransfer.Description = global::AddInContexts.ResourceStrings.Js();
            canTransfer.CategoryName = global::AddInContexts.ResourceStrings.cP();
            canTransfer.DefaultString = "True";
            // Expression property with default "Infinity". It is given the Time unit type through
            // SetUnitType and default unit sub-type 0 through SetDefaultUnitSubType.
            global::App.Storage.ExpressionPropertyDefinition dueDate = new global::App.Storage.ExpressionPropertyDefinition("DueDateExpression");
            dueDate.DisplayName = global::AddInContexts.ResourceStrings.Jz();
            dueDate.Description = global::AddInContexts.ResourceStrings.JZ();
            dueDate.CategoryName = global::AddInContexts.ResourceStrings.cP();
            dueDate.DefaultString = "Infinity";
            dueDate.SetUnitType(global::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Time);
            dueDate.SetDefaultUnitSubType(0);
            // Defaults to "True", is not required, and uses the ResourceStrings.cP() category like
            // the two properties before it.
            global::App.Storage.ExpressionPropertyDefinition ganttVisibility = new global::App.Storage.ExpressionPropertyDefinition("GanttVisibilityExpression");
            ganttVisibility.DisplayName = global::AddInContexts.ResourceStrings.je();
            ganttVisibility.Description = global::AddInContexts.ResourceStrings.jE();
            ganttVisibility.CategoryName = global::AddInContexts.ResourceStrings.cP();
            ganttVisibility.DefaultString = "True";
            ganttVisibility.RequiredValue = false;
            // Adds the eight definitions one by one, in the order they were built. Each one is
            // fully configured before it is added.
            this.Bw().Add(initialTravelMode);
            this.Bw().Add(initialNetwork);
            this.Bw().Add(turnaroundMethod);
            this.Bw().Add(initialPriority);
            this.Bw().Add(initialSequence);
            this.Bw().Add(canTransfer);
            this.Bw().Add(dueDate);
            this.Bw().Add(ganttVisibility);
            // Numeric state that starts at 0, while the InitialPriority property defaults to the
            // expression "1.0". Its two false constructor flags match those of Volume, Weight and
            // CurrentTravelMode.
            global::App.Model.StateVariable2 priority = new global::App.Model.StateVariable2("Priority", false, false);
            priority.Description = global::AddInContexts.ResourceStrings.ju();
            priority.NumericValue = 0d;
            // The only RateProperties state here, and the only state built with both flags true.
            global::App.Facility.RateProperties cellRange = new global::App.Facility.RateProperties("CellRange", true, true);
            cellRange.Description = global::AddInContexts.ResourceStrings.Jt();
            // Queue of IVisitRequest items, tagged QueueStateType.EntityVisitRequestQueue.
            global::App.Facility.QueueDefinition<global::App.Expressions2.IVisitRequest> visitRequestQueue = new global::App.Facility.QueueDefinition<global::App.Expressions2.IVisitRequest>("VisitRequestQueue", Dorvetec.Containers.QueueStateType.EntityVisitRequestQueue);
            visitRequestQueue.Description = global::AddInContexts.ResourceStrings.Kp();
            // Volume-weight queue, tagged QueueStateType.EntityBatchMembersQueue.
            global::AgentStatistics.VolumeWeightQueueDefinition batchMembers = new global::AgentStatistics.VolumeWeightQueueDefinition("BatchMembers", Dorvetec.Containers.QueueStateType.EntityBatchMembersQueue);
            batchMembers.Description = global::AddInContexts.ResourceStrings.Jr();
            // Volume and Weight both start at 1. They are built as a primary and a secondary unit
            // definition respectively.
            global::AgentModel.PrimaryUnitDefinition volume = new global::AgentModel.PrimaryUnitDefinition("Volume", false, false);
            volume.Description = global::AddInContexts.ResourceStrings.KQ();
            volume.NumericValue = 1d;
            global::AgentModel.SecondaryUnitDefinition weight = new global::AgentModel.SecondaryUnitDefinition("Weight", false, false);
            weight.Description = global::AddInContexts.ResourceStrings.Kq();
            weight.NumericValue = 1d;
            // The only state here given NumericDataType.Integer. The CurrentNetwork state after it
            // refers to the network definition that NetworkElementDefinition.GetDefinition returns
            // for HXo.
            global::App.Model.StateVariable2 currentTravelMode = new global::App.Model.StateVariable2("CurrentTravelMode", false, false, Dorvetec.DorvetecEnums.NumericDataType.Integer);
            currentTravelMode.Description = global::AddInContexts.ResourceStrings.Jx();
            global::App.Elements.ElementReferenceProperty2 currentNetwork = new global::App.Elements.ElementReferenceProperty2("CurrentNetwork", false, false, global::App.Inventory.NetworkElementDefinition.GetDefinition(HXo));
            currentNetwork.Description = global::AddInContexts.ResourceStrings.JV();
            // Adds the eight states in the order they were built.
            this.GetStates().b(priority);
            this.GetStates().b(cellRange);
            this.GetStates().b(visitRequestQueue);
            this.GetStates().b(batchMembers);
            this.GetStates().b(volume);
            this.GetStates().b(weight);
            this.GetStates().b(currentTravelMode);
            this.GetStates().b(currentNetwork);
            // Three events, each built with the false flag and a ResourceStrings description, then
            // added through GetEvents().B.
            global::App.FunctionBases.EventDefinition engaged = new global::App.FunctionBases.EventDefinition("Engaged", false);
            engaged.Description = global::AddInContexts.ResourceStrings.jA();
            global::App.FunctionBases.EventDefinition transferring = new global::App.FunctionBases.EventDefinition("Transferring", false);
            transferring.Description = global::AddInContexts.ResourceStrings.KP();
            global::App.FunctionBases.EventDefinition transferred = new global::App.FunctionBases.EventDefinition("Transferred", false);
            transferred.Description = global::AddInContexts.ResourceStrings.Ko();
            this.GetEvents().B(engaged);
            this.GetEvents().B(transferring);
            this.GetEvents().B(transferred);
            // Runs last, after every property, state and event has been added.
            this.DefineObjectElements(Dorvetec.ObjectClass.Entity);
        }

        /// <summary>
        /// Construction path shared by subclasses and the private constructor. It passes the name,
        /// runner, identity and optional context to the base, then sets the description from
        /// ResourceStrings.JY(). The public uniqueName constructor does not set this description.
        /// </summary>
        protected EntityDefinition(string definitionName, global::AddInRegistry.ExperimentRunner appSource, System.Guid uuid, global::AgentStatistics.ModelContext appContext = null) :
            base(definitionName, appSource, uuid, appContext)
        {
            this.SetDescription(global::AddInContexts.ResourceStrings.JY());
        }

        /// <summary>
        /// Fixes the name to DefinitionName and the identity to DefinitionGuid. It is reached only
        /// through CreateDefinition and Factory, and both pass a null ExperimentRunner.
        /// </summary>
        private EntityDefinition(global::AddInRegistry.ExperimentRunner appSource, global::AgentStatistics.ModelContext appContext) :
            this(DefinitionName, appSource, DefinitionGuid, appContext)
        {
        }

        /// <summary>
        /// Builds a definition under a unique name chosen by the caller, with a parent class
        /// instead of a GUID. It adds no work of its own beyond the base constructor.
        /// </summary>
        public EntityDefinition(string uniqueName, global::AddInRegistry.ExperimentRunner appSource, global::App.Facility.FacilityModel parentClass, global::AgentStatistics.ModelContext appContext = null) :
            base(uniqueName, appSource, parentClass, appContext)
        {
        }

        /// <summary>
        /// Builds a new definition through CreateDefinition with this definition's HXo, so every
        /// call yields a separate object.
        /// </summary>
        public override global::App.Facility.FacilityModel CreateNewBaseClassDefinition()
        {
            return CreateDefinition(HXo);
        }

        /// <summary>
        /// Creates a new definition on each call, with the fixed name and GUID and a null
        /// ExperimentRunner.
        /// </summary>
        public static EntityDefinition CreateDefinition(global::AgentStatistics.ModelContext appContext)
        {
            return new EntityDefinition((global::AddInRegistry.ExperimentRunner)null, appContext);
        }

        /// <summary>
        /// Hands the key ModelContext.ModelKeys.dQM and the Factory delegate to appContext.A and
        /// returns what that call gives. A null appContext throws NullReferenceException, because
        /// it is dereferenced directly.
        /// </summary>
        public static EntityDefinition GetFromContext(global::AgentStatistics.ModelContext appContext)
        {
            return appContext.A(global::AgentStatistics.ModelContext.ModelKeys.dQM, Factory);
        }
        /// <summary>
        /// Delegate passed to appContext.A. It is read only when GetFromContext runs, so declaring
        /// it after that method makes no difference. It builds through the private constructor with
        /// a null runner.
        /// </summary>
        private static readonly System.Func<global::AgentStatistics.ModelContext, EntityDefinition> Factory =
            (context) => new EntityDefinition((global::AddInRegistry.ExperimentRunner)null, context);

        /// <summary>
        /// True when the base already reports an implicit subclass. Otherwise true only when
        /// otherClass's model id equals AgentDefinition.ClassGuid.
        /// </summary>
        protected override bool IsImplicitlySubclassedFrom(global::App.Facility.FacilityModel otherClass)
        {
            if (base.IsImplicitlySubclassedFrom(otherClass))
            {
                return true;
            }

            return otherClass.GetModelId() == global::AgentModel.AgentDefinition.ClassGuid;
        }

        /// <summary>
        /// Resolved on every read through AgentDefinition.GetFromContext with this definition's
        /// HXo.
        /// </summary>
        protected override global::App.Facility.FacilityModel ImplicitBaseClassCore
        {
            get
            {
                return global::AgentModel.AgentDefinition.GetFromContext(HXo);
            }
        }

        /// <summary>
        /// Every instance is a VolumetricEntityElement owned by this definition, with private
        /// scope. The base name is passed through unchanged.
        /// </summary>
        public override global::App.Model.ObjectInstance CreateInstance(string baseName)
        {
            return new VolumetricEntityElement(this, baseName, Dorvetec.DorvetecEnums.ElementScope.Private);
        }

        /// <summary>
        /// Lets the base fill the list first, then adds EntityInterfaceProcess items limited to the
        /// allowed indexes. The allowed set is {1} when ResourceLogic is true and {1, 2, 3} when it
        /// is false.
        /// </summary>
        public override void GetInterfaceProcessInformation(System.Collections.Generic.ICollection<global::PropertyGrid.INamedIndex> informationList)
        {
            base.GetInterfaceProcessInformation(informationList);

            System.Collections.Generic.List<int> allowableIndexes = new System.Collections.Generic.List<int>();
            allowableIndexes.Add(1);

            if (!this.ResourceLogic)
            {
                allowableIndexes.AddRange(new int[] { 2, 3 });
            }

            this.AddInterfaceProcessItems(informationList, typeof(Dorvetec.Containers.EntityInterfaceProcess), Dorvetec.ObjectClass.Entity, allowableIndexes);
        }

        /// <summary>
        /// Transporter is accepted here without asking the base. Every other type is decided by
        /// base.IsValidObjectType.
        /// </summary>
        public override bool IsValidObjectType(Dorvetec.DorvetecEnums.ValidObjectType validObjectType)
        {
            return validObjectType == Dorvetec.DorvetecEnums.ValidObjectType.Transporter || base.IsValidObjectType(validObjectType);
        }

        /// <summary>
        /// Autocomplete entries for this class use EntityReference as their choice type. The icon
        /// index below is ColorIndex.Member9.
        /// </summary>
        public override Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType
        {
            get
            {
                return Dorvetec.AutoCompleteChoiceType.EntityReference;
            }
        }

        public override global::App.Memory.ColorIndex AutoCompleteChoiceIconIndex
        {
            get
            {
                return global::App.Memory.ColorIndex.Member9;
            }
        }

        /// <summary>
        /// Matches the binding name "BatchQueue" through NameComparer.a and returns the state from
        /// GetStates().A(10). Any other name goes to the base.
        /// </summary>
        public override global::App.Model.StateVariable2 StateForBinding(string name)
        {
            if (global::Csv.NameComparer.a(name, "BatchQueue"))
            {
                return this.GetStates().A(10);
            }

            return base.StateForBinding(name);
        }

        /// <summary>
        /// For loads where pe.L() is below 19, a process whose display name matches
        /// Entity.OnEvaluatingVisitRequest or Entity.OnVisitRequestAccepted is renamed and the
        /// method returns at once, so the base never sees that name. Every other name, and every
        /// load at 19 or above, goes to the base. Example: the display name
        /// "Entity.OnVisitRequestAccepted" leaves with name "OnMoveRequestAccepted" and display
        /// name "Entity.OnMoveRequestAccepted".
        /// </summary>
        internal override void DoInterfaceProcessNameFixup(global::AddInContexts.LoadContext pe, ref string name, ref string processDisplayNameForError)
        {
            // GetPropertyValueFixup uses the same cut-off of 19, so process names and expression
            // text are renamed for the same loads.
            if (pe.L() < 19)
            {
                // handle Entity.OnEvaluatingVisitRequest, rename to OnEvaluatingMoveRequest
                if (!string.IsNullOrEmpty(processDisplayNameForError) && global::Csv.NameComparer.a(processDisplayNameForError, "Entity.OnEvaluatingVisitRequest"))
                {
                    // Both ref outputs are rewritten. The display name is rebuilt from the new
                    // name with the "Entity." prefix, so the two stay consistent.
                    name = "OnEvaluatingMoveRequest";
                    processDisplayNameForError = $"Entity.{name}";
                    return;
                }
                else if (!string.IsNullOrEmpty(processDisplayNameForError) && global::Csv.NameComparer.a(processDisplayNameForError, "Entity.OnVisitRequestAccepted"))
                {
                    name = "OnMoveRequestAccepted";
                    processDisplayNameForError = $"Entity.{name}";
                    return;
                }
            }

            base.DoInterfaceProcessNameFixup(pe, ref name, ref processDisplayNameForError);
        }

        /// <summary>
        /// For loads where pe.L() is below 19, rewrites both old process names inside the property
        /// text. The base pass always runs afterwards, on the rewritten text whenever a rewrite
        /// happened.
        /// </summary>
        internal override string GetPropertyValueFixup(global::AddInContexts.LoadContext pe, string value)
        {
            if (pe.L() < 19)
            {
                // handle OnEvaluatingVisitRequest, rename to OnEvaluatingMoveRequest
                value = Regex.Replace(value, @"(^|[^\w_])(?i:OnEvaluatingVisitRequest)([^\w_]|$)", @"$1OnEvaluatingMoveRequest$2", RegexOptions.None, TimeSpan.FromSeconds(5));
                // This replace and the one before it match the old name case-insensitively, but
                // only as a whole name. The character before and after must be the start or end of
                // the text or a non-word character, and those boundary characters are captured and
                // put back. Example: "onvisitrequestaccepted()" becomes "OnMoveRequestAccepted()",
                // while "MyOnVisitRequestAccepted" is left alone. The five-second timeout makes
                // Regex.Replace throw RegexMatchTimeoutException instead of running on. A null
                // value throws ArgumentNullException.
                value = Regex.Replace(value, @"(^|[^\w_])(?i:OnVisitRequestAccepted)([^\w_]|$)", @"$1OnMoveRequestAccepted$2", RegexOptions.None, TimeSpan.FromSeconds(5));
            }

            return base.GetPropertyValueFixup(pe, value);
        }

        /// <summary>
        /// For loads where pe.L() is below 31, redirects the old property name CanEnterObjects to
        /// the CanTransferInAndOutOfObjects definition, fetched through Bw().A with RuleOrigin.Cod.
        /// Other names, and every name at 31 or above, go to the base.
        /// </summary>
        public override global::App.Model.PropertyDefinition GetPropertyForLoad(string name, global::AddInContexts.LoadContext pe)
        {
            if (pe.L() < 31 && global::Csv.NameComparer.a(name, "CanEnterObjects"))
            {
                return this.Bw().A("CanTransferInAndOutOfObjects", global::App.Bindings.RuleOrigin.Cod);
            }

            return base.GetPropertyForLoad(name, pe);
        }

        #region Element Functions

        #region General

        /// <summary>
        /// Registered as EntityType with IsPopulationParentReference. It casts through
        /// TravelingEntity to Agent2 and returns GetHierarchicalDisplayName().A(), converted to
        /// ExpressionValue. Here, and in every function below, a run space that is not a
        /// TravelingEntity makes the cast throw InvalidCastException.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("EntityType", ElementReferenceReturnType = typeof(EntityDefinition), IsPopulationParentReference = true)]
        public static global::Engine.ExpressionValue TimeCreated(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return (global::Engine.ExpressionValue)(((global::AgentModel.Agent2)(TravelingEntity)expressible).GetHierarchicalDisplayName().A());
        }

        /// <summary>
        /// CurrentNode reads OutgoingNode, the same member that the deprecated CurrentNodeID
        /// reports on. PreviousNode and DestinationNode follow the same single-call pattern.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("CurrentNode", ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Engine.ExpressionValue TimeInSystem(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).OutgoingNode;
        }

        [Dorvetec.Containers.ElementFunction("PreviousNode", ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Engine.ExpressionValue TotalDistanceTraveled(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).PreviousNode();
        }

        [Dorvetec.Containers.ElementFunction("DestinationNode", ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Engine.ExpressionValue PopulationNumberInSystem(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).DestinationNode;
        }

        /// <summary>
        /// Registered as CurrentRoutingGroup with a RoutingGroupDefinition result type. The value
        /// from ExecuteOnRunEnding() is returned with no null check.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("CurrentRoutingGroup", ElementReferenceReturnType = typeof(global::App.Storage.RoutingGroupDefinition))]
        public static global::Engine.ExpressionValue PopulationNumberInSystemMinimum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).ExecuteOnRunEnding();
        }

        /// <summary>
        /// Guards on GetIsInitialized(). When it is null, the function returns
        /// ExpressionValue.ElementReferenceValue without calling bj(). Otherwise the link is bj(),
        /// which CurrentLinkID and the deprecated traffic functions also use.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("CurrentLink", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Engine.ExpressionValue PopulationNumberInSystemMaximum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.GetIsInitialized() == null)
            {
                return global::Engine.ExpressionValue.ElementReferenceValue;
            }

            return entity.bj();
        }

        /// <summary>
        /// Same guard shape as CurrentLink, but on ApplyPendingCostTransfers(). Null gives
        /// ExpressionValue.ElementReferenceValue, and anything else gives GetTailLink().
        /// </summary>
        [Dorvetec.Containers.ElementFunction("TrailingLink", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Engine.ExpressionValue PopulationNumberInSystemAverage(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.ApplyPendingCostTransfers() == null)
            {
                return global::Engine.ExpressionValue.ElementReferenceValue;
            }

            return entity.GetTailLink();
        }

        /// <summary>
        /// CurrentConnectorLink, LastLinkUsed and NextEntityAheadOnLink each return a single entity
        /// call with no guard: bl(), PreviousLink() and NextEntityAhead().
        /// </summary>
        [Dorvetec.Containers.ElementFunction("CurrentConnectorLink", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Engine.ExpressionValue PopulationTimeInSystemMinimum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).bl();
        }

        [Dorvetec.Containers.ElementFunction("LastLinkUsed", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Engine.ExpressionValue PopulationTimeInSystemMaximum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).PreviousLink();
        }

        [Dorvetec.Containers.ElementFunction("NextEntityAheadOnLink", ElementReferenceReturnType = typeof(EntityDefinition))]
        public static global::Engine.ExpressionValue PopulationTimeInSystemAverage(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).NextEntityAhead();
        }

        /// <summary>
        /// NextEntityBehindOnLink is served by GetHasSizeExpression(). Its distance counterpart,
        /// NetworkDistanceTo.NextEntityBehindOnLink, uses GetGapBehind() instead.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("NextEntityBehindOnLink", ElementReferenceReturnType = typeof(EntityDefinition))]
        public static global::Engine.ExpressionValue PopulationTimeInSystemNumberObservations(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).GetHasSizeExpression();
        }

        [Dorvetec.Containers.ElementFunction("CurrentStation", ElementReferenceReturnType = typeof(global::App.Facility.StationDefinition))]
        public static global::Engine.ExpressionValue PopulationCostPerItemAverage(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).CurrentStation();
        }

        /// <summary>
        /// The functions here that return double turn true into 1 and false into 0.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("IsParked")]
        public static double PopulationCostPerItemMinimum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).IsParked() ? 1 : 0;
        }

        /// <summary>
        /// 1 exactly when CurrentLocationType is BatchMembersQueue. BatchParent and BatchParentID
        /// test the same condition before they read CurrentParentObjectRunSpace.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("IsBatchMember")]
        public static double PopulationCostPerItemMaximum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).CurrentLocationType == Dorvetec.EntityLocationType.BatchMembersQueue ? 1 : 0;
        }

        /// <summary>
        /// Returns CurrentParentObjectRunSpace only while the entity is a batch member. In any
        /// other location it returns ExpressionValue.ElementReferenceValue without reading the
        /// parent.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("BatchParent", ElementReferenceReturnType = typeof(EntityDefinition))]
        public static global::Engine.ExpressionValue PopulationCostPerItemNumberObservations(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.CurrentLocationType != Dorvetec.EntityLocationType.BatchMembersQueue)
            {
                return global::Engine.ExpressionValue.ElementReferenceValue;
            }

            return entity.CurrentParentObjectRunSpace;
        }

        /// <summary>
        /// ReservedTransporter comes from IsParentCostCenterStale(). RideID checks this same value
        /// before anything else.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("ReservedTransporter", ElementReferenceReturnType = typeof(global::App.Transporters.TransporterDefinition))]
        public static global::Engine.ExpressionValue PopulationNumberCreated(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).IsParentCostCenterStale();
        }

        /// <summary>
        /// 1 exactly when IsSizeBindingPending() is non-null. That is the same value
        /// CurrentTransporter returns, so IsRiding is 1 whenever CurrentTransporter is set.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("IsRiding")]
        public static double PopulationNumberDestroyed(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return (((TravelingEntity)expressible).IsSizeBindingPending() != null) ? 1 : 0;
        }

        /// <summary>
        /// True when IsTurnedAround() is true, when IsReportable().j() is negative, or when j() is
        /// exactly 0 and IsReportable().k() is negative, so k() decides only when j() is 0.
        /// Example: j() = 0 and k() = -0.5 gives 1, while j() = 2 gives 0 unless the entity is
        /// turned around. The tests short-circuit, so IsReportable() is not called once
        /// IsTurnedAround() is true.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("IsTravelingInReverse")]
        public static double PopulationCapacity(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;
            bool isTravelingInReverse =
             entity.IsTurnedAround()
             || ((global::AgentModel.Agent2)entity).IsReportable().j() < 0
             || (((global::AgentModel.Agent2)entity).IsReportable().j() == 0 && ((global::AgentModel.Agent2)entity).IsReportable().k() < 0);

            return isTravelingInReverse ? 1 : 0;
        }

        [Dorvetec.Containers.ElementFunction("CurrentTransporter", ElementReferenceReturnType = typeof(global::App.Transporters.TransporterDefinition))]
        public static global::Engine.ExpressionValue PopulationCapacityAverage(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).IsSizeBindingPending();
        }

        /// <summary>
        /// Carries the FunctionNamespace attribute for PlannedPath.Links and returns the number of
        /// entries in TraversalHandler.Hsr. A null TraversalHandler gives 0 through ?. and ??.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("PlannedPath.Links", 25)]
        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.NumberItems")]
        public static double PopulationCapacityMinimum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).TraversalHandler?.Hsr.Count ?? 0;
        }

        /// <summary>
        /// Returns Hsr[0] only when the handler exists and the list is not empty. An empty or
        /// absent path gives ExpressionValue.ElementReferenceValue rather than an index error.
        /// LastItem below reads Hsr[Count - 1] under the same test.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.FirstItem", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Engine.ExpressionValue PopulationCapacityMaximum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.TraversalHandler != null && entity.TraversalHandler.Hsr.Count > 0)
            {
                return entity.TraversalHandler.Hsr[0];
            }

            return global::Engine.ExpressionValue.ElementReferenceValue;
        }

        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.LastItem", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Engine.ExpressionValue PopulationCapacityAllocated(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.TraversalHandler != null && entity.TraversalHandler.Hsr.Count > 0)
            {
                return entity.TraversalHandler.Hsr[entity.TraversalHandler.Hsr.Count - 1];
            }

            return global::Engine.ExpressionValue.ElementReferenceValue;
        }

        /// <summary>
        /// The index is 1-based and truncated by the int cast, so 2.7 reads the second link,
        /// Hsr[1]. A null handler, an index above Count or an index below 1 takes the out-of-range
        /// path. That path throws ExpressionException with the MV() message when
        /// IsIndexRangeErrorThrown() is true, and otherwise returns
        /// ExpressionValue.ElementReferenceValue. Example: with 3 links, index 3 returns Hsr[2],
        /// while index 4 or 0 goes out of range.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Engine.ExpressionValue PopulationItemAtIndex(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
        {
            TravelingEntity entity = (TravelingEntity)expressible;
            int index = (int)arguments[0].GetNumber();

            // The null test comes first, so Hsr is never read when there is no handler. An index
            // equal to Count passes the check.
            if (entity.TraversalHandler == null || entity.TraversalHandler.Hsr.Count < index || index < 1)
            {
                if (((global::App.Elements.ElementRunSpace)entity).GetRunSpaceContext().IsIndexRangeErrorThrown())
                {
                    throw new global::Engine.ExpressionException(string.Format(global::AddInContexts.ResourceStrings.MV(), "PlannedPath.Links.ItemAtIndex"));
                }

                return global::Engine.ExpressionValue.ElementReferenceValue;
            }

            return entity.TraversalHandler.Hsr[index - 1];
        }

        /// <summary>
        /// Returns the 1-based position of the first matching link. When Hsr.IndexOf returns -1 for
        /// an absent link, the + 1 turns it into 0, the same result as a non-link argument or a
        /// null handler.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.IndexOfItem", new string[] { "link" })]
        public static double PopulationIndexOfItem(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
        {
            TravelingEntity entity = (TravelingEntity)expressible;
            LinkRuntime link = arguments[0].GetElement() as LinkRuntime;

            if (link != null && entity.TraversalHandler != null)
            {
                return entity.TraversalHandler.Hsr.IndexOf(link) + 1;
            }

            return 0d;
        }

        /// <summary>
        /// 1 when Hsr contains the link, 0 otherwise. An argument that is not a LinkRuntime becomes
        /// null through the as cast and also gives 0.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.Contains", new string[] { "link" })]
        public static double PopulationContains(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
        {
            TravelingEntity entity = (TravelingEntity)expressible;
            LinkRuntime link = arguments[0].GetElement() as LinkRuntime;

            if (link != null && entity.TraversalHandler != null)
            {
                return entity.TraversalHandler.Hsr.Contains(link) ? 1 : 0;
            }

            return 0d;
        }

        #endregion

        #region Sequence and DestinationNodes

        /// <summary>
        /// Adds 1 to ExecuteOnRunInitialized(), so a raw 0 reports step 1 and a raw -1 reports 0.
        /// The deprecated SequenceTableRow forwards here.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("Sequence", 28)]
        [Dorvetec.Containers.ElementFunction("Sequence.CurrentJobStep")]
        public static double PopulationCapacityAllocatedAverage(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).ExecuteOnRunInitialized() + 1;
        }

        /// <summary>
        /// The step count is TableRows.a applied to TableRows.B() and TableRows.C().
        /// Sequence.DestinationNodes, Sequence.DestinationNodes.NumberItems and the deprecated
        /// SequenceTableRowCount report the same number.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.NumberJobSteps")]
        public static double PopulationCapacityAllocatedMinimum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            return entity.TableRows.a(entity.TableRows.B(), entity.TableRows.C());
        }

        /// <summary>
        /// The step count minus the raw value from ExecuteOnRunInitialized(), where any raw value
        /// at or below 0 counts as 0. Example: 5 steps and a raw value of 2 gives 3, while a raw
        /// value of -1 gives 5.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.NumberJobStepsRemaining")]
        public static double PopulationCapacityAllocatedMaximum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            return entity.TableRows.a(entity.TableRows.B(), entity.TableRows.C()) - (entity.ExecuteOnRunInitialized() <= 0 ? 0 : entity.ExecuteOnRunInitialized());
        }

        /// <summary>
        /// Returns the number held by ExecuteOnCreated(). ModifiedDueDate, CriticalRatio and both
        /// slack functions use this same value as their remaining-time term.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.ExpectedOperationTimeRemaining")]
        public static double PopulationCapacityAllocatedTotal(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).ExecuteOnCreated().GetNumber();
        }

        /// <summary>
        /// The bare name Sequence.DestinationNodes forwards to the NumberJobSteps function, so it
        /// yields the count rather than a list.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("Sequence.DestinationNodes", 8)]
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes")]
        public static double PopulationCapacityRemaining(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return PopulationCapacityAllocatedMinimum(expressible, context);
        }

        /// <summary>
        /// Repeats the same count computation inline rather than forwarding.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.NumberItems")]
        public static double PopulationCapacityUtilized(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            return entity.TableRows.a(entity.TableRows.B(), entity.TableRows.C());
        }

        /// <summary>
        /// Returns ExpressionValue.ElementReferenceValue when TableRows.B() is null. Otherwise it
        /// returns GetSequenceNode(0), which is index 1 in the 1-based ItemAtIndex.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.FirstItem", ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Engine.ExpressionValue PopulationCapacityUtilizedAverage(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.TableRows.B() == null)
            {
                return global::Engine.ExpressionValue.ElementReferenceValue;
            }

            return entity.GetSequenceNode(0);
        }

        /// <summary>
        /// Only when TableRows.B() is non-null, uses the step count minus 1 as the zero-based index
        /// of the last node. Example: 4 steps read GetSequenceNode(3).
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.LastItem", ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Engine.ExpressionValue PopulationCapacityUtilizedMinimum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.TableRows.B() != null)
            {
                int count = entity.TableRows.a(entity.TableRows.B(), entity.TableRows.C());

                return entity.GetSequenceNode(count - 1);
            }

            return global::Engine.ExpressionValue.ElementReferenceValue;
        }

        /// <summary>
        /// Truncates the argument with the int cast and shifts it to GetSequenceNode's zero-based
        /// index, so index 1 reads node 0. There is no TableRows.B() check here, so every null node
        /// takes the error path. That path throws ExpressionException when
        /// IsIndexRangeErrorThrown() is true and otherwise returns
        /// ExpressionValue.ElementReferenceValue.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Engine.ExpressionValue GetDestinationNodeAtIndex(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            int index = (int)arguments[0].GetNumber();

            TransferNode result = entity.GetSequenceNode(index - 1);

            if (result != null)
            {
                return result;
            }

            if (((global::App.Elements.ElementRunSpace)entity).GetRunSpaceContext().IsIndexRangeErrorThrown())
            {
                throw new global::Engine.ExpressionException(string.Format(global::AddInContexts.ResourceStrings.MV(), "Sequence.DestinationNodes.ItemAtIndex"));
            }

            return global::Engine.ExpressionValue.ElementReferenceValue;
        }

        /// <summary>
        /// Scans the sequence nodes in order, comparing each with == against the argument, and
        /// returns the 1-based position of the first match. A node listed twice reports its earlier
        /// position. A non-node argument, a null TableRows.B() or no match gives 0. Example: a
        /// match at i = 2 returns 3.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.IndexOfItem", new string[] { "node" })]
        public static double GetDestinationNodeIndex(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
        {
            TravelingEntity entity = (TravelingEntity)expressible;
            TransferNode node = arguments[0].GetElement() as TransferNode;

            if (node != null)
            {
                if ((entity.TableRows.B() != null))
                {
                    int count = entity.TableRows.a(entity.TableRows.B(), entity.TableRows.C());

                    for (int i = 0; i < count; i++)
                    {
                        if (entity.GetSequenceNode(i) == node)
                        {
                            return i + 1;
                        }
                    }
                }
            }

            return 0d;
        }

        /// <summary>
        /// Same scan as IndexOfItem, but returns 1 at the first match and stops there.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.Contains", new string[] { "node" })]
        public static double DestinationNodesContain(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
        {
            TravelingEntity entity = (TravelingEntity)expressible;
            TransferNode node = arguments[0].GetElement() as TransferNode;

            if (node != null)
            {
                if ((entity.TableRows.B() != null))
                {
                    int count = entity.TableRows.a(entity.TableRows.B(), entity.TableRows.C());

                    for (int i = 0; i < count; i++)
                    {
                        if (entity.GetSequenceNode(i) == node)
                        {
                            return 1d;
                        }
                    }
                }
            }

            return 0d;
        }

        /// <summary>
        /// Sequence.DueDate is the number from ExecuteOnWarmUpEnding(). The four functions after it
        /// combine this value with GetTimeSource().d() and the expected remaining time.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DueDate")]
        public static double PopulationCapacityUtilizedMaximum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).ExecuteOnWarmUpEnding();
        }

        /// <summary>
        /// The larger of the due date and GetTimeSource().d() plus the expected remaining time.
        /// Example: due 100, d() 40 and remaining 20 give max(100, 60) = 100; with remaining 80 the
        /// result is 120.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.ModifiedDueDate")]
        public static double PopulationCapacityScheduledUtilization(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            return global::System.Math.Max(entity.ExecuteOnWarmUpEnding(), entity.GetTimeSource().d() + entity.ExecuteOnCreated().GetNumber());
        }

        /// <summary>
        /// The due date minus GetTimeSource().d(), divided by the expected remaining time. The
        /// divisor is floored at double.Epsilon, so a zero or negative remaining time never divides
        /// by zero. Example: due 100, d() 40 and remaining 20 give 3; with remaining 0, 60 /
        /// double.Epsilon overflows to positive infinity.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.CriticalRatio")]
        public static double PopulationIndex(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            return (entity.ExecuteOnWarmUpEnding() - entity.GetTimeSource().d()) / global::System.Math.Max(entity.ExecuteOnCreated().GetNumber(), double.Epsilon);
        }

        /// <summary>
        /// The due date minus GetTimeSource().d() minus the expected remaining time, with no floor.
        /// It is negative whenever d() plus the remaining time exceeds the due date. Example: 100 -
        /// 40 - 20 = 40.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.SlackTime")]
        public static double PopulationFirstItem(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            return entity.ExecuteOnWarmUpEnding() - entity.GetTimeSource().d() - entity.ExecuteOnCreated().GetNumber();
        }

        /// <summary>
        /// Divides the slack by the remaining job steps. Math.Max widens the int count to double
        /// and floors it at double.Epsilon, so zero or negative remaining steps give an infinite or
        /// huge result instead of a division by zero, while zero slack still gives 0. Example:
        /// slack 40 over 3 remaining steps gives about 13.33.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.SlackTimePerOperation")]
        public static double PopulationLastItem(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            double slack = entity.ExecuteOnWarmUpEnding() - entity.GetTimeSource().d() - entity.ExecuteOnCreated().GetNumber();

            // The same remaining-step count as NumberJobStepsRemaining, recomputed inline.
            int operationsRemaining = entity.TableRows.a(entity.TableRows.B(), entity.TableRows.C()) - (entity.ExecuteOnRunInitialized() <= 0 ? 0 : entity.ExecuteOnRunInitialized());

            return slack / global::System.Math.Max(operationsRemaining, double.Epsilon);
        }

        #endregion

        #region Network

        /// <summary>
        /// Passes the argument to DistanceToRunSpace as a TransferNode. An argument of any other
        /// kind is passed as null by the as cast.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("NetworkDistanceTo", 27)]
        [Dorvetec.Containers.ElementFunction("NetworkDistanceTo.Node", new string[] { "node" }, UnitType = Dorvetec.DorvetecEnums.UnitType.Length)]
        public static double GetNetworkDistanceToNode(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
        {
            TravelingEntity entity = (TravelingEntity)expressible;
            TransferNode node = arguments[0].GetElement() as TransferNode;

            return entity.DistanceToRunSpace(node);
        }

        /// <summary>
        /// Reads GetGapAhead(). When IsNaNToZeroEnabled() is on, a NaN gap is reported as positive
        /// infinity, not zero. When it is off, the NaN is returned unchanged.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("NetworkDistanceTo.NextEntityAheadOnLink", UnitType = Dorvetec.DorvetecEnums.UnitType.Length)]
        public static double PopulationName(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;
            double aheadDist = entity.GetGapAhead();

            if (((global::App.Elements.ElementRunSpace)entity).GetRunSpaceContext().IsNaNToZeroEnabled() && double.IsNaN(aheadDist))
            {
                aheadDist = double.PositiveInfinity;
            }

            return aheadDist;
        }

        /// <summary>
        /// Applies the same NaN rule as the ahead gap, to GetGapBehind().
        /// </summary>
        [Dorvetec.Containers.ElementFunction("NetworkDistanceTo.NextEntityBehindOnLink", UnitType = Dorvetec.DorvetecEnums.UnitType.Length)]
        public static double MemberIndex(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;
            double behindDist = entity.GetGapBehind();

            if (((global::App.Elements.ElementRunSpace)entity).GetRunSpaceContext().IsNaNToZeroEnabled() && double.IsNaN(behindDist))
            {
                behindDist = double.PositiveInfinity;
            }

            return behindDist;
        }

        #endregion

        #region Queuing

        /// <summary>
        /// Each Queuing function casts through TravelingEntity to ObjectRunSpace and returns 1 when
        /// HasQueueState reports the named QueueStateType, else 0. The function names and enum
        /// members differ in two places: IsWaitingRidePickupQueue checks NodeRidePickupQueue and
        /// IsWaitingRouteRequestQueue checks RoutingGroupRouteRequestQueue.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("Queuing", 52)]
        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingResourceAllocationQueue")]
        public static double NumberInSystem(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((global::App.Facility.ObjectRunSpace)(TravelingEntity)expressible).HasQueueState(Dorvetec.Containers.QueueStateType.ResourceAllocationQueue) ? 1 : 0;
        }

        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingMaterialAllocationQueue")]
        public static double NumberInSystemMinimum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((global::App.Facility.ObjectRunSpace)(TravelingEntity)expressible).HasQueueState(Dorvetec.Containers.QueueStateType.MaterialAllocationQueue) ? 1 : 0;
        }

        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingStationEntryQueue")]
        public static double NumberInSystemMaximum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((global::App.Facility.ObjectRunSpace)(TravelingEntity)expressible).HasQueueState(Dorvetec.Containers.QueueStateType.StationEntryQueue) ? 1 : 0;
        }

        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingLinkEntryQueue")]
        public static double NumberInSystemAverage(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((global::App.Facility.ObjectRunSpace)(TravelingEntity)expressible).HasQueueState(Dorvetec.Containers.QueueStateType.LinkEntryQueue) ? 1 : 0;
        }

        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingNodeEntryQueue")]
        public static double TimeInSystemMinimum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((global::App.Facility.ObjectRunSpace)(TravelingEntity)expressible).HasQueueState(Dorvetec.Containers.QueueStateType.NodeEntryQueue) ? 1 : 0;
        }

        /// <summary>
        /// The deprecated IsWaitingRide forwards here.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingRidePickupQueue")]
        public static double TimeInSystemMaximum(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((global::App.Facility.ObjectRunSpace)(TravelingEntity)expressible).HasQueueState(Dorvetec.Containers.QueueStateType.NodeRidePickupQueue) ? 1 : 0;
        }

        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingRouteRequestQueue")]
        public static double TimeInSystemAverage(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((global::App.Facility.ObjectRunSpace)(TravelingEntity)expressible).HasQueueState(Dorvetec.Containers.QueueStateType.RoutingGroupRouteRequestQueue) ? 1 : 0;
        }

        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingBatchLogicParentQueue")]
        public static double NumberCreated(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((global::App.Facility.ObjectRunSpace)(TravelingEntity)expressible).HasQueueState(Dorvetec.Containers.QueueStateType.BatchLogicParentQueue) ? 1 : 0;
        }

        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingBatchLogicMemberQueue")]
        public static double NumberDestroyed(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((global::App.Facility.ObjectRunSpace)(TravelingEntity)expressible).HasQueueState(Dorvetec.Containers.QueueStateType.BatchLogicMemberQueue) ? 1 : 0;
        }

        /// <summary>
        /// LastStationBalkedEntering and LastStationReneged pass through LastStationBalked() and
        /// LastStationReneged() with no guard.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("LastStationBalkedEntering", ElementReferenceReturnType = typeof(global::App.Facility.StationDefinition))]
        public static global::Engine.ExpressionValue MinimumNumberInSystem(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).LastStationBalked();
        }

        [Dorvetec.Containers.ElementFunction("LastStationReneged", ElementReferenceReturnType = typeof(global::App.Facility.StationDefinition))]
        public static global::Engine.ExpressionValue AverageNumberInSystem(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).LastStationReneged();
        }

        #endregion

        #region Stock Requirements

        /// <summary>
        /// Returns 0 when ElementData is null, else the total from GetTotalQuantity().
        /// UnreservedQuantity below uses GetTotalUnreservedQuantity() under the same rule.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("StockRequirements", 53)]
        [Dorvetec.Containers.ElementFunction("StockRequirements.Quantity")]
        public static double MinimumTimeInSystem(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.ElementData == null)
            {
                return 0;
            }

            return entity.ElementData.GetTotalQuantity();
        }

        [Dorvetec.Containers.ElementFunction("StockRequirements.UnreservedQuantity")]
        public static double MaximumTimeInSystem(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.ElementData == null)
            {
                return 0;
            }

            return entity.ElementData.GetTotalUnreservedQuantity();
        }

        /// <summary>
        /// Convert.ToInt32 turns the bool from IsReserved() into 1 or 0. A null ElementData also
        /// gives 0.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.Reserved")]
        public static double AverageTimeInSystem(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            return entity.ElementData != null ? Convert.ToInt32(entity.ElementData.IsReserved()) : 0;
        }

        /// <summary>
        /// Parses the first argument's text as a StockReservationType with Enum.TryParse. This
        /// overload is case-sensitive and also accepts numeric text. A failed parse or a null
        /// ElementData gives 0. The second argument picks the overload: StorageGroup is tried
        /// first, then StorageRunSpaceBase, and any other element gives 0.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.HitCount", new string[] { "type", "areaOrBin" })]
        public static double GetStockRequirementsHitCount(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.ElementData != null && Enum.TryParse(arguments[0].ToString(), out Dorvetec.Engine.Materials.Storage.StockReservationType type))
            {
                var areaOrBinArgument = arguments[1].GetElement();

                // Overload based on argument -- area or bin
                if (areaOrBinArgument is global::App.Storage.StorageGroup area)
                {
                    return entity.ElementData.GetHitCount(type, area);
                }
                else if (areaOrBinArgument is global::App.Storage.StorageRunSpaceBase bin)
                {
                    return entity.ElementData.GetHitCount(type, bin);
                }
            }

            return 0d;
        }

        /// <summary>
        /// Counts the entries of GetRequirements(). A null ElementData gives 0.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.NumberItems")]
        public static double TableRow(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            return entity.ElementData != null ? entity.ElementData.GetRequirements().Count : 0;
        }

        /// <summary>
        /// When ElementData is null, ?. makes the count a null int?. A null int? is never greater
        /// than 0, so default(ExpressionValue) is returned. Otherwise the result is the first
        /// requirement.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.FirstItem", ExpressionResultTypeHint = Dorvetec.ExpressionResultType.StockRequirementReference)]
        public static global::Engine.ExpressionValue TableRowCount(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            return entity.ElementData?.GetRequirements().Count > 0 ? entity.ElementData.GetRequirements()[0] : default;
        }

        /// <summary>
        /// Same null and empty handling as FirstItem. It calls GetRequirements() up to three times
        /// to return the last entry.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.LastItem", ExpressionResultTypeHint = Dorvetec.ExpressionResultType.StockRequirementReference)]
        public static global::Engine.ExpressionValue GetLastStockRequirement(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            return entity.ElementData?.GetRequirements().Count > 0 ? entity.ElementData.GetRequirements()[entity.ElementData.GetRequirements().Count - 1] : default;
        }

        /// <summary>
        /// 1-based and truncated like the other ItemAtIndex functions. Unlike them, it throws
        /// ExpressionException for a null ElementData or an out-of-range index without consulting
        /// IsIndexRangeErrorThrown(), and the message includes the entity's HierarchicalName.
        /// Example: with 3 requirements, index 3 returns entry 2, while index 4 or 0 throws.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.ItemAtIndex", new string[] { "index" }, ExpressionResultTypeHint = Dorvetec.ExpressionResultType.StockRequirementReference)]
        public static global::Engine.ExpressionValue GetStockRequirementAtIndex(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            int index = (int)arguments[0].GetNumber();

            if (entity.ElementData == null || entity.ElementData.GetRequirements().Count < index || index < 1)
            {
                throw new global::Engine.ExpressionException(string.Format(global::AddInContexts.ResourceStrings.MV(), entity.HierarchicalName + ".StockRequirements.ItemAtIndex"));
            }

            return entity.ElementData.GetRequirements()[index - 1];
        }

        /// <summary>
        /// Takes the requirement from GetStockRequirement() on the argument. A null requirement or
        /// null ElementData gives 0, and a requirement not in the list gives 0 when IndexOf returns
        /// -1.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.IndexOfItem", new string[] { "requirement" })]
        public static double GetStockRequirementIndex(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.ElementData != null)
            {
                var requirement = arguments[0].GetStockRequirement();

                if (requirement != null)
                {
                    return entity.ElementData.GetRequirements().IndexOf(requirement) + 1;
                }
            }

            return 0d;
        }

        #endregion
        #region Deprecated/Backwards Compatibility

        /// <summary>
        /// Registered through DeprecatedElementFunction like the rest of this region. It turns
        /// IsUnloadingFromTransporter() into 1 or 0.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("IsUnloadingFromTransporter")]
        public static double IsUnloadingFromTransporter(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).IsUnloadingFromTransporter() ? 1 : 0;
        }

        [Dorvetec.Containers.DeprecatedElementFunction("IsWaitingRide")]
        public static double IsWaitingRide(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return TimeInSystemMaximum(expressible, context);
        }

        /// <summary>
        /// A speed is computed only when the entity is on a link; any other location gives 0. When
        /// GetIsInitialized().GetPrevious() finds an entry ahead, the result is the smaller of the
        /// link rate from bj().GetHierarchicalDisplayName().GetRate() and the leader's
        /// IsReportable().j(). Without an entry ahead, it is the link rate alone. Example: rate 2
        /// and leader j() 1.5 give 1.5.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("SlipSpeed", UnitType = Dorvetec.DorvetecEnums.UnitType.TravelRate)]
        public static double GetSlipSpeed(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.Link)
            {
                var leadEntityConvoy = entity.GetIsInitialized().GetPrevious();

                if (leadEntityConvoy != null)
                {
                    TravelingEntity leadEntityConvoyLeader = leadEntityConvoy.E().GetEntity();

                    return global::System.Math.Min(entity.bj().GetHierarchicalDisplayName().GetRate(), ((global::AgentModel.Agent2)leadEntityConvoyLeader).IsReportable().j());
                }
                return entity.bj().GetHierarchicalDisplayName().GetRate();
            }

            return 0;
        }

        /// <summary>
        /// 1 only when the entity is on a link and GetIsInitialized().GetPrevious() is non-null.
        /// HasFrontTraffic forwards here.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("FrontTraffic")]
        public static double FrontTrafficPresent(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.Link)
            {
                var leadEntityConvoy = entity.GetIsInitialized().GetPrevious();

                if (leadEntityConvoy != null)
                {
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// On a link, returns the leader's IsReportable().j() when there is a leader, else this
        /// entity's own DesiredSpeed value. Off a link it returns 0. FrontTrafficSpeed forwards
        /// here.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("FrontTraffic.Speed", UnitType = Dorvetec.DorvetecEnums.UnitType.TravelRate)]
        public static double GetFrontTrafficSpeed(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.Link)
            {
                var leadEntityConvoy = entity.GetIsInitialized().GetPrevious();

                if (leadEntityConvoy != null)
                {
                    return ((global::AgentModel.Agent2)leadEntityConvoy.E().GetEntity()).IsReportable().j();
                }

                return ((global::AgentModel.Agent2)entity).DesiredSpeed.GetValue();
            }

            return 0;
        }

        /// <summary>
        /// On a link with an entry ahead, returns 0 when that entry's E() has the default edge
        /// type. Otherwise it returns the leader's Level() minus the leader's GetMaximumSize()
        /// minus this entity's Level(). Example: leader level 50, size 2 and own level 30 give 18.
        /// With nothing ahead, it returns bj().GetMaximumSize() minus own Level(), for example 100
        /// - 30 = 70. Off a link it returns 0.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("FrontTraffic.Distance", UnitType = Dorvetec.DorvetecEnums.UnitType.Length)]
        public static double GetFrontTrafficDistance(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.Link)
            {
                var leadEntityConvoy = entity.GetIsInitialized().GetPrevious();

                if (leadEntityConvoy != null)
                {
                    var zone = leadEntityConvoy.E();

                    if (zone.GetEdgeType() == default)
                    {
                        return 0.0;
                    }

                    TravelingEntity leadEntity = zone.GetEntity();

                    return ((global::AgentModel.Agent2)leadEntity).IsReportable().Level() - ((global::App.Facility.ObjectRunSpace)leadEntity).GetMaximumSize() - ((global::AgentModel.Agent2)entity).IsReportable().Level();
                }

                return ((global::App.Facility.ObjectRunSpace)entity.bj()).GetMaximumSize() - ((global::AgentModel.Agent2)entity).IsReportable().Level();
            }

            return 0;
        }

        /// <summary>
        /// Reports IsReportable() of the leader through its ObjectRunSpace view. With no leader, or
        /// off a link, it returns 0.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("FrontTraffic.ID")]
        public static double GetFrontTrafficId(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.Link)
            {
                var leadEntityConvoy = entity.GetIsInitialized().GetPrevious();

                if (leadEntityConvoy != null)
                {
                    return ((global::App.Facility.ObjectRunSpace)leadEntityConvoy.E().GetEntity()).IsReportable();
                }

                return 0;
            }

            return 0;
        }

        /// <summary>
        /// NumberOccupiedLinks and NumberOccupiedNodes read the counts straight from the entity's
        /// linkList and nodeQueue fields.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("NumberOccupiedLinks")]
        public static double GetNumberOccupiedLinks(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).linkList.Count;
        }

        [Dorvetec.Containers.DeprecatedElementFunction("NumberOccupiedNodes")]
        public static double GetNumberOccupiedNodes(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return ((TravelingEntity)expressible).nodeQueue.Count;
        }

        /// <summary>
        /// Prefers IsParentCostCenterStale(), the ReservedTransporter value, over
        /// IsSizeBindingPending(), the CurrentTransporter value. It reports IsReportable() of the
        /// first one that is non-null, else 0.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("RideID")]
        public static double GetRideId(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.IsParentCostCenterStale() != null)
            {
                return ((global::App.Facility.ObjectRunSpace)entity.IsParentCostCenterStale()).IsReportable();
            }
            else if (entity.IsSizeBindingPending() != null)
            {
                return ((global::App.Facility.ObjectRunSpace)entity.IsSizeBindingPending()).IsReportable();
            }

            return 0;
        }

        /// <summary>
        /// Same batch-member test as BatchParent. Outside a batch it returns 0.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("BatchParentID")]
        public static double GetBatchParentId(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.BatchMembersQueue)
            {
                return entity.CurrentParentObjectRunSpace.IsReportable();
            }

            return 0;
        }

        /// <summary>
        /// DestinationNodeID, CurrentNodeID and CurrentLinkID report IsReportable() of
        /// DestinationNode, OutgoingNode or bj() when that member is non-null, else 0.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("DestinationNodeID")]
        public static double GetDestinationNodeId(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.DestinationNode != null)
            {
                return ((global::App.Facility.ObjectRunSpace)entity.DestinationNode).IsReportable();
            }

            return 0;
        }

        [Dorvetec.Containers.DeprecatedElementFunction("CurrentNodeID")]
        public static double GetCurrentNodeId(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.OutgoingNode != null)
            {
                return ((global::App.Facility.ObjectRunSpace)entity.OutgoingNode).IsReportable();
            }

            return 0;
        }

        [Dorvetec.Containers.DeprecatedElementFunction("CurrentLinkID")]
        public static double GetCurrentLinkId(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            TravelingEntity entity = (TravelingEntity)expressible;

            if (entity.bj() != null)
            {
                return ((global::App.Facility.ObjectRunSpace)entity.bj()).IsReportable();
            }

            return 0;
        }

        /// <summary>
        /// FrontTrafficSpeed, FrontTrafficDistance and HasFrontTraffic are alias names that forward
        /// to the functions above, so both spellings give identical results.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("FrontTrafficSpeed")]
        public static double GetFrontTrafficSpeedAlias(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return GetFrontTrafficSpeed(expressible, context);
        }

        [Dorvetec.Containers.DeprecatedElementFunction("FrontTrafficDistance")]
        public static double GetFrontTrafficDistanceAlias(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return GetFrontTrafficDistance(expressible, context);
        }

        [Dorvetec.Containers.DeprecatedElementFunction("HasFrontTraffic")]
        public static double HasFrontTrafficAlias(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return FrontTrafficPresent(expressible, context);
        }

        /// <summary>
        /// BatchIndex forwards to BatchNumber, and BatchCount forwards to NumberBatchesRequired.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.BatchIndex")]
        public static double GetActivityBatchIndex(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return GetActivityBatchNumber(expressible, context);
        }

        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.BatchCount")]
        public static double GetActivityBatchCount(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return GetActivityNumberBatchesRequired(expressible, context);
        }

        /// <summary>
        /// The four activity batch functions share one guard: no ProcessingSegment from
        /// NeedsDefaultCostCenter(), or a current index of 0, gives 0. Otherwise each reads g(),
        /// C(), c() or d() from GetItem at the current index, passed unchanged without subtracting
        /// 1.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.BatchTime", UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double GetActivityBatchTime(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            global::App.Expressions2.ProcessingSegment operation = ((TravelingEntity)expressible).NeedsDefaultCostCenter();

            if (operation == null || operation.GetCurrentIndex() == 0)
            {
                return 0;
            }

            return operation.GetItem(operation.GetCurrentIndex()).g();
        }

        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.BatchSize")]
        public static double GetActivityBatchSize(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            global::App.Expressions2.ProcessingSegment operation = ((TravelingEntity)expressible).NeedsDefaultCostCenter();

            if (operation == null || operation.GetCurrentIndex() == 0)
            {
                return 0;
            }

            return (double)operation.GetItem(operation.GetCurrentIndex()).C();
        }

        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.BatchNumber")]
        public static double GetActivityBatchNumber(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            global::App.Expressions2.ProcessingSegment operation = ((TravelingEntity)expressible).NeedsDefaultCostCenter();

            if (operation == null || operation.GetCurrentIndex() == 0)
            {
                return 0;
            }

            return operation.GetItem(operation.GetCurrentIndex()).c();
        }

        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.NumberBatchesRequired")]
        public static double GetActivityNumberBatchesRequired(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            global::App.Expressions2.ProcessingSegment operation = ((TravelingEntity)expressible).NeedsDefaultCostCenter();

            if (operation == null || operation.GetCurrentIndex() == 0)
            {
                return 0;
            }

            return (double)operation.GetItem(operation.GetCurrentIndex()).d();
        }

        /// <summary>
        /// Checks only for a null segment, so a current index of 0 still returns GetStartIndex().
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Quantity")]
        public static double GetOperationQuantity(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            global::App.Expressions2.ProcessingSegment operation = ((TravelingEntity)expressible).NeedsDefaultCostCenter();

            if (operation == null)
            {
                return 0;
            }

            return operation.GetStartIndex();
        }

        /// <summary>
        /// Forwards to Sequence.CurrentJobStep.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("SequenceTableRow")]
        public static double GetSequenceTableRow(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return PopulationCapacityAllocatedAverage(expressible, context);
        }

        /// <summary>
        /// Forwards to Sequence.NumberJobSteps.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("SequenceTableRowCount")]
        public static double GetSequenceTableRowCount(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            return PopulationCapacityAllocatedMinimum(expressible, context);
        }

        /// <summary>
        /// Returns the segment's owner, or ExpressionValue.ElementReferenceValue when
        /// NeedsDefaultCostCenter() gives null.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("CurrentOperation", ElementReferenceReturnType = typeof(global::App.Inventory.SeizeDefinition))]
        public static global::Engine.ExpressionValue GetCurrentOperation(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            global::App.Expressions2.ProcessingSegment operation = ((TravelingEntity)expressible).NeedsDefaultCostCenter();

            if (operation != null)
            {
                return operation.GetOwner();
            }

            return global::Engine.ExpressionValue.ElementReferenceValue;
        }

        /// <summary>
        /// Needs a positive current index and reads GetChildStatistics() at index - 1, whereas the
        /// batch functions pass the index to GetItem unchanged. Example: a current index of 2 reads
        /// child 1 here but GetItem(2) in the batch functions.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("CurrentActivity", ElementReferenceReturnType = typeof(global::App.Inventory.ActivityDefinition))]
        public static global::Engine.ExpressionValue GetCurrentActivity(global::App.Elements.ElementRunSpace expressible, global::AutoCompleteProviders.IRunSpaceContext context)
        {
            global::App.Expressions2.ProcessingSegment operation = ((TravelingEntity)expressible).NeedsDefaultCostCenter();

            if (operation != null && operation.GetCurrentIndex() > 0)
            {
                return operation.GetOwner().GetChildStatistics()[operation.GetCurrentIndex() - 1];
            }

            return global::Engine.ExpressionValue.ElementReferenceValue;
        }

        #endregion

        #endregion
    }
}
