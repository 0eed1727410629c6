using System;
using System.Reflection;

// === Dorvetec ===

namespace Dorvetec
{
    /// <summary>AutoCompleteChoiceType — types of auto-complete choices in PropertyGrid editing.</summary>
    [Obfuscation(Exclude = true)]
    public enum AutoCompleteChoiceType
    {
        Unspecified = 0,
        Namespace = 1,
        Property = 2,
        StateVariable = 3,
        StateParameter = 4,
        StatisticVariable = 5,
        Function = 6,
        StatisticFunction = 7,
        Color = 8,
        Enum = 9,
        EnumConstant = 10,
        Keyword = 11,
        StringList = 12,
        ObjectList = 13,
        NodeList = 14,
        TransporterList = 15,
        Schedule = 16,
        ChangeoverMatrix = 17,
        LookupTable = 18,
        Table = 19,
        Process = 20,
        InputParameter = 21,
        ObjectInstance = 22,
        EntityTypeInstance = 23,
        TransporterTypeInstance = 24,
        NodeInstance = 25,
        LinkInstance = 26,
        ElementInstance = 27,
        ObjectReference = 28,
        EntityReference = 29,
        TransporterReference = 30,
        NodeReference = 31,
        LinkReference = 32,
        ElementReference = 33,
        TokenReference = 34
    }

    /// <summary>ConnectorType — type of connection between nodes in a model.</summary>
    [Obfuscation(Exclude = true)]
    public enum ConnectorType
    {
        InLine = 0,
        Direct = 1,
        Loop = 2
    }

    /// <summary>DataFormat — data types supported in Dorvetec expressions and tables.</summary>
    [Obfuscation(Exclude = true)]
    public enum DataFormat
    {
        Integer = 0,
        Real = 1,
        Bool = 2,
        List = 3,
        String = 4,
        Expression = 5,
        DateTime = 6
    }

    /// <summary>ElementIconIndex — index into the standard element icon image list.</summary>
    [Obfuscation(Exclude = true)]
    public enum ElementIconIndex
    {
        Activity = 0,
        BatchLogic = 1,
        Failure = 2,
        Material = 3,
        Monitor = 4,
        Network = 5,
        Operation = 6,
        OutputStatistic = 7,
        RoutingGroup = 8,
        StateStatistic = 9,
        Station = 10,
        TallyStatistic = 11,
        Timer = 12,
        Process = 13,
        Token = 14,
        Storage = 15,
        UserDefined = 16,
        CostCenter = 17,
        Container = 18,
        Regulator = 19,
        TaskSequence = 20,
        ChangeoverLogic = 21,
        Inventory = 22,
        ConstraintLogic = 23,
        PeriodicStatistic = 24,
        NeuralNetwork = 25,
        PathPlanner = 26,
        Counter = 27,
        StorageBin = 28,
        StorageArea = 29,
        BillOfMaterials = 30,
        BillOfMaterialsGroup = 31,
        StockQuant = 32
    }

    /// <summary>ElementOwner — internal ownership model for elements.</summary>
    [Obfuscation(Exclude = true)]
    internal enum ElementOwner
    {
        MemberElement = 0,
        VisitingAgent = 1
    }

    /// <summary>ElementType — classification of elements at runtime.</summary>
    [Obfuscation(Exclude = true)]
    public enum ElementType
    {
        /// <summary>
        /// The lowercase name is part of the public enumeration, so renaming it would change the
        /// public surface.
        /// </summary>
        nullElement = 0,
        Object = 1,
        ActiveToken = 2,
        AssociatedObject = 3,
        MemberElement = 4,
        ActiveEntityStation = 5,
        ActiveEntityNextStation = 6,
        ActiveEntityNode = 7,
        ActiveEntityDestination = 8,
        ActiveEntityNetwork = 9,
        DataTable = 10,
        ObjectClass = 11,
        RepeatGroup = 12,
        Entity = 13
    }

