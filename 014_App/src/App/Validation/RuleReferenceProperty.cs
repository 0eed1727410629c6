/*
 * Holds a reference from a property to one rule instance chosen by name, and shows that rule's own
 * properties beneath it in the property grid and in XML. CompileValue trims the entered text and
 * looks it up with the definition's FindByName. When the name changes, it creates a fresh instance
 * and hands it to SetSelectedRule, carrying over the state the previous rule's Ctv.Bx returned.
 * SetSelectedRule and ClearSelectedRule keep selectedRule, its eeV link and appliedOverrides in
 * step, so initial-value loading, override lookup, XML writing and listener enumeration all read
 * the same rule. Subclasses supply the Guid attribute name and how a rule's Guid is obtained.
 */
using PropertyGrid;
using System;
using System.Collections.Generic;
using System.Linq;
using Bindings2;
using EntityBehaviors;
using GridDataImport;
using System.Xml;
using Packaging;
using XmlHelper = Parsing.XmlHelper;
using Factories;
using Harvesting;
using Shapes;
using Elements;
using App.Validation;
using Dorvetec;
using Interop;
using x;
using Numeric;
using App.Batching;
using TempDirectories;
using CacheStore = AgentStatistics.ModelContext;
using ElementContext = App.Model.PropertyGridContext;
using ElementContainer = App.Facility.FacilityModel;
using PropertyItemList = PropertyGrid.GridItemList;

namespace App.Validation
{
    internal abstract class RuleReferenceProperty<TInstance, TDefinition, TPropertyDefinition> : ErrorDetail, IGridItemSource, IListenerHolder, IRuleOverride where TInstance : ValidatedItem where TDefinition : ElementContext where TPropertyDefinition : pr
    {
        /// <summary>
        /// The rule instance currently referenced, or null when none resolved. Only SetSelectedRule
        /// and ClearSelectedRule assign it; SetRestorableProperty changes it through
        /// SetSelectedRule.
        /// </summary>
        private TInstance selectedRule;

        /// <summary>
        /// XML attribute under which WriteAttributesToXML stores the selected rule's Guid; each
        /// subclass names it.
        /// </summary>
        protected abstract string RuleGuidAttributeName { get; }

        /// <summary>
        /// Names of default overrides that the selected rule's Ctv.A accepted. A listed name is not
        /// offered again, and the set is emptied whenever the selection is cleared.
        /// </summary>
        private readonly HashSet<string> appliedOverrides = new();
        private bool isFirstCompile = true;

        public RuleReferenceProperty(wD<TDefinition> definition, pw owner) : base(definition, owner)
        {
        }

        public TInstance GetSelectedRule()
        {
            return selectedRule;
        }

        /// <summary>
        /// The same selected rule seen as an ElementInstance; null when nothing is selected.
        /// </summary>
        public ElementInstance InnerRulePropertyBag => GetSelectedRule();

        /// <summary>
        /// Shows the selected rule's Ctu.Name when a rule is selected, otherwise the raw eeP text.
        /// The setter writes only eeP, so the shown name follows a rule only after CompileValue
        /// resolves one.
        /// </summary>
        public override string StringValue
        {
            get
            {
                if (selectedRule != null)
                    return selectedRule.Ctu.Name;
                return eeP;
            }

            set => eeP = value;
        }

        /// <summary>
        /// Returning null sends callers to AlternateGetGridItemProperties, as
        /// GetGridPropertyItemList below does for rule properties.
        /// </summary>
        public override PropertyGridItem GetGridItemProperties(pW context)
        {
            return null;
        }

        public override void AlternateGetGridItemProperties(pW context, PropertyItemList items)
        {
            base.AlternateGetGridItemProperties(context, items);

            // A list-style row whose value is read and written through GetRawValue and
            // SetRawValue, that is the raw eeP text rather than the resolved name.
            // StringGridItemProperty also supplies candidate names and the selected rule's rows.
            var item = new PropertyGridItem(BU().Name,
                BU().GetCategory(context),
                eeP, b(context),
                PropertyGridFeel.list,
                BU().GetDisplayName(context),
                BU().GetDescription(context, false),
                new StringGridItemProperty(this, new Func<string>(GetRawValue), new Action<string>(SetRawValue)));
            item.A(true);

            items.Add(item);
        }

        /// <summary>
        /// With a rule selected, it is passed to ees.B and its eeV link is dropped. In every case
        /// the selection is reset and appliedOverrides emptied, so the next rule starts with a
        /// fresh override set.
        /// </summary>
        private void ClearSelectedRule()
        {
            if (selectedRule != null)
            {
                ees.B(selectedRule);
                selectedRule.eeV = null;
            }
            selectedRule = default;
            appliedOverrides.Clear();
        }

