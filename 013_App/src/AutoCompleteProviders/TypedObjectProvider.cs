/*
 * Lists completion choices for the definition of a given element type in the facility's context.
 * It first searches all definitions for one of exactly that runtime type. If none is found, it
 * falls back to a type-specific lookup. It never offers further navigation.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using App.Memory;
using Dorvetec;

namespace AutoCompleteProviders
{
    internal sealed class TypedObjectProvider : IAutoCompleteSource
    {
        /// <summary>
        /// Compared by exact type equality, so a subclass of this type does not match.
        /// </summary>
        private Type definitionType;

        public TypedObjectProvider(Type definitionType)
        {
            this.definitionType = definitionType;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // facility must not be null, because facility.HXo is read immediately. Find returns
            // the first match in list order.
            App.Elements.ElementDefinitionBase definition = App.Elements.ElementDefinitionBase.GetAllDefinitions(facility.HXo).Find(new System.Predicate<App.Elements.ElementDefinitionBase>(this.IsOfType));
            // Eight types have a fallback lookup. Any other type with no listed definition leaves
            // definition null, and no choices are added.
            if (definition == null)
            {
                if (this.definitionType == typeof(App.Facility.FacilityModel))
                {
                    definition = App.Facility.FacilityModel.Get(facility.HXo);
                }
                else if (this.definitionType == typeof(AgentModel.FixedDefinition))
                {
                    definition = AgentModel.FixedDefinition.GetFromContext(facility.HXo);
                }
                else if (this.definitionType == typeof(App.Links.LinkElement))
                {
                    definition = App.Links.LinkElement.GetFromContext(facility.HXo);
                }
                else if (this.definitionType == typeof(App.Containers.NodeObject))
                {
                    definition = App.Containers.NodeObject.GetFromContext(facility.HXo);
                }
                else if (this.definitionType == typeof(AgentModel.AgentDefinition))
                {
                    definition = AgentModel.AgentDefinition.GetFromContext(facility.HXo);
                }
                else if (this.definitionType == typeof(App.Containers.EntityDefinition))
                {
                    definition = App.Containers.EntityDefinition.GetFromContext(facility.HXo);
                }
                else if (this.definitionType == typeof(App.Transporters.TransporterDefinition))
                {
                    definition = App.Transporters.TransporterDefinition.GetFromContext(facility.HXo);
                }
                else if (this.definitionType == typeof(App.Tokens.TokenDefinition))
                {
                    // TokenDefinition uses Resolve, where the other fallbacks use Get or
                    // GetFromContext.
                    definition = App.Tokens.TokenDefinition.Resolve(facility.HXo);
                }
            }
            if (definition != null)
            {
                // The last argument is always true here, whereas ExpressionObjectProvider computes
                // it from the referenced object.
                AutoCompleteHelper.AddAutoCompleteChoices(definition, choices, options, facility, true);
            }
        }

        public IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // Always null, ending the completion chain at the typed definition's own members.
            return null;
        }

        private bool IsOfType(App.Elements.ElementDefinitionBase definition)
        {
            return definition.GetType() == this.definitionType;
        }
    }
}
