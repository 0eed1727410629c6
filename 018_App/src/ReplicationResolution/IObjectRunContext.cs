namespace ReplicationResolution {
    /// <summary>
    /// A run context is also a trace listener, so anything that holds one can send trace output
    /// through it.
    /// </summary>
    public interface IObjectRunContext : PooledBuffers.ITraceListener {
        Q.ElementRunSpaceBase ContextElementRunSpace { get; }
        App.Processing.AssociatedObject AssociatedObjectRunSpace { get; }
        App.Processing.AssociatedObject ParentObjectRunSpace { get; }
        Q.ElementBase ModelRunSpace { get; }
        Statistics.TableRowReferences GetTableRowReferences();
    }
}
