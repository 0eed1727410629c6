namespace BrideLin.DTO
{
    /// <summary>
    /// Counts of users and of licenses in use per license kind.
    /// </summary>
    public class LicenseUsageSummaryDTO
    {
        public int UserCount { get; set; }
        public int UserLicensesUsed { get; set; }
        public int SchedulerLicensesUsed { get; set; }
        public int ExperimenterLicensesUsed { get; set; }
        public int OptQuestLicensesUsed { get; set; }
        public int EssentialsLicensesUsed { get; set; }
    }
}
