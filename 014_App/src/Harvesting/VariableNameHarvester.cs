/*
 * Lists the instance names in the owning facility model's dhy collection, skipping each entry
 * whose CM() is true. An owner that is not a facility model yields an empty array.
 */
using System.Linq;
using s;

namespace Harvesting
{
    internal class VariableNameHarvester : Numeric.NameHarvester
    {
        protected override string[] HarvestNamesFrom(ModelObject y)
        {
            global::App.Facility.FacilityModel wn = y.Ctu as global::App.Facility.FacilityModel;
            if (wn != null)
            {
                return wn.dhy.Where(x => !x.CM()).Select(x => x.InstanceName).ToArray();
            }
            return new string[0];
        }
    }
}