        /// <summary>
        /// A null rule is ignored and the current selection stays. The order matters: the previous
        /// different rule goes to ees.B, the new rule gets its eeV link before overrides are
        /// applied, carried state reaches Ctv.b before Ctv.BS runs, and the rule is passed to ees.a
        /// last.
        /// </summary>
        private void SetSelectedRule(TInstance rule, object state = null)
        {
            if (rule == null)
                return;

            // When the same rule is installed again, it is not passed to ees.B before being passed
            // to ees.a.
            if (selectedRule != null && selectedRule != rule)
                ees.B(selectedRule);

            selectedRule = rule;
            var container = ees;

            selectedRule.eeV = container;

            ApplyDefaultOverrides();

            if (state != null)
                selectedRule.Ctv.b(state);

            selectedRule.Ctv.BS();

            if (selectedRule != null)
                ees.a(selectedRule);
        }

        /// <summary>
        /// Needs selectedRule set, as SetSelectedRule guarantees. It copies each override name and
        /// value for Bu()?.CUk into a temporary bag. Names whose Ctv.b lookup now returns null are
        /// dropped from appliedOverrides so they can be applied again. Each bag property not yet
        /// listed is then offered to Ctv.A and listed when that returns true. Example: with
        /// overrides A and B, where A was applied earlier and is still found, only B is offered.
        /// </summary>
        private void ApplyDefaultOverrides()
        {
            // Null means there are no overrides; nothing is applied and appliedOverrides stays as
            // it was.
            var overrides = ((TX)BU()).B(Bu()?.CUk);
            if (overrides != null)
            {
                var propertyBag = new pI(null, false, null, null);
                var properties = overrides.Select(item =>
                {
                    var property = new ph(propertyBag);
                    property.m(item.Name);
                    property.eEX = item.Value;
                    return property;
                }).ToArray();
                propertyBag.A(properties);
                foreach (var name in appliedOverrides.ToArray())
                    if (selectedRule.Ctv.b(name, (string)null) == null)
                        appliedOverrides.Remove(name);
                var bagProperties = propertyBag.d();
                foreach (var property in bagProperties)
                    if (!appliedOverrides.Contains(property.aY()) && selectedRule.Ctv.A(property, (string)null, pw.E.DlD))
                        appliedOverrides.Add(property.aY());
            }
        }

        /// <summary>
        /// Returns null when the text was handled and an error message when the name does not
        /// resolve. If n(null) is true, or A&lt;TPropertyDefinition&gt; accepts the trimmed name
        /// under gfg.DKI, the selection is cleared without error. If the name finds the definition
        /// already selected, nothing changes. Otherwise a new instance is created, bound to this
        /// descriptor and selected.
        /// </summary>
        public override string CompileValue()
        {
            isFirstCompile = false;

            bB();
            if (n(null))
            {
                ClearSelectedRule();
                return null;
            }

            var name = eeL.Trim();
            if (A<TPropertyDefinition>(name, gfg.DKI))
            {
                ClearSelectedRule();
                return null;
            }

            var definition = (BU() as wD<TDefinition>).FindByName(name);
            if (definition != null)
            {
                // Same definition as the current rule: the existing instance and its applied
                // overrides are kept instead of being recreated.
                if (selectedRule != null && selectedRule.Ctu == definition)
                    return null;

                object state = null;
                if (selectedRule != null)
                {
                    // State is taken before ClearSelectedRule detaches the old rule, then handed
                    // to SetSelectedRule for the new one.
                    state = selectedRule.Ctv.Bx();

                    ClearSelectedRule();
                }

                // The instance is created with this property's own Name. A null result falls
                // through to the clear-and-error path below.
                var instance = (TInstance)definition.CreateInstance(Name);
                if (instance != null)
                {
                    instance.SetPropertyDescriptor(this);

                    SetSelectedRule(instance, state);
                    return null;
                }
            }

            // Reached when no definition matches or no instance was created; any old selection is
            // dropped and an error message returned.
            ClearSelectedRule();
            return global::ModelDefinitions.ErrorMessages.nx();
        }

        public override object GetObjectValue => selectedRule;

