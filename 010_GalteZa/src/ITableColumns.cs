/*
 * Named, mutable collection of table columns that grows through typed Add methods, each taking the
 * column name; only the first group of adders also takes a default value. Unlike
 * IPropertyDefinitions it inherits create and remove members, so columns can also be created by
 * name, removed or cleared.
 */
using System;

namespace GalteZa
{
  public interface ITableColumns : INamedDorvetecCollection<ITableColumn>, INamedMutableDorvetecCollection<ITableColumn>
  {
    // Add table columns
    IRealTableColumn AddRealColumn(string Name, double DefaultValue);
    /// <summary>
    /// Integer and Boolean columns take typed defaults; IPropertyDefinitions has no integer adder,
    /// and its Boolean adder takes no default.
    /// </summary>
    IIntegerTableColumn AddIntegerColumn(string Name, int DefaultValue);
    IBooleanTableColumn AddBooleanColumn(string Name, bool DefaultValue);
    IExpressionTableColumn AddExpressionColumn(string Name, string DefaultValue);
    IDateTimeTableColumn AddDateTimeColumn(string Name, DateTime DefaultValue);
    /// <summary>
    /// Unlike the other value adders, string columns return the base ITableColumn type.
    /// </summary>
    ITableColumn AddStringColumn(string Name, string DefaultValue);
        
    /// <summary>
    /// From here on the adders take only the column name.
    /// </summary>
    IColorTableColumn AddColorColumn(string name);
    IEventReferenceTableColumn AddEventReferenceColumn(string name);
    IListReferenceTableColumn AddListReferenceColumn(string name);
    /// <summary>
    /// Enum columns take no System.Type here, unlike AddEnumProperty.
    /// </summary>
    IEnumTableColumn AddEnumColumn(string name);
    IRateTableReferenceTableColumn AddRateTableReferenceColumn(string name);
    ITableReferenceTableColumn AddTableReferenceColumn(string name);
    /// <summary>
    /// State references have a dedicated column adder, whereas IPropertyDefinitions adds states
    /// through AddStateProperty.
    /// </summary>
    IStateReferenceTableColumn AddStateReferenceColumn(string name);
    IScheduleReferenceTableColumn AddScheduleReferenceColumn(string name);
    IDayPatternReferenceTableColumn AddDayPatternReferenceColumn(string name);
    ISelectionRuleReferenceTableColumn AddSelectionRuleReferenceColumn(string name);
    ISteeringBehaviorReferenceTableColumn AddSteeringBehaviorReferenceColumn(string name);
    IChangeoverMatrixReferenceTableColumn AddChangeoverMatrixReferenceColumn(string name);
    ISequenceNumberTableColumn AddSequenceNumberColumn(string name);
    ITaskDependencyTableColumn AddTaskDependencyColumn(string name);
    /// <summary>
    /// The element reference adders from here to AddTimerReferenceColumn all return
    /// IElementReferenceTableColumn and differ only in their method names.
    /// </summary>
    IElementReferenceTableColumn AddActivityReferenceColumn(string name);
    IElementReferenceTableColumn AddBatchLogicReferenceColumn(string name);
    IElementReferenceTableColumn AddChangeoverLogicReferenceColumn(string name);
    IElementReferenceTableColumn AddContainerReferenceColumn(string name);
    IElementReferenceTableColumn AddCostCenterReferenceColumn(string name);
    IElementReferenceTableColumn AddFailureReferenceColumn(string name);
    IElementReferenceTableColumn AddInventoryReferenceColumn(string name);
    IElementReferenceTableColumn AddMaterialReferenceColumn(string name);
    IElementReferenceTableColumn AddMonitorReferenceColumn(string name);
    IElementReferenceTableColumn AddNetworkReferenceColumn(string name);
    IElementReferenceTableColumn AddNeuralNetworkReferenceColumn(string name);
    IElementReferenceTableColumn AddOperationReferenceColumn(string name);
    IElementReferenceTableColumn AddOutputStatisticReferenceColumn(string name);
    /// <summary>
    /// No path planner reference adder exists in IPropertyDefinitions.
    /// </summary>
    IElementReferenceTableColumn AddPathPlannerReferenceColumn(string name);
    IElementReferenceTableColumn AddProcessReferenceColumn(string name);
    IElementReferenceTableColumn AddRegulatorReferenceColumn(string name);
    IElementReferenceTableColumn AddRoutingGroupReferenceColumn(string name);
    IElementReferenceTableColumn AddStateStatisticReferenceColumn(string name);
    IElementReferenceTableColumn AddStationReferenceColumn(string name);
    IElementReferenceTableColumn AddStorageReferenceColumn(string name);
    /// <summary>
    /// Storage area, storage bin and both bill-of-materials adders also have no property-definition
    /// counterpart.
    /// </summary>
    IElementReferenceTableColumn AddStorageAreaReferenceColumn(string name);
    IElementReferenceTableColumn AddStorageBinReferenceColumn(string name);
    IElementReferenceTableColumn AddBillOfMaterialsReferenceColumn(string name);
    IElementReferenceTableColumn AddBillOfMaterialsGroupReferenceColumn(string name);
    IElementReferenceTableColumn AddTallyStatisticReferenceColumn(string name);
    IElementReferenceTableColumn AddTaskSequenceReferenceColumn(string name);
    IElementReferenceTableColumn AddTimerReferenceColumn(string name);
    /// <summary>
    /// Object, entity, node and transporter reference adders return table-column types;
    /// IObjectInstanceReferenceTableColumn, for one, adds AutoSetTableRowReference to the object
    /// reference definition.
    /// </summary>
    IObjectInstanceReferenceTableColumn AddObjectReferenceColumn(string name);
    IObjectInstanceListReferenceTableColumn AddObjectListReferenceColumn(string name);
    IObjectTypeReferenceTableColumn AddObjectTypeReferenceColumn(string name);
    IEntityInstanceReferenceTableColumn AddEntityReferenceColumn(string name);
    INodeInstanceReferenceTableColumn AddNodeReferenceColumn(String name);
    INodeInstanceListReferenceTableColumn AddNodeListReferenceColumn(String name);
    ITransporterInstanceReferenceTableColumn AddTransporterReferenceColumn(String name);
    ITransporterInstanceListReferenceTableColumn AddTransporterListReferenceColumn(String name);
    /// <summary>
    /// Sequence destination columns have no adder in IPropertyDefinitions.
    /// </summary>
    ISequenceDestinationTableColumn AddSequenceDestinationColumn(String name);

    /// <summary>
    /// Foreign key columns likewise have no counterpart among the property-definition adders.
    /// </summary>
    IForeignKeyTableColumn AddForeignKeyColumn(string name);

  }
}
