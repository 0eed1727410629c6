/*
 * Defines a periodic-statistic model element in two halves. PeriodicStatisticDefinition builds the
 * property schema and publishes expression functions, and PeriodicStatisticInstance holds typed
 * handles to one element's property values. The definition constructor appends ten properties to
 * Bw() in a fixed order, and the instance's BindPropertyInstanceReferences reads them back from
 * propertyGroup by that same position, so the two sequences must stay in step. At run time the
 * instance hands itself to a new StatisticElement2, and each expression function casts the
 * run-space element it receives to StatisticElement2 and returns one of its values.
 * CreateInstance, called directly or through the static Create helper, produces instances with
 * private scope.
 */
using System;
using System.Runtime.CompilerServices;
using Dorvetec.DorvetecEnums;
using Dorvetec;
namespace App.Storage {
    /// <summary>
    /// Passes the name "PeriodicStatistic" to the base definition and owns both the property schema
    /// that each PeriodicStatisticInstance is built against and the static functions that
    /// expressions call on a running element.
    /// </summary>
    internal class PeriodicStatisticDefinition : global::App.Elements.ElementDefinitionBase {
        
        /// <summary>
        /// Builds each property definition and sets its display text from ResourceStrings
        /// accessors, and only at the end adds them to Bw(). The order of those final Add calls is
        /// the slot order that PeriodicStatisticInstance.BindPropertyInstanceReferences expects, so
        /// a property inserted or moved here must be inserted or moved there at the same position.
        /// </summary>
        public PeriodicStatisticDefinition(global::AgentStatistics.ModelContext context) : 
                base("PeriodicStatistic", context) {
            this.n(global::AddInContexts.ResourceStrings.iv());
            // Selects which kind of statistic the element reads, with OutputStatistic as the
            // default. The three reference properties below are each tied back to this property
            // through HXa.
            EnumPropertyDefinition elementTypeProperty = new EnumPropertyDefinition("StatisticElementType", typeof(global::Dorvetec.DorvetecEnums.StatisticElementType));
            elementTypeProperty.DisplayName = global::AddInContexts.ResourceStrings.aaV();
            elementTypeProperty.Description = global::AddInContexts.ResourceStrings.aau();
            elementTypeProperty.CategoryName = global::AddInContexts.ResourceStrings.DX();
            // The default is stored as the enum member's name via ToString(), so renaming that
            // member changes the stored default text.
            elementTypeProperty.DefaultString = global::Dorvetec.DorvetecEnums.StatisticElementType.OutputStatistic.ToString();
            // Reference to an OutputStatisticElement that is not required and is empty by default,
            // so a new element has no statistic selected until one is chosen. The state and tally
            // references below follow the same pattern with StateStatisticElement and
            // StatisticElement. The three differ only in their element type and in the argument
            // they pass to d: 0, 1 and 2.
            global::App.Elements.ElementReferenceProperty outputStatisticProperty = new global::App.Elements.ElementReferenceProperty("OutputStatisticName", typeof(OutputStatisticElement));
            outputStatisticProperty.DisplayName = global::AddInContexts.ResourceStrings.aaK();
            outputStatisticProperty.Description = global::AddInContexts.ResourceStrings.aaj();
            outputStatisticProperty.CategoryName = global::AddInContexts.ResourceStrings.DX();
            outputStatisticProperty.DefaultString = global::System.String.Empty;
            outputStatisticProperty.RequiredValue = false;
            ((global::App.Model.PropertyDefinition)(outputStatisticProperty)).HXa = elementTypeProperty;
            outputStatisticProperty.d(0);
            global::App.Elements.ElementReferenceProperty stateStatisticProperty = new global::App.Elements.ElementReferenceProperty("StateStatisticName", typeof(StateStatisticElement));
            stateStatisticProperty.DisplayName = global::AddInContexts.ResourceStrings.aaU();
            stateStatisticProperty.Description = global::AddInContexts.ResourceStrings.aat();
            stateStatisticProperty.CategoryName = global::AddInContexts.ResourceStrings.DX();
            stateStatisticProperty.DefaultString = global::System.String.Empty;
            stateStatisticProperty.RequiredValue = false;
            ((global::App.Model.PropertyDefinition)(stateStatisticProperty)).HXa = elementTypeProperty;
            stateStatisticProperty.d(1);
            global::App.Elements.ElementReferenceProperty tallyStatisticProperty = new global::App.Elements.ElementReferenceProperty("TallyStatisticName", typeof(StatisticElement));
            tallyStatisticProperty.DisplayName = global::AddInContexts.ResourceStrings.aaW();
            tallyStatisticProperty.Description = global::AddInContexts.ResourceStrings.aav();
            tallyStatisticProperty.CategoryName = global::AddInContexts.ResourceStrings.DX();
            tallyStatisticProperty.DefaultString = global::System.String.Empty;
            tallyStatisticProperty.RequiredValue = false;
            ((global::App.Model.PropertyDefinition)(tallyStatisticProperty)).HXa = elementTypeProperty;
            tallyStatisticProperty.d(2);
            // Anchor settings share the db() category with the period-length properties. The
            // anchor type defaults to RunStart, again stored as the member name.
            EnumPropertyDefinition anchorDateTypeProperty = new EnumPropertyDefinition("AnchorDateType", typeof(global::Dorvetec.DorvetecEnums.AnchorDateType));
            anchorDateTypeProperty.DisplayName = global::AddInContexts.ResourceStrings.aaF();
            anchorDateTypeProperty.Description = global::AddInContexts.ResourceStrings.aae();
            anchorDateTypeProperty.CategoryName = global::AddInContexts.ResourceStrings.db();
            anchorDateTypeProperty.DefaultString = global::Dorvetec.DorvetecEnums.AnchorDateType.RunStart.ToString();
            // The anchor date-time is tied to the anchor type through HXa, in the same way the
            // statistic references are tied to the element type, and it passes 1 to d.
            DateTimePropertyDefinition anchorDateTimeProperty = new DateTimePropertyDefinition("AnchorDateTime");
            anchorDateTimeProperty.DisplayName = global::AddInContexts.ResourceStrings.aaE();
            anchorDateTimeProperty.Description = global::AddInContexts.ResourceStrings.aad();
            anchorDateTimeProperty.CategoryName = global::AddInContexts.ResourceStrings.db();
            // The default is a fixed string literal rather than a computed time.
            anchorDateTimeProperty.DefaultString = "1/1/2008 12:00:00 AM";
            ((global::App.Model.PropertyDefinition)(anchorDateTimeProperty)).HXa = anchorDateTypeProperty;
            ((global::App.Model.PropertyDefinition)(anchorDateTimeProperty)).d(1);
            // Repeating property whose rows each carry a period count, a period length and three
            // time offsets. It receives this definition as its second argument and is not
            // required.
            global::App.Properties.RepeatingPropertyDefinition periodLengthsProperty = new global::App.Properties.RepeatingPropertyDefinition("PeriodLengths", this);
            periodLengthsProperty.DisplayName = global::AddInContexts.ResourceStrings.aap();
            periodLengthsProperty.Description = global::AddInContexts.ResourceStrings.aaP();
            periodLengthsProperty.CategoryName = global::AddInContexts.ResourceStrings.db();
            periodLengthsProperty.RequiredValue = false;
            // Two display groups are added to ChildDefinitions through A before the five numeric
            // children are added through Add. The periods group takes its name and description
            // from db(), the same accessor that NumberOfPeriods and PeriodLength use as
            // CategoryName, and it starts expanded. The offsets group uses dB(), which matches the
            // three offset properties, and it starts collapsed.
            global::ValueProviders.PropertyGroup periodsGroup = new global::ValueProviders.PropertyGroup();
            periodsGroup.Name = global::AddInContexts.ResourceStrings.db();
            periodsGroup.Description = global::AddInContexts.ResourceStrings.db();
            periodsGroup.InitiallyExpanded = true;
            global::ValueProviders.PropertyGroup offsetsGroup = new global::ValueProviders.PropertyGroup();
            offsetsGroup.Name = global::AddInContexts.ResourceStrings.dB();
            offsetsGroup.Description = global::AddInContexts.ResourceStrings.dB();
            offsetsGroup.InitiallyExpanded = false;
            periodLengthsProperty.ChildDefinitions.A(periodsGroup);
            periodLengthsProperty.ChildDefinitions.A(offsetsGroup);
            // Integer count with default "1", so a fresh row describes a single period.
            global::App.Properties.NumericPropertyDefinition numberOfPeriodsProperty = new global::App.Properties.NumericPropertyDefinition("NumberOfPeriods", global::Dorvetec.DorvetecEnums.NumericDataType.Integer);
            numberOfPeriodsProperty.DisplayName = global::AddInContexts.ResourceStrings.aaJ();
            numberOfPeriodsProperty.Description = global::AddInContexts.ResourceStrings.aai();
            numberOfPeriodsProperty.CategoryName = global::AddInContexts.ResourceStrings.db();
            numberOfPeriodsProperty.DefaultString = "1";
            numberOfPeriodsProperty.RequiredValue = false;
            // Real-valued length with default "1.0". It is typed as a time with default unit
            // subtype 0, and SetInfinityInList(false) is called on it. The three offsets below are
            // configured the same way but default to "0.0".
            global::App.Properties.NumericPropertyDefinition periodLengthProperty = new global::App.Properties.NumericPropertyDefinition("PeriodLength", global::Dorvetec.DorvetecEnums.NumericDataType.Real);
            periodLengthProperty.DisplayName = global::AddInContexts.ResourceStrings.aao();
            periodLengthProperty.Description = global::AddInContexts.ResourceStrings.aaO();
            periodLengthProperty.CategoryName = global::AddInContexts.ResourceStrings.db();
            periodLengthProperty.DefaultString = "1.0";
            periodLengthProperty.SetInfinityInList(false);
            periodLengthProperty.SetUnitType(global::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Time);
            periodLengthProperty.SetDefaultUnitSubType(0);
            periodLengthProperty.RequiredValue = false;
            global::App.Properties.NumericPropertyDefinition timeOffsetBeforeProperty = new global::App.Properties.NumericPropertyDefinition("TimeOffsetBefore", global::Dorvetec.DorvetecEnums.NumericDataType.Real);
            timeOffsetBeforeProperty.DisplayName = global::AddInContexts.ResourceStrings.aaY();
            timeOffsetBeforeProperty.Description = global::AddInContexts.ResourceStrings.aax();
            timeOffsetBeforeProperty.CategoryName = global::AddInContexts.ResourceStrings.dB();
            timeOffsetBeforeProperty.DefaultString = "0.0";
            timeOffsetBeforeProperty.SetInfinityInList(false);
            timeOffsetBeforeProperty.SetUnitType(global::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Time);
            timeOffsetBeforeProperty.SetDefaultUnitSubType(0);
            timeOffsetBeforeProperty.RequiredValue = false;
            global::App.Properties.NumericPropertyDefinition timeOffsetBetweenProperty = new global::App.Properties.NumericPropertyDefinition("TimeOffsetBetween", global::Dorvetec.DorvetecEnums.NumericDataType.Real);
            timeOffsetBetweenProperty.DisplayName = global::AddInContexts.ResourceStrings.aaZ();
            timeOffsetBetweenProperty.Description = global::AddInContexts.ResourceStrings.aay();
            timeOffsetBetweenProperty.CategoryName = global::AddInContexts.ResourceStrings.dB();
            timeOffsetBetweenProperty.DefaultString = "0.0";
            timeOffsetBetweenProperty.SetInfinityInList(false);
            timeOffsetBetweenProperty.SetUnitType(global::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Time);
            timeOffsetBetweenProperty.SetDefaultUnitSubType(0);
            timeOffsetBetweenProperty.RequiredValue = false;
            global::App.Properties.NumericPropertyDefinition timeOffsetAfterProperty = new global::App.Properties.NumericPropertyDefinition("TimeOffsetAfter", global::Dorvetec.DorvetecEnums.NumericDataType.Real);
            timeOffsetAfterProperty.DisplayName = global::AddInContexts.ResourceStrings.aaX();
            timeOffsetAfterProperty.Description = global::AddInContexts.ResourceStrings.aaw();
            timeOffsetAfterProperty.CategoryName = global::AddInContexts.ResourceStrings.dB();
            timeOffsetAfterProperty.DefaultString = "0.0";
            timeOffsetAfterProperty.SetInfinityInList(false);
            timeOffsetAfterProperty.SetUnitType(global::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Time);
            timeOffsetAfterProperty.SetDefaultUnitSubType(0);
            timeOffsetAfterProperty.RequiredValue = false;
            // The five numeric children are added in this order: count, length, then the before,
            // between and after offsets.
            periodLengthsProperty.ChildDefinitions.Add(numberOfPeriodsProperty);
            periodLengthsProperty.ChildDefinitions.Add(periodLengthProperty);
            periodLengthsProperty.ChildDefinitions.Add(timeOffsetBeforeProperty);
            periodLengthsProperty.ChildDefinitions.Add(timeOffsetBetweenProperty);
            periodLengthsProperty.ChildDefinitions.Add(timeOffsetAfterProperty);
            // Boolean defaulting to "True". Like the other Boolean and numeric defaults in this
            // constructor, it is written as a string.
            BooleanPropertyDefinition repeatingPatternProperty = new BooleanPropertyDefinition("RepeatingPeriodPattern");
            repeatingPatternProperty.DisplayName = global::AddInContexts.ResourceStrings.aaT();
            repeatingPatternProperty.Description = global::AddInContexts.ResourceStrings.aas();
            repeatingPatternProperty.CategoryName = global::AddInContexts.ResourceStrings.db();
            repeatingPatternProperty.DefaultString = "True";
            // Plain text property with default "Period" and no value required.
            global::App.Model.PropertyDefinition namePrefixProperty = new global::App.Model.PropertyDefinition("PeriodNamePrefix");
            namePrefixProperty.DisplayName = global::AddInContexts.ResourceStrings.aaR();
            namePrefixProperty.Description = global::AddInContexts.ResourceStrings.aaq();
            namePrefixProperty.CategoryName = global::AddInContexts.ResourceStrings.db();
            namePrefixProperty.DefaultString = "Period";
            namePrefixProperty.RequiredValue = false;
            // Boolean defaulting to "False". It is placed under the DR() category rather than db()
            // or DX().
            BooleanPropertyDefinition logRawProperty = new BooleanPropertyDefinition("LogRawStatistics");
            logRawProperty.DisplayName = global::AddInContexts.ResourceStrings.aag();
            logRawProperty.Description = global::AddInContexts.ResourceStrings.aaG();
            logRawProperty.CategoryName = global::AddInContexts.ResourceStrings.DR();
            logRawProperty.DefaultString = "False";
            // Final ordering: element type, output, state and tally references, anchor type,
            // anchor date-time, period lengths, repeating pattern, name prefix, raw logging.
            // BindPropertyInstanceReferences casts the slots in exactly this sequence. A swap here
            // either binds a field to the wrong property or, when the types differ, throws
            // InvalidCastException during binding.
            this.Bw().Add(elementTypeProperty);
            this.Bw().Add(outputStatisticProperty);
            this.Bw().Add(stateStatisticProperty);
            this.Bw().Add(tallyStatisticProperty);
            this.Bw().Add(anchorDateTypeProperty);
            this.Bw().Add(anchorDateTimeProperty);
            this.Bw().Add(periodLengthsProperty);
            this.Bw().Add(repeatingPatternProperty);
            this.Bw().Add(namePrefixProperty);
            this.Bw().Add(logRawProperty);
        }
        
