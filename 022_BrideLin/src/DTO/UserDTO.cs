/*
 * Describes a user for display, and the Name given in each Display attribute serves as that
 * property's caption. Licenses appear both as a list of names and as one flag per license, and
 * roles as both names and ids. LastLogin is marked as an expected UTC time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    public class UserDTO
    {
        /// <summary>
        /// Name of the User.  This is the Username.
        /// </summary>
        [Display(Name = "Username")]
        public string Name { get; set; }

        /// <summary>
        /// User License names that the user has been given
        /// </summary>
        [Display(Name = "Assigned Licenses")]
        public string[] UserLicenseNames { get; set; }

        [Display(Name = "Roles")]
        public string[] RoleNames { get; set; }

        /// <summary>
        /// Has no Display attribute, so unlike RoleNames it gets no caption of its own.
        /// </summary>
        public int[] RoleIds { get; set; }

        [Display(Name = "Groups")]
        public string[] GroupNames { get; set; }

        [Display(Name = "User Traits")]
        public NameValuePairDTO[] Traits { get; set; }

        [Display(Name = "User License")]
        public bool HasUserLicense { get; set; }

        [Display(Name = "Scheduler License")]
        public bool HasSchedulerLicense { get; set; }

        [Display(Name = "Experimenter License")]
        public bool HasExperimenterLicense { get; set; }

        [Display(Name = "OptQuest License")]
        public bool HasOptQuestLicense { get; set; }

        [Display(Name = "Essentials License")]
        public bool HasEssentialsLicense { get; set; }

        /// <summary> UserLicense entitlement for the given user.</summary>
        [Display(Name = "Is Active")]
        public bool IsActive { get; set; }

        [Display(Name = "Is Scheduler")]
        public bool IsScheduler { get; set; }

        [Display(Name = "Bigboard Gantt Settings")]
        public string BigBoardGanttSettings { get; set; }

        /// <summary>
        /// Nullable, and the ExpectedDateTimeKind marker matches the "(UTC)" in its caption, so
        /// values are expected in UTC rather than local time.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        [Display(Name = "Last Login (UTC)")]
        public DateTime? LastLogin { get; set; }
    }
}
