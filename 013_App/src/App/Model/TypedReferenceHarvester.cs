using System;
using System.Collections.Generic;
using App.Bindings;
using App.Elements;

namespace App.Model
{
    /// <summary>
    /// Harvests the names of the states of an element that refer to a given type.
    /// </summary>
    internal class TypedReferenceHarvester<T0> : HarvesterBase where T0 : StateVariable2
    {
        /// <summary>
        /// Offers states whose element is of type T0, named by the element's name.
        /// </summary>
        protected override String[] HarvestNamesFrom(Element current)
        {
            List<StateValueProperty> currentStates = current.States;
            List<StateValueProperty> matchingStates = currentStates.FindAll(state => state.Element is T0);

            List<String> matchingNames = matchingStates.ConvertAll(state => state.Element.Name);

            return matchingNames.ToArray();
        }
    }
}
