using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace App.Resolving
{
    internal class RunSpaceFactory : App.Validation.RunSpaceFactoryBase
    {
    public RunSpaceFactory(HostContext hostContext, Numeric.HostOptions t) : base(hostContext,t)
    {
    }

        /// <summary>
        /// Create the runspace for the state component
        /// </summary>
        /// <param name="flowContext">The context of the flow</param>
        public override global::App.Model.StateRunSpace CreateStateRunSpace(global::App.Elements.ElementRunSpace flowContext)
        {
            // Create the object state
            CollectionWrappers.RateRunSpace objectState = new CollectionWrappers.RateRunSpace(this, flowContext);

            // Returned as the general ModelValue, so callers of the factory see only the base
            // state interface, not RateRunSpace.
            return objectState;
        }
    }
}
