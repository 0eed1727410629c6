/*
 * Lists the members of a stock requirement as six function choices. It resolves the two
 * object-valued members, Material and Entity, to TypedObjectProvider instances for their
 * definition types. It is a stateless singleton reached from RequirementProvider,
 * StorageStockProvider and ExpressionPathProvider.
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
    internal sealed class StockRequirementProvider : IAutoCompleteSource
    {
        private static StockRequirementProvider instance;

        /// <summary>
        /// The static constructor builds the only instance, and the private constructor keeps other
        /// code from creating more.
        /// </summary>
        static StockRequirementProvider()
        {
            StockRequirementProvider.instance = new StockRequirementProvider();
        }

        private StockRequirementProvider()
        {
        }

        public static StockRequirementProvider GetInstance()
        {
            return StockRequirementProvider.instance;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // With Member10 in options, nothing is added.
            if (!options.HasFlag(AutoCompleteOptions.Member10))
            {
                AutoCompleteChoice choice = new AutoCompleteChoice("IDNumber", AutoCompleteChoiceType.Function, 2, ResourceStrings.aMk(), null);
                choice.A(true);
                choices.Add(choice);
                // Material and Entity also call a with true, and they are exactly the two names
                // that GetAutoCompleteObject resolves.
                choice = new AutoCompleteChoice("Material", AutoCompleteChoiceType.Function, 2, ResourceStrings.aML(), null);
                choice.A(true);
                choice.a(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("Quantity", AutoCompleteChoiceType.Function, 2, ResourceStrings.aMl(), null);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("UnreservedQuantity", AutoCompleteChoiceType.Function, 2, ResourceStrings.aMM(), null);
                choice.A(true);
                choices.Add(choice);
                // The choice text includes the argument names, unlike the bare member names around
                // it.
                choice = new AutoCompleteChoice("HitCount( type, areaOrBin )", AutoCompleteChoiceType.Function, 2, ResourceStrings.aMK(), null);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("Entity", AutoCompleteChoiceType.Function, 2, ResourceStrings.aMj(), null);
                choice.A(true);
                choice.a(true);
                choices.Add(choice);
            }
        }

        public IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // A new TypedObjectProvider is made on each call. Unmatched text, including the other
            // four members, returns null.
            if (NameComparer.a(text, "Material"))
            {
                return new TypedObjectProvider(typeof(App.Inventory.MaterialElement));
            }
            if (NameComparer.a(text, "Entity"))
            {
                return new TypedObjectProvider(typeof(App.Containers.EntityDefinition));
            }
            return null;
        }
    }
}
