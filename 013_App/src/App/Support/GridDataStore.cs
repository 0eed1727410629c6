/*
 * Reads and writes the grid provider collection stored in a model context under the GridProviders
 * key.
 */
using AgentStatistics;

namespace App.Support
{
    internal class GridDataStore
    {
        public static IGridProviderCollection GetState(ModelContext context)
        {
            return context.Get<IGridProviderCollection>(ModelContext.ModelKeys.GridProviders);
        }

        public static void SetState(ModelContext context, IGridProviderCollection providers)
        {
            context.Set(ModelContext.ModelKeys.GridProviders, (object)providers);
        }
    }
}