        /// <summary>
        /// Each instance created here gets ElementScope.Private, and the name is passed through
        /// unchanged.
        /// </summary>
        public override global::App.Model.ObjectInstance CreateInstance(global::System.String name) {
            return new PeriodicStatisticInstance(this, name, global::Dorvetec.DorvetecEnums.ElementScope.Private);
        }
        
        /// <summary>
        /// Static shortcut that passes the context to ElementDefinitionBase.a with this definition
        /// type as the type argument. It calls CreateInstance on the result and casts the returned
        /// object to PeriodicStatisticInstance.
        /// </summary>
        public static PeriodicStatisticInstance Create(global::System.String name, global::AgentStatistics.ModelContext context) {
            return ((PeriodicStatisticInstance)(global::App.Elements.ElementDefinitionBase.a<PeriodicStatisticDefinition>(context).CreateInstance(name)));
        }
        
        /// <summary>
        /// ElementType and RunSpaceType both report PeriodicStatisticInstance.
        /// </summary>
        public override global::System.Type ElementType {
            get {
                return typeof(PeriodicStatisticInstance);
            }
        }
        
        public override global::System.Type RunSpaceType {
            get {
                return typeof(PeriodicStatisticInstance);
            }
        }
        
        /// <summary>
        /// The expression functions below share one shape. The element argument is cast to
        /// StatisticElement2, so calling one on any other run-space type throws
        /// InvalidCastException, and the context argument is not used. PeriodName wraps the
        /// statistic name in an ExpressionValue and declares a string result hint.
        /// </summary>
        [global::Dorvetec.Containers.ElementFunction("PeriodName", ExpressionResultTypeHint=global::Dorvetec.ExpressionResultType.String)]
        public static global::Engine.ExpressionValue PeriodName(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context) {
            return new global::Engine.ExpressionValue(((StatisticElement2)(element)).GetStatisticName());
        }
        