    /// <summary>EntityLocationTransitionState — sub-state when an entity is transitioning between locations.</summary>
    [Obfuscation(Exclude = true)]
    public enum EntityLocationTransitionState
    {
        None = 0,
        TransferringToFreeSpace = 1,
        FlowingThroughRegulator = 2,
        WaitingToTransferToNode = 3,
        WaitingToTransferToStation = 4,
        WaitingToTransferToLink = 5,
        WaitingToTransferToBatchMembersQueue = 6,
        WaitingToFlowThroughRegulator = 7,
        Destroying = 8
    }

    /// <summary>EntityLocationType — the current location type of an entity.</summary>
    [Obfuscation(Exclude = true)]
    public enum EntityLocationType
    {
        None = 0,
        FreeSpace = 1,
        Node = 2,
        Station = 3,
        Link = 4,
        EndOfLink = 5,
        BatchMembersQueue = 6,
        Container = 7
    }

    /// <summary>ExitLocation — which exit a token used to leave a node.</summary>
    [Obfuscation(Exclude = true)]
    internal enum ExitLocation
    {
        PrimaryExit = 0,
        FirstAlternate = 1,
        SecondAlternate = 2,
        MidAlternate = 3
    }

    /// <summary>ExpressionResultType — the data type of an expression result.</summary>
    [Obfuscation(Exclude = true)]
    public enum ExpressionResultType
    {
        Number = 0,
        String = 1,
        ElementReference = 2,
        Location = 3,
        ListReference = 4,
        ScheduleReference = 5,
        TaskReference = 6,
        StockReplenishmentOrderReference = 7,
        /// <summary>
        /// Nothing marks an expression that yields no value, and Any accepts a result of any type.
        /// </summary>
        Nothing = 8,
        Any = 9,
        /// <summary>
        /// Covers references that come from the table context, as opposed to ExplicitRowReference,
        /// which names a row explicitly.
        /// </summary>
        TableOrRepeatGroupOrImplicitRowReference = 10,
        ExplicitRowReference = 11,
        StockRequirementReference = 12,
        StorageStockReservationReference = 13,
        InventoryStockReservationReference = 14,
        ResourceReservationReference = 15,
        ResourceSeizureReference = 16
    }

    /// <summary>IHasListData — internal interface for objects that expose a list data binding.</summary>
    [Obfuscation(Exclude = true)]
    internal interface IHasListData
    {
        System.ComponentModel.IBindingList ListData { get; }
        bool IsReadOnly { get; }
    }

    /// <summary>IItemDescriptor — internal interface for named/described items in Dorvetec.</summary>
    [Obfuscation(Exclude = true)]
    internal interface IItemDescriptor
    {
        object Item { get; }
        string Name { get; }
        string Group { get; }
        int GroupImportance { get; }
        string DisplayName { get; }
        string Description { get; }
        string ObjectType { get; }
        string Category { get; }
        int IconIndex { get; }
        int StateIconIndex { get; }
        System.Drawing.Image Icon { get; }
        string Summary { get; }
        void Rename(string newName);
        /// <summary>
        /// The failure reason is passed by ref so a refusal can say why the name is not allowed.
        /// </summary>
        bool CanRenameTo(string newName, ref string failureReason);
    }

    /// <summary>IListWithRestorableItems — internal interface for lists that support undo/restore of removed items.</summary>
    [Obfuscation(Exclude = true)]
    internal interface IListWithRestorableItems
    {
        /// <summary>
        /// Take the restore handle before removing the item, then pass it back to RestoreItemAt so
        /// the removal can be undone at the same index.
        /// </summary>
        object GetRestoreHandleForRemovalOfItemAt(int index);
        void RestoreItemAt(int index, object item, object restoreHandle);
    }

