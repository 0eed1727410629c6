/*
 * Declares the shared enums and small interfaces of this namespace. The enums cover autocomplete
 * choices, connectors, data formats, element icons, types and owners, entity locations and their
 * transitions, exit locations and expression result types. Every enum member carries an explicit
 * number, so the values do not depend on declaration order, and a new member needs an unused
 * number. The interfaces describe items that expose a binding list, describe and rename
 * themselves, or can be restored after removal.
 */
namespace Dorvetec
{

    /// <summary>
    /// Unspecified is 0, so an unassigned field of this type reads as Unspecified. The numbers run
    /// without gaps from 0 to 34, so the next free value is 35.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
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
        TokenReference = 34,
    }

    [global::System.Reflection.Obfuscation(Exclude = true)]
    public enum ConnectorType
    {
        InLine = 0,
        Direct = 1,
        Loop = 2,
    }

    /// <summary>
    /// Integer holds 0, so a default DataFormat is Integer rather than any separate unset value.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public enum DataFormat
    {
        Integer = 0,
        Real = 1,
        Bool = 2,
        List = 3,
        String = 4,
        Expression = 5,
        DateTime = 6,
    }

    /// <summary>
    /// The numbers run without gaps from 0 to 32, giving 33 members.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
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
        StockQuant = 32,
    }

    [global::System.Reflection.Obfuscation(Exclude = true)]
    internal enum ElementOwner
    {
        MemberElement = 0,
        VisitingAgent = 1,
    }

    /// <summary>
    /// nullElement is 0, so default(ElementType) and any unassigned field both read as nullElement.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public enum ElementType
    {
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
        Entity = 13,
    }

    /// <summary>
    /// None is 0, so the default means no transition is in progress. Destroying, at 8, is the
    /// highest value.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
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
        Destroying = 8,
    }

    [global::System.Reflection.Obfuscation(Exclude = true)]
    public enum EntityLocationType
    {
        None = 0,
        FreeSpace = 1,
        Node = 2,
        Station = 3,
        Link = 4,
        EndOfLink = 5,
        BatchMembersQueue = 6,
        Container = 7,
    }

    /// <summary>
    /// PrimaryExit is 0 and so is the value an unassigned ExitLocation holds.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    internal enum ExitLocation
    {
        PrimaryExit = 0,
        FirstAlternate = 1,
        SecondAlternate = 2,
        MidAlternate = 3,
    }

    /// <summary>
    /// Here the zero member is Number, so default(ExpressionResultType) is Number. The no-result
    /// case, Nothing, is 8 and has to be set explicitly.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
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
        Nothing = 8,
        Any = 9,
        TableOrRepeatGroupOrImplicitRowReference = 10,
        ExplicitRowReference = 11,
        StockRequirementReference = 12,
        StorageStockReservationReference = 13,
        InventoryStockReservationReference = 14,
        ResourceReservationReference = 15,
        ResourceSeizureReference = 16,
    }

    /// <summary>
    /// IsReadOnly is a flag of its own. Nothing in this interface ties it to the AllowEdit,
    /// AllowNew or AllowRemove values of the IBindingList it returns.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    internal interface IHasListData
    {
        global::System.ComponentModel.IBindingList ListData { get; }

        bool IsReadOnly { get; }
    }

    [global::System.Reflection.Obfuscation(Exclude = true)]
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

        global::System.Drawing.Image Icon { get; }

        string Summary { get; }

        /// <summary>
        /// Rename returns nothing, so a caller gets no result to check. CanRenameTo is the member
        /// that answers yes or no.
        /// </summary>
        void Rename(string newName);

        /// <summary>
        /// Any failure text comes back through the ref string, so callers must pass an assignable
        /// string variable alongside reading the bool.
        /// </summary>
        bool CanRenameTo(string newName, ref string failureReason);
    }

    [global::System.Reflection.Obfuscation(Exclude = true)]
    internal interface IListWithRestorableItems
    {
        /// <summary>
        /// The handle is returned as a plain object. RestoreItemAt takes an object handle again,
        /// together with the index and the item, so callers can keep the handle as it is without
        /// looking inside it.
        /// </summary>
        object GetRestoreHandleForRemovalOfItemAt(int index);

        void RestoreItemAt(int index, object item, object restoreHandle);
    }

}
