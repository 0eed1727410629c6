using System;
using System.ComponentModel;

namespace BrideLin.DTO
{
    /// <summary>
    /// Compute time use and limits for one user and its tenant.
    /// </summary>
    public class UserComputeTimeInfoDTO
    {
        /// <summary> Name of the User.  This is the Email or Username.</summary>
        public string Name { get; set; }

        /// <summary> Time used by the user to date</summary>
        public TimeSpan ComputeTimeUsed { get; set; }

        /// <summary>
        /// Rounds up to a whole minute, e.g. 2 minutes 1 second shows as 3 minutes.
        /// </summary>
        [DisplayName("Time Used")]
        public TimeSpan ComputeTimeUsedToNextMinute => TimeSpan.FromMinutes(Math.Ceiling(ComputeTimeUsed.TotalMinutes));

        /// <summary> Time limit for the user (maximum value of all user group logs this user is a member of)</summary>
        [DisplayName("Time Limit")]
        public TimeSpan? ComputeTimeLimit { get; set; }

        /// <summary> Time used by the tenant to date</summary>
        public TimeSpan TenantTimeUsed { get; set; }
        /// <summary> Time limit for the tenant (maximum value of all user group logs for all users)</summary>
        public TimeSpan TenantTimeLimit { get; set; }
    }
}
