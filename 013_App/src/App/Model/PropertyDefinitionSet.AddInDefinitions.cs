namespace App.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using App.Bindings;
    using App.Definitions;
    using App.Elements;
    using App.Facility;
    using App.Inventory;
    using App.Properties;
    using App.Storage;
    using App.Tables;
    using App.Tokens;
    using Dorvetec.DorvetecEnums;
    using Dorvetec.SMX.PropertyDefinitions;
    using GalteZa;
    using Targets;
    using ValueProviders;

    /// <summary>
    /// The rest of PropertyDefinitionSet: the bag nodes it keeps for its properties, by the
    /// properties' positions (the defaults this set gives each property in place of its own),
    /// its lookups by name, the repeating property it belongs to, and the definitions as add-ins
    /// see and add them (IPropertyDefinitions: each Add method adds a definition of its kind).
    /// </summary>
    internal sealed partial class PropertyDefinitionSet : IPropertyDefinitions
    {
        private readonly List<BagNode> bags = new List<BagNode>();

        public List<BagNode> Bags => bags;

        public List<BagNode> dvF => Bags;

        /// <summary>
        /// The group of an owner's properties the set holds (Main unless made for another group):
        /// a context gives the matching set of its own through GetPropertyGroupDefinition(Key).
        /// </summary>
        public global::Dorvetec.PropertyGroupClass Key { get; set; }

        public global::Dorvetec.PropertyGroupClass dvH => Key;

        /// <summary>The repeating property whose rows these definitions are the columns of, or null.</summary>
        public RepeatingPropertyDefinition RepeatingParent => repeatingParent as RepeatingPropertyDefinition;

        /// <summary>Told when one of these definitions is renamed: the repeating property whose rows key their values by the columns' names (null for a definition's own properties).</summary>
        public RepeatingPropertyDefinition Listener => RepeatingParent;

        /// <summary>The property group these definitions make up, by which an object finds its row of them.</summary>
        public global::Dorvetec.PropertyGroupClass GroupName => Key;

        /// <summary>
        /// The definition with this name, or null. Names compare as the model compares them, except
        /// in Exact mode, where the case must match too; in Own mode only a definition this set
        /// owns (not one it shares with another set) is found. Other modes are passed on unused.
        /// </summary>
        public PropertyDefinition FindPropertyDefinition(string name, RuleOrigin origin)
        {
            PropertyDefinition found = this[name];
            if (found == null)
                return null;
            if (origin == RuleOrigin.Exact && !string.Equals(found.Name, name, System.StringComparison.Ordinal))
                return null;
            if (origin == RuleOrigin.Own && !ReferenceEquals(found.Owner, this))
                return null;
            return found;
        }

        public PropertyDefinition A(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);

        /// <summary>
        /// Puts a definition in place of the one at index (a copied list's property replacing its
        /// counterpart); the pair of lists the copy came from and goes to is passed along with it.
        /// </summary>
        public void Replace(int index, PropertyDefinition definition, PropertyDefinition.CopyContext context)
        {
            if (definition == null)
                throw new ArgumentNullException(nameof(definition));
            PropertyDefinition old = this[index];
            if (byName.TryGetValue(definition.Name, out PropertyDefinition other) && !ReferenceEquals(other, old))
                throw new ArgumentException(string.Format("The property '{0}' is already defined.", definition.Name), nameof(definition));
            definitions[index] = definition;
            byName.Remove(old.Name);
            byName[definition.Name] = definition;
            old.Owner = null;
            definition.Owner = this;
            OnChanged(System.ComponentModel.ListChangedType.ItemChanged, index, -1);
        }

        public PropertyDefinition Find(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);

        public PropertyDefinition FindByName(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);

        public PropertyDefinition FindProperty(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);

        public PropertyDefinition GetProperty(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);

        public PropertyDefinition GetOwnProperty(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);
    

        int IDorvetecCollection<IPropertyDefinition>.Count => Count;

        IPropertyDefinition IDorvetecCollection<IPropertyDefinition>.this[int index] => this[index];

        IPropertyDefinition INamedDorvetecCollection<IPropertyDefinition>.this[string name] => this[name];

        IEnumerator<IPropertyDefinition> IEnumerable<IPropertyDefinition>.GetEnumerator()
        {
            foreach (PropertyDefinition definition in definitions)
                yield return definition;
        }

        /// <summary>Adds a definition an add-in asks for and gives it back.</summary>
        private T AddDefinition<T>(T definition) where T : PropertyDefinition
        {
            Add(definition);
            return definition;
        }

        private T AddDefinition<T>(T definition, string defaultString) where T : PropertyDefinition
        {
            definition.DefaultString = defaultString;
            return AddDefinition(definition);
        }

        IPropertyDefinition IPropertyDefinitions.AddStringProperty(string Name, string DefaultValue) => AddDefinition(new TextProperty(Name), DefaultValue);

        IPropertyDefinition IPropertyDefinitions.AddRealProperty(string Name, double DefaultValue) => AddDefinition(new NumericPropertyDefinition(Name, NumericDataType.Real, DefaultValue.ToString(CultureInfo.CurrentCulture)));

        IPropertyDefinition IPropertyDefinitions.AddExpressionProperty(string Name, string DefaultValue) => AddDefinition(new ExpressionPropertyDefinition(Name), DefaultValue);

        IDateTimePropertyDefinition IPropertyDefinitions.AddDateTimeProperty(string Name, DateTime DefaultValue) => AddDefinition(new DateTimePropertyDefinition(Name), DefaultValue.ToString(CultureInfo.CurrentCulture));

        IListReferencePropertyDefinition IPropertyDefinitions.AddListReferenceProperty(string Name) => AddDefinition(new ListPropertyDefinition(Name));

        IRateTableReferencePropertyDefinition IPropertyDefinitions.AddRateTableReferenceProperty(string Name) => AddDefinition(new RateTablePropertyDefinition(Name));

        ITableReferencePropertyDefinition IPropertyDefinitions.AddTableReferenceProperty(string Name) => AddDefinition(new TableProperty(Name));

        IPropertyDefinition IPropertyDefinitions.AddStateProperty(string Name) => AddDefinition(new StateReferenceProperty(Name));

        IScheduleReferencePropertyDefinition IPropertyDefinitions.AddScheduleReferenceProperty(string Name) => AddDefinition(new ScheduleProperty(Name));

        IDayPatternReferencePropertyDefinition IPropertyDefinitions.AddDayPatternReferenceProperty(string Name) => AddDefinition(new DayPatternPropertyDefinition(Name));

        ISelectionRuleReferencePropertyDefinition IPropertyDefinitions.AddSelectionRuleReferenceProperty(string Name) => AddDefinition(new SelectionRulePropertyDefinition(Name));

        /// <summary>The old group call: adds the group and gives back its inner definitions.</summary>
        IPropertyDefinitions IPropertyDefinitions.AddRepeatGroup(string Name, string Description)
        {
            RepeatingPropertyDefinition group = AddDefinition(new RepeatingPropertyDefinition(Name, Owner));
            group.Description = Description;
            return group.PropertyDefinitions;
        }

        IRepeatGroupPropertyDefinition IPropertyDefinitions.AddRepeatGroupProperty(string Name) => AddDefinition(new RepeatingPropertyDefinition(Name, Owner));

        IObjectTypeReferencePropertyDefinition IPropertyDefinitions.AddObjectTypeReferenceProperty(string Name) => AddDefinition(new ObjectTypePropertyDefinition(Name));

        IObjectInstanceReferencePropertyDefinition IPropertyDefinitions.AddObjectInstanceReferenceProperty(string Name) => AddDefinition(new App.Properties.ObjectReferenceProperty(Name));

        IEntityInstanceReferencePropertyDefinition IPropertyDefinitions.AddEntityInstanceReferenceProperty(string Name) => AddDefinition(new ObjectInstanceReferenceProperty(Name));

        ITransporterInstanceReferencePropertyDefinition IPropertyDefinitions.AddTransporterInstanceReferenceProperty(string Name) => AddDefinition(new TransporterPropertyDefinition(Name));

        ITransporterInstanceListReferencePropertyDefinition IPropertyDefinitions.AddTransporterInstanceListReferenceProperty(string Name) => AddDefinition(new TransporterListPropertyDefinition(Name));

        IBooleanPropertyDefinition IPropertyDefinitions.AddBooleanProperty(string Name) => AddDefinition(new BooleanPropertyDefinition(Name));

        ISteeringBehaviorReferencePropertyDefinition IPropertyDefinitions.AddSteeringBehaviorReferenceProperty(string name) => AddDefinition(new TravelSteeringBehaviorPropertyDefinition(name));

        IChangeoverMatrixReferencePropertyDefinition IPropertyDefinitions.AddChangeoverMatrixReferenceProperty(string name) => AddDefinition(new ChangeoverMatrixPropertyDefinition(name));

        ISequenceNumberPropertyDefinition IPropertyDefinitions.AddSequenceNumberProperty(string name) => AddDefinition(new SequenceNumberDefinition(name));

        IColorPropertyDefinition IPropertyDefinitions.AddColorProperty(string Name) => AddDefinition(new ColorProperty(Name));

        IEventReferencePropertyDefinition IPropertyDefinitions.AddEventReferenceProperty(string Name) => AddDefinition(new ElementEventDefinition(Name));

        IEnumPropertyDefinition IPropertyDefinitions.AddEnumProperty(string Name, Type enumType) => AddDefinition(new EnumPropertyDefinition(Name, enumType));

        INodeInstanceReferencePropertyDefinition IPropertyDefinitions.AddNodeInstanceReferenceProperty(string Name) => AddDefinition(new App.Properties.ObjectReferenceProperty(Name, ValidObjectType.Node));

        IObjectInstanceListReferencePropertyDefinition IPropertyDefinitions.AddObjectInstanceListReferenceProperty(string Name) => AddDefinition(new App.Facility.ListProperty(Name, Dorvetec.ListType.Object));

        INodeInstanceListReferencePropertyDefinition IPropertyDefinitions.AddNodeInstanceListReferenceProperty(string Name) => AddDefinition(new App.Facility.ListProperty(Name, Dorvetec.ListType.Node));

        ITaskDependencyPropertyDefinition IPropertyDefinitions.AddTaskDependencyProperty(string name) => AddDefinition(new App.Experimentation.TaskListDefinition(name));

        /// <summary>An element of the kind whose definition has this ID (an add-in's own element kind).</summary>
        IPropertyDefinition IPropertyDefinitions.AddElementProperty(string Name, Guid elementDefinitionID)
        {
            ElementReferenceProperty definition = new ElementReferenceProperty(Name);
            definition.SetElementGuid(elementDefinitionID);
            return AddDefinition(definition);
        }

        /// <summary>True when no property of the set carries the name; otherwise message says which does.</summary>
        public bool IsValidIdentifier(string name, ref string message)
        {
            return global::Parsing.NameValidator.TryValidateUniqueName(name, ref message, candidate => this[candidate]);
        }

        // A value of an object reference property's auto-created object changed (one member per
        // value purpose: symbol, position, orientation, size, vertices, node names); the definition
        // whose properties these are is told, as for every change of the auto-create parameters.
        public void A(App.Properties.ObjectReferenceProperty property, PropertyDefinitionSet set, string previousText, string text, object context) => NotifyAutoCreateParametersChanged(property, set);

        public void a(App.Properties.ObjectReferenceProperty property, PropertyDefinitionSet set, string previousText, string text, object context) => NotifyAutoCreateParametersChanged(property, set);

        public void B(App.Properties.ObjectReferenceProperty property, PropertyDefinitionSet set, string previousText, string text, object context) => NotifyAutoCreateParametersChanged(property, set);

        public void b(App.Properties.ObjectReferenceProperty property, PropertyDefinitionSet set, string previousText, string text, object context) => NotifyAutoCreateParametersChanged(property, set);

        public void C(App.Properties.ObjectReferenceProperty property, PropertyDefinitionSet set, string previousText, string text, object context) => NotifyAutoCreateParametersChanged(property, set);

        public void c(App.Properties.ObjectReferenceProperty property, PropertyDefinitionSet set, string previousText, string text, object context) => NotifyAutoCreateParametersChanged(property, set);

        // The object type of an object reference property changed (its definition resolved anew): A;
        // one of its auto-create parameters changed (symbol, offset, orientation, size, instantiation): a.
        public void A(PropertyDefinitionSet set, App.Properties.ObjectReferenceProperty property) => Owner?.NotifyObjectInstanceObjectTypeChanged(property, set);

        public void a(PropertyDefinitionSet set, App.Properties.ObjectReferenceProperty property) => NotifyAutoCreateParametersChanged(property, set);

        /// <summary>
        /// A numeric property's default unit subtype changed from oldSubType to newSubType for set
        /// (as a derived model passes it on): the subtype set takes the new one where it still holds
        /// the old, so a subtype chosen there is kept.
        /// </summary>
        public void a(NumericPropertyDefinition property, PropertyDefinitionSet set, int oldSubType, int newSubType)
        {
            if (property.GetDefaultUnitSubTypeFor(set) == oldSubType)
                property.SetDefaultUnitSubTypeFor(newSubType, set);
        }

        /// <summary>The object definition whose properties these are (<see cref="Owner"/>), as a repeat group's set names it.</summary>
        public PropertyGridContext ParentObjectDefinition => Owner;

        /// <summary>
        /// A definition's values must be compiled anew (a schedule property's type changed, a list
        /// property's list resolved): the definition whose properties these are is told.
        /// </summary>
        public void a(PropertyDefinition property) => Owner?.NotifyPropertyCompileOptionsChanged(this, property);

        /// <summary>
        /// Puts a definition in at the index and tells the definition whose properties these are,
        /// with the rows' values of it kept when it was taken out (null for a new definition).
        /// </summary>
        public void a(int index, PropertyDefinition definition, Dictionary<TableRow, App.Expressions2.IPropertyStringSource> values)
        {
            Insert(index, definition);
            Owner?.NotifyPropertyInserted(this, definition, index, values);
        }

        /// <summary>
        /// Takes the definition at the index out and tells the definition whose properties these
        /// are, whose handlers keep each row's value of it in values; a definition taken out to be
        /// replaced is told of by the replace notice instead.
        /// </summary>
        public void a(int index, Dictionary<TableRow, App.Expressions2.IPropertyStringSource> values, bool replacing)
        {
            PropertyDefinition definition = this[index];
            RemoveAt(index);
            if (!replacing)
                Owner?.NotifyPropertyRemoved(this, definition, index, values);
        }

        /// <summary>
        /// Puts a definition in place of the one at the index and tells the definition whose
        /// properties these are, with the handler that carries each row's old value to its new one.
        /// </summary>
        public void A(int index, PropertyDefinition replacement, PropertyDefinition.ReplacedValueHandler customPropHandler)
        {
            PropertyDefinition original = this[index];
            Replace(index, replacement, null);
            Owner?.NotifyPropertyReplaced(this, index, original, replacement, customPropHandler);
        }

        /// <summary>
        /// A property's default changed from previousDefault to newDefault for set (as a derived
        /// model passes it on): the set's default takes the new one where it still holds the old,
        /// so a default given there is kept.
        /// </summary>
        public void A(PropertyDefinition property, PropertyDefinitionSet set, string previousDefault, string newDefault)
        {
            if (property.GetDefaultString(set) == previousDefault)
                property.SetLocalDefaultString(newDefault, set);
        }

        // The object type, node or creation state of an object reference property (or the reference
        // type of an element reference property) changed through a restorable grid set (previous and
        // current values): the owning definition is told as for an object type change and an
        // auto-create parameter change (for another kind of property, that its values compile
        // anew); the set's state goes back for the reverse step.
        public object A(PropertyDefinition property, PropertyDefinitionSet set, object previous, object current, object context)
        {
            if (property is App.Properties.ObjectReferenceProperty reference)
            {
                A(set, reference);
                a(set, reference);
            }
            else
            {
                Owner?.NotifyPropertyCompileOptionsChanged(set, property);
            }
            return context;
        }

        private void NotifyAutoCreateParametersChanged(App.Properties.ObjectReferenceProperty property, PropertyDefinitionSet set)
        {
            Owner?.NotifyObjectInstanceAutoCreateParametersChanged(property, set);
        }

        /// <summary>An element reference of the given element kind (the kinds as the App's own steps name them).</summary>
        private IElementReferencePropertyDefinition AddElementReference(string name, Type elementType) => AddDefinition(new ElementReferenceProperty(name, elementType));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddActivityReferenceProperty(string name) => AddElementReference(name, typeof(ActivityElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddBatchLogicReferenceProperty(string name) => AddElementReference(name, typeof(BatchLogicElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddChangeoverLogicReferenceProperty(string name) => AddElementReference(name, typeof(ChangeoverLogic2));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddContainerReferenceProperty(string name) => AddElementReference(name, typeof(Container2));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddCostCenterReferenceProperty(string name) => AddElementReference(name, typeof(CostCenterElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddFailureReferenceProperty(string name) => AddElementReference(name, typeof(FailureElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddInventoryReferenceProperty(string name) => AddElementReference(name, typeof(InventoryElement3));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddMaterialReferenceProperty(string name) => AddElementReference(name, typeof(MaterialElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddMonitorReferenceProperty(string name) => AddElementReference(name, typeof(MonitorElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddNetworkReferenceProperty(string name) => AddElementReference(name, typeof(NetworkElementInstance));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddNeuralNetworkReferenceProperty(string name) => AddElementReference(name, typeof(NeuralNetworkElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddOperationReferenceProperty(string name) => AddElementReference(name, typeof(SeizeElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddOutputStatisticReferenceProperty(string name) => AddElementReference(name, typeof(OutputStatisticElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddProcessReferenceProperty(string name) => AddElementReference(name, typeof(ProcessElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddRegulatorReferenceProperty(string name) => AddElementReference(name, typeof(RegulatorElement2));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddRoutingGroupReferenceProperty(string name) => AddElementReference(name, typeof(RoutingGroupDefinition));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddStateStatisticReferenceProperty(string name) => AddElementReference(name, typeof(StateStatisticElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddStationReferenceProperty(string name) => AddElementReference(name, typeof(StationElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddStorageReferenceProperty(string name) => AddElementReference(name, typeof(StorageElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddTallyStatisticReferenceProperty(string name) => AddElementReference(name, typeof(StatisticElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddTaskSequenceReferenceProperty(string name) => AddElementReference(name, typeof(TaskSequenceElement));

        IElementReferencePropertyDefinition IPropertyDefinitions.AddTimerReferenceProperty(string name) => AddElementReference(name, typeof(TimerInstance));

        /// <summary>The element the definitions of a set are written in.</summary>
        private const string DefinitionsElementName = "Properties";

        /// <summary>
        /// The kinds of definition by the element name each saves itself under (their XmlTypeName):
        /// a real or an integer number, a reference to an element or to a network; "Property", the
        /// name the other kinds keep, reads back as an expression.
        /// </summary>
        private static readonly Dictionary<string, Func<string, PropertyDefinition>> DefinitionCreators = new Dictionary<string, Func<string, PropertyDefinition>>
        {
            { "RealProperty", name => new NumericPropertyDefinition(name, NumericDataType.Real) },
            { "IntegerProperty", name => new NumericPropertyDefinition(name, NumericDataType.Integer) },
            { "ElementProperty", name => new ElementReferenceProperty(name) },
            { "NetworkProperty", name => new ElementReferenceProperty(name, typeof(NetworkElementInstance)) },
            { "Property", name => new ExpressionPropertyDefinition(name) },
        };

        /// <summary>The other kinds by the name each is registered under (PropertyDefinitionName), which is also the element it saves itself under.</summary>
        private static readonly Lazy<Dictionary<string, Type>> RegisteredKinds = new Lazy<Dictionary<string, Type>>(() => typeof(PropertyDefinition).Assembly.GetTypes()
            .Where(type => typeof(PropertyDefinition).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(new[] { typeof(string) }) != null)
            .Select(type => new { type, attribute = (Dorvetec.Containers.PropertyDefinitionNameAttribute)Attribute.GetCustomAttribute(type, typeof(Dorvetec.Containers.PropertyDefinitionNameAttribute), false) })
            .Where(kind => kind.attribute != null)
            .GroupBy(kind => kind.attribute.Name)
            .ToDictionary(kinds => kinds.Key, kinds => kinds.First().type));

        /// <summary>
        /// Writes the definitions the filter lets through (all without one), each as its kind saves
        /// itself, inside one element; nothing at all when none passes. True when some were written.
        /// </summary>
        public bool WriteXml(System.Xml.XmlWriter writer, Parsing.XmlWriteContext context, Func<PropertyDefinition, bool> filter, bool allDefinitions)
        {
            List<PropertyDefinition> written = definitions.FindAll(definition => filter == null || filter(definition));
            if (written.Count == 0)
                return false;
            writer.WriteStartElement(DefinitionsElementName);
            foreach (PropertyDefinition definition in written)
                definition.WriteToXml(writer, context, this);
            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Reads definitions WriteXml wrote (the reader is on their element) into the set, after
        /// those it holds: each is made as the kind its element names (an element of no known kind
        /// is passed over), under its saved name or, when the set holds that name, a unique variant
        /// of it; the owner is told of each one added. False when the reader is on another element.
        /// </summary>
        public bool ReadXml(System.Xml.XmlReader reader, AddInContexts.LoadContext context, global::PropertyGrid.IParentObjectListener owner, bool childDefinitions)
        {
            return Parsing.XmlHelper.ReadElement(reader, DefinitionsElementName, null, element =>
            {
                Func<string, PropertyDefinition> create;
                Type kind;
                string name = element.GetAttribute("Name");
                if (!DefinitionCreators.TryGetValue(element.Name, out create) && RegisteredKinds.Value.TryGetValue(element.Name, out kind))
                    create = unique => (PropertyDefinition)Activator.CreateInstance(kind, unique);
                if (string.IsNullOrEmpty(name) || create == null)
                    return false;
                PropertyDefinition definition = create(this[name] == null ? name : GetUniqueName(name));
                Add(definition);
                definition.ReadSettingsFromXml(element, context, this);
                owner?.UpdateForParentObjectPropertyChange(definition, global::PropertyGrid.ChangeKind.Added);
                return true;
            });
        }
    }
}