    /// <summary>IMayBeANumberedList — internal interface for lists that may be numbered.</summary>
    [Obfuscation(Exclude = true)]
    internal interface IMayBeANumberedList
    {
        bool IsANumberedList { get; }
        /// <summary>
        /// Only meaningful when IsANumberedList is true; it chooses whether the first row shows as
        /// 0 or 1.
        /// </summary>
        bool RowNumbersAreZeroBased { get; }
    }

    /// <summary>ITraceInfo — internal interface for trace record data.</summary>
    [Obfuscation(Exclude = true)]
    internal interface ITraceInfo
    {
        /// <summary>
        /// These display names label the trace columns; changing them changes the visible headings.
        /// </summary>
        [System.ComponentModel.DisplayName("DateTime")]
        System.DateTime DateTime { get; }
        [System.ComponentModel.DisplayName("Time")]
        double Time { get; }
        [System.ComponentModel.DisplayName("Entity")]
        string Entity { get; }
        [System.ComponentModel.DisplayName("Object")]
        string Object { get; }
        [System.ComponentModel.DisplayName("Process")]
        string Process { get; }
        [System.ComponentModel.DisplayName("Token")]
        int Token { get; }
        [System.ComponentModel.DisplayName("Step")]
        string Step { get; }
        [System.ComponentModel.DisplayName("Action")]
        string Action { get; }
        [System.ComponentModel.DisplayName("StepUniqueID")]
        int StepUniqueID { get; }
        Dorvetec.Packaging.PackageFileKind Type { get; }
        System.Drawing.Color Color { get; }
    }

    /// <summary>LinkFlowConstraintMode — whether a link uses FIFO or pipe flow constraint mode.</summary>
    [Obfuscation(Exclude = true)]
    public enum LinkFlowConstraintMode
    {
        Default = 0,
        PipeFlow = 1
    }

    /// <summary>ListType — the type of elements in a list.</summary>
    [Obfuscation(Exclude = true)]
    public enum ListType
    {
        String = 0,
        Node = 1,
        Transporter = 2,
        Object = 3
    }

    /// <summary>ModelLoadAction — how to handle state when loading a model.</summary>
    [Obfuscation(Exclude = true)]
    public enum ModelLoadAction
    {
        None = 0,
        Reset = 1,
        Step = 2,
        Run = 3,
        FastForward = 4
    }

    /// <summary>ObjectClass — the base class of an object instance.</summary>
    [Obfuscation(Exclude = true)]
    public enum ObjectClass
    {
        Object = 0,
        Fixed = 1,
        Entity = 2,
        Transporter = 3,
        Link = 4,
        Agent = 5,
        Node = 6
    }

    /// <summary>ObjectCreationReason — why an object instance was created.</summary>
    [Obfuscation(Exclude = true)]
    public enum ObjectCreationReason
    {
        RunInitialization = 0,
        CreateStep = 1,
        RegulatorElement = 2
    }

    /// <summary>PropertyGridFeel — how a property is edited in the PropertyGrid.</summary>
    [Obfuscation(Exclude = true)]
    public enum PropertyGridFeel
    {
        /// <summary>
        /// The lowercase member names are public API values and may be persisted, so renaming them
        /// would be a breaking change.
        /// </summary>
        list = 0,
        editlist = 1,
        editlistWithAutoComplete = 2,
        button = 3,
        buttonedit = 4,
        buttoneditlist = 5,
        edit = 6,
        editWithAutoComplete = 7,
        editWithAutoCompleteNoForeignEntries = 8,
        editWithAutoCompleteJustForExperimentResponses = 9,
        editWithAutoCompleteJustForStatusObjects = 10,
        editWithCheckBox = 11,
        multilineedit = 12,
        credentialEdit = 13,
        dateTime = 14,
        date = 15,
        color = 16,
        none = 17,
        textMemoWithEllipses = 18
    }

    /// <summary>PropertyGroupClass — internal property grid group classification.</summary>
    [Obfuscation(Exclude = true)]
    public enum PropertyGroupClass
    {
        Main = 0,
        DataSet = 1,
        List = 2,
        Schedule = 3,
        Function = 4,
        Experiment = 5,
        ActivityTime = 6
    }

