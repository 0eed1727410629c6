/*
 * Defines the link class: the property schema and run-time states every link carries, and
 * class-level display defaults (color, width, height, flow constraint mode) that its instances
 * use. DefineSchema builds the editable properties and state variables and registers them, and the
 * constructors and factory methods build or look up the definition for a ModelContext. The color
 * and default-size setters store a value and then raise their change delegates, which listeners
 * join through lock-free add and remove methods. The same values are shown in the property grid
 * and written to and read back from XML attributes. Static methods tagged ElementFunction expose
 * link statistics and geometry to expressions by casting the run-space to LinkRuntime or reading
 * the NetworkLink instance.
 */
using Parsing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using App.Storage;
using AutoCompleteProviders;
using Csv;
using Engine;
using PropertyGrid;
using ValueProviders;
using App.Containers;
using NodeObject = App.Containers.NodeObject;

namespace App.Links
{
    /// <summary>
    /// Defines a generic link element
    /// </summary>
    internal class LinkElement : FixedDefinition
    {
        #region Schema Definition
        /// <summary>
        /// Reports the object class of this definition as Link, matching the ObjectClass.Link
        /// passed to DefineObjectElements at the end of DefineSchema.
        /// </summary>
        public override ObjectClass MyObjectClass
        {
            get { return ObjectClass.Link; }
        }

        /// <summary>
        /// Builds every property definition first so that later ones can name earlier ones as
        /// ParentProperty or SwitchProperty. It then adds the properties to the definition list,
        /// adds the state variables, and calls DefineObjectElements last. The base schema is
        /// defined first so that inherited definitions come before the link ones.
        /// </summary>
        protected override void DefineSchema()
        {
            base.DefineSchema();

            // The link direction setting, defaulting to Unidirectional; the traffic direction rule
            // and initial desired direction both use it as their parent and switch.
            EnumPropertyDefinition typeProperty = new EnumPropertyDefinition("Type", typeof(LinkType))
            {
                DisplayName = ResourceStrings.Property_LinkType_DisplayName,
                Description = ResourceStrings.Property_LinkType_Description,
                CategoryName = ResourceStrings.AdvancedCategory,
                DefaultString = LinkType.Unidirectional.ToString()
            };

            // Starts as the expression text "Infinity", so a new link has no set limit on
            // travelers unless the user enters one.
            ExpressionPropertyDefinition initialCapacityProperty = new ExpressionPropertyDefinition("InitialTravelerCapacity")
            {
                Description = ResourceStrings.Property_InitialTravelerCapacity_Description,
                DisplayName = ResourceStrings.Property_InitialTravelerCapacity_DisplayName,
                CategoryName = ResourceStrings.AdvancedCategory,
                DefaultString = "Infinity"
            };

            // Nested under Type and switched on it with value 1.0, so it goes with one particular
            // link type rather than with every link.
            EnumPropertyDefinition trafficDirectionRuleProperty = new EnumPropertyDefinition("TrafficDirectionRule", typeof(TrafficDirectionRule))
            {
                Description = ResourceStrings.Property_TrafficDirectionRule_Description,
                DisplayName = ResourceStrings.Property_TrafficDirectionRule_DisplayName,
                ParentProperty = typeProperty,
                DefaultString = "First In Entry Queue"
            };
            trafficDirectionRuleProperty.SwitchProperty = typeProperty;
            trafficDirectionRuleProperty.SetSwitchValue(1.0);
            // These display strings form the choice list, and the default "First In Entry Queue"
            // above has to match one of them exactly.
            trafficDirectionRuleProperty.AddEnumValues(new[] { "First In Entry Queue", "Match Desired Direction", "Prefer Desired Direction" });

            // Defaults to TrafficDirection.Either and, like the direction rule, is switched on
            // Type with value 1.0.
            EnumPropertyDefinition initialDesiredDirectionProperty = new EnumPropertyDefinition("InitialDesiredDirection", typeof(TrafficDirection))
            {
                DisplayName = ResourceStrings.Property_InitialDesiredDirection_DisplayName,
                Description = ResourceStrings.Property_InitialDesiredDirection_Description,
                ParentProperty = typeProperty,
                DefaultString = TrafficDirection.Either.ToString()
            };
            initialDesiredDirectionProperty.SwitchProperty = typeProperty;
            initialDesiredDirectionProperty.SetSwitchValue(1.0);

            // Controls the order in which travelers waiting to enter the link are ranked; its four
            // choices are added just below.
            EnumPropertyDefinition entryRankingRuleProperty = new EnumPropertyDefinition("EntryRankingRule", typeof(QueueRanking))
            {
                Description = ResourceStrings.Property_EntryRankingRule_Description,
                DisplayName = ResourceStrings.Property_EntryRankingRule_DisplayName,
                CategoryName = ResourceStrings.AdvancedCategory,
                DefaultString = "First In First Out"
            };
            // The default "First In First Out" given above must be one of these strings.
            entryRankingRuleProperty.AddEnumValues(new[] { "First In First Out", "Last In First Out", "Smallest Value First", "Largest Value First" });

            // The expression ranked on, defaulting to "Entity.Priority"; it is used only when the
            // ranking rule meets the switch condition set below.
            ExpressionPropertyDefinition entryRankingExpressionProperty = new ExpressionPropertyDefinition("EntryRankingExpression")
            {
                DisplayName = ResourceStrings.Property_EntryRankingExpression_DisplayName,
                Description = ResourceStrings.Property_EntryRankingExpression_Description,
                ParentProperty = entryRankingRuleProperty,
                DefaultString = "Entity.Priority"
            };
            entryRankingExpressionProperty.SwitchProperty = entryRankingRuleProperty;
            // Uses GreaterThan instead of the default switch condition, so this expression applies
            // when the ranking rule's numeric value is greater than 1.0 rather than when it
            // matches a single value.
            entryRankingExpressionProperty.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
            entryRankingExpressionProperty.SetSwitchValue(1.0);

            // Defaults to "2.0", read in the TravelRate unit family with default unit subtype 1.
            ExpressionPropertyDefinition initialDesiredSpeedProperty = new ExpressionPropertyDefinition("InitialDesiredSpeed")
            {
                DisplayName = ResourceStrings.Property_InitialDesiredSpeed_DisplayName,
                Description = ResourceStrings.Property_InitialDesiredSpeed_Description,
                CategoryName = ResourceStrings.AdvancedCategory,
                DefaultString = "2.0",
            };
            initialDesiredSpeedProperty.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.TravelRate);
            initialDesiredSpeedProperty.SetDefaultUnitSubType(1);

