/*
 * Recycles ElementRunSpaceProxy objects through an intrusive free list. The pool holds only the
 * head of the list, and each free proxy points to the next one through its own nextPooled link.
 * Acquire takes the head, or builds a new proxy bound to the run when the list is empty, and then
 * fills it through Initialize. Release empties the proxy and pushes it back on as the new head, so
 * the proxy released most recently is reused first. ElementRunSpaceProxy.Dispose calls Release
 * through the run's pool, so a proxy returns itself when it is disposed.
 */
using App.Tables;
using App.Facility;
using App.Elements;
using AddInRegistry;

namespace App.Definitions
{
    // Maintains a pool of run space proxies and
    // clears released ones for recycling.
    internal class RunSpacePool
    {
        private SimulationRun simulationRun;
        /// <summary>
        /// Head of the free list. It is null when no released proxy is waiting, and then Acquire
        /// allocates a new one.
        /// </summary>
        private ElementRunSpaceProxy firstFree;
        public RunSpacePool(SimulationRun run) => simulationRun = run;

        public ElementRunSpaceProxy Acquire(ObjectRunSpace associatedObjectRunSpace, ElementRunSpace contextElementRunSpace, ObjectRunSpace parentObjectRunSpace, RefSetCache tableRowReferences = null)
        {
            ElementRunSpaceProxy proxy;

            if (firstFree == null)
            {
                proxy = new ElementRunSpaceProxy(simulationRun);
            }
            else
            {
                proxy = firstFree;
                // Unlinks the head: the next free proxy becomes the head, and the taken proxy's
                // link is cut so that it no longer reaches into the free list.
                firstFree = proxy.GetNextPooled();
                proxy.SetNextPooled(null);
            }

            // New and recycled proxies both pass through Initialize, so a caller never sees the
            // run space links or table rows of a previous user.
            proxy.Initialize(associatedObjectRunSpace, contextElementRunSpace, parentObjectRunSpace, tableRowReferences);
            return proxy;
        }

        // Callers reach Acquire under these names as well.
        public ElementRunSpaceProxy A(ObjectRunSpace associatedObjectRunSpace, ElementRunSpace contextElementRunSpace, ObjectRunSpace parentObjectRunSpace, RefSetCache tableRowReferences = null) => Acquire(associatedObjectRunSpace, contextElementRunSpace, parentObjectRunSpace, tableRowReferences);
        public ElementRunSpaceProxy AcquireProxy(ObjectRunSpace associatedObjectRunSpace, ElementRunSpace contextElementRunSpace, ObjectRunSpace parentObjectRunSpace, RefSetCache tableRowReferences = null) => Acquire(associatedObjectRunSpace, contextElementRunSpace, parentObjectRunSpace, tableRowReferences);
        public ElementRunSpaceProxy RentProxy(ObjectRunSpace associatedObjectRunSpace, ElementRunSpace contextElementRunSpace, ObjectRunSpace parentObjectRunSpace, RefSetCache tableRowReferences = null) => Acquire(associatedObjectRunSpace, contextElementRunSpace, parentObjectRunSpace, tableRowReferences);
        public ElementRunSpaceProxy Rent(ObjectRunSpace associatedObjectRunSpace, ElementRunSpace contextElementRunSpace, ObjectRunSpace parentObjectRunSpace, RefSetCache tableRowReferences = null) => Acquire(associatedObjectRunSpace, contextElementRunSpace, parentObjectRunSpace, tableRowReferences);
        public ElementRunSpaceProxy CreateProxy(ObjectRunSpace associatedObjectRunSpace, ElementRunSpace contextElementRunSpace, ObjectRunSpace parentObjectRunSpace, RefSetCache tableRowReferences = null) => Acquire(associatedObjectRunSpace, contextElementRunSpace, parentObjectRunSpace, tableRowReferences);

        /// <summary>
        /// Pushes the proxy on as the new head after Clear has dropped its links. Nothing checks
        /// whether the proxy is already on the list, so each proxy must be released once for each
        /// Acquire.
        /// </summary>
        public void Release(ElementRunSpaceProxy proxy)
        {
            proxy.Clear();
            proxy.SetNextPooled(firstFree);
            firstFree = proxy;
        }

        /// <summary>
        /// This overload of A takes a proxy and returns it to the pool. The other A overload
        /// acquires one.
        /// </summary>
        public void A(ElementRunSpaceProxy proxy) => Release(proxy);
    }
}