    /// <summary>QueueOrder — order of entities in a waiting queue.</summary>
    [Obfuscation(Exclude = true)]
    internal enum QueueOrder
    {
        FrontToBack = 0,
        BackToFront = 1
    }

    /// <summary>QueueSpacing — spacing method for entities in a queue.</summary>
    [Obfuscation(Exclude = true)]
    internal enum QueueSpacing
    {
        Fixed = 0,
        Vertices = 1
    }

    /// <summary>ScheduleTableType — which table within a schedule to edit.</summary>
    [Obfuscation(Exclude = true)]
    internal enum ScheduleTableType
    {
        WorkDay = 0,
        WorkWeek = 1,
        WorkCycle = 2,
        WorkExceptions = 3,
        PatternDay = 4,
        PatternWeek = 5,
        PatternCycle = 6,
        PatternExceptions = 7
    }

    /// <summary>ScheduleType — the type of schedule.</summary>
    [Obfuscation(Exclude = true)]
    public enum ScheduleType
    {
        CapacitySchedule = 0,
        UnitCapacitySchedule = 1
    }

    /// <summary>SystemType — the type of system being modeled.</summary>
    [Obfuscation(Exclude = true)]
    internal enum SystemType
    {
        Terminating = 0,
        SteadyState = 1
    }

    /// <summary>TableType — the type of table in a Dorvetec model.</summary>
    [Obfuscation(Exclude = true)]
    internal enum TableType
    {
        DataTable = 0,
        JobTable = 1,
        SequenceTable = 2,
        MaterialArrivalTable = 3,
        ListTable = 4,
        FunctionTable = 5,
        ExperimentTable = 6,
        ScheduleTable = 7,
        ActivityTime = 8
    }

    /// <summary>TravelerEdgeType — which edge of a traveler a location belongs to.</summary>
    [Obfuscation(Exclude = true)]
    public enum TravelerEdgeType
    {
        LeadingEdge = 0,
        TrailingEdge = 1
    }

    /// <summary>WarningNotificationLevel — how to handle warning conditions during a simulation run.</summary>
    [Obfuscation(Exclude = true)]
    public enum WarningNotificationLevel
    {
        /// <summary>
        /// Members go from least to most severe, so callers can compare levels numerically.
        /// </summary>
        Disabled = 0,
        OnlyToTrace = 1,
        ShowPopup = 2,
        ReportAsRuntimeError = 3
    }
}

// === Dorvetec.Containers ===

namespace Dorvetec.Containers
{
    /// <summary>BoundsType — whether a value is within, above, or below defined bounds.</summary>
    [Obfuscation(Exclude = true)]
    public enum BoundsType
    {
        WithinBounds = 0,
        AboveBounds = 1,
        BelowBounds = 2,
        /// <summary>
        /// NoValue means there was nothing to test against the bounds, which is different from
        /// being within them.
        /// </summary>
        NoValue = 3
    }

    /// <summary>BreakpointExpressionEvaluation — when a breakpoint expression should be evaluated.</summary>
    [Obfuscation(Exclude = true)]
    public enum BreakpointExpressionEvaluation
    {
        WhenTrue = 0,
        WhenChanged = 1
    }

    /// <summary>BreakpointHitCountCondition — optional hit-count condition for breakpoints.</summary>
    [Obfuscation(Exclude = true)]
    public enum BreakpointHitCountCondition
    {
        /// <summary>
        /// Always ignores the hit count; EqualTo breaks only on the exact count, while AtLeast
        /// breaks on every hit from that count onward.
        /// </summary>
        Always = 0,
        EqualTo = 1,
        AtLeast = 2
    }

    /// <summary>EntityInterfaceProcess — processes associated with the Entity interface class.</summary>
    [Obfuscation(Exclude = true)]
    public enum EntityInterfaceProcess
    {
        OnVisitingNode = 0,
        OnEvaluatingRide = 1,
        OnEvaluatingMoveRequest = 2,
        OnMoveRequestAccepted = 3,
        OnEnteredFreeSpace = 4
    }

