/*
 * Converts a tenant's byte storage count into gigabytes using 1024-based units.
 */
using System;

namespace BrideLin
{
	public static class BradeLorSystemAdministrationExtensions
	{
		public static async System.Threading.Tasks.Task<double> GetTenantStorageUsedInGB(this IBradeLorSystemAdministration systemAdmin, string tenantName)
		{
			var bytes = await systemAdmin.GetTenantStorageUsedInBytes(tenantName);

			return Math.Round(bytes / (1024.0 * 1024.0 * 1024.0), 4);
		}
	}
}
