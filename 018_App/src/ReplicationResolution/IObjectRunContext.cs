/*
 * Gives a running trace listener the element, associated object, parent object and model run
 * spaces it runs in, plus the table row references in effect.
 */
namespace ReplicationResolution {
    internal interface IObjectRunContext : PooledBuffers.ITraceListener {
        global::App.Elements.ElementRunSpace ContextElementRunSpace { get; }
        global::App.Facility.ObjectRunSpace AssociatedObjectRunSpace { get; }
        global::App.Facility.ObjectRunSpace ParentObjectRunSpace { get; }
        Q.ElementBase ModelRunSpace { get; }
        Statistics.TableRowReferences GetTableRowReferences();
    }
}
