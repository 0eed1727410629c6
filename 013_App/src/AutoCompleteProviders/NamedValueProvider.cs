/*
 * Offers a single completion choice whose text comes from Engine.PropertyNames, exposed as a
 * shared singleton that allows no further navigation.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using AddInContexts;
using App.Memory;
using Dorvetec;

namespace AutoCompleteProviders
{
    internal sealed class NamedValueProvider : IAutoCompleteSource
    {
        private static readonly NamedValueProvider instance;

        /// <summary>
        /// The static constructor creates the single instance and the private constructor prevents
        /// others. The class has no instance state, so every caller sees the same behaviour.
        /// </summary>
        static NamedValueProvider()
        {
            NamedValueProvider.instance = new NamedValueProvider();
        }

        private NamedValueProvider()
        {
        }

        public static NamedValueProvider GetInstance()
        {
            return NamedValueProvider.instance;
        }

        public string GetName()
        {
            return Engine.PropertyNames.MatrixName;
        }

        public string GetDescription()
        {
            return ResourceStrings.gg();
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // When options carry Member10, no choice is added.
            if (!options.HasFlag(AutoCompleteOptions.Member10))
            {
                AutoCompleteChoice choice = new AutoCompleteChoice(Engine.PropertyNames.NameName, AutoCompleteChoiceType.Function, 2, ResourceStrings.gG(), null);
                choice.A(true);
                choices.Add(choice);
            }
        }

        public IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // Always null, so completion cannot go deeper than this provider.
            return null;
        }
    }
}
