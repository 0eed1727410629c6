/*
 * Returns what the model context's A gives for registry key Cou. It supplies a lambda that builds
 * a PQ from a thread id, a location and a pooling value, each read through gq.A(cache).
 */
namespace Buffering
{
    internal static class ResultExtensions
    {
        public static App.Batching.ITempDbStoreFactory GetResultRecord(this global::AgentStatistics.ModelContext store) =>
            store.A<App.Batching.ITempDbStoreFactory>(global::AgentStatistics.ModelContext.RegistryKey.Cou, (cache) =>
            {
                // A configured thread id is used when present; otherwise the id of the thread
                // running the lambda is used.
                var configuredThreadId = App.Batching.gq.A(cache)!.A();
                var threadId = configuredThreadId.HasValue
                    ? configuredThreadId.GetValueOrDefault()
                    : System.Threading.Thread.CurrentThread.ManagedThreadId;
                var location = App.Batching.gq.A(cache)!.a();
                var pooling = App.Batching.gq.A(cache)!.B();
                return new App.Entities.PQ(threadId, location, pooling);
            });
    }
}
