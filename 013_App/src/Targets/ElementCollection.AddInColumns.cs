using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using App.Storage;
using App.Tables;
using App.Tokens;
using Dorvetec.DorvetecEnums;
using Dorvetec.SMX.PropertyDefinitions;
using GalteZa;
using ValueProviders;

namespace Targets
{
    /// <summary>
    /// The property columns as add-ins and scripts see a table's columns (Table2.Columns): each
    /// column is its property definition, found by name or position, and each Add method adds a
    /// property column of its kind at the end, as the table view's add-property commands do. The
    /// state columns likewise (Table2.StateColumns), each a state of its registered kind.
    /// </summary>
    internal partial class ElementCollection : ITableColumns, ITableStateColumns
    {
        public int Count => properties.Count;

        public ITableColumn this[int index] => properties[index];

        public ITableColumn this[string name] => G(name);

        public IEnumerator<ITableColumn> GetEnumerator() => properties.Cast<ITableColumn>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>A text column under the next free "Property" name.</summary>
        public ITableColumn Create() => Create(GetUniqueName("Property"));

        public ITableColumn Create(string name) => AddStringColumn(name, null);

        public bool Remove(ITableColumn item) => A(item) is PropertyDefinition property && RemoveProperty(property, new Dictionary<TableRow, global::App.Expressions2.IPropertyStringSource>()) != null;

        public void RemoveAt(int index) => Remove(this[index]);

        public void RemoveRange(int index, int count)
        {
            for (int i = 0; i < count; i++)
            {
                RemoveAt(index);
            }
        }

        private T AddColumn<T>(T column, string defaultString = null) where T : PropertyDefinition
        {
            if (defaultString != null)
            {
                column.DefaultString = defaultString;
            }
            AddPropertyDefinition(column);
            return column;
        }

        private IElementReferenceTableColumn AddElementColumn<T>(string name) where T : ElementDefinitionBase
        {
            return AddColumn(new ElementReferenceProperty(name, ElementDefinitionBase.GetDefinition<T>(owner?.Parent?.ModelContext).ElementType));
        }

        public IRealTableColumn AddRealColumn(string Name, double DefaultValue) => AddColumn(new NumericPropertyDefinition(Name, NumericDataType.Real), DefaultValue.ToString(CultureInfo.CurrentCulture));

        public IIntegerTableColumn AddIntegerColumn(string Name, int DefaultValue) => AddColumn(new NumericPropertyDefinition(Name, NumericDataType.Integer), DefaultValue.ToString(CultureInfo.CurrentCulture));

        public IBooleanTableColumn AddBooleanColumn(string Name, bool DefaultValue) => AddColumn(new BooleanPropertyDefinition(Name), DefaultValue ? "True" : "False");

        public IExpressionTableColumn AddExpressionColumn(string Name, string DefaultValue) => AddColumn(new ExpressionPropertyDefinition(Name), DefaultValue);

        public IDateTimeTableColumn AddDateTimeColumn(string Name, DateTime DefaultValue) => AddColumn(new DateTimePropertyDefinition(Name), DefaultValue.ToString(CultureInfo.CurrentCulture));

        public ITableColumn AddStringColumn(string Name, string DefaultValue) => AddColumn(new PropertyDefinition(Name), DefaultValue);

        public IColorTableColumn AddColorColumn(string name) => AddColumn(new ColorProperty(name));

        public IEventReferenceTableColumn AddEventReferenceColumn(string name) => AddColumn(new ElementEventDefinition(name));

        public IListReferenceTableColumn AddListReferenceColumn(string name) => AddColumn(new ListPropertyDefinition(name));

        /// <summary>The add-in gives the enum's type afterwards (EnumTypeName).</summary>
        public IEnumTableColumn AddEnumColumn(string name) => AddColumn(new EnumPropertyDefinition(name, null));

        public IRateTableReferenceTableColumn AddRateTableReferenceColumn(string name) => AddColumn(new RateTablePropertyDefinition(name));

        public ITableReferenceTableColumn AddTableReferenceColumn(string name) => AddColumn(new TableProperty(name));

        public IStateReferenceTableColumn AddStateReferenceColumn(string name) => AddColumn(new StateReferenceProperty(name));

        public IScheduleReferenceTableColumn AddScheduleReferenceColumn(string name) => AddColumn(new ScheduleProperty(name));

        public IDayPatternReferenceTableColumn AddDayPatternReferenceColumn(string name) => AddColumn(new DayPatternPropertyDefinition(name));

        public ISelectionRuleReferenceTableColumn AddSelectionRuleReferenceColumn(string name) => AddColumn(new global::App.Bindings.SelectionRulePropertyDefinition(name));

