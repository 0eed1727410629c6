/*
 * Provides completion for a dotted member path on an element definition. Listing choices is
 * delegated to the definition itself. Navigation either extends the path by one member or hands
 * off to a provider chosen from the matched function's info. extraOptions travel with each
 * provider and are OR-ed into every request it serves.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using App.Memory;
using Csv;
using Dorvetec;

namespace AutoCompleteProviders
{
    internal sealed class ExpressionPathProvider : IAutoCompleteSource
    {
        private App.Elements.ElementDefinitionBase definition;
        private string path;
        private AutoCompleteOptions extraOptions;

        public ExpressionPathProvider(App.Elements.ElementDefinitionBase definition, string path, AutoCompleteOptions extraOptions)
        {
            this.definition = definition;
            this.path = path;
            this.extraOptions = extraOptions;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            options |= this.extraOptions;
            this.definition.AddAutoCompleteChoices(choices, this.path, options);
        }

        public IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // Member names are checked first and against the full text, so a member that matches
            // wins over any function of the same name.
            foreach (string member in App.Support.FunctionLookup.GetFunctionNameList(this.definition, this.path, true, true, true, true, true, true))
            {
                if (NameComparer.a(text, member))
                {
                    options |= this.extraOptions;
                    // The new provider takes the caller's options merged with extraOptions as its
                    // own extra options. For example, path "Stock" and member "Items" give
                    // "Stock.Items".
                    return new ExpressionPathProvider(this.definition, this.path + "." + member, options);
                }
            }
            // The text up to the first parenthesis is taken as the function name, so "HitCount(
            // type, areaOrBin )" becomes "HitCount"; text without a parenthesis is used whole.
            string functionName = text.Contains("(") ? text.Substring(0, text.IndexOf("(")) : text;
            foreach (string function in App.Support.FunctionLookup.GetFunctionNameCollection(this.definition, this.path, true, true, true, true, true, true))
            {
                if (NameComparer.a(functionName, function))
                {
                    // The info is looked up with the typed name rather than the matched list
                    // entry.
                    App.Support.FunctionInfo info = App.Support.FunctionLookup.GetFunctionInfo(this.definition, this.path + "." + functionName);
                    // A special function keeps its own state-reference provider. Other functions
                    // map six reference result types to shared singleton providers.
                    if (info.IsSpecial)
                    {
                        return new ExpressionObjectProvider(info);
                    }
                    if (info.ResultType == ExpressionResultType.Location)
                    {
                        return LocationProvider.GetInstance();
                    }
                    if (info.ResultType == ExpressionResultType.ScheduleReference)
                    {
                        return DateTimeFunctionsProvider.GetInstance();
                    }
                    if (info.ResultType == ExpressionResultType.TaskReference)
                    {
                        return TaskAutoCompleteProvider.GetInstance();
                    }
                    if (info.ResultType == ExpressionResultType.StockReplenishmentOrderReference)
                    {
                        return StockTransferProvider.GetInstance();
                    }
                    if (info.ResultType == ExpressionResultType.StockRequirementReference)
                    {
                        return StockRequirementProvider.GetInstance();
                    }
                    if (info.ResultType == ExpressionResultType.StorageStockReservationReference)
                    {
                        return StorageStockProvider.GetInstance();
                    }
                    // A matched function with any other result type ends the search with null
                    // instead of trying later names.
                    return null;
                }
            }
            return null;
        }
    }
}
