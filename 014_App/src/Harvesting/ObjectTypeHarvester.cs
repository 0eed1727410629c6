/*
 * Returns, in list order, the names of the entries in the object's DFc list whose CwO is a
 * TElement.
 */
using s;

namespace Harvesting
{
    internal class ObjectTypeHarvester<TElement> : Numeric.NameHarvester where TElement : ModelItemBase
    {
        protected override string[] HarvestNamesFrom(ModelObject y)
        {
            return y.DFc.FindAll(x => x.CwO is TElement).ConvertAll(x => x.CwO.Name).ToArray();
        }
    }
}
