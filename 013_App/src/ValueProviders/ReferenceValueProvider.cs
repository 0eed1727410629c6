/*
 * Builds the names offered as values for an element reference property within a facility model.
 * GetValuesUnder starts from CollectNames, which picks its source by referencing class and the
 * full flag, sorts, and appends matching typed state variables. At the top level it also descends
 * one level into nested objects and processes with dotted prefixes. GetValuesUnder then adds names
 * from agent definitions in the registry, token states in one case, and matching property columns.
 * The optional prefix goes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.DorvetecEnums;
using GalteZa;
using AgentModel;
using App.Containers;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Tables;
using App.Tokens;

namespace ValueProviders
{
    internal class ReferenceValueProvider : IValueSource
    {
        private readonly ElementReferenceProperty propertyDescriptorImpl;
        private readonly string valueNamePrefix;
        private readonly Type referencingClassType;
        /// <summary>
        /// Compared with a UserElementDefinition id to decide which user elements are listed.
        /// </summary>
        private readonly Guid externalObjectElementType;
        private readonly ElementReferenceType expressionReferenceType;
        private readonly PropertyValueListFilterType filterType;
        /// <summary>
        /// When true (and the class is not ProcessElement), every Elements2 item and connector is
        /// listed without a class filter.
        /// </summary>
        private readonly bool full;

        public ReferenceValueProvider(ElementReferenceProperty property, Type referencingClass, string prefix, Guid externalElementType, ElementReferenceType referenceType, PropertyValueListFilterType filter, bool full)
        {
            propertyDescriptorImpl = property;
            referencingClassType = referencingClass;
            valueNamePrefix = prefix;
            externalObjectElementType = externalElementType;
            expressionReferenceType = referenceType;
            filterType = filter;
            this.full = full;
        }

        private List<string> CollectNames(FacilityModel model, string prefix, bool includePrivate)
        {
            List<string> names = new List<string>();
            // Processes are listed when public, or when private ones are included, and only if
            // their interfaceProcessIndex is -1 or isOverride is set.
            if (referencingClassType == typeof(ProcessElement))
            {
                model.Experiments2.ForEach(delegate (ProcessElement process)
                {
                    if ((includePrivate || process.IsPublic()) && (process.interfaceProcessIndex == -1 || process.isOverride))
                    {
                        // A filter type other than these two adds no process names.
                        switch (filterType)
                        {
                            case PropertyValueListFilterType.None:
                                names.Add(prefix + process.InstanceName);
                                break;
                            case PropertyValueListFilterType.UserExecutableProcessesOnly:
                                if (process.ShowAsUserExecutableProcess())
                                {
                                    names.Add(prefix + process.InstanceName);
                                }
                                break;
                        }
                    }
                });
            }
            else if (full)
            {
                names.AddRange(model.Elements2.Where(item => includePrivate || item.IsPublic()).Select(item => prefix + item.InstanceName));
                names.AddRange(model.Connectors.Where(node => includePrivate || node.IsPublic()).Select(node => prefix + node.InstanceName));
            }
            else
            {
                foreach (Element element in model.Elements3)
                {
                    if (includePrivate || element.IsPublic())
                    {
                        // The class match uses exact GetType equality, so subclasses of
                        // referencingClassType are excluded.
                        if (referencingClassType == null || element.GetType() == referencingClassType)
                        {
                            // A UserElement passes only when its definition id equals
                            // externalObjectElementType. Elements of other types are not checked
                            // against it.
                            if (!(element.GetType() == typeof(UserElement) && ((UserElementDefinition)element.definition).GetDefinitionId() != externalObjectElementType))
                            {
                                names.Add(prefix + element.InstanceName);
                            }
                        }
                    }
                }
            }
            // Only the element names are sorted here. The state names are sorted separately and
            // appended, so the list is made of two sorted runs.
            names.Sort();
            names.AddRange(model.GetStates().OfType<ElementReferenceProperty2>().Where(MatchesType).Select(state => prefix + state.Name).OrderBy(name => name));
            // Only the top-level call passes true. The nested calls pass false, so descent stops
            // after one level and only public members appear inside it. For example, an object
            // "Mixer" containing element "Tank" yields "Mixer.Tank".
            if (includePrivate)
            {
                foreach (AttachedObjectType item in model.Elements2)
                {
                    // Agents are skipped here, and agent definitions are reached instead through
                    // registry references in GetValuesUnder.
                    if (!(item is AgentInstance))
                    {
                        if (includePrivate || item.IsPublic())
                        {
                            names.AddRange(CollectNames(item.definition as FacilityModel, prefix + item.Name + ".", false));
                        }
                    }
                }
                foreach (FacilityNode node in model.GetProcesses())
                {
                    if (includePrivate || node.IsPublic())
                    {
                        names.AddRange(CollectNames(node.definition as FacilityModel, prefix + node.Name + ".", false));
                    }
                }
            }
            return names;
        }

        public string[] GetValuesUnder(FacilityModel model)
        {
            // A null model yields null, not an empty array.
            if (model == null)
            {
                return null;
            }
            if (expressionReferenceType == ElementReferenceType.ProcedureConnector)
            {
                // Procedure connectors offer only the fixed "[Auto created]" entry and skip all
                // collection.
                return new string[] { "[Auto created]" };
            }
            List<string> names = CollectNames(model, string.Empty, true);
            // Each registry reference to an agent definition that has instances contributes that
            // definition's names prefixed with "reference.Name.".
            names.AddRange(model.GetDefinitionRegistry().AllReferences.Where(reference => reference.Definition is AgentDefinition)
                .SelectMany(GetReferenceNames));
            // Token state names are added only when duy is non-null and its dvG is a Step2. They
            // are prefixed with the token name and sorted.
            if (propertyDescriptorImpl.duy != null && propertyDescriptorImpl.duy.dvG is Step2)
            {
                names.AddRange(model.GetTokenDefinitions()
                    .SelectMany(GetTokenStateNames).OrderBy(name => name));
            }
            // Property columns that pass IsMatchingProperty are sorted on their own and appended
            // after everything else.
            List<string> columns = new List<string>(model.GetElementNames(IsMatchingProperty));
            columns.Sort();
            names.AddRange(columns);
            if (valueNamePrefix != null)
            {
                // The optional prefix becomes the first entry, ahead of all sorted names.
                names.Insert(0, valueNamePrefix);
            }
            return names.ToArray();
        }

        private IEnumerable<string> GetReferenceNames(ReferenceStore.ReferenceEntry reference)
        {
            // A definition with no associated instances contributes no names.
            if (reference.Definition.GetAllAssociatedInstances().Count > 0)
            {
                return CollectNames(reference.Definition, reference.Name + ".", false);
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }

        private IEnumerable<string> GetTokenStateNames(TokenDefinition token)
        {
            return token.GetStates().OfType<ElementReferenceProperty2>().Where(MatchesType).Select(state => token.Name + "." + state.Name);
        }

        private bool MatchesType(ElementReferenceProperty2 state)
        {
            // Without a class filter every state matches. With one, the state needs a definition
            // whose ElementType equals the class exactly, so untyped states are excluded.
            return referencingClassType == null || (state.Definition() != null && state.Definition().ElementType == referencingClassType);
        }

        private bool IsMatchingProperty(PropertyDefinition property)
        {
            ElementReferenceProperty reference = property as ElementReferenceProperty;
            if (reference != null)
            {
                // Element reference properties must match the class exactly unless there is no
                // filter. Object reference properties count only when there is no filter.
                return referencingClassType == null || reference.GetElementClassType() == referencingClassType;
            }
            if (referencingClassType == null && property is ObjectReferenceProperty)
            {
                return true;
            }
            return false;
        }
    }
}
