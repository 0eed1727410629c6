using System;
using System.Linq;
using App.Bindings;
using App.Elements;
using App.Facility;

namespace App.Model
{
    /// <summary>
    /// Harvests the instance names of the child objects of a given type.
    /// </summary>
    internal class TypedChildHarvester<T0> : HarvesterBase where T0 : Element
    {
        /// <summary>
        /// Offers only the direct children of type T0, by instance name; a current element that is
        /// not a FacilityModel offers none.
        /// </summary>
        protected override String[] HarvestNamesFrom(Element current)
        {
            if (current.definition is FacilityModel currentModelElement)
            {
                return currentModelElement.Elements3.
                    Where(child => child is T0).
                    Select(child => child.InstanceName).
                    ToArray<string>();
            }
            return new String[] { };
        }
    }
}