        [global::Dorvetec.Containers.ElementFunction("PeriodNumber")]
        public static global::System.Double PeriodNumber(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context) {
            // The period number is the statistic's SampleCount.
            return ((StatisticElement2)(element)).SampleCount();
        }
        
        [global::Dorvetec.Containers.ElementFunction("PeriodStartTime")]
        public static global::System.Double PeriodStartTime(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context) {
            // The start and end of the current window come from GetWindowStart and GetWindowEnd as
            // doubles.
            return ((StatisticElement2)(element)).GetWindowStart();
        }
        
        [global::Dorvetec.Containers.ElementFunction("PeriodEndTime")]
        public static global::System.Double PeriodEndTime(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context) {
            return ((StatisticElement2)(element)).GetWindowEnd();
        }
        
        /// <summary>
        /// Average, Minimum, Maximum and ValueChange carry both IsStatisticFunction and
        /// HasDynamicUnits. NumberObservations and the Overall functions set only
        /// IsStatisticFunction.
        /// </summary>
        [global::Dorvetec.Containers.ElementFunction("Average", IsStatisticFunction=true, HasDynamicUnits=true)]
        public static global::System.Double Average(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context) {
            return ((StatisticElement2)(element)).GetAverage();
        }
        
        [global::Dorvetec.Containers.ElementFunction("Minimum", IsStatisticFunction=true, HasDynamicUnits=true)]
        public static global::System.Double Minimum(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context) {
            return ((StatisticElement2)(element)).GetMinimum();
        }
        
