/*
 * Supports repeat groups in three parts. DefaultTupleRow stores one default row as string values
 * keyed by field name, shows it in the property grid and reads and writes it as XML; numeric
 * fields with a fixed unit type also get a units item. DefaultTupleCollection holds those rows, a
 * UseZeroTuples flag and their XML wrapper; SetValueFor and the collection's insert and remove
 * both call the definition's onChange. ResolvedSlot pairs a property instance with a resolver for
 * a table or a repeat group; most of its evaluation methods open a fence through BeginResolve,
 * evaluate inside a using block and release the fence when the call ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using GalteZa;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using AddInContexts;
using App.Collections;
using App.Containers;
using App.Definitions;
using App.Elements;
using App.Experimentation;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using App.Storage;
using App.Tables;
using AutoCompleteProviders;
using Constraints;
using Csv;
using Parsing;
using PropertyGrid;
using StepDefinitions;
using ValueProviders;
using App.Validation;
using ChangeoverMatrix2 = ValueProviders.ChangeoverMatrix2;

// ReSharper disable once CheckNamespace
namespace App.Model
{
    /// <summary>
    /// Contains a field value for each field in an repeat group.
    /// </summary>
    internal class DefaultTupleRow : IGridObject, IRepeatGroupDefaultTuple
    {
        /// <summary>
        /// Owning definition; it supplies ChildDefinitions for the grid and receives onChange after
        /// each SetValueFor.
        /// </summary>
        private readonly RepeatingPropertyDefinition repeatGroup;
        private const string DefaultTupleXmlName = "DefaultTuple";
        private const string DefaultTupleEntryXmlName = "DefaultTupleEntry";

        /// <summary>
        /// Default tuple value cells keyed by property name.
        /// </summary>
        private readonly Dictionary<string, string> defaultTuple = new Dictionary<string, string>();

        /// <summary>
        /// Constructs a default tuple that uses the given field definition.
        /// No fields have their initial values set when this is constructed.
        /// </summary>
        public DefaultTupleRow(RepeatingPropertyDefinition repeatGroupDefinition)
        {
            repeatGroup = repeatGroupDefinition;
        }

        /// <summary>
        /// Constructs a default tuple that uses the given field definition
        /// but copies the field values from the other default constructor.
        /// </summary>
        public DefaultTupleRow(RepeatingPropertyDefinition repeatGroupDefinition, DefaultTupleRow otherDefaultTuple)
            : this(repeatGroupDefinition)
        {
            // Entries are copied one by one, so the new row gets its own dictionary and later
            // edits to either row do not affect the other.
            foreach (KeyValuePair<string, string> entry in otherDefaultTuple.defaultTuple)
            {
                defaultTuple[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// A null value removes the field, so reads fall back to the property's default; any other
        /// value, including an empty string, is stored. onChange fires in both cases, even when
        /// nothing changed.
        /// </summary>
        public void SetValueFor(string fieldName, string value)
        {
            if (value == null)
            {
                defaultTuple.Remove(fieldName);
            }
            else
            {
                defaultTuple[fieldName] = value;
            }
            repeatGroup.onChange();
        }

        /// <summary>
        /// Returns null when the field has no stored value; the grid getters then use the
        /// definition's default string.
        /// </summary>
        public string GetValueFor(string fieldName)
        {
            string value;
            defaultTuple.TryGetValue(fieldName, out value);
            return value;
        }

        public IEnumerable<Tuple<string, string>> SortedTuples()
        {
            // Ordered by field name, so the output does not depend on dictionary order.
            return defaultTuple.OrderBy(kv => kv.Key).Select(kv => Tuple.Create(kv.Key, kv.Value));
        }

        public bool HasValues()
        {
            return defaultTuple.Count > 0;
        }

        /// <summary>
        /// Moves a value to a new key, overwriting any value already under newKey; does nothing
        /// when oldKey is absent, and does not call onChange.
        /// </summary>
        public void RenameKey(string oldKey, string newKey)
        {
            string value;
            if (defaultTuple.TryGetValue(oldKey, out value))
            {
                defaultTuple.Remove(oldKey);
                defaultTuple[newKey] = value;
            }
        }

        /// <summary>
        /// An empty row writes nothing, so an all-default row leaves no DefaultTuple element;
        /// entries are written in dictionary order.
        /// </summary>
        public void WriteXml(XmlWriter xwrtr, XmlWriteContext writeContext)
        {
            if (defaultTuple.Count > 0)
            {
                xwrtr.WriteStartElement(DefaultTupleXmlName);
                foreach (KeyValuePair<string, string> entry in defaultTuple)
                {
                    xwrtr.WriteStartElement(DefaultTupleEntryXmlName);
                    XmlHelper.Write(xwrtr, "Name", entry.Key);
                    XmlHelper.Write(xwrtr, "Value", entry.Value);
                    xwrtr.WriteEndElement();
                }
                xwrtr.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads one DefaultTupleEntry; an entry without Name or Value is skipped but still reports
        /// success, so reading goes on. A repeated name keeps the last value read.
        /// </summary>
        private bool ReadRow(XmlReader xrdr)
        {
            string name = null;
            string value = null;
            bool success = XmlHelper.Read(xrdr, DefaultTupleEntryXmlName,
                                          xr =>
                                              {
                                                  XmlHelper.Read(xr, "Name", n => name = n);
                                                  XmlHelper.Read(xr, "Value", v => value = v);
                                              }, null);
            if (success && name != null && value != null)
            {
                defaultTuple[name] = value;
            }
            return success;
        }

        /// <summary>
        /// Each child element of DefaultTuple is handed to ReadRow; the result is whatever
        /// XmlHelper.Read returns.
        /// </summary>
        public bool ReadXml(XmlReader xrdr, LoadContext loadContext)
        {
            return XmlHelper.Read(xrdr, DefaultTupleXmlName, null, xr => ReadRow(xr));
        }

        /// <summary>
        /// Returns null unless the reader is on a DefaultTuple element and a definition is given;
        /// the collection loader relies on this to tell rows from other elements.
        /// </summary>
        public static DefaultTupleRow Load(XmlReader xrdr, LoadContext loadContext, RepeatingPropertyDefinition rgDef)
        {
            if (xrdr.Name == DefaultTupleXmlName && rgDef != null)
            {
                var defaultTuple = new DefaultTupleRow(rgDef);
                defaultTuple.ReadXml(xrdr, loadContext);
                return defaultTuple;
            }
            return null;
        }

        public string GetGridObjectClassName()
        {
            return "Default Tuple Row";
        }

        public string GetGridObjectDescription()
        {
            return "A single default row of value for a repeat group";
        }

        public string GetGridObjectInstanceName()
        {
            return "Default Tuple Row";
        }

        /// <summary>
        /// Suffix that makes the key holding a field's chosen unit in the same dictionary; e.g.
        /// field Speed keeps its unit under Speed.Units.
        /// </summary>
        const string GridDisplayStringsUnitString = ".Units";

        /// <summary>
        /// Enum properties get a drop-down list fed by their values, and other properties a plain
        /// edit box; numeric properties with a fixed unit type also get a units item placed under
        /// the main item.
        /// </summary>
        private PropertyGridItem[] getGridPropertyItemListEdit(PropertyDefinition dorvetecProp, PropertyDefinitionSet context)
        {
            var listProp = dorvetecProp as EnumPropertyDefinition;
            if (listProp != null)
            {
                var valueProvider = new EnumValueProvider(listProp);
                var prop = new PropertyGridItem(
                    dorvetecProp.Name,
                    dorvetecProp.GetCategory(context),
                    GetValueFor(dorvetecProp.Name) ?? dorvetecProp.GetDefaultString(context),
                    dorvetecProp.GetDefaultString(context),
                    PropertyGridFeel.editlist,
                    dorvetecProp.GetDisplayName(context),
                    dorvetecProp.GetDescription(context, false),
                    new GridPropertyBase<string>(() => GetValueFor(dorvetecProp.Name) ?? dorvetecProp.GetDefaultString(context),
                                                   v => {
                                                           // Entering the default string stores null instead,
                                                           // so the field keeps showing the default even if
                                                           // that default changes later; e.g. default 5 and
                                                           // input 5 remove the entry.
                                                           string defValue = dorvetecProp.GetDefaultString(context);
                                                           if (v != null && v == defValue)
                                                               v = null;
                                                           SetValueFor(dorvetecProp.Name, v);
                                                        },
                                                   () => valueProvider.GetValuesUnder(null)));
                return new[] { prop };
            }
            else
            {
                var prop = new PropertyGridItem(
                    dorvetecProp.Name,
                    dorvetecProp.GetCategory(context),
                    GetValueFor(dorvetecProp.Name) ?? dorvetecProp.GetDefaultString(context),
                    dorvetecProp.GetDefaultString(context),
                    PropertyGridFeel.edit,
                    dorvetecProp.GetDisplayName(context),
                    dorvetecProp.GetDescription(context, false),
                    new GridPropertyBase<string>(() => GetValueFor(dorvetecProp.Name) ?? dorvetecProp.GetDefaultString(context),
                                                   v => {
                                                           // Same rule as the list editor: a value equal to the
                                                           // default is cleared rather than stored.
                                                           string defValue = dorvetecProp.GetDefaultString(context);
                                                           if (v != null && v == defValue)
                                                               v = null;
                                                           SetValueFor(dorvetecProp.Name, v);
                                                        }));

                PropertyGridItem unitProp = null;
                var number = dorvetecProp as NumericPropertyDefinition;
                // Unspecified and PropertyReferenced unit types get no units item.
                if (number != null && number.GetUnitType() != NumericPropertyDefinition.NumericPropertyUnitType.Unspecified
                    && number.GetUnitType() != NumericPropertyDefinition.NumericPropertyUnitType.PropertyReferenced)
                {
                    UnitType unitType = number.GetUnitTypeEnum();
                    // The units item shows the stored unit string or, when none is stored, the
                    // definition's default unit subtype for this unit type.
                    unitProp = new PropertyGridItem(ResourceStrings.GridUnitPropertyDisplayName(),
                                                    prop,
                                                    GetValueFor(dorvetecProp.Name + GridDisplayStringsUnitString) ??
                                                    UnitConverter.UnitTypeStrings(unitType, number.GetDefaultUnitSubTypeFor(context)),
                                                    UnitConverter.UnitTypeStrings(unitType, number.GetDefaultUnitSubTypeFor(context)),
                                                    PropertyGridFeel.list,
                                                    ResourceStrings.GridUnitPropertyDescription(),
                                                    new GridPropertyBase<string>(() =>  GetValueFor(dorvetecProp.Name + GridDisplayStringsUnitString),
                                                                                   v => { 
                                                                                           // Choosing the default unit clears the stored unit;
                                                                                           // the property's own onChange is raised after the
                                                                                           // definition's.
                                                                                           if (v != null && v == UnitConverter.UnitTypeStrings(unitType, number.GetDefaultUnitSubTypeFor(context)))
                                                                                               v = null;
                                                                                           SetValueFor(dorvetecProp.Name + GridDisplayStringsUnitString, v);
                                                                                           dorvetecProp.onChange();
                                                                                        },
                                                                                   null,
                                                                                   () =>  UnitConverter.UnitTypeStrings(unitType, null, UnitConverter.UnitListKind.All)));
                }

                if (unitProp != null)
                    return new[]{prop, unitProp};
                else
                    return new[]{prop};
            }
        }

        /// <summary>
        /// Category items are added first, so the property items added afterwards can find their
        /// category by name; then the items of each child property are added.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext gridContext)
        {
            // Add all the base categories with their expanded states set
            foreach (PropertyGroup cat in repeatGroup.ChildDefinitions.Categories())
            {
                PropertyGridItem prop = null;
                if (cat.Property() != null)
                     prop = items.Find(cat.Property().Name);
                items.Add(PropertyGridItem.Category(cat.Name, cat.DisplayName(), prop, cat.Description, cat.InitiallyExpanded));
            }

            // Go through the child definitions and create all
            // the grid items they describe as well
            foreach (var dorvetecProp in repeatGroup.ChildDefinitions.Properties())
            {
                var myProps = getGridPropertyItemListEdit(dorvetecProp, repeatGroup.ChildDefinitions);
                foreach (var myProp in myProps)
                {
                    if (myProp == null) continue;
                
                    // Items of a property that has a parent property go under the grid item whose
                    // Cmf equals the parent's name; the units item follows the same rule.
                    if (dorvetecProp.ParentProperty != null)
                    {
                        myProp.SetCategory( items.Find(delegate(PropertyGridItem gpi) { return gpi.Cmf == dorvetecProp.ParentProperty.Name; }) );
                    }
                    else
                    {
                        if (myProp.myCategory != null)
                            myProp.SetCategory(items.Find(myProp.myCategory));

                        // only primary properties have headers. Sub-properties (units)
                        // are directly below - they shouldn't be collapsible.
                        myProp.SetHeader(myProp.GetParent() != null);
                    }

                    // Expanded and bolded states come from the definition for each item, the units
                    // item included.
                    myProp.SetExpandedState(dorvetecProp.Expanded);
                    myProp.SetBoldedState(dorvetecProp.IsBolded());
                    items.Add(myProp);
                }
            }

            return items;
        }

        public override string ToString()
        {
            // For example, entries b='2' and a='1' give "a: '1'; b: '2'".
            if (defaultTuple.Count == 0) return "[All default]";
            return string.Join("; ", defaultTuple.OrderBy(kv => kv.Key).Select(kv => kv.Key + ": '" + kv.Value + "'"));
        }
    }
}

namespace App.Bindings
{
    /// <summary>
    /// Container for a collection of default tuples. This is similar to the repeating property definition, but
    /// is a IRepeatGroupDefaultTuples instead.
    /// </summary>
    internal class DefaultTupleCollection : Collection<DefaultTupleRow>, IRepeatGroupDefaultTuples
    {
        /// <summary>
        /// Notified through onChange on insert and remove, and given to each row that Create makes.
        /// </summary>
        private readonly RepeatingPropertyDefinition repeatGroup;
        private const string DefaultTuplesXmlName = "DefaultTuples";

        public DefaultTupleCollection(RepeatingPropertyDefinition repeatGroupDefinition)
        {
            repeatGroup = repeatGroupDefinition;
        }

        public void WriteXml(XmlWriter xwrtr, XmlWriteContext writeContext)
        {
            // An empty collection is still written when UseZeroTuples is set, so the flag survives
            // saving and loading.
            if (Count > 0 || UseZeroTuples)
            {
                xwrtr.WriteStartElement(DefaultTuplesXmlName);
                XmlHelper.Write(xwrtr, "UseZeroTuplesWhenInstantiating", UseZeroTuples);
                foreach (var defTuple in this)
                    defTuple.WriteXml(xwrtr, writeContext);
                xwrtr.WriteEndElement();
            }
        }

        public bool ReadXml(XmlReader xrdr, LoadContext loadContext, RepeatingPropertyDefinition rgDef)
        {
            // The first callback reads the UseZeroTuplesWhenInstantiating flag; the second
            // receives each child element and adds it when it loads as a DefaultTuple row,
            // returning false otherwise.
            return XmlHelper.Read(xrdr, DefaultTuplesXmlName,
                                   xr =>
                                   {
                                       XmlHelper.Read(xrdr, "UseZeroTuplesWhenInstantiating", v => UseZeroTuples = v);
                                   },
                                   xr => {
                                      DefaultTupleRow defTuple = DefaultTupleRow.Load(xr, loadContext, rgDef);
                                       if (defTuple != null)
                                       {
                                           // Add goes through InsertItem, so loading also raises
                                           // onChange once for each row.
                                           Add(defTuple);
                                           return true;
                                       }
                                       return false;
                                   }
                            );
        }

        /// <summary>
        /// Returns null unless the reader is on a DefaultTuples element.
        /// </summary>
        public static DefaultTupleCollection Load(XmlReader xrdr, LoadContext loadContext, RepeatingPropertyDefinition rgDef)
        {
            if (xrdr.Name == DefaultTuplesXmlName)
            {
                var repeatGroup = new DefaultTupleCollection(rgDef);
                repeatGroup.ReadXml(xrdr, loadContext, rgDef);
                return repeatGroup;
            }
            return null;
        }

        public bool UseZeroTuples { get; set; }

        #region IRepeatGroupDefaultTuples Members

        /// <summary>
        /// Explicit interface members expose the rows typed as IRepeatGroupDefaultTuple.
        /// </summary>
        IRepeatGroupDefaultTuple IDorvetecCollection<IRepeatGroupDefaultTuple>.this[int index]
        {
            get { return this[index]; }
        }

        IEnumerator<IRepeatGroupDefaultTuple> IEnumerable<IRepeatGroupDefaultTuple>.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The new row is empty and bound to this collection's definition; appending it raises
        /// onChange.
        /// </summary>
        public IRepeatGroupDefaultTuple Create()
        {
            var defTuple = new DefaultTupleRow(repeatGroup);
            Add(defTuple);
            return defTuple;
        }

        public bool Remove(IRepeatGroupDefaultTuple defaultTuple)
        {
            // Any tuple that is not a DefaultTupleRow becomes null after the cast, is not found,
            // and gives false.
            return base.Remove(defaultTuple as DefaultTupleRow);
        }

        /// <summary>
        /// Add and Insert both come here, so each raises onChange after the row is in place.
        /// </summary>
        protected override void InsertItem(int index, DefaultTupleRow item)
        {
            base.InsertItem(index, item);
            repeatGroup.onChange();
        }

        /// <summary>
        /// Remove, RemoveAt and RemoveRange come here, and each single removal raises onChange.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            repeatGroup.onChange();
        }

        /// <summary>
        /// Removes at the same position again and again because later rows shift down; e.g. index 2
        /// and count 3 remove the rows that were at 2, 3 and 4, raising onChange three times.
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            for (int i = 0; i < count; ++i)
                RemoveAt(index);
        }

        #endregion
    }

    #region Repeat Group Resolution Support Classes

    /// <summary>
    /// Pairs a property instance with the resolver that selects the table row or repeat group
    /// entry it is evaluated against. Each evaluation opens a fence for the duration of the call.
    /// </summary>
    internal struct ResolvedSlot<T> where T : PropertyInstance
    {
        /// <summary>
        /// Holds an ExpressionResolver, a SimpleResolver or null, and BeginResolve tells them apart
        /// with 'as'.
        /// </summary>
        private readonly Object reso;
        private readonly T element;

        /// <summary>
        /// Default value: no element and no resolver, so HasValue is false.
        /// </summary>
        public static readonly ResolvedSlot<T> Empty;

        #region Constructors

        /// <summary>
        /// A slot without a resolver evaluates its element without opening a fence.
        /// </summary>
        public ResolvedSlot(T e)
        {
            element = e;
            reso = null;
        }

        /// <summary>
        /// A table takes priority over a repeat group: when both are given, only the
        /// ExpressionResolver is made; when neither is given, the slot has no resolver.
        /// </summary>
        public ResolvedSlot(T e, Table2 table, RepeatGroup repeatGroup, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, FenceSpec spec, FencePool fencePool, string elementName)
        {
            element = e;
            reso = null;
            if (table != null)
            {
                reso = new ExpressionResolver(table, objectRunSpace, elementRunSpace, spec, fencePool, elementName);
                return;
            }
            if (repeatGroup != null)
            {
                reso = new SimpleResolver(repeatGroup, objectRunSpace, spec, fencePool);
            }
        }

        #endregion Constructors

        #region Operators / methods
        
        public bool HasValue() { return element != null; }
        public PropertyInstance GetValue() { return element; }
        /// <summary>
        /// Null unless the slot resolves through a table.
        /// </summary>
        public Table2 GetTarget() { return (reso as ExpressionResolver)?.GetTarget(); }

        public PropertyInstance.PropertyValue Evaluate(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            // The run-project random-number flag is read from the object run space's context,
            // reached through a cast to ElementRunSpace, and is false when there is no object run
            // space.
            return Evaluate(tokenRunSpace, objectRunSpace, null, objectRunSpace != null ? ((ElementRunSpace)objectRunSpace).GetRunSpaceContext().UsesRunProjectRng() : false, execIndex);
        }

        public PropertyInstance.PropertyValue Evaluate(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, int execIndex)
        {
            return Evaluate(tokenRunSpace, objectRunSpace, elementRunSpace, objectRunSpace != null ? ((ElementRunSpace)objectRunSpace).GetRunSpaceContext().UsesRunProjectRng() : false, execIndex);
        }

        public PropertyInstance.PropertyValue Evaluate(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, ConstraintFilter filter, int execIndex)
        {
            return Evaluate(tokenRunSpace, objectRunSpace, elementRunSpace, filter, objectRunSpace != null ? ((ElementRunSpace)objectRunSpace).GetRunSpaceContext().UsesRunProjectRng() : false, execIndex);
        }

        /// <summary>
        /// Passes ConstraintFilter.None as the filter.
        /// </summary>
        public PropertyInstance.PropertyValue Evaluate(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, bool usesRunProjectRng, int execIndex)
        {
            return Evaluate(tokenRunSpace, objectRunSpace, elementRunSpace, ConstraintFilter.None, usesRunProjectRng, execIndex);
        }

        /// <summary>
        /// Rents a fence from whichever resolver the slot holds and returns it for the caller to
        /// dispose; fence text is reported as an error on the element, but the fence is still
        /// returned. Returns null when there is no resolver, which a using block accepts.
        /// </summary>
        public IDisposable BeginResolve(IRunSpaceContext tokenRunSpace, ElementRunSpace elementRunSpace)
        {
            var expressionResolver = reso as ExpressionResolver;
            if (expressionResolver != null)
            {
                RowFence fence = expressionResolver.Resolve(tokenRunSpace);
                if (fence.Text != null)
                {
                    // Errors are reported against the token run space's parent object run space,
                    // not against the object run space given to the evaluating method.
                    element.ReportError(fence.Text, tokenRunSpace, tokenRunSpace.ParentObjectRunSpace, elementRunSpace);
                }
                return fence;
            }
            var simpleResolver = reso as SimpleResolver;
            if (simpleResolver != null)
            {
                RowFence fence = simpleResolver.Resolve(tokenRunSpace);
                if (fence.Text != null)
                {
                    element.ReportError(fence.Text, tokenRunSpace, tokenRunSpace.ParentObjectRunSpace, elementRunSpace);
                }
                return fence;
            }
            return null;
        }

        /// <summary>
        /// The fence stays open while GetFirst runs and is disposed when the using block ends, even
        /// if GetFirst throws.
        /// </summary>
        public PropertyInstance.PropertyValue Evaluate(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, ConstraintFilter filter, bool usesRunProjectRng, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, elementRunSpace))
            {
                return element.GetFirst(tokenRunSpace, objectRunSpace, elementRunSpace, filter, usesRunProjectRng, execIndex);
            }
        }

        public DateTime? EvaluateDate(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, elementRunSpace))
            {
                return ((object)element as ITimeProperty).DateTimeAdd(tokenRunSpace, objectRunSpace, elementRunSpace, execIndex);
            }
        }

        /// <summary>
        /// The fence is opened with no element run space, so any fence error is reported without
        /// one; the single-purpose resolvers below do the same.
        /// </summary>
        public ElementRunSpace ResolveElement(IRunSpaceContext tokenRunSpace, ObjectRunSpace objRunSpace, int execIndex)
        {
            using(BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as ObjectReferenceProperty).FindRunSpace(tokenRunSpace, objRunSpace, execIndex, null);
            }
        }

        public ElementEvent ResolveRecord(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as EventNameProperty).GetEvent(tokenRunSpace, objectRunSpace, execIndex);
            }
        }

        public Marker ResolveItem(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as MarkerProperty)?.GetMarker(tokenRunSpace, objectRunSpace, execIndex);
            }
        }

        public bool TestCondition(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            return TestConditionWith(tokenRunSpace, objectRunSpace, ConstraintFilter.None, execIndex);
        }

        public bool TestConditionWith(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ConstraintFilter filter, int execIndex)
        {
            // The condition holds when the property is given: the value it stands for in the run
            // (references followed) has text.
            return !string.IsNullOrWhiteSpace(GetElementAt(tokenRunSpace, objectRunSpace, execIndex)?.HXJ);
        }

        public string EvaluateText(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace)
        {
            // Uses execIndex -1, includes units and asks for a formatted, not raw, value.
            return EvaluateText(tokenRunSpace, objectRunSpace, -1, true, false);
        }

        public string EvaluateText(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex, bool units=true, bool rawValue = false)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return element.GetStringProperty(tokenRunSpace, objectRunSpace, execIndex, units, rawValue);
            }
        }

        public PropertyInstance GetElement(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace)
        {
            return GetElementAt(tokenRunSpace, objectRunSpace, -1);
        }

        public PropertyInstance GetElementAt(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                // The element property is fetched while the fence is open, with the same index and
                // flags that TableCellCursor uses for a repeat group without a table.
                return element.GetElementProperty(tokenRunSpace, objectRunSpace, execIndex, true, false);
            }
        }

        public Enum EvaluateEnum(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as EnumPropertyItem).GetEnumValue(tokenRunSpace, objectRunSpace, execIndex);
            }
        }

        public ObjectRunSpace EvaluateObject(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as ObjectNameProperty).GetReferenceRunSpaceProperty(tokenRunSpace, objectRunSpace, execIndex, null);
            }
        }

        public TransferNode EvaluateReference(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as NodeNameProperty).GetNode(tokenRunSpace, objectRunSpace, execIndex);
            }
        }

        public ListDefinition EvaluateSource(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as ViewBinding).GetList(tokenRunSpace, objectRunSpace, execIndex);
            }
        }

        public ChangeoverMatrix2 EvaluateSelection(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as ChangeoverMatrixReference).GetMatrix(tokenRunSpace, objectRunSpace, execIndex);
            }
        }

        public DayPattern2 EvaluateRange(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as ResourceValueColumn).GetDayPattern(tokenRunSpace, objectRunSpace, execIndex);
            }
        }

        public App.Expressions3.StateReference EvaluateMode(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as App.Facility.StateReference).GetState(tokenRunSpace, objectRunSpace, execIndex);
            }
        }

        public SequenceNumber? EvaluateOptional(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as SequenceNumberProperty).GetSequenceNumber(tokenRunSpace, objectRunSpace, execIndex);
            }
        }

        public int[] EvaluateIndices(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            using (BeginResolve(tokenRunSpace, null))
            {
                return ((object)element as global::a.d.IntegerListProperty).A(tokenRunSpace, objectRunSpace, execIndex);
            }
        }

        /// <summary>
        /// True only when the slot resolves through a table and the element found is a ViewBinding
        /// whose ValueObject is that same table instance; a slot without a table gives false.
        /// </summary>
        public bool IsSameElement(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, int execIndex)
        {
            PropertyInstance found = GetElementAt(tokenRunSpace, objectRunSpace, execIndex);
            var expressionResolver = reso as ExpressionResolver;
            if (expressionResolver != null && expressionResolver.GetTarget() != null)
            {
                return ReferenceEquals(expressionResolver.GetTarget(), (found as ViewBinding)?.ValueObject);
            }
            return false;
        }
        #endregion Operators

        /// <summary>
        /// A helper class to hold and operate on table based resolution.
        /// </summary>
        private class ExpressionResolver
        {
            private readonly Table2 table;
            private readonly ObjectRunSpace objectRunSpace;
            private readonly ElementRunSpace elementRunSpace;
            private readonly FenceSpec spec;
            private readonly FencePool fencePool;
            private readonly string elementName;

            public ExpressionResolver(Table2 table, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, FenceSpec spec, FencePool fencePool, string elementName)
            {
                this.table = table;
                this.objectRunSpace = objectRunSpace;
                this.elementRunSpace = elementRunSpace;
                this.spec = spec;
                this.fencePool = fencePool;
                this.elementName = elementName;
            }

            public Table2 GetTarget()
            {
                return table;
            }

            public string GetName()
            {
                return elementName;
            }

            /// <summary>
            /// Each call rents a new fence for the stored table and spec; the caller owns it and
            /// must dispose it.
            /// </summary>
            public RowFence Resolve(IRunSpaceContext tokenRunSpace)
            {
                return fencePool.RentFence(tokenRunSpace, table, objectRunSpace, elementRunSpace, spec);
            }
        }

        /// <summary>
        /// A helper class to hold and operate on repeat group resolution.
        /// </summary>
        private class SimpleResolver
        {
            private readonly RepeatGroup repeatGroup;
            private readonly ObjectRunSpace objectRunSpace;
            private readonly FenceSpec spec;
            private readonly FencePool fencePool;

            public SimpleResolver(RepeatGroup repeatGroup, ObjectRunSpace objectRunSpace, FenceSpec spec, FencePool fencePool)
            {
                this.repeatGroup = repeatGroup;
                this.objectRunSpace = objectRunSpace;
                this.spec = spec;
                this.fencePool = fencePool;
            }

            /// <summary>
            /// Rents a property fence with the object run space captured when the slot was made,
            /// not the caller's.
            /// </summary>
            public RowFence Resolve(IRunSpaceContext tokenRunSpace)
            {
                return fencePool.RentFenceForProperty(tokenRunSpace, repeatGroup, objectRunSpace, spec);
            }
        }
    }

    #endregion Repeat Group Resolution Support Classes
}

namespace App.Expressions2
{
    internal partial class ViewBinding
    {
        /// <summary>The list the value names in a run: the value as the run gives it for the row.</summary>
        public App.Properties.ListDefinition GetList(AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace objectRunSpace, int execIndex)
        {
            // Returns null when the value is not a ListDefinition.
            return A(context, objectRunSpace, execIndex) as App.Properties.ListDefinition;
        }
    }
}
