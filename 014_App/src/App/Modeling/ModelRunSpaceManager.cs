/*
 * Builds the per-run state for this model item as a reference run space, choosing between two
 * implementations.
 */
using CollectionWrappers;
using Harvesting;
using Numeric;
using EvaluationResult = App.Elements.ElementRunSpace;
using ModelValue = App.Model.StateRunSpace;

namespace App.Modeling
{
    internal class ModelRunSpaceManager : ModelItem
    {
        public ModelRunSpaceManager(ModelSpace y, HostOptions z) : base(y, z) { }

        public override ModelValue CreateStateRunSpace(EvaluationResult y)
        {
            // When w() returns true the alternate class is built; either way it gets this manager
            // and the given element.
            if (w())
                return new ReferenceElementRunSpaceAlt(this, y);
            return new ReferenceElementRunSpace(this, y);
        }
    }
}