    /// <summary>IStatisticsReturnValueSummary — read-only summary of a statistic value.</summary>
    [Obfuscation(Exclude = true)]
    public interface IStatisticsReturnValueSummary : System.IComparable<IStatisticsReturnValueSummary>
    {
        string ScenarioName { get; }
        string ObjectType { get; }
        string ObjectName { get; }
        string DisplayName { get; }
        string DataSource { get; }
        string TimePeriod { get; }
        string StatisticCategory { get; }
        string StatisticType { get; }
        string DataItem { get; }
        double Average { get; }
        double Minimum { get; }
        double Maximum { get; }
        double HalfWidth { get; }
        double StandardDeviation { get; }
        string StatisticTypeForDisplay { get; }
        string TimePeriodForDisplay { get; }
        decimal AverageForDisplay { get; }
        decimal MinimumForDisplay { get; }
        decimal MaximumForDisplay { get; }
        decimal HalfWidthForDisplay { get; }
        decimal StandardDeviationForDisplay { get; }
    }

    /// <summary>LibraryVisibility — how an object definition appears in the Dorvetec Library window.</summary>
    [Obfuscation(Exclude = true)]
    public enum LibraryVisibility
    {
        Always = 0,
        Never = 1,
        Deprecated = 2
    }

    /// <summary>LinkInterfaceProcess — processes associated with the Link interface class.</summary>
    [Obfuscation(Exclude = true)]
    public enum LinkInterfaceProcess
    {
        OnEntered = 0,
        OnExited = 1,
        OnReachedEnd = 2,
        OnCollided = 3,
        OnCollisionCleared = 4,
        OnTrailingEdgeEntered = 5,
        OnTurnedAround = 6
    }

    /// <summary>NodeInterfaceProcess — processes associated with the Node interface class.</summary>
    [Obfuscation(Exclude = true)]
    public enum NodeInterfaceProcess
    {
        OnEntered = 0,
        OnExited = 1,
        OnEnteredToAssociatedObject = 2,
        OnEnteredFromAssociatedObject = 3,
        OnEnteredParking = 4,
        OnExitedParking = 5
    }

    /// <summary>NodeShapeType — the shape of a node in the facility view.</summary>
    [Obfuscation(Exclude = true)]
    public enum NodeShapeType
    {
        Diamond = 0,
        FlowRegulator = 1
    }

    /// <summary>ObjectInterfaceProcess — processes available for a given object definition.</summary>
    [Obfuscation(Exclude = true)]
    public enum ObjectInterfaceProcess
    {
        OnRunInitialized = 0,
        OnCreated = 1,
        OnDestroying = 2,
        OnCapacityAllocated = 3,
        OnCapacityReleased = 4,
        OnEvaluatingSeizeRequest = 5,
        OnCapacityChanged = 6,
        OnRunEnding = 7,
        OnRunWarmUpEnding = 8,
        OnCapacityReservationCancelled = 9,
        OnNewSeizeRequest = 10
    }

    /// <summary>QueueStateType — the type of queue in Dorvetec.</summary>
    [Obfuscation(Exclude = true)]
    public enum QueueStateType
    {
        Undefined = 0,
        /// <summary>
        /// The numeric values may be persisted or exchanged, so new members should be added at the
        /// end rather than renumbered.
        /// </summary>
        ResourceAllocationQueue = 1,
        MaterialAllocationQueue = 2,
        StationEntryQueue = 3,
        LinkEntryQueue = 4,
        NodeEntryQueue = 5,
        NodeRidePickupQueue = 6,
        EntityVisitRequestQueue = 7,
        NetworkVisitRequestQueue = 8,
        RoutingGroupRouteRequestQueue = 9,
        BatchLogicParentQueue = 10,
        BatchLogicMemberQueue = 11,
        StorageQueue = 12,
        RegulatorFlowRequestQueue = 13,
        EntityBatchMembersQueue = 14,
        StationContentsQueue = 15,
        LinkContentsQueue = 16,
        ContainerContentsQueue = 17,
        PathPlannerRequestQueue = 18,
        // Named by QueueState's statistic labels, which name the container and the object of these
        // queues by the element's own name.
        BatchMembersQueue = 19,
        RequirementAllocationQueue = 20,
        ScheduleRowInstanceContents = 21
    }

