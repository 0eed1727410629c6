namespace App.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using App.Bindings;
    using PropertyGrid;
    using ValueProviders;

    /// <summary>
    /// The rest of TableRow: the object instance that owns it, its lookups of a value by a test,
    /// which take the lookup's mode and pass it on (a row holds one value per definition, so every
    /// mode looks at the same values), which of its values name a property of the model, its reading
    /// by add-ins (IPropertyReaders: each value is the reader of its property), as an object's
    /// Properties (IProperties: its values by position and by name) and its rows in the property grid.
    /// </summary>
    internal sealed partial class TableRow : GalteZa.IPropertyReaders, GalteZa.IProperties, IGridObject, Parsing.ISearchable, GalteZa.IRow
    {
        GalteZa.IProperties GalteZa.IRow.Properties => this;

        /// <summary>The start of the interval a time-indexed table's row stands for (its table's interval at the row's index).</summary>
        public DateTime TimeIndexedStartTime => (dvn as global::App.Tables.Table2)?.GetIntervalStartTime(dvP) ?? DateTime.MinValue;

        /// <summary>The end of the interval a time-indexed table's row stands for.</summary>
        public DateTime TimeIndexedEndTime => (dvn as global::App.Tables.Table2)?.GetIntervalEndTime(dvP) ?? DateTime.MaxValue;

        GalteZa.IProperty GalteZa.IDorvetecCollection<GalteZa.IProperty>.this[int index] => this[index];

        GalteZa.IProperty GalteZa.INamedDorvetecCollection<GalteZa.IProperty>.this[string name] => this[name];

        IEnumerator<GalteZa.IProperty> IEnumerable<GalteZa.IProperty>.GetEnumerator() => values.Cast<GalteZa.IProperty>().GetEnumerator();

        /// <summary>The initial values the row's values take their settings from (a value's unit among them), or null when it has none.</summary>
        public global::ValueProviders.PendingOperation InitialValues { get; set; }

        /// <summary>The object instance that owns the row, or null when a table or an element owns it.</summary>
        public ObjectInstance Instance => dvn as ObjectInstance;

        /// <summary>The row's values that listen for changes of their parent object.</summary>
        public IEnumerable<global::PropertyGrid.IParentObjectListener> By()
        {
            foreach (PropertyInstance value in values)
            {
                if (value is global::PropertyGrid.IParentObjectListener listener)
                    yield return listener;
            }
        }

        /// <summary>
        /// The unit type the row's unit-type property gives a numeric property or a state: the unit
        /// type of the state a state reference names, or the value of an enum property of unit
        /// types. False when the row's value is neither or names no state.
        /// </summary>
        public bool A(App.Properties.NumericPropertyDefinition property, PropertyDefinition unitTypeProperty, out Dorvetec.DorvetecEnums.UnitType unitType)
        {
            unitType = Dorvetec.DorvetecEnums.UnitType.Unspecified;
            PropertyInstance value = unitTypeProperty == null ? null : GetProperty(unitTypeProperty.Name);
            if (value is App.Facility.StateReference stateReference)
            {
                StateVariable2 state = stateReference.GetStateVariable();
                if (state == null)
                    return false;
                unitType = state.GetUnitTypeForParameter(-1);
                return true;
            }
            if (value is App.Storage.EnumPropertyItem enumValue && enumValue.SelectedEnumValue is Dorvetec.DorvetecEnums.UnitType selected)
            {
                unitType = selected;
                return true;
            }
            return false;
        }

        /// <summary>The first value (in column order) that passes the test, or null when none does.</summary>
        public PropertyInstance A(Predicate<PropertyInstance> match, RuleOrigin origin)
        {
            foreach (PropertyInstance value in values)
            {
                if (match(value))
                    return value;
            }
            return null;
        }

        public PropertyInstance Find(Predicate<PropertyInstance> match, RuleOrigin origin) => A(match, origin);

        /// <summary>
        /// Carries this row's values over to the same-named values of the target row (the one an
        /// object is replaced by): the first count values, which the definitions share, or all of them
        /// when count is -1. A value goes over only onto a property of the same kind
        /// (IsEquivalentForCopyTo), and, when filtered is set, only where filter(source, target) holds.
        /// </summary>
        public void A(TableRow target, int count, bool filtered, Func<PropertyInstance, PropertyInstance, bool> filter)
        {
            int last = count < 0 ? values.Count : Math.Min(count, values.Count);
            for (int i = 0; i < last; i++)
            {
                PropertyInstance source = values[i];
                PropertyInstance destination = target.GetProperty(source.Name);
                if (destination == null || !source.IsEquivalentForCopyTo(destination))
                    continue;
                if (filtered && filter != null && !filter(source, destination))
                    continue;
                destination.SetCultureInvariantStringValue(source.GetCultureInvariantStringValue(), PropertyInstance.ChangeArgs.A());
            }
        }

        /// <summary>Takes back what A carried over: each value of the target row named like one of this row's goes back to its default.</summary>
        public void B(TableRow target)
        {
            foreach (PropertyInstance source in values)
            {
                PropertyInstance destination = target.GetProperty(source.Name);
                if (destination != null)
                    destination.SetCultureInvariantStringValue(destination.GetDefinition().DefaultString, PropertyInstance.ChangeArgs.A());
            }
        }

        /// <summary>
        /// The property of this row that a saved initial value's full name stands for: the name less
        /// its "prefix." part, up to the first dot ("Prop", "Prop.Units", "Prop.Sub"); null when the
        /// row has no such property.
        /// </summary>
        public PropertyInstance b(string name, string prefix)
        {
            string path = name.Substring((prefix?.Length ?? -1) + 1);
            return GetProperty(path.Split('.')[0]);
        }

        /// <summary>Hands a saved initial value to the property its name stands for (see b); false when the row has none.</summary>
        public bool A(ValueProviders.NameValueProperty value, string prefix, ApplyMode mode)
        {
            PropertyInstance property = b(value.GetPropertyName(), prefix);
            if (property == null)
                return false;
            property.ApplyInitialPropertyValue(value, prefix, mode);
            return true;
        }

        public PropertyInstance FindProperty(Predicate<PropertyInstance> match, RuleOrigin origin) => A(match, origin);

        public PropertyInstance GetProperty(Predicate<PropertyInstance> match, RuleOrigin origin) => A(match, origin);

        public PropertyInstance BindToPropertyInstance(Predicate<PropertyInstance> match, RuleOrigin origin) => A(match, origin);

        /// <summary>Whether the named property's value names a property of the model (false when the row has no such property).</summary>
        public bool IsAReferenceProperty(string name) => GetProperty(name)?.IsAReference() ?? false;

        /// <summary>The names of the model's properties that the named property's value may name (none when the row has no such property).</summary>
        public IEnumerable<string> ReferencePropertyChoicesFor(string name)
        {
            PropertyInstance property = GetProperty(name);
            return property == null ? Enumerable.Empty<string>() : property.GetCandidatePropertyReferences().Select(reference => reference.ReferenceName);
        }
    

        /// <summary>The text of the named property's value when it names a property of the model; null otherwise.</summary>
        public string GetReferenceStringValueFor(string name)
        {
            PropertyInstance property = GetProperty(name);
            return property != null && property.IsAReference() ? property.StringValue : null;
        }

        /// <summary>Whether the named property is a multi-line text (false when the row has no such property).</summary>
        public bool IsAMultilineProperty(string name) => GetProperty(name)?.GetDefinition() is global::Targets.TextProperty { IsMultiLine: true };

        /// <summary>The project item the row is found under: its owner's.</summary>
        public string ProjectItemName() => (dvn as Parsing.ISearchable)?.ProjectItemName();

        /// <summary>The name the row is found by: its owner's.</summary>
        public string ItemName() => (dvn as Parsing.ISearchable)?.ItemName();

        public string ItemTypeName() => GetGridObjectClassName();

        /// <summary>A search key of the row is one of its values: its property's name.</summary>
        public string GetNameForKey(object key) => (key as PropertyInstance)?.Name;

        public string GetDisplayNameForKey(object key) => (key as PropertyInstance)?.GetDefinition().GetDisplayName(dvo);

        /// <summary>The text a value is searched by: the value as entered.</summary>
        public string SearchableValueFor(object key) => (key as PropertyInstance)?.HXJ;

        /// <summary>Submits each of the row's values to the search, under the runner.</summary>
        public void SubmitToSearch(Parsing.ISearchSink sink, AddInRegistry.ExperimentRunner runner)
        {
            foreach (PropertyInstance value in values)
                sink.SetSearchItem(this, value, runner);
        }

        GalteZa.IPropertyReader GalteZa.IPropertyReaders.GetProperty(string Name) => GetProperty(Name);

        /// <summary>The row stays with its owner after an add-in has read it; reading holds nothing to release.</summary>
        void IDisposable.Dispose()
        {
        }

        /// <summary>The row is shown under the name of the property it is a row of (its set's name).</summary>
        public string GetGridObjectClassName() => dvo.Name;

        public string GetGridObjectDescription() => Definition?.GetGridObjectDescription();

        /// <summary>The name of the object that owns the row.</summary>
        public string GetGridObjectInstanceName() => (dvn as IGridObject)?.GetGridObjectInstanceName();

        /// <summary>The set's categories, then each value's rows (the values look up their category items in the list).</summary>
        public GridItemList GetGridPropertyItemList(GridItemList initialList, PropertyGridContext propertyBagDefinition)
        {
            foreach (PropertyGroup category in dvo.Categories())
            {
                PropertyGridItem categoryProperty = category.Property() == null ? null : initialList.Find(category.Property().Name);
                initialList.Add(PropertyGridItem.Category(category.Name, category.DisplayName(), categoryProperty, category.Description, category.InitiallyExpanded));
            }
            foreach (PropertyInstance value in values)
                value.AlternateGetGridItemProperties(dvo, initialList);
            return initialList;
        }
    }

    /// <summary>The rows as add-ins see them (IRows): read by position, made and removed.</summary>
    internal partial class RowCollection : GalteZa.IRows
    {
        GalteZa.IRow GalteZa.IDorvetecCollection<GalteZa.IRow>.this[int index] => this[index];

        IEnumerator<GalteZa.IRow> IEnumerable<GalteZa.IRow>.GetEnumerator() => Items.Cast<GalteZa.IRow>().GetEnumerator();

        /// <summary>An add-in's new row is a row of the list at once, as one a grid commits (no pending row a later CancelNew takes out).</summary>
        GalteZa.IRow GalteZa.IMutableDorvetecCollection<GalteZa.IRow>.Create()
        {
            TableRow row = AddNew();
            EndNew(Count - 1);
            return row;
        }

        bool GalteZa.IMutableDorvetecCollection<GalteZa.IRow>.Remove(GalteZa.IRow item) => item is TableRow row && Remove(row);

        public void RemoveRange(int index, int count)
        {
            for (int i = 0; i < count; i++)
                RemoveAt(index);
        }

        /// <summary>The values a grid offers for the named column of a row: those the row's value of that property offers; null when it offers none.</summary>
        public System.Collections.IList GetValuesFor(string propertyName, object row)
        {
            return (row as TableRow)?.GetProperty(propertyName)?.GetListValues();
        }
    }
}