        [global::Dorvetec.Containers.ElementFunction("Maximum", IsStatisticFunction=true, HasDynamicUnits=true)]
        public static global::System.Double Maximum(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context) {
            return ((StatisticElement2)(element)).GetMaximum();
        }
        
        [global::Dorvetec.Containers.ElementFunction("NumberObservations", IsStatisticFunction=true)]
        public static global::System.Double NumberObservations(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context) {
            // The observation count is read from GetWeight and is therefore returned as a double.
            return ((StatisticElement2)(element)).GetWeight();
        }
        
        [global::Dorvetec.Containers.ElementFunction("ValueChange", IsStatisticFunction=true, HasDynamicUnits=true)]
        public static global::System.Double ValueChange(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context) {
            // ValueChange returns the statistic's GetTotal.
            return ((StatisticElement2)(element)).GetTotal();
        }
        
        /// <summary>
        /// The Overall functions declare one parameter, periodNumber, and read it from
        /// arguments[0], so an empty array throws IndexOutOfRangeException. The number is converted
        /// with an Int32 cast, which truncates toward zero: 3.9 becomes 3 and -0.5 becomes 0.
        /// Values outside the Int32 range, or NaN, give an unspecified result in an unchecked
        /// context.
        /// </summary>
        [global::Dorvetec.Containers.ElementFunction("OverallAverage", new string[] {
                "periodNumber"}, IsStatisticFunction=true)]
        public static global::System.Double OverallAverage(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments) {
            StatisticElement2 statistic = ((StatisticElement2)(element));
            global::System.Int32 periodNumber = ((global::System.Int32)(arguments[0].GetNumber()));
            // Returns the weighted average that StatisticElement2 computes for the truncated
            // period number.
            return statistic.WeightedAverageFor(periodNumber);
        }
        
