/*
 * Lists seven members of a stock replenishment order and resolves the five object-valued ones to
 * TypedObjectProvider instances. This lets completion continue into material, inventory and site
 * object definitions. ExpressionPathProvider returns this singleton for
 * StockReplenishmentOrderReference results.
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
    internal sealed class StockTransferProvider : IAutoCompleteSource
    {
        private static StockTransferProvider instance;

        /// <summary>
        /// The single instance is made once by the static constructor; the constructor is private
        /// and there is no instance state.
        /// </summary>
        static StockTransferProvider()
        {
            StockTransferProvider.instance = new StockTransferProvider();
        }

        private StockTransferProvider()
        {
        }

        public static StockTransferProvider GetInstance()
        {
            return StockTransferProvider.instance;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // Member10 in options suppresses every choice.
            if (!options.HasFlag(AutoCompleteOptions.Member10))
            {
                // Each of the first five choices calls a with true before calling A with true;
                // these are the five names that GetAutoCompleteObject resolves.
                AutoCompleteChoice choice = new AutoCompleteChoice("Material", AutoCompleteChoiceType.Function, 2, ResourceStrings.sV(), null);
                choice.a(true);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("SourceInventory", AutoCompleteChoiceType.Function, 2, ResourceStrings.sW(), null);
                choice.a(true);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("SourceSiteObject", AutoCompleteChoiceType.Function, 2, ResourceStrings.sw(), null);
                choice.a(true);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("DestinationInventory", AutoCompleteChoiceType.Function, 2, ResourceStrings.st(), null);
                choice.a(true);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("DestinationSiteObject", AutoCompleteChoiceType.Function, 2, ResourceStrings.sU(), null);
                choice.a(true);
                choice.A(true);
                choices.Add(choice);
                // Quantity and LotID call only A, and GetAutoCompleteObject returns null for them.
                choice = new AutoCompleteChoice("Quantity", AutoCompleteChoiceType.Function, 2, ResourceStrings.sv(), null);
                choice.A(true);
                choices.Add(choice);
                choice = new AutoCompleteChoice("LotID", AutoCompleteChoiceType.Function, 2, ResourceStrings.su(), null);
                choice.A(true);
                choices.Add(choice);
            }
        }

        public IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            if (NameComparer.a(text, "Material"))
            {
                return new TypedObjectProvider(typeof(App.Inventory.MaterialElement));
            }
            // Source and destination share a definition type, so either side of the transfer
            // completes with InventoryElement2 members.
            if (NameComparer.a(text, "SourceInventory") || NameComparer.a(text, "DestinationInventory"))
            {
                return new TypedObjectProvider(typeof(App.Inventory.InventoryElement2));
            }
            // Site objects resolve to AgentModel.FixedDefinition. TypedObjectProvider has a
            // dedicated fallback lookup for this type when no listed definition matches.
            if (NameComparer.a(text, "SourceSiteObject") || NameComparer.a(text, "DestinationSiteObject"))
            {
                return new TypedObjectProvider(typeof(AgentModel.FixedDefinition));
            }
            return null;
        }
    }
}
