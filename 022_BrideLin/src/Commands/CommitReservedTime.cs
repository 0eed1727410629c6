/*
 * Carries an amount of reserved time to commit under the CommitReservedTime permission.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CommitReservedTime : ICommand
    {
        /// <summary>
        /// Defaults to TimeSpan.Zero when omitted; no attribute limits its sign or size.
        /// </summary>
        public TimeSpan TimeToCommit { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Committed reserve time.";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CommitReservedTime;
            }
        }
    }
}
