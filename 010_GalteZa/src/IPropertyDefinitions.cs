/*
 * Named collection of property definitions that grows through typed Add methods; each adder takes
 * the new property's name, and a few also take a default value, an element definition id or an
 * enum type. It declares no remove members and inherits none, unlike ITableColumns.
 */
using System;

namespace GalteZa
{
  public interface IPropertyDefinitions : INamedDorvetecCollection<IPropertyDefinition>
  {
    // Add property definitions of various types.
    IPropertyDefinition AddStringProperty(String Name, String DefaultValue);
    /// <summary>
    /// Real and expression properties take their default directly as a double or a string, while
    /// most adders below take only a name.
    /// </summary>
    IPropertyDefinition AddRealProperty(String Name, double DefaultValue);
    IPropertyDefinition AddExpressionProperty(String Name, String DefaultValue);
    /// <summary>
    /// The date-time adder returns IDateTimePropertyDefinition, a more specific type than the
    /// string, real and expression adders return.
    /// </summary>
    IDateTimePropertyDefinition AddDateTimeProperty(String Name, DateTime DefaultValue);
    IColorPropertyDefinition AddColorProperty(String Name);
    IEventReferencePropertyDefinition AddEventReferenceProperty(String Name);
    IListReferencePropertyDefinition AddListReferenceProperty(String Name);
    IRateTableReferencePropertyDefinition AddRateTableReferenceProperty(String Name);
    ITableReferencePropertyDefinition AddTableReferenceProperty(String Name);
    /// <summary>
    /// State properties come back as the base IPropertyDefinition type, not a state-specific
    /// definition.
    /// </summary>
    IPropertyDefinition AddStateProperty(String Name);
    IScheduleReferencePropertyDefinition AddScheduleReferenceProperty(String Name);
    IDayPatternReferencePropertyDefinition AddDayPatternReferenceProperty(String Name);
    ISelectionRuleReferencePropertyDefinition AddSelectionRuleReferenceProperty(String Name);
    /// <summary>
    /// Element properties are tied to an element definition identified by a Guid.
    /// </summary>
    IPropertyDefinition AddElementProperty(String Name, Guid elementDefinitionID);
    /// <summary>
    /// AddRepeatGroup is marked obsolete and returns the nested definitions collection directly;
    /// AddRepeatGroupProperty instead returns an IRepeatGroupPropertyDefinition, whose
    /// PropertyDefinitions exposes that nested collection along with default tuples.
    /// </summary>
    [Obsolete("It is recommended to use AddRepeatGroupProperty() instead")]
    IPropertyDefinitions AddRepeatGroup(String Name, String Description);
    IRepeatGroupPropertyDefinition AddRepeatGroupProperty(String Name);
    /// <summary>
    /// Object type and instance references, including list forms, for general objects, entities,
    /// nodes and transporters; IObjectInstanceReferencePropertyDefinition adds object type name,
    /// resource filter and offset settings.
    /// </summary>
    IObjectTypeReferencePropertyDefinition AddObjectTypeReferenceProperty(String Name);
    IObjectInstanceReferencePropertyDefinition AddObjectInstanceReferenceProperty(String Name);
    IObjectInstanceListReferencePropertyDefinition AddObjectInstanceListReferenceProperty(String Name);
    IEntityInstanceReferencePropertyDefinition AddEntityInstanceReferenceProperty(String Name);
    INodeInstanceReferencePropertyDefinition AddNodeInstanceReferenceProperty(String Name);
    INodeInstanceListReferencePropertyDefinition AddNodeInstanceListReferenceProperty(String Name);
    ITransporterInstanceReferencePropertyDefinition AddTransporterInstanceReferenceProperty(String Name);
    ITransporterInstanceListReferencePropertyDefinition AddTransporterInstanceListReferenceProperty(String Name);
    /// <summary>
    /// Enum properties take the System.Type of the enum to use, while the enum column adder in
    /// ITableColumns takes only a name.
    /// </summary>
    IEnumPropertyDefinition AddEnumProperty(String Name, Type enumType);
    /// <summary>
    /// Boolean properties take no default here, unlike AddBooleanColumn, which takes a bool
    /// default.
    /// </summary>
    IBooleanPropertyDefinition AddBooleanProperty(String Name);
    /// <summary>
    /// Steering behavior, changeover matrix, sequence number and task dependency adders each return
    /// their own definition type.
    /// </summary>
    ISteeringBehaviorReferencePropertyDefinition AddSteeringBehaviorReferenceProperty(String name);
    IChangeoverMatrixReferencePropertyDefinition AddChangeoverMatrixReferenceProperty(String name);
    ISequenceNumberPropertyDefinition AddSequenceNumberProperty(String name);
    ITaskDependencyPropertyDefinition AddTaskDependencyProperty(String name);
    /// <summary>
    /// The element reference adders from here to the end all return
    /// IElementReferencePropertyDefinition and differ only in their method names.
    /// </summary>
    IElementReferencePropertyDefinition AddActivityReferenceProperty(String name);
    IElementReferencePropertyDefinition AddBatchLogicReferenceProperty(String name);
    IElementReferencePropertyDefinition AddChangeoverLogicReferenceProperty(String name);
    IElementReferencePropertyDefinition AddContainerReferenceProperty(String name);
    IElementReferencePropertyDefinition AddCostCenterReferenceProperty(String name);
    IElementReferencePropertyDefinition AddFailureReferenceProperty(String name);
    IElementReferencePropertyDefinition AddInventoryReferenceProperty(String name);
    IElementReferencePropertyDefinition AddMaterialReferenceProperty(String name);
    IElementReferencePropertyDefinition AddMonitorReferenceProperty(String name);
    IElementReferencePropertyDefinition AddNetworkReferenceProperty(String name);
    IElementReferencePropertyDefinition AddNeuralNetworkReferenceProperty(String name);
    IElementReferencePropertyDefinition AddOperationReferenceProperty(String name);
    IElementReferencePropertyDefinition AddOutputStatisticReferenceProperty(String name);
    IElementReferencePropertyDefinition AddProcessReferenceProperty(String name);
    IElementReferencePropertyDefinition AddRegulatorReferenceProperty(String name);
    IElementReferencePropertyDefinition AddRoutingGroupReferenceProperty(String name);
    IElementReferencePropertyDefinition AddStateStatisticReferenceProperty(String name);
    IElementReferencePropertyDefinition AddStationReferenceProperty(String name);
    IElementReferencePropertyDefinition AddStorageReferenceProperty(String name);
    IElementReferencePropertyDefinition AddTallyStatisticReferenceProperty(String name);
    IElementReferencePropertyDefinition AddTaskSequenceReferenceProperty(String name);
    IElementReferencePropertyDefinition AddTimerReferenceProperty(String name);
  }
}
