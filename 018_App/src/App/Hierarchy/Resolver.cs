/*
 * Both overloads funnel into the inherited four-argument Resolve, supplying index -1 when none is
 * given and a null run context.
 */
namespace App.Hierarchy
{
    internal class Resolver : ParameterGrid.LinkedBehavior
    {
        public Resolver(ResolverDefinition definition, Outflow.ElementOwner owner) : base(definition, owner)
        {
        }
        public Results.ResolvedItem Resolve(ReplicationResolution.IObjectRunContext context, global::App.Facility.ObjectRunSpace target)
        {
            return this.Resolve(context, target, -1);
        }
        public Results.ResolvedItem Resolve(ReplicationResolution.IObjectRunContext context, global::App.Facility.ObjectRunSpace target, int index)
        {
            // The as cast yields null, not an exception, when the inherited result is not a
            // ResolvedItem.
            return this.Resolve(context, target, index, (RunContext)null) as Results.ResolvedItem;
        }
    }
}
