using System.Linq;
using s;

namespace Harvesting
{
    internal class VariableNameHarvester : Numeric.NameHarvester
    {
        protected override string[] HarvestNamesFrom(ModelObject y)
        {
            W.ElementContainer wn = y.Ctu as W.ElementContainer;
            if (wn != null)
            {
                // Variables matching CM() are not offered, matching the check in
                // VariableValueSelector.
                return wn.dhy.Where(x => !x.CM()).Select(x => x.InstanceName).ToArray();
            }
            // Objects without a container offer no names.
            return new string[0];
        }
    }
}
