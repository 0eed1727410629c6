/*
 * Turns a lookup item into a ResolvedItem by passing the context, destination and index on to the
 * inherited A method.
 */
namespace Shapes
{
    internal class LookupResolver : App.Validation.ResolverBase
    {
        public LookupResolver(ItemSource source, Bindings2.ProcessItem item) : base(source, item)
        {
        }
        public Runtime.States.ResolvedItem Resolve(ObjectRuntime.IObjectRunContext context, global::App.Facility.ObjectRunSpace destination)
        {
            // Forwards to the indexed overload with index -1.
            return this.Resolve(context, destination, -1);
        }
        public Runtime.States.ResolvedItem Resolve(ObjectRuntime.IObjectRunContext context, global::App.Facility.ObjectRunSpace destination, int index)
        {
            // The as cast gives null, not an exception, if A returns something that is not a
            // ResolvedItem.
            return this.A(context, destination, index, (global::App.Elements.ElementRunSpace)null) as Runtime.States.ResolvedItem;
        }
    }
}
