/*
 * Offers a single "Requirement" completion choice under the name "Stock" and navigates from it to
 * the shared StockRequirementProvider.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using AddInContexts;
using App.Memory;
using Csv;
using Dorvetec;

namespace AutoCompleteProviders
{
    internal sealed class RequirementProvider : IAutoCompleteSource
    {
        private static RequirementProvider instance;

        /// <summary>
        /// Creates the singleton. The field is not read-only, but in this class only this
        /// constructor assigns it.
        /// </summary>
        static RequirementProvider()
        {
            RequirementProvider.instance = new RequirementProvider();
        }

        private RequirementProvider()
        {
        }

        public static RequirementProvider GetInstance()
        {
            return RequirementProvider.instance;
        }

        public string GetName()
        {
            return "Stock";
        }

        public string GetDescription()
        {
            return ResourceStrings.aME();
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // Member10 suppresses the choice. Unlike NamedValueProvider's choice, this one also
            // calls a with true, and its name is the one GetAutoCompleteObject resolves.
            if (!options.HasFlag(AutoCompleteOptions.Member10))
            {
                AutoCompleteChoice choice = new AutoCompleteChoice("Requirement", AutoCompleteChoiceType.Function, 2, ResourceStrings.aMe(), null);
                choice.A(true);
                choice.a(true);
                choices.Add(choice);
            }
        }

        public IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // Any text for which NameComparer.a returns false against "Requirement" yields null.
            if (NameComparer.a(text, "Requirement"))
            {
                return StockRequirementProvider.GetInstance();
            }
            return null;
        }
    }
}