            // RequiredValue marks this setting as always needing a value; the cell spacing, cell
            // count, cell size and auto-align settings below are all nested under it.
            EnumPropertyDefinition entityAlignmentProperty = new EnumPropertyDefinition("EntityAlignment", typeof(EntityAlignment))
            {
                DisplayName = ResourceStrings.Property_EntityAlignment_DisplayName,
                Description = ResourceStrings.Property_EntityAlignment_Description,
                CategoryName = ResourceStrings.AdvancedCategory,
                DefaultString = "Any Location",
                RequiredValue = true
            };
            entityAlignmentProperty.AddEnumValues(new[] { "Any Location", "Cell Location" });

            // Chooses how cells are laid out: by a fixed count or a fixed size. It is switched on
            // EntityAlignment with value 1.0, so it goes with one alignment choice only.
            EnumPropertyDefinition cellSpacingTypeProperty = new EnumPropertyDefinition("CellSpacingType", typeof(LinkCellSpacingType))
            {
                DisplayName = ResourceStrings.Property_CellSpacingType_DisplayName,
                Description = ResourceStrings.Property_CellSpacingType_Description,
                ParentProperty = entityAlignmentProperty,
                DefaultString = "Fixed Cell Size",
                RequiredValue = true
            };
            cellSpacingTypeProperty.AddEnumValues(new[] { "Fixed Number Cells", "Fixed Cell Size" });
            cellSpacingTypeProperty.SwitchProperty = entityAlignmentProperty;
            cellSpacingTypeProperty.SetSwitchValue(1.0);

            // An integer cell count, switched on CellSpacingType with value 0.0; CellSize below
            // uses the same switch with value 1.0, so the two are set up as alternatives.
            NumericPropertyDefinition numberCellsProperty = new NumericPropertyDefinition("NumberOfCells", NumericDataType.Integer)
            {
                Description = ResourceStrings.Property_NumberOfCells_Description,
                DisplayName = ResourceStrings.Property_NumberOfCells_DisplayName,
                ParentProperty = entityAlignmentProperty,
                DefaultString = "1",
                RequiredValue = true
            };
            numberCellsProperty.SwitchProperty = cellSpacingTypeProperty;
            numberCellsProperty.SetSwitchValue(0.0);

            // A real-valued cell length with default "1.0" in the Length unit family, subtype 0;
            // it is the partner of NumberOfCells, with switch value 1.0.
            NumericPropertyDefinition cellSizeProperty = new NumericPropertyDefinition("CellSize", NumericDataType.Real)
            {
                DisplayName = ResourceStrings.Property_CellSize_DisplayName,
                Description = ResourceStrings.Property_CellSize_Description,
                ParentProperty = entityAlignmentProperty,
                DefaultString = "1.0"
            };
            cellSizeProperty.SwitchProperty = cellSpacingTypeProperty;
            cellSizeProperty.SetSwitchValue(1.0);
            cellSizeProperty.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Length);
            cellSizeProperty.SetDefaultUnitSubType(0);

            // Offers "No" or "With First Entity", defaulting to the latter; it is switched on
            // EntityAlignment with value 1.0, like CellSpacingType.
            EnumPropertyDefinition autoAlignCellsProperty = new EnumPropertyDefinition("AutoAlignCells", typeof(LinkAutoAlignCellsOption))
            {
                DisplayName = ResourceStrings.Property_AutoAlignCells_DisplayName,
                Description = ResourceStrings.Property_AutoAlignCells_Description,
                ParentProperty = entityAlignmentProperty,
                DefaultString = "With First Entity",
                RequiredValue = true
            };
            autoAlignCellsProperty.AddEnumValues(new[] { "No", "With First Entity" });
            autoAlignCellsProperty.SwitchProperty = entityAlignmentProperty;
            autoAlignCellsProperty.SetSwitchValue(1.0);

            // A weight expression defaulting to "1.0", listed under the statistics category; its
            // description text comes from the Problem_LinkSelectionWeight resource.
            ExpressionPropertyDefinition selectionWeightProperty = new ExpressionPropertyDefinition("SelectionWeight")
            {
                DisplayName = ResourceStrings.Property_SelectionWeight_DisplayName,
                Description = ResourceStrings.Problem_LinkSelectionWeight,
                CategoryName = ResourceStrings.StatisticsCategory,
                DefaultString = "1.0"
            };

            // Defaults to "True"; LogicalLength below is switched on this property.
            BooleanPropertyDefinition drawnToScaleProperty = new BooleanPropertyDefinition("DrawnToScale")
            {
                DisplayName = ResourceStrings.Property_DrawnToScale_DisplayName,
                Description = ResourceStrings.Property_DrawnToScale_Description,
                CategoryName = ResourceStrings.AdvancedCategory,
                DefaultString = "True"
            };

