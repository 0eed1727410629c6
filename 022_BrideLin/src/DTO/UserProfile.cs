/*
 * Describes a user's profile: name parts, email, licenses as names and as flags, roles as names
 * and ids, groups, traits, Gantt settings and whether an external login exists. The Name given in
 * each Display attribute serves as the caption, and some captions are shared by two properties,
 * such as "User Traits". Everything is a plain settable property, so nothing here keeps the
 * license flags in step with the license names.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    public class UserProfile
    {
        /// <summary>
        /// Name of the User.  This is the Username.
        /// </summary>
        [Display(Name = "Username")]
        public string Name { get; set; }

        [Display(Name = "FirstName")]
        public string FirstName { get; set; }

        [Display(Name = "LastName")]
        public string LastName { get; set; }

        /// <summary>
        /// User License names that the user has been given
        /// </summary>
        [Display(Name = "Assigned Licenses")]
        public string[] UserLicenseNames { get; set; }

        [Display(Name = "Roles")]
        public string[] RoleNames { get; set; }

        /// <summary>
        /// Has no Display attribute, so unlike RoleNames it gets no caption.
        /// </summary>
        public int[] RoleIds { get; set; }

        [Display(Name = "Groups")]
        public string[] GroupNames { get; set; }

        /// <summary>
        /// Traits and TraitsNameValue share the "User Traits" caption; one holds name-value objects
        /// and the other plain strings, and nothing here keeps them in step.
        /// </summary>
        [Display(Name = "User Traits")]
        public NameValuePairDTO[] Traits { get; set; }

        [Display(Name = "User Traits")]
        public string[] TraitsNameValue { get; set; }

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
        
        /// <summary>
        /// Gantt settings are kept as one string whose content this class does not check.
        /// </summary>
        [Display(Name = "Bigboard Gantt Settings")]
        public string BigBoardGanttSettings { get; set; }
        
        [Display(Name = "Email")]
        public string Email { get; set; }

        [Display(Name = "External Login")]
        public bool HasExternalLogin { get; set; }
    }
}
