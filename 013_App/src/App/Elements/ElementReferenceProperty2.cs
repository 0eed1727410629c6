/*
 * Defines a state-variable property whose values are element references, optionally tied to an
 * element definition. The definition, when present, selects the icon, the table column list type,
 * the grid class name, the autocomplete sources and whether statistics are reported. Saving writes
 * only the definition identity, plus a hint for non-root facility models, and never the values.
 * Loading gathers both attributes and hands them to ResolveDefinition. That method prefers the
 * hint, then looks up the name in the owning facility, then among all definitions, and finally
 * creates a definition by name. Each instance is an ElementTable.
 */
using AgentStatistics;
using System;
using System.Collections.Generic;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using AddInContexts;
using AddInRegistry;
using App.Containers;
using App.Expressions3;
using App.Facility;
using App.Inventory;
using App.Memory;
using App.Model;
using App.Tokens;
using App.Transporters;
using Csv;
using Parsing;
using PropertyGrid;
using ValueProviders;

namespace App.Elements
{
    internal class ElementReferenceProperty2 : StateVariable2
    {
        /// <summary>
        /// Null means the property is untyped: the grid name uses the fallback string, the icon
        /// index is 14 and the column list type comes from the base.
        /// </summary>
        private ElementDefinitionBase elementDefinition;

        public ElementReferenceProperty2(string name, bool isPrivate, bool isReadOnly, ElementDefinitionBase definition = null) : base(name, isPrivate, isReadOnly, NumericDataType.None)
        {
            elementDefinition = definition;
        }

        public ElementDefinitionBase Definition()
        {
            return elementDefinition;
        }

        /// <summary>
        /// IconIndex is derived from the definition, so its change notification is raised here.
        /// </summary>
        private void SetDefinition(ElementDefinitionBase definition)
        {
            elementDefinition = definition;
            NotifyPropertyChanged("IconIndex");
        }

        /// <summary>
        /// Tries the owner as a facility, then the owner as a token (using the token's owning
        /// facility), then the parent of the containing table. It returns null if none of these
        /// applies.
        /// </summary>
        private FacilityModel GetOwningFacility()
        {
            FacilityModel facility = GetOwner() as FacilityModel;
            if (facility != null)
            {
                return facility;
            }
            TokenDefinition token = GetOwner() as TokenDefinition;
            if (token != null)
            {
                return token.GetOwner();
            }
            return GetContainingTable()?.Parent;
        }

        /// <summary>
        /// Resolves the definition in a fixed order: the hint first, then the facility lookup, then
        /// the registry by name, then a search of all definitions, and finally creation by name.
        /// </summary>
        private void ResolveDefinition(string typeName, FacilityModel hint)
        {
            ElementDefinitionBase resolved = null;
            FacilityModel facility = GetOwningFacility();
            // A hint wins outright, and typeName is then ignored.
            if (hint != null)
            {
                resolved = hint;
            }
            // A null or whitespace type name skips every lookup, so without a hint the definition
            // is left unchanged.
            if (resolved == null && !string.IsNullOrWhiteSpace(typeName))
            {
                if (facility != null)
                {
                    // A definition found in the facility is passed through the facility's registry
                    // via GetOrAddDefinition, so the registry's entry is what gets stored.
                    var found = facility.FindDefinition(typeName, false);
                    if (found != null)
                    {
                        resolved = facility.GetDefinitionRegistry().GetOrAddDefinition(found);
                    }
                    if (resolved == null)
                    {
                        resolved = facility.GetDefinitionRegistry().GetDefinitionByName(typeName);
                    }
                }
                if (resolved == null)
                {
                    // Compares each known definition's Name with typeName using NameComparer.a.
                    // The first match contributes its DefaultDefinition rather than itself.
                    var match = ElementDefinitionBase.GetAllDefinitions(GetDefaultContext()).Find(delegate (ElementDefinitionBase candidate)
                    {
                        return NameComparer.a(candidate.Name, typeName);
                    });
                    if (match != null)
                    {
                        resolved = match.DefaultDefinition;
                    }
                }
                if (resolved == null)
                {
                    // This last step runs only after every lookup has failed.
                    resolved = ReferenceStore.CreateDefinitionByName(typeName, GetDefaultContext());
                }
            }
            // An existing definition is never cleared when resolution yields nothing.
            if (resolved != null)
            {
                SetDefinition(resolved);
            }
        }

        public override string GetGridObjectClassName()
        {
            if (elementDefinition != null)
            {
                // The definition's ExpressionIdentifier is substituted into a resource format
                // string. The untyped case uses a different resource string.
                return string.Format(ResourceStrings.aXF(), elementDefinition.ExpressionIdentifier);
            }
            return ResourceStrings.JJ();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.Ji();
        }

        protected override bool SupportsDimensions
        {
            get
            {
                return true;
            }
        }

