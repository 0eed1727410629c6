/*
 * Carries a user name and a compute time limit, gated by SetComputeTimeLimitForUser.
 */
using System;

namespace BrideLin.Commands
{
    public class SetComputeTimeLimitForUser : ICommand
    {
        public string UserName { get; set; }
        /// <summary>
        /// Nullable, so the command can carry no limit at all as well as a concrete TimeSpan.
        /// </summary>
        public TimeSpan? ComputeTimeLimit { get; set; }
        public string CommandDescription => "Set compute time limit for user";
        public PermissionEnum RequiredPermission => PermissionEnum.SetComputeTimeLimitForUser;
    }
}