            // A length default of "10.0" in Length units, subtype 0, switched on DrawnToScale with
            // value 0.0.
            NumericPropertyDefinition logicalLengthProperty = new NumericPropertyDefinition("LogicalLength", NumericDataType.Real)
            {
                DisplayName = ResourceStrings.Property_LogicalLength_DisplayName,
                Description = ResourceStrings.Property_LogicalLength_Description,
                CategoryName = ResourceStrings.AdvancedCategory,
                DefaultString = "10.0"
            };
            logicalLengthProperty.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Length);
            logicalLengthProperty.SetDefaultUnitSubType(0);
            logicalLengthProperty.SwitchProperty = drawnToScaleProperty;
            logicalLengthProperty.SetSwitchValue(0.0);

            // Defaults to Rectangle; CrossSectionFactory turns this enum into the shape geometry.
            EnumPropertyDefinition crossSectionShapeProperty = new EnumPropertyDefinition("CrossSectionShape", typeof(LinkCrossSectionShape))
            {
                DisplayName = ResourceStrings.Property_CrossSectionShape_DisplayName,
                Description = ResourceStrings.Property_CrossSectionShape_Description,
                CategoryName = ResourceStrings.DisplayCategory,
                DefaultString = LinkCrossSectionShape.Rectangle.ToString()
            };

            // The trapezoid ratio defaults to "0.5" and is both switched on and nested under
            // CrossSectionShape, with switch value 2.0.
            ExpressionPropertyDefinition trapezoidRatioProperty = new ExpressionPropertyDefinition("CrossSectionTrapezoidRatio")
            {
                DisplayName = ResourceStrings.Property_CrossSectionTrapezoidRatio_DisplayName,
                Description = ResourceStrings.Property_TrapezoidRatio_Description,
                CategoryName = ResourceStrings.DisplayCategory,
                DefaultString = "0.5"
            };
            trapezoidRatioProperty.SwitchProperty = crossSectionShapeProperty;
            trapezoidRatioProperty.SetSwitchValue(2.0);
            trapezoidRatioProperty.ParentProperty = crossSectionShapeProperty;

            // Properties are registered in the order they should be listed. Every child and
            // switched property already has its parent or switch built above, so the references
            // are in place before registration.
            GetPropertyDefinitions().Add(typeProperty);
            GetPropertyDefinitions().Add(initialCapacityProperty);
            GetPropertyDefinitions().Add(trafficDirectionRuleProperty);
            GetPropertyDefinitions().Add(initialDesiredDirectionProperty);
            GetPropertyDefinitions().Add(entryRankingRuleProperty);
            GetPropertyDefinitions().Add(entryRankingExpressionProperty);
            GetPropertyDefinitions().Add(initialDesiredSpeedProperty);
            GetPropertyDefinitions().Add(entityAlignmentProperty);
            GetPropertyDefinitions().Add(cellSpacingTypeProperty);
            GetPropertyDefinitions().Add(numberCellsProperty);
            GetPropertyDefinitions().Add(cellSizeProperty);
            GetPropertyDefinitions().Add(autoAlignCellsProperty);
            GetPropertyDefinitions().Add(selectionWeightProperty);
            GetPropertyDefinitions().Add(drawnToScaleProperty);
            GetPropertyDefinitions().Add(logicalLengthProperty);
            GetPropertyDefinitions().Add(crossSectionShapeProperty);
            GetPropertyDefinitions().Add(trapezoidRatioProperty);

            #region Element States

            // An integer state; the two boolean arguments are given as true and false here, and
            // the other states below use other combinations of the same flags.
            StateVariable2 transferCountState = new StateVariable2("TransferInState", true, false, NumericDataType.Integer) { Description = ResourceStrings.State_TransferInState_Description };

            StateVariable2 desiredSpeedState = new StateVariable2("DesiredSpeed", false, false) { Description = ResourceStrings.State_DesiredSpeed_Description };
            desiredSpeedState.SetUnitType(UnitType.TravelRate);

            // A rate-style state in Length units, so it carries both a value and its rate of
            // change.
            RateProperties movementState = new RateProperties("Movement", false, false) { Description = ResourceStrings.State_Movement_Description };
            movementState.SetUnitType(UnitType.Length);

            // A state in Length units and the only one here of type AccelerationGridObject; both
            // its flags are true.
            AccelerationGridObject distanceToEndState = new AccelerationGridObject("DistanceFromFirstEdgeToEnd", true, true) { Description = ResourceStrings.State_DistanceToEnd_Description };
            distanceToEndState.SetUnitType(UnitType.Length);

            // The queue of LinkTraversal items waiting to enter the link, set so that entries can
            // be removed from it.
            QueueDefinition<LinkTraversal> entryQueueState = new QueueDefinition<LinkTraversal>("EntryQueue", Dorvetec.Containers.QueueStateType.LinkEntryQueue) { Description = ResourceStrings.State_EntryQueue_Description };
            entryQueueState.CanRemove = true;

            StateVariable2 desiredDirectionState = new StateVariable2("DesiredDirection", false, false, NumericDataType.Integer) { Description = ResourceStrings.State_DesiredDirection_Description };
            StateVariable2 capacityState = new StateVariable2("CurrentTravelerCapacity", false, false, NumericDataType.Integer) { Description = ResourceStrings.State_Capacity_Description };

            // The current volume and weight flows in and out are four RateProperties states, each
            // with its own unit type.
            RateProperties volumeIn = new RateProperties("CurrentVolumeFlowIn", true, false) { Description = ResourceStrings.State_CurrentVolumeFlowIn_Description };
            volumeIn.SetUnitType(UnitType.Volume);

            RateProperties volumeOut = new RateProperties("CurrentVolumeFlowOut", true, false) { Description = ResourceStrings.State_CurrentVolumeFlowOut_Description };
            volumeOut.SetUnitType(UnitType.Volume);

            RateProperties massIn = new RateProperties("CurrentWeightFlowIn", true, false) { Description = ResourceStrings.State_CurrentWeightFlowIn_Description };
            massIn.SetUnitType(UnitType.Weight);

            RateProperties massOut = new RateProperties("CurrentWeightFlowOut", true, false) { Description = ResourceStrings.State_CurrentWeightFlowOut_Description };
            massOut.SetUnitType(UnitType.Weight);

            // The contents queue keeps track of both volume and weight.
            VolumeWeightQueueDefinition containerContents = new VolumeWeightQueueDefinition("Contents", Dorvetec.Containers.QueueStateType.LinkContentsQueue) { Description = ResourceStrings.State_Contents_Description };

            // The available inflow rates for volume and weight are real-valued states in flow-rate
            // units, with both flags true.
            StateVariable2 volumeInRate = new StateVariable2("AvailableVolumeFlowInRate", true, true, NumericDataType.Real) { Description = ResourceStrings.State_AvailableVolumeIn_Description };
            volumeInRate.SetUnitType(UnitType.VolumeFlowRate);
            StateVariable2 weightInRate = new StateVariable2("AvailableWeightFlowInRate", true, true, NumericDataType.Real) { Description = ResourceStrings.State_AvailableWeightIn_Description };
            weightInRate.SetUnitType(UnitType.WeightFlowRate);


            // States are added in a fixed order: traveler and movement states first, then
            // direction and capacity, then the flow and contents states, then the available inflow
            // rates.
            this.GetStates().AddState(transferCountState);
            this.GetStates().AddState(desiredSpeedState);
            this.GetStates().AddState(movementState);
            this.GetStates().AddState(entryQueueState);
            this.GetStates().AddState(distanceToEndState);

            this.GetStates().AddState(desiredDirectionState);
            this.GetStates().AddState(capacityState);
            this.GetStates().AddState(volumeIn);
            this.GetStates().AddState(volumeOut);
            this.GetStates().AddState(massIn);
            this.GetStates().AddState(massOut);
            this.GetStates().AddState(containerContents);

            this.GetStates().AddState(volumeInRate);
            this.GetStates().AddState(weightInRate);

            #endregion

            // Runs after all properties and states are registered, so the element set built for
            // ObjectClass.Link can see the full schema.
            this.DefineObjectElements(ObjectClass.Link);
        }

        #endregion

        /// <summary>
        /// Starts at DefaultColor; changed only through SetColor, which also raises
        /// LinkColorChanged.
        /// </summary>
        private Color myLinkColor = DefaultColor;

        /// <summary>The name a new link of this definition is named after (its class's localized default name).</summary>
        private string defaultName;

        /// <summary>
        /// Lets a derived definition replace the default name that the protected constructor sets.
        /// </summary>
        protected void SetDefaultName(string name)
        {
            defaultName = name;
        }

        /// <summary>
        /// Initializes a new instance of a link element.
        /// </summary>
        protected LinkElement(string name, ExperimentRunner schema, Guid guid, ModelContext context = null)
        : base(name, schema, guid, context)
         {
             // A generic link gets the localized default link name; a subclass can call
             // SetDefaultName afterwards to choose another.
             SetDefaultName(ResourceStrings.DefaultName_GenericLink);
         }

        /// <summary>
        /// Builds the standard link class using ClassName and ClassGuid. s_createFunc and
        /// CreateForContext use it, and both pass a null schema.
        /// </summary>
        private LinkElement(ExperimentRunner schema, ModelContext context)
        : this(ClassName, schema, ClassGuid, context)
        {
        }

        public static readonly Guid ClassGuid = new Guid("{C02F2689-EA20-4927-8B76-EEAFE0DD7784}");
        static public readonly string ClassName = "Link";
        /// <summary>
        /// Cached factory passed to FindOrCreateDefinition in GetFromContext.
        /// </summary>
        static readonly Func<ModelContext, LinkElement> s_createFunc = (context) => new LinkElement(null, context);

        static public readonly Color DefaultColor = Color.SaddleBrown;

        /// <summary>
        /// Returns a new link definition for this definition's AppContext each time it is called,
        /// rather than the one that GetFromContext looks up.
        /// </summary>
        public override FacilityModel CreateNewBaseClassDefinition()
        {
            return CreateForContext(AppContext);
        }

        /// <summary>
        /// Create a new instance of LinkElement
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static LinkElement CreateForContext(ModelContext context)
        {
            // Makes a new definition on every call; use GetFromContext to get the one kept in the
            // context.
            return new LinkElement(null, context);
        }

        /// <summary>
        /// Obtain an instance of the link class definition
        /// </summary>
        /// <param name="context">An instance of ModelContext</param>
        /// <returns>Return the link class definition</returns>
        public static LinkElement GetFromContext( ModelContext context )
        {
            // Looks the definition up under ModelKeys.Link and hands over s_createFunc for the
            // case where FindOrCreateDefinition must build it.
            return context.FindOrCreateDefinition<LinkElement>(ModelContext.ModelKeys.Link, s_createFunc);
        }

        /// <summary>
        /// Create new link class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="schema"></param>
        /// <param name="parentClass"></param>
        /// <param name="appContext"></param>
        public LinkElement(string name, ExperimentRunner schema, LinkElement parentClass, ModelContext appContext = null)
         : base(name, schema, (FacilityModel)parentClass, appContext)
        {
            // With a parent link class, the new class starts with the parent's default width and
            // height. These go through the setters, so they are clamped at zero and raise the
            // change delegates. With no parent both stay at 0.
            if ( parentClass != null )
            {
                this.SetDefaultWidth(parentClass.GetDefaultWidth());
                this.SetDefaultHeight(parentClass.GetDefaultHeight());
            }
        }

        /// <summary>
        /// A link with no explicit base class takes the context's FixedDefinition as its base.
        /// </summary>
        protected override FacilityModel ImplicitBaseClassCore => FixedDefinition.GetFromContext(AppContext);

        public override ObjectInstance CreateInstance(string instanceName)
        {
            // Each instance of this definition is a NetworkLink created with private scope.
            return new NetworkLink(this, instanceName, ElementScope.Private);
        }

        public override void GetInterfaceProcessInformation(ICollection<INamedIndex> processList)
        {
            // The base process items are collected first, and the link interface processes are
            // added after them to the same list.
            base.GetInterfaceProcessInformation(processList);
            this.AddInterfaceProcessItems(processList, typeof(Dorvetec.Containers.LinkInterfaceProcess), Dorvetec.ObjectClass.Link);
        }

        /// <summary>
        /// No default for links, so always use "no logic".
        /// </summary>
        public override bool DefaultRunnable => false;

        /// <summary>
        /// Links do not use resource logic by default.
        /// </summary>
        public override bool DefaultResourceLogic => false;

        #region Link Color

        /// <summary>
        /// Get the color of this link.
        /// </summary>
        /// <returns></returns>
        public Color GetFixedInstance()
        {
            // Returns the class-level link color held in myLinkColor, despite the method name.
            return this.myLinkColor;
        }

        /// <summary>
        /// Set the color of this link.
        /// </summary>
        public void SetColor(Color value)
        {
            // The new color is stored before the delegate runs, so any listener that reads it back
            // sees the new value.
            this.myLinkColor = value;
            OnLinkColorChanged();
            if (this.GetInstances() != null)
            {
                // Passes each current NetworkLink instance to its parent's AddInstance; instances
                // with no parent are skipped by the null-conditional call.
                foreach (NetworkLink link in GetInstances())
                {
                    link.Parent?.AddInstance(link);
                }
            }
        }
        #endregion Link Color

        /// <summary>
        /// Multicast delegate for color-change listeners; changed only through AddColorChanged and
        /// RemoveColorChanged.
        /// </summary>
        private Action LinkColorChanged;

        /// <summary>
        /// Adds a handler without a lock. It builds the combined delegate from a snapshot, and
        /// CompareExchange installs it only if the field still holds that snapshot. If another
        /// thread changed the field in between, CompareExchange returns the newer delegate, the
        /// comparison fails, and the loop tries again from that value.
        /// </summary>
        public void AddColorChanged(Action handler)
        {
            Action orig = this.LinkColorChanged;
            Action original = null;
            do
            {
                original = orig;
                Action orig1 = (Action)Delegate.Combine(original, handler);
                orig = (Interlocked.CompareExchange(ref this.LinkColorChanged, orig1, original));
            }
            while ((object)orig != (object)original);
        }

        /// <summary>
        /// The same lock-free retry loop as AddColorChanged, using Delegate.Remove. Removing a
        /// handler that is not present leaves the delegate as it was.
        /// </summary>
        public void RemoveColorChanged(Action handler)
        {
            Action orig = this.LinkColorChanged;
            Action original = null;
            do
            {
                original = orig;
                Action orig1 = (Action)Delegate.Remove(original, handler);
                orig = (Interlocked.CompareExchange(ref this.LinkColorChanged, orig1, original));
            }
            while ((object)orig != (object)original);
        }

        /// <summary>
        /// Calls every color-change listener, and does nothing when no listener is registered.
        /// </summary>
        private void OnLinkColorChanged()
        {
            if (this.LinkColorChanged != null)
                this.LinkColorChanged();
        }

        public override bool IsValidObjectType(ValidObjectType objectType)
        {
            // Accepts the Link object type and falls back to the base check for all other types.
            return objectType == ValidObjectType.Link || base.IsValidObjectType(objectType);
        }

        # region AutoComplete

        /// <summary>
        /// Return which type of autocompletion choice this class implements.
        /// </summary>
        public override AutoCompleteChoiceType AutoCompleteChoiceType
        {
             // Expression autocomplete lists this class as a link reference.
             get { return AutoCompleteChoiceType.LinkReference; }
        }

        /// <summary>
        /// Return the icon to show in the autocomplete list
        /// </summary>
        public override ColorIndex AutoCompleteChoiceIconIndex
        {
             get { return ColorIndex.Member25; }
         }

        #endregion // AutoComplete

        #region FacilityView
        /// <summary>
        /// Always reports false, and the setter ignores any value assigned, so facility view cannot
        /// be turned on for links.
        /// </summary>
        public override bool SupportsFacilityView
        {
            get
            {
                return false;
            }
            set { }
        }
        #endregion

        /// <summary>
        /// Class-level default width for new link instances; kept at zero or above by
        /// SetDefaultWidth.
        /// </summary>
        double defaultWidth = 0;
        /// <summary>
        /// Get the default width of this link used by new instances
        /// </summary>
        /// <returns></returns>
        public double GetDefaultWidth()
        {
            return this.defaultWidth;
        }

        /// <summary>
        /// Set the default width of this link used by new instances
        /// </summary>
        public void SetDefaultWidth(double value)
        {
            // Negative input is clamped: SetDefaultWidth(-3.0) stores 0.0, while 1.5 is stored
            // unchanged. The event fires even when the stored value does not change.
            this.defaultWidth = Math.Max(0.0, value);
            OnDefaultWidthChange();
        }

        /// <summary>
        /// Width-change listeners, managed with the same lock-free add and remove pattern as the
        /// color listeners.
        /// </summary>
        private Action DefaultWidthChanged;
        /// <summary>
        /// Combines the handler in, retrying whenever CompareExchange shows another thread changed
        /// the delegate first.
        /// </summary>
        public void AddDefaultWidthChanged(Action handler)
        {
            Action orig = this.DefaultWidthChanged;
            Action original = null;
            do
            {
                original = orig;
                Action orig1 = (Action)Delegate.Combine(original, handler);
                orig = (Interlocked.CompareExchange(ref this.DefaultWidthChanged, orig1, original));
            }
            while ((object)orig != (object)original);
        }

        /// <summary>
        /// Removes the handler with the same compare-and-retry loop.
        /// </summary>
        public void RemoveDefaultWidthChanged(Action handler)
        {
            Action orig = this.DefaultWidthChanged;
            Action original = null;
            do
            {
                original = orig;
                Action orig1 = (Action)Delegate.Remove(original, handler);
                orig = (Interlocked.CompareExchange(ref this.DefaultWidthChanged, orig1, original));
            }
            while ((object)orig != (object)original);
        }
        /// <summary>
        /// Calls the width listeners if any are registered.
        /// </summary>
        private void OnDefaultWidthChange()
        {
            if (this.DefaultWidthChanged != null)
                this.DefaultWidthChanged();
        }

        /// <summary>
        /// Class-level default height for new link instances; kept at zero or above by
        /// SetDefaultHeight.
        /// </summary>
        double defaultHeight = 0;
        /// <summary>
        /// Get the default height of this link used by new instances
        /// </summary>
        /// <returns></returns>
        public double GetDefaultHeight()
        {
            return this.defaultHeight;
        }

        /// <summary>
        /// Set the default height of this link used by new instances
        /// </summary>
        public void SetDefaultHeight(double value)
        {
            // The same clamping as width: SetDefaultHeight(-0.2) stores 0.0. Listeners are
            // notified after the store.
            this.defaultHeight = Math.Max(0.0, value);
            OnDefaultHeightChange();
        }

        /// <summary>
        /// Height-change listeners, managed with the same lock-free pattern.
        /// </summary>
        private Action DefaultHeightChanged;
        /// <summary>
        /// Combines the handler into DefaultHeightChanged, retrying until no other thread has
        /// changed the field in between.
        /// </summary>
        public void AddDefaultHeightChanged(Action handler)
        {
            Action orig = this.DefaultHeightChanged;
            Action original = null;
            do
            {
                original = orig;
                Action orig1 = (Action)Delegate.Combine(original, handler);
                orig = (Interlocked.CompareExchange(ref this.DefaultHeightChanged, orig1, original));
            }
            while ((object)orig != (object)original);
        }

        /// <summary>
        /// Removes the handler with the same compare-and-retry loop.
        /// </summary>
        public void RemoveDefaultHeightChanged(Action handler)
        {
            Action orig = this.DefaultHeightChanged;
            Action original = null;
            do
            {
                original = orig;
                Action orig1 = (Action)Delegate.Remove(original, handler);
                orig = (Interlocked.CompareExchange(ref this.DefaultHeightChanged, orig1, original));
            }
            while ((object)orig != (object)original);
        }
        /// <summary>
        /// Calls the height listeners if any are registered.
        /// </summary>
        private void OnDefaultHeightChange()
        {
            if (this.DefaultHeightChanged != null)
                this.DefaultHeightChanged();
        }

        /// <summary>
        /// The locally set mode; Default here means this class defers to its parent.
        /// </summary>
        LinkFlowConstraintMode flowConstraintMode = LinkFlowConstraintMode.Default;
        [Obfuscation(Exclude = true)]
        public LinkFlowConstraintMode FlowConstraintMode
        {
            // Returns the local mode unless it is Default, and otherwise asks the parent facility,
            // which repeats the same rule up the chain. Example: a class set to Default whose
            // parent is set to a non-Default mode reports the parent's mode. With Default all the
            // way up, or no parent, the result is Default.
            get
            {
                if (this.flowConstraintMode != LinkFlowConstraintMode.Default)
                    return this.flowConstraintMode;
                if (this.ParentFacility != null)
                    return (this.ParentFacility as LinkElement).FlowConstraintMode;
                return LinkFlowConstraintMode.Default;
            }
            // Stores the local value only. Setting Default makes the class inherit again.
            set
            {
                this.flowConstraintMode = value;
            }
        }

        #region Load

        /// <summary>
        /// Adds default width, default height and color to the behavior category after the base
        /// items. Each grid item's setter calls the matching Set method, so grid edits are clamped
        /// and raise the same events as code changes. The 0.0 and DefaultColor arguments are the
        /// values each item pairs with as its default.
        /// </summary>
        public override void GetAdditionalProperties(GridItemList collection, PropertyGridContext owner)
        {
            base.GetAdditionalProperties(collection, owner);
            PropertyGridItem category = collection.AddCategory(ResourceStrings.BehaviorCategory);
            collection.Add(new PropertyGridItem(ResourceStrings.PropertyMemberName_LinkDefaultWidth, category, this.GetDefaultWidth(),
                0.0,
                PropertyGridFeel.none, ResourceStrings.PropertyMemberDescription_LinkDefaultWidth,
                new GridPropertyBase<double>(() => { return GetDefaultWidth(); }, (double newValue) => { SetDefaultWidth(newValue); }, null, null, null, null, null, null, null)));
            collection.Add(new PropertyGridItem(ResourceStrings.PropertyMemberName_LinkDefaultHeight, category, this.GetDefaultHeight(),
                0.0,
                PropertyGridFeel.none, ResourceStrings.PropertyMemberDescription_LinkDefaultHeight,
                new GridPropertyBase<double>(() => { return GetDefaultHeight(); }, (double newValue) => { SetDefaultHeight(newValue); }, null, null, null, null, null, null, null)));
            collection.Add(new PropertyGridItem(ResourceStrings.Property_LinkColor_DisplayName, category, this.GetFixedInstance(), DefaultColor,
                PropertyGridFeel.color, ResourceStrings.Property_Color_Tooltip,
                new GridPropertyBase<Color>(() => { return GetFixedInstance(); }, (Color newValue) => { SetColor(newValue); }, null, null, null, null, null, null, null)));
        }

        #endregion Load
        #region Save

        /// <summary>
        /// Base attributes are written first. Width and height are passed with 0.0 as their default
        /// value.
        /// </summary>
        protected override void WriteAttributesToXml(System.Xml.XmlWriter writer, XmlWriteContext context)
        {
            base.WriteAttributesToXml(writer, context);

            Parsing.XmlHelper.WriteAttribute(writer, "DefaultWidth", GetDefaultWidth(), 0.0);
            Parsing.XmlHelper.WriteAttribute(writer, "DefaultHeight", GetDefaultHeight(), 0.0);
            // Writes the resolved mode from the FlowConstraintMode getter, so a class that
            // inherits a non-Default mode saves the parent's value as its own. On reload that
            // value is stored locally.
            Parsing.XmlHelper.WriteAttribute<LinkFlowConstraintMode>(writer, "FlowConstraintMode", this.FlowConstraintMode);
            Parsing.XmlHelper.WriteAttribute(writer, "Color", this.GetFixedInstance());
        }
        #endregion Save

        #region Open

        /// <summary>
        /// Each attribute is applied through its setter, so loaded values are clamped and listeners
        /// are notified just as for grid edits.
        /// </summary>
        protected override void ReadAttributesFromXml(System.Xml.XmlReader reader, LoadContext context)
        {
            base.ReadAttributesFromXml(reader, context);

            Parsing.XmlHelper.ReadAttribute(reader, "DefaultWidth", (double val) => this.SetDefaultWidth(val));
            Parsing.XmlHelper.ReadAttribute(reader, "DefaultHeight", (double val) => this.SetDefaultHeight(val));
            Parsing.XmlHelper.ReadAttribute<LinkFlowConstraintMode>(reader, "FlowConstraintMode", val => this.FlowConstraintMode = val);
            Parsing.XmlHelper.ReadAttribute(reader, "Color", (Color val) => this.SetColor(val));
        }
        #endregion Open

        [ElementFunction("NumberTravelers")]
        public static double NumberTravelers( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            // Each statistic function below casts the run-space to LinkRuntime, which throws
            // InvalidCastException for any other run-space type, and returns what the named
            // runtime method yields.
            LinkRuntime link = (LinkRuntime)context;
            return link.ExecuteOnRunInitialized();
        }

        [ElementFunction("NumberTravelers.Minimum", IsStatisticFunction = true)]
        public static double NumberTravelersMinimum( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            // The minimum statistic comes from the runtime's ExecuteOnRunEnding.
            LinkRuntime link = (LinkRuntime)context;
            return link.ExecuteOnRunEnding();
        }

        [ElementFunction("NumberTravelers.Maximum", IsStatisticFunction = true)]
        public static double NumberTravelersMaximum( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            // The maximum statistic comes from the runtime's EvaluateSizeIndex.
            LinkRuntime link = (LinkRuntime)context;
            return link.EvaluateSizeIndex();
        }

        [ElementFunction("NumberTravelers.Average", IsStatisticFunction = true)]
        public static double NumberTravelersAverage( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            // The average comes from the runtime's ResetSizeIndex.
            LinkRuntime link = (LinkRuntime)context;
            return link.ResetSizeIndex();
        }

        [ElementFunction("NumberTravelers.Entered", IsStatisticFunction = true)]
        public static double NumberTravelersEntered( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            // The entered count comes from RunInitializationSequence.
            LinkRuntime link = (LinkRuntime)context;
            return link.RunInitializationSequence();
        }

        [ElementFunction("NumberTravelers.Exited", IsStatisticFunction = true)]
        public static double NumberTravelersExited( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            // The exited count comes from RaiseInitialized.
            LinkRuntime link = (LinkRuntime)context;
            return link.RaiseInitialized();
        }

        /// <summary>
        /// Groups the TimeOnLink functions under one namespace with sort value 45; each is tagged
        /// with Time units.
        /// </summary>
        [FunctionNamespace("TimeOnLink", 45)]
        [ElementFunction("TimeOnLink.Minimum", IsStatisticFunction = true, UnitType = UnitType.Time)]
        public static double TimeOnLinkMinimum( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            LinkRuntime link = (LinkRuntime)context;
            // The minimum time statistic comes from GetSupportsFacilityView.
            return link.GetSupportsFacilityView();
        }

        [ElementFunction("TimeOnLink.Maximum", IsStatisticFunction = true, UnitType = UnitType.Time)]
        public static double TimeOnLinkMaximum( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            LinkRuntime link = (LinkRuntime)context;
            // The maximum time statistic comes from GetDepthLevel.
            return link.GetDepthLevel();
        }

        [ElementFunction("TimeOnLink.Average", IsStatisticFunction = true, UnitType = UnitType.Time)]
        public static double TimeOnLinkAverage( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            LinkRuntime link = (LinkRuntime)context;
            // The average time on link comes from AverageDwellTime.
            return link.AverageDwellTime();
        }

        [ElementFunction("CurrentDirection")]
        public static double CurrentDirection( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            LinkRuntime link = (LinkRuntime)context;
            // The runtime's traffic direction is returned as a double, since element functions
            // here return numbers or ExpressionValue.
            return (double)link.CurrentTrafficDirection();
        }

        [ElementFunction("NumberTravelers.Accumulated")]
        public static double NumberTravelersAccumulated(ElementRunSpace context, IRunSpaceContext primaryObject)
        {
            LinkRuntime link = (LinkRuntime)context;
            // Returns the runtime's ExecuteOnWarmUpEnding value; the deprecated AccumulationLength
            // function forwards here.
            return link.ExecuteOnWarmUpEnding();
        }

        [ElementFunction("NumberTravelers.Accumulated.Minimum", IsStatisticFunction=true)]
        public static double NumberTravelersAccumulatedMinimum( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            LinkRuntime link = (LinkRuntime)context;
            // The accumulated minimum comes from GetIsInitialized.
            return link.GetIsInitialized();
        }

        [ElementFunction("NumberTravelers.Accumulated.Maximum", IsStatisticFunction=true)]
        public static double NumberTravelersAccumulatedMaximum(ElementRunSpace context, IRunSpaceContext primaryObject)
        {
            LinkRuntime link = (LinkRuntime)context;
            // The accumulated maximum comes from GetResourceState.
            return link.GetResourceState();
        }

        [ElementFunction("NumberTravelers.Accumulated.Average", IsStatisticFunction = true)]
        public static double NumberTravelersAccumulatedAverage(ElementRunSpace context, IRunSpaceContext primaryObject)
        {
            LinkRuntime link = (LinkRuntime)context;
            // The accumulated average comes from UpdateLogResourceUsage.
            return link.UpdateLogResourceUsage();
        }

        /// <summary>
        /// Declares NodeObject as the reference type returned, so expressions can treat the result
        /// as a node.
        /// </summary>
        [ElementFunction("StartingNode", ElementReferenceReturnType = typeof( NodeObject ) )]
        public static ExpressionValue StartingNode( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            LinkRuntime link = (LinkRuntime)context;
            // The node run-space is cast to ElementRunSpace before the conversion to
            // ExpressionValue.
            return (ExpressionValue)(ElementRunSpace)link.StartNode();
        }

        [ElementFunction("EndingNode", ElementReferenceReturnType = typeof( NodeObject ) )]
        public static ExpressionValue EndingNode( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            LinkRuntime link = (LinkRuntime)context;
            // Same as StartingNode but for the link's end node.
            return (ExpressionValue)(ElementRunSpace)link.EndNode();
        }

        /// <summary>
        /// Groups the vertex functions under the Vertices namespace with sort value 36.
        /// </summary>
        [FunctionNamespace("Vertices", 36)]
        [ElementFunction("Vertices.NumberItems")]
        public static double VerticesNumberItems( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            // Reads the design-time NetworkLink behind the run-space, not the LinkRuntime.
            NetworkLink link = (NetworkLink)context.MyElementInstance;
            // A link with no interior points list counts as 0 vertices instead of throwing.
            return link.InteriorPoints?.Count() ?? 0;
        }

        /// <summary>
        /// Registered under the expression name Vertices.LocationOfItemAtIndex even though the C#
        /// method is named ExpectedSetupTimeFor; it is also reached through the deprecated
        /// Vertices.ItemAtIndex.
        /// </summary>
        [ElementFunction("Vertices.LocationOfItemAtIndex", new[] { "index" }, ExpressionResultTypeHint = ExpressionResultType.Location)]
        public static ExpressionValue ExpectedSetupTimeFor(ElementRunSpace context, IRunSpaceContext primaryObject, ExpressionValue[] parameters)
        {
            LinkRuntime link = (LinkRuntime)context;
            // The index is 1-based, and the cast to int truncates, so 2.9 selects vertex 2.
            int index = (int)parameters[0].GetNumber();
            NetworkLink instance = (NetworkLink)context.MyElementInstance;
            // Rejects a missing list, an index below 1, or an index above the count. With 3
            // vertices, indexes 1 to 3 are accepted and 4 is rejected.
            if (instance.InteriorPoints == null || instance.InteriorPoints.Count() < index || index < 1)
            {
                // When runtime checks are on, a bad index raises an expression error naming the
                // function; otherwise the call returns an unknown location.
                if (((ElementRunSpace)link).GetRunSpaceContext().IsRuntimeCheckEnabled())
                {
                    throw new ExpressionException(string.Format(ResourceStrings.InvalidValueForParameter, "Vertices.LocationOfItemAtIndex"));
                }
                return (ExpressionValue)Location2.Unknown;
            }
            // Converts the 1-based index to the list's 0-based position: index 3 reads
            // InteriorPoints[2].
            return (ExpressionValue)instance.InteriorPoints[index - 1];
        }

        [ElementFunction("CrossSectionalArea", UnitType = UnitType.Area)]
        public static double CrossSectionalArea( ElementRunSpace context, IRunSpaceContext primaryObject )
        {
            LinkRuntime link = (LinkRuntime)context;
            // The area comes from the runtime's GetAreaForHeight, given the value from
            // GetMeasurementInvariant on the run-space's hierarchical name with display.
            return link.GetAreaForHeight(((ObjectRunSpace)link).GetHierarchicalNameWithDisplay().GetMeasurementInvariant());
        }

        [ElementFunction("PlannedPathLoad")]
        public static double PlannedPathLoad(ElementRunSpace context, IRunSpaceContext primaryObject)
        {
            LinkRuntime link = (LinkRuntime)context;
            // Planned path load is the runtime's PendingCount.
            return link.PendingCount();
        }

        /// <summary>
        /// Kept under its deprecated name and forwards to NumberTravelersAccumulated, so both names
        /// give the same value.
        /// </summary>
        [DeprecatedElementFunction("AccumulationLength")]
        public static double AccumulationLength(ElementRunSpace context, IRunSpaceContext primaryObject)
        {
            return LinkElement.NumberTravelersAccumulated( context, primaryObject );
        }

        [DeprecatedElementFunction("Vertices.ItemAtIndex", new[] { "index" }, ExpressionResultTypeHint = ExpressionResultType.Location)]
        public static ExpressionValue ExpectedOperationTimeFor(ElementRunSpace context, IRunSpaceContext primaryObject, ExpressionValue[] parameters)
        {
            // The deprecated Vertices.ItemAtIndex name reuses the current vertex lookup with the
            // same index rules.
            return LinkElement.ExpectedSetupTimeFor(context, primaryObject, parameters);
        }

        /// <summary>
        /// Maps property names found in files with lower version numbers onto current definitions.
        /// "TravelerCapacity" is mapped only when the version is 41 or less, "Shape" below 64, and
        /// "TrapezoidRatio" below 108. For example, a version-50 file with "Shape" finds
        /// CrossSectionShape, while "TravelerCapacity" in that file goes to the base lookup. Names
        /// are compared with NameComparer.Matches, and any name not handled here goes to the base.
        /// </summary>
        public override PropertyDefinition GetPropertyForLoad(string xmlPropertyName, LoadContext context)
        {
            if (context.GetFileVersion() <= 41 && NameComparer.Matches(xmlPropertyName, "TravelerCapacity"))
                return this.GetPropertyDefinitions().Find("InitialTravelerCapacity", RuleOrigin.Loaded);
            else if (context.GetFileVersion() < 64 && NameComparer.Matches(xmlPropertyName, "Shape"))
                return this.GetPropertyDefinitions().Find("CrossSectionShape", RuleOrigin.Loaded);
            else if (context.GetFileVersion() < 108 && NameComparer.Matches(xmlPropertyName, "TrapezoidRatio"))
                return this.GetPropertyDefinitions().Find("CrossSectionTrapezoidRatio", RuleOrigin.Loaded);
            else
                return base.GetPropertyForLoad(xmlPropertyName, context);
        }

        /// <summary>
        /// Turns a CrossSectionShape value and link dimensions into a shape geometry.
        /// </summary>
        internal static class CrossSectionFactory
        {
            /// <summary>
            /// Factory method to create a link shape from an instance of the LinkCrossSectionShape enum
            /// </summary>
            /// <param name="shapeType"></param>
            /// <param name="length"></param>
            /// <param name="width"></param>
            /// <param name="height"></param>
            /// <returns></returns>
            public static IShapeGeometry CreateCrossSection(LinkCrossSectionShape shapeType, double length, double width, double height)
            {
                IShapeGeometry section;
                // Any value without its own case falls back to a rectangle. Height is passed only
                // for Trapezoid and is ignored for the other shapes.
                switch (shapeType)
                {
                    case LinkCrossSectionShape.Rectangle:
                        section = new RectangleSection(length, width);
                        break;
                    case LinkCrossSectionShape.Ellipse:
                        // The Ellipse value is built as a CircleSection from length and width.
                        section = new CircleSection(length, width);
                        break;
                    case LinkCrossSectionShape.Trapezoid:
                        section = new TrapezoidSection(length, width, height);
                        break;
                    default:
                        section = new RectangleSection(length, width);
                        break;
                }
                return section;
            }
        }
    }
}
