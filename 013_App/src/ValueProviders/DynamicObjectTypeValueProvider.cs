/*
 * Builds the list of names an object-reference property can be set to, and declares an object-type
 * property whose values are model names. ObjectValueProvider gathers candidates in groups, each
 * sorted on its own: matching element and connector instances, the model's own reference states,
 * references held by agent definitions that have instances, token references when the property
 * belongs to a Step2, and element names that pass IsMatchingProperty. When NullString is set, it
 * goes first. ObjectTypePropertyDefinition hands its value list to a new ModelNameProvider.
 */
using AddInContexts;
using AgentModel;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using Csv;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using ValueProviders;

namespace ValueProviders
{
    internal class ObjectValueProvider : IValueSource
    {
        private readonly ObjectReferenceProperty _propertyDef;
        private readonly TableRow _instance;

        public ObjectValueProvider(ObjectReferenceProperty propertyDefinition, TableRow instance)
        {
            _propertyDef = propertyDefinition;
            _instance = instance;
        }

        /// <summary>
        /// Groups are appended in order and sorted separately, so the result is not sorted as a
        /// whole; an instance named "Z" still comes before a state named "A". A null model gives
        /// null rather than an empty array.
        /// </summary>
        public string[] GetValuesUnder(FacilityModel model)
        {
            if (model == null)
            {
                return null;
            }
            List<string> list = new List<string>(4);
            AddInstanceNames(model.Runtime.GetFacilityModel().Elements2, list, _propertyDef);
            AddInstanceNames(model.Runtime.GetFacilityModel().Connectors, list, _propertyDef);
            list.Sort();
            list.AddRange(model.GetStates().OfType<ElementReferenceProperty2>().Where(IsMatchingReference).OrderBy(property => property.Name).Select(QualifyName));
            list.AddRange(model.GetDefinitionRegistry().AllReferences.Where(entry =>
            {
                if (entry.Definition is AgentDefinition)
                {
                    return true;
                }
                return false;
            }).SelectMany(GetAgentReferenceNames));
            if (_propertyDef.duy != null && _propertyDef.duy.dvG is Step2)
            {
                list.AddRange(model.GetTokenDefinitions().SelectMany(GetTokenReferenceNames).OrderBy(name => name));
            }
            List<string> list2 = new List<string>(model.GetElementNames(IsMatchingProperty));
            list2.Sort();
            list.AddRange(list2);
            if (_propertyDef.NullString != null)
            {
                list.Insert(0, _propertyDef.NullString);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Adds an instance only if its definition is an allowed target and, when the property
        /// filters to resources, has ResourceLogic set. Each item must be an AttachedObjectType
        /// whose definition is a FacilityModel, because both casts are unchecked.
        /// </summary>
        private void AddInstanceNames(System.Collections.IEnumerable enumerable, List<string> names, ObjectReferenceProperty propDef)
        {
            foreach (AttachedObjectType instance in enumerable)
            {
                FacilityModel definition = (FacilityModel)instance.definition;
                if (propDef.IsValidReferenceTarget(definition) && (!propDef.FilterToResources || definition.ResourceLogic))
                {
                    names.Add(instance.InstanceName);
                }
            }
        }

        private bool IsMatchingReference(ElementReferenceProperty2 propDef)
        {
            return TypeMatcher.Matches<FacilityModel>(propDef.Definition(), IsValidType);
        }
        private bool IsValidType(FacilityModel definition)
        {
            return definition.IsValidObjectType(_propertyDef.GetValidObjectType());
        }

        /// <summary>
        /// Appends the property's object definition name when there is one, so a state "Ref" with
        /// definition "Part" becomes "Ref.Part".
        /// </summary>
        private string QualifyName(ElementReferenceProperty2 propDef)
        {
            if (_propertyDef.GetObjectDefinition(_instance) != null)
            {
                return propDef.Name + "." + _propertyDef.GetObjectDefinition(_instance).Name;
            }
            return propDef.Name;
        }

        /// <summary>
        /// Agent definitions with no associated instances contribute nothing. The rest give names
        /// of the form entry.state, with the same optional object-definition suffix, sorted within
        /// each entry only.
        /// </summary>
        private IEnumerable<string> GetAgentReferenceNames(ReferenceStore.ReferenceEntry entry)
        {
            var definition = entry.Definition;
            if (definition.GetAllAssociatedInstances().Count == 0)
            {
                return Enumerable.Empty<string>();
            }
            return from propDef in definition.GetStates().OfType<ElementReferenceProperty2>()
                   where IsMatchingAgentReference(propDef)
                   select entry.Name + "." + propDef.Name + ((_propertyDef.GetObjectDefinition(_instance) != null) ? ("." + _propertyDef.GetObjectDefinition(_instance).Name) : "") into names
                   orderby names
                   select names;
        }

        private bool IsMatchingAgentReference(ElementReferenceProperty2 propDef)
        {
            return TypeMatcher.Matches<FacilityModel>(propDef.Definition(), IsValidAgentType);
        }
        private bool IsValidAgentType(FacilityModel definition)
        {
            return definition.IsValidObjectType(_propertyDef.GetValidObjectType());
        }

        /// <summary>
        /// Produces token.state names with the optional suffix. They are sorted in GetValuesUnder
        /// across all tokens together.
        /// </summary>
        private IEnumerable<string> GetTokenReferenceNames(TokenDefinition token)
        {
            return from propDef in token.GetStates().OfType<ElementReferenceProperty2>()
                   where IsMatchingTokenReference(propDef)
                   select token.Name + "." + propDef.Name + ((_propertyDef.GetObjectDefinition(_instance) != null) ? ("." + _propertyDef.GetObjectDefinition(_instance).Name) : "");
        }
        private bool IsMatchingTokenReference(ElementReferenceProperty2 propDef)
        {
            return TypeMatcher.Matches<FacilityModel>(propDef.Definition(), IsValidTokenType);
        }

        private bool IsValidTokenType(FacilityModel definition)
        {
            return definition.IsValidObjectType(_propertyDef.GetValidObjectType());
        }

        /// <summary>
        /// Decides which element properties appear in the last group. A reference that does not
        /// filter to resources is dropped when this property does. The type tests compare exact
        /// runtime types, so subclasses of the listed types skip them. Anything not accepted by
        /// those tests falls through to the final rule, which accepts only an
        /// ObjectReferenceProperty with the same valid object type.
        /// </summary>
        private bool IsMatchingProperty(PropertyDefinition property)
        {
            ObjectReferenceProperty reference = property as ObjectReferenceProperty;
            if (reference != null && _propertyDef.FilterToResources && !reference.FilterToResources)
            {
                return false;
            }
            if (property.GetType() == typeof(TransporterPropertyDefinition))
            {
                if (_propertyDef.GetValidObjectType() == ValidObjectType.Transporter || _propertyDef.GetValidObjectType() == ValidObjectType.Entity || _propertyDef.GetValidObjectType() == ValidObjectType.Agent || _propertyDef.GetValidObjectType() == ValidObjectType.Any)
                {
                    return true;
                }
            }
            if (property.GetType() == typeof(ObjectInstanceReferenceProperty))
            {
                if (_propertyDef.GetValidObjectType() == ValidObjectType.Agent || _propertyDef.GetValidObjectType() == ValidObjectType.Any)
                {
                    return true;
                }
            }
            if (property.GetType() == typeof(ContainerElement) || property.GetType() == typeof(SequenceDestinationDefinition))
            {
                if (_propertyDef.GetValidObjectType() == ValidObjectType.Node || _propertyDef.GetValidObjectType() == ValidObjectType.Any)
                {
                    return true;
                }
            }
            if (reference == null)
            {
                return false;
            }
            if (reference.GetValidObjectType() != _propertyDef.GetValidObjectType())
            {
                return false;
            }
            return true;
        }
    }
}

namespace App.Properties
{
    [PropertyDefinitionName("ObjectTypeProperty")]
    internal class ObjectTypePropertyDefinition : PropertyDefinition, GalteZa.IObjectTypeReferencePropertyDefinition, GalteZa.IPropertyDefinition, GalteZa.IObjectTypeReferenceTableColumn
    {
        public ObjectTypePropertyDefinition(string categoryName) : base(categoryName)
        {
            duQ = string.Empty;
            RequiredValue = false;
            duY = DataFormat.List;
        }

        public override PropertyInstance CreateInstance(TableRow instance)
        {
            return new ObjectTypePropertyInstance(this, instance);
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.ZL();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.Zk();
        }

        /// <summary>
        /// Creates a new ModelNameProvider on every access, carrying this definition's NullString.
        /// </summary>
        internal override IValueSource ValueProvider
        {
            get
            {
                return new ModelNameProvider(this.NullString);
            }
        }
    }
}