        public ISteeringBehaviorReferenceTableColumn AddSteeringBehaviorReferenceColumn(string name) => AddColumn(new global::App.Definitions.TravelSteeringBehaviorPropertyDefinition(name));

        public IChangeoverMatrixReferenceTableColumn AddChangeoverMatrixReferenceColumn(string name) => AddColumn(new ChangeoverMatrixPropertyDefinition(name));

        public ISequenceNumberTableColumn AddSequenceNumberColumn(string name) => AddColumn(new SequenceNumberDefinition(name));

        public ITaskDependencyTableColumn AddTaskDependencyColumn(string name) => AddColumn(new TaskListDefinition(name));

        public IElementReferenceTableColumn AddActivityReferenceColumn(string name) => AddElementColumn<ActivityDefinition>(name);

        public IElementReferenceTableColumn AddBatchLogicReferenceColumn(string name) => AddElementColumn<BatchLogicDefinition>(name);

        public IElementReferenceTableColumn AddChangeoverLogicReferenceColumn(string name) => AddElementColumn<ChangeoverLogicDefinition>(name);

        public IElementReferenceTableColumn AddContainerReferenceColumn(string name) => AddElementColumn<ContainerDefinition>(name);

        public IElementReferenceTableColumn AddCostCenterReferenceColumn(string name) => AddElementColumn<CostCenterDefinition>(name);

        public IElementReferenceTableColumn AddFailureReferenceColumn(string name) => AddElementColumn<FailureDefinition>(name);

        public IElementReferenceTableColumn AddInventoryReferenceColumn(string name) => AddElementColumn<InventoryElement2>(name);

        public IElementReferenceTableColumn AddMaterialReferenceColumn(string name) => AddElementColumn<MaterialElement>(name);

        public IElementReferenceTableColumn AddMonitorReferenceColumn(string name) => AddElementColumn<MonitorDefinition>(name);

        public IElementReferenceTableColumn AddNetworkReferenceColumn(string name) => AddElementColumn<NetworkElementDefinition>(name);

        public IElementReferenceTableColumn AddNeuralNetworkReferenceColumn(string name) => AddElementColumn<NeuralNetworkDefinition>(name);

        public IElementReferenceTableColumn AddOperationReferenceColumn(string name) => AddElementColumn<SeizeDefinition>(name);

        public IElementReferenceTableColumn AddOutputStatisticReferenceColumn(string name) => AddElementColumn<OutputStatisticDefinition>(name);

        public IElementReferenceTableColumn AddPathPlannerReferenceColumn(string name) => AddElementColumn<PathPlannerDefinition>(name);

        public IElementReferenceTableColumn AddProcessReferenceColumn(string name) => AddElementColumn<ProcessElement2>(name);

        public IElementReferenceTableColumn AddRegulatorReferenceColumn(string name) => AddElementColumn<RegulatorDefinition>(name);

        public IElementReferenceTableColumn AddRoutingGroupReferenceColumn(string name) => AddElementColumn<RoutingGroupDefinition>(name);

        public IElementReferenceTableColumn AddStateStatisticReferenceColumn(string name) => AddElementColumn<StateStatisticDefinition>(name);

        public IElementReferenceTableColumn AddStationReferenceColumn(string name) => AddElementColumn<StationDefinition>(name);

        public IElementReferenceTableColumn AddStorageReferenceColumn(string name) => AddElementColumn<StorageDefinition>(name);

        public IElementReferenceTableColumn AddStorageAreaReferenceColumn(string name) => AddElementColumn<StorageAreaElement>(name);

        public IElementReferenceTableColumn AddStorageBinReferenceColumn(string name) => AddElementColumn<StorageBinElement>(name);

        public IElementReferenceTableColumn AddBillOfMaterialsReferenceColumn(string name) => AddElementColumn<BillOfMaterialsDefinition>(name);

        public IElementReferenceTableColumn AddBillOfMaterialsGroupReferenceColumn(string name) => AddElementColumn<BillOfMaterialsGroupDefinition>(name);

        public IElementReferenceTableColumn AddTallyStatisticReferenceColumn(string name) => AddElementColumn<TallyStatisticDefinition>(name);

        public IElementReferenceTableColumn AddTaskSequenceReferenceColumn(string name) => AddElementColumn<TaskSequenceDefinition>(name);

        public IElementReferenceTableColumn AddTimerReferenceColumn(string name) => AddElementColumn<TimerElement>(name);

        public IObjectInstanceReferenceTableColumn AddObjectReferenceColumn(string name) => AddColumn(new global::App.Properties.ObjectReferenceProperty(name));

