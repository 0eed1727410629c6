/*
 * Returns the names of the BML entries in the object's DFC list whose av() check is false.
 */
using s;

namespace Harvesting
{
    internal class NamedItemHarvester : Numeric.NameHarvester
    {
        protected override string[] HarvestNamesFrom(ModelObject y)
        {
            return y.DFC.FindAll(x => !x.BML.av()).ConvertAll(x => x.BML.Name).ToArray();
        }
    }
}
