using System.Configuration;
using System.Data;
using System.Data.Common;

namespace Dorvetec
{
    /// <summary>
    /// Registers a data provider by its invariant name so that
    /// System.Data.Common.DbProviderFactories.GetFactory finds it: the framework reads its providers
    /// from the system.data configuration table, and the provider is added there as a row.
    /// </summary>
    internal static class DbProviderFactories
    {
        public static void RegisterFactory(string providerInvariantName, DbProviderFactory factory)
        {
            DataTable providers = ((DataSet)ConfigurationManager.GetSection("system.data")).Tables["DbProviderFactories"];
            // A later registration under the same name replaces the earlier one.
            for (int i = providers.Rows.Count - 1; i >= 0; i--)
            {
                if ((string)providers.Rows[i]["InvariantName"] == providerInvariantName)
                    providers.Rows.RemoveAt(i);
            }
            providers.Rows.Add(providerInvariantName, providerInvariantName, providerInvariantName, factory.GetType().AssemblyQualifiedName);
        }
    }
}
