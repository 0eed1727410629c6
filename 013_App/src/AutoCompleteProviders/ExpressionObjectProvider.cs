/*
 * Supplies completion choices and next-level completion sources for a function's state reference.
 * Both are delegated to AutoCompleteHelper along with the object obtained through StateReference.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using App.Memory;
using Dorvetec;

namespace AutoCompleteProviders
{
    internal sealed class ExpressionObjectProvider : IAutoCompleteSource
    {
        private readonly App.Support.FunctionInfo function;

        public ExpressionObjectProvider(App.Support.FunctionInfo function)
        {
            this.function = function;
        }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            // Member7 is added only to the local copy of options, so the caller's value is
            // unchanged.
            if (this.function.IsPopulation)
            {
                options |= AutoCompleteOptions.Member7;
            }
            // The final flag is true when the referenced object is a FacilityModel and the
            // function is not a population, or when it is a TokenDefinition. A null StateReference
            // makes the object null and the flag false.
            AutoCompleteHelper.AddAutoCompleteChoices(this.function.StateReference?.a(), choices, options, facility, (object)this.function.StateReference?.a() is App.Facility.FacilityModel && !this.function.IsPopulation || (object)this.function.StateReference?.a() is App.Tokens.TokenDefinition);
        }

        public IAutoCompleteSource GetAutoCompleteObject(string text, AutoCompleteOptions options, App.Facility.FacilityModel facility)
        {
            if (this.function.IsPopulation)
            {
                options |= AutoCompleteOptions.Member7;
            }
            // Uses the same option and flag rules as GetAutoCompleteChoices, so listing and
            // navigation agree.
            return AutoCompleteHelper.FindAutoCompleteObject(this.function.StateReference?.a(), text, options, facility, (object)this.function.StateReference?.a() is App.Facility.FacilityModel && !this.function.IsPopulation || (object)this.function.StateReference?.a() is App.Tokens.TokenDefinition);
        }
    }
}
