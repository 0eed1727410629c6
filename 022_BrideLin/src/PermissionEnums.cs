/*
 * Groups permissions into fixed sets for system setup, administration and viewing results.
 */
namespace BrideLin
{
    public struct PermissionEnums
    {

        /// <summary>
        /// Expression-bodied, so each read allocates a new array and no caller can alter a shared
        /// copy.
        /// </summary>
        public static PermissionEnum[] SystemSetupPermissions => new[]
        {
            PermissionEnum.IsBootstrapUser,

            PermissionEnum.CreateUser,
            PermissionEnum.EditUser,
            PermissionEnum.EditUserLoginInfo,
            PermissionEnum.QueryUsers,
            PermissionEnum.QueryRoles,

            PermissionEnum.QueryInstalledLicenseInformation,
            PermissionEnum.ValidateLicenseKey,
        };

        /// <summary>
        /// Decides membership by its own case list rather than by reading SystemSetupPermissions,
        /// so a change to either one does not carry over to the other.
        /// </summary>
        public static bool IsSetupPermission(PermissionEnum permission)
        {
            switch (permission)
            {
                case PermissionEnum.QueryRoles:
                case PermissionEnum.CreateUser:
                case PermissionEnum.EditUser:
                case PermissionEnum.QueryUsers:
                case PermissionEnum.ValidateLicenseKey:
                case PermissionEnum.QueryInstalledLicenseInformation:
                case PermissionEnum.IsBootstrapUser:
                    return true;

                default:
                    return false;
            }
        }


        /// <summary>
        /// Grants query access to users, groups, roles, traits, licenses, compute time, the audit
        /// log and tenant info, plus support file download.
        /// </summary>
        public static PermissionEnum[] AdminPermissions()
        {
            return new[]
            {
                PermissionEnum.QueryUsers,
                PermissionEnum.QueryUserGroups,
                PermissionEnum.QueryRoles,

                PermissionEnum.QueryTraits,

                PermissionEnum.QueryInstalledLicenseInformation,

                PermissionEnum.QueryUserComputeTimeInfo,

                PermissionEnum.QueryAuditLog,
                PermissionEnum.QueryTenantInfo,
                PermissionEnum.DownloadFilesForSupport
            };
        }


        /// <summary>
        /// Returns a new two-element array on each call.
        /// </summary>
        public static PermissionEnum[] ResultsViewPermissions() => new[]
        {
            PermissionEnum.QueryPublishedPlanResults,
            PermissionEnum.QueryExperimentResults
        };
    }
}
