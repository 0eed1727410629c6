using System;
using System.Linq;
using App.Bindings;
using App.Elements;
using App.Facility;

namespace App.Model
{
    /// <summary>
    /// Harvests the instance names of the processes that are not bound to an interface process.
    /// </summary>
    internal class ObjectNameHarvester : HarvesterBase
    {
        /// <summary>
        /// Processes bound to an interface process are left out; a current element that is not a
        /// FacilityModel offers no names.
        /// </summary>
        protected override String[] HarvestNamesFrom(Element current)
        {
            if (current.definition is FacilityModel currentModelElement)
            {
                return currentModelElement.Experiments2.
                    Where(process => !process.IsInterfaceProcessBound()).
                    Select(process => process.InstanceName).
                    ToArray<string>();
            }
            return new String[] { };
        }
    }
}
