namespace BrideLin.DTO
{
    /// <summary>
    /// Licence flags for one user, keyed by the API user id.
    /// </summary>
    public class UserLicenseInfoDTO
    {
        /// <summary> UserId from the API database</summary>
        public string UserId { get; set; }

        public bool HasUserLicense { get; set; }

        public bool HasSchedulerLicense { get; set; }

        public bool HasExperimenterLicense { get; set; }

        /// <summary> Whether the user is license-enabled for OptQuest</summary>
        public bool HasOptQuestLicense { get; set; }

        /// <summary> Whether the user is license-enabled for Essentials</summary>
        public bool HasEssentialsLicense { get; set; }

        /// <summary> UserLicense entitlement for the given user.</summary>
        public bool IsActive { get; set; }
    }
}
