using System.Data;
using System.Data.Common;
using System.Reflection;

namespace Dorvetec
{
    /// <summary>
    /// Registers a data provider by its invariant name so that
    /// System.Data.Common.DbProviderFactories.GetFactory finds it. net48 has no RegisterFactory: its
    /// GetFactory looks providers up in the table it read once from the system.data configuration
    /// section, so the provider is added there as a row.
    /// </summary>
    internal static class DbProviderFactories
    {
        public static void RegisterFactory(string providerInvariantName, DbProviderFactory factory)
        {
            var providers = (DataTable)typeof(System.Data.Common.DbProviderFactories).GetMethod("GetProviderTable", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // A later registration under the same name replaces the earlier one.
            DataRow existing = providers.Rows.Find(providerInvariantName);
            if (existing != null)
                providers.Rows.Remove(existing);
            providers.Rows.Add(providerInvariantName, providerInvariantName, providerInvariantName, factory.GetType().AssemblyQualifiedName);
        }
    }
}