        [global::Dorvetec.Containers.ElementFunction("OverallMinimum", new string[] {
                "periodNumber"}, IsStatisticFunction=true)]
        public static global::System.Double OverallMinimum(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments) {
            StatisticElement2 statistic = ((StatisticElement2)(element));
            global::System.Int32 periodNumber = ((global::System.Int32)(arguments[0].GetNumber()));
            // Same argument handling as OverallAverage; the minimum comes from MinimumFor.
            return statistic.MinimumFor(periodNumber);
        }
        
        [global::Dorvetec.Containers.ElementFunction("OverallMaximum", new string[] {
                "periodNumber"}, IsStatisticFunction=true)]
        public static global::System.Double OverallMaximum(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments) {
            StatisticElement2 statistic = ((StatisticElement2)(element));
            global::System.Int32 periodNumber = ((global::System.Int32)(arguments[0].GetNumber()));
            // Same argument handling; the maximum comes from MaximumFor.
            return statistic.MaximumFor(periodNumber);
        }
        
        [global::Dorvetec.Containers.ElementFunction("OverallNumberObservations", new string[] {
                "periodNumber"}, IsStatisticFunction=true)]
        public static global::System.Double OverallNumberObservations(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments) {
            StatisticElement2 statistic = ((StatisticElement2)(element));
            global::System.Int32 periodNumber = ((global::System.Int32)(arguments[0].GetNumber()));
            // Same argument handling; the observation count for the period comes from WeightFor.
            return statistic.WeightFor(periodNumber);
        }
        