    /// <summary>StepExitType — which exit to follow based on the processing result of a step.</summary>
    [Obfuscation(Exclude = true)]
    public enum StepExitType
    {
        /// <summary>
        /// None means no exit is taken; the others pick the main, first alternate or second
        /// alternate branch.
        /// </summary>
        None = 0,
        Main = 1,
        Alternate = 2,
        SecondAlternate = 3
    }

    /// <summary>StepTraceLevel — whether to forcibly trace information to the execution trace.</summary>
    [Obfuscation(Exclude = true)]
    public enum StepTraceLevel
    {
        /// <summary>
        /// Default leaves tracing to the model's general trace setting; Always and Never override
        /// it for this step.
        /// </summary>
        Default = 0,
        Always = 1,
        Never = 2
    }

    /// <summary>TableTargetPerformanceSummaryStatistics — percent or total summary for table data values.</summary>
    [Obfuscation(Exclude = true)]
    public enum TableTargetPerformanceSummaryStatistics
    {
        Percent = 0,
        Total = 1
    }

    /// <summary>TransporterInterfaceProcess — processes associated with the Transporter interface class.</summary>
    [Obfuscation(Exclude = true)]
    public enum TransporterInterfaceProcess
    {
        OnRiderReservationAccepted = 0,
        OnEvaluatingRiderReservation = 1,
        OnEvaluatingRiderAtPickup = 2,
        OnRiderLoading = 3,
        OnRiderUnloading = 4,
        OnRiderLoaded = 5,
        OnRiderUnloaded = 6
    }
}

// === Dorvetec.Containers.Instructions ===

namespace Dorvetec.Containers.Instructions
{
    /// <summary>NamedInstructionNamespace — namespace grouping for built-in named instructions.</summary>
    [Obfuscation(Exclude = true)]
    internal enum NamedInstructionNamespace
    {
        String = 0,
        Math = 1,
        Random = 2,
        Run = 3,
        Color = 4,
        DateTime = 5,
        LocationAt = 6,
        Stock = 7
    }
}

// === Dorvetec.Engine.Expressions.Instructions ===

namespace Dorvetec.Engine.Expressions.Instructions
{
    /// <summary>FloatingPointComparisonMode — how to compare floating-point values.</summary>
    [Obfuscation(Exclude = true)]
    public enum FloatingPointComparisonMode
    {
        Exact = 0,
        Approximate = 1,
        /// <summary>
        /// Warn implies a warning is raised when an exact comparison would matter; the exact
        /// behaviour is not defined in this enumeration.
        /// </summary>
        Warn = 2
    }

    /// <summary>FloatingPointComparisonOperatorType — the kind of comparison operator.</summary>
    [Obfuscation(Exclude = true)]
    internal enum FloatingPointComparisonOperatorType
    {
        Equal = 0,
        NotEqual = 1,
        LessThan = 2,
        GreaterThan = 3,
        LessThanOrEqual = 4,
        GreaterThanOrEqual = 5
    }
}

// === Dorvetec.Engine.Libraries ===

