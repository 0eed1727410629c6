/*
 * Tenant-level administration, keyed mostly by tenant name. It covers adding, listing and editing
 * tenants; compute-time limits, usage and reservations; seat counts per license kind; storage
 * figures; database and file-storage checks; and license setup and usage. Methods that check
 * license usage take an untyped tenant context object instead of a name. Nullable annotations are
 * enabled, so unmarked string parameters and Tenant results are declared non-nullable.
 */
using BrideLin.DTO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

#nullable enable
namespace BrideLin;
public interface IBradeLorSystemAdministration
{
    bool AddTenant(string tenantName, string tenantOptions);
    /// <summary>
    /// Returns an IDisposable that the caller owns and must dispose, for example with using.
    /// </summary>
    IDisposable CreateTenantContext(string tenantName);
    IEnumerable<string> GetTenants();
    /// <summary>
    /// Two lookups, by name or by numeric id, both declared to return a non-nullable Tenant.
    /// </summary>
    Tenant GetTenant(string tenantName);
	Tenant GetTenant(int id);
	bool EditTenant(Tenant tenant);
    /// <summary>
    /// Compute time is set and read as TimeSpan per tenant: a limit, the amount used and a reserved
    /// amount. Only the amount used has no setter.
    /// </summary>
    void SetTenantComputeTimeLimit(string tenantName, TimeSpan computeTime);
	TimeSpan GetTenantComputeTimeLimit(string tenantName);
	TimeSpan GetTenantComputeTimeUsed(string tenantName);
	void SetTenantReservedComputeTime(string tenantName, TimeSpan reserveredTime);
	TimeSpan GetTenantReservedComputeTime(string tenantName);
    /// <summary>
    /// Seat counts come in Set/Get pairs for users, schedulers, experimenters, OptQuest and
    /// essentials, the same five kinds as the usage-status methods below.
    /// </summary>
    void SetTenantUserCount(string tenantName, int count);
    int GetTenantUserCount(string tenantName);
	void SetTenantSchedulerCount(string tenantName, int count);
	int GetTenantSchedulerCount(string tenantName);
	void SetTenantExperimenterCount(string tenantName, int count);
	int GetTenantExperimenterCount(string tenantName);
	void SetTenantOptQuestCount(string tenantName, int count);
	int GetTenantOptQuestCount(string tenantName);
	void SetTenantEssentialsCount(string tenantName, int count);
	int GetTenantEssentialsCount(string tenantName);
	bool NeedsFirstAccountCreated(string tenantName);
    /// <summary>
    /// Operations are listed per tenant but resolved or unresolved by integer id, and each change
    /// carries notes.
    /// </summary>
    TenantReservedTimeCommitOperation[] GetReservedTimeCommitOperations(string tenantName);
    void ResolveReserveTimeCommitOperation(int id, string notes);
    void UnresolveReserveTimeCommitOperation(int id, string notes);

    /// <summary>
    /// The limit and project sizes are in gigabytes while usage comes back asynchronously in bytes,
    /// so convert before comparing them.
    /// </summary>
    int GetTenantStorageLimitInGB(string tenantName);
    Task<long> GetTenantStorageUsedInBytes(string tenantName);
    ProjectStorageDetails[] ProjectListWithSizeInGB(string tenantName);

    void CheckDbConnection();
    Task TestRemoteFileStorageAndSetupDbLocalFileStorageIfNecessary();

    void SetLicenseDirectoryBase(string directory);
	void SetLicenseThrowIOExceptions(bool bThrow);
    void ApplyLicenseKey(string licenseKey);
    bool CheckCoreLicense();
    /// <summary>
    /// The count check and every usage-status method take an object tenantContext rather than a
    /// tenant name.
    /// </summary>
    void CheckUserLicenseCounts(object tenantContext);
    /// <summary>
    /// Returns DateTime?, so callers must handle null as well as a date.
    /// </summary>
    DateTime? LicenseExpiration();
    LicenseUsageStatus UserLicenseUsage(object tenantContext);
    LicenseUsageStatus ExperimentorLicenseUsage(object tenantContext);
    LicenseUsageStatus SchedulerLicenseUsage(object tenantContext);
    LicenseUsageStatus OptQuestLicenseUsage(object tenantContext);
    LicenseUsageStatus EssentialsLicenseUsage(object tenantContext);
    bool NeedsLicenseEntered();


    IEnumerable<SystemMessage> SystemMessages { get; }

	bool TenantStorageLimits { get; }

}

/// <summary>
/// MoreLicensesAvailable is 0 and therefore the default value.
/// </summary>
public enum LicenseUsageStatus { MoreLicensesAvailable, AllLicensesAssigned, OverProvisioned };