        [global::Dorvetec.Containers.ElementFunction("OverallTotalValueChange", new string[] {
                "periodNumber"}, IsStatisticFunction=true)]
        public static global::System.Double OverallTotalValueChange(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments) {
            StatisticElement2 statistic = ((StatisticElement2)(element));
            global::System.Int32 periodNumber = ((global::System.Int32)(arguments[0].GetNumber()));
            // OverallTotalValueChange uses TotalFor, while OverallAverageValueChange below uses
            // MeanFor, both with the truncated period number.
            return statistic.TotalFor(periodNumber);
        }
        
        [global::Dorvetec.Containers.ElementFunction("OverallAverageValueChange", new string[] {
                "periodNumber"}, IsStatisticFunction=true)]
        public static global::System.Double OverallAverageValueChange(global::App.Elements.ElementRunSpace element, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] arguments) {
            StatisticElement2 statistic = ((StatisticElement2)(element));
            global::System.Int32 periodNumber = ((global::System.Int32)(arguments[0].GetNumber()));
            return statistic.MeanFor(periodNumber);
        }
    }
    
    /// <summary>
    /// Per-element holder of property instances. Each private field is filled by
    /// BindPropertyInstanceReferences and exposed through a public accessor method with a private
    /// setter, both marked SpecialName.
    /// </summary>
    internal class PeriodicStatisticInstance : global::App.Elements.Element {
        
        /// <summary>
        /// Slot for the statistic kind, bound from the first position after the base class's
        /// properties.
        /// </summary>
        private EnumPropertyItem elementTypeProperty;
        
        /// <summary>
        /// Reference slots for the output, state and tally statistics, in the order the definition
        /// declares them.
        /// </summary>
        private global::App.Elements.ObjectReferenceProperty outputStatisticName;
        
        private global::App.Elements.ObjectReferenceProperty stateStatisticName;
        
        private global::App.Elements.ObjectReferenceProperty tallyStatisticName;
        
        /// <summary>
        /// Anchor type and anchor date-time slots; the date-time is held through the ITimeProperty
        /// interface.
        /// </summary>
        private EnumPropertyItem anchorDateTypeProperty;
        
        private ITimeProperty anchorDateTimeProperty;
        
        /// <summary>
        /// Repeat group holding the period-length rows.
        /// </summary>
        private global::App.Properties.RepeatGroup periodLengths;
        
        private BooleanProperty repeatingPeriodPattern;
        
        /// <summary>
        /// The name prefix is held as a plain PropertyInstance and needs no cast at binding.
        /// </summary>
        private global::App.Model.PropertyInstance periodNamePrefix;
        
        private BooleanProperty logRawStatistics;
        
        [global::System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem ElementTypeProperty() {
            return this.elementTypeProperty;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetElementTypeProperty(EnumPropertyItem value) {
            this.elementTypeProperty = value;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        public global::App.Elements.ObjectReferenceProperty OutputStatisticName() {
            return this.outputStatisticName;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetOutputStatisticName(global::App.Elements.ObjectReferenceProperty value) {
            this.outputStatisticName = value;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        public global::App.Elements.ObjectReferenceProperty StateStatisticName() {
            return this.stateStatisticName;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetStateStatisticName(global::App.Elements.ObjectReferenceProperty value) {
            this.stateStatisticName = value;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        public global::App.Elements.ObjectReferenceProperty TallyStatisticName() {
            return this.tallyStatisticName;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetTallyStatisticName(global::App.Elements.ObjectReferenceProperty value) {
            this.tallyStatisticName = value;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem AnchorDateTypeProperty() {
            return this.anchorDateTypeProperty;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetAnchorDateTypeProperty(EnumPropertyItem value) {
            this.anchorDateTypeProperty = value;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        public ITimeProperty AnchorDateTimeProperty() {
            return this.anchorDateTimeProperty;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetAnchorDateTimeProperty(ITimeProperty value) {
            this.anchorDateTimeProperty = value;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        public global::App.Properties.RepeatGroup PeriodLengths() {
            return this.periodLengths;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetPeriodLengths(global::App.Properties.RepeatGroup value) {
            this.periodLengths = value;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        public BooleanProperty RepeatingPeriodPattern() {
            return this.repeatingPeriodPattern;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetRepeatingPeriodPattern(BooleanProperty value) {
            this.repeatingPeriodPattern = value;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        public global::App.Model.PropertyInstance PeriodNamePrefix() {
            return this.periodNamePrefix;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetPeriodNamePrefix(global::App.Model.PropertyInstance value) {
            this.periodNamePrefix = value;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        public BooleanProperty LogRawStatistics() {
            return this.logRawStatistics;
        }
        
        [global::System.Runtime.CompilerServices.SpecialName]
        private void SetLogRawStatistics(BooleanProperty value) {
            this.logRawStatistics = value;
        }
        
        /// <summary>
        /// The constructor only forwards to the base. The fields stay null until
        /// BindPropertyInstanceReferences runs.
        /// </summary>
        public PeriodicStatisticInstance(PeriodicStatisticDefinition definition, global::System.String name, global::Dorvetec.DorvetecEnums.ElementScope scope) : 
                base(definition, name, scope) {
        }

        /// <summary>
        /// Consumes ten consecutive slots of propertyGroup after those the base class uses. It
        /// returns the next free index so that a further subclass can continue from there. For
        /// example, if the base returns 6, slots 6 through 15 are bound and 16 is returned.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int index) {
            // The base binds its own properties first; skipping this call would shift every slot
            // below and mis-cast them.
            index = base.BindPropertyInstanceReferences(index);
            // index++ reads the current slot and then advances, so each line takes the next
            // position in the order the definition constructor added its properties.
            this.SetElementTypeProperty(((EnumPropertyItem)(this.propertyGroup[index++])));
            this.SetOutputStatisticName(((global::App.Elements.ObjectReferenceProperty)(this.propertyGroup[index++])));
            this.SetStateStatisticName(((global::App.Elements.ObjectReferenceProperty)(this.propertyGroup[index++])));
            this.SetTallyStatisticName(((global::App.Elements.ObjectReferenceProperty)(this.propertyGroup[index++])));
            this.SetAnchorDateTypeProperty(((EnumPropertyItem)(this.propertyGroup[index++])));
            this.SetAnchorDateTimeProperty(((ITimeProperty)(this.propertyGroup[index++])));
            this.SetPeriodLengths(((global::App.Properties.RepeatGroup)(this.propertyGroup[index++])));
            this.SetRepeatingPeriodPattern(((BooleanProperty)(this.propertyGroup[index++])));
            // No cast here, which matches the plain PropertyInstance field type.
            this.SetPeriodNamePrefix(this.propertyGroup[index++]);
            this.SetLogRawStatistics(((BooleanProperty)(this.propertyGroup[index++])));
            return index;
        }
        
        /// <summary>
        /// Run-time state lives in a StatisticElement2 built from the parent run space, the
        /// simulation run and this instance. The expression functions in the definition cast their
        /// element argument back to that type.
        /// </summary>
        public override global::App.Elements.ElementRunSpace CreateElementRunSpace(global::App.Facility.ObjectRunSpace parent, global::AddInRegistry.SimulationRun run) {
            return new StatisticElement2(parent, run, this);
        }
        
        public override global::System.Int32 IconIndex {
            get {
                return 24;
            }
        }
    }
}
