/*
 * Collects the instance names of TElement objects in the dhx collection of the facility model that
 * owns the given object. An owner that is not a facility model yields no names.
 */
using System.Linq;
using s;

namespace Harvesting
{
    internal class ChildObjectHarvester<TElement> : Numeric.NameHarvester where TElement : ModelObject
    {
        protected override string[] HarvestNamesFrom(ModelObject y)
        {
            global::App.Facility.FacilityModel wn = y.Ctu as global::App.Facility.FacilityModel;
            if (wn != null)
            {
                return wn.dhx.Where(x => x is TElement).Select(x => x.InstanceName).ToArray();
            }
            return new string[0];
        }
    }
}
