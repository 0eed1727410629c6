/*
 * Configuration and lifecycle hooks. __Initialize receives the IBradeLor server, default tenant
 * options, a license directory, a multitenant flag and a log callback, and __Terminate ends that
 * lifecycle.
 */
using System;
using System.Threading.Tasks;

namespace BrideLin;


public interface IBradeLorConfig
{
    void MigrateDatabaseToLatest(string[] permissionNames);
    string BaseTempWriteableLocalDirectory { get; set; }
    EndpointConfig EndpointConfig { get; }
    /// <summary>
    /// A function rather than a flag, so its answer is fetched each time it is invoked and can
    /// change at runtime.
    /// </summary>
    System.Func<bool> AllowPublicAPIPurposeToCallPrivateAPIFunc { get; set; }
    Task __Initialize(IBradeLor server, string defaultTenantOptions, string licenseDirectory, bool bMultitenant, Action<string> logMessage);
    void __Terminate();
    string Edition { get; }
    void LoadUserExtensions(string extensionsDir);

    string __GetDefaultLocalFileStorageFolder();

    bool IsLicensedHostName(string hostName);
}
