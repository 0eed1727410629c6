/*
 * Summarizes a user for lists: ids, names, email, license and group names, and flags for activity,
 * email confirmation and external login, plus the last login time.
 */
using System;

namespace BrideLin.DTO
{
    public class UserSummaryDTO
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public bool HasUserLicense { get; set; }

        public string[] GroupNames { get; set; }

        public string[] UserLicenseNames { get; set; }

        public bool IsActive { get; set; }

        public bool IsEmailConfirmed { get; set; }

        public bool HasExternalLogin { get; set; }

        /// <summary>
        /// Expected to hold a UTC time, and may be null.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? LastLogin { get; set; }
    }
}