        public IObjectInstanceListReferenceTableColumn AddObjectListReferenceColumn(string name) => AddColumn(new ListProperty(name, global::Dorvetec.ListType.Object));

        public IObjectTypeReferenceTableColumn AddObjectTypeReferenceColumn(string name) => AddColumn(new ObjectTypePropertyDefinition(name));

        public IEntityInstanceReferenceTableColumn AddEntityReferenceColumn(string name) => AddColumn(new ObjectInstanceReferenceProperty(name));

        public INodeInstanceReferenceTableColumn AddNodeReferenceColumn(string name) => AddColumn(new ContainerElement(name));

        public INodeInstanceListReferenceTableColumn AddNodeListReferenceColumn(string name) => AddColumn(new ListProperty(name, global::Dorvetec.ListType.Node));

        public ITransporterInstanceReferenceTableColumn AddTransporterReferenceColumn(string name) => AddColumn(new TransporterPropertyDefinition(name));

        public ITransporterInstanceListReferenceTableColumn AddTransporterListReferenceColumn(string name) => AddColumn(new TransporterListPropertyDefinition(name));

        public ISequenceDestinationTableColumn AddSequenceDestinationColumn(string name) => AddColumn(new SequenceDestinationDefinition(name));

        public IForeignKeyTableColumn AddForeignKeyColumn(string name) => AddColumn(new ForeignKeyProperty(name));

        int IDorvetecCollection<ITableStateColumn>.Count => states.Count;

        ITableStateColumn IDorvetecCollection<ITableStateColumn>.this[int index] => states[index];

        ITableStateColumn INamedDorvetecCollection<ITableStateColumn>.this[string name] => FindState(name);

        IEnumerator<ITableStateColumn> IEnumerable<ITableStateColumn>.GetEnumerator() => states.Cast<ITableStateColumn>().GetEnumerator();

        /// <summary>A discrete state column under the next free "DiscreteState" name.</summary>
        ITableStateColumn IMutableDorvetecCollection<ITableStateColumn>.Create() => AddStateColumn<ITableStateColumn>("DiscreteState", GetUniqueName("DiscreteState"));

        ITableStateColumn INamedMutableDorvetecCollection<ITableStateColumn>.Create(string name) => AddStateColumn<ITableStateColumn>("DiscreteState", name);

        bool IMutableDorvetecCollection<ITableStateColumn>.Remove(ITableStateColumn item) => RemoveState(item as StateVariable2) != null;

        void IMutableDorvetecCollection<ITableStateColumn>.RemoveAt(int index) => RemoveState(states[index]);

        void IMutableDorvetecCollection<ITableStateColumn>.RemoveRange(int index, int count)
        {
            for (int i = 0; i < count; i++)
            {
                RemoveState(states[index]);
            }
        }

        void IMutableDorvetecCollection<ITableStateColumn>.Clear()
        {
            while (states.Count > 0)
            {
                RemoveState(states[states.Count - 1]);
            }
        }

        /// <summary>
        /// A state of the kind the registry holds under the XML name, as the table view's add-state
        /// commands make it, added at the end; the table's state definition (GetStateDefinition) holds it, so the
        /// state knows its table.
        /// </summary>
        private T AddStateColumn<T>(string xmlName, string name) where T : class
        {
            StateVariable2 state = StateVariable2.StateRegistry.First(registration => registration.XmlName == xmlName).Creator(name);
            GetStateDefinition();
            AddState(state);
            return state as T;
        }

        IRealTableStateColumn ITableStateColumns.AddRealColumn(string Name) => AddStateColumn<IRealTableStateColumn>("DiscreteState", Name);

        IIntegerTableStateColumn ITableStateColumns.AddIntegerColumn(string Name) => AddStateColumn<IIntegerTableStateColumn>("IntegerState", Name);

        IBooleanTableStateColumn ITableStateColumns.AddBooleanColumn(string Name) => AddStateColumn<IBooleanTableStateColumn>("BooleanState", Name);

        IDateTimeTableStateColumn ITableStateColumns.AddDateTimeColumn(string Name) => AddStateColumn<IDateTimeTableStateColumn>("DateTimeState", Name);

        IStringTableStateColumn ITableStateColumns.AddStringColumn(string Name) => AddStateColumn<IStringTableStateColumn>("StringState", Name);

        IListTableStateColumn ITableStateColumns.AddListColumn(string Name) => AddStateColumn<IListTableStateColumn>("ListState", Name);

        IForeignKeyTableStateColumn ITableStateColumns.AddForeignKeyColumn(string name) => AddStateColumn<IForeignKeyTableStateColumn>("ForeignKeyState", name);
    }
}