        protected override bool SupportsUnitType
        {
            get
            {
                return false;
            }
        }

        protected override bool SupportsDisplayFormat
        {
            get
            {
                return false;
            }
        }

        public override int IconIndex
        {
            get
            {
                // Only the order of cases decides the result: facility models get 15, stock quant
                // definitions 22, and everything else, including null, gets 14.
                switch (elementDefinition)
                {
                    case FacilityModel _:
                        return 15;
                    case StockQuantDefinition _:
                        return 22;
                    default:
                        return 14;
                }
            }
        }

        public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            // The base list is filled first, then every item whose HtD matches
            // ResourceStrings.aKc() under NameComparer.a is removed.
            base.GetGridPropertyItemList(items, context);
            items.RemoveAll(delegate (PropertyGridItem item)
            {
                return NameComparer.a(item.HtD, ResourceStrings.aKc());
            });
            return items;
        }

        public override StateValueProperty CreateInstance(StateValueList context)
        {
            // Each instance of this property is an ElementTable bound to this property and the
            // given list.
            return new ElementTable(this, context);
        }

        public override Type TableType
        {
            get
            {
                // The table column holds text, which suggests references are entered by name.
                return typeof(string);
            }
        }

        public override ListType? TableColumnListType
        {
            get
            {
                // The first matching case wins. Transporter, node and facility-model definitions
                // map to their own list types, and all other definitions fall back to the base.
                switch (elementDefinition)
                {
                    case TransporterDefinition _:
                        return ListType.Transporter;
                    case NodeObject _:
                        return ListType.Node;
                    case FacilityModel _:
                        return ListType.Object;
                    default:
                        return base.TableColumnListType;
                }
            }
        }

        public override bool AllowKeepTableValuesBetweenRuns
        {
            get
            {
                // Values are not kept between runs and are not written to XML (see below), so only
                // the definition attributes persist.
                return false;
            }
        }

        protected override bool WriteOutValueInXml
        {
            get
            {
                return false;
            }
        }

        public override void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, FacilityModel facility)
        {
            base.GetAutoCompleteChoices(choices, options, facility);
            // The last argument is true when the definition is a facility model or a token
            // definition. Definition-based choices are added after the base choices.
            AutoCompleteHelper.AddAutoCompleteChoices(elementDefinition, choices, options, facility, elementDefinition is FacilityModel || elementDefinition is TokenDefinition);
        }

        public override IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, FacilityModel facility)
        {
            // The definition-based lookup is tried first, and the base lookup is used only when it
            // finds nothing.
            IAutoCompleteSource source = AutoCompleteHelper.FindAutoCompleteObject(elementDefinition, text, options, facility, elementDefinition is FacilityModel || elementDefinition is TokenDefinition);
            if (source != null)
            {
                return source;
            }
            return base.GetAutoCompleteObject(text, options, facility);
        }

        protected override void WriteXmlAttributes(XmlWriter writer, XmlWriteContext context)
        {
            if (elementDefinition != null)
            {
                // Nothing is written for an untyped property, so on load typeName and hint stay
                // null and the definition stays unset.
                XmlHelper.B(writer, "ElementType", elementDefinition.ExpressionIdentifier);
                var facility = elementDefinition as FacilityModel;
                if (facility != null && !facility.IsRootClass())
                {
                    // The hint refers to the runtime's facility model when Runtime is present, and
                    // otherwise to the definition itself.
                    XmlHelper.B(writer, "ElementTypeDefinitionHint", context.A(facility.Runtime?.GetFacilityModel() ?? facility));
                }
            }
            base.WriteXmlAttributes(writer, context);
        }

        protected override void ReadXmlAttributes(XmlReader reader, LoadContext context)
        {
            string typeName = null;
            FacilityModel hint = null;
            // The callbacks fill typeName and hint, and whichever attribute does not reach its
            // callback stays null. Resolution runs once, with both values, before the base reads
            // its own attributes.
            XmlHelper.A(reader, "ElementType", delegate (string value)
            {
                typeName = value;
            });
            XmlHelper.A(reader, "ElementTypeDefinitionHint", delegate (string value)
            {
                hint = context.ResolveDefinition(value, context, (AddInDataSource)null, false, true);
            });
            ResolveDefinition(typeName, hint);
            base.ReadXmlAttributes(reader, context);
        }

        internal override bool ColumnCountsForArraySize(PropertyDefinition column)
        {
            // A column counts toward the array size only when its HXE is non-null.
            return column.HXE != null;
        }

        public override bool HasStatisticVariablesOrFunctions
        {
            get
            {
                // The definition's statistics make this true. Otherwise the base decides.
                if (elementDefinition != null && elementDefinition.HasStatisticsOrFunctions())
                {
                    return true;
                }
                return base.HasStatisticVariablesOrFunctions;
            }
        }
    }
}
