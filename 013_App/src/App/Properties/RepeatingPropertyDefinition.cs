/*
 * Defines a repeating group property: a definition that holds a set of child definitions and a
 * list of default tuple rows, each row giving values for those children. Default rows are resolved
 * per property group, by walking up from the group's node to the nearest parent that defines rows
 * or explicitly allows none, with this definition's own list as the fallback. The grid items, XML
 * reading and writing, expression evaluation and auto-complete all delegate to the child set or
 * the resolved rows. LoadDefaultValueFrom and RestoreDefaultValue trade a state tuple that can be
 * passed back again to switch between the old and new rows. Removal listeners are kept in a
 * delegate field changed by compare-and-swap loops.
 */
namespace App.Properties {
    /// <summary>
    /// Represents a repeating property definition that contains other definitions. 
    /// </summary>
    [Dorvetec.Containers.PropertyDefinitionName("RepeatingProperty")]
    internal class RepeatingPropertyDefinition : global::App.Model.PropertyDefinition, GalteZa.IRepeatGroupPropertyDefinition, GalteZa.IPropertyDefinition {
        /// <summary>
        /// The collection of child definitions that populate this repeating property.
        /// </summary>
        public global::App.Model.PropertyDefinitionSet ChildDefinitions;
        /// <summary>
        /// This definition's own default rows, used when no group node supplies rows.
        /// </summary>
        private global::App.Bindings.DefaultTupleCollection defaultTuples;
        /// <summary>
        /// Raised by NotifyPropertyRemoved; changed only through the compare-and-swap add and
        /// remove methods below.
        /// </summary>
        private System.EventHandler propertyRemoved;

        /// <summary>
        /// Initializes an instance of <see cref="RepeatingPropertyDefinition"/>.
        /// </summary>
        public RepeatingPropertyDefinition(string name, global::App.Model.PropertyGridContext context) : base(name) {
            // The default row list is created before the child set, and both receive this
            // definition as their owner.
            this.SetDefaultTupleList(new global::App.Bindings.DefaultTupleCollection(this));
            this.ChildDefinitions = new global::App.Model.PropertyDefinitionSet(context, this);
        }

        /// <summary>
        /// The group's child definitions (<see cref="ChildDefinitions"/>), whose owner is the
        /// object definition the group is on.
        /// </summary>
        public global::App.Model.PropertyDefinitionSet RepeatGroup => this.ChildDefinitions;

        /// <summary>
        /// Sets the parent definition object.
        /// </summary>
        public void SetGroupDefinition(global::App.Model.PropertyGridContext context) {
            this.ChildDefinitions.a(context);
        }

        public override global::App.Model.PropertyInstance CreateInstance(global::App.Model.TableRow row) {
            return new RepeatGroup(this, row);
        }

        public override string GetGridObjectClassName() {
            return global::AddInContexts.ResourceStrings.aee();
        }

        public override string GetGridObjectDescription() {
            return global::AddInContexts.ResourceStrings.aeE();
        }

        /// <summary>
        /// Gets the text to display in the button representing this collection.
        /// </summary>
        private string GetButtonText(global::App.Model.PropertyDefinitionSet group) {
            // A null tuple collection counts as zero rows; with three rows, 3 is substituted into
            // the resource format.
            return string.Format(global::AddInContexts.ResourceStrings.aeD(), this.GetTuples(group)?.Count ?? 0);
        }

