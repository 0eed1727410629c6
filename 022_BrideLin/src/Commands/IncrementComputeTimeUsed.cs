/*
 * Carries an amount of compute time to add, gated by the StartExperimentRun permission.
 */
using System;

namespace BrideLin.Commands
{
    public class IncrementComputeTimeUsed : ICommand
    {
        public TimeSpan TimeSpan { get; set; }
        public PermissionEnum RequiredPermission => PermissionEnum.StartExperimentRun;
        /// <summary>
        /// The description embeds TimeSpan.ToString(), so 90 minutes reads "Increment time used by
        /// 01:30:00".
        /// </summary>
        public string CommandDescription => $"Increment time used by {TimeSpan}";
    }
}
