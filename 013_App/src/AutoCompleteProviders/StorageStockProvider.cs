/*
 * Lists five members of a storage stock reservation. Completion continues through its two
 * object-valued members: StockRequirement goes to the shared StockRequirementProvider and
 * StockQuant to a TypedObjectProvider. ExpressionPathProvider returns this provider for
 * StorageStockReservationReference results.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using AddInContexts;
using App.Memory;
using Csv;
using Dorvetec;

namespace AutoCompleteProviders
{
    internal sealed class StorageStockProvider : IAutoCompleteSource
    {
        private static StorageStockProvider instance;

        /// <summary>
        /// The static constructor creates the one instance, and the class holds no instance state.
        /// </summary>
        static StorageStockProvider()
        {
            StorageStockProvider.instance = new StorageStockProvider();
        }

        private StorageStockProvider()
        {
        }

        public static StorageStockProvider GetInstance()
        {
            return StorageStockProvider.instance;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // Nothing is added when options carry Member10.
            if (!options.HasFlag(AutoCompleteOptions.Member10))
            {
                AutoCompleteChoice choice = new AutoCompleteChoice("IDNumber", AutoCompleteChoiceType.Function, 2, ResourceStrings.aMN(), null);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("Type", AutoCompleteChoiceType.Function, 2, ResourceStrings.aMP(), null);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("Quantity", AutoCompleteChoiceType.Function, 2, ResourceStrings.aMn(), null);
                choice.A(true);
                choices.Add(choice);
                // StockRequirement and StockQuant call a with true, and they are the only names
                // GetAutoCompleteObject resolves. IDNumber, Type and Quantity return null.
                choice = new AutoCompleteChoice("StockRequirement", AutoCompleteChoiceType.Function, 2, ResourceStrings.aMo(), null);
                choice.A(true);
                choice.a(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("StockQuant", AutoCompleteChoiceType.Function, 2, ResourceStrings.aMO(), null);
                choice.A(true);
                choice.a(true);
                choices.Add(choice);
            }
        }

        public IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // Reuses the requirement singleton, so the same six requirement members are offered
            // here as under RequirementProvider.
            if (NameComparer.a(text, "StockRequirement"))
            {
                return StockRequirementProvider.GetInstance();
            }
            if (NameComparer.a(text, "StockQuant"))
            {
                // StockQuantDefinition has no dedicated fallback in TypedObjectProvider. Choices
                // therefore appear only when the facility's definitions include one of exactly
                // that type.
                return new TypedObjectProvider(typeof(App.Inventory.StockQuantDefinition));
            }
            return null;
        }
    }
}