        /// <summary>
        /// After the base load, forwards to each Ctv.Bq property of the selected rule with the path
        /// extended by Name. For example, prefix "Node" and name "Rule" give "Node.Rule", while a
        /// blank prefix gives "Rule".
        /// </summary>
        public override void LoadInitialPropertyValue(pI bag, string prefix, gfl mode)
        {
            base.LoadInitialPropertyValue(bag, prefix, mode);
            if (selectedRule == null)
                return;
            foreach (var property in selectedRule.Ctv.Bq())
                property.LoadInitialPropertyValue(bag, string.IsNullOrWhiteSpace(prefix) ? Name : prefix + "." + Name, mode);
        }

        /// <summary>
        /// Adds one default entry per override, each under this property's path (built as in
        /// LoadInitialPropertyValue) with the override's own name and value.
        /// </summary>
        public override void GetDefaultInitialPropertyValue(pI bag, string prefix)
        {
            base.GetDefaultInitialPropertyValue(bag, prefix);

            var overrides = ((TX)BU()).B(Bu()?.CUk);
            if (overrides != null)
                foreach (Qf item in overrides)
                {
                    var path = string.IsNullOrWhiteSpace(prefix) ? Name : prefix + "." + Name;
                    A(bag, path, item.Name, item.Value);
                }
        }

        /// <summary>
        /// Strips the prefix and its following dot from the property's aY() path; a null prefix
        /// gives length -1, so nothing is stripped. A path matching Name under ExtensionMatcher.a
        /// belongs to this property. A longer path goes to the selected rule's Ctv.A, for example
        /// "Node.Rule.Delay" becoming "Rule.Delay" under prefix "Node". Other paths are ignored.
        /// </summary>
        public override void ApplyInitialPropertyValue(ph property, string prefix, pw.E mode)
        {
            var path = property.aY().Substring((prefix?.Length ?? -1) + 1);
            if (ExtensionMatcher.a(path, Name))
                base.ApplyInitialPropertyValue(property, prefix, mode);
            else if (path.Length > Name.Length)
            {
                var fullPrefix = (!string.IsNullOrWhiteSpace(prefix) ? prefix + "." : string.Empty) + Name;
                selectedRule?.Ctv.A(property, fullPrefix, mode);
            }
        }

        /// <summary>
        /// Returns the value of the first override whose name exactly equals the property's path,
        /// or null. A property with a parent CUK is addressed as Parent[CUL].Name, for example
        /// "Steps[2].Delay"; otherwise its bare name is used.
        /// </summary>
        public string GetDefaultValueOverrideForRuleProperty(ErrorDetail property)
        {
            var overrides = ((TX)BU()).B(Bu()?.CUk);
            if (overrides != null)
            {
                var path = property.Name;
                var parent = property.Bu().CUK;
                if (parent != null)
                    path = $"{parent.Name}[{property.Bu().CUL}].{property.Name}";

                foreach (Qf item in overrides)
                    if (item.Name == path)
                        return item.Value;
            }
            return null;
        }

        protected override gfj CreateXMLBodyHandler(ItemReaderBase reader)
        {
            return new RuleBodyXmlHandler(this);
        }

        /// <summary>
        /// Reads and writes the XML body by delegating to the selected rule's Ctv. With nothing
        /// selected it writes nothing and reads report false.
        /// </summary>
        private class RuleBodyXmlHandler : gfj
        {
            private RuleReferenceProperty<TInstance, TDefinition, TPropertyDefinition> owner;

            public RuleBodyXmlHandler(RuleReferenceProperty<TInstance, TDefinition, TPropertyDefinition> owner) { this.owner = owner; }

            public void WriteBodyToXML(XmlWriter writer, ItemWriterBase context)
            {
                if (owner.selectedRule != null)
                    owner.selectedRule.Ctv.C(writer, context);
            }

            public bool ReadBodyFromXML(XmlReader reader, ItemReaderBase context)
            {
                // False both when no rule is selected and when Ctv.c returns false.
                if (owner.selectedRule != null && owner.selectedRule.Ctv.c(reader, context))
                    return true;
                return false;
            }
        }

        protected override void WriteAttributesToXML(XmlWriter writer)
        {
            base.WriteAttributesToXML(writer);
            // The Guid comes from the subclass's GuidOf and is written only when a rule is
            // selected.
            if (selectedRule != null)
            {
                XmlHelper.A(writer, RuleGuidAttributeName, this.GuidOf(selectedRule));
            }
        }

        public override bool ShouldWriteOutToXMLUnder(pW context, ItemWriterBase writer)
        {
            return true;
        }

        protected abstract Guid GuidOf(TInstance rule);

        /// <summary>
        /// The selected rule's Ctv.BR() listeners, or an empty sequence when no rule or no Ctv is
        /// present.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IChangeListener> Listeners
        {
            get
            {
                if (selectedRule != null && selectedRule.Ctv != null)
                {
                    return selectedRule.Ctv.BR();
                }
                else
                {
                    return Enumerable.Empty<IChangeListener>();
                }
            }
        }