        public override global::PropertyGrid.GridItemList GetGridPropertyItemList(global::PropertyGrid.GridItemList items, global::App.Model.PropertyGridContext context) {
            var grid_local = this.a(items, context);
            // Without a context, group stays null and every tuple lookup below is made with a null
            // group.
            global::App.Model.PropertyDefinitionSet group = null;
            if (context != null) {
               group = context.GetPropertyGroupDefinition(duy.dvH);
            }

            var category = items.AddCategory(global::AddInContexts.ResourceStrings.df());
            // The button's getter rebuilds the text on each read, its setter does nothing, and its
            // third delegate wraps the rows resolved for this group in a new
            // RepeatGroupRowCollection, so the editor works on that group's rows.
            var ls_collections = new global::PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.aCX(), category, this.GetButtonText(group), this.GetButtonText(group), Dorvetec.PropertyGridFeel.button, global::AddInContexts.ResourceStrings.aCx(), new global::ValueProviders.GridPropertyBase<string>(() => this.GetButtonText(group), (string value) => {}, () => new global::App.Model.RepeatGroupRowCollection(this, this.GetTuples(group))));
            ls_collections.SetDynamic(true);
            // A boolean item nested under the button, bound to UseZeroTuples of the group's rows;
            // the extra predicate is true only while that collection exists and holds no rows.
            var repeating_groups_enabled = new global::PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.acn(), ls_collections, this.GetTuples(group).UseZeroTuples, false, Dorvetec.PropertyGridFeel.list, global::AddInContexts.ResourceStrings.acN(), new global::ValueProviders.GridPropertyBase<bool>(() => this.GetTuples(group).UseZeroTuples, value => this.GetTuples(group).UseZeroTuples = value, null, null, null, () => this.GetTuples(group) != null && this.GetTuples(group).Count == 0, null, null, null));
            repeating_groups_enabled.SetDynamic(true);
            items.Add(repeating_groups_enabled);
            // Locates the item whose HtD text equals the resource string, so the collection button
            // can be placed directly after it rather than at the end of the list.
            var property_index = global::Csv.SequenceHelper.A<global::PropertyGrid.PropertyGridItem>(items, item => item.HtD == global::AddInContexts.ResourceStrings.acA());
            items.Insert(property_index + 1, ls_collections);
            return grid_local;
        }

        public override int IconIndex {
            get {
                return 7;
            }
        }

        public override string Name {
            get {
                return base.Name;
            }

            set {
                base.Name = value;
                using (var iterator = this.ChildDefinitions.a()) {
                    while (iterator.MoveNext()) {
                        // Every child definition is given the new name right after the base name
                        // changes.
                        iterator.Current.p(value);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the containing property definition collection.
        /// </summary>
        protected override void WriteXmlBody(System.Xml.XmlWriter writer, global::Parsing.XmlWriteContext context) {
            // Written in the order base body, child definitions, default rows; ReadXmlBody tries
            // its readers in that same order.
            base.WriteXmlBody(writer, context);
            this.ChildDefinitions.WriteXml(writer, context, null, false);
            this.GetDefaultTupleList().WriteXml(writer, context);
        }

        /// <summary>
        /// Reads the containing property definitions and adds them to the current definition.
        /// </summary>
        protected override bool ReadXmlBody(System.Xml.XmlReader reader, global::AddInContexts.LoadContext context, global::Parsing.INameValidator validator) {
            // Each reader reports whether it consumed the current element; the first that does
            // ends the call, and false lets the caller handle the element.
            if (base.ReadXmlBody(reader, context, validator)) {
                return true;
            }

            if (this.ChildDefinitions.ReadXml(reader, context, null, true)) {
                return true;
            }

            if (this.GetDefaultTupleList().ReadXml(reader, context, this)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the table key of this repeating group for an object run space.
        /// </summary>
        public global::App.Bindings.TableKey EvaluateTuple(global::AutoCompleteProviders.IRunSpaceContext tokenRunSpace, global::App.Facility.ObjectRunSpace objectRunSpace) {
            // Looks up this definition's instance in the run space's definition; if that is not a
            // RepeatGroup, an empty key with both parts null is returned.
            var repeatGroup = objectRunSpace.Definition.dVz[dup] as RepeatGroup;
            if (repeatGroup != null) {
                return repeatGroup.A(tokenRunSpace, objectRunSpace);
            }

            return new global::App.Bindings.TableKey(null, null);
        }

        /// <summary>
        /// Evaluates this repeating group as a number for the given run spaces.
        /// </summary>
        internal double EvaluateNumber(global::AutoCompleteProviders.IRunSpaceContext tokenRunSpace, global::App.Facility.ObjectRunSpace objectRunSpace) {
            // A token run space takes priority: an agent's own table rows are used when the run
            // space belongs to an Agent2, and otherwise the run space's table row references.
            if (tokenRunSpace != null) {
                var agent = tokenRunSpace.AssociatedObjectRunSpace as global::AgentModel.Agent2;
                if (agent != null) {
                    return agent.TableRows.A(this, tokenRunSpace, objectRunSpace);
                }

                return tokenRunSpace.GetTableRowReferences().A(this, tokenRunSpace, objectRunSpace);
            }

            var repeatGroup = objectRunSpace.Definition.dVz[dup] as RepeatGroup;
            if (repeatGroup != null) {
                // The group is evaluated against the parent run space, not the one passed in.
                objectRunSpace = objectRunSpace.ParentObjectRunSpace2;
                return repeatGroup.A(null, objectRunSpace, null);
            }

            // With no token run space and no RepeatGroup instance, the value is 0.
            return 0d;
        }

        public override void GetAutoCompleteChoices(System.Collections.Generic.List<global::App.Memory.AutoCompleteChoice> choices, global::App.Memory.AutoCompleteOptions options, global::App.Facility.FacilityModel facility) {
            // Child names are offered only when the Member10 flag is absent, and only for children
            // visible in the child set; the base choices are always appended afterwards.
            if (!options.HasFlag(global::App.Memory.AutoCompleteOptions.Member10)) {
                using (var iterator = this.ChildDefinitions.a()) {
                    while (iterator.MoveNext()) {
                        var property_local = iterator.Current;
                        if (property_local.GetVisiblitySetting(this.ChildDefinitions)) {
                            var choice = new global::App.Memory.AutoCompleteChoice(property_local.Name, Dorvetec.AutoCompleteChoiceType.Property, 0, property_local.Description, null);
                            choice.A(true);
                            choice.a(true);
                            choices.Add(choice);
                        }
                    }
                }
            }

            base.GetAutoCompleteChoices(choices, options, facility);
        }

        public override global::App.Memory.IAutoCompleteSource GetAutoCompleteObject(string name, global::App.Memory.AutoCompleteOptions options, global::App.Facility.FacilityModel facility) {
            // Lookup goes to the child set only; options and facility are not used.
            return this.ChildDefinitions.A(name, global::App.Bindings.RuleOrigin.Cod);
        }

        public override System.Type NativeObjectType {
            get {
                return typeof(global::App.Model.RowCollection);
            }
        }

        /// <summary>
        /// Applies a method to all containing definitions that are owned by the their child collection.
        /// </summary>
        public void ForEachChild(System.Action<global::App.Model.PropertyDefinition> action) {
            // Children that fail the IsOwnedBy check against the set's dvG are skipped, so action
            // runs only on the rest.
            this.ChildDefinitions.A(delegate (global::App.Model.PropertyDefinition child) {
                if (child.IsOwnedBy(this.ChildDefinitions.dvG)) {
                    action(child);
                }
            });
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal global::App.Bindings.DefaultTupleCollection GetDefaultTupleList() {
            return this.defaultTuples;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetDefaultTupleList(global::App.Bindings.DefaultTupleCollection tuples) {
            this.defaultTuples = tuples;
        }

        /// <summary>
        /// Tells the definition's listeners that its default rows changed (a row added or removed,
        /// or a field value of one set or cleared).
        /// </summary>
        internal void onChange() {
            // Listeners receive "DefaultTuples" as the changed property name.
            this.OnPropertyChanged("DefaultTuples");
        }

        /// <summary>
        /// Renames a child definition's key in every default tuple row.
        /// </summary>
        public void RenameInRows(global::App.Model.PropertyDefinition definition, string oldName, global::App.Model.PropertyDefinitionSet group) {
            // Each item is cast to DefaultTupleRow, so another item type throws
            // InvalidCastException. The new key is read from definition.Name, so the rename must
            // already be applied.
            foreach (object item_local in this.GetTuples(group)) {
                ((global::App.Model.DefaultTupleRow)item_local).RenameKey(oldName, definition.Name);
            }
        }

        /// <summary>
        /// Appends the name and value of this repeating group and its default tuples to the given pending operation.
        /// </summary>
        public void AppendRowsTo(global::App.Model.PropertyDefinitionSet group, global::ValueProviders.PendingOperation operation, string value) {
            // The group's own name and value entry is added before the rows are checked, so it
            // appears even when no rows resolve.
            global::App.Bindings.DefaultTupleCollection tuples = this.ResolveTuples(group);
            if (operation.AddNew() is global::ValueProviders.NameValueProperty property) {
                property.SetPropertyName(this.Name);
                property.PropertyValue = value;
            }

            if (tuples == null) {
                return;
            }

            int index_local = 0;
            // Row values are keyed by the group name with a running index, e.g. a group named
            // "Items" with two rows yields "Items[0]" and "Items[1]" as prefixes.
            foreach (global::App.Model.DefaultTupleRow tuple_local in tuples) {
                foreach (System.Tuple<string, string> item_local in tuple_local.SortedTuples()) {
                    global::App.Model.PropertyInstance.AddInitialValue(operation, $"{string.Empty}{this.Name}[{index_local}]", item_local.Item1, item_local.Item2);
                }

                index_local++;
            }
        }

        /// <summary>
        /// Returns the default tuples of the nearest inherited property group that defines any.
        /// Otherwise, this definitions collection will be returned.
        /// </summary>
        public global::App.Bindings.DefaultTupleCollection ResolveTuples(global::App.Model.PropertyDefinitionSet group) {
            // Same lookup as ResolveTuplesWithOwner, with the owner node discarded.
            return this.ResolveTuplesWithOwner(group, out global::ValueProviders.BagNode owner);
        }

        /// <summary>
        /// Returns the default tuples of the nearest inherited property group that defines any, together with that group.
        /// Otherwise, this definitions collection will be returned.
        /// </summary>
        public global::App.Bindings.DefaultTupleCollection ResolveTuplesWithOwner(global::App.Model.PropertyDefinitionSet group, out global::ValueProviders.BagNode owner) {
            // Walks from the node for this definition and group through GetParent; a node wins if
            // it has rows or has UseZeroTuples set. For example, an empty child node without that
            // flag is skipped for a parent holding two rows. When no node qualifies, owner ends
            // null and the own list is returned.
            owner = this.A(this.dup, group);
            while (owner != null) {
                if (owner.GetDefaultTuples() != null && (owner.GetDefaultTuples().Count > 0 || owner.GetDefaultTuples().UseZeroTuples)) {
                    return owner.GetDefaultTuples();
                }

                owner = owner.GetParent();
            }

            return this.GetDefaultTupleList();
        }

        /// <summary>
        /// Returns the collection of default tuples currently in use.
        /// </summary>
        public global::App.Bindings.DefaultTupleCollection GetTuples(global::App.Model.PropertyDefinitionSet group) {
            // Unlike ResolveTuples, this never walks up to parents: it returns the group node's
            // rows as they are, which can be null, and falls back to the own list only for duy or
            // when no node is found.
            if (object.ReferenceEquals(group, duy)) {
                return this.GetDefaultTupleList();
            }

            var node = this.A(this.dup, group);
            if (node != null) {
                return node.GetDefaultTuples();
            }

            return this.GetDefaultTupleList();
        }

        public override object LoadDefaultValueFrom(global::App.Model.PropertyInstance instance, global::App.Model.PropertyDefinitionSet group) {
            object baseState = base.LoadDefaultValueFrom(instance, group);
            var repeatGroup = instance as RepeatGroup;
            global::App.Model.DefaultTupleRow[] arsource_remap = null;
            global::App.Model.DefaultTupleRow[] tempDefaults = null;
            // One default row is built from each of the instance's TableRow entries through
            // CreateDefaultTuple.
            System.Collections.Generic.IEnumerable<global::App.Model.DefaultTupleRow> loadedTuples = System.Linq.Enumerable.Select(System.Linq.Enumerable.OfType<global::App.Model.TableRow>(repeatGroup.HXN), this.CreateDefaultTuple);
            var defaultTuples = this.GetTuples(group);
            // The group's current rows are kept so RestoreDefaultValue can put them back.
            arsource_remap = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OfType<global::App.Model.DefaultTupleRow>(defaultTuples));
            tempDefaults = System.Linq.Enumerable.ToArray(loadedTuples);
            defaultTuples.Clear();
            foreach (global::App.Model.DefaultTupleRow tuple_local in loadedTuples) {
                defaultTuples.Add(tuple_local);
            }

            bool useZeroTuples = defaultTuples.UseZeroTuples;
            // An instance with no rows still marks the collection as defining rows, so
            // ResolveTuplesWithOwner stops at this node rather than inheriting a parent's rows.
            if (!System.Linq.Enumerable.Any(loadedTuples)) {
                defaultTuples.UseZeroTuples = true;
            }

            // Old rows, new rows, group, base state and the previous UseZeroTuples flag, in the
            // order RestoreDefaultValue reads them.
            return System.Tuple.Create(arsource_remap, tempDefaults, group, baseState, useZeroTuples);
        }

        public override object RestoreDefaultValue(object state) {
            // Any other state, including null, makes the method return null without changing
            // anything.
            var saved = state as System.Tuple<global::App.Model.DefaultTupleRow[], global::App.Model.DefaultTupleRow[], global::App.Model.PropertyDefinitionSet, object, bool>;
            if (saved != null) {
                global::App.Model.DefaultTupleRow[] arsource_remap = saved.Item1;
                global::App.Model.DefaultTupleRow[] tempDefaults = saved.Item2;
                var property_local = saved.Item3;
                object baseState = saved.Item4;
                bool savedUseZeroTuples = saved.Item5;
                var defaultTuples = this.GetTuples(property_local);
                defaultTuples.Clear();
                if (arsource_remap != null) {
                    foreach (global::App.Model.DefaultTupleRow tuple_local in arsource_remap) {
                        defaultTuples.Add(tuple_local);
                    }
                }

                var currentUseZeroTuples = defaultTuples.UseZeroTuples;
                defaultTuples.UseZeroTuples = savedUseZeroTuples;
                baseState = base.RestoreDefaultValue(baseState);
                // The row arrays are swapped and the flag replaced by the one just overwritten, so
                // passing this result back reapplies the rows that were just removed.
                return System.Tuple.Create(tempDefaults, arsource_remap, property_local, baseState, currentUseZeroTuples);
            }

            return null;
        }

        public override void NotifyPropertyRemoved() {
            // RepeatGroupRowCollection relays this through its Deleted event.
            this.propertyRemoved?.Invoke(this, System.EventArgs.Empty);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void AddPropertyRemovedHandler(System.EventHandler handler) {
            // Reads the delegate, combines, and swaps it in only if the field still holds the
            // value read; if another thread changed it meanwhile, the loop retries with the newer
            // value so no handler is lost.
            var current = this.propertyRemoved;
            while (true) {
                var expected = current;
                var combined = (System.EventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.propertyRemoved, combined, expected);
                if (object.ReferenceEquals(current, expected)) {
                    break;
                }
            }
        }

        public void AddPropertyRemoved(System.EventHandler handler) => AddPropertyRemovedHandler(handler);

        /// <summary>The position of this definition in its set, where an object's values hold its group of rows.</summary>
        public int GroupIndex => Index;

        public int GroupId => GroupIndex;

        [System.Runtime.CompilerServices.SpecialName]
        public void RemovePropertyRemovedHandler(System.EventHandler handler) {
            var current = this.propertyRemoved;
            while (true) {
                var expected = current;
                var remaining = (System.EventHandler)System.Delegate.Remove(expected, handler);
                // Same retry loop as the add method; removing a handler that is not present leaves
                // the delegate unchanged.
                current = System.Threading.Interlocked.CompareExchange(ref this.propertyRemoved, remaining, expected);
                if (object.ReferenceEquals(current, expected)) {
                    break;
                }
            }
        }

        public GalteZa.IPropertyDefinitions PropertyDefinitions {
            get {
                return this.ChildDefinitions;
            }
        }

        public GalteZa.IRepeatGroupDefaultTuples GetDefaultTuples(GalteZa.IPropertyDefinitions definitions) {
            // A definitions object that is not a PropertyDefinitionSet becomes a null group for
            // GetTuples.
            return this.GetTuples(definitions as global::App.Model.PropertyDefinitionSet);
        }

        /// <summary>
        ///  Loads default values from a row's property values into a new default tuple.
        /// </summary>
        private global::App.Model.DefaultTupleRow CreateDefaultTuple(global::App.Model.TableRow row) {
            var tuple = new global::App.Model.DefaultTupleRow(this);
            // A pending operation collects each property of the row as name and value pairs, with
            // an empty name prefix.
            var operation = new global::ValueProviders.PendingOperation(null, true, null, null);
            using (var values = row.BY().GetEnumerator()) {
                while (values.MoveNext()) {
                    values.Current.LoadInitialPropertyValue(operation, string.Empty, global::App.Model.PropertyInstance.InitialValueSource.fbK);
                }
            }

            foreach (global::ValueProviders.NameValueProperty item_local in operation.GetValues()) {
                // Each collected pair is copied into the new row under its property name.
                tuple.SetValueFor(item_local.GetPropertyName(), item_local.PropertyValue);
            }

            return tuple;
        }
    }
}
