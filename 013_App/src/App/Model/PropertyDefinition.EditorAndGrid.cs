namespace App.Model
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml;
    using AddInContexts;
    using App.Elements;
    using App.Expressions2;
    using App.Facility;
    using App.Memory;
    using App.Tables;
    using Dorvetec;
    using Engine;
    using Parsing;
    using PropertyGrid;
    using ValueProviders;

    /// <summary>
    /// The rest of PropertyDefinition: what the expression editor and the property grid get from a
    /// definition, reading it with a name check, and the changes of its owner that a kind of
    /// property reacts to (a plain text property reacts to none).
    /// </summary>
    internal partial class PropertyDefinition : IGridObject, ISearchable, IAutoCompleteSource, IParentObjectListener, GalteZa.ITableColumn, IOwnershipCheck, IItemDescriptor
    {
        // The property as the list views show it (an entry of the properties view): its name,
        // category and kind, renamed through its Name.
        public object Item => this;

        string IItemDescriptor.Group => null;

        public int GroupImportance => 0;

        public string Category => CategoryName;

        public int StateIconIndex => 0;

        public System.Drawing.Image Icon => null;

        public string Summary => null;

        public void Rename(string newName)
        {
            Name = newName;
        }

        /// <summary>
        /// A well-formed name that nothing else of its definition (its model's names, else its
        /// set's properties) carries; the same name in another case is the property's own.
        /// </summary>
        public bool CanRenameTo(string newName, ref string failureReason)
        {
            if (!global::Parsing.NameValidator.TryValidateName(newName, ref failureReason))
                return false;
            if (Csv.NameComparer.IsSameName(Name, newName))
                return true;
            return Owner?.Owner != null ? Owner.Owner.IsValidIdentifier(newName, ref failureReason) : Owner == null || Owner.IsValidIdentifier(newName, ref failureReason);
        }

        /// <summary>The project item the property is found under: its model's runner, else its model (a table column's model is its table's).</summary>
        public string ProjectItemName()
        {
            FacilityModel facility = HXD;
            if (facility != null && facility.Runtime != null)
                return facility.Runtime.Name;
            return facility?.Name ?? Owner?.Owner?.Name;
        }

        public string ItemName() => Name;

        /// <summary>Whether the property is shown among the given definitions (GetVisiblitySetting).</summary>
        public bool IsVisibleIn(GalteZa.IPropertyDefinitions definitions) => GetVisiblitySetting(definitions as PropertyDefinitionSet);

        public string ItemTypeName() => GetGridObjectClassName();

        /// <summary>The property is found by its name and its description, as a state definition is.</summary>
        public string GetNameForKey(object key)
        {
            if (key == global::AutoCompleteProviders.SearchKeys.NameKey)
                return "Name";
            if (key == global::AutoCompleteProviders.SearchKeys.DescriptionKey)
                return "Description";
            return null;
        }

        public string GetDisplayNameForKey(object key) => GetNameForKey(key);

        public string SearchableValueFor(object key)
        {
            if (key == global::AutoCompleteProviders.SearchKeys.NameKey)
                return Name;
            if (key == global::AutoCompleteProviders.SearchKeys.DescriptionKey)
                return Description;
            return null;
        }

        /// <summary>Submits the name; the description only for a property the runner's own model defines.</summary>
        public void SubmitToSearch(ISearchSink sink, AddInRegistry.ExperimentRunner runner)
        {
            sink.SetSearchItem(this, global::AutoCompleteProviders.SearchKeys.NameKey, runner);
            if (IsOwnedBy(runner.GetRootContext()))
                sink.SetSearchItem(this, global::AutoCompleteProviders.SearchKeys.DescriptionKey, runner);
        }

        /// <summary>
        /// The table this property is a column of; null for a property that is no table column.
        /// The table's column set sets it when the column is added.
        /// </summary>
        public Table2 HXb { get; internal set; }

        public Table2 ParentTable => HXb;

        /// <summary>The model the property belongs to: its definition set's owner, else its table's model.</summary>
        public FacilityModel HXD => (Owner?.Owner as FacilityModel) ?? HXb?.Parent;

        public FacilityModel ParentModel => HXD;

        public Table2 OwnerTable => HXb;

        /// <summary>Whether this property is a column of a table.</summary>
        public bool ba() => HXb != null;

        /// <summary>
        /// Whether the property belongs to no one definition: its set has no owning definition, so
        /// every definition's expressions may name it.
        /// </summary>
        public bool IsShared() => Owner?.Owner == null;

        /// <summary>
        /// Whether the property's value may name an input parameter: only expression properties can
        /// (the property grid's input-parameter commands take the parameter as the expression).
        /// </summary>
        public bool CanReferenceInputParameter => this is App.Storage.ExpressionPropertyDefinition;

        /// <summary>Whether the property's grid row is shown bold (as ObjectInstance marks its rows with IsBolded()).</summary>
        public bool BZ() => IsBolded();

        /// <summary>Whether the property is shown at all (Visible), before any set's own visibility setting.</summary>
        public bool bC() => Visible;

        /// <summary>The group of properties this one belongs to: its definition set (OwnerGroup).</summary>
        public PropertyDefinitionSet Group => Owner;

        /// <summary>The property's position in its group, which is its value's position in a row of the group.</summary>
        public int GroupIndex => dup;

        /// <summary>
        /// Takes the new name of the repeating property this one is a column of (a rename of the
        /// group): the property is shown under it, by that name.
        /// </summary>
        public void p(string groupName)
        {
            ParentPropertyName = groupName;
        }

        /// <summary>Whether the property's units may be edited in the given set; a definition allows it unless it says otherwise.</summary>
        public virtual bool AreUnitsEditable(PropertyDefinitionSet definitions) => true;

        /// <summary>
        /// The source and destination property lists of a copy, paired so a replaced property's
        /// references can be mapped from the one list onto the other.
        /// </summary>
        public sealed class CopyContext
        {
            public CopyContext(PropertyDefinitionSet source, PropertyDefinitionSet destination)
            {
                Source = source;
                Destination = destination;
            }

            public PropertyDefinitionSet Source { get; }

            public PropertyDefinitionSet Destination { get; }
        }

        /// <summary>Whether this property is the key column of its table (a property of no table is none).</summary>
        public bool bk() => HXb != null && HXb.GetScopeContext().IsKeyColumn(this);

        /// <summary>Whether this column is its table's key (ITableColumn); setting it makes it the key or drops it as the key.</summary>
        public bool IsKey
        {
            get => bk();
            set
            {
                if (value)
                    HXb?.GetScopeContext().SetKeyProperty(this);
                else
                    HXb?.GetScopeContext().ClearKeyProperty(this);
            }
        }

        /// <summary>
        /// Whether the rows of this element or object reference column set the table row reference
        /// of the element or object they name when the run starts (the column's binding flag, which
        /// Table2.PropagateToRunSpace reads).
        /// </summary>
        public bool AutoSetTableRowReference
        {
            get => HXb != null && HXb.GetScopeContext().k(this);
            set
            {
                if (value)
                    HXb?.GetScopeContext().j(this);
                else
                    HXb?.GetScopeContext().K(this);
            }
        }

        /// <summary>The table's settings for this column in the tables, Gantt and target views; null for a property of no table.</summary>
        public GalteZa.ITableColumnPlanningSettings PlanningSettings => HXb?.GetScopeContext().GetColumn(this).PlanningSettings;

        /// <summary>Whether the selected column may be changed (bound, replaced, moved): it is not read-only.</summary>
        public bool CanBeModified() => !IsReadOnly;

        /// <summary>
        /// Whether this property is one of a repeating property's own (its set belongs to that
        /// definition): such a property is no control of its own, and its default units are the
        /// same for every context.
        /// </summary>
        public bool BT() => Owner?.dvg != null;

        /// <summary>Whether the model keeps no name entry for the property (as ba(): a table's column), so a rename moves none.</summary>
        public bool IsBuiltIn() => ba();

        /// <summary>The name the property grid shows for this definition.</summary>
        public string GetGridObjectInstanceName()
        {
            return Name;
        }

        /// <summary>
        /// The bag node the given set keeps for the property at this position (the defaults that
        /// set gives it); null when the set keeps none there.
        /// </summary>
        public BagNode A(int index, PropertyDefinitionSet context)
        {
            if (context == null || index < 0 || index >= context.Bags.Count)
                return null;
            return context.Bags[index];
        }

        /// <summary>Converts values of this kind to and from text.</summary>
        public virtual TypeConverter NativeObjectTypeConverter => TypeDescriptor.GetConverter(NativeObjectType);

        /// <summary>The kind of list a table column of this property holds; null when it is not a list.</summary>
        public virtual ListType? TableColumnListType => null;

        /// <summary>For element references: whether any element may be named, and the definition named elements must be of.</summary>
        public virtual bool ElementReferenceValueIsAnyElement => false;

        public virtual ElementDefinitionBase ElementReferenceValueType => null;

        public ElementDefinitionBase HXE => ElementReferenceValueType;

        /// <summary>The element definition the property's values refer to, as the expression compiler names it.</summary>
        public ElementDefinitionBase ElementDefinition => ElementReferenceValueType;

        /// <summary>The scope an expression continues in after this property's name, when the property declares one; null otherwise.</summary>
        public virtual EvalCursor? ExpressionScope => null;

        /// <summary>For element references: whether a value names one element of a list, picked with an index in brackets.</summary>
        public virtual bool ElementReferenceValueIsIndexed => false;

        /// <summary>Whether the property's values name an element (of its element type, or any element).</summary>
        public bool IsReferenceType() => ElementReferenceValueType != null || ElementReferenceValueIsAnyElement;

        /// <summary>Where the property's values come from when a kind of property takes them from elsewhere; null for its own values.</summary>
        internal virtual IValueSource ValueProvider => null;

        /// <summary>The values the property offers in the given model (its value provider's); null when it takes no values from elsewhere.</summary>
        public System.Collections.IList GetValueList(FacilityModel model) => ValueProvider?.GetValuesUnder(model);

        /// <summary>The values the property offers among the given definitions (under the model they belong to).</summary>
        public string[] a(PropertyDefinitionSet definitions) => ValueProvider?.GetValuesUnder(definitions?.Owner as FacilityModel);

        public string[] a(FacilityModel model) => ValueProvider?.GetValuesUnder(model);

        /// <summary>Adds the completion choices this property offers after its name; a plain value offers none.</summary>
        public virtual void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, FacilityModel model)
        {
        }

        /// <summary>The source of completion choices for what follows the name; null when nothing follows.</summary>
        public virtual IAutoCompleteSource GetAutoCompleteObject(string name, AutoCompleteOptions options, FacilityModel model)
        {
            return null;
        }

        /// <summary>The property-grid row of the definition itself (its name and default value).</summary>
        public virtual PropertyGridItem GetGridItemProperties(PropertyDefinitionSet definitions)
        {
            return new PropertyGridItem(Name, GetCategory(definitions), DefaultString, string.Empty, PropertyGridFeel.edit, GetDisplayName(definitions), GetDescription(definitions, false), this);
        }

        /// <summary>Adds the definition's rows to the grid items of its owner.</summary>
        public virtual GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext owner)
        {
            return a(items, owner);
        }

        /// <summary>The base's rows (what a kind of property adds its own rows to): the definition's own row.</summary>
        public GridItemList a(GridItemList items, PropertyGridContext owner)
        {
            items.Add(GetGridItemProperties(owner?.Bw()));
            return items;
        }

        public GridItemList AddBaseGridItems(GridItemList items, PropertyGridContext owner) => a(items, owner);

        public virtual void CollectReferencedObjects(IReferenceCollector collector)
        {
        }

        /// <summary>Whether the instances want to hear when a property of a related detail table is set; none do by default.</summary>
        public virtual bool InstanceTakesNotifyCousinDetailTablePropertySetToNewValueByUser(PropertyInstance instance)
        {
            return false;
        }

        public virtual bool InstanceTakesNotifyCousinDetailTableRowsChanged(Table2 table)
        {
            return false;
        }

        /// <summary>Refreshes what the definition caches about the things it refers to.</summary>
        public virtual void Refresh(ReferenceKind kind)
        {
        }

        public virtual void UpdateForParentObjectLibraryDefinitionChange(FacilityModel definition, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectListChange(App.Properties.ListDefinition list, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectListTupleChange(App.Properties.ListDefinition list, TableRow row, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectTableChange(Table2 table, ChangeKind change)
        {
        }

        public virtual void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind change)
        {
        }

        // The other changes of the owner, which a plain text property does not react to either.
        void IParentObjectListener.UpdateForParentObjectStateChange(StateVariable2 state, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectEventChange(App.FunctionBases.EventDefinition eventDefinition, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectMemberElementChange(Element element, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectWorkScheduleChange(App.Experimentation.WorkSchedule schedule, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectDayPatternChange(AutoCompleteProviders.DayPattern2 dayPattern, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectLookupTableChange(AutoCompleteProviders.UserFunctionTable lookupTable, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectRateTableChange(AutoCompleteProviders.RateTable rateTable, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectNeuralNetworkModelChange(App.FunctionBases.NeuralNetworkModel model, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectTokenDefinitionChange(App.Tokens.TokenDefinition token, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectTransferPointChange(ExternalNode node, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentObjectInputParameterChange(InputParameter2 parameter, ChangeKind change) { }
        void IParentObjectListener.UpdateForParentElementFunctionHasDuplicateName(string name) { }

        /// <summary>
        /// Reads the definition from its element (the reader is on it): the settings WriteToXml wrote,
        /// then each child element that a kind of property reads; others are skipped.
        /// </summary>
        protected virtual void ReadFromXml(XmlReader reader, LoadContext context, PropertyDefinitionSet definitions, INameValidator validator)
        {
            a(reader, context, definitions, validator);
        }

        /// <summary>The base's read (what a kind of property that reads more calls first).</summary>
        protected void a(XmlReader reader, LoadContext context, PropertyDefinitionSet definitions, INameValidator validator)
        {
            ReadXmlAttributes(reader, context, definitions);
            if (reader.IsEmptyElement)
            {
                reader.Read();
                NotifyPropertyLoaded();
                return;
            }
            int depth = reader.Depth;
            reader.Read();
            while (!reader.EOF && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element && ReadXmlBody(reader, context, validator))
                    continue;
                if (reader.NodeType == XmlNodeType.Element)
                    reader.Skip();
                else
                    reader.Read();
            }
            if (reader.NodeType == XmlNodeType.EndElement)
                reader.Read();
            NotifyPropertyLoaded();
        }

        /// <summary>Reads one child element of the definition; the base has none.</summary>
        protected virtual bool ReadXmlBody(XmlReader reader, LoadContext context, INameValidator validator)
        {
            return false;
        }
    }
}