        private string GetRawValue()
        {
            return eeP;
        }

        private void SetRawValue(string value)
        {
            eeP = value;
        }

        /// <summary>
        /// Grid binding for the name text that also supplies candidate names, the selected rule as
        /// a subordinate grid object, that rule's rows, and restore support. The owning property is
        /// reached by casting l().
        /// </summary>
        private class StringGridItemProperty : pG<string>, IGridItemListProvider, IRestorableProperty, ISubordinateGridProvider
        {
            public StringGridItemProperty(RuleReferenceProperty<TInstance, TDefinition, TPropertyDefinition> owner, Func<string> getter, Action<string> setter) : base(owner, getter, setter)
            {
            }

            public override ReferenceValue[] ReferenceValuesNeeded()
            {
                return l().GetCandidatePropertyReferences();
            }

            public IGridObject[] SubordinatePropertyGridObjects
            {
                get
                {
                    // Null, not an empty array, when l() is not this owner type or no rule is
                    // selected.
                    var rule = l() is RuleReferenceProperty<TInstance, TDefinition, TPropertyDefinition> ? ((RuleReferenceProperty<TInstance, TDefinition, TPropertyDefinition>)l()).selectedRule : default;
                    if (rule != null)
                    {
                        return new IGridObject[] { rule };
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// Two passes run over the rule's Ctv.Bq properties that pass BU().c for CUk. The first
            /// adds each row, falling back to AlternateGetGridItemProperties when
            /// GetGridItemProperties gives null, and for top-level properties first adds item.B()
            /// through items.A. The second links rows by BRU name, so a child can find a parent row
            /// that was added later.
            /// </summary>
            public PropertyItemList GetGridPropertyItemList(PropertyItemList items, ElementContext context)
            {
                var owner = l() as RuleReferenceProperty<TInstance, TDefinition, TPropertyDefinition>;
                if (owner.selectedRule != null)
                {
                    foreach (var property in owner.selectedRule.Ctv.Bq())
                    {
                        if (property.BU().c(owner.selectedRule.Ctv.CUk))
                        {
                            var item = property.GetGridItemProperties(owner.selectedRule.Ctu?.BV());
                            if (item != null)
                            {
                                if (property.BU().ParentProperty == null)
                                    items.A(item.B());

                                items.Add(item);
                            }
                            else
                            {
                                property.AlternateGetGridItemProperties(owner.selectedRule.Ctu?.BV(), items);
                            }
                        }
                    }

                    foreach (var candidate in owner.selectedRule.Ctv.Bq())
                    {
                        if (candidate.BU().c(owner.selectedRule.Ctv.CUk))
                        {
                            var item = items.Find(_ => _.BRU == candidate.Name);
                            if (item != null)
                            {
                                if (candidate.BU().ParentProperty != null)
                                {
                                    item.A(items.Find(_ => _.BRU == candidate.BU().ParentProperty.Name));
                                }
                                else
                                {
                                    // Top-level rows are linked to what items.A returns for their
                                    // B() value, then D is set from whether d() is non-null.
                                    item.A(items.A(item.B()));
                                    item.D(item.d() != null);
                                }
                            }
                        }
                    }
                }

                return items;
            }

            /// <summary>
            /// Writes value's text to eeP, selects the rule passed as state if there is one, and
            /// returns the rule selected before. A state that is not a TInstance becomes null,
            /// which SetSelectedRule ignores.
            /// </summary>
            public object SetRestorableProperty(object value, object state)
            {
                var owner = l() as RuleReferenceProperty<TInstance, TDefinition, TPropertyDefinition>;
                var previous = (object)owner.selectedRule;
                owner.eeP = value.ToString();
                if (state != null)
                    owner.SetSelectedRule(state as TInstance);
                return previous;
            }
        }
    }
}

namespace Harvesting
{
    /// <summary>
    /// Sorts the values Sl.b returns for the cache and, when nullEntry is not null, puts it at
    /// index 0 ahead of them.
    /// </summary>
    internal class SortedValueProvider : IValueLookup
    {
        private readonly string nullEntry;
        private readonly CacheStore cache;

        public SortedValueProvider(string nullEntry, CacheStore cache) { this.nullEntry = nullEntry; this.cache = cache; }

        public string[] GetValuesUnder(ElementContainer container)
        {
            var values = Sl.b(cache);
            values.Sort();
            if (nullEntry != null)
                values.Insert(0, nullEntry);
            return values.ToArray();
        }
    }
}