namespace Dorvetec.Engine.Libraries
{
    /// <summary>IExternalObject — interface for library file objects supporting drag/drop.</summary>
    [Obfuscation(Exclude = true)]
    internal interface IExternalObject
    {
        string Name { get; }
        string Description { get; }
        System.Drawing.Image Icon { get; }
        global::App.Facility.FacilityModel ObjectDefinition { get; }
        System.Guid ObjectDefinitionUniqueID { get; }
        /// <summary>
        /// The incremental version distinguishes successive revisions of the same definition, whose
        /// unique ID stays the same.
        /// </summary>
        int ObjectDefinitionIncrementalVersion { get; }
        Dorvetec.Containers.LibraryVisibility ObjectDefinitionLibraryVisibility { get; }
        bool Available { get; }
        string DragDropID { get; }
    }
}

// === Dorvetec.Engine.LibraryObjectUpdating ===

namespace Dorvetec.Engine.LibraryObjectUpdating
{
    /// <summary>PropertyValueComparisonOperator — comparison operator for property values.</summary>
    [Obfuscation(Exclude = true)]
    public enum PropertyValueComparisonOperator
    {
        Equal = 0,
        NotEqual = 1
    }
}

// === Dorvetec.Engine.Materials.Inventory ===

namespace Dorvetec.Engine.Materials.Inventory
{
    /// <summary>AllocationRestrictionType — whether inventory allocation is restricted.</summary>
    [Obfuscation(Exclude = true)]
    internal enum AllocationRestrictionType
    {
        Unrestricted = 0,
        RestrictedToReserved = 1,
        Strict = RestrictedToReserved,
        Relaxed = Unrestricted
    }

    /// <summary>AllowPartialAllocationType — whether partial inventory allocation is allowed.</summary>
    [Obfuscation(Exclude = true)]
    internal enum AllowPartialAllocationType
    {
        Never = 0,
        Always = 1,
        Conditional = 2
    }
}

// === Dorvetec.Engine.Materials.Storage ===

namespace Dorvetec.Engine.Materials.Storage
{
    /// <summary>StockReservationType — whether a reservation is for putaway or removal.</summary>
    [Obfuscation(Exclude = true)]
    public enum StockReservationType
    {
        Putaway = 0,
        Removal = 1
    }
}

// === Dorvetec.Engine.NeuralNetworks ===

namespace Dorvetec.Engine.NeuralNetworks
{
    /// <summary>ActivationFunctionType — built-in activation functions for neural networks.</summary>
    [Obfuscation(Exclude = true)]
    internal enum ActivationFunctionType
    {
        Identity = 0,
        Tanh = 1
    }

    /// <summary>OnnxOpType — the kind of operator in an ONNX graph.</summary>
    [Obfuscation(Exclude = true)]
    internal enum OnnxOpType
    {
        Add = 0,
        MatMul = 1,
        Identity = 2,
        Tanh = 3
    }

    /// <summary>OptimizerType — optimizer used during neural network training.</summary>
    [Obfuscation(Exclude = true)]
    internal enum OptimizerType
    {
        Adam = 0,
        SGDM = 1
    }
}

// === Dorvetec.Engine.Resources ===

namespace Dorvetec.Engine.Resources
{
    /// <summary>QuantityType — how a quantity value is expressed in resource expressions.</summary>
    [Obfuscation(Exclude = true)]
    public enum QuantityType
    {
        Specific = 0,
        All = 1,
        /// <summary>
        /// Deficient presumably means the amount still missing, as opposed to a specific count or
        /// all units.
        /// </summary>
        Deficient = 2
    }

    /// <summary>ResourceAutoState — the resource state determined automatically by Dorvetec.</summary>
    [Obfuscation(Exclude = true)]
    public enum ResourceAutoState
    {
        /// <summary>
        /// Members follow the order of the built-in resource states, and their values may be used
        /// as state indexes.
        /// </summary>
        Starved = 0,
        Busy = 1,
        Blocked = 2,
        Failed = 3,
        OffShift = 4
    }

    /// <summary>ResourceUtilizationType — whether a resource state is counted in utilization statistics.</summary>
    [Obfuscation(Exclude = true)]
    public enum ResourceUtilizationType
    {
        NotUtilized = 0,
        Utilized = 1
    }
}
